/*
 * Builds a fixed layout in code: a read-only, multi-line box for the raw server answer and two
 * boxes for the tokens. OK and Cancel buttons set the form's DialogResult, which closes it when it
 * is shown with ShowDialog. ServerResponse is the only settable property; AccessToken and
 * RefreshToken read the current text of their boxes.
 */
using System.Windows.Forms;

namespace TelteNex.OAuth2.Authentication
{
    /// <summary>
    /// Shows a token endpoint's answer that is neither JSON nor form text, so that the user can
    /// copy the access token and refresh token out of it.
    /// </summary>
    public class CustomTokenForm : Form
    {
        private TextBox serverResponse;
        private TextBox accessToken;
        private TextBox refreshToken;
        private Button okButton;
        private Button cancelButton;

        public CustomTokenForm()
        {
            // Read-only still lets the user select and copy text, which is how the tokens get from
            // this box into the two below.
            serverResponse = new TextBox { Name = "serverResponse", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 160) };
            accessToken = new TextBox { Name = "accessToken", Location = new System.Drawing.Point(12, 182), Width = 460 };
            refreshToken = new TextBox { Name = "refreshToken", Location = new System.Drawing.Point(12, 210), Width = 460 };
            okButton = new Button { Name = "okButton", Text = Tool.Language.Text(Tool.LanguageConstants.BUTTON_OK), Location = new System.Drawing.Point(316, 240), DialogResult = DialogResult.OK };
            cancelButton = new Button { Name = "cancelButton", Text = Tool.Language.Text(Tool.LanguageConstants.BUTTON_CANCEL), Location = new System.Drawing.Point(397, 240), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { serverResponse, accessToken, refreshToken, okButton, cancelButton });
            ClientSize = new System.Drawing.Size(484, 275);
            // CenterParent places the form over its owner when it is shown as a dialog.
            StartPosition = FormStartPosition.CenterParent;
            // Enter triggers OK and Escape triggers Cancel, so the user can close the form from
            // the keyboard.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string ServerResponse
        {
            get { return serverResponse.Text; }
            // TextBox.Text turns a null value into an empty string, so setting null shows an empty
            // box.
            set { serverResponse.Text = value; }
        }

        public string AccessToken
        {
            // Returns whatever the user typed or pasted, with no trimming; it is an empty string,
            // not null, when the box was left blank.
            get { return accessToken.Text; }
        }

        public string RefreshToken
        {
            get { return refreshToken.Text; }
        }
    }
}
