/*
 * Asks for a certificate file path, typed in or picked with a file dialog. OK and Cancel carry
 * their DialogResult, so either one closes the modal form with no handler. The caller reads
 * CertificateFile afterwards, and nothing here checks that the path exists.
 */
using System.Windows.Forms;

namespace Tool.Controls
{
    /// <summary>
    /// Asks for the file of the client certificate (PFX) to import.
    /// </summary>
    public class CertificateLocationForm : Form
    {
        private TextBox certificateFile;
        private Button browseButton;
        private Button okButton;
        private Button cancelButton;

        public CertificateLocationForm()
        {
            certificateFile = new TextBox { Name = "certificateFile", Location = new System.Drawing.Point(12, 12), Width = 300 };
            browseButton = new Button { Name = "browseButton", Text = "...", Location = new System.Drawing.Point(318, 10), Width = 30 };
            okButton = new Button { Name = "okButton", Text = Language.Text(LanguageConstants.BUTTON_OK), Location = new System.Drawing.Point(192, 44), DialogResult = DialogResult.OK };
            cancelButton = new Button { Name = "cancelButton", Text = Language.Text(LanguageConstants.BUTTON_CANCEL), Location = new System.Drawing.Point(273, 44), DialogResult = DialogResult.Cancel };
            browseButton.Click += delegate { browse(); };
            Controls.AddRange(new Control[] { certificateFile, browseButton, okButton, cancelButton });
            Text = Language.Text(LanguageConstants.IMPORT_CERTIFICATE);
            ClientSize = new System.Drawing.Size(360, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // Enter acts as OK and Escape as Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The path of the certificate file.
        /// </summary>
        public string CertificateFile
        {
            get { return certificateFile.Text; }
        }

        private void browse()
        {
            // The using block disposes the file dialog once it closes.
            using (var dialog = new OpenFileDialog())
            {
                // The filter is label and pattern pairs: "PFX" matches both .pfx and .p12 files,
                // and the second entry matches all files.
                dialog.Filter = "PFX|*.pfx;*.p12|" + Language.Text(LanguageConstants.AllFilesText) + "|*.*";
                // Cancelling the file dialog leaves the path already in the box as it was.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    certificateFile.Text = dialog.FileName;
                }
            }
        }
    }
}
