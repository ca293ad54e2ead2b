/*
 * Prepares, sends and interprets one configured HTTP web-service operation, producing result XML
 * or error XML whose root is named after the operation. Construction copies constants and
 * functions into a namespace resolver and configures a WebClient. LoadCallData then fills the
 * resolver's ThisOperation with parameters, URL, body and headers taken from the call XML and
 * copies them into the client. DoCall sends the request and turns the response into OutputXml, or
 * into ErrorXml on failure. For batches, GenerateBatchMessage builds a part from the same loaded
 * state instead of sending it, and the BatchResponse setter parses the returned part into the same
 * output or error shape.
 */
using System;
using Lanrinex;
using System.Text;
using System.Xml;
using solvelio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using iwwp110;
using Tool.Interfaces.Runtime;
using Tool.Parsers;
using solvelio.Interfaces;
using solvelio.Exceptions;
using Tool.Controls.OAuth2;
using Tool.Interfaces;
using Tool.Classes.ICS;
using Tool.Classes.Runtime;
using System.IO;
using System.Net.Mime;
using Tool.Classes;
using TIAPI.StrongTypes;
using System.Xml.Schema;
using System.Collections.Generic;
using solvelio.Controls;
using solvelio.RestWrappers;
using renvono.Interfaces;
using System.Linq;
using iwntypen;
using System.Text.RegularExpressions;

namespace Tool.Classes.Runtime
{
	/// <summary>
	/// State carries over between calls on one instance: LoadCallData and the BatchResponse setter
	/// clear ErrorXml, but OutputXml changes only when an output method assigns it, so after a
	/// failed DoCall it still holds the previous result.
	/// </summary>
	public class HttpOperationWrapper : ISendWebServiceMessage, IWebServiceOperationCall, IWebServiceRuntimeStatusInformation, ICanBeSentInABatch
	{
		/// <summary>
		/// Operation definition. Its Name becomes the root element of every output and error
		/// document, and its Request and Response settings control the URL, body, headers and
		/// output shape.
		/// </summary>
		private HttpOperation _thisOperation;
		private HttpWebService _thisWebService;
		/// <summary>
		/// Its Constants are written into the multi-service constants during construction and
		/// replace entries of the same name.
		/// </summary>
		private Lanrinex.Lanrinex _thisLanrinex;
        private IStoreEntry _stepData;
        private IStoreEntry _globalData;
        private IStatusUpdater _statusUpdater;
        /// <summary>
        /// Set by InitialiseOp and used by ReadResponseAsJson to log parse warnings, so
        /// InitialiseOp is expected to run before a call whose JSON response may fail to parse.
        /// </summary>
        private ILogger _logger;
		/// <summary>
		/// Created per instance from the factory. Its ThisOperation holds the parameters, URL, XML,
		/// JSON, Document, MessageBody and Headers, and it expands markers in the URL, body and
		/// header templates.
		/// </summary>
		private IWebServiceNamespaceResolver _webServiceNamespaceResolver;
		/// <summary>
		/// Result XML rooted at the operation name, assigned by GenerateOutput and
		/// GenerateBatchOutput.
		/// </summary>
		private string _outputXml;
		/// <summary>
		/// Error XML in the ErrorData/ErrorInformation shape. It is reset to empty before each load
		/// and before each batch response is parsed.
		/// </summary>
		private string _errorXml;

		/// <summary>
		/// When true, XML responses and batch parts of service type Other pass through
		/// RemoveNamespaces.
		/// </summary>
		private bool _removeNamespaces;
		/// <summary>
		/// Set through ResponseXmlNamespace. When non-empty, GenerateOutput makes it the default
		/// namespace of a response root that has none, in place of the built-in default namespace.
		/// </summary>
		private string _namespaceToApplyToResponseXml;
		/// <summary>
		/// The dictionary returned by the resolver's ThisMultiService.Constants; the constructor
		/// writes the Lanrinex constants into it.
		/// </summary>
		private Dictionary<string, string> _thisMultiServiceConstants;
		/// <summary>
		/// The dictionary returned by the resolver's ThisService.Constants; the constructor writes
		/// the web service's constants into it.
		/// </summary>
		private Dictionary<string, string> _thisServiceConstants;
		/// <summary>
		/// Sends the request and exposes the status code and description, the response headers and
		/// the body as a string, a stream and a binary stream, all read after SendMessage.
		/// </summary>
		private WebClient _webClient;
		/// <summary>
		/// Raw call XML kept from LoadCallData. InitialiseDataModel, GenerateHeaders and
		/// GenerateGlobalHeaders each parse it again.
		/// </summary>
		private string _xmlCallData;
		private string _callInputSchema;
		/// <summary>
		/// Optional document for the body. InitialiseDataModel reads it to the end and disposes it.
		/// </summary>
		private Stream _documentStream;
		/// <summary>
		/// MIME type of that document, used as the body Content-Type or as the multipart part's
		/// type.
		/// </summary>
		private string _documentContentType;
		private StepProgressUpdateHelper _stepProgressUpdateHelper;
		/// <summary>
		/// Holds the Content-Type and Content-Transfer-Encoding keys, with empty values until
		/// GenerateODataBatch fills them.
		/// </summary>
		private Dictionary<string, string> _batchHttpBoundaryHeaders;
		/// <summary>
		/// OData batch part text produced by the client in GenerateODataBatch.
		/// </summary>
		private string _batchHttpBody;
		/// <summary>
		/// SData atom XML for a batch, built by GenerateSDataBatch.
		/// </summary>
		private string _batchxmlBody;
		/// <summary>
		/// Last raw batch part passed to the BatchResponse setter.
		/// </summary>
		private string _batchResponse;

		/// <summary>
		/// With three arguments, overload resolution picks this constructor rather than the one
		/// with the optional flag; both remove namespaces by default.
		/// </summary>
		public HttpOperationWrapper(HttpOperation thisOperation, Lanrinex.Lanrinex thisLanrinex, IWebServiceNamespaceResolverFactory resolverFactory)
		{
			DoConstruction(thisOperation, thisLanrinex, resolverFactory, true);		

		}

		public HttpOperationWrapper(HttpOperation thisOperation, Lanrinex.Lanrinex thisLanrinex, IWebServiceNamespaceResolverFactory resolverFactory, bool removeNamespaces = true)
		{
			DoConstruction(thisOperation, thisLanrinex, resolverFactory, removeNamespaces);
		}

		/// <summary>
		/// Public, so it can run again; each run creates a new resolver and a new WebClient and
		/// rebuilds the batch headers. Constants are written with indexer assignment, so a
		/// configured constant replaces an existing entry of the same name. For example, a resolver
		/// entry Env=a and a configured Env=b leave Env=b.
		/// </summary>
		public void DoConstruction(HttpOperation thisOperation, Lanrinex.Lanrinex thisLanrinex, IWebServiceNamespaceResolverFactory resolverFactory, bool removeNamespaces)
		{
			this._thisOperation = thisOperation;
			this._thisLanrinex = thisLanrinex;
			this._removeNamespaces = removeNamespaces;
			this._thisWebService = _thisOperation.ParentWebService;
			this._webServiceNamespaceResolver = resolverFactory.CreateInstance();

			this._thisMultiServiceConstants = this._webServiceNamespaceResolver.ThisMultiService.Constants;
			foreach (ExportParameter thisLANRINEXConstant in this._thisLanrinex.Constants)
			{
				this._thisMultiServiceConstants[thisLANRINEXConstant.Name] = thisLANRINEXConstant.Value;
			}

			this._thisServiceConstants = this._webServiceNamespaceResolver.ThisService.Constants;
			foreach (ExportParameter thisWSCConstants in this._thisWebService.Constants)
			{
				this._thisServiceConstants[thisWSCConstants.Name] = thisWSCConstants.Value;
			}

			// Configure the WebClient
			this._webClient = new WebClient();
			// The same flag makes GenerateUrl use ExpandTextUrlEncoded, so the client's URI
			// handling and the marker expansion follow one setting.
			this._webClient.EncodeUri = _thisOperation.Request.EncodeParametersInUrl;
			
			// The resolver's service URL is set only here. A dynamic URL applied later in
			// GenerateUrl changes the web service's URL but not this value.
			this._webServiceNamespaceResolver.ThisService.URL = _thisWebService.Url.Value;

			// Add functions to the resolver
			foreach (Function func in _thisWebService.Functions)
			{
				// Each function body is registered with the resolver so that marker expansion in
				// the URL, body and header templates can call it.
				this._webServiceNamespaceResolver.AddFunction(func.Body);
			}

			SetupBatchBoundaryHeaders();

		}

		/// <summary>
		/// Uses Add on a fresh dictionary, so both keys exist with empty values before any OData
		/// batch. BatchHttpBoundaryHeadersString then lists them with nothing after the colon.
		/// </summary>
		private void SetupBatchBoundaryHeaders()
		{
			_batchHttpBoundaryHeaders = new Dictionary<string, string>();
			_batchHttpBoundaryHeaders.Add(BatchBoundaryHeader.ContentType, "");
			_batchHttpBoundaryHeaders.Add(BatchBoundaryHeader.ContentTransferEncoding, "");
		}

		/// <summary>
		/// Sends the loaded request and builds OutputXml. On a WebServiceCallFailedException it
		/// builds ErrorXml and rethrows, after first trying one OAuth2 refresh and resend on a 401.
		/// Other exception types from sending or from output building pass through without
		/// ErrorXml.
		/// </summary>
		public void DoCall()
		{
			try
			{
				// For OAuth2, the loop polls every 500 ms while the token manager reports a
				// refresh in progress, so this call does not go out with a token that is being
				// replaced. It waits for as long as that state lasts.
				if (_thisWebService.AuthMode == Lanrinex.HttpWebService.HttpAuthModeEnum.OAuth2)
				{
					var oauthManager = new OAUTH2TokenManager();
					// Wait if the token is being refreshed by another runtime
					while (oauthManager.IsRefreshing())
					{
						System.Threading.Thread.Sleep(500);
					}
				}

				this._webClient.SendMessage();

				GenerateOutput();
			}
			catch (WebServiceCallFailedException ex)
			{
				// A 401 under OAuth2 triggers one token refresh and one resend. A refused refresh or
				// a failed resend gives the error XML below, as any other failed call does.
				Exception failure = ex;
				if (_webClient.ResponseStatusCode == 401 && _thisWebService.AuthMode == Lanrinex.HttpWebService.HttpAuthModeEnum.OAuth2)
				{
					try
					{
						RefreshOAUTH2Token();

						// The resend uses the client as LoadCallData loaded it, with
						// authentication set again by RefreshOAUTH2Token.
						this._webClient.SendMessage();

						GenerateOutput();
						return;
					}
					catch (Exception retryFailure)
					{
						// The retry's exception replaces the original, so both the rethrow and a
						// non-HTTP error message describe the later failure.
						failure = retryFailure;
					}
				}
				// A status of zero is taken to mean that no HTTP response arrived, as with a
				// connection failure, so only the exception message is available for the error
				// XML.
				if (_webClient.ResponseStatusCode == 0)
				{
					GenerateNonHTTPErrorOutput(failure.Message);
				}
				else
				{
					GenerateHTTPErrorOutput(_webClient.ResponseStatusCode, _webClient.ResponseStatusDescription);
				}
				// ErrorXml is assigned before the rethrow, so a caller that catches the exception
				// can still read it.
				throw failure;
			}
			finally
			{
				// Runs after both success and failure, so a dynamic URL serves a single call. The
				// service URL it overwrote in GenerateUrl stays changed.
				URLManager.DynamicURL = String.Empty;
			}

		}

		/// <summary>
		/// Sets the shared refreshing flag and posts a form-encoded refresh_token grant to the
		/// exchange endpoint. On a JSON reply it stores the new tokens and sets up the client
		/// again. Every failure clears the flag and rethrows, so runtimes waiting in DoCall stop
		/// waiting. A non-empty TokenSecret is required, and it is checked before the flag is set.
		/// </summary>
		private void RefreshOAUTH2Token()
		{
			if (String.IsNullOrEmpty(_thisWebService.Authentication.TokenSecret.Value))
			{
				throw new System.Exception("There is no Refresh Token defined. Cannot refresh the access token.");
			}

			var _oatuhManager = new OAUTH2TokenManager();
			_oatuhManager.SetRefreshing();
			try
			{
				// The body takes the form
				// refresh_token=R&client_id=U&client_secret=K&grant_type=refresh_token, with R
				// from the token manager, U from Username and K from ConsumerKey, appended as they
				// are.
				var _refreshTokenRequestParams = new StringBuilder();
				var grantType = "refresh_token";

				var _refreshTokenRequest = System.Net.WebRequest.Create(_thisWebService.Authentication.ExchangeEndpointURL.Value) as System.Net.HttpWebRequest;
				// WebRequest.Create returns a different request type for non-HTTP schemes, and
				// this cast turns that into null.
				if (_refreshTokenRequest == null)
				{
					throw new ApplicationException("Object is not an HttpWebRequest object");
				}

				_refreshTokenRequest.Method = "POST";
				_refreshTokenRequest.ContentType = "application/x-www-form-urlencoded";
				var _refreshtoken_encoding = new UTF8Encoding();
				var _refreshTokenRequestStream = _refreshTokenRequest.GetRequestStream();

				_refreshTokenRequestParams.Append("refresh_token=");
				_refreshTokenRequestParams.Append(_oatuhManager.GetRefreshToken(_thisWebService.Authentication.TokenSecret.Value, true));

				_refreshTokenRequestParams.Append("&client_id=");
				_refreshTokenRequestParams.Append(_thisWebService.Authentication.Username.Value);

				_refreshTokenRequestParams.Append("&client_secret=");
				_refreshTokenRequestParams.Append(_thisWebService.Authentication.ConsumerKey.Value);

				_refreshTokenRequestParams.Append("&grant_type=");
				_refreshTokenRequestParams.Append(grantType);

				var _refreshTokenRequestParamBytes = _refreshtoken_encoding.GetBytes(_refreshTokenRequestParams.ToString());
				_refreshTokenRequestStream.Write(_refreshTokenRequestParamBytes, 0, _refreshTokenRequestParamBytes.Length);

				//should be closed after write is complete
				_refreshTokenRequestStream.Close();

				System.Net.HttpWebResponse _refreshTokenResponse = null;

				try
				{
					_refreshTokenResponse = _refreshTokenRequest.GetResponse() as System.Net.HttpWebResponse;
					if (_refreshTokenResponse == null)
					{
						throw new ApplicationException("Object is not an HttpWebResponseObject");
					}
				}
				catch (Exception ex)
				{
					// GetResponse throws a WebException for an error status as well as for network
					// failures, so a refused refresh also ends here, wrapped with the original as
					// the inner exception.
					throw new ApplicationException("An error occurred while refreshing the access token", ex);
				}

				var _refreshTokenResponseReader = new StreamReader(_refreshTokenResponse.GetResponseStream());
				var _refreshTokenString = _refreshTokenResponseReader.ReadToEnd();

				// MediaType excludes parameters, so "application/json; charset=utf-8" matches. A
				// missing or malformed Content-Type makes the constructor throw, and the outer
				// catch handles that.
				var _refreshContentTypeHeader = new ContentType(_refreshTokenResponse.ContentType);
				if (_refreshContentTypeHeader.MediaType == "application/json")
				{
					var _refreshAccessToken = JsonConvert.DeserializeObject<OAUTH2TokenResponse>(_refreshTokenString);

					// The token manager receives both the stored and the new access and refresh
					// values. The client is then configured from the service's Authentication
					// values, the same way SetWebClientAuthentication does it.
					_oatuhManager.SaveRuntime(_thisWebService.Authentication.AccessToken.Value, _refreshAccessToken.Access_token, _thisWebService.Authentication.TokenSecret.Value, _refreshAccessToken.Refresh_token);
					_oatuhManager.SetRefreshed();
					_webClient.SetOpenAuth2(_thisWebService.Authentication.AccessToken.Value, _thisWebService.Authentication.SharedSecret.Value, _thisWebService.Authentication.ConsumerKey.Value, _thisWebService.Authentication.TokenSecret.Value, _thisWebService.Authentication.SignatureMethod.Value);
				}
				else
				{
					throw new ApplicationException("The returned content was not in the expected format (JSON)");
				}
			}
			catch (Exception)
			{
				// Clearing the flag on failure lets the wait loops in DoCall end instead of
				// waiting for a refresh that has stopped.
				_oatuhManager.SetRefreshed();
				throw;
			}
		}
		
		/// <summary>
		/// Builds ErrorXml for failures without an HTTP status. A root named after the operation
		/// holds ErrorData and ErrorInformation, with HTTPCode set to the literal
		/// CommunicationError and HTTPDescription set to the message. Unlike the HTTP variant, it
		/// has no Detail element.
		/// </summary>
		private void GenerateNonHTTPErrorOutput(String message)
		{
			XmlDocument _tmpXmlDoc = new XmlDocument();

			XmlNode _docRoot = _tmpXmlDoc.AppendChild(_tmpXmlDoc.CreateElement(_thisOperation.Name));
			XmlNode _errorData = _docRoot.AppendChild(_tmpXmlDoc.CreateElement("ErrorData"));
			XmlNode _errorInformation = _errorData.AppendChild(_tmpXmlDoc.CreateElement("ErrorInformation"));

			XmlNode _httpcode = _errorInformation.AppendChild(_tmpXmlDoc.CreateElement("HTTPCode"));
			_httpcode.InnerText = "CommunicationError";
			XmlNode _httpDescription = _errorInformation.AppendChild(_tmpXmlDoc.CreateElement("HTTPDescription"));
			_httpDescription.InnerText = message;

			_errorXml = _tmpXmlDoc.OuterXml;
		}

		/// <summary>
		/// Uses the client's response body as the error detail, so it has to run after SendMessage
		/// has filled ResponseBodyString.
		/// </summary>
		private void GenerateHTTPErrorOutput(Int32 statusCode, String description)
		{
			string errorData = _webClient.ResponseBodyString;
			GenerateHTTPErrorOutput(errorData, statusCode, description);
		}

		/// <summary>
		/// Three outcomes. Null or empty text gives an empty document whose DocumentElement is
		/// null. Well-formed XML is returned parsed. Anything else is escaped into an ErrorMessage
		/// element: for example, "a &lt; b" is escaped to "a &amp;lt; b" before InnerXml parses it,
		/// so the element's text reads "a &lt; b".
		/// </summary>
		private XmlDocument GetErrorMessage(string errorMessage)
		{
			XmlDocument _tmpXmlDoc = new XmlDocument();

			if (String.IsNullOrEmpty(errorMessage))
			{
				return _tmpXmlDoc;
			}
			if (TryLoadXml(out _tmpXmlDoc, errorMessage))
			{
				return _tmpXmlDoc;
			}
			//else wrap result in error message xml
			XmlElement _errorMessageElement = _tmpXmlDoc.CreateElement("ErrorMessage");
			_errorMessageElement.InnerXml = System.Security.SecurityElement.Escape(errorMessage);
			_tmpXmlDoc.AppendChild(_errorMessageElement);
			return _tmpXmlDoc;
		}

		/// <summary>
		/// Always leaves doc non-null: a parsed document on success, an empty one on failure, so
		/// callers can use it without a null check.
		/// </summary>
		private bool TryLoadXml(out XmlDocument doc, string xml)
		{
			try
			{
				var tmpDoc = new XmlDocument();
				tmpDoc.LoadXml(xml);
				doc = tmpDoc;
				return true;
			}
			catch (XmlException)
			{
				doc = new XmlDocument();
				return false;
			}
			catch (System.Net.WebException)
			{
				doc = new XmlDocument();
				return false;
			}
		}

		/// <summary>
		/// Detail receives copies of the children of the error document's root, not the root
		/// itself. For example, a body &lt;fault&gt;&lt;code&gt;7&lt;/code&gt;&lt;/fault&gt; gives
		/// a Detail holding &lt;code&gt;7&lt;/code&gt;, and a plain-text body gives a Detail
		/// holding the text. An empty body has no root, so the loop throws and the catch leaves
		/// Detail empty.
		/// </summary>
		private void GenerateHTTPErrorOutput(string errorData, Int32 statusCode, String description)
		{
			XmlNode _errorMessageNode = GetErrorMessage(errorData).DocumentElement;
			XmlDocument errorOutput = new XmlDocument();

			XmlNode _docRoot = errorOutput.AppendChild(errorOutput.CreateElement(_thisOperation.Name));
			XmlNode _errorData = _docRoot.AppendChild(errorOutput.CreateElement("ErrorData"));
			XmlNode _errorInformation = _errorData.AppendChild(errorOutput.CreateElement("ErrorInformation"));

			var _httpcode = _errorInformation.AppendChild(errorOutput.CreateElement("HTTPCode"));
			_httpcode.InnerText = Convert.ToString(statusCode);
			var _httpDescription = _errorInformation.AppendChild(errorOutput.CreateElement("HTTPDescription"));
			_httpDescription.InnerText = description;
			var _detail = _errorInformation.AppendChild(errorOutput.CreateElement("Detail"));

			try
			{ 
				foreach (XmlNode node in _errorMessageNode.ChildNodes) {
					// ImportNode copies the node into errorOutput, because appending a node owned
					// by a different XmlDocument throws.
					_detail.AppendChild(errorOutput.ImportNode(node, deep: true)); 
				}
				
			}
			catch (Exception)
			{
				// just let it pass through silently
			}

			_errorXml = errorOutput.OuterXml;
		}

		/// <summary>
		/// Keeps only the two store entries and the logger; the status updater, schema set and
		/// factories passed here are not stored.
		/// </summary>
		public void InitialiseOp(IStoreEntry stepData, IStoreEntry globalData, IStatusUpdater statusUpdater, ILogger logger, XmlSchemaSet resolvedOperationSchema, IConfigurationCollectionFactory ccFactory, IWebServiceNamespaceResolverFactory resolverFactory)
        {
            this._stepData = stepData;
        	this._globalData = globalData;
            this._logger = logger;
        }

		/// <summary>
		/// The order of steps is required. Parameters must be loaded before the URL, body and
		/// headers expand markers from them. The URL comes before the body because OData and SData
		/// bodies are built with ThisOperation.URL. Operation headers follow the body so that
		/// configured headers overwrite the default Content-Type the body step may set. Global
		/// headers come next so they overwrite operation headers of the same name. LoadWebClient
		/// copies the finished state. The cookies argument is not read.
		/// </summary>
		public void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType,string cookies)
		{
			this._xmlCallData = xmlCallData;

			// Clear out the errorXml to make sure an error does not stay after a consequent call.
			_errorXml = string.Empty;
			this._documentStream = documentStream;
			this._documentContentType = documentContentType;

			// Set up the data model.
			InitialiseDataModel();

			// Build the URL from the operation.
			GenerateUrl();

			// Build the message body from the operation.
			GenerateMessageBody();

			// Build the operation HTTP headers.
			GenerateHeaders();

			// Build the global HTTP headers.
			GenerateGlobalHeaders();

			// Populate the web client.
			LoadWebClient();
		}

		/// <summary>
		/// Sets the namespace as the default on a root that has none and returns the text parsed
		/// again; a root already in a namespace comes back as it was. For example,
		/// &lt;a&gt;&lt;b/&gt;&lt;/a&gt; with namespace N yields &lt;a xmlns="N"&gt;&lt;b
		/// /&gt;&lt;/a&gt;, in which b is also in N once parsed. Throws XmlException for input that
		/// is not XML.
		/// </summary>
		private string AddTargetNamespace(string xml, string targetNamespace)
		{
			XmlDocument _document = new XmlDocument();
			XmlDocument reloaded = new XmlDocument();
			_document.LoadXml(xml);

			if (string.IsNullOrEmpty(_document.DocumentElement.NamespaceURI))
			{
				_document.DocumentElement.SetAttribute("xmlns", targetNamespace);
			}

			// it seems like saving these in XmlDocument objects is the 
			// only way to force the changes to be saved
			reloaded.LoadXml(_document.OuterXml);

			return reloaded.OuterXml;
		}

		/// <summary>
		/// Returns true as soon as one schema has a non-empty target namespace; an empty set gives
		/// false.
		/// </summary>
		private bool TargetNamespaceExists(XmlSchemaSet set)
		{
			foreach (XmlSchema schema in set.Schemas())
			{
				if (!string.IsNullOrEmpty(schema.TargetNamespace))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// XmlSchema.Read with no handler throws on schema errors. Any failure returns null rather
		/// than a partial set, and the set is not compiled here.
		/// </summary>
		private XmlSchemaSet CreateSchemaObjectFromString(string schema)
		{
			var result = new XmlSchemaSet();
			try
			{
				using (var stringReader = new StringReader(schema))
				{
					var soapSchema = XmlSchema.Read(stringReader, null);
					result.Add(soapSchema);
				}
				return result;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Applies the single-string rule to every string: one unreadable schema makes the whole
		/// result null.
		/// </summary>
		private XmlSchemaSet CreateSchemaObjectFromString(Collection<string> schemas)
		{
			var result = new XmlSchemaSet();
			try
			{
				foreach (string schema in schemas)
				{
					using (var stringReader = new StringReader(schema))
					{
						var xmlSchema = XmlSchema.Read(stringReader, null);
						result.Add(xmlSchema);
					}
				}
				return result;
			}
			catch
			{
				return null;
			}
		}

		#region ISendWebServiceMessage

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
		public Int32 TotalCalls { get; set; }

		public Int32 ThisCallNo { get; set; }

		public HttpOperation HttpOperation
		{
			get { return _thisOperation; }
		}

		public bool AllowCookieMapping
		{
			get { return false; }
		}

		public string Cookies
		{
			get { return string.Empty; }
		}

		public string ResponseXmlNamespace
		{
			get
			{
				return _namespaceToApplyToResponseXml;
			}

			set
			{
				_namespaceToApplyToResponseXml = value;
			}
		}
		#endregion

		#region WebServiceV4
		
		
		/// <summary>
		/// Returns the live dictionary, so GenerateODataBatch's values show through it, and a
		/// caller's edits change what the next batch uses.
		/// </summary>
		public Dictionary<string, string> BatchHttpBoundaryHeaders
		{
			get
			{
				return _batchHttpBoundaryHeaders;
			}
		}

		/// <summary>
		/// Writes one Key:Value line per entry, with no space after the colon and each line ended
		/// by the platform newline. After GenerateODataBatch, the two lines carry application/http
		/// and binary.
		/// </summary>
		public string BatchHttpBoundaryHeadersString
		{
			get
			{
				StringWriter to_return = new StringWriter();
				foreach (KeyValuePair<string, string> header in BatchHttpBoundaryHeaders)
				{
					to_return.WriteLine(string.Format("{0}:{1}",header.Key, header.Value));
				}
				return to_return.ToString();
			}
		}

		public string BatchHttpBody
		{
			get
			{
				return _batchHttpBody;
			}
		}

		public string BatchXmlBody
		{
			get
			{
				return _batchxmlBody;
			}
		}

		/// <summary>
		/// Takes one raw batch part, such as a status line "HTTP/1.1 201 Created", header lines, a
		/// blank line and an XML body, and splits it into code, description, headers and body. Both
		/// outputs are cleared first, so afterwards only one of them is set, or neither if parsing
		/// throws.
		/// </summary>
		public string BatchResponse
		{
			set
			{
				this._outputXml = string.Empty;
				this._errorXml = string.Empty;

				this._batchResponse = value;
				var body = GetDataFromBatchResponse(_batchResponse);
				var headers = GetHeadersFromBatchResponse(_batchResponse);
				string httpDescription = string.Empty;
				var httpCode = GetHttpCodeFromBatchResponse(_batchResponse, ref httpDescription);

				// A 2xx status counts as success, as for a call of its own (a create answers 201);
				// every other code is turned into error XML built from the part's body.
				if ((200 <= httpCode) && (httpCode <= 299))
				{
					GenerateBatchOutput(body, headers);
					return;
				}

				GenerateHTTPErrorOutput(body, httpCode, httpDescription);

			}
		}

		/// <summary>
		/// Reads the text between the first "HTTP/1.1 " and the next CRLF and splits it once on a
		/// space. "HTTP/1.1 404 Not Found" gives 404 and "Not Found", with the inner space kept.
		/// </summary>
		private int GetHttpCodeFromBatchResponse(string _batchResponse, ref string httpDescription)
		{
			var httpResponseSearchString = "HTTP/1.1 ";
			int httpCodeStartingPoint = _batchResponse.IndexOf(httpResponseSearchString) + httpResponseSearchString.Length;

			int httpCodeEndPoint = _batchResponse.IndexOf("\r\n", httpCodeStartingPoint);
			var httpCodeAll = _batchResponse.Substring(httpCodeStartingPoint,  httpCodeEndPoint - httpCodeStartingPoint).Split(new[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);

			httpDescription = httpCodeAll[1];
			return Convert.ToInt32(httpCodeAll[0]); 
		}

		/// <summary>
		/// Keys are compared case-sensitively, so GenerateBatchOutput finds a header only when the
		/// configured name has the same case.
		/// </summary>
		private Dictionary<string, string> GetHeadersFromBatchResponse(string _batchResponse)
		{
			Dictionary<string, string> headerValueRemovedRawHeaders = new Dictionary<string, string>();

			// Everything before the first XML declaration is treated as the header block; a part
			// without "<?xml" (a 204 has no body) is headers alone.
			var endOfHeadersPoint = _batchResponse.IndexOf("<?xml");
			var headersInCompleteResponse = endOfHeadersPoint < 0 ? _batchResponse : _batchResponse.Substring(0, endOfHeadersPoint);

			var headerSplitListSingleRow = headersInCompleteResponse.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

			foreach (var headerRaw in headerSplitListSingleRow)
			{
				// Each line is split at its first ':', so a value may hold colons; lines without
				// one, such as the status line, are dropped. Only the first occurrence of a header
				// name is kept.
				var headerSingleRowSplittedOut = headerRaw.Split(new[] { ':' }, 2);
				if (headerSingleRowSplittedOut.Length == 2 && !headerValueRemovedRawHeaders.ContainsKey(headerSingleRowSplittedOut[0].Trim()))
				{
					headerValueRemovedRawHeaders.Add(headerSingleRowSplittedOut[0].Trim(), headerSingleRowSplittedOut[1].Trim());
				}
			}

			return headerValueRemovedRawHeaders;
		}

		private string GetDataFromBatchResponse(string _batchResponse)
		{
			// Return whole body Payload; a part without one (a 204) has an empty body
			var startBody = _batchResponse.IndexOf("<?xml");
			var output = startBody < 0 ? string.Empty : _batchResponse.Substring(startBody);

			return output;
		}

		/// <summary>
		/// Only the OData and SData service types produce a batch part; for any other type the
		/// batch body fields keep whatever they held.
		/// </summary>
		public void GenerateBatchMessage(bool isInChangeset)
		{
			var webServiceType = _thisWebService.Type;
			switch (webServiceType)
			{
				case Lanrinex.WebServiceType.ODATA:
					{
						GenerateODataBatch(isInChangeset);
						break;
					}

				case Lanrinex.WebServiceType.SDATA:
					{
						GenerateSDataBatch();
						break;
					}
					
			}
		}

		/// <summary>
		/// Uses the MessageBody that LoadCallData built, if there is one, and writes the If-match
		/// header's value into the atom. The key comparison is exact, so only that spelling is
		/// picked up. Without a body, a new atom is built from the message type and URL.
		/// </summary>
		private void GenerateSDataBatch()
		{
			if (_webServiceNamespaceResolver.ThisOperation.MessageBody != null)
			{
				_batchxmlBody = _webServiceNamespaceResolver.ThisOperation.MessageBody;

				foreach (var header in _webServiceNamespaceResolver.ThisOperation.Headers)
				{
					if (header.Key == "If-match")
					{
						var sdataHelper = new Tool.Classes.SDataMessageBuilderReader();
						_batchxmlBody = sdataHelper.AddIfMatchHeaderToAtomXml(_batchxmlBody, header.Value);
					}
				}
			}
			else
			{
				var sdataHelper = new Tool.Classes.SDataMessageBuilderReader();
				_batchxmlBody = sdataHelper.CreateNewAtom(_webServiceNamespaceResolver.ThisOperation.MessageType, _webServiceNamespaceResolver.ThisOperation.URL);

			}
		}

		/// <summary>
		/// Sets the boundary headers to application/http and binary, then replaces the client's
		/// request headers for the part: atom entry headers when there is a body, otherwise the
		/// boundary headers. The client keeps these headers, so a later DoCall on this instance
		/// sends them unless LoadCallData runs again.
		/// </summary>
		private void GenerateODataBatch(bool isInChangeset)
		{
			_batchHttpBoundaryHeaders[BatchBoundaryHeader.ContentType] = "application/http";
			_batchHttpBoundaryHeaders[BatchBoundaryHeader.ContentTransferEncoding] = "binary";

			if (!string.IsNullOrEmpty(_webServiceNamespaceResolver.ThisOperation.MessageBody))
			{
				Dictionary<string, string> atomHeaders = new Dictionary<string, string>();

				atomHeaders.Add("Content-Type", "application/atom+xml;type=entry");
				atomHeaders.Add("Content-Transfer-Encoding", "binary");

				_webClient.RequestHeaders = atomHeaders;
			}
			else
			{
				_webClient.RequestHeaders = BatchHttpBoundaryHeaders;
			}

			_batchHttpBody = _webClient.GenerateODataMessageForBatch(isInChangeset);
		}

		#endregion WebServiceV4
		/// <summary>
		/// Runs the full cycle for a sample: load, DoCall, then return the Content-Type, the
		/// OutputXml and the raw body, the last two without namespaces. RemoveNamespaces returns
		/// text that is not XML unchanged. DoCall rethrows on failure, so no dictionary is returned
		/// in that case.
		/// </summary>
		public Dictionary<string, string> DoSampleCall(string xmlCallData)
		{
			this.LoadCallData(xmlCallData, null, null, null);
			this.DoCall();
			var parsedResponse = new Dictionary<string, string>();
			string contentType = _webClient.ResponseHeaders["Content-Type"];
			parsedResponse.Add("Content-Type", _webClient.ResponseHeaders["Content-Type"]);
			parsedResponse.Add("Content", RemoveNamespaces(_outputXml));
			parsedResponse.Add("RawContent", RemoveNamespaces(_webClient.ResponseBodyString));
			return parsedResponse;
		}

		/// <summary>
		/// Sends directly instead of through DoCall. There is no OAuth2 wait or refresh, no
		/// OutputXml or ErrorXml is built, and URLManager.DynamicURL is not cleared. Content is
		/// always empty.
		/// </summary>
		public Dictionary<string, string> DoRawSampleCall(string xmlCallData)
		{
			this.LoadCallData(xmlCallData, null, null, null);
			this._webClient.SendMessage();
			var parsedResponse = new Dictionary<string, string>();
			string contentType = _webClient.ResponseHeaders["Content-Type"];
			parsedResponse.Add("Content-Type", _webClient.ResponseHeaders["Content-Type"]);
			parsedResponse.Add("Content", "");
			parsedResponse.Add("RawContent", RemoveNamespaces(_webClient.ResponseBodyString));
			return parsedResponse;
		}


		// As with validation WebServiceV4 and below will handle the further wrapping of this output in WebServiceOutput tags
        private void GenerateBatchOutput(string batchOutput, Dictionary<string, string> headers)
        {
            // Builds the same shape as GenerateOutput, a root named after the operation with
            // optional Headers and an OutputSchema, but from the batch part's headers and body
            // rather than from the client's response.
            XmlDocument _tmpXmlDoc = new XmlDocument();

            XmlNode _docRoot = _tmpXmlDoc.AppendChild(_tmpXmlDoc.CreateElement(_thisOperation.Name));

            // Get the headers from the batch
            // Add the headers node
            if (_thisOperation.Response.AreResponseHttpHeadersAvailable)
            {
                XmlNode _httpHeadersNode = _docRoot.AppendChild(_tmpXmlDoc.CreateElement("Headers"));

                foreach (string header in _thisOperation.Response.OutputHttpHeaders)
                {
                    XmlNode _thisHeader = _httpHeadersNode.AppendChild(_tmpXmlDoc.CreateElement(header));
                    // A configured header that is missing from the part still gets an empty
                    // element, so the output always lists every configured header.
                    if (headers.Keys.Contains(header))
                    {
                        _thisHeader.AppendChild(_tmpXmlDoc.CreateTextNode(headers[header]));
                    }
                }
            }

            // Get the content, it seems the body is already formatted nicely for both types
            var _responseXml = batchOutput;
            var _outputNode = _docRoot.AppendChild(_tmpXmlDoc.CreateElement("OutputSchema"));
            // A part with no body (an update's or a delete's 204) leaves OutputSchema empty, as a call of its own does.
            if (batchOutput.Length == 0) { _outputXml = _tmpXmlDoc.OuterXml; return; }

            string xmlContentString = "";

            switch (_thisWebService.Type)
            {
                case WebServiceType.Custom:
                    xmlContentString = batchOutput;
                    break;
                case WebServiceType.ODATA:
                    var odataHelper = new ODataMessageBuilderReader();
                    // Response headers are passed as null here, unlike in ReadResponseAsXml, and
                    // the URL is the one loaded into the client for this operation.
                    xmlContentString = odataHelper.AtomToOutputXml(_thisOperation.Request.Type.ToString(), _responseXml, null, _webClient.Url);
                    break;
                case WebServiceType.SDATA:
                    var sdataHelper = new Tool.Classes.SDataMessageBuilderReader();
                    xmlContentString = sdataHelper.AtomToOutputXml(_thisOperation.Request.Type.ToString(), _responseXml, null, _webClient.Url);
                    break;
                case WebServiceType.Other:
                default:
					if (_removeNamespaces)
					{
						xmlContentString = RemoveNamespaces(_responseXml);
					}
					else
						xmlContentString = _responseXml;
					break;
			}

			var responseContent = _tmpXmlDoc.CreateDocumentFragment();
			//Strip off XML declaration as we are wrapping it in XML and embeding
			responseContent.InnerXml = StripXmlDeclaration(xmlContentString);
			_outputNode.AppendChild(responseContent);
			_outputXml = _tmpXmlDoc.OuterXml;
        }

		/// <summary>
		/// Parses the text and writes it through NoNamespaceXmlWriter. Any failure returns the
		/// input as it was, and a null input comes back as an empty string.
		/// </summary>
		private string RemoveNamespaces(string data)
		{
			XmlDocument doc = new XmlDocument();
			StringBuilder sb = new StringBuilder();
			try
			{
				doc.LoadXml(data);
				doc.WriteTo(new NoNamespaceXmlWriter(new StringWriter(sb)));
				return sb.ToString();
			}
			catch
			{
				return new StringBuilder(data).ToString();
			}
		}

		/// <summary>
		/// Picks the response reader by status and Content-Type in a fixed order: 204, JSON,
		/// anything containing xml, text/html or text/plain, the binary types, then a fallback that
		/// tries every reader. Order matters: application/json is tested before the xml substring,
		/// and application/xhtml+xml goes to the XML reader. Bodies that are not XML are wrapped in
		/// a root element, binary ones after Base64 encoding.
		/// </summary>
		private void GenerateOutput()
		{
			XmlDocument _tmpXmlDoc = new XmlDocument();

			XmlNode _thisOperationNode = _tmpXmlDoc.AppendChild(_tmpXmlDoc.CreateElement(_thisOperation.Name));

			// Every configured response header gets an element, empty when the response lacks it;
			// the lookup uses ContainsKey with the name as configured.
			if (_thisOperation.Response.AreResponseHttpHeadersAvailable)
			{
				XmlNode _httpHeadersNode = _thisOperationNode.AppendChild(_tmpXmlDoc.CreateElement("Headers"));

				foreach (var header in _thisOperation.Response.OutputHttpHeaders)
				{
					XmlNode _thisHeader = _httpHeadersNode.AppendChild(_tmpXmlDoc.CreateElement(header));
					if (_webClient.ResponseHeaders.ContainsKey(header))
					{
						_thisHeader.AppendChild(_tmpXmlDoc.CreateTextNode(_webClient.ResponseHeaders[header]));
					}
				}

				WebServiceRuntimeTracer.Tracer.SaveTraceData("Response Headers:", _webClient.ResponseHeaders);

			}

			// When data is not exposed, OutputXml is set only if headers are exposed; with
			// neither, OutputXml keeps its previous value.
			if (_thisOperation.Response.IsDataExposed)
			{
				if (_thisOperation.Response.MakingDataAvailableMode == Lanrinex.HttpOperation.ResponseSettings.ExposingDataMode.XML)
				{
					XmlNode _outputSchema = _thisOperationNode.AppendChild(_tmpXmlDoc.CreateElement("OutputSchema"));
					var _responseXml = "";

					var _contentType = _webClient.ResponseHeaders["Content-Type"];

					// A 204 response has no body, so nothing is read.
					if (_webClient.ResponseStatusCode == 204)
					{
						_responseXml = String.Empty;
					}
					else if (isJsonContentType(_contentType))
					{
						_responseXml = ReadResponseAsJson();
					}
					else if (isXmlContentType(_contentType))
					{
						_responseXml = ReadResponseAsXml();
					}
					else if (isTextHtmlContentType(_contentType) || isTextPlainContentType(_contentType))
					{
						_responseXml = CreateWrappedResponse(ReadResponseAsText());
					}
					else if (isBinaryData(_contentType))
					{
						var responseBytes = ReadResponseAsBinary();
						_responseXml = CreateWrappedResponse(Convert.ToBase64String(responseBytes));
					}
					else
					{
						// if the content-type is not set or the returned documents do not match
						// the defined content-type, then we read all possible input types and
						// use the result of the first successful parse
						WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "ContentType is neither JSON nor XML");

						_responseXml = ReadResponseInAllModes();
						WebServiceRuntimeTracer.Tracer.SaveTraceData(_responseXml);
					}

					// An empty result, from a 204 or from a failed fallback, leaves OutputSchema
					// as an empty element.
					if (!string.IsNullOrEmpty(_responseXml))
					{
						// An explicit response namespace takes precedence. Otherwise, for type
						// Other with namespace removal, the root gets the built-in default
						// namespace back after ReadResponseAsXml stripped it.
						if (!string.IsNullOrEmpty(_namespaceToApplyToResponseXml))
						{
							_responseXml = AddTargetNamespace(_responseXml, _namespaceToApplyToResponseXml);
						}
						else if (_removeNamespaces && _thisWebService.Type == WebServiceType.Other)
						{
							_responseXml = AddDefaultNamespaceIfNeeded(_responseXml);
						}

						var responseContent = _tmpXmlDoc.CreateDocumentFragment();
						//Strip off XML declaration as we are wrapping it in XML and embeding
						responseContent.InnerXml = StripXmlDeclaration(_responseXml);
						_outputSchema.AppendChild(responseContent);
					}
				}
				else
				{
					// In the non-XML exposure mode, the body goes into ResponseBase64 as Base64
					// with no OutputSchema element, whatever the Content-Type.
					XmlElement _responseBase64Node = _tmpXmlDoc.CreateElement("ResponseBase64");
					using (var responseBytes = new MemoryStream())
					{
						// The body's bytes are encoded as they came.
						_webClient.ResponseBinaryStream.CopyTo(responseBytes);
						_responseBase64Node.InnerText = Convert.ToBase64String(responseBytes.ToArray());
					}

					WebServiceRuntimeTracer.Tracer.SaveTraceData($"Base64-encoded response: {_responseBase64Node.InnerText}");

					_thisOperationNode.AppendChild(_responseBase64Node);
					
				}
				_outputXml = _tmpXmlDoc.OuterXml;
			}
			else if (_thisOperation.Response.AreResponseHttpHeadersAvailable)
			{
				_outputXml = _tmpXmlDoc.OuterXml;
			}
		}

		/// <summary>
		/// Uses substring tests, so parameters are allowed: "application/pdf; name=a.pdf" matches,
		/// and application/x-zip-compressed also matches through application/x-zip.
		/// </summary>
		private bool isBinaryData(string contentType)
		{
			var binaryContentTypes = new List<string> {
				"application/octet-stream",
				"application/pdf",
				"application/zip",
				"application/zip-compressed",
				"application/x-zip",
				"application/x-zip-compressed"
			};

			return binaryContentTypes.Any(binaryContentType => contentType.Contains(binaryContentType));
		}

		/// <summary>
		/// Copies in 4096-byte chunks until Read returns 0; the last Write, with a count of 0, adds
		/// nothing. The using disposes the client's binary stream, so it can be read only once
		/// here.
		/// </summary>
		private byte[] ReadResponseAsBinary()
		{
			byte[] result;
			byte[] buffer = new byte[4096];

			using (Stream stream = _webClient.ResponseBinaryStream)
			{
				using (MemoryStream tempStream = new MemoryStream())
				{
					int count = 0;
					do
					{
						count = stream.Read(buffer, 0, buffer.Length);
						tempStream.Write(buffer, 0, count);
					} while (count != 0);
					result = tempStream.ToArray();
				}
			}

			return result;
		}

		/// <summary>
		/// Adds the fixed default namespace as an xmlns attribute on a root with no namespace.
		/// Unlike AddTargetNamespace, the document is not parsed again. Text that is not XML comes
		/// back unchanged.
		/// </summary>
		private string AddDefaultNamespaceIfNeeded(string xml)
		{
			XmlDocument _document = new XmlDocument();
			try
			{
				_document.LoadXml(xml);

				if (string.IsNullOrEmpty(_document.DocumentElement.NamespaceURI))
				{
					XmlAttribute newAttribute = _document.CreateAttribute("xmlns");
					newAttribute.Value = "http://www.allador-software.com/WebSvcCon";
					_document.DocumentElement.Attributes.Append(newAttribute);
				}

				return _document.OuterXml;
			}
			catch (Exception)
			{
				return xml;
			}
		}

		/// <summary>
		/// InnerText escapes markup, so "a&lt;b" becomes &lt;root&gt;a&amp;lt;b&lt;/root&gt;, and
		/// any text, including Base64, gives well-formed XML.
		/// </summary>
		private string CreateWrappedResponse(string toWrap)
		{
			XmlDocument doc = new XmlDocument();
			var root = doc.CreateElement("root");
			root.InnerText = toWrap;
			doc.AppendChild(root);
			return doc.OuterXml;
		}

		/// <summary>
		/// Returns only the first element's outer XML, dropping the declaration and any comments or
		/// processing instructions around the root. For example, a declaration, a comment and
		/// &lt;a/&gt; give &lt;a /&gt;. Empty or non-XML input throws XmlException, which is why
		/// callers check for empty input first.
		/// </summary>
		private string StripXmlDeclaration(string inputXml)
		{
			XmlDocument _responseDoc = new XmlDocument();
			_responseDoc.LoadXml(inputXml);
			foreach (XmlNode node in _responseDoc.ChildNodes)
			{
				//Once we've found the beginnings of an element stop looping and return it
				if (node.NodeType == XmlNodeType.Element)
				{
					return node.OuterXml;
				}
			}
			return _responseDoc.OuterXml;

		}

		/// <summary>
		/// Tries XML first, then JSON, and traces each outcome; both readers open the client's
		/// ResponseStream. If both fail, the result is empty and OutputSchema stays empty.
		/// </summary>
		private string ReadResponseInAllModes()
		{
			string responseXml = string.Empty;
			bool parsed = false;

			try
			{
				responseXml = ReadResponseAsXml();
				WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as XML succeeded");
				parsed = true;
			}
			catch (Exception ex)
			{
				WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as XML failed: " + ex.ToString());
			}

			if (!parsed)
			{
				try
				{
					responseXml = ReadResponseAsJson();
					WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as JSON succeeded");
					parsed = true;
				}
				catch (Exception ex)
				{
					WebServiceRuntimeTracer.Tracer.DebugTrace("Processing output", "Reading as JSON failed: " + ex.ToString());
				}
			}

			return responseXml;
		}

		/// <summary>
		/// Reads the whole body, converts it with JsonParser and returns its XML even when the
		/// parser reports an error. The error only produces a logged warning that names the
		/// operation.
		/// </summary>
		private string ReadResponseAsJson()
		{
			using (Stream responseStream = _webClient.ResponseStream)
			{
				using (StreamReader readStream = new StreamReader(responseStream))
				{
					string responseJson = readStream.ReadToEnd();

					var parser = new JsonParser();

					WebServiceRuntimeTracer.Tracer.SaveTraceData($"Raw JSON output: {responseJson}");

					var parserData = parser.ToXml(new JsonParserData { Json = responseJson }) as JsonParserDataExtended;

					if (parserData.ErrorWhileParsing)
					{

						string errorDescription = $"Error while parsing JSON in {_thisOperation.Name} operation";

						if (!String.IsNullOrWhiteSpace(parserData.ErrorMessage))
						{
							errorDescription = $"{errorDescription}. Error message: {parserData.ErrorMessage}";
						}

						this._logger.LogEvent(LogEventType.Warning, errorDescription);

					}
					

					return parserData.Xml;

				}
			}
		}

		private string ReadResponseAsText()
		{
			string _content = string.Empty;

			using (Stream responseStream = _webClient.ResponseStream)
			{
				using (StreamReader readStream = new StreamReader(responseStream))
				{
					_content = readStream.ReadToEnd();
					return _content;

				}
			}
		}

		/// <summary>
		/// XmlDocument.Load throws on a body that is not XML, and the try-all fallback relies on
		/// that. Custom services get ResponseBodyString back, so for them the parse only checks
		/// well-formedness. OData and SData convert the atom using the response headers and URL.
		/// Other returns the serialized XML, without namespaces when removal is on.
		/// </summary>
		private string ReadResponseAsXml()
		{
			string _content = string.Empty;

			using (Stream responseStream = _webClient.ResponseStream)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(responseStream);

				string responseXml = doc.OuterXml;
				WebServiceRuntimeTracer.Tracer.SaveTraceData($"Raw XML output: {responseXml}");

				// Here output the result depending on the webservicetype.
				switch (_thisWebService.Type)
				{
					case WebServiceType.Custom:
						_content = _webClient.ResponseBodyString;
						break;
					case WebServiceType.ODATA:
						var odataHelper = new ODataMessageBuilderReader();
						_content = odataHelper.AtomToOutputXml(_thisOperation.Request.Type.ToString(), responseXml, _webClient.ResponseHeaders, _webClient.Url);
						break;
					case WebServiceType.SDATA:
						var sdataHelper = new Tool.Classes.SDataMessageBuilderReader();
						_content = sdataHelper.AtomToOutputXml(_thisOperation.Request.Type.ToString(), responseXml, _webClient.ResponseHeaders, _webClient.Url);
						break;
					case WebServiceType.Other:
					default:
						if (_removeNamespaces)
						{
							_content = RemoveNamespaces(responseXml);
						}
						else
							_content = responseXml;
						break;
				}
			}
			return _content;
		}

		private bool isJsonContentType(string contentType)
		{
			// sometimes application/json service will return a string
			// containing the JSON encoded data with text/html content-type
			// that's why check for "contains" and not "equals"
			return contentType.Contains("application/json");
		}

		/// <summary>
		/// Matches any Content-Type that contains xml, such as text/xml or application/atom+xml;
		/// GenerateOutput tests for JSON first.
		/// </summary>
		private bool isXmlContentType(string contentType)
		{
			return contentType.Contains("xml");
		}

		private bool isTextHtmlContentType(string contentType)
		{
			return contentType.Contains("text/html");
		}

		private bool isTextPlainContentType(string contentType)
		{
			return contentType.Contains("text/plain");
		}

		/// <summary>
		/// Resets the parameter values, then reads the call XML and fills ThisOperation with
		/// parameters, input XML, optional JSON and the document text. Clearing keeps the keys but
		/// empties the values, so a parameter absent from this call expands to an empty string
		/// rather than the previous call's value.
		/// </summary>
		private void InitialiseDataModel()
		{
			XmlDocument callXmlDoc = new XmlDocument();

			XmlNamespaceManager nsmgr = new XmlNamespaceManager(callXmlDoc.NameTable);
			nsmgr.AddNamespace("orbWSC", "http://www.allador-software.com/WebSvcCon");
			this.ClearParameterValues();

			callXmlDoc.LoadXml(this._xmlCallData);

			// The root element, so a declaration or comment before it is passed over.
			XmlNode callXmlRoot = callXmlDoc.DocumentElement;
			if(callXmlRoot != null) {
				// Lookups run in order: the namespaced child of the root, the namespaced parent
				// step, then the same two without a namespace. From the root, the parent step
				// reaches the document node, so that form matches the root itself when it is named
				// Parameters.
				XmlNode paramsNode = callXmlRoot.SelectSingleNode("orbWSC:Parameters", nsmgr);

				// The Parameters element may be in the Body
				// when called from WebServiceTemplateV5
				if(paramsNode == null) {
					paramsNode = callXmlRoot.SelectSingleNode("../orbWSC:Parameters", nsmgr);
				}

				// The parameters might not be namespaced
				if(paramsNode == null)
				{
					// add an else to not let it crash
					paramsNode = callXmlRoot.SelectSingleNode("Parameters");
					if (paramsNode == null)
					{
						paramsNode = callXmlRoot.SelectSingleNode("../Parameters");
					}
				}

				if (paramsNode != null)
				{
					// Each child's first node value is stored under its name, mapped through
					// GetNameFromFriendlyName. For example, <id>5</id> sets id to 5, an empty <q/>
					// sets q to an empty string, and a first child that is an element stores null.
					foreach (XmlNode paramNode in paramsNode.ChildNodes)
					{
						if (paramNode.FirstChild != null)
						{
							this._webServiceNamespaceResolver.ThisOperation.Parameters[this.GetNameFromFriendlyName(paramNode.LocalName)] = paramNode.FirstChild.Value;
						}
						else
						{
							this._webServiceNamespaceResolver.ThisOperation.Parameters[this.GetNameFromFriendlyName(paramNode.LocalName)] = "";
						}

					}
				}

				// Optional parameters that were not supplied get an empty entry so that marker
				// expansion can find them.
				this.SetParametersForResolver(_thisOperation.Request.HttpQueryParameters);
				this.SetParametersForResolver(_thisOperation.Request.InputParameters);
				this.SetOptionsForResolver(_thisOperation.Request.DoNotResolveSingleBrackets);

				XmlNode inputSchemaNode = null;
				inputSchemaNode = callXmlRoot.SelectSingleNode("orbWSC:InputSchema", nsmgr);

				if (inputSchemaNode == null)
				{
					inputSchemaNode = callXmlRoot.SelectSingleNode("InputSchema");
				}

				if (inputSchemaNode != null)
				{
					// The InnerXml of InputSchema, not the element itself, becomes the operation
					// XML used by the body builders.
					this._webServiceNamespaceResolver.ThisOperation.XML = inputSchemaNode.InnerXml;
				}

				// The JSON is built here, before GenerateMessageBody, so the Other branch of
				// GenerateXmlMessageBody can send it. The schema set is null if the schema text
				// cannot be read.
				if (_thisOperation.Request.OperationSchemaInfo.IsJson)
				{
					var resolvedOperationSchemaSet = CreateSchemaObjectFromString(_thisOperation.Request.InputSchemaSet);
					
					SetJSONBody(resolvedOperationSchemaSet);
				}
			}

			if (this._documentStream != null)
			{
				// The StreamReader's using disposes the caller's stream once it has been read as
				// text.
				using (StreamReader streamToRead = new StreamReader(this._documentStream))
				{
					this._webServiceNamespaceResolver.ThisOperation.Document = streamToRead.ReadToEnd();
				}
			}
		}

		private void SetOptionsForResolver(bool doNotResolveSingleBrackets)
		{
			this._webServiceNamespaceResolver.ThisOperation.DoNotResolveSingleBrackets = doNotResolveSingleBrackets;
		}

		/// <summary>
		/// Adds only optional parameters, with an empty value and only when missing; required ones
		/// and existing values are left as they are.
		/// </summary>
		private void SetParametersForResolver(Collection<SimpleParameter> parameters)
		{
			foreach (SimpleParameter p in parameters)
			{
				if (p.Optional && !this._webServiceNamespaceResolver.ThisOperation.Parameters.ContainsKey(p.Name))
				{
					this._webServiceNamespaceResolver.ThisOperation.Parameters.Add(p.Name, string.Empty);
				}
			}
		}

		/// <summary>
		/// Applies the same rule to the other parameter collection.
		/// </summary>
		private void SetParametersForResolver(Collection<Parameter> parameters)
		{
			foreach (Parameter p in parameters)
			{
				if (p.Optional && !this._webServiceNamespaceResolver.ThisOperation.Parameters.ContainsKey(p.Name))
				{
					this._webServiceNamespaceResolver.ThisOperation.Parameters.Add(p.Name, string.Empty);
				}
			}
		}

		private void ClearParameterValues()
		{
			foreach (var _paramKey in this._webServiceNamespaceResolver.ThisOperation.Parameters.Keys.ToList())
			{
				this._webServiceNamespaceResolver.ThisOperation.Parameters[_paramKey] = string.Empty;
			}
		}

		/// <summary>
		/// Maps a call-XML element name to a parameter name through the first query parameter whose
		/// friendly name matches. For example, an element customerId, with a query parameter named
		/// cid that has that friendly name, yields cid. Names with no match pass through unchanged.
		/// </summary>
		private string GetNameFromFriendlyName(string name)
		{
			SimpleParameter parameter = this._thisOperation.Request.HttpQueryParameters.FirstOrDefault(p => p.FriendlyNameParameter == name);
			if (parameter != null)
				return parameter.Name;
			return name;
		}

		/// <summary>
		/// Applies a pending dynamic URL to the web service, builds the template from the service
		/// URL or the request's root URL plus ResourcePath, and expands markers using the operation
		/// parameters. The URL is blanked first, so a failed expansion leaves it empty. COM errors
		/// from expansion are rethrown with the unexpanded template in the message.
		/// </summary>
		private void GenerateUrl()
		{
			if (!string.IsNullOrWhiteSpace(URLManager.DynamicURL) && URLManager.DynamicURL != _thisWebService.Url.Value)
			{
				_thisWebService.Url.Value = URLManager.DynamicURL;
			}
			string _theRootUrl = "";

			if (_thisOperation.Request.UseWebServiceUrl)
			{
				// Plain concatenation adds no separator, so the base and the resource path
				// together have to supply exactly one slash between them.
				_theRootUrl = this._thisWebService.Url.Value + _thisOperation.Request.ResourcePath;
			}
			else
			{
				_theRootUrl = _thisOperation.Request.RootUrl.Value + _thisOperation.Request.ResourcePath;
			}

			
			try
			{
				this._webServiceNamespaceResolver.ThisOperation.URL = "";
				this._webServiceNamespaceResolver.SetCustomMarkerResolver(this._webServiceNamespaceResolver.ThisOperation.Parameters);
				
				string _url = String.Empty;
				if (_thisOperation.Request.EncodeParametersInUrl)
				{
					// Chosen when parameters are to be encoded in the URL, matching the client's
					// EncodeUri setting; the callback passed here does nothing with its argument.
					_url = this._webServiceNamespaceResolver.ExpandTextUrlEncoded(_theRootUrl, delegate (ref string noExtraEncodingHere)
                    {
					});
				}
				else
				{
					_url = this._webServiceNamespaceResolver.ExpandText(_theRootUrl);
				}
				
				this._webServiceNamespaceResolver.ThisOperation.URL = _url;
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				throw new Exception(String.Format("VBScript error generating Url from {0}", _theRootUrl), ex);
			}
		}

		private static Regex _2fMatch = new Regex("\\%2f", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// A custom body takes precedence for every method, GET included. Otherwise GET and DELETE
		/// leave MessageBody unassigned here, and the Unknown posting mode returns before the
		/// trace.
		/// </summary>
		private void GenerateMessageBody()
		{
			// Custom Body - this overrides everything else
			if (this._thisOperation.Request.WriteCustomMessageBody)
			{
				GenerateCustomMessageBody();
			}
			// There is no body for GET or DELETE operations
			else if (_thisOperation.Request.Type != HttpOperation.HttpOperationType.GET && _thisOperation.Request.Type != HttpOperation.HttpOperationType.DELETE)
			{
				switch(this._thisOperation.Request.PostingMode)
                {
					case HttpOperation.RequestSettings.PostingModeEnum.Unknown:
						// Nothing to see here, move along.
						return;
					case HttpOperation.RequestSettings.PostingModeEnum.XMLDocument:
						GenerateXmlMessageBody();
						break;
					case HttpOperation.RequestSettings.PostingModeEnum.PostOutputFromAnotherTask:
						GenerateDocumentMessageBody();
						break;
					case HttpOperation.RequestSettings.PostingModeEnum.HttpQuery:
						GenerateHttpQueryMessageBody();
						break;
                }
			}

			if (!string.IsNullOrEmpty(this._webServiceNamespaceResolver.ThisOperation.MessageBody))
			{
				WebServiceRuntimeTracer.Tracer.SaveTraceData($"Request message: {_webServiceNamespaceResolver.ThisOperation.MessageBody}");
			}
		}

		/// <summary>
		/// Expands the request's Body template with the operation parameters as markers; COM errors
		/// are rethrown with the template in the message.
		/// </summary>
		private void GenerateCustomMessageBody()
		{
			try
			{
				this._webServiceNamespaceResolver.SetCustomMarkerResolver(this._webServiceNamespaceResolver.ThisOperation.Parameters);
				this._webServiceNamespaceResolver.ThisOperation.MessageBody = this._webServiceNamespaceResolver.ExpandText(this._thisOperation.Request.Body);
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				throw new Exception(String.Format("VBScript error generating custom message body from {0}", this._thisOperation.Request.Body), ex);
			}
		}

		/// <summary>
		/// A null input XML gives an empty body. Custom assigns nothing. OData converts using the
		/// raw schema string. SData reads the schema set and falls back to the single schema string
		/// when the set cannot be read. Other sends namespaced XML when a schema has a target
		/// namespace, otherwise JSON for JSON operations, otherwise the raw XML, and adds a default
		/// Content-Type.
		/// </summary>
		private void GenerateXmlMessageBody()
		{
			if (this._webServiceNamespaceResolver.ThisOperation.XML != null)
			{
				var type = this._thisWebService.Type;
				switch (type)
				{
					case WebServiceType.Custom:
						break;
					case WebServiceType.ODATA:
						{

							var odataHelper = new ODataMessageBuilderReader();
							this._webServiceNamespaceResolver.ThisOperation.MessageBody = odataHelper.InputXmlToAtom(_thisOperation.Request.Type.ToString(),
																													_webServiceNamespaceResolver.ThisOperation.XML,
																													_thisOperation.Request.InputSchema,
																													_webServiceNamespaceResolver.ThisOperation.Headers,
																													_webServiceNamespaceResolver.ThisOperation.URL);
							break;
						}

					case WebServiceType.SDATA:
						{
							XmlSchemaSet resolvedOperationSchemaSet = CreateSchemaObjectFromString(_thisOperation.Request.InputSchemaSet);
							if (resolvedOperationSchemaSet == null)
							{
								if (!string.IsNullOrEmpty(_thisOperation.Request.InputSchema))
								{
									resolvedOperationSchemaSet = CreateSchemaObjectFromString(_thisOperation.Request.InputSchema);
								}
							}
							
							var sdataHelper = new Tool.Classes.SDataMessageBuilderReader();
							this._webServiceNamespaceResolver.ThisOperation.MessageBody = sdataHelper.InputXmlToAtom(_thisOperation.Request.Type.ToString(),
																													_webServiceNamespaceResolver.ThisOperation.XML,
																													resolvedOperationSchemaSet,
																													_webServiceNamespaceResolver.ThisOperation.Headers,
																													_webServiceNamespaceResolver.ThisOperation.URL);

							break;
						}
					case WebServiceType.Other:
					default:
						{
							XmlSchemaSet resolvedOperationSchemaSet = CreateSchemaObjectFromString(_thisOperation.Request.InputSchemaSet);
							// A schema target namespace takes precedence over the JSON flag, so
							// such an operation sends XML.
							if (TargetNamespaceExists(resolvedOperationSchemaSet))
							{
								// Needs to be treated as XML with explicit namespace
								this._webServiceNamespaceResolver.ThisOperation.MessageBody = AddTargetNamespace(this._webServiceNamespaceResolver.ThisOperation.XML, GetTargetNamespace(resolvedOperationSchemaSet));
							}
							else if (_thisOperation.Request.OperationSchemaInfo.IsJson)
							{
								this._webServiceNamespaceResolver.ThisOperation.MessageBody = this._webServiceNamespaceResolver.ThisOperation.JSON;
							}
							else
							{
								this._webServiceNamespaceResolver.ThisOperation.MessageBody = this._webServiceNamespaceResolver.ThisOperation.XML;
							}

							// The name check ignores case. A configured Content-Type is applied
							// later by GenerateHeaders, which overwrites Headers after this body
							// step.
							bool haveContentType = false;
							foreach (Header header in _thisOperation.Request.InputHttpHeaders)
							{
								if (String.Compare(header.Name, "Content-Type", ignoreCase: true) == 0)
								{
									haveContentType = true;
								}
							}

							if (!haveContentType)
							{
								if (_thisOperation.Request.OperationSchemaInfo.IsJson)
								{
									this._webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = "application/json";
								}
								else
								{
									this._webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = "application/xml";
								}
							}

							break;
						}
				}

			}
			else
			{
				this._webServiceNamespaceResolver.ThisOperation.MessageBody = "";
			}
		}

		/// <summary>
		/// Converts the input XML to JSON using the schema set and the plain-array flag, and stores
		/// the result for GenerateXmlMessageBody.
		/// </summary>
		private void SetJSONBody(XmlSchemaSet operationSchemaSet)
		{
			var _jsonParser = new JsonParser();
			var parserData = _jsonParser.ToJson(new JsonParserData
			{
				Xml = this._webServiceNamespaceResolver.ThisOperation.XML,
				XmlSchemaSet = operationSchemaSet,
				IsPlainArray = this._thisOperation.Request.OperationSchemaInfo.IsPlainArray
			});
			this._webServiceNamespaceResolver.ThisOperation.JSON = parserData.Json;
		}

		/// <summary>
		/// Searches in the same order as TargetNamespaceExists, so when that returns true this
		/// returns a non-empty namespace.
		/// </summary>
		private string GetTargetNamespace(XmlSchemaSet set)
		{
			foreach (XmlSchema schema in set.Schemas())
			{
				if (!string.IsNullOrEmpty(schema.TargetNamespace))
				{
					return schema.TargetNamespace;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// With a form field name configured, wraps the document in a single multipart/form-data
		/// part with a new GUID boundary; otherwise sends the document text as the body with its
		/// own content type. For field file, type application/pdf and boundary G, the body is --G,
		/// a Content-Disposition form-data line with name "file", Content-Type application/pdf, a
		/// blank line, the document, then --G--, all with LF line ends.
		/// </summary>
		private void GenerateDocumentMessageBody()
		{
			if (this._thisOperation.Request.SendDocumentAsMultiPartFormData != "")
			{
				StringBuilder _theMessage = new StringBuilder();
				// A new GUID boundary is used for every message, and the Content-Type header names it.
				var _theBoundaryKey = Guid.NewGuid().ToString();

				_theMessage.AppendFormat("--{0}\n", _theBoundaryKey);
				_theMessage.AppendFormat("Content-Disposition: form-data; name=\"{1}\"\nContent-Type: {0}\n\n", this._documentContentType, this._thisOperation.Request.SendDocumentAsMultiPartFormData);
				// The document is passed as an argument rather than as the format string, so
				// braces inside it are not read as placeholders.
				_theMessage.AppendFormat("{0}", this._webServiceNamespaceResolver.ThisOperation.Document);
				_theMessage.AppendFormat("\n--{0}--\n", _theBoundaryKey);
			
				this._webServiceNamespaceResolver.ThisOperation.MessageBody = _theMessage.ToString();
				this._webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = "multipart/form-data; boundary=" + _theBoundaryKey;
			}
			else
			{
				this._webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = this._documentContentType;
				this._webServiceNamespaceResolver.ThisOperation.MessageBody = this._webServiceNamespaceResolver.ThisOperation.Document;
			}
		}

		/// <summary>
		/// Builds a form-urlencoded body from the query parameters that have an entry, in
		/// configured order. Each value is escaped and then expanded; names are used as they are.
		/// For example, entries a=1 and c=2, with b missing, give a=1&amp;c=2.
		/// </summary>
		private void GenerateHttpQueryMessageBody()
		{
			this._webServiceNamespaceResolver.ThisOperation.Headers["Content-Type"] = "application/x-www-form-urlencoded";
			List<string> _theBodyParams = new List<string>();
			foreach (SimpleParameter paramData in this._thisOperation.Request.HttpQueryParameters)
			{
				if (this._webServiceNamespaceResolver.ThisOperation.Parameters.Keys.Contains(paramData.Name))
				{
                    var _paramValue = HttpUtilities.EscapeUriDataStringRfc3986(this._webServiceNamespaceResolver.ThisOperation.Parameters[paramData.Name]);
					_theBodyParams.Add(String.Format("{0}={1}", paramData.Name, this._webServiceNamespaceResolver.ExpandText(_paramValue)));
                }
			}

			this._webServiceNamespaceResolver.ThisOperation.MessageBody = string.Join("&", _theBodyParams.ToArray());
		}

		/// <summary>
		/// Copies headers from the call XML's Headers element by local name, then overwrites them
		/// with each configured header whose AllowMapping is false, expanded through the resolver.
		/// Headers that allow mapping therefore come only from the call XML. COM errors are
		/// rethrown naming the header and its template.
		/// </summary>
		private void GenerateHeaders()
		{
			var callXml = new XmlDocument();

			var nsmgr = new XmlNamespaceManager(callXml.NameTable);
			nsmgr.AddNamespace("orbWSC", "http://www.allador-software.com/WebSvcCon");

			callXml.LoadXml(this._xmlCallData);
			var callXmlRoot = callXml.DocumentElement;
			if (callXmlRoot != null)
			{

				var headersElement = callXmlRoot.SelectSingleNode("orbWSC:Headers", nsmgr);
				if (headersElement == null)
				{
					// This fallback passes nsmgr but uses no prefix, so it matches a Headers
					// element in no namespace.
					headersElement = callXmlRoot.SelectSingleNode("Headers", nsmgr);
				}
				if (headersElement != null)
				{
					foreach (XmlNode headerNode in headersElement.ChildNodes)
					{
						if (headerNode.FirstChild != null)
						{
							this._webServiceNamespaceResolver.ThisOperation.Headers[headerNode.LocalName] = headerNode.FirstChild.Value;
						}
						else
						{
							this._webServiceNamespaceResolver.ThisOperation.Headers[headerNode.LocalName] = "";
						}
					}
				}

				foreach (Header header in this._thisOperation.Request.InputHttpHeaders)
				{
					if (!header.AllowMapping)
					{
						try
						{
							string headerValue = this._webServiceNamespaceResolver.ExpandText(header.Value);
							this._webServiceNamespaceResolver.ThisOperation.Headers[header.Name] = headerValue;
						}
						catch (System.Runtime.InteropServices.COMException ex)
						{
							throw new Exception(String.Format("VBScript error generating {0} header from {1}", header.Name, header.Value), ex);
						}
					}
				}
			}

			WebServiceRuntimeTracer.Tracer.SaveTraceData("Request Headers:", this._webServiceNamespaceResolver.ThisOperation.Headers);
		}

		/// <summary>
		/// Makes the same two passes as GenerateHeaders, for GlobalHeaders and the service's global
		/// headers. It runs later, so a global header replaces an operation header of the same
		/// name.
		/// </summary>
		private void GenerateGlobalHeaders()
		{
			var callXml = new XmlDocument();

			var nsmgr = new XmlNamespaceManager(callXml.NameTable);
			nsmgr.AddNamespace("orbWSC", "http://www.allador-software.com/WebSvcCon");

			callXml.LoadXml(this._xmlCallData);
			var callXmlRoot = callXml.DocumentElement;
			if (callXmlRoot != null)
			{

				var headersElement = callXmlRoot.SelectSingleNode("orbWSC:GlobalHeaders", nsmgr);
				if (headersElement == null)
				{
					headersElement = callXmlRoot.SelectSingleNode("GlobalHeaders", nsmgr);
				}
				if (headersElement != null)
				{
					foreach (XmlNode headerNode in headersElement.ChildNodes)
					{
						if (headerNode.FirstChild != null)
						{
							this._webServiceNamespaceResolver.ThisOperation.Headers[headerNode.LocalName] = headerNode.FirstChild.Value;
						}
						else
						{
							this._webServiceNamespaceResolver.ThisOperation.Headers[headerNode.LocalName] = "";
						}
					}
				}

				foreach (Header header in this._thisWebService.GlobalHttpHeaders)
				{
					if (!header.AllowMapping)
					{
						try
						{
							string headerValue = this._webServiceNamespaceResolver.ExpandText(header.Value);
							this._webServiceNamespaceResolver.ThisOperation.Headers[header.Name] = headerValue;
						}
						catch (System.Runtime.InteropServices.COMException ex)
						{
							throw new Exception(String.Format("VBScript error generating {0} header from {1}", header.Name, header.Value), ex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the finished URL, method, body and headers into the client, takes the timeout
		/// from global settings, and sets authentication last.
		/// </summary>
		private void LoadWebClient()
		{
			var url = "";
			url = this._webServiceNamespaceResolver.ThisOperation.URL;
			this._webClient.Url = url;

			this._webClient.RequestMessageType = this.DetermineRequestMessageType();
			this._webClient.RequestMessageBodyString = this._webServiceNamespaceResolver.ThisOperation.MessageBody;
			this._webClient.RequestHeaders = this._webServiceNamespaceResolver.ThisOperation.Headers;
			this._webClient.ConnectionTimeoutSecs = GlobalSettings.Instance.ConnectionTimeout;

			this.SetWebClientAuthentication();
		}

		/// <summary>
		/// Returns the custom method string when that option is enabled, otherwise the request
		/// type's enum name, such as GET.
		/// </summary>
		private string DetermineRequestMessageType()
		{
			if (_thisOperation.Request.SendCustomHttpMessageType)
			{
				return _thisOperation.Request.CustomMessageType;
			}

			return _thisOperation.Request.Type.ToString();
		}

		/// <summary>
		/// Sets up one kind of authentication per mode; NoAuth sets nothing. In Windows mode, any
		/// username, password or domain that is not the empty string selects named credentials, and
		/// a null value counts as set; only all three empty select transparent authentication.
		/// </summary>
		private void SetWebClientAuthentication()
		{
			if (this._thisWebService.AuthMode == HttpWebService.HttpAuthModeEnum.NoAuth)
			{
				// Default is no authentication.
			}
			else if (this._thisWebService.AuthMode == HttpWebService.HttpAuthModeEnum.BasicDigestAuth)
			{
				this._webClient.SetBasicDigestAuth(this._thisWebService.Authentication.Username.Value, this._thisWebService.Authentication.Password.Value);
			}
			else if (this._thisWebService.AuthMode == HttpWebService.HttpAuthModeEnum.OpenAuth)
			{
				this._webClient.SetOpenAuth(this._thisWebService.Authentication.AccessToken.Value, this._thisWebService.Authentication.SharedSecret.Value, this._thisWebService.Authentication.ConsumerKey.Value, this._thisWebService.Authentication.TokenSecret.Value, this._thisWebService.Authentication.SignatureMethod.Value);
			}
			else if (this._thisWebService.AuthMode == HttpWebService.HttpAuthModeEnum.OAuth2)
			{
				this._webClient.SetOpenAuth2(this._thisWebService.Authentication.AccessToken.Value, this._thisWebService.Authentication.SharedSecret.Value, this._thisWebService.Authentication.ConsumerKey.Value, this._thisWebService.Authentication.TokenSecret.Value, this._thisWebService.Authentication.SignatureMethod.Value);
			}
			else if (this._thisWebService.AuthMode == HttpWebService.HttpAuthModeEnum.WindowsAuth)
			{
				if (this._thisWebService.Authentication.Username.Value != string.Empty ||
					this._thisWebService.Authentication.Password.Value != string.Empty ||
					this._thisWebService.Authentication.Domain.Value != string.Empty)
				{
					// One of the Windows credentials was not empty so use named windows auth (Windows Auth)
					this._webClient.SetNamedWindowsAuth(this._thisWebService.Authentication.Username.Value,
					                                    this._thisWebService.Authentication.Password.Value,
					                                    this._thisWebService.Authentication.Domain.Value);
				}
				else
				{
					// All of the Windows credentials was empty so use transparent windows auth (Integrated Windows Authentication)
					this._webClient.SetTransparentWindowsAuth();
				}
			}
			else if (this._thisWebService.AuthMode == HttpWebService.HttpAuthModeEnum.X509Auth)
			{
				this._webClient.SetCertificateAuth(this._thisWebService.X509Certificate.Value);
			}
		}

		/// <summary>
		/// Key constants shared by SetupBatchBoundaryHeaders and GenerateODataBatch, so both
		/// address the same dictionary entries.
		/// </summary>
		private class BatchBoundaryHeader
		{
			public const string ContentType = "Content-Type";
			public const string ContentTransferEncoding = "Content-Transfer-Encoding";
		}
	}
}
