/*
 * A user control that shows one client certificate and lets the user import or remove it. The
 * certificate lives in the binding object _bo, which controlBindingSource exposes to the labels
 * and buttons for their text, visibility and enabled state. The file and password prompts and the
 * remove confirmation are handled by CertificateImportController. After every change to
 * _bo.Certificate, ResetBindings must run so that the bound controls re-read the values derived
 * from it.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using talridor.TipControl;
using solvelio;

namespace Tool.Controls
{
    public partial class CertificateImportControl : UserControl, INotifyPropertyChanged
    {
        private CertificateImportController controller;
        private CertificateImportControlBindingObject _bo;

        #region Construction

        public CertificateImportControl()
        {
            InitializeComponent();
            setupTexts();
            controller = new CertificateImportController(this);
            
            // Replacing the designer's type-only DataSource with this live instance is what makes
            // every binding read from _bo.
            _bo = new CertificateImportControlBindingObject();
            controlBindingSource.DataSource = _bo;
        }

        private void setupTexts()
        {
            tipControl1.TipText = Language.Text(LanguageConstants.IMPORT_CERTIFICATE_DESCRIPTION);
            btnImportCertificate.Text = Language.Text(LanguageConstants.IMPORT_CERTIFICATE);
            btnImportCertificate2.Text = btnImportCertificate.Text;
            btnRemoveCertificate.Text = Language.Text(LanguageConstants.REMOVE_CERTIFICATE);
            btnRemoveCertificate2.Text = btnRemoveCertificate.Text;
            lblCertNameLabel.Text = Language.Text(LanguageConstants.FIRST_NAME_LABEL);
            lblCertIssuerLabel.Text = Language.Text(LanguageConstants.ISSUER_LABEL);
            lblCertValidationLabel.Text = Language.Text(LanguageConstants.VALIDATION_LABEL);
        }

        #endregion

        #region Exposed Properties

        /// <summary>
        /// DefaultValue only tells the designer which value it need not serialize. It does not set
        /// the tip's visibility.
        /// </summary>
        [DefaultValue(true)]
        public bool TipVisible
        {
            get { return tipControl1.Visible; }
            set { tipControl1.Visible = value; }
        }

        [DefaultValue("")]
        public string DetailsGroupText
        {
            get { return gbClientCertificateDetails.Text; }
            set { gbClientCertificateDetails.Text = value; }
        }

        /// <summary>
        /// Both panels hold Import and Remove buttons wired to the same handlers and bindings, so
        /// choosing which panel to show changes only the layout.
        /// </summary>
        public bool HorizontalButtonsVisible
        {
            get { return horizontalButtonsPanel.Visible; }
            set { horizontalButtonsPanel.Visible = value; }
        }

        public bool VerticalButtonsVisible
        {
            get { return verticalButtonsPanel.Visible; }
            set { verticalButtonsPanel.Visible = value; }
        }

        /// <summary>
        /// Setting this refreshes the bindings but does not raise PropertyChanged. Only the import and
        /// remove handlers do.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get { return _bo.Certificate; }
            set { _bo.Certificate = value; controlBindingSource.ResetBindings(false); }
        }

        #endregion

        #region Event Handlers

        private void btnImportCertificate_Click(object sender, EventArgs e)
        {
            // Only an OK result copies the controller's certificate into _bo. Any other result
            // leaves the current certificate and the display unchanged.
            if (controller.OnImportCertificate() == DialogResult.OK)
            {
                _bo.Certificate = controller.Certificate;
                // ResetBindings(false) makes every bound control re-read its value. False means
                // only values changed, not the property schema.
                controlBindingSource.ResetBindings(false);
                notifyCertificateChanged();
            }
        }

        private void btnRemoveCertificate_Click(object sender, EventArgs e)
        {
            // Only a Yes answer clears the certificate. Any other answer keeps it.
            if (controller.OnRemoveCertificate() == DialogResult.Yes)
            {
                _bo.Certificate = null;
                controlBindingSource.ResetBindings(false);
                notifyCertificateChanged();
            }
        }

        #endregion

        #region Change Notification

        /// <summary>
        /// Raised only after an import or removal by the user. Nothing is sent when no handler is
        /// subscribed.
        /// </summary>
        private void notifyCertificateChanged()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Certificate"));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
