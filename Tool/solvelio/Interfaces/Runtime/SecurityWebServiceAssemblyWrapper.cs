/*
 * Certificate support for a service wrapper: whether a client certificate is required, a settable
 * server certificate validation callback, and certificate authentication.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Tool.Interfaces.Runtime;

namespace solvelio.Interfaces.Runtime
{
    public interface ICertificateSupport
    {
        bool RequiresClientCertificate { get; }
        RemoteCertificateValidationCallback InvalidServerCertificateCallback { get; set; }
    }
    public interface IWebServiceAssemblyWrapperWithCertificate
    {
        void SetCertificateAuthentication(X509Certificate2 certificate);
    }
}
