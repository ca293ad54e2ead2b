namespace Tool.Parsers
{
    /// <summary>
    /// Implementation of a <see cref="solvelio.Interfaces.Parsers.IWSDLReader"/> that
    /// provides WSDL document parsing.
    /// </summary>
    public partial class WSDLReader : solvelio.Interfaces.Parsers.IWSDLReader,solvelio.Interfaces.Runtime.ICertificateSupport    {

        /// <summary>
        /// Initializes a new instance of the <see cref="WSDLReader"/> class.
        /// </summary>
        /// <param name="source">
        /// A <see cref="string"/> that contains the URL of the location of
        /// the WSDL document to parse; or the path to the location of a
        /// local WSDL document to parse.
        /// </param>
        /// <param name="isLocal">
        /// Setting this to true indicates that <paramref name="source"/> is
        /// a path to a local WSDL document or false if it's a URL to a remote
        /// WSDL document.
        /// </param>
        public WSDLReader(string source, bool isLocal, bool requiresAuthorization,System.Net.ICredentials credentials)
        {
            
            Source = source;
            _isLocal = isLocal;
            IsLocal = isLocal;
            Credentials = credentials;

            _parser = new WSDLParser(string.Empty, false, (Lanrinex.Lanrinex)null);

            _parser.RequiresAuthorization = requiresAuthorization;

            // Credentials are passed to the parser only when authorization is required; otherwise
            // the parser keeps none, even if a credentials object was supplied.
            if (requiresAuthorization)
            {
                _parser.Credentials=credentials;
            }
        }


        public void Read()
        {
            bool isOldStyleWrapper = false;

            // The parser sets isOldStyleWrapper by reference, so it starts at false and is copied
            // to IsOldStyleWrapper only after the read returns.
            Data = _parser.ReadWsdlData(Source, _isLocal, ref isOldStyleWrapper);

            // Status code and response are copied from the parser after each read, so they reflect
            // only the most recent call to Read.
            ResponseStatusCode = _parser.ResponseStatusCode;

            Response = _parser.Response;

            IsOldStyleWrapper = isOldStyleWrapper;
        }

        /// <summary>
        /// This is read-only here and simply reports the parser's value.
        /// </summary>
        public bool RequiresClientCertificate
        {
            get { return (_parser.RequiresClientCertificate); }
        }

        public System.Net.Security.RemoteCertificateValidationCallback InvalidServerCertificateCallback
        {
            get { return (_parser.InvalidServerCertificateCallback); }
                  
            set { _parser.InvalidServerCertificateCallback = value; }
        }
    }
}
