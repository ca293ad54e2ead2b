/*
 * Walks the user through importing a certificate: a location dialog supplies a file path, the file
 * is loaded into a collection, and one certificate from it is kept for the Certificate property.
 * The path and collection are shared fields filled in that order, so the private steps rely on
 * being run through onImportCertificate. A password dialog appears only when loading without a
 * password throws a CryptographicException. Any exception escaping the sequence is shown in an
 * error box and reported as DialogResult.Abort.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Tool.Controls
{
    public class CertificateImportController
    {
        #region Private Members

        /// <summary>
        /// Set only when the location dialog returns OK, then read by both import attempts and
        /// handed to the credentials form.
        /// </summary>
        private string _certificatePath;
        private X509Certificate2Collection _certificateCollection;

        #endregion

        #region Public Properties

        /// <summary>
        /// Null after a cancelled password prompt or an empty selection, and left unchanged when an
        /// import throws.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get { return _certificate; }
        }

        #endregion

        #region Constructors, Destructors, Initialization

        public CertificateImportController(Control parent)
        {
            _parent = parent;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only asks for confirmation, so the caller must act on a Yes result itself.
        /// </summary>
        public DialogResult OnRemoveCertificate()
        {
            var message = Language.Text(LanguageConstants.eREMOVE_CERTIFICATE_INFO2);
            var title = Language.Text(LanguageConstants.eTHIS_PRODUCT1);
            return MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public DialogResult OnImportCertificate()
        {
            try
            {
                return onImportCertificate();
            }
            catch (Exception ex)
            {
                var message = Language.Text(LanguageConstants.eCERTIFICATE_WARNING_INVALID2, ex.Message);
                var title = Language.Text(LanguageConstants.eTHIS_PRODUCT4);
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return DialogResult.Abort;
            }
        }

        #endregion

        #region Private Methods

        private DialogResult getCertificateFilePath()
        {
            using (var locationForm = new CertificateLocationForm())
            {
                var result = locationForm.ShowDialog();
                if (result == DialogResult.OK)
                {
                    _certificatePath = locationForm.CertificateFile;
                }
                return result;
            }
        }

        private X509Certificate2 getSingleSelectedCert()
        {
            // With more than one certificate the user picks one in a dialog owned by the parent's
            // window, while a lone certificate is taken directly.
            if (_certificateCollection.Count > 1)
            {
                var title = Language.Text(LanguageConstants.eCERTIFICATES_DIALOG_TITLE);
                var message = Language.Text(LanguageConstants.eCERTIFICATES_DIALOG_MESSAGE);
                var certs = X509Certificate2UI.SelectFromCollection(
                    _certificateCollection, title, message, X509SelectionFlag.SingleSelection, _parent.Handle);
                
                // Cancelling or choosing nothing yields null, which leaves Certificate null.
                if(certs.Count==0)
                {
                    return null;
                }
                return certs[0];
            }
            return _certificateCollection[0];
        }

        private DialogResult loadCertificateFileData()
        {
            // A fresh collection for each attempt keeps certificates from an earlier file out of
            // the selection.
            _certificateCollection = new X509Certificate2Collection();
            try
            {
                importCertificateCollection(null);
                return DialogResult.OK;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // A CryptographicException from the passwordless import is treated as a request
                // for a password; if the second import throws, the exception reaches
                // OnImportCertificate's handler.
                using (var credentialsForm = new CertificateCredentialsForm())
                {
                    credentialsForm.CertificatePath = _certificatePath;
                    var result = credentialsForm.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        importCertificateCollection(credentialsForm.Password);
                    }
                    return result;
                }
            }
        }

        private void importCertificateCollection(string password)
        {
            // MachineKeySet puts the private key in the machine key store, Exportable allows it to
            // be exported later, and PersistKeySet keeps it after the collection is released.
            _certificateCollection.Import(
                _certificatePath,
                password,
                X509KeyStorageFlags.MachineKeySet |
                X509KeyStorageFlags.Exportable |
                X509KeyStorageFlags.PersistKeySet);
        }

        private DialogResult onImportCertificate()
        {
            var result = getCertificateFilePath();
            if (result == DialogResult.OK)
            {
                if (loadCertificateFileData() == DialogResult.OK)
                {
                    _certificate = getSingleSelectedCert();
                    return result;
                }
                // Cleared so that a cancelled password prompt does not leave a certificate from an
                // earlier import.
                _certificate = null;
            }
            return result;
        }

        #endregion

        #region Private Windows Members

        private X509Certificate2 _certificate;
        private Control _parent;
        #endregion
    }
}
