/*
 * A modal password prompt for a certificate file that localizes its captions on construction and
 * closes with OK only after CertificateHelper.IsPasswordValid accepts the typed password for
 * CertificatePath. The caller sets CertificatePath before showing it and reads Password after an
 * OK result.
 */
using System;
using System.Windows.Forms;
using solvelio;

namespace Tool.Controls
{
    public partial class CertificateCredentialsForm : Form
    {
        public CertificateCredentialsForm()
        {
            InitializeComponent();

            setupTexts();
        }

        /// <summary>
        /// This form never assigns this property, so the caller must set it before OK is pressed
        /// because okButton_Click validates against it.
        /// </summary>
        public string CertificatePath { get; set; }

        public string Password { get { return passwordTextBox.Text; } }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // An empty password box means nothing typed would be lost, so Cancel proceeds without
            // asking.
            if (!String.IsNullOrEmpty(passwordTextBox.Text))
            {
                string msg = Language.Text(LanguageConstants.UNSAVED_CHANGES_WARNING);
                string captn = Language.Text(LanguageConstants.UNSAVED_CHANGES_WARNING_CAPTN);

                // Resetting DialogResult to None cancels the pending close, so a No answer keeps
                // the dialog open with the typed password.
                if (MessageBox.Show(msg, captn, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    this.DialogResult = DialogResult.None;    
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (!CertificateHelper.IsPasswordValid(passwordTextBox.Text, CertificatePath))
            {
                string msg = Language.Text(LanguageConstants.CERTIFICATE_PASSWORD_INVALID_MSG);
                string captn = Language.Text(LanguageConstants.CERTIFICATE_PASSWORD_INVALID_CAPTN);

                MessageBox.Show(msg, captn, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The dialog stays open for another try after a wrong password; it closes with OK
                // only on a valid one (Mono closes a dialog as soon as its result is set to OK).
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        private void setupTexts()
        {
            this.Text = Language.Text(LanguageConstants.CERTIFICATE_PASSWORD_TITLE);
            passwordGroup.Text = Language.Text(LanguageConstants.CERTIFICATE_PASSWORD_LABEL);
            okButton.Text = Language.Text(LanguageConstants.BUTTON_OK);
            cancelButton.Text = Language.Text(LanguageConstants.BUTTON_CANCEL);
            passwordLabel.Text = Language.Text(LanguageConstants.PASSWORD_LABEL);
        }
    }
}
