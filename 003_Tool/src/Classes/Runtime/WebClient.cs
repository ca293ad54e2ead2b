/*
 * Wraps HttpWebRequest so that each SendMessage call sends one HTTP request and keeps the result
 * on the instance. Callers set Url, RequestMessageType, RequestHeaders, a body and optionally an
 * authentication mode. SendMessage then builds a new request, applies timeout, method, headers,
 * credentials and body in a fixed order, and InternalSend reads the status, headers and a buffered
 * copy of the response. Failures while writing the body and error responses both surface as
 * WebServiceCallFailedException, with the error details also kept in the Exception properties.
 * GenerateMessage and GenerateODataMessageForBatch render the same settings as raw HTTP request
 * text instead of sending them.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using Tool;
using System.Net;
using System.IO;

namespace Tool.Classes.Runtime
{
    internal class WebClient
    {
        string _url;
        string _requestMessageType;
        string _requestMessageBodyString;
        byte[] _requestMessageBodyBytes;
        Dictionary<string, string> _requestHeaders;
        string _responseStatusDescription;
        int _responseStatus;
        Dictionary<string, string> _responseHeaders;
        string _responseBodyString;
        int _connectionTimeoutSecs;
        HttpWebRequest _webRequest;
        /// <summary>
        /// Set by the body setters and reset only by the constructor. It decides between body and
        /// no-body handling in SetInternalBodyStream and in both message generators.
        /// </summary>
        bool _hasMessageBody;
        int _exceptionHresult;
        string _exceptionMessage;
        WebExceptionStatus _exceptionStatus;
        bool _exceptionRaised;
        /// <summary>
        /// Buffered copy of the last response; ResponseBodyString, ResponseStream and
        /// ResponseBinaryStream all read from it.
        /// </summary>
        BufferedHttpWebResponse _responseStream;
        Tool.Enums.Runtime.HttpAuthenticationType _authenticationType;
        string _username;
        string _password;
        string _domain;
        string _consumerKey;
        string _consumerSecret;
        string _accessKey;
        string _accessToken;
        string _signatureMethod;
        Dictionary<string, string> _queryParameters;

        public WebClient()
        {
            _url = string.Empty;
            _requestMessageType = string.Empty;
            _requestMessageBodyString = string.Empty;
            _requestMessageBodyBytes = null;
            // Header lookups ignore case, so Content-Type and content-type are the same key.
            _requestHeaders = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            _responseStatusDescription = string.Empty;
            _responseStatus = 0;
            _responseHeaders = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            _responseBodyString = string.Empty;
            _connectionTimeoutSecs = 60;
            _webRequest = null;
            _hasMessageBody = false;
            _exceptionHresult = 0;
            _exceptionMessage = string.Empty;
            _exceptionStatus = WebExceptionStatus.Success;
            _exceptionRaised = false;
            _responseStream = null;
            _authenticationType = Tool.Enums.Runtime.HttpAuthenticationType.None;
            _username = String.Empty;
            _password = String.Empty;
            _domain = String.Empty;
        }

        /// <summary>
        /// Url for HTTP request.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Httpmethod for HTTP request
        /// </summary>
        public string RequestMessageType
        {
            get { return _requestMessageType; }
            set { _requestMessageType = value; }
        }

        /// <summary>
        /// EXPERIMENTAL
        /// </summary>
        public string RequestMessageBodyString
        {
            get { return _requestMessageBodyString; }
            set
            {
                // Null or empty input is ignored, so a body that has been set cannot be cleared
                // through this setter.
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
                // A zero-length array is stored but does not mark the request as having a body.
                if (_requestMessageBodyBytes.Length != 0)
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

        /// <summary>
        ///  Value of HTTP response status code.
        /// </summary>
        public int ResponseStatusCode
        {
            get { return _responseStatus; }
        }

        /// <summary>
        /// Description of HTTP response status code.
        /// </summary>
        public string ResponseStatusDescription
        {
            get { return _responseStatusDescription; }
        }

        /// <summary>
        /// Dictionary of HTTP response headers.
        /// </summary>
        public Dictionary<string, string> ResponseHeaders
        {
            get { return _responseHeaders; }
        }

        /// <summary>
        /// Timeout value of HTTP connections.
        /// </summary>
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

        /// <summary>
        /// Text of HTTP response body.
        /// </summary>
        public string ResponseBodyString
        {
            get
            {
                // The text is read on the first access after a send, and SendMessage clears it so
                // the next response is read again. An empty response text is read again on each
                // access.
                if (_responseBodyString == string.Empty && _responseStream != null)
                {
                    _responseBodyString = _responseStream.ResponseText;
                }

                return _responseBodyString;
            }
        }


        public Stream ResponseStream
        {
            get { return _responseStream.GetResponseStream(); }
        }

        public Stream ResponseBinaryStream
        {
            get { return _responseStream.GetResponseBinaryStream(); }
        }

        public void SendMessage()
        {
            // Only the cached body text and status description are reset here; the status code,
            // response headers and buffered response keep their earlier values until a new
            // response replaces them.
            _responseBodyString = string.Empty;
            _responseStatusDescription = string.Empty;

            // The order matters. The method must be set before SetInternalAuth, because the OAuth
            // signature reads it. Headers such as Content-Type and Content-Length must be on the
            // request before SetInternalBodyStream opens the request stream, because
            // HttpWebRequest no longer accepts them after that.
            CreateInternalWebRequest();
            SetInternalTimeout();
            SetInternalHttpMethod();
            SetInternalRequestHeaders();
            SetInternalAuth();
            SetInternalBodyStream();
            InternalSend();

        }

        public void SetTransparentWindowsAuth()
        {
            _authenticationType = Tool.Enums.Runtime.HttpAuthenticationType.WindowsTransparent;
        }

        public void SetNamedWindowsAuth(string username, string password, string domain)
        {
            _authenticationType = Tool.Enums.Runtime.HttpAuthenticationType.WindowsNamed;
            _username = username;
            _password = password;
            _domain = domain;

        }


        public void SetBasicDigestAuth(string username, string password)
        {
            _authenticationType = Tool.Enums.Runtime.HttpAuthenticationType.Basic;
            _username = username;
            _password = password;
        }

        public void SetOpenAuth(string accessToken, string consumerSecret, string consumerKey, string accessKey,
            string signatureMethod)
        {
            _authenticationType = Tool.Enums.Runtime.HttpAuthenticationType.Open;
            _consumerKey = consumerKey;
            _accessKey = accessKey;
            _accessToken = accessToken;
            _consumerSecret = consumerSecret;
            _signatureMethod = signatureMethod;
        }

        public string GenerateMessage()
        {
            string body;
            int length;
            if (!_hasMessageBody)
            {
                body = "";
                length = 0;
            }
            else if (!string.IsNullOrEmpty(_requestMessageBodyString))
            {
                body = _requestMessageBodyString;
                length = _requestMessageBodyString.Length;
            }
            else
            {
                body = System.Text.Encoding.ASCII.GetString(_requestMessageBodyBytes);
                length = _requestMessageBodyBytes.Length;
            }
            var httpMethod = _requestMessageType;

            var uri = new Uri(_url);
            var host = uri.Host;
            var resource = uri.PathAndQuery;

            // A missing Content-Type header gives null here.
            var contentType = _requestHeaders.ContainsKey("Content-Type") ? _requestHeaders["Content-Type"] : null;

            // Build the body as well
            if (length == 0)
            {
                return string.Format("{0} {1} HTTP/1.1\nHost: {2}\n", httpMethod, resource, host);
            }


            // A null Content-Type is formatted as an empty value, leaving 'Content-Type: ' with
            // nothing after it.
            return string.Format("{0} {1} HTTP/1.1\nHost: {2}\nContent-Type: {3}\nContent-Length: {4}\n\n{5}", httpMethod, resource, host, contentType, length, body);

        }

        void CreateInternalWebRequest()
        {
            // An empty Url leaves _webRequest null, and the setup steps that check for null then
            // do nothing.
            if (_url != string.Empty)
            {
                _webRequest = (HttpWebRequest)WebRequest.Create(_url);
            }
        }

        void SetInternalHttpMethod()
        {
            if (_webRequest != null)
            {
                _webRequest.Method = _requestMessageType;
            }
        }

        void SetInternalRequestHeaders()
        {
            if (_webRequest != null)
            {
                foreach (KeyValuePair<string, string> item in _requestHeaders)
                {

                    // Exceptions in .NET for restricted headers...
                    var name = item.Key.ToLower();
                    // Matching on the lower-cased name handles any casing. Restricted headers must
                    // go through HttpWebRequest properties because Headers.Add rejects them.
                    switch (name)
                    {
                        case "accept":
                            _webRequest.Accept = item.Value;
                            break;
                        // The Connection property rejects the values keep-alive and close, which
                        // is why those two are routed to KeepAlive.
                        case "connection":
                            // Keep-alive and close, in any casing, map to KeepAlive; any other
                            // value is passed to Connection.
                            if (string.Equals(item.Value, "Keep-alive", StringComparison.OrdinalIgnoreCase))
                            {
                                _webRequest.KeepAlive = true;
                            }
                            else if (string.Equals(item.Value, "close", StringComparison.OrdinalIgnoreCase))
                            {
                                _webRequest.KeepAlive = false;
                            }
                            else
                            {
                                _webRequest.Connection = item.Value;
                            }
                            break;
                        case "content-length":
                            // The value must be a whole number, or long.Parse throws.
                            _webRequest.ContentLength = long.Parse(item.Value);
                            break;
                        case "content-type":
                            _webRequest.ContentType = item.Value;
                            break;
                        case "expect":
                            _webRequest.Expect = item.Value;
                            break;
                        case "if-modified-since":
                            DateTime dt;
                            if (DateTime.TryParse(item.Value, out dt))
                            {
                                _webRequest.IfModifiedSince = dt;
                            }
                            else
                            {
                                WebServiceRuntimeTracer.Tracer.DebugTrace( "Unable to parse if-modified-since header", item.Value);
                            }
                            break;
                        case "range":
                            // A Range header is only traced and is not sent.
                            WebServiceRuntimeTracer.Tracer.DebugTrace( "Http header not implemented yet", string.Format("{0}: {1}", item.Key, item.Value));
                            break;
                        case "referer":
                            _webRequest.Referer = item.Value;
                            break;
                        // TransferEncoding can only be set while SendChunked is true and rejects
                        // any value containing chunked, so SendChunked is set first and a chunked
                        // value is not copied.
                        case "transfer-encoding":
                            // chunked itself comes from SendChunked.
                            _webRequest.SendChunked = true;
                            if (item.Value == null || item.Value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                _webRequest.TransferEncoding = item.Value;
                            }
                            break;
                        case "user-agent":
                            _webRequest.UserAgent = item.Value;
                            break;
                        case "date": // Restricted. The system sets it.
                            break;
                        case "host": // Restricted. The system sets it.
                            break;
                        default:
                            // Any other header goes through the header collection; a restricted
                            // name not handled by this switch makes Add throw.
                            _webRequest.Headers.Add(item.Key, item.Value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies five typed properties first, then every raw header. Because the dictionary
        /// ignores case, a raw header with the same name overwrites the typed value. Without a
        /// Content-Length header, the typed value is -1. Entries with other names from earlier
        /// responses stay.
        /// </summary>
        void SetInternalReponseHeaders(HttpWebResponse webResponse)
        {
            if (webResponse != null)
            {
                _responseHeaders["Content-Encoding"] = webResponse.ContentEncoding;
                _responseHeaders["Content-Length"] = webResponse.ContentLength.ToString();
                _responseHeaders["Content-Type"] = webResponse.ContentType;
                _responseHeaders["Last-Modified"] = webResponse.LastModified.ToString();
                _responseHeaders["Server"] = webResponse.Server;

                foreach (string name in webResponse.Headers.AllKeys)
                {
                    _responseHeaders[name] = webResponse.Headers[name];
                }
            }
        }

        void SetInternalAuth()
        {
            var cc = new CredentialCache();

            // Every mode except None reads _webRequest, so this step relies on
            // CreateInternalWebRequest having produced a request.
            switch (_authenticationType)
            {
                case Tool.Enums.Runtime.HttpAuthenticationType.None:
                    break;
                case Tool.Enums.Runtime.HttpAuthenticationType.WindowsTransparent:
                    _webRequest.Credentials = CredentialCache.DefaultCredentials;
                    _webRequest.UseDefaultCredentials = true;
                    break;
                case Tool.Enums.Runtime.HttpAuthenticationType.WindowsNamed:
                    _webRequest.Credentials = new NetworkCredential(_username, _password, _domain);
                    break;
                case Tool.Enums.Runtime.HttpAuthenticationType.Digest:
                // Digest and Basic share one NetworkCredential; the scheme used follows the
                // server's challenge.
                case Tool.Enums.Runtime.HttpAuthenticationType.Basic:
                    _webRequest.Credentials = new NetworkCredential(_username, _password);
                    break;
                case Tool.Enums.Runtime.HttpAuthenticationType.Open:
                    // Runs after the headers are applied, so this Authorization value replaces any
                    // Authorization taken from RequestHeaders.
                    SetOAuthAuthorizationHeader(_webRequest);
                    break;
            }
            
        }

        /// <summary>
        /// Signs with the request's final URI and method, so SetInternalHttpMethod must run first.
        /// The access key is passed as the token secret.
        /// </summary>
        private void SetOAuthAuthorizationHeader(HttpWebRequest _webRequest)
        {
            _webRequest.Headers["Authorization"] = OAuthHelper.CreateAuthorizationHeader(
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

        private Dictionary<string, string> GetQueryParameters()
        {
            Dictionary<string, string> queryParameters = new Dictionary<string, string>();

            //  Check for form data request
            if (RequestHeaders.ContainsKey("Content-Type") && 
                RequestHeaders["Content-Type"] == "application/x-www-form-urlencoded")
            {
                queryParameters = GetQueryParameters(RequestMessageBodyString);
            }
            else
            {
                Uri uri = new Uri(Url);
                if(uri.Query.Length > 0)
                {
                    var queryString = uri.Query.Substring(1);
                    queryParameters = GetQueryParameters(queryString);
                }
            }
            return queryParameters;
        }

        /// <summary>
        /// Splits on &amp; and then =, keeping only parts with exactly one '='. 'flag' and 'a=b=c'
        /// are dropped, a repeated key keeps its first value, and nothing is URL-decoded.
        /// </summary>
        private Dictionary<string, string> GetQueryParameters(string query)
        {
            Dictionary<string, string> queryParameters = new Dictionary<string, string>();
            var queryParams = query.Split(new[] { '&' });

            foreach (var item in queryParams)
            {
                var paramKeyValue = item.Split(new[] { '=' });
                   
                if(paramKeyValue.Length == 2 && !queryParameters.ContainsKey(paramKeyValue[0]))
                {
                    queryParameters.Add(paramKeyValue[0], paramKeyValue[1]);
                }
            }

            return queryParameters;
        }

        void SetInternalBodyStream()
        {
            // Put message body on the stream
            if (_webRequest != null)
            {
                if (!_hasMessageBody)
                {
                    // A POST without a body still declares a Content-Length of 0.
                    if (_requestMessageType == "POST")
                    {
                        _webRequest.ContentLength = 0;
                    }
                    return;
                }

                try
                {
                    // An empty string body means the byte array holds the body.
                    if (_requestMessageBodyString == string.Empty)
                    {
                        Stream requestStream = _webRequest.GetRequestStream();
                        requestStream.Write(_requestMessageBodyBytes, 0, _requestMessageBodyBytes.Length);
                        requestStream.Close();
                    }
                    else
                    {
                        Stream requestStream = _webRequest.GetRequestStream();
                        // UTF-8 encoding keeps non-ASCII characters intact.
                        byte[] data = new UTF8Encoding().GetBytes(_requestMessageBodyString);
                        requestStream.Write(data, 0, data.Length);
                        requestStream.Close();
                    }

                }
                catch (Exception e)
                {
                    System.Text.StringBuilder exceptionText = new System.Text.StringBuilder();
                    // Collects the message of the exception and of each inner exception, one per
                    // line.
                    for (var inner = e; inner != null; inner = inner.InnerException)
                    {
                        exceptionText.AppendLine(inner.Message);
                    }

                    // throw tool-spesific exception, so the caller stack and our generated
                    // exception will identify in ErrorCatcher
                    throw new solvelio.Exceptions.WebServiceCallFailedException(exceptionText.ToString());
                }

            }
        }

        void SetInternalTimeout()
        {
            // Set timeout for connection...
            if (_webRequest != null)
            {
                // The default of 60 seconds gives 60000 ms; the product must stay within the int
                // range.
                _webRequest.Timeout = _connectionTimeoutSecs * 1000; // s => ms conversion
            }
        }

        void InternalSend()
        {
            if (_webRequest != null)
            {
                WebResponse response = null;
                try
                {
                    // Reset on every send so that an earlier failure does not carry over.
                    _exceptionRaised = false;
                    response = _webRequest.GetResponse();
                }
                catch (WebException we)
                {
                    _exceptionRaised = true;
                    _exceptionStatus = we.Status;
                    _exceptionMessage = we.Message;
                    WebServiceRuntimeTracer.Tracer.TraceException( "Exception from http web request", we);  
                    // Error status codes such as 404 raise WebException but still carry the
                    // server's response, which is used below; for timeouts or connection failures,
                    // Response is null.
                    response = we.Response;
                }
                

                // Immediately read response stream and populate headers
                if (response != null)
                {
                    // Status, headers and a buffered copy are taken before any exception is
                    // thrown, so ResponseStatusCode and ResponseHeaders describe error responses
                    // too.
                    HttpWebResponse webResponse = response as HttpWebResponse;
                    if (webResponse != null)
                    {
                        _responseStatus = (int) webResponse.StatusCode;
                        _responseStatusDescription = webResponse.StatusDescription;

                        SetInternalReponseHeaders(webResponse);

                        _responseStream = new BufferedHttpWebResponse(webResponse);
                    }
                }


                if (_exceptionRaised)
                {
                    System.Text.StringBuilder exceptionText = new System.Text.StringBuilder();
                    // First part of the string is the Web Exception text
                    exceptionText.AppendFormat("{2} {1} {0}",
                        _url, _exceptionStatus, _exceptionMessage );

                    // Add the web server response if we have one.
                    if (_responseStream != null)
                    {
                        exceptionText.Append("\nthe web server returned:\n");
                        try
                        {
                            // Reading the body can itself fail; that failure is replaced by a
                            // fixed note so that the original error is still thrown.
                            exceptionText.Append(ResponseBodyString);
                        }
                        catch (Exception)
                        {
                            exceptionText.Append("could not read web server response");
                        }
                    }

                    // throw tool-spesific exception, so the caller stack and our generated
                    // exception will identify in ErrorCatcher
                    throw new  solvelio.Exceptions.WebServiceCallFailedException(exceptionText.ToString());
                }
            }
        }

        internal string GenerateODataMessageForBatch(bool isInChangeSet)
        {
            string body;
            int length;
            if (!_hasMessageBody)
            {
                body = "";
                length = 0;
            }
            else if (!string.IsNullOrEmpty(_requestMessageBodyString))
            {
                body = _requestMessageBodyString;
                length = _requestMessageBodyString.Length;
            }
            else
            {
                body = System.Text.Encoding.ASCII.GetString(_requestMessageBodyBytes);
                length = _requestMessageBodyBytes.Length;
            }

            if (isInChangeSet)
            {
                length += 2;
            }

            var httpMethod = _requestMessageType;

            var uri = new Uri(_url);
            var host = uri.Host;
            var resources = uri.PathAndQuery.Split(new[] {'/'});
            var resource = resources[resources.Length - 1];

            var contentType = _requestHeaders.ContainsKey("Content-Type") ? _requestHeaders["Content-Type"] : null;

            // Build the body as well
            if (length == 0)
            {
                return string.Format("{0} {1} HTTP/1.1\nHost: {2}\n", httpMethod, resource, host);
            }


            // The stated Content-Length counts the body plus the change-set adjustment, not the
            // trailing \n.
            return string.Format("{0} {1} HTTP/1.1\nHost: {2}\nContent-Type: {3}\nContent-Length: {4}\n\n{5}\n", httpMethod, resource, host, contentType, length, body);
        }
    }
}
