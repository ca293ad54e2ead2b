using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Allador.Utils;
using Tool.Interfaces.Runtime;
using Lanrinex;
using solvelio;
using solvelio.Interfaces;
using solvelio.Exceptions;
using System.Text;
using System.Linq;
using System.Xml.Schema;
using TIAPI.StrongTypes;
namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Runs the designed operations in sequence. Each step's input is mapped from everything
    /// gathered so far, and each step's results are added under its node name. The combined data is
    /// mapped once more at the end.
    /// </summary>
    public class MultipleOperationWrapper : TIAPI.StrongTypes.ISharedDatabaseConnections, ISendWebServiceMessage
    {
        private List<MultipleOperationContainer> _internalOps;
        private MultipleOperation _multiOperationGlobal;
        private Lanrinex.Lanrinex _webServiceConfigurationGlobal;
        private DtlEngineWrapper _dtlEngineWrapper;
        private System.IO.Stream _inputDocumentStream;
        private string _inputDocumentContentType;
        private ILogger _logger;
        private TIAPI.StrongTypes.IStoreEntry _stepData;
        private TIAPI.StrongTypes.IStoreEntry _globalData;
        private IStatusUpdater _statusUpdater;
        private string _cookies;
        private StepProgressUpdateHelper _stepProgressUpdateHelper;
        private LanguageProvider _lang;
        private System.IO.Stream _outputDocumentStream;
        private string _outputDocumentContentType;
        private string _inputData;

        private string _outputXml;
        private string _errorXml;
        private IWebServiceOutputXmlDocument _combinedReceivedData;
        private IWebServiceOutputXmlDocument _combinedErrorData;

        public MultipleOperationWrapper(MultipleOperation thisOperation, Lanrinex.Lanrinex thisWebServiceConfiguration, IWebServiceNamespaceResolverFactory resolverFactory)
        {
			_multiOperationGlobal = thisOperation;

			//Create the DTL engine wrapper and sort out the namespaces
			_dtlEngineWrapper = new DtlEngineWrapper() { DTLVersion = 2 };
			// Design constants overwrite resolver constants of the same name before the resolver
			// is handed to the engine.
			var namespaceResolver = resolverFactory.CreateInstance();
            var constants = namespaceResolver.ThisMultiService.Constants;
			foreach (ExportParameter exportParameter in thisWebServiceConfiguration.Constants)
			{
				constants[exportParameter.Name] = exportParameter.Value;
			}
            _dtlEngineWrapper.NamespaceResolver = (INamespaceResolver)namespaceResolver;

			_webServiceConfigurationGlobal = thisWebServiceConfiguration;
			_internalOps = new List<MultipleOperationContainer>();
			_outputXml = String.Empty;
			_errorXml = String.Empty;
			_stepProgressUpdateHelper = new StepProgressUpdateHelper();
			
			_lang = new LanguageProvider(CodeConstants.LOCATION, "iwwct");
			
			foreach (LanrinexObject lanrinexOperation in _multiOperationGlobal.DesignRoot.Sequence) //The operations
			{
				if (lanrinexOperation is BatchDesign)
				{
					// Batch steps get no mapping and an empty node name. They receive the whole
					// combined document unmapped.
					MultipleOperationContainer container = new MultipleOperationContainer(new BatchOperationWrapper((BatchDesign)lanrinexOperation, thisWebServiceConfiguration, _stepProgressUpdateHelper, thisOperation.Name, resolverFactory), new LanrinexLargeString(), "");
					_internalOps.Add(container);
				}
				else if (lanrinexOperation is OperationDesign)
				{
					OperationDesign opDesign = lanrinexOperation as OperationDesign;
					Operation lanrinexOp = opDesign.Operation;
					// The action is both the node name for results and the last segment of the
					// response namespace. For example, operation "GetOrder" gives a namespace
					// ending in "/GetOrder".
					string action = String.IsNullOrEmpty(opDesign.AlternativeOutputSchemaRootNodeName) ? opDesign.Operation.Name : opDesign.AlternativeOutputSchemaRootNodeName; // It will use the internal name if the replacement node has not been specified
                    string opNamespace = "http://www.allador-software.com/WebSvcCon/MMO/" + action;
					// Needs either a wsdl or http operation
					if (lanrinexOp is HttpOperation)
					{
						HttpOperationWrapper wrapper = new HttpOperationWrapper(lanrinexOp as HttpOperation, thisWebServiceConfiguration, resolverFactory, false);
						MultipleOperationContainer container = new MultipleOperationContainer(wrapper, opDesign.MappingXML, action);
                        wrapper.ResponseXmlNamespace = opNamespace;
						_internalOps.Add(container);
					}
					else if (lanrinexOp is WsdlOperation)
					{
						WsdlOperationWrapper wrapper = new WsdlOperationWrapper(lanrinexOp as WsdlOperation, thisWebServiceConfiguration, resolverFactory);
						MultipleOperationContainer container = new MultipleOperationContainer(wrapper, opDesign.MappingXML, action);
                        wrapper.IncludeOutputSchemaNode = true;
                        wrapper.ResponseXmlNamespace = opNamespace;
						_internalOps.Add(container);
					}
				}
			}
		}

		public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
		{
			_dtlEngineWrapper.SetConnectionsManager(connectionsManager);
		}
		/// <summary>
		/// InitialiseOp must have run, since it creates the combined documents, and LoadCallData
		/// must have supplied the input.
		/// </summary>
		public void DoCall()
		{
			// Clear the combined received data
			_combinedReceivedData.Clear();
			_combinedErrorData.Clear();
			// Clear output & error xml
			_outputXml = string.Empty;
			_errorXml = string.Empty;
            
            // Add the call
            _combinedReceivedData.Append(RemoveRootCallNode(_inputData));
            _combinedErrorData.Append(RemoveRootCallNode(_inputData));

			//For each internal operation
			foreach (MultipleOperationContainer internalOperation in _internalOps)
			{
				ISendWebServiceMessage rsws = internalOperation.MessageWrapper;

                if (rsws is BatchOperationWrapper)
                {
					try
					{
						((IWebServiceOperationCall)rsws).LoadCallData(_combinedReceivedData.XmlString, null, string.Empty,null);
						( rsws).DoCall();
					}
					catch (Exception)
					{
					}
                    // Failure is judged only from the error children, because exceptions from the
                    // batch call are caught above.
                    string[] thisOperationOutputs = GetSplittedOutputs(((IWebServiceOperationCall)rsws).OutputXml);
                    string[] thisOperationErrors = GetSplittedOutputs(((IWebServiceOperationCall)rsws).ErrorXml);
					foreach (string output in thisOperationOutputs)
					{
						_combinedReceivedData.Append(XmlUtilities.ChangeNodeName(output, internalOperation.NodeName));
						// Outputs also go to the error pool so the error mapping sees successful
						// results.
						_combinedErrorData.Append(XmlUtilities.ChangeNodeName(output, internalOperation.NodeName));
					}
					foreach (string error in thisOperationErrors)
					{
						_combinedErrorData.Append(XmlUtilities.ChangeNodeName(error, internalOperation.NodeName));
					}
					// Any batch error stops the whole chain and later operations are not run.
					if (thisOperationErrors.Length != 0)
					{
						// Perform error mapping then set the error XML
						string mappedErrorXml = PerformMapping(_combinedErrorData.XmlString, _multiOperationGlobal.ErrorMappingXML);
						_errorXml = ConvertErrorOutputToFullyQualifiedErrorOutput(_multiOperationGlobal.Name, mappedErrorXml);
						throw new MultipleOperationException("Multiple operation call failed");
					}
                }

                else if ((rsws is HttpOperationWrapper) || (rsws is WsdlOperationWrapper))
                {
					// Need to pull out the op name incase it throws an exception before the bottom bit below where we can pull it out easily
					LanrinexLargeString mappingData = internalOperation.MappingData;
					string mappedInput = "";
					string operationName;
                    
					if(rsws is WsdlOperationWrapper)
					{
						operationName = (rsws as WsdlOperationWrapper).OperationName;
					}
					else
					{
						operationName = (rsws as HttpOperationWrapper).HttpOperation.Name;
					}
					// The name is read before mapping, so progress shows it even when mapping
					// throws.
					_stepProgressUpdateHelper.UpdateStepProgress(operationName);

					try
					{
						mappedInput = PerformMapping(_combinedReceivedData.XmlString, mappingData); // catch mapping exceptions properly		
					}
					catch (Exception e)
					{
						// No error XML is set on a mapping failure, only the exception.
						throw new MultipleOperationException("Multiple operation mapping failed", e);
					}

					// Get the XML document & create a root node
					XmlDocument doc = CreateInputXmlDoc(mappedInput, internalOperation.NodeName);
					string cookies = string.Empty;

					XmlNodeList inputDocNodeList;

					if(rsws is WsdlOperationWrapper)
					{
						if(AllowCookieMapping)
						{
							// The cookie node is removed before splitting so it is not sent as a
							// call of its own.
							cookies = GetCookiesAndRemoveCookieNode(doc);
						}
						inputDocNodeList = GetCallXmlNodes(doc); 
					}
					else
						inputDocNodeList = GetCallXmlNodes(doc);

					int callNumber = 0;
					//Foreach root node
					foreach (XmlNode node in inputDocNodeList)
					{
                        string oldSupplementXml = null;
						// Need to set the current call number here because thisroot node is essentially this call
						callNumber++;

						// Per-call progress is reported only when the mapping produced several
						// calls. callNumber is 1-based.
						if (inputDocNodeList.Count > 1)
						{
							// used to set our call metrics information
							_stepProgressUpdateHelper.UpdateStepProgress(operationName, callNumber, inputDocNodeList.Count);
						}

						try
						{
                            //Store off the old supplement so that we can put it back in after the make nodes clever step
                            oldSupplementXml = (new SupplementaryReferenceXmlHandler(node.OuterXml)).Value;

							// Load the call data and send the call
							rsws.LoadCallData(node.OuterXml, null, string.Empty, cookies);
							rsws.DoCall();
						}
						catch (Exception e)
						{
							if(!String.IsNullOrEmpty(rsws.ErrorXml))
							{ _combinedErrorData.Append(rsws.ErrorXml); }
							//Perform the error mapping
							string mappedErrorXml = PerformMapping(_combinedErrorData.XmlString, _multiOperationGlobal.ErrorMappingXML);
							_errorXml = ConvertErrorOutputToFullyQualifiedErrorOutput(_multiOperationGlobal.Name, mappedErrorXml);
							// Error mapping covers everything pooled so far plus this failure, and
							// the chain stops here.
							throw new MultipleOperationException("Multiple operation call failed", e);
						}

                        //Append the output to the combined pool
						if (!String.IsNullOrEmpty(rsws.OutputXml))
						{
                            string newOutputXml = String.Empty;
                            if (AllowCookieMapping)
                            {
                                newOutputXml = AddCookieNode(rsws.Cookies, rsws.OutputXml);
                            } 
                            else
                            {
                                newOutputXml = rsws.OutputXml;
                            }

                            //We've got to put the supplement back into the newly outputted xml because otherwise
                            //some of the make nodes clever has been undone
                            if (oldSupplementXml != null) //Because this is the other op calls doc
                            {
                                //Because we have ChangeNodeName down below which rolls all nodes to the same name
                                newOutputXml = (new SupplementaryReferenceXmlHandler(newOutputXml)).Add(oldSupplementXml);
                            }
                            // Renaming gives every result of this step the same element name,
                            // whatever root the service returned.
                            _combinedReceivedData.Append(XmlUtilities.ChangeNodeName(newOutputXml, internalOperation.NodeName));
						}
                        
						if (!String.IsNullOrEmpty(rsws.ErrorXml))
						{
							// The error root's children are rewrapped under InputData after
							// renaming.
							_combinedErrorData.Append(RemoveRootCallNode(XmlUtilities.ChangeNodeName(rsws.ErrorXml, internalOperation.NodeName)));
						}
                        else if (!String.IsNullOrEmpty(operationName)) // Set operation name to something so we know there were no errors
						{
							// An empty element named after the operation marks a call that
							// returned no errors.
							_combinedErrorData.Append(String.Format(@"<{0}/>", operationName));
						}
                    }
                }
            }
            // End of loop

            // Perform output mapping if there is any data on the output & set the output
            if (gotDataOnOutput())
            {
                try
                {
                    _outputXml = PerformMapping(_combinedReceivedData.XmlString, _multiOperationGlobal.OutputMappingXML);
                    _outputXml = RemoveXmlDeclaration(_outputXml); // remove hidden xml declaration
                    // Result shape is <Name><OutputSchema>mapped</OutputSchema></Name>, with the
                    // name encoded as an XML name here.
                    _outputXml = string.Format("<{0}>", XmlConvert.EncodeName(_multiOperationGlobal.Name)) +
                                     "<" + "OutputSchema" + ">" +
                                     _outputXml +
                                     "</" + "OutputSchema" + ">" +
                                  "</" + XmlConvert.EncodeName(_multiOperationGlobal.Name) + ">";
                }
                catch (Exception e)
                {
                    WebServiceRuntimeTracer.Tracer.TraceException("Exception raised while mapping multi op output data", e);
                    // The mapping exception goes only to the tracer. The caller sees the localized
                    // message.
                    throw new Exception(_lang.GetStringDefault(40, 517, "<The output data mapping for this web service call is not configured>"));
                }
            }
            else
            {
                // A name such as "My Op" is encoded as "My_x0020_Op".
                _outputXml = String.Format(@"<{0}/>", XmlConvert.EncodeName(_multiOperationGlobal.Name));
                _errorXml = String.Format(@"<{0}/>", XmlConvert.EncodeName(_multiOperationGlobal.Name));
            }

			// An error root without children, including the empty one set above, becomes an empty
			// string, so a clean run reports no ErrorXml.
			if (IsEmptyErrorNode())
			{
				_errorXml = string.Empty;
			}
		}
		
        /// <summary>
        /// This checks to see if the supplied outputXml has the xmlns attribute and gives it one if it doesn't
        /// </summary>
        private string AddOperationNamespaceIfRequired(string outputXml, string newNamespaceUri)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(outputXml);
            XmlElement root = doc.DocumentElement;
            if (root.Attributes["xmlns"] == null)
            {
                root.SetAttribute("xmlns", newNamespaceUri);
            }
            return doc.OuterXml;
        }

		/// <summary>
		/// SetCookie becomes the first child of the root, or the only child when the root is empty.
		/// Output that is not XML yields an empty string.
		/// </summary>
		private string AddCookieNode(string cookies, string outputXml)
		{
			XmlDocument doc = new XmlDocument();
			string result = String.Empty;
			try
			{
				doc.LoadXml(outputXml);
				XmlNode cookieNode = doc.CreateElement("SetCookie");
				cookieNode.InnerText = cookies;
				XmlNode refNode = doc.DocumentElement.FirstChild;
				doc.DocumentElement.InsertBefore(cookieNode, refNode);
				result = doc.OuterXml;
			}
			catch
			{ }
			return result;
		}

        /// <summary>
        /// Any parse failure, including an empty string, gives an empty element named name.
        /// </summary>
        internal static XmlDocument CreateInputXmlDoc(string xml, string name)
		{
			XmlDocument doc = new XmlDocument();
			try 
			{
				doc.LoadXml(xml); // This will check to make sure the xml is valid
			} 
			catch 
			{
				// basically we just need some xml to make sure there is going to be at least one node run through the op wrapper
				doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement(name));
			}
			return doc;
		}

		/// <summary>
		/// Reads only the first Cookie child of the document's last top-level node. LastChild skips
		/// a leading declaration.
		/// </summary>
		private string GetCookiesAndRemoveCookieNode(XmlDocument xmlDoc)
		{
			XmlNode cookieNode = null;
			string cookies = String.Empty;
			foreach (XmlNode currentNode in xmlDoc.LastChild.ChildNodes)
			{
				if (currentNode.Name == "Cookie")
				{
					cookies = currentNode.InnerText;
					cookieNode = currentNode;
					break;
				}
			}
			if (cookieNode != null)
			{
				xmlDoc.LastChild.RemoveChild(cookieNode);
			}
			return cookies;
		}

		/// <summary>
		/// A null or empty error string also counts as empty.
		/// </summary>
		private bool IsEmptyErrorNode()
		{
			if (!String.IsNullOrEmpty(_errorXml))
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(_errorXml);
				return doc.DocumentElement.ChildNodes.Count == 0;
			}
			return true;
		}
		/// <summary>
		/// Only the children of the error root's first child are copied into
		/// Name/ErrorData/ErrorInformation/Detail.
		/// </summary>
		private string BuildErrorXmlOutput(string operationName)
		{
			XmlDocument errorDoc = new XmlDocument();
			errorDoc.LoadXml(_errorXml);
			XmlNode errorDataNode = errorDoc.DocumentElement;

			XmlDocument combinedErrorDoc = new XmlDocument();
			//Create the node structure
			XmlNode detailOutputNode = combinedErrorDoc.AppendChild(combinedErrorDoc.CreateElement(operationName)).AppendChild(combinedErrorDoc.CreateElement("ErrorData")).AppendChild(combinedErrorDoc.CreateElement("ErrorInformation")).AppendChild(combinedErrorDoc.CreateElement("Detail"));
			
			//Add the error data
			AppendErrorData(errorDataNode.FirstChild, detailOutputNode);
			
			return combinedErrorDoc.OuterXml;
		}
		/// <summary>
		/// An import failure stops the copy. Nodes already appended stay.
		/// </summary>
		private void AppendErrorData(XmlNode sourceDataNode, XmlNode destinationNode)
		{
			XmlDocument callDataDoc = destinationNode.OwnerDocument;
			try
			{
				//Loop through each call node
				foreach (XmlNode callNode in sourceDataNode.ChildNodes)
				{
					//Import and append to the output, this does deep copy
					destinationNode.AppendChild(callDataDoc.ImportNode(callNode, true));
				}
				return;
			}
			catch (Exception) //Bad data got in - something that won't use valid XML encoded name characters
			{
				return;
			}
		}
		/// <summary>
		/// Each child of the root is one call. A placeholder child makes sure a service with no
		/// input still gets called once.
		/// </summary>
		private XmlNodeList GetCallXmlNodes(XmlDocument xmlDoc)
		{
			//MakeCallNodeClever will add child to root node if not found, but what if the service does not require anything?
			if(xmlDoc.DocumentElement.ChildNodes.Count == 0)
			{
				XmlElement emptyElement = xmlDoc.CreateElement("root");
				xmlDoc.DocumentElement.AppendChild(emptyElement);
			}
			return xmlDoc.DocumentElement.ChildNodes;
		}
		private bool gotDataOnOutput()
		{
			return !_multiOperationGlobal.OutputData.NoDataIsOutput;
		}
		private bool gotDataOnError()
		{
			return _multiOperationGlobal.ErrorData.IsStandardErrorDataOutputOverriden;
		}
		/// <summary>
		/// An empty input gives an empty array. Children of a changeset are lifted one level, so
		/// &lt;r&gt;&lt;changeset&gt;&lt;a/&gt;&lt;b/&gt;&lt;/changeset&gt;&lt;c/&gt;&lt;/r&gt;
		/// gives a, b, c.
		/// </summary>
		private string[] GetSplittedOutputs(string containerOutputXml)
		{
			List<string> outputs = new List<string>();
			XmlDocument doc = new XmlDocument();
			
			if(string.IsNullOrEmpty(containerOutputXml))
			{
				return outputs.ToArray(); // returning an empty array
			}
			doc.LoadXml(containerOutputXml);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.Name == "changeset")
				{
					foreach (XmlNode changedNode in node.ChildNodes)
					{
						outputs.Add(changedNode.OuterXml);
					}
				}
				else
				{
					outputs.Add(node.OuterXml);
				}
			}
			return outputs.ToArray();
		}
        /// <summary>
        /// This takes the input xml and removes the hidden xml declaration string
        /// </summary>
        private string RemoveXmlDeclaration(string _outputXml)
        {
            if (!string.IsNullOrEmpty(_outputXml))
            {
                XmlDocument tempDoc = new XmlDocument();
                tempDoc.LoadXml(_outputXml);
                return tempDoc.DocumentElement.OuterXml;
            }
            else
            {
                return _outputXml;
            }
        }
        /// <summary>
        /// Does the multiop allow cookie mapping
        /// </summary>
        public bool AllowCookieMapping
        {
            get
            {
                return DoesItAllowCookieMapping();
            }
        }
        /// <summary>
        /// True if any WSDL operation's parent service allows cookie mapping. The check is
        /// re-evaluated on every read of AllowCookieMapping.
        /// </summary>
        private bool DoesItAllowCookieMapping()
        {
            bool addCookieNode = false;
            //Inspect lanrinex to see if any wsdl operation allows cookie mapping
            foreach (LanrinexObject lanrinexOperation in _multiOperationGlobal.DesignRoot.Sequence)
            {
                if (lanrinexOperation is OperationDesign)
                {
                    OperationDesign opDesign = lanrinexOperation as OperationDesign;
                    if (opDesign.Operation is WsdlOperation)
                    {
                        addCookieNode = (opDesign.Operation as WsdlOperation).ParentWebService.AllowCookieMapping;
                        if (addCookieNode) { break; }
                    }
                }
            }
            return addCookieNode;
        }
        #region IOperationCall Members
        public string Cookies
        {
            get
            {
                return _cookies;
            }
        }
		/// <summary>
		/// Must run before LoadCallData and DoCall. Each inner operation gets the input schema of
		/// its own mapping, or null when it has none.
		/// </summary>
		public void InitialiseOp(TIAPI.StrongTypes.IStoreEntry stepData, TIAPI.StrongTypes.IStoreEntry globalData, IStatusUpdater statusUpdater, ILogger logger, XmlSchemaSet resolvedOperationSchema, IConfigurationCollectionFactory ccFactory, IWebServiceNamespaceResolverFactory resolverFactory)
		{
			_stepData = stepData;
			_globalData = globalData;
			_statusUpdater = statusUpdater;
			_logger = logger;
			_combinedReceivedData = new WebServiceOutputXmlDocument("Data");
			_combinedErrorData = new WebServiceOutputXmlDocument("Data");
			_stepProgressUpdateHelper.SetStatusUpdater(statusUpdater);
			foreach (MultipleOperationContainer container in _internalOps)
			{
                //We want to pass through the step data so that we can use the inpaths and outpaths of operations 
                //within the multiple operation to load from or store to. NOTE, this could now overwrite things if
                //you choose the wrong inpath/outpath.
                container.MessageWrapper.InitialiseOp(stepData, globalData, statusUpdater, logger, GetResolvedInputSchemaSet(container.MappingData), ccFactory, resolverFactory);
            }
		}
		/// <summary>
		/// Both pools are cleared here and again in DoCall. The input is parsed only when DoCall
		/// runs.
		/// </summary>
		public void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType, string cookies)
		{
			// Clear the combined received data
			_combinedReceivedData.Clear();
			_combinedErrorData.Clear();
			
			// Set the input data
			_inputData = xmlCallData;
			_inputDocumentStream = documentStream;
			_inputDocumentContentType = documentContentType;
		}
		public string OutputXmlSchema
		{
            get { throw new NotImplementedException("OutputXmlSchema is not supported on the MultipleOperationWrapper. Read from the Step Configuration"); }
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
			get { return _outputDocumentStream; }
		}
		public string OutputDocumentContentType
		{
			get{ return _outputDocumentContentType; }
		}

		public string InputXmlSchema
		{
			get { return _multiOperationGlobal.InputSchema.Value; }
		}
		public int TotalCalls
		{
			get { return _stepProgressUpdateHelper.TotalCalls; }
			set { _stepProgressUpdateHelper.TotalCalls = value; }
		}
		public int ThisCallNo
		{
			get { return _stepProgressUpdateHelper.ThisCallNo; }
			set { _stepProgressUpdateHelper.ThisCallNo = value; }
		}
        #endregion
        
        /// <summary>
        /// Builds Name/ErrorData/ErrorInformation/Detail holding every child of the error root. For
        /// example, "&lt;Data&gt;&lt;A/&gt;&lt;/Data&gt;" for "Multi" gives
        /// &lt;Multi&gt;&lt;ErrorData&gt;&lt;ErrorInformation&gt;&lt;Detail&gt;&lt;A/&gt;… An empty
        /// error gives an empty Detail. The declaration is not part of the returned string.
        /// </summary>
        private string ConvertErrorOutputToFullyQualifiedErrorOutput(string operationName, string errorOutput)
		{
			XmlDocument errorDataDoc = new XmlDocument();
			//Load the error output into the error data doc
			if (!String.IsNullOrEmpty(errorOutput))
			{
				errorDataDoc.LoadXml(errorOutput);
			}
			XmlDocument errorOutputDoc = new XmlDocument();
			errorOutputDoc.AppendChild(errorOutputDoc.CreateXmlDeclaration("1.0", null, null));
			
			XmlNode detailOutputNode = errorOutputDoc.AppendChild(errorOutputDoc.CreateElement(XmlConvert.EncodeName(operationName))).AppendChild(errorOutputDoc.CreateElement("ErrorData")).AppendChild(errorOutputDoc.CreateElement("ErrorInformation")).AppendChild(errorOutputDoc.CreateElement("Detail"));
			
			if (!String.IsNullOrEmpty(errorOutput))
			{
				//Loop through each call node
				foreach (XmlNode callNode in errorDataDoc.DocumentElement.ChildNodes)
				{
					//Import and append to the output, this does deep copy
					detailOutputNode.AppendChild(errorOutputDoc.ImportNode(callNode, true));
				}
			}

			return errorOutputDoc.DocumentElement.OuterXml;
		}
		/// <summary>
		/// A declaration is skipped only when the document has exactly two top-level nodes.
		/// </summary>
		private string StripXmlDeclaration(string inputXml)
		{
			XmlDocument inputDoc = new XmlDocument();
			inputDoc.LoadXml(inputXml);
			if ((inputDoc.ChildNodes.Count == 2) && (inputDoc.FirstChild is XmlDeclaration))
			{
				return inputDoc.LastChild.OuterXml;

			}
			else
			{
				return inputDoc.FirstChild.OuterXml;
			}
		}
		/// <summary>
		/// Copies the children of the input's root element under InputData. A leading
		/// declaration is skipped.
		/// </summary>
		private string RemoveRootCallNode(string inputXml)
		{
            XmlDocument inputDoc = new XmlDocument();
            inputDoc.LoadXml(inputXml);
            XmlDocument outputDoc = new XmlDocument();
            //Add the xml declaration
            XmlDeclaration declaration = outputDoc.CreateXmlDeclaration("1.0", String.Empty, String.Empty);
            outputDoc.AppendChild(declaration);
            XmlNode rootNode = outputDoc.AppendChild(outputDoc.CreateElement("InputData"));
            foreach (XmlNode node in inputDoc.DocumentElement.ChildNodes)
            {
                rootNode.AppendChild(outputDoc.ImportNode(node, true));
            }
            return outputDoc.DocumentElement.OuterXml;
		}
		/// <summary>
		/// The engine is shared, so TransformData must be set before InputXml for each mapping.
		/// With no mapping the result is an empty string.
		/// </summary>
		private string PerformMapping(string inputXml, LanrinexLargeString dtlMappingData)
		{
			if (!dtlMappingData.Empty)
			{
				// Perform DTL mapping if a transform has been set
				_dtlEngineWrapper.TransformData = dtlMappingData;
				_dtlEngineWrapper.InputXml = inputXml;
				return _dtlEngineWrapper.TransformedXml;
			}
			return String.Empty;
		}

		/// <summary>
		/// Sets TransformData on the shared engine as a side effect. Returns null when there is no
		/// mapping.
		/// </summary>
		private XmlSchemaSet GetResolvedInputSchemaSet(LanrinexLargeString dtlMappingData)
		{
			if (!dtlMappingData.Empty)
			{
				// Resolve the input schema if a transform has been set
				_dtlEngineWrapper.TransformData = dtlMappingData;
				return _dtlEngineWrapper.InputSchemaSet;
			}
			return null;
		}
		#region IWebServiceRuntimeCall Members
		public string DoSampleCall(string xmlCallData)
		{
			LoadCallData(xmlCallData,null,null,null);
			DoCall();
			return _outputXml;
		}
		public INamespaceResolver NamespaceResolver
		{
			set
			{
                if (_dtlEngineWrapper != null)
                {
                    _dtlEngineWrapper.NamespaceResolver = value;
                }
			}
		}
        #endregion

		#region IVBScriptProvider Members

		/// <summary>
		/// Inner mappings come first, then the output mapping, then the error mapping, which is
		/// added only when the standard error output is overridden.
		/// </summary>
		public string GetVBScript(IDtlReader dtlReader)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			
			//Get the script from the internal op mapping
			foreach (MultipleOperationContainer container in _internalOps)
			{
				if (!container.MappingData.Empty)
				{
					string scriptLine = dtlReader.ReadVBScript(container.MappingData, _dtlEngineWrapper.NamespaceResolver);
					builder.AppendFormat("{0}\r\n", scriptLine);
				}
			}

			if ((gotDataOnOutput())&&(!_multiOperationGlobal.OutputMappingXML.Empty))
			{
				string scriptLine = dtlReader.ReadVBScript(_multiOperationGlobal.OutputMappingXML, _dtlEngineWrapper.NamespaceResolver);
				builder.AppendFormat("{0}\r\n", scriptLine);
			}

			if ((gotDataOnError()) && (!_multiOperationGlobal.ErrorMappingXML.Empty))
			{
				string scriptLine = dtlReader.ReadVBScript(_multiOperationGlobal.ErrorMappingXML, _dtlEngineWrapper.NamespaceResolver);
				builder.AppendFormat("{0}\r\n", scriptLine);
			}
			return builder.ToString();
		}

		#endregion

	}
}
