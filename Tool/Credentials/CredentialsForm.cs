/*
 * Dialog for entering a username, password and domain, each bound in the designer to the binding
 * object's properties. The constructor swaps the designer's placeholder captions for localized
 * text.
 */
using System.Windows.Forms;

namespace Tool.Credentials
{
    public partial class CredentialsForm : BaseForm
    {
        private CredentialsController _controller;
        private CredentialsBindingObject _bo;

        public CredentialsForm(CredentialsController controller, CredentialsBindingObject bo)
            : base(controller)
        {
            // InitializeComponent creates the labels and group box that UpdateCaptions writes to,
            // so it must run first.
            InitializeComponent();
            UpdateCaptions();
            _controller = controller;
            _bo = bo;
        }

        private void UpdateCaptions()
        {
            this.Text = Language.Text(LanguageConstants.Credentilais);

            userNameLabel.Text = Language.Text(LanguageConstants.UserNameColon);
            passwordLabel.Text = Language.Text(LanguageConstants.PasswordColon);
            domainLabel.Text = Language.Text(LanguageConstants.DomainColon);
            authenticationBox.Text = Language.Text(LanguageConstants.AuthenticationDetails);
        }

        /// <summary>
        /// Fills the domain box, which is bound to Domain, with the domain chosen in the user
        /// picker.
        /// </summary>
        private void userEdit_BrowsingCompleted(object sender, System.EventArgs e)
        {
            domainEdit.Text = userEdit.Domain;
        }
    }
}
