/*
 * Exposes an imported certificate's state for binding: every property is computed on each read
 * from the single settable Certificate, so assigning or clearing it changes all flags and texts at
 * once. Import and remove availability, the status label, the detail fields and the expiry warning
 * all branch on whether a certificate is present.
 */
using System.Security.Cryptography.X509Certificates;

namespace Tool.Controls
{
    /// <summary>
    /// Certificate import control state and business logic.
    /// </summary>
    public class CertificateImportControlBindingObject
    {
        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// CanRemove and CanImport are exact opposites, so exactly one of them is true at any time.
        /// </summary>
        public bool CanRemove
        {
            get
            {
                return Certificate != null;
            }
        }

        public bool CanImport
        {
            get
            {
                return Certificate == null;
            }
        }

        public string CertificateLabel
        {
            get
            {
                if (Certificate == null)
                {
                    return Language.Text(LanguageConstants.NO_CERTIFICATE_IMPORTED);
                }

                return Language.Text(LanguageConstants.CERTIFICATE_IMPORTED);
            }
        }

        public bool CertificateDetailsVisible
        {
            get
            {
                return Certificate != null;
            }
        }

        /// <summary>
        /// Name, Issuer and ValidFrom are only meaningful while CertificateDetailsVisible is true;
        /// without a certificate they are empty, as the labels are bound even while hidden.
        /// </summary>
        public string Name
        {
            get
            {
                return Certificate == null ? string.Empty : Certificate.Subject;
            }
        }

        public string Issuer
        {
            get
            {
                return Certificate == null ? string.Empty : Certificate.Issuer;
            }
        }

        public string ValidFrom
        {
            get
            {
                // One localized string carries both the start and end dates, each as a short date
                // in the current culture.
                return Certificate == null ? string.Empty : Language.Text(LanguageConstants.CERTIFICATE_EXPIRY_DATE, Certificate.NotBefore.ToShortDateString(),
                                                                                Certificate.NotAfter.ToShortDateString());
            }
        }

        public bool ExpiryWarningVisible
        {
            get
            {
                // The null check must come first because ExpiresInDays dereferences Certificate.
                return Certificate != null && ExpiresInDays < 30;
            }
        }

        public int ExpiresInDays
        {
            get
            {
                // Needs a non-null Certificate. TimeSpan.Days truncates toward zero, so 29.9 days
                // left gives 29 and half a day past expiry gives 0. The comparison uses local
                // time.
                return (Certificate.NotAfter - System.DateTime.Now).Days;
            }
        }

        public string ExpiryWarning
        {
            get
            {
                if (Certificate == null) return string.Empty;
                // Read once so that every branch tests the same value.
                int expiresInDays = ExpiresInDays;

                // More than 30 days gives no text, 1 to 30 days gives a countdown, and 0 or less
                // reports expired. For example, 12 hours left truncates to 0 and reads as expired.
                if (expiresInDays > 30)
                {
                    return string.Empty;
                }
                else if (expiresInDays > 0)
                {
                    return Language.Text(LanguageConstants.CERTIFICATE_EXPIRY_WARNING, expiresInDays.ToString());
                }
                else
                {
                    return Language.Text(LanguageConstants.CERTIFICATE_EXPIRED);
                }
            }
        }
    }
}
