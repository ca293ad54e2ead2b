/*
 * Shows a dialog where the user picks either a username, password and domain or a client
 * certificate, all bound in the designer to the binding object. The two radio buttons only read
 * their checked state from the binding object, since their bindings never write back. Each click
 * is passed to the controller's OnChoiceChanged instead.
 */
using System.Windows.Forms;

namespace Tool.Credentials
{
    public partial class CredentialsChoiceForm : BaseForm
    {
        private CredentialsChoiceController _controller;
        private CredentialsChoiceBindingObject _bo;

        public CredentialsChoiceForm(CredentialsChoiceController controller, CredentialsChoiceBindingObject bo)
            : base(controller)
        {
            // Controls must exist before setupTexts replaces their designer placeholder captions
            // with localized text.
            InitializeComponent();
            setupTexts();
            _controller = controller;
            _bo = bo;
        }

        private void setupTexts()
        {
            this.Text = Language.Text(LanguageConstants.Credentilais);
            userNameLabel.Text = Language.Text(LanguageConstants.UserNameColon);
            passwordLabel.Text = Language.Text(LanguageConstants.PasswordColon);
            domainLabel.Text = Language.Text(LanguageConstants.DomainColon);
            authenticationBox.Text = Language.Text(LanguageConstants.AuthenticationDetails);
            useCredentialsRadio.Text = Language.Text(LanguageConstants.UseCredentialsMode);
            useCertificateRadio.Text = Language.Text(LanguageConstants.UseCertificateMode);
            certificateImportControl1.DetailsGroupText = Language.Text(LanguageConstants.CertificateDetails);
        }

        /// <summary>
        /// Copies the domain from the user picker into the domain box, whose Text is bound to the
        /// binding object's Domain.
        /// </summary>
        private void userEdit_BrowsingCompleted(object sender, System.EventArgs e)
        {
            domainEdit.Text = userEdit.Domain;
        }

        /// <summary>
        /// WinForms raises CheckedChanged on both radios when one is selected, so a single click
        /// may call OnChoiceChanged twice.
        /// </summary>
        private void useCredentialsRadio_CheckedChanged(object sender, System.EventArgs e)
        {
            _controller.OnChoiceChanged();
        }

        private void useCertificateRadio_CheckedChanged(object sender, System.EventArgs e)
        {
            _controller.OnChoiceChanged();
        }
    }
}
