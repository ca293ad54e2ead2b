using System.Windows.Forms;
using Lanrinex;

namespace Tool.Controls.OAuth2
{
    /// <summary>
    /// A window that holds the OAuth 2.0 panel for a service, so its tokens can be authorised
    /// (e.g. after an import); it closes with OK once authorised.
    /// </summary>
    public class OAuth2Container : Form
    {
        private OAuth2Control oauth2Control;

        public OAuth2Container()
        {
            oauth2Control = new OAuth2Control { Name = "oauth2Control", Dock = DockStyle.Fill };
            oauth2Control.Authorized += delegate { DialogResult = DialogResult.OK; };
            ClientSize = oauth2Control.Size;
            Controls.Add(oauth2Control);
            StartPosition = FormStartPosition.CenterParent;
            Text = Language.Text(LanguageConstants.WSDLConfigAuthentication);
        }

        /// <summary>
        /// The service whose OAuth 2.0 settings the panel edits.
        /// </summary>
        public WebService WebService
        {
            get { return oauth2Control.WebService; }
            set { oauth2Control.WebService = value; }
        }
    }
}
