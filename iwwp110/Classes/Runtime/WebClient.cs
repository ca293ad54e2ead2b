/*
 * Wraps HttpWebRequest. Callers set Url, the method, headers, body and one authentication mode,
 * then call SendMessage. SendMessage builds a request from Url and applies timeout, method,
 * headers, authentication and body in that order before sending. Status, headers and a buffered
 * response are stored on the instance; the body text is read lazily through ResponseBodyString or
 * the stream properties. Registry parameters under HKLM pick the body encoding at construction and
 * Expect100Continue on each send, and failures are recorded in the exception fields and then
 * rethrown as WebServiceCallFailedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Runtime;
using Tool.Enums.Runtime;

namespace Tool.Classes.Runtime
{
    class WebClient
    {
        /// <summary>
        /// Target address; it is parsed with new Uri on every send and by both raw-message
        /// generators, so a malformed value throws UriFormatException there.
        /// </summary>
        string _url;
        string _requestMessageType;
        string _requestMessageBodyString;
        /// <summary>
        /// Binary body, consulted only when _requestMessageBodyString is still empty.
        /// </summary>
        byte[] _requestMessageBodyBytes;
        Dictionary<string, string> _requestHeaders;
        string _responseStatusDescription;
        int _responseStatus;
        Dictionary<string, string> _responseHeaders;
        string _responseBodyString;
        int _connectionTimeoutSecs;
        HttpWebRequest _webRequest;
        /// <summary>
        /// Becomes true through either body setter and stays true for the life of the instance,
        /// since nothing in this class sets it back to false.
        /// </summary>
        bool _hasMessageBody;
        int _exceptionHresult;
        string _exceptionMessage;
        WebExceptionStatus _exceptionStatus;
        bool _exceptionRaised;
        /// <summary>
        /// Buffered response from the most recent send that produced an HttpWebResponse; null until
        /// then.
        /// </summary>
        BufferedHttpWebResponse _responseStream;
        HttpAuthenticationType _authenticationType;
        /// <summary>
        /// One credential object shared by the named Windows and basic setters, so a Domain set by
        /// SetNamedWindowsAuth survives a later SetBasicDigestAuth call.
        /// </summary>
        NetworkCredential _credential;
        string _consumerKey;
        string _consumerSecret;
        string _accessKey;
        string _accessToken;
        string _signatureMethod;
        Dictionary<string, string> _queryParameters;
        X509Certificate2 _certificate;
        /// <summary>
        /// Encoding used to turn the string body into bytes; always assigned by
        /// InitialiseMessageBodyEncodingAndContentTypeSuffix before a send can happen.
        /// </summary>
        Encoding _messageBodyEncoding;
        /// <summary>
        /// Either empty or a "; charset=..." fragment matching _messageBodyEncoding, appended to
        /// Content-Type when the caller gave no charset.
        /// </summary>
        string _contentTypeEncodingSuffix;
        bool _encodeUri;

        /// <summary>
        /// Bit masks cleared from the UriParser flags by LeaveDotsAndSlashesEscaped.
        /// </summary>
        const int UnEscapeDotsAndSlashes = 0x2000000;
        const int SimpleUserSyntax = 0x00020000;
        #region Constructor

        public WebClient()
        {
            _url = string.Empty;
            _requestMessageType = string.Empty;
            _requestMessageBodyString = string.Empty;
            _requestMessageBodyBytes = null;
            // Case-insensitive keys, so "content-type" and "Content-Type" refer to the same entry
            // and the ContainsKey("Content-Type") lookups elsewhere find either spelling.
            _requestHeaders = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            _responseStatusDescription = string.Empty;
            _responseStatus = 0;
            _responseHeaders = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            _responseBodyString = string.Empty;
            // Timeout is kept in seconds and converted to milliseconds in SetInternalTimeout.
            _connectionTimeoutSecs = 60;
            _webRequest = null;
            _hasMessageBody = false;
            _exceptionHresult = 0;
            _exceptionMessage = string.Empty;
            _exceptionStatus = WebExceptionStatus.Success;
            _exceptionRaised = false;
            _responseStream = null;
            _authenticationType = HttpAuthenticationType.None;
            _credential = new NetworkCredential();
            // Must run in the constructor so that _messageBodyEncoding is never null when
            // SetInternalBodyStream encodes a string body.
            InitialiseMessageBodyEncodingAndContentTypeSuffix();
        }

        #endregion

        #region Properties

        public bool EncodeUri
        {
            get { return _encodeUri; }
            set { _encodeUri = value; }
        }
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        public string RequestMessageType
        {
            get { return _requestMessageType; }
            set { _requestMessageType = value; }
        }
        public string RequestMessageBodyString
        {
            get { return _requestMessageBodyString; }
            set
            {
                // Null or empty values are ignored and the previous body is kept, so the string
                // body cannot be cleared through this setter.
                if (value != null && value != string.Empty)
                {
                    _requestMessageBodyString = value;
                    _hasMessageBody = true;
                }
            }
        }
        byte[] RequestMessageBodyBytes
        {
            get { return _requestMessageBodyBytes; }
            set 
            { 
                _requestMessageBodyBytes = value;
                // An empty array leaves _hasMessageBody unchanged, so a zero-length body alone
                // does not mark the request as having one.
                if (_requestMessageBodyBytes.Length > 0)
                {
                    _hasMessageBody = true;
                }
            }
        }
        public Dictionary<string, string> RequestHeaders
        {
            get { return _requestHeaders; }
            set { _requestHeaders = value; }
        }
        public int ResponseStatusCode
        {
            get { return _responseStatus; }
        }
        public string ResponseStatusDescription
        {
            get { return _responseStatusDescription; }
        }
        public Dictionary<string, string> ResponseHeaders
        {
            get { return _responseHeaders; }
        }
        public int ConnectionTimeoutSecs
        {
            get { return _connectionTimeoutSecs; }
            set { _connectionTimeoutSecs = value; }
        }
        public int ExceptionHresult
        {
            get { return _exceptionHresult; }
        }
        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
        }
        public WebExceptionStatus ExceptionStatus
        {
            get { return _exceptionStatus; }
        }
        public bool ExceptionRaised
        {
            get { return _exceptionRaised; }
        }
        public string ResponseBodyString
        {
            get 
            {
                // The body text is read from the buffered response once and then cached;
                // SendMessage resets the cache to empty so the next read takes the new response. A
                // genuinely empty body leaves the condition true and ResponseText is consulted
                // again on every access.
                if (_responseBodyString == string.Empty && _responseStream != null)
                {
                    _responseBodyString = _responseStream.ResponseText;
                }
                return _responseBodyString;
            }
        }
        public  Stream ResponseStream
        {
            // Delegates to the buffered response, so it needs an earlier send that produced an
            // HttpWebResponse.
            get { return _responseStream.GetResponseStream(); }
        }
        public Stream ResponseBinaryStream
        {
            get { return _responseStream.GetResponseBinaryStream(); }
        }
        #endregion

        #region Methods

        #region Public Methods

        public void SendMessage()
        {
            // Clears cached results from an earlier send; status code, headers and _responseStream
            // are replaced only when a new response arrives.
            _responseBodyString = string.Empty;
            _responseStatusDescription = string.Empty;
            // The order matters: authentication needs the method set first because the OAuth
            // signature uses _webRequest.Method, and the body stream comes last because once
            // GetRequestStream is called, headers can no longer be changed.
            CreateInternalWebRequest();
            SetInternalTimeout();
            SetInternalHttpMethod();
            SetInternalRequestHeaders();
            SetInternalAuth();
            SetInternalBodyStream();
            InternalSend();
        }

        #region Authentication methods.

        #region Outh

        #region NotToDelete

        /// <summary>
        /// Sets Transparent windows auth. This will indicate that the request should use the Windows user credentials
        /// </summary>
        public void SetTransparentWindowsAuth()
        {
            // Only the mode is stored here; SetInternalAuth attaches the process's default
            // credentials at send time.
            _authenticationType = HttpAuthenticationType.WindowsTransparent;
        }

        /// <summary>
        /// Sets Windows credentials to be passed with the request
        /// </summary>
        /// <param name="username">user id</param>
        /// <param name="password">password</param>
        /// <param name="domain">user domain</param>
        public void SetNamedWindowsAuth(
            string username,
            string password,
            string domain)
        {
            _authenticationType = HttpAuthenticationType.WindowsNamed;
            // Credentials are given to the request in SetInternalAuth, and HttpWebRequest uses
            // them to answer the server's authentication challenge.
            _credential.UserName = username;
            _credential.Password = password;
            _credential.Domain = domain;
        }

        /// <summary>
        /// Sets basic auth credentials to be passed with the request
        /// </summary>
        /// <param name="username">user id</param>
        /// <param name="password">password</param>
        public void SetBasicDigestAuth(
            string username,
            string password)
        {
            // Sets the Basic mode; SetInternalAuth treats Basic and Digest alike by assigning
            // _credential to the request.
            _authenticationType = HttpAuthenticationType.Basic;
            _credential.UserName = username;
            _credential.Password = password;
        }

        /// <summary>
        /// Sets Open auth credentials to be passed with the request
        /// </summary>
        /// <param name="accessToken">access token</param>
        /// <param name="consumerSecret">consumer secret</param>
        /// <param name="consumerKey">consumer key</param>
        /// <param name="accessKey">access key</param>
        /// <param name="signatureMethod">signature method</param>
        public void SetOpenAuth(
            string accessToken,
            string consumerSecret,
            string consumerKey,
            string accessKey,
            string signatureMethod)
        {
            _authenticationType = HttpAuthenticationType.Open;
            // Stored for SetOAuthAuthorizationHeader, which signs the request at send time using
            // the final URL and method; the access key is passed as TokenSecret.
            _consumerKey = consumerKey;
            _accessKey = accessKey;
            _accessToken = accessToken;
            _consumerSecret = consumerSecret;
            _signatureMethod = signatureMethod;
        }

        /// <summary>
        /// Sets Open authentication2 credentials to be passed with the request using oauth2.0
        /// </summary>
        /// <param name="accessTokenVariable">access token variable</param>
        /// <param name="consumerSecret">consumer secret</param>
        /// <param name="consumerKey">consumer key</param>
        /// <param name="refreshTokenVariable">refresh token variable</param>
        /// <param name="signatureMethod">signature method</param>
        public void SetOpenAuth2(
            string accessTokenVariable,
            string consumerSecret,
            string consumerKey,
            string refreshTokenVariable,
            string signatureMethod)
        {
            var oauthTokenManager = new Tool.Controls.OAuth2.OAUTH2TokenManager();
            // Refreshes the token first and then reads the access token. Of the arguments, only
            // the two variable names are used here, while the AuthorizationData built at send time
            // reads _consumerKey, _consumerSecret, _accessKey and _signatureMethod as they
            // currently stand.
            oauthTokenManager.GetRefreshToken(refreshTokenVariable, false);
            var accessToken = oauthTokenManager.GetAccessToken(accessTokenVariable);
            _authenticationType = HttpAuthenticationType.Open2;
            _accessToken = accessToken;
        }
        #endregion

        /// <summary>
        /// Sets Certificate Authentication
        /// </summary>
        /// <param name="certificateString">base64 encoded certificate</param>
        public void SetCertificateAuth(
            string certificateString)
        {
            // Stays null when certificateString is null or empty, and the verification and
            // assignment below then run with null.
            X509Certificate2 certificate = null;

            if (!string.IsNullOrEmpty(certificateString))
            {
                certificate = solvelio.CertificateHelper.DeserializeCertificate(certificateString);
            }

            // attempts to verify the chain / sees if certificate has been revoked or if it doesn't have a complete chain of trust
            solvelio.CertificateHelper.PerformRuntimeX509Verification(certificate);

            // The mode is set so that SetInternalAuth attaches _certificate again to the request
            // built by each later send.
            _authenticationType = HttpAuthenticationType.X509;
            _certificate = certificate;

            // Note: Our new certificate is unlikely to exist in the store, so retrieval doesn't exist.  Although, adding the certificate to the request is fine.
            //       Saves trouble of creating a private key storage certificate store.

            trySetupRequestCertificate();
        }

        #endregion

        #region TCX 3.x
        public string GenerateMessage()
        {
            var messageBodyCharacters = 0;
            var messageBody = string.Empty;

            // The string body wins over the byte body; Content-Length counts characters for a
            // string body and bytes for a byte body.
            if (!_hasMessageBody)
            {
                messageBody = "";
                messageBodyCharacters = 0;

            }
            else if (!string.IsNullOrEmpty(_requestMessageBodyString))
            {
                messageBody = _requestMessageBodyString;
                messageBodyCharacters = _requestMessageBodyString.Length;
            }
            else
            {
                messageBody = Encoding.ASCII.GetString(_requestMessageBodyBytes);
                messageBodyCharacters = _requestMessageBodyBytes.Length;
            }

            var version = "HTTP/1.1";
            var method = _requestMessageType;
            var uri = new Uri(_url);
            // Uri.Host leaves out the port, so the Host line never carries one.
            var host = uri.Host;
            var path = uri.PathAndQuery;
            // A missing Content-Type header gives null here.
            var contentType = _requestHeaders.ContainsKey("Content-Type") ? _requestHeaders["Content-Type"] : null;
            // Without a body only the request line and Host line are produced, with no blank
            // separator line.
            if (messageBodyCharacters == 0)
            {
                return string.Format("{0} {1} {2}\nHost: {3}\n", method, path, version, host);
            }
            else
            {
                return string.Format("{0} {1} {2}\nHost: {3}\nContent-Type: {4}\nContent-Length: {5}\n\n{6}", method, path, version, host, contentType, messageBodyCharacters, messageBody);
            }
        }
        #endregion

        #endregion

        #endregion

        #region Non-Public Methods

        #region Certificate Methods

        /// <summary>
        /// Does nothing until a request exists; during SendMessage the X509 branch of
        /// SetInternalAuth calls it again on the newly created request.
        /// </summary>
        private void trySetupRequestCertificate()
        {
            if (_webRequest != null)
            {
                solvelio.CertificateHelper.SetCertificate(_certificate, _webRequest.ClientCertificates);
            }
        }

        #endregion

        /// <summary>
        /// Modifies the internal flags inside the URI so that it its productive are available
        /// for us.
        /// </summary>
        /// <param name="uri">The Uri to effect.</param>
        public static void LeaveDotsAndSlashesEscaped(System.Uri uri)
        {
            // Reaches into the private m_Syntax field of Uri and the private m_Flags field of
            // UriParser through reflection and clears the two masks. It returns quietly if the Uri
            // is null or if either field is not present on the running framework.
            if (uri == null)
            {
                return;
            }

            var getSyntaxMethod = uri.GetType().GetField("m_Syntax", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (getSyntaxMethod == null)
            {
                return;
            }

            var uriParser = getSyntaxMethod.GetValue(uri);
            var flagsField = typeof(UriParser).GetField("m_Flags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (flagsField == null)
            {
                return;
            }

            // The flags are read, masked with both constants and written back to the same parser
            // object.
            var uriSyntaxFlags = flagsField.GetValue(uriParser);

            // Clear the flag that we don't want any more
            uriSyntaxFlags = (int)uriSyntaxFlags & ~UnEscapeDotsAndSlashes;
            uriSyntaxFlags = (int)uriSyntaxFlags & ~SimpleUserSyntax;

            // Set the value back
            flagsField.SetValue(uriParser, uriSyntaxFlags);
        }

        private void CreateInternalWebRequest()
        {
            // With an empty Url no new request is built and _webRequest keeps its earlier value,
            // which is null on a fresh instance.
            if (_url != string.Empty)
            {
                var url = new Uri(_url);
                // Runs before WebRequest.Create so the request is built from the Uri after its
                // parser flags have been changed.
                LeaveDotsAndSlashesEscaped(url);
                _webRequest = WebRequest.Create(url) as HttpWebRequest;
                // With automatic decompression, HttpWebRequest advertises gzip and deflate and
                // decompresses matching responses before they are buffered.
                _webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
        }

        private void SetInternalHttpMethod()
        {
            if (_webRequest != null)
            {
                _webRequest.Method = _requestMessageType;
            }
        }

        private void SetInternalRequestHeaders()
        {
            if (_webRequest != null)
            {
                // HttpWebRequest rejects restricted headers in Headers.Add, so each of those is
                // mapped to its dedicated property, and all other headers go to the Headers
                // collection.
                foreach (var httpHeader in _requestHeaders)
                {
                    switch (httpHeader.Key.ToLower())
                    {
                        case "accept":
                            _webRequest.Accept = httpHeader.Value;
                            break;
                        case "connection":
                            // Keep-alive and close, in any letter case, map to KeepAlive; other
                            // values are passed through as the Connection header value.
                            if (httpHeader.Value != null && httpHeader.Value.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                _webRequest.KeepAlive = true;
                            }
                            else if (httpHeader.Value != null && httpHeader.Value.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                _webRequest.KeepAlive = false;
                            }
                            else
                            {
                                _webRequest.Connection = httpHeader.Value;
                            }
                            break;
                        case "content-length":
                            // long.Parse throws on a non-numeric value; for a POST without a body,
                            // SetInternalBodyStream runs later and overwrites this with 0.
                            _webRequest.ContentLength = long.Parse(httpHeader.Value);
                            break;
                        case "content-type":
                            _webRequest.ContentType = httpHeader.Value;
                            // With WebClientEncoding set to utf-8, "application/json" becomes
                            // "application/json; charset=utf-8". The charset test is
                            // case-sensitive, so a value containing "Charset" still gets the
                            // suffix.
                            if (!_webRequest.ContentType.Contains("charset") && !string.IsNullOrEmpty(_contentTypeEncodingSuffix))
                            {
                                _webRequest.ContentType += _contentTypeEncodingSuffix;
                            }
                            break;
                        case "expect":
                            _webRequest.Expect = httpHeader.Value;
                            break;
                        case "if-modified-since":
                            DateTime ifModifiedSinceDate;
                            // DateTime.TryParse uses the current culture, and an unparsable value
                            // is only traced, so the request goes out without If-Modified-Since.
                            if (DateTime.TryParse(httpHeader.Value, out ifModifiedSinceDate))
                            {
                                _webRequest.IfModifiedSince = ifModifiedSinceDate;
                            }
                            else
                            {
                                WebServiceRuntimeTracer.Tracer.DebugTrace("Unable to parse if-modified-since header", httpHeader.Value);
                            }
                            break;
                        case "range":
                            // Range is only traced and never added to the request.
                            WebServiceRuntimeTracer.Tracer.DebugTrace("Http header not implemented yet", string.Format("{0}: {1}", httpHeader.Key, httpHeader.Value));
                            break;
                        case "referer":
                            _webRequest.Referer = httpHeader.Value;
                            break;
                        case "transfer-encoding":
                            // Setting TransferEncoding requires SendChunked to be true first, so
                            // the order of these steps must stay; chunked itself comes from
                            // SendChunked.
                            _webRequest.SendChunked = true;
                            if (httpHeader.Value == null || httpHeader.Value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                _webRequest.TransferEncoding = httpHeader.Value;
                            }
                            break;
                        case "user-agent":
                            _webRequest.UserAgent = httpHeader.Value;
                            break;
                        // Date and Host are dropped here; the request sets Host from the URI.
                        case "date":
                            break;
                        case "host":
                            break;
                        default:
                            // Entries with an empty key are skipped.
                            if (!string.IsNullOrEmpty(httpHeader.Key))
                            {
                                _webRequest.Headers.Add(httpHeader.Key, httpHeader.Value);
                            }
                            break;
                    }
                }

                // Read on every send, unlike the encoding, which is read once per instance. Only
                // the strings "true" and "false" (any letter case) change Expect100Continue; a
                // non-string value makes the cast throw, and the catch ignores it.
                var registryKeyPath = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";
                using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyPath))
                {
                    if (registryKey != null)
                    {
                        var expect100ContinueEnabled = registryKey.GetValue("Expect100Continue");
                        if (expect100ContinueEnabled != null)
                        {
                            try
                            {
                                var expect100ContinueValue = (string)expect100ContinueEnabled;
                                expect100ContinueValue = expect100ContinueValue.ToLower();
                                switch (expect100ContinueValue)
                                {
                                    case "false":
                                        // ServicePoint is shared by requests to the same host, so
                                        // this setting also affects later requests to that host.
                                        _webRequest.ServicePoint.Expect100Continue = false;
                                        break;
                                    case "true":
                                        _webRequest.ServicePoint.Expect100Continue = true;
                                        break;
                                }
                            }
                            catch{ }
                        }
                    }
                }
            }
        }

        private void SetInternalReponseHeaders(HttpWebResponse webResponse)
        {
            // The fixed properties are written first and then every raw header is copied, so a raw
            // header of the same name replaces the property-derived value. The dictionary is not
            // cleared, so keys from an earlier send remain unless this response overwrites them.
            if (webResponse != null)
            {
                _responseHeaders["Content-Encoding"] = webResponse.ContentEncoding;
                _responseHeaders["Content-Length"] = webResponse.ContentLength.ToString();
                _responseHeaders["Content-Type"] = webResponse.ContentType;
                // LastModified is formatted with DateTime.ToString in the current culture unless a
                // raw Last-Modified header replaces it below.
                _responseHeaders["Last-Modified"] = webResponse.LastModified.ToString();
                _responseHeaders["Server"] = webResponse.Server;

                foreach (var key in webResponse.Headers.AllKeys)
                {
                    _responseHeaders[key] = webResponse.Headers[key];
                }
            }
        }

        private void SetInternalAuth()
        {
            // Runs after SetInternalRequestHeaders, so an Authorization header set by OAuth here
            // replaces one supplied in RequestHeaders.
            switch (_authenticationType)
            {
                case HttpAuthenticationType.Basic:
                case HttpAuthenticationType.Digest:
                    _webRequest.Credentials = _credential;

                    break;
                case HttpAuthenticationType.Open:
                    SetOAuthAuthorizationHeader(_webRequest);

                    break;
                case HttpAuthenticationType.Open2:
                    SetOAuth2AuthorizationHeader(_webRequest);

                    break;
                case HttpAuthenticationType.WindowsNamed:
                    _webRequest.Credentials = _credential;

                    break;
                case HttpAuthenticationType.WindowsTransparent:
                    // Setting UseDefaultCredentials as well makes the request authenticate as the
                    // process's Windows identity.
                    _webRequest.Credentials = CredentialCache.DefaultCredentials;
                    _webRequest.UseDefaultCredentials = true;

                    break;
                case HttpAuthenticationType.X509:
                    trySetupRequestCertificate();

                    break;
                case HttpAuthenticationType.None:
                    break;
            }
        }

        /// <summary>
        /// Sets the OAuth authorization header
        /// </summary>
        /// <param name="_webRequest">webrequest</param>
        private void SetOAuthAuthorizationHeader(HttpWebRequest _webRequest)
        {
            // The signature covers the final absolute URI and method, so this must run after
            // CreateInternalWebRequest and SetInternalHttpMethod.
            _webRequest.Headers["Authorization"] =
                OAuthHelper.CreateAuthorizationHeader(
                new AuthorizationData
                {
                    ConsumerSecret = _consumerSecret,
                    Key = _consumerKey,
                    Token = _accessToken,
                    TokenSecret = _accessKey,
                    Url = _webRequest.RequestUri.AbsoluteUri,
                    HttpMethod = _webRequest.Method,
                    SignatureMethod = _signatureMethod,
                    QueryParameters = GetQueryParameters()
                });
        }

        /// <summary>
        /// Sets the OAuth authorization header
        /// </summary>
        /// <param name="_webRequest">webrequest</param>
        private void SetOAuth2AuthorizationHeader(HttpWebRequest _webRequest)
        {
            _webRequest.Headers["Authorization"] =
                OAuth2Helper.CreateAuthorizationHeader(
                new AuthorizationData
                {
                    ConsumerSecret = _consumerSecret,
                    Key = _consumerKey,
                    Token = _accessToken,
                    TokenSecret = _accessKey,
                    Url = _webRequest.RequestUri.AbsoluteUri,
                    HttpMethod = _webRequest.Method,
                    SignatureMethod = _signatureMethod,
                    QueryParameters = GetQueryParameters()
                });
        }

        /// <summary>
        /// Gets the query parameters from message body for POST request
        /// querystring in uri for all other request
        /// </summary>
        /// <returns>Headers</returns>
        private Dictionary<string, string> GetQueryParameters()
        {
            var headers = new Dictionary<string, string>();
            // The Content-Type comparison is exact, so "application/x-www-form-urlencoded;
            // charset=utf-8" falls through to the URI query instead of the body.
            if (RequestHeaders.ContainsKey("Content-Type") && RequestHeaders["Content-Type"] == "application/x-www-form-urlencoded")
            {
                headers = GetQueryParameters(RequestMessageBodyString);
            }
            else
            {
                var uri = new Uri(this.Url);
                if (uri.Query.Length > 0)
                {
                    // Substring(1) drops the leading '?' that Uri.Query includes.
                    var queryString = uri.Query.Substring(1);
                    headers = GetQueryParameters(queryString);

                }
            }
            return headers;
        }

        /// <summary>
        /// Gets the query parameters from a queryString in the format p1=v1&p2=v2
        /// </summary>
        /// <param name="query"></param>
        /// <returns>Headers</returns>
        private Dictionary<string, string> GetQueryParameters(string query)
        {
            // HACK: Check whether Uri.ToString() keeps an escaped "%2F" as it is (no double escaping)
            var uriKeepsEscapedSlash = ((new Uri("http://localhost/?path=%2F")).ToString() == "http://localhost/?path=%2F");

            var headers = new Dictionary<string, string>();
            // Parameters are split on '&'.
            foreach (var parameter in query.Split(new Char[] { '&' }))
            {
                // Only pairs with exactly one '=' are kept, and the first occurrence of a name
                // wins. For example, "a=1&a=2&b&c=x=y" yields only {a: 1}.
                var name_value = parameter.Split('=');

                if (name_value.Length == 2 && !headers.ContainsKey(name_value[0]))
                {
                    if (uriKeepsEscapedSlash == true)
                    {
                        // Apply correct encoding (no unwanted double encoding)
                        name_value[0] = Uri.EscapeDataString(name_value[0]);
                        // EscapeDataString turns "c/d" into "c%2Fd" and "a b" into "a%20b".
                        name_value[1] = Uri.EscapeDataString(name_value[1]);
                    }

                    headers.Add(name_value[0], name_value[1]);
                }
            }

            return headers;
        }

        private void SetInternalBodyStream()
        {
            if (_webRequest != null)
            {
                if (!_hasMessageBody)
                {
                    // A POST with no body gets an explicit Content-Length of 0; other methods
                    // without a body are left unchanged.
                    if (_requestMessageType == "POST")
                    {
                        _webRequest.ContentLength = 0;
                    }
                }
                else
                {
                    try
                    {
                        // The string body can only be empty if it was never set, because its
                        // setter rejects empty values, so this branch sends the raw bytes.
                        if (_requestMessageBodyString == string.Empty)
                        {
                            var writeStream = _webRequest.GetRequestStream();
                            writeStream.Write(_requestMessageBodyBytes, 0, _requestMessageBodyBytes.Length);
                            writeStream.Close();
                        }
                        else
                        {
                            var writeStream = _webRequest.GetRequestStream();
                            // A string body is encoded with the registry-chosen encoding, which
                            // matches the charset suffix added to Content-Type.
                            var buffer = _messageBodyEncoding.GetBytes(_requestMessageBodyString);
                            writeStream.Write(buffer, 0, buffer.Length);
                            writeStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Collects the message of each exception in the InnerException chain, one
                        // per line, into a single WebServiceCallFailedException.
                        var errorBuilder = new StringBuilder();
                        for (var exception = ex;
                             exception != null;
                             exception = exception.InnerException)
                        {
                            errorBuilder.AppendLine(exception.Message);
                        }
                        throw new solvelio.Exceptions.WebServiceCallFailedException(errorBuilder.ToString());
                    }
                }
            }
        }

        private void InitialiseMessageBodyEncodingAndContentTypeSuffix()
        {
            var registryKeyPath = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";
            using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyPath))
            {
                if (registryKey != null)
                {
                    // Reads the WebClientEncoding value. Hyphenated and unhyphenated names are
                    // both accepted in any letter case, and any other string selects ASCII with no
                    // charset suffix.
                    var encodingKey = registryKey.GetValue("WebClientEncoding");
                    if (encodingKey != null)
                    {
                        try
                        {
                            var encoding = (string)encodingKey;
                            switch (encoding.ToLower())
                            {
                                case "utf7":
                                case "utf-7":
                                    _messageBodyEncoding = new UTF7Encoding();
                                    _contentTypeEncodingSuffix = "; charset=utf-7";
                                    // Each case returns, so the ASCII fallback at the end runs
                                    // only when the key or value is missing or the cast throws.
                                    return;
                                case "utf8":
                                case "utf-8":
                                    _messageBodyEncoding = new UTF8Encoding();
                                    _contentTypeEncodingSuffix = "; charset=utf-8";
                                    return;
                                case "utf16":
                                case "utf-16":
                                    // UnicodeEncoding is UTF-16 little-endian.
                                    _messageBodyEncoding = new UnicodeEncoding();
                                    _contentTypeEncodingSuffix = "; charset=utf-16";
                                    return;
                                case "utf32":
                                case "utf-32":
                                    _messageBodyEncoding = new UTF32Encoding();
                                    _contentTypeEncodingSuffix = "; charset=utf-32";
                                    return;
                                default:
                                    _messageBodyEncoding = new ASCIIEncoding();
                                    _contentTypeEncodingSuffix = "";
                                    return;
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            // Fallback used when no registry key exists, no value is present, or the value is not
            // a string.
            _messageBodyEncoding = new ASCIIEncoding();
            _contentTypeEncodingSuffix = "";
        }
        private void SetInternalTimeout()
        {
            if (_webRequest != null)
            {
                // Timeout takes milliseconds, so 60 becomes 60000; the product is plain int
                // arithmetic, so values above 2147483 seconds do not fit.
                _webRequest.Timeout = _connectionTimeoutSecs * 1000;
            }
        }

        private void InternalSend()
        {
            if (_webRequest != null)
            {
                WebResponse webResponse = null;
                try
                {
                    _exceptionRaised = false;
                    // GetResponse throws WebException for error statuses such as 404. The response
                    // carried by the exception is still processed below, so status, headers and
                    // body are recorded before rethrowing.
                    webResponse = _webRequest.GetResponse();
                }
                catch (WebException webException)
                {
                    _exceptionRaised = true;
                    _exceptionStatus = webException.Status;
                    _exceptionMessage = webException.Message;
                    WebServiceRuntimeTracer.Tracer.TraceException("Exception from http web request", webException);
                    // This is null when no HTTP response was received, for example on a timeout or
                    // name resolution failure; only the exception fields are set in that case.
                    webResponse = webException.Response;
                }
                if (webResponse != null)
                {
                    HttpWebResponse httpResponse = webResponse as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        _responseStatus = (int)httpResponse.StatusCode;
                        _responseStatusDescription = httpResponse.StatusDescription;
                        SetInternalReponseHeaders(httpResponse);
                        // Buffers the response so its body can be read later through
                        // ResponseBodyString or the stream properties.
                        _responseStream = new BufferedHttpWebResponse(httpResponse);
                    }
                }

                if (_exceptionRaised)
                {
                    var exceptionMessage = new StringBuilder();
                    exceptionMessage.AppendFormat("{2} {1} {0}", _url, _exceptionStatus, _exceptionMessage);
                    if (_responseStream != null)
                    {
                        exceptionMessage.Append("\nthe web server returned:\n");
                        // Reading the buffered body can itself throw, so the failure is noted in
                        // the message instead of hiding the original error.
                        try
                        {
                            exceptionMessage.Append(ResponseBodyString);
                        }
                        catch (Exception)
                        {
                            exceptionMessage.Append("could not read web server response");
                        }
                    }
                    // Exceptions other than WebException from GetResponse are not caught above and
                    // propagate unchanged.
                    throw new solvelio.Exceptions.WebServiceCallFailedException(exceptionMessage.ToString());
                }
            }
        }
        #region TCX 3.x

        /// <summary>
        /// Generates the raw message for a batch request part and appends a new line after the body.
        /// </summary>
        internal string GenerateODataMessageForBatch(bool isInChangeSet)
        {
            var messageBodyCharacters = 0;
            var messageBody = string.Empty;

            if (!_hasMessageBody)
            {
                messageBody = "";
                messageBodyCharacters = 0;
            }
            else if (!string.IsNullOrEmpty(_requestMessageBodyString))
            {
                messageBody = _requestMessageBodyString;
                messageBodyCharacters = _requestMessageBodyString.Length;
            }
            else
            {
                messageBody = Encoding.ASCII.GetString(_requestMessageBodyBytes);
                messageBodyCharacters = _requestMessageBodyBytes.Length;
            }

            // For example, string body "abc" inside a changeset is reported as Content-Length 5.
            if (isInChangeSet)
            {
                //adding 2 as the characters before and after the message body when inside a changeset doesn't get counted.
                messageBodyCharacters += 2;
            }

            var version = "HTTP/1.1";
            var method = _requestMessageType;
            var uri = new Uri(_url);
            var host = uri.Host;
            //in changesets must include everything after '/', no query strings allowed.
            var pathSegments = uri.PathAndQuery.Split('/');
            // Keeps only the text after the last '/', so "/odata/svc/Customers" becomes
            // "Customers".
            var path = pathSegments[pathSegments.Length - 1];
            var contentType = _requestHeaders.ContainsKey("Content-Type") ? _requestHeaders["Content-Type"] : null;

            if (messageBodyCharacters == 0)
            {
                return string.Format("{0} {1} {2}\nHost: {3}\n", method, path, version, host);
            }
            else
            {
                // Differs from GenerateMessage only by the "\n" after the body.
                return string.Format("{0} {1} {2}\nHost: {3}\nContent-Type: {4}\nContent-Length: {5}\n\n{6}\n", method, path, version, host, contentType, messageBodyCharacters, messageBody);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
