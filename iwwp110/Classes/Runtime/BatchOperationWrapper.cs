namespace Tool.Classes.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;

    using solvelio.Exceptions;
    using solvelio.Interfaces;

    using Tool.Interfaces.Runtime;

    using Argotic.Syndication;

    using Lanrinex;
    
    using TIAPI.StrongTypes;

    using System.IO;

    /// <summary>
    /// Wrapper for DTL
    /// </summary>
    public partial class BatchOperationWrapper : ISendWebServiceMessage, IWebServiceOperationCall, IWebServiceRuntimeStatusInformation, ITransformData, ISharedDatabaseConnections
    {
        /// <summary>
        /// Node name given to every changeset's output or error XML in the batch reply, so several
        /// changesets all appear under this same element name.
        /// </summary>
        private const string CHANGESET = "changeset";

        private global::Lanrinex.Lanrinex _webServiceConfigurationGlobal;
        private BatchDesign _batchDesign;

        private DtlEngineWrapper _dtlEngineWrapper;
        private WebClient _webClient;
        private IStoreEntry _stepData;
        private IStatusUpdater _statusUpdater;
        private ILogger _logger;
        private string _outputXml;
        private string _errorXml;
        private string _batchUrl;

        // Odata
        private StringWriter _odataBatchBodyBuilder = new StringWriter();

        // SData
        private List<IAtomMessageBuilderXmlInput> _sdataBatchBodyBuilder = new List<IAtomMessageBuilderXmlInput>();
        
        private string _xmlCallData;
        private IWebServiceNamespaceResolver _webServiceNamespaceResolver;
        private Dictionary<string, string> _constants;
        private HttpWebService _thisWebService;

        /// <summary>
        /// The fields below are protected so the other partial files and any subclass share one
        /// batch state between building the request and reading the reply.
        /// </summary>
        protected Dictionary<string, string> _batchBoundaryHeaders;
        protected string _batchBody;
        protected string _batchBoundary;
        protected BatchType _batchType;
        protected List<BatchOperationInternalOperationContainer> _internalOps;
        /// <summary>
        /// One entry per request part actually written, in send order. The reply parts are matched
        /// to it by index, so it must be rebuilt alongside the body and never reordered.
        /// </summary>
        protected List<BatchRequestInformation> _batchParts;
        protected StepProgressUpdateHelper _stepProgressUpdateHelper;
        protected string _parentOperationName;
        
        /// <summary>
        /// Protected constructor
        /// </summary>
        /// <param name="resolverFactory">The resolver factory</param>
        protected BatchOperationWrapper(IWebServiceNamespaceResolverFactory resolverFactory)
        {
            // Everything is created here because both constructors run this one. The public one
            // adds only the design-specific state.
            _dtlEngineWrapper = new DtlEngineWrapper();
            _webClient = new WebClient();
            _internalOps = new List<BatchOperationInternalOperationContainer>();
            _batchParts = new List<BatchRequestInformation>();
            _batchBoundaryHeaders = new Dictionary<string, string>();

            // Stays null when the batch holds no operations. SetWebClientAuthentication reads it
            // unguarded, so an empty batch must never reach a call.
            _thisWebService = null;
            
            _webServiceNamespaceResolver = resolverFactory.CreateInstance();
            _constants = _webServiceNamespaceResolver.ThisService.Constants;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchOperationWrapper"/> class, used when running transactions
        /// </summary>
        /// <param name="batchDesign">The informations containing the design settings of the batch</param>
        /// <param name="thisWebServiceConfiguration">The configuration of the web service the transaction is running against</param>
        /// <param name="stepProgressUpdateHelper">The step progress update helper.</param>
        /// <param name="parentOperationName">The operation name to report as the current operation within the step, or an empty string</param>
        /// <param name="resolverFactory">The resolver factory</param>
        public BatchOperationWrapper(
            BatchDesign batchDesign, 
            global::Lanrinex.Lanrinex thisWebServiceConfiguration, 
            StepProgressUpdateHelper stepProgressUpdateHelper,
            string parentOperationName, 
            IWebServiceNamespaceResolverFactory resolverFactory) : this(resolverFactory)
        {
            _batchDesign = batchDesign;
            _webServiceConfigurationGlobal = thisWebServiceConfiguration;
            _stepProgressUpdateHelper = stepProgressUpdateHelper;
            _parentOperationName = parentOperationName;

            // Takes the web service from the first operation found, looking inside a changeset if
            // one comes first. All operations are assumed to share this service for
            // authentication.
            foreach (LanrinexObject obj in _batchDesign.Sequence)
            {
                if (obj is OperationDesign)
                {
                    HttpOperation op = (obj as OperationDesign).Operation as HttpOperation;
                    _thisWebService = op.ParentWebService;
                    break;
                }
                else if (obj is ChangeSetDesign) 
                {
                    // Every changeset member is cast straight to OperationDesign, so any other
                    // object type here throws.
                    foreach (LanrinexObject obj2 in (obj as ChangeSetDesign).Sequence)
                    {
                        HttpOperation op = (obj2 as OperationDesign).Operation as HttpOperation;
                        _thisWebService = op.ParentWebService;
                        // This break leaves only the inner loop, so the outer loop goes on. A
                        // later top-level operation or changeset then replaces the service found
                        // here.
                        break;
                    }
                }
            }

            // Containers are added in design order, and the request parts, and so the reply parts,
            // follow that order.
            foreach (LanrinexObject battchObject in _batchDesign.Sequence)
            {
                if (battchObject is ChangeSetDesign)
                {
                    // A changeset maps its own input, so its container gets no name and an empty
                    // mapping.
                    BatchOperationInternalOperationContainer container = new BatchOperationInternalOperationContainer(
                        new ChangesetOperationWrapper(
                            (ChangeSetDesign)battchObject,
                            thisWebServiceConfiguration,
                            stepProgressUpdateHelper,
                            resolverFactory),
                        null,
                        new LargeString(),
                        string.Empty);

                    _internalOps.Add(container);
                }
                else if (battchObject is OperationDesign)
                {
                    OperationDesign operationDesign = battchObject as OperationDesign;
                    // The operation is looked up again by GUID in the global configuration, not
                    // taken from the design. Operations that are not HTTP are left out of the
                    // batch without notice.
                    Operation operation = LanrinexRuntimeUtils.LookupOperationFromId(operationDesign.Operation.GUID, thisWebServiceConfiguration);

                    if (operation is HttpOperation)
                    {
                        BatchOperationInternalOperationContainer container = new BatchOperationInternalOperationContainer(
                            new HttpOperationWrapper(
                                (HttpOperation)operation,
                                thisWebServiceConfiguration,
                                resolverFactory),
                            operationDesign.Operation.Name,
                            (operationDesign.MappingXML as LargeString),
                            operationDesign.AlternativeOutputSchemaRootNodeName);

                        _internalOps.Add(container);
                    }
                }
            }

            // The type and URL come only from the first item in the sequence, or from the first
            // member of a changeset that comes first.
            _batchType = this.ExtractBatchType(batchDesign);
            _batchUrl = this.ExtractBatchUrl(batchDesign);
            // A fresh boundary for each wrapper, so part separators cannot clash with content from
            // another batch. Example: "batch_" followed by a GUID string.
            _batchBoundary = "batch_" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets or sets the total number of calls
        /// </summary>
        int IWebServiceRuntimeStatusInformation.TotalCalls { get; set; }

        /// <summary>
        /// Gets or sets the number of the current call
        /// </summary>
        int IWebServiceRuntimeStatusInformation.ThisCallNo { get; set; }

        /// <summary>
        /// Extract the Batch URL from the HTTP Operations stored in the batch
        /// </summary>
        /// <param name="batchDesign">The design of the batch</param>
        /// <returns>The url</returns>
        private string ExtractBatchUrl(BatchDesign batchDesign)
        {
            string url = string.Empty;

            // An empty sequence, or a first item that is neither an HTTP operation nor a changeset
            // starting with one, gives an empty URL.
            if (batchDesign.Sequence.Count > 0)
            {
                ChangeSetDesign changeSetDesign = batchDesign.Sequence[0] as ChangeSetDesign;
                OperationDesign operationDesign = batchDesign.Sequence[0] as OperationDesign;

                // An empty leading changeset falls to the else branch. There operationDesign is
                // null, so the URL stays empty.
                if (changeSetDesign != null && changeSetDesign.Sequence.Count > 0)
                {
                    operationDesign = changeSetDesign.Sequence[0] as OperationDesign;

                    if (operationDesign != null && operationDesign.Operation is HttpOperation)
                    {
                        url = operationDesign.Operation.BatchUrl;
                    }
                }
                else if (operationDesign != null && operationDesign.Operation is HttpOperation)
                {
                    url = operationDesign.Operation.BatchUrl;
                }
            }

            return url;
        }

        /// <summary>
        /// Find the batch type based on the web service type of the first operation in the batch
        /// </summary>
        /// <param name="batchDesign">The batch design</param>
        /// <returns>A BatchType</returns>
        private BatchType ExtractBatchType(BatchDesign batchDesign)
        {
            // NotBatchable makes DoCall do nothing, so no request is sent and no output is set.
            BatchType type = BatchType.NotBatchable;

            // If we have some sequence objects
            if (batchDesign.Sequence.Count > 0)
            {
                // Check to see if the first item is a ChangesetDesign
                ChangeSetDesign changeSetDesign = batchDesign.Sequence[0] as ChangeSetDesign;
                OperationDesign operationDesign = batchDesign.Sequence[0] as OperationDesign;

                // An empty leading changeset gives NotBatchable, even when later items could be
                // batched.
                if (changeSetDesign != null && changeSetDesign.Sequence.Count > 0)
                {
                    operationDesign = changeSetDesign.Sequence[0] as OperationDesign;
                    if (operationDesign != null && operationDesign.Operation is HttpOperation)
                    {
                        type = this.GetTypeFromOperationDesign(operationDesign);
                    }
                }
                else if (operationDesign != null && operationDesign.Operation is HttpOperation)
                {
                    type = this.GetTypeFromOperationDesign(operationDesign);
                }
            }

            return type;
        }

        /// <summary>
        /// Get the batch type from an operation design
        /// </summary>
        /// <param name="od">The operation design</param>
        /// <returns>A BatchType</returns>
        private BatchType GetTypeFromOperationDesign(OperationDesign od)
        {
            BatchType type = BatchType.NotBatchable;
            // Only the parent web service type decides the batch format. Any type other than SData
            // or OData gives NotBatchable.
            WebServiceType odType = ((od.Operation) as HttpOperation).ParentWebService.Type;

            if (odType == WebServiceType.SDATA)
            {
                type = BatchType.Sdata;
            }
            else if (odType == WebServiceType.ODATA)
            {
                type = BatchType.Odata;
            }
            else
            {
                type = BatchType.NotBatchable;
            }

            return type;
        }

        /// <summary>
        /// Do the batch web service call
        /// <para>This can be OData $batch or SData ?_batch endpoint calls</para>
        /// </summary>
        public void DoCall()
        {
            // NotBatchable falls to default and sends nothing. The output and error XML then keep
            // their earlier values.
            switch (_batchType)
            {
                case BatchType.Odata:
                    this.DoOdataCall();
                    break;
                case BatchType.Sdata:
                    this.DoSdataCall();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Initialise operation
        /// </summary>
        /// <param name="stepData">The step data</param>
        /// <param name="globalData">The global data</param>
        /// <param name="statusUpdater">The status updater.</param>
        /// <param name="logger">The logger</param>
        /// <param name="resolvedOperationSchema">The resolved operation schema.</param>
        /// <param name="ccFactory">The configuration colleciton Factory - overriding the default</param>
        /// <param name="resolverFactory">The resolver factory</param>
        public void InitialiseOp(
            IStoreEntry stepData, 
            IStoreEntry globalData, 
            IStatusUpdater statusUpdater, 
            ILogger logger, 
            XmlSchemaSet resolvedOperationSchema, 
            IConfigurationCollectionFactory ccFactory,
            IWebServiceNamespaceResolverFactory resolverFactory)
        {
            _stepData = stepData;
            _statusUpdater = statusUpdater;
            _logger = logger;
            // The helper needs the updater before any batch is built, because the build loops
            // report progress through it.
            _stepProgressUpdateHelper.SetStatusUpdater(_statusUpdater);

            // Every container is set up with the same step data and schema as the batch itself.
            foreach (BatchOperationInternalOperationContainer container in _internalOps)
            {
                IWebServiceOperationCall webServiceOperationCall = container.Operation as IWebServiceOperationCall;

                webServiceOperationCall.InitialiseOp(stepData, globalData, statusUpdater, logger, resolvedOperationSchema, ccFactory, resolverFactory);
            }
        }

        /// <summary>
        /// Do the load call data for the batch operation
        /// </summary>
        /// <param name="xmlCallData">The XML call data for this batch operation</param>
        /// <param name="documentStream">The document stream.</param>
        /// <param name="documentContentType">Content type of the document.</param>
        /// <param name="cookies">The cookies to load</param>
        public void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType, string cookies)
        {
            // Only the raw call data is kept here. Mapping and splitting into parts wait until
            // DoCall.
            _xmlCallData = xmlCallData;

            // Clear down the output cached information.
            _outputXml = null;
            _errorXml = null;
            _odataBatchBodyBuilder = new StringWriter();
            // Builders are recreated so a second LoadCallData on the same wrapper starts from an
            // empty body and does not add to the earlier one.
            _sdataBatchBodyBuilder = new List<IAtomMessageBuilderXmlInput>();

            if (_batchParts != null)
            {
                _batchParts.Clear();
            }
        }

        /// <summary>
        /// Gets the output schema - do not use, to get output xml schema use WebServiceTransformerCaller to read this information.
        /// </summary>
        /// <exception cref="System.NotImplementedException">Not supported on the BatchOperationWrapper</exception>
        string IWebServiceOperationCall.OutputXmlSchema
        {
            // No output schema defined on batch, this is set with WebServiceCaller
            get { throw new NotImplementedException("OutputXmlSchema is not supported on the BatchOperationWrapper. Read from the WebServiceTransformerCaller"); }
        }

        /// <summary>
        /// Gets the output XML
        /// </summary>
        string IWebServiceOperationCall.OutputXml
        {
            get { return _outputXml; }
        }

        /// <summary>
        /// Gets the error XML
        /// </summary>
        string IWebServiceOperationCall.ErrorXml
        {
            get { return _errorXml; }
        }

        /// <summary>
        /// Gets the output document stream
        /// </summary>
        System.IO.Stream IWebServiceOperationCall.OutputDocumentStream
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the type of the output document content.
        /// </summary>
        string IWebServiceOperationCall.OutputDocumentContentType
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets the input XML schema
        /// </summary>
        /// <exception cref="System.NotImplementedException">Not implemented, do not use</exception>
        string IWebServiceOperationCall.InputXmlSchema
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Drops the text before the first boundary and after the closing one. Example: an array of
        /// 5 gives the 3 middle parts. Fewer than 2 items come back unchanged.
        /// </summary>
        protected string[] StripFirstAndLast(string[] parts)
        {
            if (parts.Length < 2)
            {
                return parts;
            }

            string[] returnValue = new string[parts.Length - 2];

            for (int i = 1; i < parts.Length - 1; i++)
            {
                returnValue[i-1] = parts[i];
            }

            return returnValue;
        }

        /// <summary>
        /// Each child of the root element becomes one request. A root with 3 children gives 3 batch
        /// parts for one operation.
        /// </summary>
        protected XmlNodeList GetCallXmlNodes(string callXml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(callXml);

            return xmlDocument.DocumentElement.ChildNodes;
        }

        /// <summary>
        /// An empty mapping passes the input through unchanged.
        /// </summary>
        protected string performMapping(string inputData, LargeString mappingDescription)
        {
            string batchmapped = inputData;
            if (!mappingDescription.Empty)
            {
                _dtlEngineWrapper.NamespaceResolver = _webServiceNamespaceResolver;
                _dtlEngineWrapper.TransformData = mappingDescription;
                _dtlEngineWrapper.InputXml = inputData;
                batchmapped = _dtlEngineWrapper.TransformedXml;
            }

            return batchmapped;
        }

        protected string StripXmlDeclaration(string thisOperationCallData)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(thisOperationCallData);

            // Assumes the element is the document's last child, which holds when nothing follows
            // the root element.
            return document.LastChild.OuterXml;
        }

        protected string ExtractError(string errorInformation, string operationName)
        {
            // If "<?xml" is not found, the error text is kept as plain text inside the element.
            int firstStartXml = errorInformation.IndexOf("<?xml");

            if (firstStartXml < 0)
            {
                XmlDocument textDoc = new XmlDocument();
                XmlNode textNode = textDoc.CreateElement(operationName);
                textNode.InnerText = errorInformation;
                textDoc.AppendChild(textNode);
                return textDoc.DocumentElement.OuterXml;
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(errorInformation.Substring(firstStartXml));

            XmlDocument null2tmpDoc = new XmlDocument();

            // Wraps the error document in an element named after the operation, so the caller can
            // tell which operation failed.
            XmlNode tmpNode = null2tmpDoc.CreateElement(operationName);
            tmpNode.InnerXml = document.DocumentElement.OuterXml;
            null2tmpDoc.AppendChild(tmpNode);

            return null2tmpDoc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Get the name to use for the output of an internal operation
        /// </summary>
        /// <param name="batchOperationInternalOperationContainer">The internal operation container</param>
        /// <param name="designObject">The design object holding the operation</param>
        /// <returns>The operation name</returns>
        protected string GetOperationName(BatchOperationInternalOperationContainer batchOperationInternalOperationContainer, LanrinexObject designObject)
        {
            ICanBeSentInABatch operation = batchOperationInternalOperationContainer.Operation;

            if (operation is HttpOperationWrapper)
            {
                // Here the alternative root node name in the design overrides the operation name.
                return this.GetAlternateNodeName(operation as HttpOperationWrapper, designObject);
            }

            if (operation is ChangesetOperationWrapper)
            {
                return CHANGESET;
            }

            // An empty name is returned for any other wrapper type.
            return string.Empty;
        }

        /// <summary>
        /// Get the alternative output node name of an operation, or the operation name if none is set
        /// </summary>
        /// <param name="operationWrapper">The operation wrapper</param>
        /// <param name="designObject">The design object holding the operation</param>
        /// <returns>The node name</returns>
        private string GetAlternateNodeName(HttpOperationWrapper operationWrapper, LanrinexObject designObject)
        {
            Collection<LanrinexObject> sequence = null;
            ChangeSetDesign changeSetDesign = designObject as ChangeSetDesign;
            BatchDesign batchDesign = designObject as BatchDesign;

            if (changeSetDesign != null)
            {
                sequence = changeSetDesign.Sequence;
            }
            else if (batchDesign != null)
            {
                sequence = batchDesign.Sequence;
            }

            string nodeName = operationWrapper.HttpOperation.Name;

            if (sequence == null)
            {
                return nodeName;
            }

            // All matches are searched and the last one wins, so a later design entry's
            // alternative name overrides an earlier one.
            foreach (LanrinexObject sequenceObject in sequence)
            {
                ChangeSetDesign innerChangeSetDesign = sequenceObject as ChangeSetDesign;
                OperationDesign operationDesign = sequenceObject as OperationDesign;

                if (innerChangeSetDesign != null)
                {
                    foreach (LanrinexObject changeSetObject in innerChangeSetDesign.Sequence)
                    {
                        // A hard cast: a changeset member that is not an OperationDesign throws
                        // InvalidCastException.
                        OperationDesign changeSetOperationDesign = (OperationDesign)changeSetObject;

                        // Matching is by reference, so only the same operation instance counts. An
                        // equal copy does not match.
                        if (object.ReferenceEquals(changeSetOperationDesign.Operation, operationWrapper.HttpOperation) && !string.IsNullOrEmpty(changeSetOperationDesign.AlternativeOutputSchemaRootNodeName))
                        {
                            nodeName = changeSetOperationDesign.AlternativeOutputSchemaRootNodeName;
                        }
                    }
                }
                else if (object.ReferenceEquals(operationDesign.Operation, operationWrapper.HttpOperation) && !string.IsNullOrEmpty(operationDesign.AlternativeOutputSchemaRootNodeName))
                {
                    nodeName = operationDesign.AlternativeOutputSchemaRootNodeName;
                }
            }

            return nodeName;
        }

        /// <summary>
        /// Set the authentication of the web client from the settings of the web service
        /// </summary>
        private void SetWebClientAuthentication()
        {
            switch (_thisWebService.AuthMode)
            {
                case HttpWebService.HttpAuthModeEnum.BasicDigestAuth:
                    _webClient.SetBasicDigestAuth(
                        _thisWebService.Authentication.Username.Value,
                        _thisWebService.Authentication.Password.Value);
                    break;
                case HttpWebService.HttpAuthModeEnum.WindowsAuth:
                    // Any one of username, password or domain that is not empty selects named
                    // credentials. When all three are empty, the current process identity is used.
                    if (_thisWebService.Authentication.Username.Value != string.Empty 
                        || _thisWebService.Authentication.Password.Value != string.Empty 
                        || _thisWebService.Authentication.Domain.Value != string.Empty)
                    {
                        _webClient.SetNamedWindowsAuth(
                            _thisWebService.Authentication.Username.Value,
                            _thisWebService.Authentication.Password.Value,
                            _thisWebService.Authentication.Domain.Value);
                    }
                    else
                    {
                        _webClient.SetTransparentWindowsAuth();
                    }
                    break;
                case HttpWebService.HttpAuthModeEnum.OpenAuth:
                    _webClient.SetOpenAuth(
                        _thisWebService.Authentication.AccessToken.Value,
                        _thisWebService.Authentication.SharedSecret.Value,
                        _thisWebService.Authentication.ConsumerKey.Value,
                        _thisWebService.Authentication.TokenSecret.Value,
                        _thisWebService.Authentication.SignatureMethod.Value);
                    break;
                case HttpWebService.HttpAuthModeEnum.OAuth2:
                    _webClient.SetOpenAuth2(
                        _thisWebService.Authentication.AccessToken.Value,
                        _thisWebService.Authentication.SharedSecret.Value,
                        _thisWebService.Authentication.ConsumerKey.Value,
                        _thisWebService.Authentication.TokenSecret.Value,
                        _thisWebService.Authentication.SignatureMethod.Value);
                    break;
                // Modes not listed send no credentials at all.
                default:
                    break;
            }
        }
    }
}
