using solvelio.Interfaces.Parsers;
using System.Net;

namespace Tool.Parsers
{
    public class WSDLReader : IWSDLReader, solvelio.Interfaces.Runtime.ICertificateSupport
    {
        #region Fields

        private WSDLParser _parser;
        private bool _isLocal;

        #endregion

        #region Constructor

        public WSDLReader(string source, bool isLocal, bool requiresAuthorization, ICredentials credentials)
        {
            Source = source;
            this._isLocal = isLocal;
            IsLocal = isLocal;
            Credentials = credentials;
            _parser = new WSDLParser(string.Empty, false, null);
            _parser.RequiresAuthorization = requiresAuthorization;
            if(requiresAuthorization)
            {
                _parser.Credentials = credentials;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Reads content rom reader.
        /// </summary>
        public void Read()
        {
            bool isOldStyleWrapper = false;
            Data = _parser.ReadWsdlData(Source, _isLocal, ref isOldStyleWrapper);
            ResponseStatusCode = _parser.ResponseStatusCode;
            Response = _parser.Response;
            IsOldStyleWrapper = isOldStyleWrapper;

        }

        public HttpStatusCode ResponseStatusCode { get; set; }

        public string Response { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public string Source { get; private set; }

        /// <summary>
        /// Gets or sets the is local.
        /// </summary>
        /// <value>
        /// The is local.
        /// </value>
        public bool IsLocal { get; private set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public string Data { get; private set; }

        /// <summary>
        /// Gets or sets the is old style wrapper.
        /// </summary>
        /// <value>
        /// The is old style wrapper.
        /// </value>
        public bool IsOldStyleWrapper { get; private set; }

        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        /// <value>
        /// The credentials.
        /// </value>
        public ICredentials Credentials { get; private set; }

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
        #endregion
    }
}
