/*
 * Turns input data (a recordset or an XML string) into a list of web service calls through a DTL
 * transformation, then runs those calls one at a time and gathers their output and error XML. The
 * constructor looks up the web service configuration by the step's WebServiceID and loads a
 * versioned core for it. That core builds the transformer, the operation caller and the two output
 * builders. Callers must load data (LoadData or LoadEmptyData), then call Transform and MoveFirst,
 * then alternate DoCall and MoveNext until EndOfRecordsetException is thrown. The parsed call
 * nodes and the current index are shared by the cursor methods, DoCall and the error-XML helpers,
 * which copy the current call's input into any error document.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using solvelio;
using solvelio.Exceptions;
using solvelio.Interfaces;
using solvelio.Shared.Interfaces;
using Tool.Helpers;
using Tool.Classes;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using Tool.Interfaces.Runtime;
using TIAPI.StrongTypes;
using Lanrinex;
using Dtl.Shared.DataObjects;
using Tool.Interfaces;
using Tool.Classes.Runtime;

namespace Tool.Classes.Runtime
{
	/// <summary>
	/// This is basically a wrapper for the WS: transforms the input data into calls and runs them
	/// </summary>
	internal class WebServiceTransformerCaller : ISharedDatabaseConnections, IExposeConstants, IResolveDynamicProperty,
		IExposeToolVBScript, IDtlReader
	{
		/// <summary>
		/// Runs one operation call at a time; it is created by the versioned core and receives each
		/// call's XML through LoadCallData.
		/// </summary>
		private IWebServiceOperationCaller _caller;
		private IStoreEntry _stepData;
		private IStatusUpdater _statusUpdater;
		private ILogger _logger;
		private DtlEngineWrapper _transformer;
		/// <summary>
		/// Result of the transformation, cached by Transform and parsed again on every MoveFirst.
		/// </summary>
		private string _callsXml;
		/// <summary>
		/// Children of the transformed document's last top-level node; each child is the input of
		/// one call.
		/// </summary>
		private XmlNodeList _callNodes;
		/// <summary>
		/// Zero-based position in _callNodes; DoCall reports it to the caller as ThisCallNo, which
		/// is one-based.
		/// </summary>
		private int _currentCallNodeIndex;
		private IWebServiceOutputXmlDocument _outputDocumentBuilder;
		private IWebServiceOutputXmlDocument _errorDocumentBuilder;
		/// <summary>
		/// Set to true by LoadEmptyData when the transformation runs without real input rows.
		/// </summary>
		private bool _noInput;
		/// <summary>
		/// Cookie text taken from the transformed XML in MoveFirst when cookie mapping is allowed,
		/// then passed with every call's data.
		/// </summary>
		private string _cookieString;
		/// <summary>
		/// Read from the current call node in LoadCallerCallData; DoCall adds it back into the call
		/// output when it is non-null, and it is also written into any error XML.
		/// </summary>
		private string _supplementaryReferenceValue;

		public enum WebServiceCallResult
		{
			WebServiceCallSucceeded,
			WebServiceCallFailed
		}
				
		public INamespaceResolver NamespaceResolver
		{
			set
			{
				// The same resolver is pushed to both the transformer and the caller so that they
				// resolve namespaces alike.
				if (_transformer != null) _transformer.NamespaceResolver = value;
				if (_caller != null) _caller.NamespaceResolver = value;
			}
		}

		public string OutputXml
		{
			// Holds everything DoCall has appended since construction or since the last
			// ClearOutputAndErrorXml.
			get { return _outputDocumentBuilder.XmlString; }
		}

		public string ErrorXml
		{
			get { return _errorDocumentBuilder.XmlString; }
		}

		public LargeString OutputXmlSchema
		{
			get
			{
				LargeString xsd = new LargeString();
				// The reader is given the schema field and the field holding its compression flag;
				// each get builds a fresh LargeString.
				using (FieldReader schemaReader = new FieldReader(_stepData, "OutputSchema", "IsOutputSchemaCompressed"))
				{
					xsd.CopyFrom(schemaReader);
				}
				return xsd;
			}
		}

		public XmlSchemaSet OutputXmlSchemaSet
		{
			get
			{
				// A new manager is built on every get, so the schema set is read from the step's
				// "OutputSchema" field each time.
				StoreSchemaCollectionManager outputxmlschemaSetReader = new StoreSchemaCollectionManager(null, _stepData, "OutputSchema");
				return outputxmlschemaSetReader.Read();
			}
		}

		public LargeString ErrorXmlSchema
		{
			get
			{
				LargeString errorXsd = new LargeString();
				using (FieldReader schemaReader = new FieldReader(_stepData, "ErrorSchema", "IsErrorSchemaCompressed"))
				{
					errorXsd.CopyFrom(schemaReader);
				}
				return errorXsd;
			}
		}

		public int TotalCallCount
		{
			get
			{
				// Stays at zero until MoveFirst has parsed the transformed calls.
				if (_callNodes != null)
					return _callNodes.Count;
				return 0;
			}
		}

		public Dictionary<string, string> Constants
		{
			// The caller must also implement IExposeConstants, or this cast throws
			// InvalidCastException.
			get { return ((IExposeConstants)this._caller).Constants; }
		}

		public WebService CurrentWebService { get; set; }

		public object InternalCaller
		{
			get { return _caller; }
		}

		#region Constructor - Initialisation of Web Service

		/// <summary>
		/// Utilises a configuration id to determine the core the web service is configured with and
		/// hands off initialisation to the core
		/// </summary>
        public WebServiceTransformerCaller(IStoreEntry stepData, IStoreEntry globalData, IStatusUpdater statusUpdater, ILogger logger)
		{

            ConfigurationCollectionFactory configurationFactory = new ConfigurationCollectionFactory();

            VersionedCore core = null;

            // The step stores the configuration's Guid under "WebServiceID"; only the first web
            // service in that configuration is used.
            Lanrinex.Lanrinex webServicesConfig = LanrinexRuntimeUtils.LookupWebServiceConfigurationFromId((System.Guid)stepData.GetField("WebServiceID"), globalData, configurationFactory);

			this.CurrentWebService = webServicesConfig.WebServices.First();

            try
			{
                // The core for the configuration's version is loaded from the directory of the
                // running assembly; a FileNotFoundException here means no core exists for that
                // version.
                core = new VersionedCore(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), webServicesConfig.CoreVersion);
			}
            catch (FileNotFoundException exception)
			{
                double nMajorMinorCoreVersion = 0;
                String localizedErrorMessage = "";
                String UntranslatedCoreVersionMessage = new Allador.Utils.LanguageProvider(CodeConstants.LOCATION, "iwwct").GetStringDefault(CodeConstants.WSSRUNTIME_COMPONENT, CodeConstants.WSSRUNTIME_WRONGVERSION, "<This web service configuration was created with the newer Web Service Tool version({0}) and can't be run using existing one>");


                // A numeric core version is shown divided by 100, so a CoreVersion of "250" is
                // shown as 2.5; a version that does not parse is shown as it is.
                if (double.TryParse(webServicesConfig.CoreVersion, out nMajorMinorCoreVersion))
                {
                    UntranslatedCoreVersionMessage.Replace("{0}", "{0:0.##}");
                    localizedErrorMessage = String.Format(UntranslatedCoreVersionMessage, nMajorMinorCoreVersion / 100);

                }
                else
                    localizedErrorMessage = String.Format(UntranslatedCoreVersionMessage, webServicesConfig.CoreVersion);

                // The new exception wraps the inner exception of the FileNotFoundException, not
                // that exception itself.
                throw new Exception(localizedErrorMessage, exception.InnerException );
			}

			this._logger = logger;
			this._statusUpdater = statusUpdater;

			this._currentCallNodeIndex = 0;
            // Output and error XML are gathered in two separate builders, both rooted at
            // "WebService".
            this._outputDocumentBuilder = core.CreateWebServiceOutputXmlDocument("WebService");
            this._errorDocumentBuilder = core.CreateWebServiceOutputXmlDocument("WebService");
            // The core decides which DTL engine version the transformer runs.
            _transformer = new DtlEngineWrapper{DTLVersion = core.GetRequiredDtlEngineVersion()};

			LargeString dtlString = new LargeString();
			// The DTL configuration may be stored compressed; the field named by the second
			// argument tells the reader which. It is set on the transformer before the caller is
			// initialised with the transformer's InputSchemaSet.
			using (FieldReader dtlConfigReader = new FieldReader(stepData, "DtlConfig", "IsDtlConfigCompressed"))
			{
				dtlString.CopyFrom(dtlConfigReader);
			}
			_stepData = stepData;
			this._transformer.TransformData = dtlString;

            this._caller = core.CreateWebServiceOperationCaller();
            WebServiceNamespaceResolverFactory cacheResolverFactory = new WebServiceNamespaceResolverFactory();
            this._caller.InitialiseOp(stepData, globalData, statusUpdater, logger, _transformer.InputSchemaSet, configurationFactory, cacheResolverFactory);

            this._noInput = false;

		}
		#endregion

		#region Transformation Methods

		/// <summary>
		/// Every recordset row is turned into XML and becomes the transformer's input; XML errors
		/// and other errors are both logged and wrapped in WebServiceLoadDataFailedException, with
		/// only the trace title telling them apart.
		/// </summary>
		public void LoadData(IRecordset recordset)
		{
			try
			{
                WebServiceXmlFromRecordset transformXMl = new WebServiceXmlFromRecordset(recordset);

                string s = transformXMl.AllRowsXml;
                _transformer.InputXml = s;
                
			}
			catch (XmlException exception)
			{
				throw new WebServiceLoadDataFailedException(LogDisplayAndReturnExceptionStack(exception, "loading recordset into transform - Xml Exception"), exception);
			}
			catch (Exception exception)
			{
				throw new WebServiceLoadDataFailedException(LogDisplayAndReturnExceptionStack(exception, "loading recordset into transform"), exception);
			}
		}

		public void LoadData(String xml)
		{
			try
			{
				this._transformer.InputXml = xml;
			}
			catch (Exception exception)
			{
				throw new WebServiceLoadDataFailedException(LogDisplayAndReturnExceptionStack(exception, "loading xml into transform"), exception);
			}
		}

		public void LoadEmptyData()
		{
			// A minimal "<root/>" document is fed in so that the transformation can still produce
			// calls when there are no input rows.
			_noInput = true;
			LoadData("<root/>");
		}

		public void Transform()
		{
			try
			{
				// Reading TransformedXml runs the transformation; any failure is logged and
				// rethrown as WebServiceTransformDataFailedException.
				_callsXml = _transformer.TransformedXml;
			}
			catch (InvalidOperationException exception)
			{
				throw new WebServiceTransformDataFailedException(LogDisplayAndReturnExceptionStack(exception, "Transforming Xml (Invalid Operation Exception)"), exception);
			}
			catch (Exception exception)
			{
				throw new WebServiceTransformDataFailedException(LogDisplayAndReturnExceptionStack(exception, "Transforming Xml"), exception);
			}
		}

		/// <summary>
		/// move to the start of the transformed call records
		/// </summary>
		public void MoveFirst()
		{
			XmlDocument doc = new XmlDocument();
			// An empty transformation result means there are no calls, so EndOfRecordsetException
			// is thrown before any parsing.
			if (_callsXml == "")
			{
				throw new EndOfRecordsetException();
			}

			try
			{
				doc.LoadXml(_callsXml);
			}
			catch (Exception exception)
			{
				throw new WebServiceLoadDataFailedException(LogDisplayAndReturnExceptionStack(exception, "Loading Transformed Xml"), exception);
			}

			// The Cookie node is taken out before the call nodes are collected, so it is not
			// treated as a call.
			if (_caller.AllowCookieMapping)
			{
				this._cookieString = GetCookieString(doc);
			}

			this._callNodes = GetCallNodes(doc);
			// Resetting the index lets MoveFirst restart the sequence from the first call.
			_currentCallNodeIndex = 0;

			if (_callNodes.Count == 0)
			{
				throw new EndOfRecordsetException();
			}
			try
			{
				// The caller learns the total number of calls before the first call's data is
				// loaded.
				this._caller.TotalCalls = this._callNodes.Count;
				this.LoadCallerCallData();
			}
			catch (Exception exception)
			{
				throw new WebServiceLoadDataFailedException(LogDisplayAndReturnExceptionStack(exception, "Passing transformed Xml to caller"), exception);
			}
		}

		/// <summary>
		/// Looks only at the direct children of the document's last top-level node; the first node
		/// named "Cookie" supplies the text and is removed, and an empty string is returned if none
		/// is found.
		/// </summary>
		private String GetCookieString(XmlDocument xml)
		{
			XmlNode node = null;
			String cookieString = String.Empty;

			bool cookiefound = false;

			XmlNode requestNode = xml.LastChild;

			foreach (object obj2 in requestNode.ChildNodes)
			{
				node = (XmlNode)obj2;
				if (node.Name == "Cookie")
				{
					cookieString = node.InnerText;
					cookiefound = true;
					break;
				}
			}
			if (cookiefound)
			{
				requestNode.RemoveChild(node);
			}
			return cookieString;
		}

		public void MoveNext()
		{
			// The index is increased before it is checked; with 3 calls, index 2 becomes 3, which
			// equals Count, so EndOfRecordsetException is thrown and the index stays past the end.
			this._currentCallNodeIndex++;
			if (this._currentCallNodeIndex >= this._callNodes.Count)
			{
				throw (new EndOfRecordsetException());
			}
			try
			{
				this.LoadCallerCallData();
			}
			catch (Exception exception)
			{
				throw new WebServiceLoadDataFailedException(LogDisplayAndReturnExceptionStack(exception, "Passing transformed Xml to caller") , exception);
			}
		}

		public void DoCall()
		{
			try
			{
				// The caller numbers calls from one, so the first node (index 0) is call 1.
				this._caller.ThisCallNo = this._currentCallNodeIndex + 1;
				this._caller.DoCall();

				string callResult = this._caller.OutputXml;
				// The supplementary reference that LoadCallerCallData removed from the input is
				// added back into this call's output.
				if (_supplementaryReferenceValue != null)
				{
					SupplementaryReferenceXmlHandler callResultSupplementaryReferenceHandler = new SupplementaryReferenceXmlHandler(this._caller.OutputXml);
					callResult = callResultSupplementaryReferenceHandler.Add(_supplementaryReferenceValue);
				}

				_outputDocumentBuilder.Append(callResult);

				// A SetCookie element is appended after the call output only when the caller both
				// allows cookie mapping and wraps several operations.
				if (this._caller.AllowCookieMapping && this._caller.WrapsMultipleOperation)
				{
					this.AddCookiesNode();
				}
				// Error XML is recorded only when its root element has content, and it is enriched
				// with the current call's input first.
				if (!String.IsNullOrEmpty(this._caller.ErrorXml))
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(this._caller.ErrorXml);
					if (!String.IsNullOrEmpty(doc.DocumentElement.InnerXml))
					{
						this._errorDocumentBuilder.Append(this.AppendInputDataToErrorXml(doc));
					}
				}
			}
			catch (System.Reflection.TargetInvocationException exception)
			{
				// The reflection wrapper is unwrapped so that the real failure is logged and
				// rethrown; any error XML the caller produced is still recorded before the
				// rethrow.
				String displayString = LogDisplayAndReturnExceptionStack(exception.InnerException, "calling web service");
				if (!String.IsNullOrEmpty(_caller.ErrorXml))
					_errorDocumentBuilder.Append(this.AppendInputDataToErrorXml(_caller.ErrorXml));
				throw new WebServiceCallFailedException(displayString, exception.InnerException);
			}
			catch (Exception exception)
			{
				// Any other failure is handled the same way, keeping the caller's error XML before
				// WebServiceCallFailedException is thrown.
				String displayString = LogDisplayAndReturnExceptionStack(exception, "calling web service");
				if (!String.IsNullOrEmpty(_caller.ErrorXml))
					_errorDocumentBuilder.Append(this.AppendInputDataToErrorXml(_caller.ErrorXml));
				throw new WebServiceCallFailedException(displayString, exception);
			}
		}

		private void AddCookiesNode()
		{
			string cookies = String.Format("<SetCookie>{0}</SetCookie>", this._caller.Cookies);
			this._outputDocumentBuilder.Append(cookies);
		}

		#endregion

		public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
		{
			// The transformer and the caller share the same connections manager.
			this._transformer.SetConnectionsManager(connectionsManager);
			this._caller.SetConnectionsManager(connectionsManager);
		}

		#region Private Helpers

		/// <summary>
		/// Walks the exception and its inner exceptions, adding a full stop and a line break after
		/// each message that does not already end in '.'. It traces the exception, logs the joined
		/// messages as an error, shows them as step progress and returns them.
		/// </summary>
		private string LogDisplayAndReturnExceptionStack(System.Exception e, string traceTitle)
		{
			WebServiceRuntimeTracer.Tracer.TraceException(traceTitle, e);
			StringBuilder tishOutput = new StringBuilder();
			StringBuilder bwnWindowOutput = new StringBuilder();
			Exception appendEx = e;
			while (appendEx != null)
			{
				tishOutput.Append(appendEx.ToString());
				bwnWindowOutput.Append(appendEx.Message);
				if (appendEx.Message[appendEx.Message.Length - 1] != '.')
				{
					tishOutput.Append(". ");
					bwnWindowOutput.Append(". ");
				}
				tishOutput.AppendLine();
				bwnWindowOutput.AppendLine();
				appendEx = appendEx.InnerException;
			}
			String bwnOutputString = bwnWindowOutput.ToString();
			this._logger.LogEvent(LogEventType.LOG_ERROR, bwnOutputString, -1);
			this._statusUpdater.UpdateStepProgress(bwnOutputString);
			
			return bwnWindowOutput.ToString();
		}

		/// <summary>
		/// Returns the children of the document's last top-level node, or null when the document
		/// has no nodes.
		/// </summary>
		private XmlNodeList GetCallNodes(XmlDocument doc)
		{
			XmlNodeList records = null;
			XmlNode requestNode = doc.LastChild;
			if (requestNode != null)
			{
				records = requestNode.ChildNodes;
			}
			return records;
		}

		/// <summary>
		/// Transfer XML to the caller class for individual processing
		/// </summary>
		private void LoadCallerCallData()
		{
			// The bounds check makes this do nothing once the index has moved past the last call.
			if (this._currentCallNodeIndex < this._callNodes.Count)
			{
				// The handler reads the supplementary reference from the call node, and Remove
				// gives the call XML without it; that stripped XML and the cookie string go to the
				// caller.
				SupplementaryReferenceXmlHandler supplementaryReferenceHandler = new SupplementaryReferenceXmlHandler(this._callNodes[this._currentCallNodeIndex].OuterXml);
				this._supplementaryReferenceValue = supplementaryReferenceHandler.Value;
				this._caller.LoadCallData(supplementaryReferenceHandler.Remove(), null, string.Empty, this._cookieString);
			}
		}

		#endregion

		/// <summary>
		/// Dynamic properties are handled by the transformer only, not by the caller.
		/// </summary>
		public object GetProperty(string propertyName)
		{
			return _transformer.GetProperty(propertyName);
		}

		public bool IsPropertySupported(string propertyName)
		{
			return _transformer.IsPropertySupported(propertyName);
		}

		public void SetProperty(string propertyName, object value)
		{
			_transformer.SetProperty(propertyName, value);
		}

		public string VBScript
		{
			// The transformer's script and the caller's script are joined with a CRLF.
			get { return _transformer.VBScript + "\r\n" + _caller.GetVBScript(this); }
		}

		#region Handling ErrorXML

		/// <summary>
		/// Finds or creates the InputData element under the first child of the error root; a newly
		/// created element is placed first among that child's children.
		/// </summary>
		private XmlNode GetErrorXMLInputDataNode(XmlNode errorXmlRoot)
		{
			XmlDocument rootDoc = errorXmlRoot.OwnerDocument;

			XmlNode errorXmlElementErrorPopUp = errorXmlRoot.FirstChild;
			if (errorXmlElementErrorPopUp["InputData"] == null)
			{
				return errorXmlElementErrorPopUp.PrependChild(rootDoc.CreateElement("InputData"));
			}

			return errorXmlElementErrorPopUp["InputData"];
		}

		/// <summary>
		/// GetErrorInformationNode
		/// </summary>
		private XmlNode GetErrorInformationNode(XmlNode errorXmlRoot)
		{
			XmlDocument rootDoc = errorXmlRoot.OwnerDocument;
			// Because this also prepends, running it after GetErrorXMLInputDataNode places
			// ErrorInformation before InputData.
			XmlNode errorXmlElementErrorPopUp = errorXmlRoot.FirstChild;

			// if the error information node doesnt exist, create it as the first child of the root's first node
			if (errorXmlElementErrorPopUp["ErrorInformation"] == null)
			{
				return errorXmlElementErrorPopUp.PrependChild(rootDoc.CreateElement("ErrorInformation"));
			}

			return errorXmlElementErrorPopUp["ErrorInformation"];
		}

		/// <summary>
		/// This is so the error xml preserves the transformed data of the current call in case of an error
		/// Has to be in outer xml string format for web service code
		/// </summary>
		private string AppendInputDataToErrorXml(string errorXml)
		{
			XmlDocument errorXmlDoc = new XmlDocument();
			errorXmlDoc.LoadXml(errorXml);
			return this.AppendInputDataToErrorXml(errorXmlDoc);
		}

		/// <summary>
		/// Copies the input of the call at _currentCallNodeIndex into the error XML, so it must run
		/// while the index still points at the failing call. For a first child that had neither
		/// node, the resulting order is SupplementaryReference, ErrorInformation, InputData, then
		/// the original children.
		/// </summary>
		private string AppendInputDataToErrorXml(XmlDocument errorXmlDoc)
		{
			XmlDocument inputXmlDoc = new XmlDocument();
			inputXmlDoc.LoadXml(_callNodes[_currentCallNodeIndex].OuterXml);
			XmlElement inputXmlRoot = inputXmlDoc.DocumentElement;
			if (inputXmlRoot == null)
			{
				throw new System.ApplicationException("<Invalid Input XML>");
			}

			// Create the InputData node and append the Input XML
			XmlNode errorXmlInputDataNode = GetErrorXMLInputDataNode(errorXmlDoc.DocumentElement);
			if (errorXmlInputDataNode == null)
			{
				throw new System.ApplicationException("<Invalid Error XML>");
			}

			if (GetErrorInformationNode(errorXmlDoc.DocumentElement) == null)
			{
				throw new System.ApplicationException("<Invalid Error XML>");
			}
			// SupplementaryReference is inserted as the first child of the root's first child,
			// which is the same node that holds InputData and ErrorInformation.
			XmlElement supplementaryReferenceValue = errorXmlDoc.CreateElement("SupplementaryReference");
			supplementaryReferenceValue.InnerText = this._supplementaryReferenceValue;
			XmlNode errorData = GetErrorDataNode(errorXmlDoc.DocumentElement);
			errorData.InsertBefore(supplementaryReferenceValue, errorData.FirstChild);
			// Each top-level child of the call element is deep-imported, because nodes from
			// another XmlDocument cannot be appended directly.
			foreach (XmlNode inputXmlFirstLevelNode in inputXmlRoot.ChildNodes)
			{
				XmlNode importedInputXmlNode = errorXmlDoc.ImportNode(inputXmlFirstLevelNode, true);
				errorXmlInputDataNode.AppendChild(importedInputXmlNode);
			}

			return errorXmlDoc.OuterXml;
		}

		private XmlNode  GetErrorDataNode(XmlElement errorXmlRoot)
		{
			XmlDocument rootDoc = errorXmlRoot.OwnerDocument;
			return errorXmlRoot.FirstChild;
		}
		#endregion

		/// <summary>
		/// Builds a separate DTL engine from the given transformation, without touching
		/// _transformer, and returns its script.
		/// </summary>
		public string ReadVBScript(LargeString transformationString, INamespaceResolver namespaceResolver)
		{
			Transformation parsedTransformation = DtlHelper.ReadTransformation(transformationString);
			Dtl.Runtime.DtlEngine dtlEngine = new Dtl.Runtime.DtlEngine();
			dtlEngine.Initialise(parsedTransformation);
			dtlEngine.NamespaceResolver = namespaceResolver;
			return dtlEngine.VBScript;
		}

		/// <summary>
		/// Empties both builders so that the next batch of calls starts with fresh output and error
		/// XML.
		/// </summary>
		public void ClearOutputAndErrorXml()
		{
			_outputDocumentBuilder.Clear();
			_errorDocumentBuilder.Clear();
		}
	}
}
