using System;
using System.Windows.Forms;

namespace Tool.Controls
{
    /// <summary>
    /// Windows authentication: either the current logon, or a user name, password and domain.
    /// </summary>
    public class WindowsAuthenticationDetails : UserControl
    {
        private RadioButton currentLogon;
        private RadioButton specifyLogon;
        private Label usernameLabel;
        private TextBox usernameValue;
        private Label passwordLabel;
        private TextBox passwordValue;
        private Label domainLabel;
        private TextBox domainValue;

        public event EventHandler UsernameChanged;
        public event EventHandler PasswordChanged;
        public event EventHandler DomainChanged;
        public event EventHandler SpecifyLogonCredentailsChanged;

        public WindowsAuthenticationDetails()
        {
            // Both radio buttons share this control as their container, so checking one unchecks
            // the other.
            currentLogon = new RadioButton { Name = "currentLogon", Text = "<Use the current logon>", Location = new System.Drawing.Point(3, 3), AutoSize = true, Checked = true };
            specifyLogon = new RadioButton { Name = "specifyLogon", Text = "<Specify logon credentials>", Location = new System.Drawing.Point(3, 26), AutoSize = true };
            usernameLabel = new Label { Name = "usernameLabel", Text = Language.Text(LanguageConstants.UserNameColon), Location = new System.Drawing.Point(20, 55), AutoSize = true };
            usernameValue = new TextBox { Name = "usernameValue", Location = new System.Drawing.Point(120, 52), Width = 250 };
            passwordLabel = new Label { Name = "passwordLabel", Text = Language.Text(LanguageConstants.PasswordColon), Location = new System.Drawing.Point(20, 81), AutoSize = true };
            passwordValue = new TextBox { Name = "passwordValue", Location = new System.Drawing.Point(120, 78), Width = 250, UseSystemPasswordChar = true };
            domainLabel = new Label { Name = "domainLabel", Text = Language.Text(LanguageConstants.DomainColon), Location = new System.Drawing.Point(20, 107), AutoSize = true };
            domainValue = new TextBox { Name = "domainValue", Location = new System.Drawing.Point(120, 104), Width = 250 };
            // Re-raised with this control as the sender. Setting the property in code raises the
            // event too.
            usernameValue.TextChanged += delegate { if (UsernameChanged != null) UsernameChanged(this, EventArgs.Empty); };
            passwordValue.TextChanged += delegate { if (PasswordChanged != null) PasswordChanged(this, EventArgs.Empty); };
            domainValue.TextChanged += delegate { if (DomainChanged != null) DomainChanged(this, EventArgs.Empty); };
            // CheckedChanged fires on both check and uncheck, so the fields follow in both
            // directions.
            specifyLogon.CheckedChanged += delegate
            {
                enableCredentials();
                if (SpecifyLogonCredentailsChanged != null) SpecifyLogonCredentailsChanged(this, EventArgs.Empty);
            };
            Controls.AddRange(new Control[] { currentLogon, specifyLogon, usernameLabel, usernameValue, passwordLabel, passwordValue, domainLabel, domainValue });
            // The constructor does not change specifyLogon.Checked, so its handler has not run.
            // This call sets the starting state: fields disabled under the current logon.
            enableCredentials();
        }

        private void enableCredentials()
        {
            // The fields are disabled, not cleared, so their values survive switching back and
            // forth.
            usernameValue.Enabled = passwordValue.Enabled = domainValue.Enabled = specifyLogon.Checked;
        }

        public string Username
        {
            get { return usernameValue.Text; }
            set { usernameValue.Text = value; }
        }

        public string Password
        {
            get { return passwordValue.Text; }
            set { passwordValue.Text = value; }
        }

        public string Domain
        {
            get { return domainValue.Text; }
            set { domainValue.Text = value; }
        }

        /// <summary>
        /// True when the user name, password and domain are used, false for the current logon.
        /// </summary>
        public bool SpecifyLogonCredentails
        {
            get { return specifyLogon.Checked; }
            set
            {
                // Setting both is needed because only checking a radio button unchecks its
                // sibling. With false alone, neither button would be checked.
                specifyLogon.Checked = value;
                currentLogon.Checked = !value;
            }
        }
    }
}
