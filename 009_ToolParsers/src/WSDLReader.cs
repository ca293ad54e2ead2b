/*
 * Wraps one WSDL parser instance: the constructor configures it, and Read fetches the data and
 * copies the results onto this object's properties. The certificate members act on that same
 * instance.
 */
using System.Net;
using System.Net.Security;
using solvelio.Interfaces.Parsers;
using solvelio.Interfaces.Runtime;

namespace Tool.Parsers {
    public partial class WSDLReader : IWSDLReader, ICertificateSupport {
        public WSDLReader( string source, bool isLocal, bool requiresAuthorization, ICredentials credentials ) {
            Source = source;
            _isLocal = isLocal;
            IsLocal = isLocal;
            Credentials = credentials;
            _parser = new WSDLParser( string.Empty );
            _parser.RequiresAuthorization = requiresAuthorization;

            // Credentials reach the parser only when authorization is required; otherwise they are
            // kept only on this object.
            if ( requiresAuthorization ) 
                _parser.Credentials = credentials;
        }

        public void Read() {
            var isWrapper = false;

            // isWrapper starts false and is set through the ref argument. Status and response are
            // copied only after the call returns.
            Data = _parser.ReadWsdlData( Source, _isLocal, ref isWrapper );
            ResponseStatusCode = _parser.ResponseStatusCode;
            Response = _parser.Response;
            IsOldStyleWrapper = isWrapper;
        }

        #region Implementation of ICertificateSupport

        public bool RequiresClientCertificate => _parser.RequiresClientCertificate;

        public RemoteCertificateValidationCallback InvalidServerCertificateCallback {
            get => _parser.InvalidServerCertificateCallback;
            set => _parser.InvalidServerCertificateCallback = value;
        }

        #endregion
    }
}
