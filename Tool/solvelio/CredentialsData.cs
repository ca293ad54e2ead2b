using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace solvelio
{
    /// <summary>
    /// Wraps either plain credentials or a client certificate, chosen by Mode.
    /// </summary>
    public class CredentialsData : ICredentials
    {
        public CredentialsMode Mode;
        public ICredentials Credentials;
        public X509Certificate2 Certificate;

        /// <summary>
        /// Only Credentials mode hands out a network credential, and it is taken from the wrapped
        /// Credentials. Every other mode returns null, so no network credential is sent.
        /// </summary>
        public NetworkCredential GetCredential(System.Uri uri, string authType)
        {
            if (this.Mode == CredentialsMode.Credentials)
            {
                return Credentials.GetCredential(uri, authType);
            }

            return null;
        }
    }
}
