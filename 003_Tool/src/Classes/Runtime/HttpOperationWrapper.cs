/*
 * Wraps one configured HTTP operation so it can be sent as a single request or as one part of a
 * batch. LoadCallData must run first. It fills a per-wrapper namespace resolver with parameters,
 * input XML, document text and headers, expands the URL, body and headers from that state, and
 * loads them into a WebClient. DoCall then sends the request and turns the response into output
 * XML rooted at the operation's name, or into error XML if the call fails. For batches,
 * GenerateBatchMessage builds the part from the same resolver and client state, and setting
 * BatchResponse parses the returned raw part into output or error XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.ServiceModel.Syndication;
using System.Xml.Schema;
using System.Runtime.Serialization.Json;
using TIAPI.StrongTypes;
using Argotic.Syndication.Specialized;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// One instance serves the single operation given to its constructor, and all four interfaces
    /// share the same resolver, WebClient and output fields.
    /// </summary>
    public class HttpOperationWrapper : Tool.Interfaces.Runtime.ISendWebServiceMessage,
                Tool.Interfaces.Runtime.IWebServiceOperationCall,
                Tool.Interfaces.Runtime.IWebServiceRuntimeStatusInformation,
                Tool.Interfaces.Runtime.ICanBeSentInABatch
                

    {
        /// <summary>
        /// The operation definition that drives URL, body, header and response handling. Its
        /// ParentWebService is cached in _thisWebService.
        /// </summary>
        private Lanrinex.HttpOperation _thisOperation;
        private Lanrinex.HttpWebService _thisWebService;
        private Lanrinex.Lanrinex _thisLanrinex;
        private IStoreEntry _stepData;
        private IStoreEntry _globalData;
        private IStatusUpdater _statusUpdater;
        private ILogger _logger;
        /// <summary>
        /// Holds the per-call state (Parameters, XML, Document, Headers, URL, MessageBody) that the
        /// Generate methods read and write, and expands text that contains markers.
        /// </summary>
        private Tool.Interfaces.Runtime.IWebServiceNamespaceResolver _webServiceNamespaceResolver;

        /// <summary>
        /// The success result, rooted at the operation name. Only GenerateOutput and
        /// GenerateBatchOutput assign it, and the BatchResponse setter clears it.
        /// </summary>
        private string _outputXml;
        /// <summary>
        /// The failure result, with the same root as the success result. LoadCallData and the
        /// BatchResponse setter clear it, and the three error generators fill it.
        /// </summary>
        private string _errorXml;
        /// <summary>
        /// These two fields refer to the resolver's own dictionaries, because Dictionary is a
        /// reference type, so the constructor's writes land in the resolver.
        /// </summary>
        private Dictionary<string, string> _thisMultiServiceConstants;
        private Dictionary<string, string> _thisServiceConstants;
        /// <summary>
        /// LoadWebClient loads this client and DoCall sends it. Output generation then reads the
        /// response headers, body and streams from it.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// The raw call data XML, parsed twice: once by InitialiseDataModel and once by
        /// GenerateHeaders.
        /// </summary>
        private string _xmlCallData;
        private string _callInputSchema;
        /// <summary>
        /// InitialiseDataModel reads the stream to its end and disposes it, so a stream can only be
        /// used for one load.
        /// </summary>
        private Stream _documentStream;
        private string _documentContentType;
        private StepProgressUpdateHelper _stepProgressUpdateHelper;
        /// <summary>
        /// Always holds the two keys added by SetupBatchBoundaryHeaders. GenerateODataBatch
        /// overwrites their values.
        /// </summary>
        private Dictionary<string, string> _batchHttpBoundaryHeaders;
        private string _batchHttpBody;
        private string _batchxmlBody;
        private string _batchResponse;

        /// <summary>
        /// Steps run in this order: create the resolver, copy constants, set the service URL and
        /// register functions, so every later expansion sees them.
        /// </summary>
        public HttpOperationWrapper(Lanrinex.HttpOperation thisOperation, Lanrinex.Lanrinex thisLanrinex, solvelio.Interfaces.IWebServiceNamespaceResolverFactory resolverFactory)
        {
            _thisOperation = thisOperation;
            _thisLanrinex = thisLanrinex;
            _thisWebService = _thisOperation.ParentWebService;

            // The resolver is created per wrapper. Constants from the Lanrinex and the web service are
            // copied into its dictionaries, and later entries overwrite earlier ones with the same
            // name.
            _webServiceNamespaceResolver = resolverFactory.CreateInstance();

            _thisMultiServiceConstants = _webServiceNamespaceResolver.ThisMultiService.Constants;
            foreach (Lanrinex.ExportParameter export in _thisLanrinex.Constants)
            {
                _thisMultiServiceConstants[export.Name] = export.Value;
            }

            _thisServiceConstants = _webServiceNamespaceResolver.ThisService.Constants;
            foreach (Lanrinex.ExportParameter export in _thisWebService.Constants)
            {
                _thisServiceConstants[export.Name] = export.Value;
            }

            _webClient = new WebClient();

            // This is the raw configured service URL. The operation's own URL is expanded later,
            // in GenerateUrl.
            _webServiceNamespaceResolver.ThisService.URL = _thisWebService.Url.Value;

            foreach (Lanrinex.Function function in _thisWebService.Functions)
            {
                // Each function body of the web service is registered with the resolver before any
                // text is expanded.
                _webServiceNamespaceResolver.AddFunction(function.Body);
            }

            SetupBatchBoundaryHeaders();
        }

        /// <summary>
        /// Both keys start with empty values. Until GenerateODataBatch runs,
        /// BatchHttpBoundaryHeadersString therefore yields lines such as "Content-Type:" with
        /// nothing after the colon.
        /// </summary>
        private void SetupBatchBoundaryHeaders()
        {
            _batchHttpBoundaryHeaders = new Dictionary<string, string>();
            // Gets reset when we know content.
            _batchHttpBoundaryHeaders.Add(BatchBoundaryHeader.ContentType, "");
            _batchHttpBoundaryHeaders.Add(BatchBoundaryHeader.ContentTransferEncoding, "");
        }

        /// <summary>
        /// Requires LoadCallData first. Only WebServiceCallFailedException is turned into error
        /// XML; other exceptions pass through with _errorXml left empty. A status code of 0 is
        /// handled as a communication failure that uses the exception message, and any other code
        /// builds HTTP error XML from the response body. The exception is rethrown after _errorXml
        /// is set, so a caller's handler can read ErrorXml.
        /// </summary>
        public void DoCall()
        {
            try
            {
                _webClient.SendMessage();
                GenerateOutput();
            }
            catch (solvelio.Exceptions.WebServiceCallFailedException e)
            {
                if (_webClient.ResponseStatusCode == 0)
                {
                    GenerateNonHTTPErrorOutput(e.Message);
                }
                else
                {
                    GenerateHTTPErrorOutput(_webClient.ResponseStatusCode, _webClient.ResponseStatusDescription);
                }

                throw e;
            }
        }

        /// <summary>
        /// Builds
        /// &lt;Op&gt;&lt;ErrorData&gt;&lt;ErrorInformation&gt;&lt;HTTPCode&gt;CommunicationError&lt;/HTTPCode&gt;&lt;HTTPDescription&gt;message&lt;/HTTPDescription&gt;&lt;/ErrorInformation&gt;&lt;/ErrorData&gt;&lt;/Op&gt;.
        /// This is the same shape as HTTP errors, but without a Detail element. The operation name
        /// must be a valid XML element name, or CreateElement throws.
        /// </summary>
        private void GenerateNonHTTPErrorOutput(string message)
        {
            XmlDocument xmlErrorOutput = new XmlDocument();
            XmlNode responseNode = xmlErrorOutput.AppendChild(xmlErrorOutput.CreateElement(_thisOperation.Name));
            XmlNode httpErrorDataNode = responseNode.AppendChild(xmlErrorOutput.CreateElement("ErrorData"));
            XmlNode errorInfoNode = httpErrorDataNode.AppendChild(xmlErrorOutput.CreateElement("ErrorInformation"));
            XmlNode codeNode = errorInfoNode.AppendChild(xmlErrorOutput.CreateElement("HTTPCode"));
            codeNode.InnerText = "CommunicationError";

            XmlNode descriptionNode = errorInfoNode.AppendChild(xmlErrorOutput.CreateElement("HTTPDescription"));
            descriptionNode.InnerText = message;
            _errorXml = xmlErrorOutput.OuterXml;
        }

        /// <summary>
        /// Takes the error body as text from the WebClient and passes it to the shared builder
        /// below.
        /// </summary>
        private void GenerateHTTPErrorOutput(int statusCode, string description)
        {
            string errorData = _webClient.ResponseBodyString;

            GenerateHTTPErrorOutput(errorData, statusCode, description);
        }

        /// <summary>
        /// Only the children of the error body's root are copied into Detail, not the root itself.
        /// For example, 404 "Not Found" with body &lt;err&gt;&lt;code&gt;5&lt;/code&gt;&lt;/err&gt;
        /// gives HTTPCode 404, HTTPDescription "Not Found" and Detail &lt;code&gt;5&lt;/code&gt;. A
        /// non-XML body ends up as a text child of Detail.
        /// </summary>
        private void GenerateHTTPErrorOutput(string errorData, int statusCode, string description)
        {
            XmlDocument xmlData = new XmlDocument();
            try
            {
                xmlData.LoadXml(errorData);
            }
            catch (XmlException)
            {
                // An empty or non-XML error body (an HTML page) is kept as the text of an
                // ErrorMessage element, so the original error is still reported.
                xmlData = new XmlDocument();
                xmlData.AppendChild(xmlData.CreateElement("ErrorMessage")).InnerText = errorData;
            }
            XmlNode xmlResults = xmlData.DocumentElement;

            XmlDocument xmlErrorOutput = new XmlDocument();
            XmlNode responseNode = xmlErrorOutput.AppendChild(xmlErrorOutput.CreateElement(_thisOperation.Name));
            XmlNode httpErrorDataNode = responseNode.AppendChild(xmlErrorOutput.CreateElement("ErrorData"));
            XmlNode errorInfoNode = httpErrorDataNode.AppendChild(xmlErrorOutput.CreateElement("ErrorInformation"));
            XmlNode codeNode = errorInfoNode.AppendChild(xmlErrorOutput.CreateElement("HTTPCode"));
            codeNode.InnerText = Convert.ToString(statusCode);

            XmlNode descriptionNode = errorInfoNode.AppendChild(xmlErrorOutput.CreateElement("HTTPDescription"));
            descriptionNode.InnerText = description;

            // File or URL Error Data
            XmlNode errorDataNode = errorInfoNode.AppendChild(xmlErrorOutput.CreateElement("Detail"));

            // If importing fails part way, Detail keeps the children already copied, and the error
            // XML is still written.
            try
            {
                foreach (XmlNode errorNode in xmlResults.ChildNodes)
                {
                    errorDataNode.AppendChild(xmlErrorOutput.ImportNode(errorNode, true));
                }
            }
            catch (Exception)
            {
            }
            _errorXml = xmlErrorOutput.OuterXml;
        }

        #region IWebServiceOperationCall Members

        /// <summary>
        /// Keeps the step and global store entries and the logger on the wrapper. It does not touch
        /// the resolver or the WebClient.
        /// </summary>
        public void InitialiseOp(TIAPI.StrongTypes.IStoreEntry stepData, TIAPI.StrongTypes.IStoreEntry globalData, TIAPI.StrongTypes.IStatusUpdater statusUpdater, TIAPI.StrongTypes.ILogger logger, System.Xml.Schema.XmlSchemaSet resolvedOperationSchema, solvelio.Interfaces.IConfigurationCollectionFactory ccFactory, solvelio.Interfaces.IWebServiceNamespaceResolverFactory resolverFactory)
        {
            _stepData = stepData;
            _globalData = globalData;
            _logger = logger;
        }

        /// <summary>
        /// The order matters. Parameters, input XML and document text must be in the resolver
        /// before GenerateUrl expands them. The OData and SData body builders take the expanded
        /// URL. GenerateHeaders then overlays call-data headers and configured headers onto
        /// whatever Content-Type the body step set. LoadWebClient copies the final state.
        /// </summary>
        public void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType, string cookies)
        {
            // Store stuff we'll need later in the call
            _xmlCallData = xmlCallData;
            // Clears any previous failure, so ErrorXml describes only this load and its call.
            // _outputXml is not cleared here.
            _errorXml = string.Empty;
            this._documentStream = documentStream;
            this._documentContentType = documentContentType;

            InitialiseDataModel();

            GenerateUrl();

            GenerateMessageBody();

            GenerateHeaders();

            LoadWebClient();
        }

        /// <summary>
        /// Only a root with no namespace gets an xmlns attribute; a root that already has one is
        /// returned as reparsed markup. For example,
        /// &lt;Order&gt;&lt;Id&gt;1&lt;/Id&gt;&lt;/Order&gt; with "urn:x" is returned as &lt;Order
        /// xmlns="urn:x"&gt;&lt;Id&gt;1&lt;/Id&gt;&lt;/Order&gt;. The xml must be well-formed, or
        /// LoadXml throws.
        /// </summary>
        private string AddTargetNamespace(string xml, string targetNamespace)
        {
            XmlDocument xmlNoTargetNamespace = new XmlDocument();
            XmlDocument xmlWithTargetNamespace = new XmlDocument();
            xmlNoTargetNamespace.LoadXml(xml);

            // Only change if needed. 
            if (string.IsNullOrEmpty(xmlNoTargetNamespace.DocumentElement.NamespaceURI))
            {
                xmlNoTargetNamespace.DocumentElement.SetAttribute("xmlns", targetNamespace);
            }
            xmlWithTargetNamespace.LoadXml(xmlNoTargetNamespace.OuterXml);

            return xmlWithTargetNamespace.OuterXml;
        }

        /// <summary>
        /// False both for a schema that could not be parsed (null) and for one with an empty
        /// targetNamespace, so the two cases are handled the same way.
        /// </summary>
        private bool TargetNamespaceExists(XmlSchema schema)
        {
            return schema != null && !string.IsNullOrEmpty(schema.TargetNamespace);
        }

        /// <summary>
        /// Any read failure, including null text or an invalid schema, returns null instead of
        /// throwing, so a bad input schema behaves like one with no target namespace.
        /// </summary>
        private XmlSchema CreateSchemaObjectFromString(string schema)
        {
            try
            {
                return XmlSchema.Read(new StringReader(schema), null);
            }
            catch
            {
                return null;
            }
        }

        public string OutputXmlSchema
        {
            get { throw new NotImplementedException("OutputXmlSchema is not supported on the HttpOperationWrapper. Read from the Step Configuration"); }
        }

        public string OutputXml
        {
            get { return _outputXml; }
        }

        public string ErrorXml
        {
            get { return _errorXml; }
        }

        public Stream OutputDocumentStream
        {
            get { return null; }
        }

        public string OutputDocumentContentType
        {
            get { return ""; }
        }

        public string InputXmlSchema
        {
            get { return "tbd"; }
        }

        public int TotalCalls { get; set; }
        public int ThisCallNo { get; set; }

        #endregion

        #region ICanBeSentInABatch Members
        public Lanrinex.HttpOperation HttpOperation
        {
            get { return _thisOperation; }
        }
        public bool AllowCookieMapping
        {
            get { return false;  }
        }

        public string Cookies
        {
            get { return string.Empty; }
        }

        public Dictionary<string, string> BatchHttpBoundaryHeaders
        {
            get { return _batchHttpBoundaryHeaders; }
        }
        /// <summary>
        /// Writes one "Name:Value" line per entry, in the dictionary's enumeration order, with no
        /// space after the colon. After GenerateODataBatch it yields
        /// "Content-Type:application/http" and "Content-Transfer-Encoding:binary", each followed by
        /// the writer's newline.
        /// </summary>
        public string BatchHttpBoundaryHeadersString
        {
            get
            {
                StringWriter sw = new StringWriter();
                foreach (KeyValuePair<string, string> kvp in BatchHttpBoundaryHeaders)
                {
                    sw.WriteLine(String.Format("{0}:{1}", kvp.Key, kvp.Value));
                }
                return sw.ToString();
            }
        }

        public string BatchHttpBody
        {
            get { return _batchHttpBody; }
        }

        public string BatchXmlBody
        {
            get { return _batchxmlBody; }
        }

        #endregion
        #region ICanBeSentInABatch
        /// <summary>
        /// set the response obtained from the batch call.
        /// </summary>
        public string BatchResponse
        {
            // Setting this is what produces output for a batched call. Nothing is sent here; the
            // value is the raw text of one part of the batch reply.
            set
            {
                // Both results are cleared first, so after parsing only the one for this response
                // is filled.
                _outputXml = string.Empty;
                _errorXml = string.Empty;
                _batchResponse = value;
                // The headers, body and status line all come from the same raw part, and the body
                // is taken from the first "<?xml". A part with no XML declaration (a 204) has an
                // empty body.
                string xmlResponse = GetDataFromBatchResponse(_batchResponse);
                Dictionary<string, string> headers = GetHeadersFromBatchResponse(_batchResponse);
                string httpDescription = string.Empty;
                int httpcode = GetHttpCodeFromBatchResponse(_batchResponse, out httpDescription);
                // Any 2xx code, such as 201 for a create or 204 for an update, counts as success.
                // Any other code goes to error output.
                if (httpcode >= (int)System.Net.HttpStatusCode.OK && httpcode <= 299)
                {
                    GenerateBatchOutput(xmlResponse, headers);
                }
                else
                {
                    GenerateHTTPErrorOutput(xmlResponse, httpcode, httpDescription);
                }
            }
        }

        /// <summary>
        /// For a part containing "HTTP/1.1 404 Not Found\r\n", the text between the prefix and the
        /// next CRLF is "404 Not Found". Splitting it into at most two pieces gives code 404 and
        /// description "Not Found", with the description's inner spaces kept. The status line must
        /// have a reason phrase and end in CRLF, or the Substring or items[1] access throws.
        /// </summary>
        private int GetHttpCodeFromBatchResponse(string _batchResponse, out string httpDescription)
        {
            string prefix = "HTTP/1.1 ";
            int start = _batchResponse.IndexOf(prefix) + prefix.Length;

            int end = _batchResponse.IndexOf("\r\n", start);

            string[] items = _batchResponse.Substring(start, end - start).Split(new string[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);
            httpDescription = items[1];
            int code = Convert.ToInt32(items[0]);
            return code;
        }

        /// <summary>
        /// Keys and values are trimmed, and lookups are case-sensitive. For example, "Content-Type:
        /// application/atom+xml" gives key "Content-Type" and value "application/atom+xml", while
        /// "HTTP/1.1 201 Created" has no colon and is skipped.
        /// </summary>
        private Dictionary<string, string> GetHeadersFromBatchResponse(string _batchResponse)
        {
            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            int start = _batchResponse.IndexOf("<?xml");
            // Only the text before the XML declaration, or the whole part when it has none, is
            // treated as headers. This takes in the boundary and status lines too, but those are
            // dropped unless they split into exactly two parts on ':'.
            string[] headers = (start < 0 ? _batchResponse : _batchResponse.Substring(0, start)).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string header in headers)
            {
                // Each line is split at its first ':', so a value such as a URL or a time is kept
                // whole. When a name repeats, the first occurrence wins.
                string[] kvp = header.Split(new char[] { ':' }, 2);
                if (kvp.Length == 2 && !returnValue.ContainsKey(kvp[0].Trim()))
                {
                    returnValue.Add(kvp[0].Trim(), kvp[1].Trim());
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns everything from the first declaration to the end of the part, so any text that
        /// follows the XML in the part stays in the string.
        /// </summary>
        private string GetDataFromBatchResponse(string _batchResponse)
        {
            int xmlStart = _batchResponse.IndexOf("<?xml");
            return xmlStart < 0 ? string.Empty : _batchResponse.Substring(xmlStart);
        }

        /// <summary>
        /// Generates the batch message. For odata and sdata only as the xml response will be atom
        /// </summary>
        public void GenerateBatchMessage(bool isInChangeset)
        {
            // Requires LoadCallData first, because both branches read the resolver's body, headers
            // and URL, and OData also reads the loaded WebClient. Any other service type leaves
            // both batch bodies unchanged.
            switch (_thisWebService.Type)
            {
                case Lanrinex.WebServiceType.ODATA:
                    GenerateODataBatch(isInChangeset);
                    break;
                case Lanrinex.WebServiceType.SDATA:
                    GenerateSDataBatch();
                    break;
            }
        }
        /// <summary>
        /// Generates the SData Batch
        /// </summary>
        private void GenerateSDataBatch()
        {
           
            // The check is for null, not for empty, so the empty body that GenerateXmlMessageBody
            // sets when there is no input XML takes this branch and stays empty.
            if (_webServiceNamespaceResolver.ThisOperation.MessageBody != null)
            {
                
                _batchxmlBody = _webServiceNamespaceResolver.ThisOperation.MessageBody;
                foreach (var item in _webServiceNamespaceResolver.ThisOperation.Headers)
                {
                    // Only a header key spelled exactly "If-match" is written into the Atom XML,
                    // because the string comparison is case-sensitive.
                    if (item.Key == "If-match")
                    {
                        Tool.Classes.SDataMessageBuilderReader builder = new Tool.Classes.SDataMessageBuilderReader();
                        _batchxmlBody = builder.AddIfMatchHeaderToAtomXml(_batchxmlBody, item.Value);
                    }
                }
            }
            else
            {
                // With no body at all, a new Atom document is built from the operation's message
                // type and expanded URL.
                Tool.Classes.SDataMessageBuilderReader builder = new Tool.Classes.SDataMessageBuilderReader();
                _batchxmlBody = builder.CreateNewAtom(_webServiceNamespaceResolver.ThisOperation.MessageType, _webServiceNamespaceResolver.ThisOperation.URL);
            }
        }
        /// <summary>
        /// Generates the OData Batch
        /// </summary>
        /// <param name="isInChangeset"></param>
        private void GenerateODataBatch(bool isInChangeset)
        {
            // These values describe the part envelope in the batch. The inner request headers are
            // chosen below.
            _batchHttpBoundaryHeaders[BatchBoundaryHeader.ContentType] = "application/http";
            _batchHttpBoundaryHeaders[BatchBoundaryHeader.ContentTransferEncoding] = "binary";
            // A part with a body gets its own Atom entry headers. A part without one reuses the
            // boundary dictionary instance itself. Either way, this replaces the headers that
            // LoadWebClient gave the client.
            if (!String.IsNullOrEmpty(_webServiceNamespaceResolver.ThisOperation.MessageBody))
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add(BatchBoundaryHeader.ContentType, "application/atom+xml;type=entry");
                headers.Add(BatchBoundaryHeader.ContentTransferEncoding, "binary");
                _webClient.RequestHeaders = headers;
            }
            else
            {
                _webClient.RequestHeaders = BatchHttpBoundaryHeaders;
            }
            // The WebClient builds the part text from its loaded URL, verb, body and the headers
            // just set, passing along whether the part sits in a changeset.
            _batchHttpBody = _webClient.GenerateODataMessageForBatch(isInChangeset);
        }

        #endregion

        #region ISendWebServiceMessage Members
        /// <summary>
        /// Runs the full load, send and output steps, then returns three entries. Content is the
        /// output XML and RawContent is the raw body, both passed through RemoveNamespaces, so a
        /// JSON body gives RawContent "". If DoCall throws, nothing is returned.
        /// </summary>
        public Dictionary<string, string> DoSampleCall(string xmlCallData)
        {
            LoadCallData(xmlCallData, null, null, null);
            DoCall();
            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();
            var header = _webClient.ResponseHeaders["Content-Type"];
            resultDictionary.Add("Content-Type", _webClient.ResponseHeaders["Content-Type"]);
            resultDictionary.Add("Content", RemoveNamespaces(_outputXml));
            resultDictionary.Add("RawContent", RemoveNamespaces(_webClient.ResponseBodyString));
            return resultDictionary;
        }

        /// <summary>
        /// Sends without GenerateOutput and without DoCall's error handling, so a failed send
        /// throws and leaves _errorXml empty. Content is always "".
        /// </summary>
        public Dictionary<string, string> DoRawSampleCall(string xmlCallData)
        {
            LoadCallData(xmlCallData, null, null, null);
            _webClient.SendMessage();
            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();
            var header = _webClient.ResponseHeaders["Content-Type"];
            resultDictionary.Add("Content-Type", _webClient.ResponseHeaders["Content-Type"]);
            resultDictionary.Add("Content", "");
            resultDictionary.Add("RawContent", RemoveNamespaces(_webClient.ResponseBodyString));
            return resultDictionary;
        }

        /// <summary>
        /// Mirrors GenerateOutput, with three differences: headers come from the parsed batch part,
        /// IsDataExposed is not checked, and the OutputSchema element is always added. The OData
        /// and SData converters get null instead of response headers.
        /// </summary>
        private void GenerateBatchOutput(string batchOutput, Dictionary<string,string> headers)
        {
            XmlDocument resultDocument = new XmlDocument();
            XmlNode responseNode = resultDocument.AppendChild(resultDocument.CreateElement(_thisOperation.Name));
            string xmlOutputData;            
            string responseDataString = batchOutput;
            if (_thisOperation.Response.AreResponseHttpHeadersAvailable)
            {
                XmlNode headersNode = responseNode.AppendChild(resultDocument.CreateElement("Headers"));

                foreach (string headerName in _thisOperation.Response.OutputHttpHeaders)
                {
                    XmlNode headerNode = headersNode.AppendChild(resultDocument.CreateElement(headerName));
                    // The lookup is case-sensitive against the part's header names, and a
                    // configured header that is missing yields an empty element. For example,
                    // configured ETag and Location with only Location present gives <Headers><ETag
                    // /><Location>…</Location></Headers>.
                    if (headers.Keys.Contains(headerName))
                    {
                        headerNode.AppendChild(resultDocument.CreateTextNode(headers[headerName]));
                    }
                }
            }

            XmlNode outputSchemaNode = responseNode.AppendChild(resultDocument.CreateElement("OutputSchema"));
            switch (_thisWebService.Type)
            {
                case Lanrinex.WebServiceType.HTTP:
                    // HTTP services pass the part's XML through unchanged. StripXmlDeclaration
                    // below parses it, so the text must be well-formed XML.
                    xmlOutputData = batchOutput;
                    break;
                case Lanrinex.WebServiceType.ODATA:
                    ODataMessageBuilderReader builder = new ODataMessageBuilderReader();
                    xmlOutputData = builder.AtomToOutputXml(_thisOperation.Request.Type.ToString(), responseDataString, null, _webClient.Url);
                    break;
                case Lanrinex.WebServiceType.SDATA:
                    {
                        Tool.Classes.SDataMessageBuilderReader sdatabuilder = new Tool.Classes.SDataMessageBuilderReader();
                        xmlOutputData = sdatabuilder.AtomToOutputXml(_thisOperation.Request.Type.ToString(), responseDataString, null, _webClient.Url);
                    }
                    break;
                case Lanrinex.WebServiceType.TSO:
                default:
                    xmlOutputData = RemoveNamespaces(responseDataString);
                    break;
                
            }

            // The fragment receives only the root element, so a declaration and any nodes outside
            // the root are dropped.
            XmlDocumentFragment outputElementWrapper = resultDocument.CreateDocumentFragment();
            outputElementWrapper.InnerXml = StripXmlDeclaration(xmlOutputData);
            outputSchemaNode.AppendChild(outputElementWrapper);
            _outputXml = resultDocument.OuterXml;
        }


        /// <summary>
        /// Parses the text and writes it through NoNamespaceXmlWriter into a string. Any failure,
        /// including null or non-XML input such as JSON, returns "".
        /// </summary>
        private string RemoveNamespaces(string xml)
        {
            XmlDocument doc = new XmlDocument();
            StringBuilder outputXml = new StringBuilder();

            try
            {
                doc.LoadXml(xml);

                doc.WriteTo(new NoNamespaceXmlWriter(new StringWriter(outputXml)));
            }
            catch
            {
                // Discards anything written before the failure, so the caller never gets partial
                // markup.
                outputXml = new StringBuilder();
            }

            return outputXml.ToString();
        }

        /// <summary>
        /// There are four outcomes. With data exposed in OutputSchema mode, the converted body goes
        /// under OutputSchema. In the other exposure mode, the raw bytes go into ResponseBase64.
        /// With no data but headers available, the document holds only the headers. In the
        /// remaining case, _outputXml is not assigned.
        /// </summary>
        private void GenerateOutput()
        {
            XmlDocument resultDocument = new XmlDocument();
            XmlNode responseNode = resultDocument.AppendChild(resultDocument.CreateElement(_thisOperation.Name));

            if (_thisOperation.Response.AreResponseHttpHeadersAvailable)
            {
                XmlNode headersNode = responseNode.AppendChild(resultDocument.CreateElement("Headers"));

                foreach (string headerName in _thisOperation.Response.OutputHttpHeaders)
                {
                    XmlNode headerNode = headersNode.AppendChild(resultDocument.CreateElement(headerName));
                    if (_webClient.ResponseHeaders.Keys.Contains(headerName))
                    {
                        headerNode.AppendChild(resultDocument.CreateTextNode(_webClient.ResponseHeaders[headerName]));
                    }
                }
            }

            if (_thisOperation.Response.IsDataExposed)
            {
                if (_thisOperation.Response.MakingDataAvailableMode == Lanrinex.HttpOperation.ResponseSettings.ExposingDataMode.OutputSchema)
                {
                    
                    // Create the output schema node and populate it
                    XmlNode outputSchemaNode = responseNode.AppendChild(resultDocument.CreateElement("OutputSchema"));

                    // Get the response content type,
                    String outputXml = "";
                    string contentType = _webClient.ResponseHeaders["Content-Type"];
                    // Both tests are substring matches, and JSON is tested first.
                    // "application/json; charset=utf-8" counts as JSON, and "application/atom+xml"
                    // and "text/xml" count as XML.
                    if(isJsonContentType(contentType))
                    {
                        // Convert JSON to XML
                        outputXml = ReadResponseAsJson();                                 
                    }
                    else if (isXmlContentType(contentType))
                    { 
                        // Reads the outXml as Output Schema.
                        outputXml = ReadResponseAsXml();                       
                    }
                    else
                    {
                        //Unexpected Content-Type - just try it all...
                        WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "ContentType is neither JSON nor XML");
                        outputXml = ReadResponseInAllModes();
                    }
               
                    // An empty result, such as when both modes fail, leaves an empty OutputSchema
                    // element.
                    if (!String.IsNullOrEmpty(outputXml))
                    {
                        XmlDocumentFragment outputElementWrapper = resultDocument.CreateDocumentFragment();
                        outputElementWrapper.InnerXml = StripXmlDeclaration(outputXml);
                        outputSchemaNode.AppendChild(outputElementWrapper);
                    }
                }
                else
                {
                    XmlElement base64Node = resultDocument.CreateElement("ResponseBase64");
                    using (MemoryStream outBytes = new MemoryStream())
                    {
                        // The body's bytes are encoded as they came.
                        _webClient.ResponseBinaryStream.CopyTo(outBytes);
                        base64Node.InnerText = Convert.ToBase64String(outBytes.ToArray());
                    }

                    responseNode.AppendChild(base64Node);
                }

                _outputXml = resultDocument.OuterXml;
            }
            else if (!_thisOperation.Response.IsDataExposed && _thisOperation.Response.AreResponseHttpHeadersAvailable)
               {
                _outputXml = resultDocument.OuterXml;
               }
        }

        /// <summary>
        /// Returns the root element's markup, dropping the declaration, doctype, comments and
        /// processing instructions around it. For example, &lt;?xml version="1.0"?&gt;&lt;a/&gt;
        /// gives &lt;a/&gt;.
        /// </summary>
        private string StripXmlDeclaration(string inputXml)
        {
            XmlDocument cleanXmlDoc = new XmlDocument();
            cleanXmlDoc.LoadXml(inputXml);

            foreach (XmlNode node in cleanXmlDoc.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    return node.OuterXml;  // Return first/root element only
                }
            }

            return cleanXmlDoc.OuterXml; // We should find an element, this is a default
        }

        /// <summary>
        /// Tries XML first and JSON only if XML threw. Failures are only traced, so the result is
        /// "" when both fail.
        /// </summary>
        private string ReadResponseInAllModes()
        {
              String outputXml = string.Empty;
              bool readSuccess = false;

               // First try XML
                try
                {
                   outputXml = ReadResponseAsXml();
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as XML succeeded");
                    readSuccess = true;
                }
                catch (Exception e)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as XML failed: " + e.ToString());
                }

                // If XML didn't work, try JSON
                if (!readSuccess)
                {
                    try
                    {
                        outputXml = ReadResponseAsJson();
                        WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as JSON succeeded");
                        readSuccess = true;
                    }
                    catch (Exception e)
                    {
                        WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as JSON failed: " + e.ToString());
                    }
                }

              return outputXml; 
           
        }

        /// <summary>
        /// The JSON reader maps JSON onto XML under a root element named "root" with type
        /// attributes. For example, {"a":1} becomes &lt;root type="object"&gt;&lt;a
        /// type="number"&gt;1&lt;/a&gt;&lt;/root&gt;. Max quotas lift the default size limits, and
        /// the response stream is disposed afterwards.
        /// </summary>
        private string ReadResponseAsJson()
        {
            String outputXml = string.Empty;

            using (Stream httpResponseStream = _webClient.ResponseStream)
            {
               
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(httpResponseStream, XmlDictionaryReaderQuotas.Max))
                {
                    var doc = new XmlDocument();
                    doc.Load(reader);
                    outputXml = doc.OuterXml;
                }
            }
           return outputXml;
        }

        /// <summary>
        /// The body is always parsed first, so a non-XML body throws here even for HTTP services,
        /// which then return the raw body text. OData and SData responses are converted from Atom
        /// using the response headers and URL. Other service types have their namespaces removed.
        /// </summary>
        private string ReadResponseAsXml()
        {
            String outputXml = string.Empty;

            using (Stream httpResponseStream = _webClient.ResponseStream)
            {
                var response = new XmlDocument();
                response.Load(httpResponseStream);
                string responseDataString = response.OuterXml;

                
                switch (_thisWebService.Type)
                {
                    case Lanrinex.WebServiceType.HTTP:
                        outputXml = _webClient.ResponseBodyString;
                        break;
                    case Lanrinex.WebServiceType.ODATA:
                        ODataMessageBuilderReader builder = new ODataMessageBuilderReader();
                        outputXml = builder.AtomToOutputXml(_thisOperation.Request.Type.ToString(), responseDataString, _webClient.ResponseHeaders, _webClient.Url);
                        break;
                    case Lanrinex.WebServiceType.SDATA:
                        Tool.Classes.SDataMessageBuilderReader sdataBuilder = new Tool.Classes.SDataMessageBuilderReader();
                        outputXml = sdataBuilder.AtomToOutputXml(_thisOperation.Request.Type.ToString(), responseDataString, _webClient.ResponseHeaders, _webClient.Url);
                        break;
                    case Lanrinex.WebServiceType.TSO:
                    default:
                        outputXml = RemoveNamespaces(responseDataString);
                        break;
                }
            }
           return outputXml;
        }

        private bool isJsonContentType(string contentType)
        {
            return (contentType.Contains("application/json"));
        }
        private bool isXmlContentType(string contentType)
        {
            return (contentType.Contains("xml"));
        }

        #endregion

        #region Data Modeling
        // This is effectively a macro that reads the Operation data structures and ensures that the correct object 
        // values are set.
        private void InitialiseDataModel()
        {
            // The call data must be well-formed XML, or LoadXml throws and LoadCallData stops
            // before the URL is built.
            XmlDocument xmlData = new XmlDocument();
            xmlData.LoadXml(_xmlCallData);
            // The root element, so a declaration before it is passed over.
            XmlNode xmlResults = xmlData.DocumentElement;

            if (xmlResults != null)
            {
                // Add the parameters if they were supplied
                XmlNode xmlParameters = xmlResults.SelectSingleNode("Parameters");                
                // From the root, "../Parameters" selects document children named Parameters, so
                // this finds the root itself when the root is named Parameters.
                if (xmlParameters == null)
                {
                    xmlParameters = xmlResults.SelectSingleNode("../Parameters");
                }

                if (xmlParameters != null)
                {
                    foreach (XmlNode param in xmlParameters.ChildNodes)
                    {
                        // Parameter data
                        if (param.FirstChild != null)
                        {   
                            _webServiceNamespaceResolver.ThisOperation.Parameters[param.Name] = param.FirstChild.Value;
                        }
                        else
                        {
                            _webServiceNamespaceResolver.ThisOperation.Parameters[param.Name] = "";
                        }
                    }
                }

                XmlNode xmlInputSchemas = null;                
                // InnerXml keeps only the markup inside the wrapper. For example,
                // <InputSchema><Order>…</Order></InputSchema> gives "<Order>…</Order>".
                xmlInputSchemas = xmlResults.SelectSingleNode("InputSchema");
                if (xmlInputSchemas != null)
                {
                    _webServiceNamespaceResolver.ThisOperation.XML = xmlInputSchemas.InnerXml;
                }
            }

            // Input document
            if (_documentStream != null)
            {
                // The stream is decoded as text using StreamReader's default encoding detection,
                // then disposed along with the reader. The document is therefore held as a string,
                // not as bytes.
                using (StreamReader docReader = new StreamReader(this._documentStream))
                {
                    _webServiceNamespaceResolver.ThisOperation.Document = docReader.ReadToEnd();
                }
            }

        }

      
private void GenerateUrl()
{

    string baseUrl = "";
    if (_thisOperation.Request.UseWebServiceUrl)
    { // We are using the web service to format the overall URL
        baseUrl = _thisWebService.Url.Value + _thisOperation.Request.ResourcePath;
    }
    else
    { // We are using the RootUrl to format the overall URL 
        baseUrl = _thisOperation.Request.RootUrl.Value + _thisOperation.Request.ResourcePath;
    }

    try
    {
        // The URL is cleared first, so if expansion fails the resolver holds "" rather than an
        // earlier call's URL.
        _webServiceNamespaceResolver.ThisOperation.URL = "";

        // Call parameters become the custom markers for this expansion. GenerateHeaders relies on
        // this having been set, because it expands without setting it again.
        _webServiceNamespaceResolver.SetCustomMarkerResolver(_webServiceNamespaceResolver.ThisOperation.Parameters);

        string resultantUrl = string.Empty;
        if (_thisOperation.Request.EncodeParametersInUrl)
        {
            resultantUrl = _webServiceNamespaceResolver.ExpandTextUrlEncoded(baseUrl);
        }
        else
        {
            resultantUrl = _webServiceNamespaceResolver.ExpandText(baseUrl);
        }

        _webServiceNamespaceResolver.ThisOperation.URL = resultantUrl;
    }
    catch (System.Runtime.InteropServices.COMException ex)
    {
        throw new Exception(string.Format("VBScript error generating Url from {0}", baseUrl), ex);
    }
}



        /// <summary>
        /// A custom body takes precedence over both the request type and the posting mode. GET and
        /// DELETE set no body, while PUT, POST and any other type follow the posting mode.
        /// </summary>
        private void GenerateMessageBody()
        {
            if (_thisOperation.Request.WriteCustomMessageBody)
            {
                GenerateCustomMessageBody();
            }
            else
            {
                switch (_thisOperation.Request.Type)
                {
                    case Lanrinex.HttpOperation.HttpOperationType.GET:
                    case Lanrinex.HttpOperation.HttpOperationType.DELETE:
                        // Nothing to do
                        break;

                    case Lanrinex.HttpOperation.HttpOperationType.PUT:
                    case Lanrinex.HttpOperation.HttpOperationType.POST:
                    default:
                        switch (_thisOperation.Request.PostingMode)
                        {
                            case Lanrinex.HttpOperation.RequestSettings.PostingModeEnum.NONE:
                                // Nothing to do
                                break;
                            case Lanrinex.HttpOperation.RequestSettings.PostingModeEnum.XML:
                                GenerateXmlMessageBody();
                                break;
                            case Lanrinex.HttpOperation.RequestSettings.PostingModeEnum.HTTPQUERY:
                                GenerateHttpQueryMessageBody();
                                break;
                            case Lanrinex.HttpOperation.RequestSettings.PostingModeEnum.DOCUMENT:
                                GenerateDocumentMessageBody();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Expands the configured body template with the call parameters as markers, and wraps a
        /// COMException with the template text.
        /// </summary>
        private void GenerateCustomMessageBody()
        {
            try
            {
                _webServiceNamespaceResolver.SetCustomMarkerResolver(_webServiceNamespaceResolver.ThisOperation.Parameters);
                string outbody = _webServiceNamespaceResolver.ExpandText(_thisOperation.Request.Body);

                _webServiceNamespaceResolver.ThisOperation.MessageBody = outbody;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                throw new Exception(string.Format("VBScript error generating custom message body from {0}", _thisOperation.Request.Body), e);
            }

        }

        /// <summary>
        /// With no input XML the body is "". TSO and unlisted types get the input schema's target
        /// namespace if it has one, plus a default Content-Type. HTTP leaves MessageBody as it is.
        /// OData and SData convert the XML to Atom and need the URL that GenerateUrl already
        /// expanded.
        /// </summary>
        private void GenerateXmlMessageBody()
        {
            if (_webServiceNamespaceResolver.ThisOperation.XML != null)
            {
                switch (_thisWebService.Type)
                {
                    case Lanrinex.WebServiceType.TSO:
                    default:
                        XmlSchema inputSchema = CreateSchemaObjectFromString(_thisOperation.Request.InputSchema);
                        if (TargetNamespaceExists(inputSchema))
                        {
                            string xmlDocumentWithTargetNamespace = AddTargetNamespace(_webServiceNamespaceResolver.ThisOperation.XML, inputSchema.TargetNamespace);
                            _webServiceNamespaceResolver.ThisOperation.MessageBody = xmlDocumentWithTargetNamespace;
                        }
                        else
                        {
                            _webServiceNamespaceResolver.ThisOperation.MessageBody = _webServiceNamespaceResolver.ThisOperation.XML;
                        }
                        // The search ignores case, so a configured "content-type" header also
                        // stops the application/xml default.
                        bool foundContentType = false;
                        foreach (Lanrinex.Header header in _thisOperation.Request.InputHttpHeaders)
                        {
                            if (string.Compare(header.Name, "Content-Type", true) == 0)
                            {
                                foundContentType = true;
                            }
                        }
                        if (!foundContentType)
                        {
                            _webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = "application/xml";
                        }
                        break;
                    case Lanrinex.WebServiceType.HTTP:
                        // Nothing to do
                        break;
                    case Lanrinex.WebServiceType.ODATA:
                        ODataMessageBuilderReader builder = new ODataMessageBuilderReader();
                        _webServiceNamespaceResolver.ThisOperation.MessageBody = builder.InputXmlToAtom(_thisOperation.Request.Type.ToString(), _webServiceNamespaceResolver.ThisOperation.XML, _thisOperation.Request.InputSchema, _webServiceNamespaceResolver.ThisOperation.Headers, _webServiceNamespaceResolver.ThisOperation.URL);
                        break;
                    case Lanrinex.WebServiceType.SDATA:
                        Tool.Classes.SDataMessageBuilderReader sdatabuilder = new Tool.Classes.SDataMessageBuilderReader();
                        _webServiceNamespaceResolver.ThisOperation.MessageBody = sdatabuilder.InputXmlToAtom(_thisOperation.Request.Type.ToString(), _webServiceNamespaceResolver.ThisOperation.XML, _thisOperation.Request.InputSchema, _webServiceNamespaceResolver.ThisOperation.Headers, _webServiceNamespaceResolver.ThisOperation.URL);
                        break;
                }
            }
            else
            {
                _webServiceNamespaceResolver.ThisOperation.MessageBody = "";
            }
        }

        /// <summary>
        /// A non-empty form field name wraps the document in one multipart part with a fresh GUID
        /// boundary and "\n" line ends. For example, field "file" and type "application/pdf" give
        /// "--g\nContent-Disposition: form-data; name=\"file\"\nContent-Type:
        /// application/pdf\n\n…\n--g--\n". Otherwise the document text is sent as is, under its own
        /// content type.
        /// </summary>
        private void GenerateDocumentMessageBody()
        {
            if (_thisOperation.Request.SendDocumentAsMultiPartFormData != "")
            {
                StringBuilder documentMimeString = new StringBuilder();
                string boundary = System.Guid.NewGuid().ToString();
                documentMimeString.AppendFormat("--{0}\n", boundary);
                // The part is form data named by the configured form field, with the document
                // content type as its own.
                documentMimeString.AppendFormat("Content-Disposition: form-data; name=\"{1}\"\nContent-Type: {0}\n\n", _documentContentType, _thisOperation.Request.SendDocumentAsMultiPartFormData);
                documentMimeString.Append(_webServiceNamespaceResolver.ThisOperation.Document);
                documentMimeString.AppendFormat("\n--{0}--\n", boundary);
                _webServiceNamespaceResolver.ThisOperation.MessageBody = documentMimeString.ToString();

                _webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = "multipart/form-data; boundary=" + boundary;
            }
            else
            {
                _webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = _documentContentType;
                _webServiceNamespaceResolver.ThisOperation.MessageBody = _webServiceNamespaceResolver.ThisOperation.Document;
            }
        }

        /// <summary>
        /// Only parameters that are both configured and present in the call data are sent, in
        /// configured order. Values are escaped by RFC 3986 and then expanded, while names are not
        /// escaped. For example, q="a b" and n="1" give "q=a%20b&amp;n=1".
        /// </summary>
        private void GenerateHttpQueryMessageBody()
        {
            _webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = "application/x-www-form-urlencoded";

            List<string> formVariables = new List<string>();
            foreach (Lanrinex.SimpleParameter parameter in _thisOperation.Request.HttpQueryParameters)
            {
                if (_webServiceNamespaceResolver.ThisOperation.Parameters.Keys.Contains(parameter.Name))
                {
                    string parameterDataValue = HttpUtilities.EscapeUriDataStringRfc3986(_webServiceNamespaceResolver.ThisOperation.Parameters[parameter.Name]);
                    formVariables.Add(string.Format("{0}={1}", parameter.Name, _webServiceNamespaceResolver.ExpandText(parameterDataValue)));
                }
            }

            _webServiceNamespaceResolver.ThisOperation.MessageBody = string.Join("&", formVariables.ToArray());
        }

        /// <summary>
        /// Runs after the body step. Call-data headers overwrite any Content-Type the body step
        /// set. Configured headers with AllowMapping false are then expanded and override call-data
        /// headers of the same name. Mappable configured headers take their values only from the
        /// call data.
        /// </summary>
        private void GenerateHeaders()
        {
            XmlDocument xmlData = new XmlDocument();
            xmlData.LoadXml(_xmlCallData);
            XmlNode xmlResults = xmlData.DocumentElement;

            if (xmlResults != null)
            {
                XmlNode headers = xmlResults.SelectSingleNode("Headers");
                if (headers != null)
                {
                    foreach (XmlNode header in headers.ChildNodes)
                    {
                        // An empty header element such as <Accept/> sets the header to "" rather
                        // than skipping it.
                        if (header.FirstChild != null)
                        {
                            // Request headers
                            _webServiceNamespaceResolver.ThisOperation.Headers[header.Name] = header.FirstChild.Value;
                        }
                        else
                        {
                            _webServiceNamespaceResolver.ThisOperation.Headers[header.Name] = "";
                        }
                    }
                }
                foreach (Lanrinex.Header header in _thisOperation.Request.InputHttpHeaders)
                {
                    if (header.AllowMapping == false)
                    {
                        try
                        {
                            string headerValue = _webServiceNamespaceResolver.ExpandText(header.Value);
                            _webServiceNamespaceResolver.ThisOperation.Headers[header.Name] = headerValue;
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            throw new Exception(string.Format("VBScript error generating {0} header from {1}", header.Name, header.Value), e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the final resolver state into the client. The headers dictionary is handed over
        /// as a reference, not copied.
        /// </summary>
        private void LoadWebClient()
        {
            _webClient.Url = _webServiceNamespaceResolver.ThisOperation.URL;
            _webClient.RequestMessageType = DetermineRequestMessageType();
            _webClient.RequestMessageBodyString = _webServiceNamespaceResolver.ThisOperation.MessageBody;
            _webClient.RequestHeaders = _webServiceNamespaceResolver.ThisOperation.Headers;

            // Timeout so we don't block forever if the service is down/crashed
            _webClient.ConnectionTimeoutSecs = GlobalSettings.Instance.ConnectionTimeout;

            // Authentication is applied last, after the URL and headers are set.
            SetWebClientAuthentication();
        }

        /// <summary>
        /// A custom verb is sent as configured, for example "PATCH". Otherwise the enum name is
        /// used, so POST becomes "POST".
        /// </summary>
        private string DetermineRequestMessageType()
        {
            if (_thisOperation.Request.SendCustomHttpMessageType)
            {
                return _thisOperation.Request.CustomMessageType;
            }
            else
            {
                return _thisOperation.Request.Type.ToString();
            }
        }

        /// <summary>
        /// Modes not listed here make no authentication call. Basic passes the username and
        /// password. OpenAuth1 passes five configured values.
        /// </summary>
        private void SetWebClientAuthentication()
        {
            switch (_thisWebService.AuthMode)
            {
                case Lanrinex.HttpWebService.HttpAuthModeEnum.Basic:
                    _webClient.SetBasicDigestAuth(_thisWebService.Authentication.Username.Value, _thisWebService.Authentication.Password.Value);
                    break;

                case Lanrinex.HttpWebService.HttpAuthModeEnum.OpenAuth1:
                    _webClient.SetOpenAuth(_thisWebService.Authentication.AccessToken.Value, _thisWebService.Authentication.SharedSecret.Value,
                                            _thisWebService.Authentication.ConsumerKey.Value, _thisWebService.Authentication.TokenSecret.Value,
                                            _thisWebService.Authentication.SignatureMethod.Value);
                    break;

                case Lanrinex.HttpWebService.HttpAuthModeEnum.NTLM_Windows:
                    // Named Windows credentials are used when any of the three values differs from
                    // "". A null value also differs from "" and takes that branch, while all three
                    // empty falls back to transparent Windows authentication.
                    if (	_thisWebService.Authentication.Username.Value != string.Empty
                        || 	_thisWebService.Authentication.Password.Value != string.Empty
                        || 	_thisWebService.Authentication.Domain.Value != string.Empty)
					{
                        _webClient.SetNamedWindowsAuth(	_thisWebService.Authentication.Username.Value, 
                                                        _thisWebService.Authentication.Password.Value, 
                                                         _thisWebService.Authentication.Domain.Value);
					}
					else
					{
						_webClient.SetTransparentWindowsAuth();
					}
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Holds the header names shared by the boundary dictionary and the OData part headers, so
        /// overwrites in GenerateODataBatch hit the same keys.
        /// </summary>
        class BatchBoundaryHeader
        {
            public const string ContentType = "Content-Type";
            public const string ContentTransferEncoding = "Content-Transfer-Encoding";
        }
       
    }
}
