/*
 * Builds the labels, text boxes and mode list in code at fixed positions. The properties read and
 * write those controls directly, and the two events pass on the text boxes' changes with this
 * control as sender.
 */
using System;
using System.Windows.Forms;

namespace Tool.Controls
{
    /// <summary>
    /// User name and password for basic or digest authentication, with the mode to use.
    /// </summary>
    public class BasicDigestAuthenticationDetails : UserControl
    {
        public enum AuthMode
        {
            Automatic,
            Basic,
            Digest
        }

        private Label usernameLabel;
        private TextBox usernameValue;
        private Label passwordLabel;
        private TextBox passwordValue;
        private ComboBox modeValue;

        public event EventHandler UsernameChanged;
        public event EventHandler PasswordChanged;

        public BasicDigestAuthenticationDetails()
        {
            usernameLabel = new Label { Name = "usernameLabel", Text = Language.Text(LanguageConstants.UserNameColon), Location = new System.Drawing.Point(3, 6), AutoSize = true };
            usernameValue = new TextBox { Name = "usernameValue", Location = new System.Drawing.Point(100, 3), Width = 250 };
            passwordLabel = new Label { Name = "passwordLabel", Text = Language.Text(LanguageConstants.PasswordColon), Location = new System.Drawing.Point(3, 32), AutoSize = true };
            passwordValue = new TextBox { Name = "passwordValue", Location = new System.Drawing.Point(100, 29), Width = 250, UseSystemPasswordChar = true };
            // DropDownList stops typed values, so the selected item is always one of the three
            // AuthMode items and the cast in Mode holds.
            modeValue = new ComboBox { Name = "modeValue", Location = new System.Drawing.Point(100, 55), Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
            modeValue.Items.AddRange(new object[] { AuthMode.Automatic, AuthMode.Basic, AuthMode.Digest });
            // Starts the mode at Automatic; with nothing selected, SelectedItem would be null and
            // the unboxing cast in the Mode getter would throw.
            modeValue.SelectedIndex = 0;
            // Raised only when someone has subscribed; the sender is this control, not the inner
            // text box.
            usernameValue.TextChanged += delegate { if (UsernameChanged != null) UsernameChanged(this, EventArgs.Empty); };
            passwordValue.TextChanged += delegate { if (PasswordChanged != null) PasswordChanged(this, EventArgs.Empty); };
            Controls.AddRange(new Control[] { usernameLabel, usernameValue, passwordLabel, passwordValue, modeValue });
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

        public AuthMode Mode
        {
            get { return (AuthMode)modeValue.SelectedItem; }
            // A value from the list selects that item, since the boxed enum values compare equal.
            set { modeValue.SelectedItem = value; }
        }

        /// <summary>
        /// Whether the mode can be chosen; where it cannot, the mode is left to the connection.
        /// </summary>
        public bool ModeEnabled
        {
            get { return modeValue.Visible; }
            // Only the list is hidden, so the username and password fields stay usable either way.
            set { modeValue.Visible = value; }
        }
    }
}
