using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Services.Description;
using System.Xml.Schema;
using System.Xml;
using Tool.Parsers;
using Tool.Parsers.Exceptions;
using Tool;
using Lanrinex;
using solvelio;
using solvelio.Framework;
using renvono;
using solvelio.Interfaces.Parsers;
using Operation = System.Web.Services.Description.Operation;

namespace Tool.Parsers
{
    /// <summary>
    /// Parser subclass that fills Operations, AllWsdls, ImportedSchemas and WebServiceUrls during
    /// Parse; GetData hands these collections out by reference. Most working state lives in fields
    /// that are read deep inside the recursive schema-building methods. Before changing one builder
    /// method, check which fields it reads and where they are reset: in GetSchema, in
    /// CreateSchemaForElement, or per service in Parse.
    /// </summary>
    public class WSDLParser : Parser, IWSDLParser
    {
        /// <summary>
        /// Gets and sets exception retrieved while parsing the wsdl
        /// </summary>
        public Exception LastException
        {
            // Set by Parse when resolving services, imported schemas or included schemas throws.
            // Parse then returns with Operations already cleared, so an empty result together with
            // a non-null value here marks that failure. Exceptions raised while building operation
            // schemas are not stored here; they leave Parse.
            get;
            set;
        }

        /// <summary>
        /// Source URL given to the string constructor or assigned through Url. Parse fetches from
        /// it only when no WSDLReader was supplied; with a reader, the reader's Source is used
        /// instead.
        /// </summary>
        private string _url;
        /// <summary>
        /// Cache for GetWebServiceUrl. Once it holds a non-empty value, that method returns it
        /// without scanning the description again.
        /// </summary>
        private string _wsUrl;
        /// <summary>
        /// Raw WSDL text of the service that Parse is processing. GetOperationHeaders starts from
        /// it and uses another text only when extractBindingName finds the operation's binding in a
        /// WSDL with its own text.
        /// </summary>
        private string _wsdl;
        /// <summary>
        /// Raw WSDL text of every service processed by Parse, appended once per service; Parse does
        /// not clear this list.
        /// </summary>
        private List<string> _allWsdls;
        /// <summary>
        /// Null when the instance was built from a source string; Parse then relies on _url,
        /// _isLocalSource and ReadWsdlData instead.
        /// </summary>
        private WSDLReader _wsdlReader;
        /// <summary>
        /// Combined schema set of the inline schemas of one service description and the imported
        /// schemas. CreateSchemaSet builds it on its first call for a description and reuses it
        /// for further calls for the same description.
        /// </summary>
        private XmlSchemaSet _schemaSet;
        /// <summary>
        /// Service description that the cached _schemaSet was built from. CreateSchemaSet compares
        /// it by reference, so a different description object triggers a full rebuild.
        /// </summary>
        private ServiceDescription _schemaSetDescription;
        /// <summary>
        /// Serialized text of the schemas in _schemaSet, built lazily by the XmlSchemas getter or
        /// replaced through its setter.
        /// </summary>
        private List<string> _xmlSchemas;
        /// <summary>
        /// Schemas pulled in by the WSDL's imports and includes. Parse replaces the list with the
        /// helper's imported schemas and appends the included ones. CreateSchemaSet adds each one
        /// whose target namespace is not already in the set.
        /// </summary>
        private List<XmlSchema> _importedSchemas = new List<XmlSchema>();
        /// <summary>
        /// Text form of _importedSchemas, produced by GetSchemasString once Parse has gathered
        /// them; it is exposed through ImportedSchemas and GetData.
        /// </summary>
        private List<string> _importedSchemasString = new List<string>();
        /// <summary>
        /// True when the reader reports an old style wrapper. For the string constructor it is true
        /// when ReadWsdlData finds that the URL ends in .asmx, optionally followed by a query.
        /// </summary>
        private bool _oldStyleWrapper;
        /// <summary>
        /// True while Parse builds the output and fault schemas of an operation. CreateType reads
        /// it to decide whether a single array item is renamed after the first output part.
        /// </summary>
        private bool _isOutputProcessing;
        /// <summary>
        /// Copies already made in the current pass, keyed by the original type's qualified name. A
        /// null value means the copy is still being built, so CreateComplexTypeSequenceElement and
        /// CreateSimpleTypeSequenceElement then refer to the type by name instead of recursing
        /// forever. GetSchema resets it, and so does Parse for each service.
        /// </summary>
        private Dictionary<XmlQualifiedName, XmlSchemaType> _createdTypes;
        /// <summary>
        /// Named copies that generated elements refer to by a name in the fixed target namespace.
        /// They are not put into the schema at once. CreateSchemaForElement adds them only after
        /// the first compile fails, which it does as long as such a reference has no definition in
        /// the schema.
        /// </summary>
        private Dictionary<XmlQualifiedName, XmlSchemaType> _referencedTypes;
        /// <summary>
        /// Operation lists keyed by port name, or by port type name when no port matches the port
        /// type. Several keys can point at the same list.
        /// </summary>
        private Dictionary<string, List<WsdlOperation>> _operations = new Dictionary<string, List<WsdlOperation>>();
        /// <summary>
        /// Qualified names that XmlSchemaHelper.GetBaseTypes reports for the current schema set. An
        /// element typed by one of them is written as a reference to a type of the same local name
        /// in the target namespace rather than as an inline copy.
        /// </summary>
        private List<XmlQualifiedName> _baseTypeNames = new List<XmlQualifiedName>();
        /// <summary>
        /// Output message parts of the operation being parsed. CreateType takes the first part's
        /// name when it renames a single output array item.
        /// </summary>
        private List<MessagePart> _currentOutputMessageParts = new List<MessagePart>();
        /// <summary>
        /// Count of parsedElements saved before a group item is processed; ClearAddedElements cuts
        /// the list back to this count. -1 means there is nothing to cut.
        /// </summary>
        private int _nextElementItemIndex = -1;
        /// <summary>
        /// Count of parsedNames saved before a nested complex type is copied. ClearAddedElements
        /// cuts the list back to it, so types visited during that copy do not block sibling
        /// elements. -1 means there is nothing to cut.
        /// </summary>
        private int _nextNameItemIndex = -1;
        /// <summary>
        /// Copies of the types derived from base types in _schemaSet. FillDerivedTypes builds them
        /// once per GetSchema, and AddDerivedTypes or the compile retries add them to the schema by
        /// name.
        /// </summary>
        private List<XmlSchemaType> _derivedTypes = new List<XmlSchemaType>();
        /// <summary>
        /// Base type names, already moved into the target namespace, that copied extensions refer
        /// to. AddInlineExtendedTypes and AddDerivedTypes add definitions for them. Cleared at the
        /// start of each CreateSchemaForElement.
        /// </summary>
        private List<XmlQualifiedName> _baseTypesToAdd = new List<XmlQualifiedName>();

        /// <summary>
        /// Gets whether or not the WSDLParser is currently reading an old style wrapper.
        /// Old style wrapper is a way of accessing .Net ASMX web services via http protocol.
        /// </summary>
        public bool IsOldStyleWrapper { get { return _oldStyleWrapper; } }
        /// <summary>
        /// Gets and sets the list of operations
        /// </summary>
        public Dictionary<string, List<WsdlOperation>> Operations
        {
            get
            {
                return _operations;
            }
            set
            {
                _operations = value;
            }
        }

        /// <summary>
        /// Returns all WSDLs retrieved from WSDL url and from imported entries
        /// </summary>
        public List<string> AllWsdls
        {
            get
            {
                return _allWsdls;
            }
        }

        /// <summary>
        /// Gets and sets the source url for this operation
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                // A new URL affects only a later Parse on an instance without a reader; Parse also
                // shows this value in its status messages.
                _url = value;
            }
        }

        /// <summary>
        /// Builds each operation's fault schema from the service description and the operation's
        /// faults; it is given this parser when constructed.
        /// </summary>
        private SoapFaultSchemaBuilder _faultBuilder;

        /// <summary>
        /// WSDL operation whose schemas are being built. Parse sets it for each operation and
        /// clears it after each port type; IsOperationNode compares element names against it.
        /// </summary>
        private Operation _currentOperation;
        /// <summary>
        /// Schema object of the message part being converted. HasParent starts its search from it,
        /// and InspectIfSchemaContainsOnlySimpleElements reads its complex type.
        /// </summary>
        private XmlSchemaObject _currentOperationSchemaObject;
        /// <summary>
        /// Result fields of Contains and IsTheSame; each call overwrites them and returns the same
        /// value.
        /// </summary>
        bool _contains;
        bool _isTheSame;
        /// <summary>
        /// Set when a copied or reused type depends on the SOAP encoding namespace.
        /// CreateSchemaForElement checks it during its first compile retry, adds an import of that
        /// namespace if the schema has none, and resets the flag.
        /// </summary>
        bool _encodingMustBeAdded;

        /// <summary>
        /// Maps each port name to its SOAP address location; Parse fills it from the ports'
        /// extensions and keeps the first address found for each port name.
        /// </summary>
        private Dictionary<string, string> _webServiceUlrs = new Dictionary<string, string>();

        public Dictionary<string, string> WebServiceUrls
        {
            get
            {
                return _webServiceUlrs;
            }
        }

        public string WSDLUrl
        {
            get
            {
                return _wsdlReader.Source;
            }
        }

        public List<string> ImportedSchemas
        {
            get
            {
                return _importedSchemasString;
            }
        }

        private List<string> GetSchemasString()
        {
            // Each imported schema is written with XmlSchema.Write into its own StringBuilder, so
            // the result has the same order and count as _importedSchemas.
            List<string> outList = new List<string>();

            foreach (XmlSchema schema in _importedSchemas)
            {
                StringBuilder builder = new StringBuilder();
                schema.Write(new System.IO.StringWriter(builder));
                outList.Add(builder.ToString());
            }

            return outList;
        }

        public List<string> XmlSchemas
        {
            get
            {
                // Built on the first read from the schemas then in _schemaSet, and kept
                // afterwards. If the first read happens while _schemaSet is still null, the empty
                // list returned is the one cached.
                if (_xmlSchemas == null)
                {
                    _xmlSchemas = new List<string>();
                    if (_schemaSet == null)
                        return _xmlSchemas;

                    foreach (XmlSchema schema in _schemaSet.Schemas())
                    {
                        StringBuilder builder = new StringBuilder();
                        schema.Write(new System.IO.StringWriter(builder));
                        _xmlSchemas.Add(builder.ToString());
                    }
                }
                return _xmlSchemas;
            }
            set
            {
                _xmlSchemas = value;
            }
        }

        /// <summary>
        /// SOAP 1.2 envelope namespace. CreateSchemaForElement binds it to the 'soap' prefix in
        /// each generated schema.
        /// </summary>
        private const string SOAP_NS = "http://www.w3.org/2003/05/soap-envelope";
        /// <summary>
        /// XML Schema namespace. Types from it are referenced by name in generated schemas and are
        /// not copied.
        /// </summary>
        private const string DEFAULT_SCHEMA_NS = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// The SOAP encoding namespace wrapped in double quotes, as it appears in serialized schema
        /// text; ContainsEncoding searches for this form.
        /// </summary>
        private const string ENCODING = @"""http://schemas.xmlsoap.org/soap/encoding/""";
        /// <summary>
        /// SOAP encoding namespace. Types from it are kept by name, and generated schemas that use
        /// it get an import whose schemaLocation is the namespace text itself.
        /// </summary>
        private const string ENCODING_NS = @"http://schemas.xmlsoap.org/soap/encoding/";
        /// <summary>
        /// Target namespace of every schema this parser generates; copied named types are
        /// referenced under it.
        /// </summary>
        private const string ALLADOR_NAMESPACE = @"http://www.allador-software.com/WebSvcCon";
        // Version that contains 'namespace="http://schemas.xmlsoap.org/soap/encoding/' is used for comparison
        private const string ENCODING_STRING = @"namespace=""http://schemas.xmlsoap.org/soap/encoding/";
        private const string VALID_ENCODING_STRING = @"namespace=""http://schemas.xmlsoap.org/soap/encoding/"" schemaLocation=""http://schemas.xmlsoap.org/soap/encoding/";
        /// <summary>
        /// Prefix bound to the target namespace in generated schemas.
        /// </summary>
        private const string ALLADOR_NAMESPACE_PREFIX = "orbWSC";
        private const string XS_ANY = "<xs:any";
        private const string VALID_XS_ANY = "<xs:any namespace=\"##other\" ";
        /// <summary>
        /// Prefix bound to SOAP_NS in generated schemas.
        /// </summary>
        private const string SOAP = "soap";

        /// <summary>
        /// Counter handed down the type-copy recursion. CreateChoiceItemsElement reads and
        /// increments ChoiceCount to name wrapper elements, so wrappers made with one context are
        /// named ChoiceItems, ChoiceItems1, ChoiceItems2 and so on. Several callers start a new
        /// context, which restarts the numbering.
        /// </summary>
        public class GroupContext
        {
            public int ChoiceCount;
        }

        /// <summary>
        /// How an element repeats, as decided by IsArrayType. PerElement: the element's own
        /// maxOccurs text is something other than '0' or '1'. PerSequence: that holds for its
        /// parent group instead. None: neither holds.
        /// </summary>
        private enum ArrayType
        {
            PerSequence,
            PerElement,
            None
        }

        /// <summary>
        /// Initializes the instance of WSDLParser class
        /// </summary>
        /// <param name="wsdlReader">WSDL reader</param>
        public WSDLParser(WSDLReader wsdlReader, Lanrinex.Lanrinex lanrinex)
            : base(wsdlReader.Source, wsdlReader.IsLocal, lanrinex)
        {
            // With a reader, Parse uses the text and source the reader has already loaded instead
            // of fetching the WSDL itself.
            _wsdlReader = wsdlReader;
            _oldStyleWrapper = _wsdlReader.IsOldStyleWrapper;
            _allWsdls = new List<string>();
            _faultBuilder = new SoapFaultSchemaBuilder(this);
            if (wsdlReader != null)
            {
                // Copies the reader's HTTP outcome and credentials into the base Parser
                // properties, so GetData and ParserHelper see the same values as when the parser
                // fetches the WSDL itself.
                ResponseStatusCode = wsdlReader.ResponseStatusCode;
                RequiresClientCertificate = wsdlReader.RequiresClientCertificate;
                Response = wsdlReader.Response;
                Credentials = wsdlReader.Credentials;
            }
        }

        /// <summary>
        /// Initializes the instance of WSDLParser class
        /// </summary>
        /// <param name="source">WSDL source url</param>
        public WSDLParser(string source, bool isLocalSource, Lanrinex.Lanrinex lanrinex)
            : base(source, isLocalSource, lanrinex)
        {
            // Stored for Parse, which passes it to ReadWsdlData to choose between reading a file
            // and fetching over HTTP.
            _isLocalSource = isLocalSource;
            _allWsdls = new List<string>();
            _faultBuilder = new SoapFaultSchemaBuilder(this);
            // A null source is rejected here before it is stored in _url, which Parse reads from
            // when no reader is present.
            if (source == null)
                throw new ArgumentNullException("url");
            _url = source;
        }

        /// <summary>
        /// Gets the parsed data
        /// </summary>
        /// <returns></returns>
        public IWSDLParserOutputData GetData()
        {
            // Packs references to the parser's collections, not copies. A later Parse clears and
            // refills the same Operations dictionary that the returned data points to, unless
            // Operations has been replaced in between.
            return new WSDLParserOutputData
            {
                IsOldStyleWrapper = this.IsOldStyleWrapper,
                Operations = this.Operations,
                Url = this.Url,
                WSDLs = this.AllWsdls,
                XmlSchemas = this.ImportedSchemas,
                Credentials = this.Credentials,
                WebServiceUrls = this.WebServiceUrls
            };
        }

        /// <summary>
        /// Reads the data from WSDL stored under a supplied url
        /// </summary>
        /// <param name="url">WSDL source url</param>
        /// <returns>WSDL schema</returns>
        public string ReadWsdlData(string url, bool isLocal, ref bool oldStyleWrapper)
        {
            // An empty string means 'nothing read yet' throughout the method; each fetch stage
            // runs only while the text is still empty.
            string schema = "";
            url = url.Trim();
            string wsdlUrl = "";
            List<string> wsdlUrls = new List<string>();


            #region url check

            // A URL made only of whitespace trims to empty and is rejected here.
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("Url");
            #endregion
            LongParsingWrapper.UpdateStatus(Language.Text(LanguageConstants.PARSER_READING_WDSL, url));


            if (!isLocal)
            {
                // Remote sources first try the URL with '?wsdl' appended. If that returns nothing,
                // they try it again with '/mex' appended.
                if (schema == string.Empty)
                {
                    // Appends '?wsdl' unless the URL already ends with it, ignoring case.
                    // 'Service.asmx' becomes 'Service.asmx?wsdl'; 'Service.asmx?WSDL' is left as
                    // it is.
                    wsdlUrl = url + (System.Text.RegularExpressions.Regex.Match(url, @"\?wsdl$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success ? "" : "?wsdl");
                    schema = GetSchemaFromUrl(wsdlUrl);
                    // Each attempted URL is recorded, with the message of _lastException when that
                    // field is set, so CannotReadWsdlException can list what was tried.
                    if (_lastException != null)
                        wsdlUrls.Add(String.Format("{0}: {1}", wsdlUrl, _lastException.Message));
                    else
                        wsdlUrls.Add(wsdlUrl);
                }

                if (schema == string.Empty)
                {
                    // Second attempt, on the metadata exchange path. 'Service.svc' becomes
                    // 'Service.svc/mex'; a URL already ending in '/mex' is used as it is.
                    wsdlUrl = url + (System.Text.RegularExpressions.Regex.Match(url, @"/mex$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success ? "" : "/mex");
                    schema = GetSchemaFromUrl(wsdlUrl);
                    if (_lastException != null)
                        wsdlUrls.Add(String.Format("{0}: {1}", wsdlUrl, _lastException.Message));
                    else
                        wsdlUrls.Add(wsdlUrl);
                }
            }
            else if (isLocal)
            {
                // A local source is a file path whose whole content is read; file errors propagate
                // to the caller as IO exceptions.
                wsdlUrl = url;
                wsdlUrls.Add(wsdlUrl);
                schema = System.IO.File.ReadAllText(wsdlUrl);
            }

            // Reading nothing is an error only when the response was not an authorization failure.
            // After such a failure the empty text is returned, and Parse stops early without
            // operations.
            if (schema == string.Empty && !ParserHelper.HasUnauthorizedResponse(this))
            {
                throw new CannotReadWsdlException(wsdlUrls);
            }

            // Detects ASMX endpoints: the trimmed URL must end in '.asmx', case ignored,
            // optionally followed by a query. 'Svc.asmx' and 'Svc.asmx?wsdl' both count; 'Svc.svc'
            // does not.
            oldStyleWrapper = System.Text.RegularExpressions.Regex.Match(url, @".asmx(\?.*){0,1}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
            return schema;
        }

        public override void Parse()
        {
            String schema = string.Empty;
            String url = string.Empty;
            // Cleared first, so every exit path, including the early returns below, leaves no
            // operations from an earlier Parse.
            Operations.Clear();
            #region Get Wsdl Data
            // A parser built from a string fetches or reads the WSDL now. One built from a reader
            // uses the text and source the reader already holds.
            if (_wsdlReader == null)
            {
                schema = ReadWsdlData(_url, this._isLocalSource, ref _oldStyleWrapper);
                url = _url;
            }
            else
            {
                schema = _wsdlReader.Data;
                url = _wsdlReader.Source;
            }
            #endregion

            LongParsingWrapper.UpdateStatus(Language.Text(LanguageConstants.PARSER_ANALYZING_WSDL, _url));

            #region Retrieve web services and import schemas
            List<WSDLService> services = new List<WSDLService>();
            WSDLParserHelper parserHelper = null;

            // The helper that resolves services and schemas gets the same credentials, if any,
            // that were used to fetch the WSDL.
            if (Credentials != null)
                parserHelper = new WSDLParserHelper(Credentials);
            else
                parserHelper = new WSDLParserHelper();

            // Empty text, such as after an authorization failure in ReadWsdlData, ends parsing
            // with no operations and no exception.
            if (String.IsNullOrEmpty(schema))
            {
                return;
            }
            // Any failure while resolving services or schemas is stored in LastException and ends
            // parsing without rethrowing, with Operations empty.
            try
            {
                if (_wsdlReader != null)
                {
                    services = parserHelper.GetWSDLWebServices(schema, url, _wsdlReader.IsLocal);
                    _importedSchemas = parserHelper.GetImportedSchemas(services, url, _wsdlReader.IsLocal);
                }
                else
                {
                    services = parserHelper.GetWSDLWebServices(schema, url, _isLocalSource);
                    _importedSchemas = parserHelper.GetImportedSchemas(services, url, _isLocalSource);
                }


                // Included schemas go after the imported ones. CreateSchemaSet later skips any
                // schema whose target namespace is already in the set, so when namespaces repeat,
                // the schema added first wins.
                _importedSchemas.AddRange(parserHelper.GetIncludedSchemas(services, url));

                // Serialized once the list is complete, for ImportedSchemas and GetData.
                _importedSchemasString = GetSchemasString();

            }
            catch (Exception exception)
            {
                LastException = exception;
                return;
            }
            #endregion

            // One web service object is created for the whole WSDL; every operation object below
            // is created under it.
            WsdlWebService webService = _lanrinex.CreateWsdlWebService(_lanrinex.GUID);

            // When a new port type's keys are first added, portOperations still holds the previous
            // port type's list, or null before the first port type. Those entries are overwritten
            // with the port type's own list once its operations are built, unless the port type is
            // used only in non-SOAP bindings.
            List<WsdlOperation> portOperations = null;
            var currentOperation = 0;
            var allOperations = 0;
            // First pass over all services. It records a SOAP address for each port name and
            // counts every port type operation, which gives the total shown in the progress
            // messages.
            foreach (var wsdlService in services)
            {
                foreach (Service service in wsdlService.ServiceDescription.Services)
                    foreach (Port port in service.Ports)
                        foreach (var obj in port.Extensions)
                            if (obj is SoapAddressBinding)
                            {
                                // Only extensions that are SoapAddressBinding objects, including
                                // derived ones, contribute a location; ports with other address
                                // extensions are skipped.
                                var url2 = (obj as SoapAddressBinding).Location;
                                if (!WebServiceUrls.ContainsKey(port.Name))
                                    WebServiceUrls.Add(port.Name, url2);
                            }

                foreach (PortType portType in wsdlService.ServiceDescription.PortTypes)
                {
                    allOperations += portType.Operations.Count;
                }
            }

            // Reset before the operation loop; GetSchema resets it again for each schema it
            // builds.
            _referencedTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();

            //Used to keep track of operations under differentwebservices that use the same port types,
            //since the webservice is chosen based on path
            var operationObjects = new Dictionary<string, List<string>>();

            #region Parse operations
            foreach (WSDLService wsdlService in services)
            {
                // Each service gets the full service list, so extractBindingName can look for an
                // operation's binding in the other WSDLs as well.
                wsdlService.AllServiceWsdls = services;
                this._allWsdls.Add(wsdlService.WSDLData);
                _wsdl = wsdlService.WSDLData;
                _createdTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();
                foreach (PortType portType in wsdlService.ServiceDescription.PortTypes)
                {
                    // Keys are registered only when nothing is stored under the port type's own
                    // name yet.
                    if (!_operations.ContainsKey(portType.Name))
                    {
                        // Ports whose non-HTTP binding targets this port type; GetEndpointsForPort
                        // holds the matching rules.
                        var endpoints = GetEndpointsForPort(portType, services);

                        if (endpoints.Count > 0)
                        {
                            operationObjects.Add(portType.Name, endpoints);

                            foreach (var endpoint in endpoints)
                                if (!_operations.ContainsKey(endpoint))
                                    _operations.Add(endpoint, portOperations);
                        }
                        else
                        {
                            // No matching port: the operations are stored under the port type's
                            // own name, and that name is its only key.
                            _operations.Add(portType.Name, portOperations);
                            operationObjects.Add(portType.Name, new List<string> { portType.Name });
                        }
                    }
                    // Each port type gets a new list. A later port type mapped to the same key
                    // replaces the earlier list under that key.
                    portOperations = new List<WsdlOperation>();
                    foreach (Operation operation in portType.Operations)
                    {
                        // Stored in a field because helpers deep inside the schema builders read
                        // the current operation.
                        _currentOperation = operation;
                        var thisWsdl = wsdlService;
                        var thisOperation = operation;

                        try
                        {
                            string inputMessageName = String.Empty;
                            string outputMessageName = String.Empty;
                            // Only the first call for a description builds the set; later calls
                            // return the cached _schemaSet.
                            CreateSchemaSet(thisWsdl.ServiceDescription);
                            // A one-way operation has no output message. Its name stays empty,
                            // GetMessageParts returns no parts, and the output schema then holds
                            // the operation element with an empty sequence.
                            if (thisOperation.Messages.Input != null)
                                inputMessageName = thisOperation.Messages.Input.Message.Name;
                            if (thisOperation.Messages.Output != null)
                                outputMessageName = thisOperation.Messages.Output.Message.Name;

                            var inputMessageParts = GetMessageParts(thisWsdl.ServiceDescription, inputMessageName);
                            var outputMessageParts = GetMessageParts(thisWsdl.ServiceDescription, outputMessageName);


                            // The input schema is built first, while _isOutputProcessing is false.
                            // The flag is then raised for the output and fault schemas and lowered
                            // afterwards, because CreateType renames output array items using
                            // _currentOutputMessageParts.
                            LargeString inputSchema = GetSchema(thisWsdl, inputMessageParts, thisOperation, true);
                            _currentOutputMessageParts = outputMessageParts;
                            _isOutputProcessing = true;
                            LargeString outputSchema = GetSchema(thisWsdl, outputMessageParts, thisOperation, false);
                            LargeString faultSchema = _faultBuilder.BuildSoapFaultSchema(wsdlService.ServiceDescription, operation.Faults);
                            _isOutputProcessing = false;
                            WsdlOperation operationObj = _lanrinex.CreateWsdlOperation(webService, webService.GUID);
                            operationObj.Available = true;
                            operationObj.Description = thisOperation.Documentation;
                            // The operation keeps its own copies of the three schema texts; the
                            // temporary LargeString objects are disposed right after copying.
                            operationObj.InputMessageSchema.CopyFrom(inputSchema);
                            operationObj.OutputMessageSchema.CopyFrom(outputSchema);
                            operationObj.FaultMessageSchema.CopyFrom(faultSchema);
                            inputSchema.Dispose();
                            outputSchema.Dispose();
                            faultSchema.Dispose();
                            // Name and MethodName both take the WSDL operation name.
                            operationObj.Name = thisOperation.Name;
                            operationObj.MethodName = thisOperation.Name;
                            portOperations.Add(operationObj);
                        }
                        finally
                        {
                            // Counted in finally, so the progress count advances even when
                            // building this operation throws; the exception itself still leaves
                            // Parse.
                            currentOperation++;
                        }
                        LongParsingWrapper.UpdateStatus(Language.Text(LanguageConstants.PARSER_GENERATING_XSD, currentOperation, allOperations));
                    }

                    // A port type used only by non-SOAP bindings keeps whatever entries were
                    // registered for it earlier instead of this list.
                    if (!IsUsedOnlyInNonSoapBinding(portType, wsdlService))
                    {
                        if (operationObjects.ContainsKey(portType.Name))
                        {
                            // Each key recorded for the port type, such as every matching port
                            // name, gets the finished list.
                            foreach (var operation in operationObjects[portType.Name])
                                _operations[operation] = portOperations;
                        }
                        else
                            _operations[portType.Name] = portOperations;
                    }
                    _currentOperation = null;
                }
            }

            #endregion
            // Polls every 100 ms, refreshing the status, until the processed count reaches the
            // total from the first pass. Both counts come from the same port type operation
            // collections.
            while (currentOperation != allOperations)
            {
                LongParsingWrapper.UpdateStatus(Language.Text(LanguageConstants.PARSER_GENERATING_XSD, currentOperation, allOperations));
                System.Threading.Thread.Sleep(100);
            }
        }

        private bool IsUsedOnlyInNonSoapBinding(PortType portType, WSDLService service)
        {
            // True means that no binding carrying a SOAP 1.1 or 1.2 extension has a type whose
            // local name equals the port type's name. A description with no bindings counts as
            // SOAP, which gives false. Example: with port types A and B, a SOAP binding of type A
            // and an HTTP binding of type B, A gives false and B gives true.
            bool usedOnlyInNonSoapBinding = true;
            if (service.ServiceDescription.Bindings.Count > 0)
            {
                foreach (Binding binding in service.ServiceDescription.Bindings)
                {
                    bool hasNoSoapExtension = true;
                    foreach (var obj in binding.Extensions)
                    {
                        if (obj is SoapBinding || obj is Soap12Binding)
                        {
                            hasNoSoapExtension = false;
                        }
                    }

                    if (!hasNoSoapExtension && binding.Type.Name == portType.Name)
                    {
                        usedOnlyInNonSoapBinding = false; //If this Porttype is used in any soapbinding it should be addedk
                        break;
                    }
                }

            }
            else
            {
                usedOnlyInNonSoapBinding = false;
            }

            return usedOnlyInNonSoapBinding;
        }

        private List<string> GetEndpointsForPort(PortType portType, List<WSDLService> services)
        {
            // Collects port names from all services, so a port from another WSDL can be returned.
            // In a description with bindings, each binding without an HttpBinding extension adds
            // the port that uses it, if that port exists. It is added when the binding's type name
            // equals the port type name, or when the description has exactly one binding.
            // Descriptions without bindings add every named port. Names are compared without
            // namespaces, and duplicates are kept.
            var parentPorts = new List<string>();
            foreach (var service in services)
            {
                if (service.ServiceDescription.Bindings.Count > 0)
                {
                    foreach (Binding binding in service.ServiceDescription.Bindings)
                    {
                        bool hasNoHttpBinding = true;
                        foreach (var obj in binding.Extensions)
                        {
                            if (obj is HttpBinding)
                            {
                                hasNoHttpBinding = false;
                            }
                        }

                        if (hasNoHttpBinding)
                        {
                            var name = GetPortNameForBinding(binding);
                            if (string.Empty != name)
                            {
                                if (portType.Name == binding.Type.Name || service.ServiceDescription.Bindings.Count == 1) //naming conventions are not always followed
                                    parentPorts.Add(name);
                            }
                        }
                    }
                }
                else
                {
                    foreach (Service wservice in service.ServiceDescription.Services)
                    {
                        foreach (Port port in wservice.Ports)
                        {
                            if (port.Name != null && String.Empty != port.Name)
                                parentPorts.Add(port.Name);
                        }
                    }
                }
            }
            return parentPorts;
        }

        private string GetPortNameForBinding(Binding binding)
        {
            // Returns the first port in the binding's own description whose binding reference has
            // the binding's local name, or an empty string when no port uses it.
            foreach (Service service in binding.ServiceDescription.Services)
            {
                foreach (Port port in service.Ports)
                {
                    if (port.Binding.Name == binding.Name)
                        return port.Name;
                }
            }
            return string.Empty;
        }

        private string GetPortTypeName(Port port, ServiceDescription serviceDescription)
        {
            // Falls back to the port's own name when no binding matches; when several bindings
            // share the name, the last one wins.
            string portTypeName = port.Name;
            Binding bind = null;
            foreach (Binding binding in serviceDescription.Bindings)
            {
                if (binding.Name == port.Binding.Name)
                    bind = binding;
            }

            if (bind != null)
            {
                portTypeName = bind.Type.Name;
            }
            return portTypeName;
        }

        private string extractBindingName(WSDLService service, string operationName, ref string bindingWsdl)
        {
            // Looks for the operation's binding in the service's own description first and, only
            // if none is found there, in the other services of the same parse. The first binding
            // holding an operation of that name wins. bindingWsdl is replaced with the WSDL text
            // where the binding was found. When nothing matches, bindingWsdl is left as passed and
            // an empty name is returned.
            string bindingName = string.Empty;
            string wsdl = string.Empty;

            Action searchMainWSDL = () =>
            {
                foreach (Binding binding in service.ServiceDescription.Bindings)
                {
                    foreach (OperationBinding item in binding.Operations)
                    {
                        if (item.Name == operationName)
                        {
                            bindingName = binding.Name;
                            wsdl = service.WSDLData;
                            // Returning leaves the whole lambda, which ends the search at the
                            // first match.
                            return;
                        }
                    }
                }
            };
            Action searchOtherWSDLs = () =>
            {
                foreach (WSDLService otherService in service.AllServiceWsdls)
                {
                    if (otherService != service)
                    {
                        foreach (Binding binding in otherService.ServiceDescription.Bindings)
                        {
                            foreach (OperationBinding item in binding.Operations)
                            {
                                if (item.Name == operationName)
                                {
                                    bindingName = binding.Name;
                                    wsdl = otherService.WSDLData;
                                    return;
                                }
                            }
                        }
                    }
                }
            };

            searchMainWSDL();
            if (string.IsNullOrEmpty(bindingName))
                searchOtherWSDLs();

            bindingWsdl = string.IsNullOrEmpty(wsdl) ? bindingWsdl : wsdl;
            return bindingName;
        }

        /// <summary>
        /// Getting operation headers
        /// </summary>
        /// <param name="service">Current service</param>
        /// <param name="operation">Current operation</param>
        /// <param name="isInput">Retrieve input headers</param>
        /// <param name="schemaSet">Complete schema set</param>
        /// <returns></returns>
        private List<XmlSchemaElement> GetOperationHeaders(WSDLService service, Operation operation, bool isInput, XmlSchemaSet schemaSet)
        {
            // Loads the WSDL text that holds the operation's binding and asks BuildXPathForHeaders
            // for a path to the header nodes of that binding operation's input or output. Each
            // header's message and part are then looked up in this service's description. Every
            // global element of schemaSet whose local name equals the part's element name is
            // copied into a new element with the same name and type. An empty path, or a part
            // without an element, adds nothing.
            ServiceDescription description = service.ServiceDescription;
            string bindingName = string.Empty;
            string direction = "input";
            if (!isInput) direction = "output";
            List<XmlSchemaElement> headers = new List<XmlSchemaElement>();

            string wsdl = _wsdl;
            bindingName = extractBindingName(service, operation.Name, ref wsdl);

            // An XmlDocument is needed because headers are found by XPath over the raw WSDL rather
            // than through the parsed description.
            XmlDocument document = new XmlDocument();
            document.LoadXml(wsdl);


            //Building XPath query
            //Example == /definitions/binding/operation/*Bind/header
            //Generating xml namespace manager
            XmlQualifiedName[] namespaces = service.ServiceDescription.Namespaces.ToArray();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(document.NameTable);
            foreach (XmlQualifiedName namespaceEntry in namespaces)
            {
                // XPath has no default namespace, so the description's unprefixed namespace is
                // registered under the prefix 'default'.
                if (String.IsNullOrEmpty(namespaceEntry.Name))
                    nsmgr.AddNamespace("default", namespaceEntry.Namespace);
                else
                    nsmgr.AddNamespace(namespaceEntry.Name, namespaceEntry.Namespace);
            }

            string xpath = BuildXPathForHeaders(document, direction, bindingName, operation.Name, nsmgr);
            if (!String.IsNullOrEmpty(xpath))
            {
                var nodes = document.SelectNodes(xpath, nsmgr);
                foreach (XmlNode header in nodes)
                {
                    string messageName = GetMessageName(header);
                    string partName = GetPartName(header);

                    foreach (Message message in description.Messages)
                    {
                        if (message.Name == messageName)
                        {
                            foreach (MessagePart part in message.Parts)
                            {
                                if (part.Name == partName)
                                {
                                    XmlQualifiedName element = part.Element;
                                    if (element != null)
                                    {
                                        // Global elements are matched by local name only; the
                                        // namespace of the part's element is not compared, so
                                        // equal names in several namespaces each add a header.
                                        foreach (DictionaryEntry item in schemaSet.GlobalElements)
                                        {

                                            XmlSchemaElement check = item.Value as XmlSchemaElement;
                                            if (check.Name == element.Name)
                                            {
                                                XmlSchemaElement headerElementToAdd = new XmlSchemaElement();
                                                headerElementToAdd.Name = check.Name;
                                                // An inline type comes from SchemaType; a named type
                                                // is only available through the compiled
                                                // ElementSchemaType.
                                                if (check.SchemaType != null)
                                                    headerElementToAdd.SchemaType = check.SchemaType;
                                                else
                                                    headerElementToAdd.SchemaType = check.ElementSchemaType;

                                                headers.Add(headerElementToAdd);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return headers;
        }

        /// <summary>
        /// Build XPath query which can retrieve header information from a wsdl document
        /// </summary>
        /// <param name="document">WSDL document</param>
        /// <param name="messageDirection">Input or output message</param>
        /// <param name="bindingName">Binding name</param>
        /// <param name="operationName">Operation name</param>
        /// <param name="xmlnsmgr">XML namespace manager</param>
        /// <returns>XPath query</returns>
        private string BuildXPathForHeaders(XmlDocument document, string messageDirection, string bindingName, string operationName, XmlNamespaceManager xmlnsmgr)
        {
            // Builds the path one step at a time and returns an empty string as soon as a step is
            // missing. At each step, GetNamespaceForNode finds the prefix of the next element
            // below the node reached so far, and GetParentNode checks that the partial path
            // selects something. A typical result is
            // "wsdl:definitions/wsdl:binding[@name='B']/wsdl:operation[@name='Op']/wsdl:input/soap:header".
            var parentNode = (XmlNode)null;
            StringBuilder xPathBuilder = new StringBuilder();

            string defPref = GetNamespaceForNode(document.DocumentElement, "definitions", document, xmlnsmgr);
            if (defPref != string.Empty)
            {
                xPathBuilder.Append(defPref + ":definitions/");
                parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);

                if (parentNode != null)
                {
                    string bindPref = GetNamespaceForNode(parentNode, "binding", document, xmlnsmgr);
                    if (bindPref != string.Empty)
                    {
                        xPathBuilder.AppendFormat(bindPref + ":binding[@name='{0}']/", bindingName);
                        parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);
                        if (parentNode != null)
                        {
                            string operPref = GetNamespaceForNode(parentNode, "operation", document, xmlnsmgr);
                            if (operPref != string.Empty)
                            {
                                xPathBuilder.AppendFormat(operPref + ":operation[@name='{0}']/", operationName);
                                parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);
                                if (parentNode != null)
                                {
                                    string dirPref = GetNamespaceForNode(parentNode, messageDirection, document, xmlnsmgr);
                                    if (dirPref != string.Empty)
                                    {
                                        xPathBuilder.Append(dirPref + ":" + messageDirection + "/");
                                        parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);
                                        if (parentNode != null)
                                        {
                                            string headerPref = GetNamespaceForNode(parentNode, "header", document, xmlnsmgr);
                                            if (headerPref != string.Empty)
                                            {
                                                xPathBuilder.Append(headerPref + ":header");
                                                return xPathBuilder.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets parent element in document using partial XPath query
        /// </summary>
        /// <param name="xPathBuilder"></param>
        /// <param name="document"></param>
        /// <param name="nsmgr"></param>
        /// <returns></returns>
        private XmlNode GetParentNode(StringBuilder xPathBuilder, XmlDocument document, XmlNamespaceManager nsmgr)
        {
            // The partial path is relative to the document node, so 'wsdl:definitions/' selects
            // the root element. The trailing slash is removed first because a path ending in '/'
            // is not a valid XPath expression. Returns the first match, or null when nothing
            // matches.
            XmlNode parentNode = null;
            string xpath = xPathBuilder.ToString();
            //Removing unnecessary '/' at the end
            if (xpath.EndsWith("/")) xpath = xpath.Remove(xpath.Length - 1, 1);
            //Retrieving parent node
            XmlNodeList parentNodes = document.SelectNodes(xpath, nsmgr);
            if (parentNodes != null && parentNodes.Count > 0)
                parentNode = parentNodes[0];
            return parentNode;
        }

        /// <summary>
        /// Gets namespace prefix for a child of parent element
        /// </summary>
        /// <param name="parentElement">Parent element in wsdl document</param>
        /// <param name="elementLocalName">Child element local name without prefix</param>
        /// <param name="document">WSDL document</param>
        /// <param name="xmlnsmgr">XML namespace manager</param>
        /// <returns>Namespace prefix, i.e. - xmlns:nsPrefix="urn:namespace"</returns>
        private string GetNamespaceForNode(XmlNode parentElement, string elementLocalName, XmlDocument document, XmlNamespaceManager xmlnsmgr)
        {
            // Depth-first search from parentElement for the first element with the given local
            // name. For that element it returns the first in-scope prefix in the manager bound to
            // the element's namespace URI. An empty result means no such element was found, or its
            // namespace has no prefix in the manager; the search then moves on to the next
            // sibling. Example: searching 'binding' from the root gives 'wsdl' when the WSDL
            // namespace was declared as xmlns:wsdl.
            string name = string.Empty;
            if (parentElement == null)
                return name;

            if (parentElement.LocalName == elementLocalName)
            {
                foreach (var item in xmlnsmgr.GetNamespacesInScope(XmlNamespaceScope.All))
                {
                    if (item.Value == parentElement.NamespaceURI)
                    {
                        name = item.Key;
                        break;
                    }
                }
            }
            else
            {
                foreach (XmlNode node in parentElement.ChildNodes)
                {
                    name = GetNamespaceForNode(node, elementLocalName, document, xmlnsmgr);
                    if (name != string.Empty) break;
                }
            }

            return name;
        }
        /// <summary>
        /// this is used for generating the operation mapping used in getxmlschema - to get the input/output schema
        /// </summary>
        /// <param name="parentElement"></param>
        /// <param name="elementLocalName"></param>
        /// <param name="operationName"></param>
        /// <param name="document"></param>
        /// <param name="xmlnsmgr"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        private string GetNamespaceForNodeOperation(XmlNode parentElement, string elementLocalName, string operationName, XmlDocument document, XmlNamespaceManager xmlnsmgr, out XmlNode parentNode)
        {
            // Same search as GetNamespaceForNode, but it also reports the matched node. parentNode
            // is set only when parentElement itself matches. Matches among its descendants come
            // from GetNamespaceForNode and leave parentNode null.
            parentNode = null;
            string name = string.Empty;
            if (parentElement == null)
                return name;

            if (parentElement.LocalName == elementLocalName)
            {
                foreach (var item in xmlnsmgr.GetNamespacesInScope(XmlNamespaceScope.All))
                {
                    if (item.Value == parentElement.NamespaceURI)
                    {
                        parentNode = parentElement;
                        name = item.Key;
                        break;
                    }
                }
            }
            else
            {
                foreach (XmlNode node in parentElement.ChildNodes)
                {
                    name = GetNamespaceForNode(node, elementLocalName, document, xmlnsmgr);
                    if (name != string.Empty) break;
                }
            }

            return name;
        }

        /// <summary>
        /// Gets part attribute from header node
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private string GetPartName(XmlNode header)
        {
            // Empty when the header node has no part attribute; an empty name matches no message
            // part.
            string partName = string.Empty;
            if (header.Attributes["part"] != null)
                partName = header.Attributes["part"].Value;

            return partName;
        }
        /// <summary>
        /// Gets message name from header node
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private string GetMessageName(XmlNode header)
        {
            // Takes the local part of a prefixed message reference: 'tns:AuthHeader' gives
            // 'AuthHeader'. A value without a prefix, or with more than one colon, gives an empty
            // name, which matches no message.
            string messageName = string.Empty;
            string[] splitMessageNames = header.Attributes["message"].Value.Split(':');
            if (splitMessageNames.Length == 2)
                messageName = splitMessageNames[1];
            return messageName;
        }

        internal LargeString GetSchema(ServiceDescription serviceDescription, List<MessagePart> messagePartNames, Operation operation, bool isInput)
        {
            // Wraps a bare description in a WSDLService without WSDLData. Finding a binding in it
            // therefore does not switch the header lookup to another text, and the lookup starts
            // from _wsdl.
            return GetSchema(new WSDLService { ServiceDescription = serviceDescription }, messagePartNames, operation, isInput);
        }

        internal LargeString GetSchema(WSDLService service, List<MessagePart> messagePartNames, Operation operation, bool isInput)
        {
            // Resets the per-schema caches so nothing copied for an earlier message carries into
            // this schema. Each call therefore rebuilds the derived types and copies from the
            // shared _schemaSet, which CreateSchemaSet must already have built for this
            // description.
            _referencedTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();
            _createdTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();
            _derivedTypes = new List<XmlSchemaType>();

            Dictionary<MessagePart, XmlSchemaObject> messageElements = CreateSchemaForMessageParts(messagePartNames, service.ServiceDescription);
            XmlSchema createdSchema = CreateSchemaForElement(messageElements, service, operation, isInput, new GroupContext());
            LargeString createdSchemaString = new LargeString();

            // The returned LargeString stays empty when no schema was built. The caller owns it;
            // Parse disposes it after copying its content.
            if (createdSchema != null)
            {
                using (var createdSchemaStream = createdSchemaString.CreateWriter())
                {
                    // The schema is written with indentation, including the namespaces and
                    // includes added while it was built.
                    createdSchema.Write(XmlWriter.Create(createdSchemaStream, new XmlWriterSettings { Indent = true }));
                }
            }

            return createdSchemaString;
        }



    
        /// <summary>
        /// Gets mcomplete schemas for messaege parts
        /// </summary>
        /// <param name="messagePartNames"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        private Dictionary<MessagePart, XmlSchemaObject> CreateSchemaForMessageParts(List<MessagePart> messagePartNames, ServiceDescription description)
        {
            List<string> addedParts = new List<string>();
            List<XmlSchema> importedSchemas = new List<XmlSchema>();

            Dictionary<MessagePart, XmlSchemaObject> messageElements = new Dictionary<MessagePart, XmlSchemaObject>();
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // First pass, per part. The lookup name is the local name of the part's element, or
            // the part name for a type-based part. The first global element with that name and the
            // namespace of the part's element is used. A type-based part has an empty element
            // namespace, so it matches only elements without a target namespace.
            foreach (MessagePart part in messagePartNames)
            {
                string name = string.Empty;
                if (part.Element.IsEmpty)
                    name = part.Name;
                else
                    name = part.Element.Name;
                foreach (DictionaryEntry item in _schemaSet.GlobalElements)
                {
                    if (item.Value is XmlSchemaElement && (item.Value as XmlSchemaElement).Name == name)
                    {
                        if ((item.Value as XmlSchemaElement).QualifiedName.Namespace == part.Element.Namespace)
                        {
                            bool isWaitingForComplexElement = false;
                            // A simple-typed element gets wrapped when a message of this
                            // description has it as its only part. The wrapper is a new element
                            // named after the part, whose anonymous complex type holds a sequence
                            // containing the original element. Example: a message whose single
                            // part 'Count' refers to an xs:int element 'Count' yields element
                            // 'Count' wrapping the original 'Count'.
                            if ((item.Value as XmlSchemaElement).ElementSchemaType is XmlSchemaSimpleType)
                            {
                                foreach (Message message in description.Messages)
                                {
                                    foreach (MessagePart thisPart in message.Parts)
                                    {
                                        if (thisPart.Name == name &&
                                            (thisPart.Element == part.Element))
                                        {
                                            if (message.Parts.Count == 1)
                                            {
                                                isWaitingForComplexElement = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!isWaitingForComplexElement)
                            {
                                messageElements.Add(part, (item.Value as XmlSchemaElement));
                                addedParts.Add(part.Name);
                                break;
                            }
                            else
                            {
                                var elementPart = (item.Value as XmlSchemaElement);
                                XmlSchemaElement newElementPart = new XmlSchemaElement { Name = part.Name };
                                XmlSchemaComplexType complexType = new XmlSchemaComplexType();
                                XmlSchemaSequence sequence = new XmlSchemaSequence();
                                sequence.Items.Add(elementPart);
                                complexType.Particle = sequence;
                                newElementPart.SchemaType = complexType;

                                messageElements.Add(part, newElementPart);
                                addedParts.Add(part.Name);
                                break;
                            }
                        }
                    }
                }

                // Fallback to a global complex type of the same name, wrapped in a new element. It
                // runs only while no part has been matched at all, so it is skipped for later
                // parts once an earlier part has matched.
                if (messageElements.Count == 0)
                {
                    foreach (DictionaryEntry item in _schemaSet.GlobalTypes)
                    {
                        if (item.Value is XmlSchemaComplexType && (item.Value as XmlSchemaComplexType).Name == name)
                        {
                            if ((item.Value as XmlSchemaComplexType).QualifiedName.Namespace == part.Element.Namespace)
                            {
                                XmlSchemaElement element = new XmlSchemaElement { Name = name };
                                element.SchemaType = (item.Value as XmlSchemaComplexType);
                                messageElements.Add(part, element);
                                addedParts.Add(part.Name);
                                break;
                            }
                        }
                    }
                }
            }
            // Second pass for parts still unmatched, typically type-based ones. The first message
            // part in the description with the same name and type decides the element.
            if (messageElements.Count < messagePartNames.Count)
            {
                foreach (var part in messagePartNames)
                {
                    bool isWaitingForComplexElement = false;
                    if (!addedParts.Contains(part.Name))
                    {
                        foreach (Message message in description.Messages)
                        {
                            // isWaitingForComplexElement acts as a done flag here: once an element
                            // has been added, later messages are skipped.
                            if (!isWaitingForComplexElement)
                            {
                                foreach (MessagePart thisPart in message.Parts)
                                {
                                    if (thisPart.Name == part.Name &&
                                        thisPart.Type == part.Type)
                                    {
                                        XmlQualifiedName validTypeName = GetValidType(thisPart.Type);
                                        // In a single-part message, the part's complex type is
                                        // checked. If it uses xs:all, the part becomes an element
                                        // of that name whose sequence holds an element of the
                                        // part's type with the same name. Otherwise, and in
                                        // multi-part messages, a plain element typed by the part
                                        // type is used. Example: single part 'order' whose type
                                        // has an xs:all particle becomes element 'order'
                                        // containing element 'order'.
                                        if (message.Parts.Count == 1)
                                        {
                                            bool isChecked = false;
                                            foreach (DictionaryEntry item in _schemaSet.GlobalTypes)
                                            {
                                                if (item.Value is XmlSchemaComplexType && (item.Value as XmlSchemaComplexType).Name == part.Type.Name)
                                                {
                                                    if ((item.Value as XmlSchemaComplexType).QualifiedName.Namespace == part.Type.Namespace)
                                                    {
                                                        XmlSchemaComplexType type = (item.Value as XmlSchemaComplexType);
                                                        if (!(type.Particle is XmlSchemaAll))
                                                            break;
                                                        else
                                                        {
                                                            isChecked = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            if (isChecked)
                                            {

                                                XmlSchemaElement newElementPart = new XmlSchemaElement { Name = thisPart.Name };

                                                XmlSchemaComplexType complexType = new XmlSchemaComplexType();
                                                XmlSchemaSequence sequence = new XmlSchemaSequence();
                                                sequence.Items.Add(new XmlSchemaElement { SchemaTypeName = validTypeName, Name = thisPart.Name });
                                                complexType.Particle = sequence;
                                                newElementPart.SchemaType = complexType;

                                                messageElements.Add(part, newElementPart);
                                                addedParts.Add(part.Name);
                                                isWaitingForComplexElement = true;
                                                break;
                                            }
                                            else
                                            {
                                                messageElements.Add(part, new XmlSchemaElement { SchemaTypeName = validTypeName, Name = thisPart.Name });
                                                addedParts.Add(part.Name);
                                                isWaitingForComplexElement = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            messageElements.Add(part, new XmlSchemaElement { SchemaTypeName = validTypeName, Name = thisPart.Name });
                                            addedParts.Add(part.Name);
                                            isWaitingForComplexElement = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return messageElements;
        }

        /// <summary>
        /// Gets a valid type name
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private XmlQualifiedName GetValidType(XmlQualifiedName typeName)
        {
            // Drops one trailing slash from the namespace: a type in 'urn:shop/' becomes a name in
            // 'urn:shop'. Other names are returned unchanged.
            if (typeName.Namespace.EndsWith("/"))
            {
                return new XmlQualifiedName(typeName.Name, typeName.Namespace.Remove(typeName.Namespace.Length - 1));
            }
            return typeName;
        }

        /// <summary>
        /// CreateType compares original complex types with this name to mark copies of xs:anyType.
        /// </summary>
        private static XmlQualifiedName AnyTypeQualifiedName = new XmlQualifiedName("anyType", DEFAULT_SCHEMA_NS);

        /// <summary>
        /// Local names compared against type and element names; these checks do not look at
        /// namespaces.
        /// </summary>
        private class AnyType
        {
            public const string ANY_TYPE = "anyType";
            public const string ANY_SIMPLE_TYPE = "anySimpleType";
            public const string ANY = "any";
        }

        private void AddWsdlInputOutputElement(XmlSchemaElement currentMain, string name)
        {
            // Gives main an anonymous complex type whose sequence holds one new element named
            // after the WSDL input or output. _wsdlInputOutputElement points at that inner
            // element, so later steps type the inner element instead of main.
            XmlSchemaElement newType = new XmlSchemaElement();
            newType.Name = name;
            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            sequence.Items.Add(newType);
            complexType.Particle = sequence;
            currentMain.SchemaType = complexType;

            _wsdlInputOutputElement = newType;
        }

        private string GetWsdlInputOutputElementName(Operation operation, bool isInput)
        {
            // Uses the name attribute of the operation's input or output, not the name of the
            // message it refers to.
            if (isInput) return operation.Messages.Input.Name;
            return operation.Messages.Output.Name;
        }

        private bool IsWsdlInputOutputElementAdded
        {
            get
            {
                // True once AddWsdlInputOutputElement has created an inner element for the schema
                // being built.
                return _wsdlInputOutputElement != null;
            }
            set
            {
                // The setter ignores the assigned value and always clears the inner element;
                // CreateSchemaForElement assigns false to reset it.
                _wsdlInputOutputElement = null;
            }
        }

        XmlSchemaElement _wsdlInputOutputElement; // this is added if we need to resolve 'strange' schemas

        private XmlSchemaElement WsdlInputOutputElement
        {
            get
            {
                return _wsdlInputOutputElement;
            }
        }

        /// <summary>
        /// Decides whether an output schema gets an extra element level named after the WSDL
        /// output. The early returns list the cases that keep the plain shape.
        /// </summary>
        private bool ShouldAddWsdlInputOutputElement(WSDLService service, Operation operation, bool isInput, Dictionary<MessagePart, XmlSchemaObject> messageElements)
        {
            // on input elements and if no output, it should be not added
            if (isInput) return false;

            // if output and operation name is same => it must be added
            if (operation.Messages.Output == null ||
                String.IsNullOrEmpty(operation.Messages.Output.Name) ||
                operation.Name == operation.Messages.Output.Name ||
                operation.ParameterOrder == null)
                return false;

            // When InspectIfSchemaContainsOnlySimpleElements reports simple content, no extra
            // level is added.
            if (InspectIfSchemaContainsOnlySimpleElements(messageElements.Values.ToList())) return false;

            // Any output part whose name is listed in parameterOrder triggers the extra level.
            // Example: parameterOrder 'a b' and an output part named 'b' give true once the
            // simple-content check above has not ruled it out.
            foreach (var key in messageElements.Keys)
            {
                if (operation.ParameterOrder.Contains(key.Name)) return true;
            }
            return false;
        }

        private bool InspectIfSchemaContainsOnlySimpleElements(List<XmlSchemaObject> messageElements)
        {
            // Returns true at the first part element with an inline simple type. For other
            // elements it inspects the complex type of _currentOperationSchemaObject, not that of
            // the element itself. It returns false if that type's group has a direct child element
            // with an inline complex type. An empty list, or no such child, gives true.
            foreach (var type in messageElements)
            {
                if (type is XmlSchemaElement)
                {
                    if ((type as XmlSchemaElement).SchemaType is XmlSchemaSimpleType) return true;
                    XmlSchemaComplexType complexType = GetComplexType(_currentOperationSchemaObject as XmlSchemaElement) as XmlSchemaComplexType;
                    if (complexType != null)
                    {
                        XmlSchemaGroupBase group = complexType.Particle as XmlSchemaGroupBase;
                        if (group == null)
                            group = complexType.ContentTypeParticle as XmlSchemaGroupBase;

                        if (group != null)
                        {
                            foreach (var item in group.Items)
                            {
                                if (item is XmlSchemaElement && (item as XmlSchemaElement).SchemaType is XmlSchemaComplexType) return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        private XmlSchemaParticle GetParticle(XmlSchemaComplexType type)
        {
            // Returns the particle a complex type uses: its own, or that of its complex content
            // extension or restriction. Simple content or an empty type gives null.
            XmlSchemaParticle retVal = null;

            if (type.Particle != null)
            {
                retVal = type.Particle;
            }
            else if (type.ContentModel != null && type.ContentModel is XmlSchemaComplexContent)
            {
                XmlSchemaComplexContent content = type.ContentModel as XmlSchemaComplexContent;
                XmlSchemaComplexContentExtension extension = content.Content as XmlSchemaComplexContentExtension;
                XmlSchemaComplexContentRestriction restriction = content.Content as XmlSchemaComplexContentRestriction;

                if (extension != null)
                {
                    retVal = extension.Particle;
                }
                if (restriction != null)
                {
                    retVal = restriction.Particle;
                }
            }

            return retVal;
        }

        private bool CheckIfElementNameIsCorrect(bool isInput, Operation operation, Dictionary<MessagePart, XmlSchemaObject> schemaElements)
        {
            // Only input schemas are checked. The first part's element local name must equal the
            // input message's name, or the part must be named 'parameters'. Example: part 'body'
            // with element 'Req' in message 'GetUserIn' gives false; the caller then wraps the
            // body items in an element named after the part's schema element. Expects at least one
            // part.
            MessagePart part = schemaElements.Keys.First();
            if (isInput && operation.Messages.Input.Message.Name != part.Element.Name)
            {
                if (part.Name == "parameters") return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates new XML schema for every element
        /// </summary>
        /// <param name="schemaElement"></param>
        private XmlSchema CreateSchemaForElement(Dictionary<MessagePart, XmlSchemaObject> schemaElements, WSDLService service, Operation operation, bool isInput, GroupContext context)
        {
            // Builds one message schema: a root element named after the operation, holding the
            // SOAP headers and then the body. A single part contributes its type's content;
            // several parts become a sequence with one element per part. The schema is then
            // compiled. Each failed attempt adds more definitions: first the referenced copies and
            // the encoding import, then derived types of the base types the schema uses, then
            // derived types of all base types. The last attempt throws XmlSchemaException.
            _baseTypesToAdd.Clear();
            ServiceDescription serviceDescription = service.ServiceDescription;
            Dictionary<XmlQualifiedName, List<XmlSchemaType>> validatedSchemaElements = new Dictionary<XmlQualifiedName, List<XmlSchemaType>>();

            XmlSchemaComplexType complexType = null;
            XmlSchemaSequence sequence = null;
            // Cleared here, so the GetBaseTypes branch below runs on every call and _baseTypeNames
            // is recomputed from the current schema set.
            _baseTypeNames.Clear();

            XmlSchema schema = new XmlSchema();
            schema.TargetNamespace = ALLADOR_NAMESPACE;
            schema.Namespaces.Add(ALLADOR_NAMESPACE_PREFIX, ALLADOR_NAMESPACE);

            XmlSchemaSet schemaSet = CreateSchemaSet(serviceDescription);
            // Reading the property builds the cached text list from the current schema set on
            // first use; assigning it back keeps that list.
            XmlSchemas = XmlSchemas;
            List<XmlQualifiedName> baseTypeNames = null;
            if (_baseTypeNames.Count == 0)
            {
                baseTypeNames = XmlSchemaHelper.GetBaseTypes(schemaSet);
                _baseTypeNames = baseTypeNames;
            }
            else
                baseTypeNames = _baseTypeNames;

            // Headers are read before the body because they come first in the root's sequence.
            List<XmlSchemaElement> headers = GetOperationHeaders(service, operation, isInput, schemaSet);

            schema.Namespaces.Add(SOAP, SOAP_NS);

            XmlSchemaElement main = new XmlSchemaElement();
            main.Name = operation.Name;
            // Output schemas may get the extra input/output element level. Otherwise main starts
            // without a type, and the reset clears any inner element left over from the previous
            // schema.
            if (ShouldAddWsdlInputOutputElement(service, operation, isInput, schemaElements))
            {
                string name = GetWsdlInputOutputElementName(operation, isInput);
                AddWsdlInputOutputElement(main, name);
            }
            else
            {
                main.SchemaType = complexType;
                IsWsdlInputOutputElementAdded = false;
            }

            // With headers, main gets a complex type whose sequence starts with one element per
            // header; a single-part body is later appended to this same sequence.
            if (headers.Count > 0)
            {
                complexType = new XmlSchemaComplexType();
                sequence = new XmlSchemaSequence();
                main.SchemaType = complexType;
                List<XmlSchemaType> tempFoundBaseTypes = new List<XmlSchemaType>();
                foreach (var header in headers)
                {
                    int amountOfBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(header, _schemaSet, baseTypeNames,
                        new List<XmlQualifiedName>(), out tempFoundBaseTypes);

                    AddOperationHeader(sequence, header, context);

                    // AddDerivedTypes gets the count that FindAndMarkAllBaseTypes returned for
                    // this header. Zero means that only pending base types from extensions are
                    // handled.
                    AddDerivedTypes(validatedSchemaElements, schema, amountOfBaseTypes, context);
                }
            }



            // Single part: its type's content is copied and then either merged into the header
            // sequence or set as the type of main, or of the inner input/output element.
            if (schemaElements.Count == 1)
            {
                // Stored for HasParent and InspectIfSchemaContainsOnlySimpleElements, which
                // inspect the current part while its type is copied.
                _currentOperationSchemaObject = schemaElements.Values.First();
                XmlSchemaObject originalObject = _currentOperationSchemaObject;
                XmlSchemaElement originalElement = originalObject as XmlSchemaElement;
                XmlSchemaType originalSchemaType = originalObject as XmlSchemaType;
                List<XmlSchemaType> foundBaseTypes2 = new List<XmlSchemaType>();
                int amountOfBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(originalObject, _schemaSet, baseTypeNames, new List<XmlQualifiedName>(), out foundBaseTypes2);

                XmlSchemaType parsedElement = null;
                XmlSchemaElement createdNewElement = null;
                // An element is resolved to its inline, compiled or globally named type.
                if (originalSchemaType == null)
                    originalSchemaType = GetComplexType(originalElement);

                if (createdNewElement != null) createdNewElement.SchemaType = originalSchemaType;

                // A complex type other than xs:anyType is copied with its base types resolved, and
                // a single unbounded item in the copy is renamed after the original item's type.
                if (originalSchemaType is XmlSchemaComplexType && !IsAnyTypeElement(originalElement))
                {
                    parsedElement = CreateType<XmlSchemaComplexType>(originalSchemaType, originalSchemaType.QualifiedName, null, null, false, true, context);
                    SubstituteElementName(parsedElement, originalSchemaType);
                }
                else if (originalSchemaType is XmlSchemaSimpleType)
                {
                    // A simple type is copied and made anonymous so it can sit inline.
                    parsedElement = CreateType<XmlSchemaSimpleType>(originalSchemaType, originalSchemaType.QualifiedName, null, null, false, true, context) as XmlSchemaSimpleType;
                    (parsedElement as XmlSchemaSimpleType).Name = null;
                }
                else if (originalSchemaType == null)
                {
                    // No resolvable type: a type name outside the XML Schema namespace becomes a
                    // simple type copy named after it. A name in the XML Schema namespace gives
                    // main a complex type with a sequence built from the parts.
                    if (originalElement.SchemaTypeName.Namespace != DEFAULT_SCHEMA_NS)
                    {
                        parsedElement = CreateType<XmlSchemaSimpleType>(originalElement.SchemaType, originalElement.SchemaTypeName, null, null, false, true, context);
                    }
                    else // else if default schema (anyType)
                    {
                        parsedElement = new XmlSchemaComplexType();
                        (parsedElement as XmlSchemaComplexType).Particle = CreateSequenceFromMessageParts(schemaElements, context);
                    }
                }

                // With headers, the body content is added to the header sequence.
                if (sequence != null)
                {
                    if (parsedElement != null)
                    {
                        XmlSchemaComplexType parsedComplexType = parsedElement as XmlSchemaComplexType;
                        if (parsedComplexType != null && !parsedComplexType.IsAbstract)
                        {
                            XmlSchemaParticle particle = GetParticle(parsedComplexType);
                            if (particle != null)
                            {
                                XmlSchemaGroupBase particleGroup = particle as XmlSchemaGroupBase;
                                if (particleGroup != null)
                                {
                                    // When the input element's name does not fit (see
                                    // CheckIfElementNameIsCorrect), the copied items are wrapped
                                    // in a new element named after the part's schema element;
                                    // otherwise they are added to the sequence directly.
                                    if (!CheckIfElementNameIsCorrect(isInput, operation, schemaElements))
                                    {
                                        XmlSchemaElement createdElement = new XmlSchemaElement();
                                        createdElement.Name = (_currentOperationSchemaObject as XmlSchemaElement).Name;
                                        XmlSchemaComplexType ct = new XmlSchemaComplexType();
                                        XmlSchemaSequence body = new XmlSchemaSequence();
                                        foreach (var it in particleGroup.Items)
                                        {
                                            body.Items.Add(it);
                                        }
                                        ct.Particle = body;
                                        createdElement.SchemaType = ct;
                                        sequence.Items.Add(createdElement);
                                    }
                                    else
                                    {
                                        foreach (var it in particleGroup.Items)
                                        {
                                            sequence.Items.Add(it);
                                        }
                                    }
                                }
                                else
                                {
                                    // A particle that is not a group, such as a single element, is
                                    // appended as it is.
                                    sequence.Items.Add(particle);
                                }
                            }
                        }
                        else
                        {
                            // special case -> void wsdl
                            XmlSchemaElement createdElement = new XmlSchemaElement();
                            // The part becomes one element that keeps the original name and
                            // annotation. If the original type is a base type, the element refers
                            // to it in the target namespace. XML Schema and encoding types are
                            // referenced by their own name, any other copy goes inline, and
                            // anyType elements get a marked xs:anyType.
                            createdElement.Name = originalElement.Name;
                            createdElement.Annotation = originalElement.Annotation;
                            if (!IsAnyTypeElement(originalElement))
                            {
                                if (_baseTypeNames.Contains(originalElement.SchemaTypeName))
                                {
                                    createdElement.SchemaTypeName = new XmlQualifiedName(originalElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                                    createdElement.Annotation = originalElement.Annotation;
                                    createdElement.SchemaType = null;
                                }
                                else if (parsedElement.QualifiedName.Namespace == DEFAULT_SCHEMA_NS ||
                                         parsedElement.QualifiedName.Namespace == ENCODING_NS)
                                {
                                    createdElement.SchemaTypeName = parsedElement.QualifiedName;
                                }
                                else
                                {
                                    createdElement.SchemaType = parsedElement;
                                }
                            }
                            else
                            {
                                createdElement.SchemaTypeName = new XmlQualifiedName("anyType", DEFAULT_SCHEMA_NS);
                                XmlSchemaHelper.MarkAnyType(createdElement);
                            }

                            sequence.Items.Add(createdElement);
                        }
                    }
                }
                else
                {
                    if (createdNewElement != null) parsedElement = IncludeRoot(createdNewElement, parsedElement);
                    if (parsedElement != null)
                    {
                        // Without headers, the copy becomes the type of main or, when present, of
                        // the inner input/output element. XML Schema and encoding types are
                        // referenced by name. An empty complex copy of a named type is referenced
                        // by name in the target namespace. Anything else goes inline and
                        // anonymous.
                        if (parsedElement.QualifiedName.Namespace == DEFAULT_SCHEMA_NS ||
                            parsedElement.QualifiedName.Namespace == ENCODING_NS)
                        {
                            if (IsWsdlInputOutputElementAdded)
                            {
                                WsdlInputOutputElement.SchemaTypeName = parsedElement.QualifiedName;
                            }
                            else
                            {
                                main.SchemaTypeName = parsedElement.QualifiedName;

                            }
                        }
                        else if (parsedElement is XmlSchemaComplexType &&
                                 (parsedElement as XmlSchemaComplexType).ContentModel == null &&
                                 (parsedElement as XmlSchemaComplexType).Particle == null &&
                                 !originalElement.SchemaTypeName.IsEmpty)
                        {
                            // Example: element 'ping' of type 'tns:Empty', where Empty has neither
                            // particle nor content model, gives main the type 'Empty' in the
                            // target namespace. The copy, renamed 'Empty', is stored in
                            // _referencedTypes and enters the schema only after the first compile
                            // fails, which it does while the reference has no definition.
                            var typeRefName =
                                new XmlQualifiedName(originalElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);

                            if (!_referencedTypes.ContainsKey(typeRefName))
                            {
                                parsedElement.Name = originalElement.SchemaTypeName.Name;
                                _referencedTypes.Add(typeRefName, parsedElement);
                            }

                            if (IsWsdlInputOutputElementAdded)
                            {
                                WsdlInputOutputElement.SchemaTypeName = typeRefName;
                            }
                            else
                            {
                                main.SchemaTypeName = typeRefName;
                            }

                            // The original element's annotation goes with the reference.
                            if (originalElement.Annotation != null)
                            {
                                if (IsWsdlInputOutputElementAdded)
                                {
                                    WsdlInputOutputElement.Annotation = originalElement.Annotation;
                                }
                                else
                                {
                                    main.Annotation = originalElement.Annotation;
                                }
                            }
                        }
                        else
                        {
                            if (IsWsdlInputOutputElementAdded)
                            {
                                WsdlInputOutputElement.SchemaType = parsedElement;
                            }
                            else
                            {
                                main.SchemaType = parsedElement;
                            }

                            if (IsWsdlInputOutputElementAdded)
                            {
                                if (WsdlInputOutputElement.SchemaType != null)
                                {
                                    // Names are cleared because a type placed inline under an
                                    // element must be anonymous.
                                    WsdlInputOutputElement.SchemaType.Name = null;
                                }
                            }
                            else
                            {
                                if (main.SchemaType != null)
                                {
                                    main.SchemaType.Name = null;
                                }
                            }
                        }
                    }
                }

                // complexType is non-null only when headers were added; the sequence is attached
                // to it here, after the body items.
                if (complexType != null)
                {
                    complexType.Particle = sequence;
                }

                schema.Items.Add(main);

                // Derived types for the single part, using the count from its base type search.
                AddDerivedTypes(validatedSchemaElements, schema, amountOfBaseTypes, context);
            }
            else
            {
                // need to include all messages
                complexType = new XmlSchemaComplexType();
                // Several parts, or none: main gets a sequence with one element per part, so a
                // message without parts yields an empty sequence.
                complexType.Particle = CreateSequenceFromMessageParts(schemaElements, context);

                main.SchemaType = complexType;
                schema.Items.Add(main);
                int mainSequenceAmountOfBaseTypes = 0;
                List<XmlSchemaType> tmpFoundBaseTypes = new List<XmlSchemaType>(); // this will be ignored, everything added in case of all elements
                List<XmlSchemaType> tmpAllFoundBaseTypes = new List<XmlSchemaType>(); // this is collection of all found base types

                // Each part's base types are searched with a new choice counter, and
                // AddDerivedTypes runs for each part with that part's count.
                foreach (XmlSchemaObject schemaItem in schemaElements.Values)
                {
                    _currentOperationSchemaObject = schemaItem;
                    mainSequenceAmountOfBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(schemaItem, _schemaSet, baseTypeNames, new List<XmlQualifiedName>(), out tmpFoundBaseTypes);
                    // there must be only base type foundTypes, so no errors should occur
                    context = new GroupContext();
                    AddDerivedTypes(validatedSchemaElements, schema, mainSequenceAmountOfBaseTypes, context);

                    if (mainSequenceAmountOfBaseTypes > 0 && !DerivedTypesAdded(tmpAllFoundBaseTypes, tmpFoundBaseTypes))
                    {
                        tmpAllFoundBaseTypes.AddRange(tmpFoundBaseTypes);
                    }
                }
            }



            // A source schema that imports the SOAP encoding namespace without a location makes
            // the generated schema import that namespace, with the namespace text as location. The
            // import without a location is removed from the source schema, which changes the
            // description for later operations.
            foreach (XmlSchema item in serviceDescription.Types.Schemas)
            {
                XmlSchemaImport import = null;
                foreach (XmlSchemaObject includedObject in item.Includes)
                {
                    if (includedObject is XmlSchemaImport)
                    {
                        XmlSchemaImport includedItem = includedObject as XmlSchemaImport;
                        if (includedItem.Namespace == ENCODING_NS &&
                            String.IsNullOrEmpty(includedItem.SchemaLocation))
                        {
                            import = includedItem;
                            schema.Includes.Add(new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS });
                        }
                    }
                }
                if (import != null) item.Includes.Remove(import);
            }

            //Reprosessing schema, this feature enables us to strip away unnecessary types
            XmlSchemaSet schemaSetToProcess = new XmlSchemaSet(); schemaSetToProcess.Add(schema);

            // First compile attempt, without throwing. It fails, for example, while the schema
            // refers to a copy held only in _referencedTypes.
            var exceptionThrown = !trySchemaCompile(schemaSetToProcess, schema, false);


            foreach (XmlSchema setSchema in schemaSetToProcess.Schemas())
            {
                StringBuilder builder = new StringBuilder();
                using (System.IO.StringWriter writer = new System.IO.StringWriter(builder))
                {
                    setSchema.Write(writer);
                }
                string st = builder.ToString();
            }



            // First retry: each referenced copy is added unless a type of that name is already
            // there. An encoding import is also added when one of these copies, or an earlier
            // step, needs that namespace.
            if (exceptionThrown)
            {
                foreach (var refElement in _referencedTypes)
                {
                    AddIfNotPresent(refElement.Value, schema);
                }

                foreach (var refElement in _referencedTypes)
                {
                    if (ContainsTypeFromEncodingNs(refElement.Value))
                        _encodingMustBeAdded = true;
                }

                if (_encodingMustBeAdded)
                {
                    if (!EncodingNamespaceAdded(schema))
                    {
                        schema.Includes.Add(new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS });
                    }
                    _encodingMustBeAdded = false;
                }

                exceptionThrown = !trySchemaCompile(schemaSetToProcess, schema, false);


                foreach (XmlSchema setSchema in schemaSetToProcess.Schemas())
                {
                    StringBuilder builder = new StringBuilder();
                    using (System.IO.StringWriter writer = new System.IO.StringWriter(builder))
                    {
                        setSchema.Write(writer);
                    }
                    string st = builder.ToString();
                }

            }


            // Second retry: derived copies of the base types the schema uses are added. If
            // compiling still fails, derived copies of every base type in the set are added, and
            // the final compile throws on failure.
            if (exceptionThrown)
            {
                var baseTypess = XmlSchemaHelper.GetBaseTypes(_schemaSet);

                foreach (var type in XmlSchemaHelper.GetBaseTypesUsedBySchema(_schemaSet, schema, baseTypess))
                {
                    var derivedSchemaType = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                    if (derivedSchemaType != null)
                        AddIfNotPresent(derivedSchemaType, schema);
                }

                exceptionThrown = !trySchemaCompile(schemaSetToProcess, schema, false);


                foreach (XmlSchema setSchema in schemaSetToProcess.Schemas())
                {
                    StringBuilder builder = new StringBuilder();
                    using (System.IO.StringWriter writer = new System.IO.StringWriter(builder))
                    {
                        setSchema.Write(writer);
                    }
                    string st = builder.ToString();
                }


                if (exceptionThrown)
                {
                    foreach (var type in XmlSchemaHelper.GetBaseTypes(_schemaSet))
                    {
                        var derivedSchemaType = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                        if (derivedSchemaType != null)
                            AddIfNotPresent(derivedSchemaType, schema);
                    }

                    foreach (XmlSchema setSchema in schemaSetToProcess.Schemas())
                    {
                        StringBuilder builder = new StringBuilder();
                        using (System.IO.StringWriter writer = new System.IO.StringWriter(builder))
                        {
                            setSchema.Write(writer);
                        }
                        string st = builder.ToString();
                    }

                    exceptionThrown = !trySchemaCompile(schemaSetToProcess, schema, true);
                }
            }

            return schema;
        }


        /// <summary>
        /// Tries to compile schema.
        /// </summary>
        /// <param name="createdSchemaSet"></param>
        /// <param name="schema"></param>
        /// <param name="throwIfFail"></param>
        /// <returns></returns>
        private bool trySchemaCompile(XmlSchemaSet createdSchemaSet, XmlSchema schema, bool throwIfFail)
        {
            // Reloads the edited schema into the set, marks any-typed items through
            // XmlSchemaHelper, turns off the Unique Particle Attribution check and compiles.
            // Returns whether compiling succeeded; with throwIfFail, a schema error is rethrown
            // instead.
            bool success = false;
            createdSchemaSet.Reprocess(schema);
            XmlSchemaHelper.FindAndMarkAllAnyTypes(createdSchemaSet);
            createdSchemaSet.CompilationSettings.EnableUpaCheck = false;
            try
            {
                createdSchemaSet.Compile();
                success = true;
            }
            catch (XmlSchemaException ex)
            {
                if (throwIfFail)
                    throw ex;
            }

            return success;
        }
        /// <summary>
        /// Checks if base encoding schema is added to the schema set
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private bool EncodingNamespaceAdded(XmlSchema schema)
        {
            // True once an import of the SOAP encoding namespace is found, with or without a
            // location; other includes are skipped.
            bool added = false;
            foreach (XmlSchemaObject obj in schema.Includes)
            {
                if (obj is XmlSchemaImport)
                {
                    added = (obj as XmlSchemaImport).Namespace == ENCODING_NS;
                    if (added) break;
                }
            }

            return added;
        }

        private XmlSchemaType IncludeRoot(XmlSchemaElement root, XmlSchemaType type)
        {
            // Sets the type on root and returns a new anonymous complex type whose sequence holds
            // only root.
            root.SchemaType = type;
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            sequence.Items.Add(root);
            complexType.Particle = sequence;
            return complexType;
        }

        private bool IsAdditionalElementNeeded(XmlSchemaElement xmlSchemaElement)
        {
            // True when the element's type is complex and has a group particle with more than one
            // item.
            bool isNeeded = false;
            XmlSchemaComplexType complexType = GetComplexType(xmlSchemaElement) as XmlSchemaComplexType;
            if (complexType != null)
            {
                XmlSchemaGroupBase groupBase = complexType.Particle as XmlSchemaGroupBase;
                if (groupBase != null)
                {
                    if (groupBase.Items.Count > 1) isNeeded = true;
                }
            }
            return isNeeded;
        }

        private XmlSchemaType GetComplexType(XmlSchemaElement element)
        {
            // Returns a type of any kind, simple ones included: the inline SchemaType, else the
            // compiled ElementSchemaType, else the global type named by SchemaTypeName in
            // _schemaSet. Null when none applies.
            XmlSchemaType schemaType = null;
            if (element.SchemaType != null)
            {
                schemaType = element.SchemaType;
            }
            else if (element.ElementSchemaType != null)
            {
                schemaType = element.ElementSchemaType;
            }
            else if (element.SchemaTypeName != XmlQualifiedName.Empty)
            {
                schemaType = _schemaSet.GlobalTypes[element.SchemaTypeName] as XmlSchemaType;
            }

            return schemaType;
        }

        /// <summary>
        /// Substitutes element name when message is contained in single element
        /// </summary>
        /// <param name="createdType"></param>
        /// <param name="xmlSchemaType"></param>
        private void SubstituteElementName(XmlSchemaType createdType, XmlSchemaType xmlSchemaType)
        {
            // Acts only when the copied type's group holds exactly one element whose maxOccurs
            // text is 'unbounded'. If that element's inline complex type holds a single item, that
            // inner element is renamed instead. The new name is the type name of the original
            // type's single element, or the name of its inline type. Example: an array type with
            // one unbounded 'item' of type 'tns:Product' ends up with the element named 'Product'.
            XmlSchemaComplexType complexCreatedType = createdType as XmlSchemaComplexType;
            XmlSchemaElement originalElementToChange = GetOriginalElementToChange(xmlSchemaType);
            var createdTypeGroup = complexCreatedType.Particle as XmlSchemaGroupBase ?? complexCreatedType.ContentTypeParticle as XmlSchemaGroupBase;
            if (createdTypeGroup != null)
                if (createdTypeGroup.Items.Count == 1)
                {
                    XmlSchemaElement elementToCheck = createdTypeGroup.Items[0] as XmlSchemaElement;
                    if (elementToCheck != null && elementToCheck.MaxOccursString == "unbounded")
                    {
                        var itemComplexType = elementToCheck.SchemaType as XmlSchemaComplexType;
                        if (itemComplexType != null && ((itemComplexType.Particle as XmlSchemaGroupBase).Items.Count == 1))
                        {
                            XmlSchemaElement innerElement = ((itemComplexType.Particle as XmlSchemaGroupBase).Items[0] as XmlSchemaElement);
                            if (innerElement != null)
                                elementToCheck = innerElement;
                        }
                        if (elementToCheck != null && originalElementToChange != null)
                        {
                            string typeName = originalElementToChange.SchemaTypeName.Name;
                            if (String.IsNullOrEmpty(typeName))
                                typeName = originalElementToChange.SchemaType.Name;

                            if (!String.IsNullOrEmpty(typeName))
                                elementToCheck.Name = typeName;
                        }
                    }
                }
        }

        private XmlSchemaElement GetOriginalElementToChange(XmlSchemaType xmlSchemaType)
        {
            // Returns the only element of a complex type's group, or null when there is no group
            // or it holds more than one item.
            XmlSchemaElement elementToChange = null;
            XmlSchemaComplexType complexType = xmlSchemaType as XmlSchemaComplexType;
            var ret = complexType.Particle as XmlSchemaGroupBase ?? complexType.ContentTypeParticle as XmlSchemaGroupBase;
            if (ret != null)
                if (ret.Items.Count == 1)
                {
                    elementToChange = ret.Items[0] as XmlSchemaElement;
                }
            return elementToChange;
        }

        private bool DerivedTypesAdded(List<XmlSchemaType> allFoundBaseTypes, List<XmlSchemaType> foundBaseTypes)
        {
            // True when any newly found type shares a name with one already collected.
            foreach (var type in foundBaseTypes)
            {
                var item = allFoundBaseTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                if (item != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates XML schema sequence for multiple elements
        /// </summary>
        /// <param name="schemaObjects">Schema elements</param>
        /// <returns>Sequence for multiple elements</returns>
        internal XmlSchemaSequence CreateSequenceFromMessageParts(Dictionary<MessagePart, XmlSchemaObject> schemaObjects, GroupContext context)
        {
            // Builds one element per part, in dictionary order, named after the part's schema
            // element. Its type is a copy of a complex type, a marked xs:anyType for any-typed
            // elements, a target-namespace reference for base types, or a simple type copy
            // otherwise. An element whose name is already in the sequence is skipped; two parts
            // whose elements are both named 'id' give one element.
            XmlSchemaSequence retSequence = new XmlSchemaSequence();

            List<string> addedItems = new List<string>();

            List<XmlSchemaType> allFoundBaseTypes = new List<XmlSchemaType>();
            foreach (var keyValuePair in schemaObjects)
            {
                // A new choice counter per part, so each part's wrapper names start again at
                // ChoiceItems.
                context = new GroupContext();
                XmlSchemaElement originalSchemaType = keyValuePair.Value as XmlSchemaElement;

                List<XmlSchemaType> tmpFoundTypes = new List<XmlSchemaType>();
                int amountOfBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(originalSchemaType, _schemaSet, _baseTypeNames, new List<XmlQualifiedName>(), out tmpFoundTypes);

                // Parts must map to schema elements; other schema objects, such as types, stop the
                // build with NotSupportedException.
                if (originalSchemaType == null)
                    throw new NotSupportedException("WSDL error: Message parts must be represented by XmlSchemaElements in schema.");

                string elementName = keyValuePair.Key.Name;
                // bug -> there should be element created, but message part isn't with same name
                if (originalSchemaType.Name != elementName) elementName = originalSchemaType.Name;

                XmlSchemaElement createdElement = new XmlSchemaElement { Name = elementName };
                if (HasComplexType(originalSchemaType) && !IsAnyTypeElement(originalSchemaType))
                {
                    // The resolved type is written onto the source element itself, so
                    // CreateComplexTypeSequenceElement finds it in SchemaType.
                    originalSchemaType.SchemaType = GetComplexType(originalSchemaType);
                    CreateComplexTypeSequenceElement(new List<XmlSchemaType>(), new List<XmlSchemaElement>(), originalSchemaType, createdElement, true, context);
                }
                else if (IsAnyTypeElement(originalSchemaType))
                {
                    createdElement.SchemaTypeName = new XmlQualifiedName("anyType", "http://www.w3.org/2001/XMLSchema");
                    XmlSchemaHelper.MarkAnyType(createdElement);
                }
                else if (_baseTypeNames.Contains(originalSchemaType.SchemaTypeName))
                {
                    createdElement.Annotation = originalSchemaType.Annotation;
                    createdElement.SchemaTypeName = new XmlQualifiedName(originalSchemaType.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                    createdElement.SchemaType = null;
                }
                else
                {
                    CreateSimpleTypeSequenceElement(originalSchemaType, originalSchemaType, createdElement, context);
                }

                if (!addedItems.Contains(createdElement.Name))
                {
                    retSequence.Items.Add(createdElement);
                    addedItems.Add(createdElement.Name);
                }
            }

            return retSequence;
        }

        private bool HasComplexType(XmlSchemaElement elem)
        {
            // Null or untyped elements count as not complex. An inline or compiled type decides
            // first; otherwise the type named by SchemaTypeName is looked up in _schemaSet.
            if (elem == null)
                return false;

            XmlSchemaElement element = elem as XmlSchemaElement;
            if (element.SchemaType != null || element.ElementSchemaType != null)
                return element.SchemaType is XmlSchemaComplexType || element.ElementSchemaType is XmlSchemaComplexType;
            else if (!element.SchemaTypeName.IsEmpty)
                return _schemaSet.GlobalTypes[element.SchemaTypeName] is XmlSchemaComplexType;

            return false;
        }

        /// <summary>
        /// Sieves existing types, same types must be added only once
        /// </summary>
        /// <param name="derivedTypes"></param>
        /// <param name="allDerivedTypes"></param>
        /// <returns></returns>
        private List<XmlSchemaType> SieveExistingTypes(List<XmlSchemaType> derivedTypes, Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes)
        {
            // Drops each candidate whose name already appears in any list of allDerivedTypes, then
            // keeps one type per name. Example: candidates A, B and C, with B already listed under
            // another base, give A and C.
            List<XmlSchemaType> sievedTypes = new List<XmlSchemaType>();

            foreach (XmlSchemaType type in derivedTypes)
            {
                bool canItBeAdded = true;
                foreach (var listItem in allDerivedTypes)
                {
                    if (listItem.Value.FirstOrDefault(t1 => t1.Name == type.Name) != null)
                    {
                        canItBeAdded = false;
                    }
                }
                if (canItBeAdded)
                    sievedTypes.Add(type);
            }

            sievedTypes = EnsureSingleInstances(sievedTypes);

            return sievedTypes;
        }

        private bool CollectionContainsTypeOfName(string typeName, List<XmlSchemaType> types)
        {
            bool containsType = false;

            foreach (var type in types)
            {
                if (type.Name == typeName)
                    containsType = true;
            }

            return containsType;
        }

        private List<XmlSchemaType> EnsureSingleInstances(List<XmlSchemaType> sievedTypes)
        {
            // Keeps the first type of each name and removes the later ones: [A1, B, A2, A3] by
            // name gives [A1, B]. Unnamed types share a null name, so only the first of them stays
            // as well.
            List<XmlSchemaType> typesToRemove = new List<XmlSchemaType>();

            foreach (var type in sievedTypes)
            {
                List<XmlSchemaType> typesNamesCount = sievedTypes.FindAll(c1 => c1.Name == type.Name);
                if (typesNamesCount.Count > 1)
                {
                    for (int i = 1; i < typesNamesCount.Count; i++)
                    {
                        typesToRemove.Add(typesNamesCount[i]);
                    }
                }
            }

            foreach (var item in typesToRemove)
                sievedTypes.Remove(item);

            return sievedTypes;
        }

        private void RemoveFromAddtional(XmlSchemaType type, Dictionary<XmlQualifiedName, List<XmlSchemaType>> additionalDerivedTypes)
        {
            // Removes the type object, compared by reference, from each list that holds it.
            foreach (var item in additionalDerivedTypes)
            {
                if (item.Value.Contains(type))
                {
                    item.Value.Remove(type);
                }

            }
        }

        private void AddDerivedTypes(Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes, XmlSchema schema, int amountOfBaseTypes, GroupContext context)
        {
            // The derived copies are filled once per GetSchema; while none exist, the fill is
            // tried again on each call.
            if (_derivedTypes.Count == 0)
                FillDerivedTypes(allDerivedTypes, context);

            // Definitions for base types that copied extensions refer to are added first, for each
            // one that no derived copy covers.
            AddInlineExtendedTypes(schema);

            // The search found no base types, but copies extend some. If derived copies exist, the
            // schema gets the copies named like each pending type and like each base type in the
            // set. Otherwise it gets fresh copies of the pending global types.
            if (amountOfBaseTypes == 0 && _baseTypesToAdd.Count > 0)
            {
                if (_derivedTypes.Count > 0)
                {
                    foreach (var type in _baseTypesToAdd)
                    {
                        var newType = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                        if (newType != null)
                            AddIfNotPresent(newType, schema);
                    }

                    foreach (var type in XmlSchemaHelper.GetBaseTypes(_schemaSet))
                    {
                        var newType = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                        if (newType != null)
                            AddIfNotPresent(newType, schema);
                    }
                }
                else
                {
                    foreach (var type in _baseTypesToAdd)
                    {
                        XmlSchemaType baseType = GetBaseType(type.Name);
                        if (baseType is XmlSchemaSimpleType)
                        {
                            AddIfNotPresent(CreateType<XmlSchemaSimpleType>(baseType, baseType.QualifiedName,
                                                                        new List<XmlSchemaType>(),
                                                                        new List<XmlSchemaElement>(), false, true, null), schema);
                        }
                        else if (baseType is XmlSchemaComplexType)
                        {
                            AddIfNotPresent(CreateType<XmlSchemaComplexType>(baseType, baseType.QualifiedName,
                                                                         new List<XmlSchemaType>(),
                                                                         new List<XmlSchemaElement>(), false, true, null), schema);
                        }
                    }
                }
                return;
            }

            // No base types found and none pending: nothing more to add.
            if (amountOfBaseTypes == 0)
                return;

            // Base types were found, so each derived copy goes into the schema; AddIfNotPresent
            // skips names already there.
            if (_derivedTypes.Count > 0)
            {
                foreach (var derivedType in _derivedTypes)
                {
                    AddIfNotPresent(derivedType, schema);
                }
            }
        }
        /// <summary>
        /// If type is a base type, they can be inlined e.g. simpleType UUID can be inlined with string type
        /// </summary>
        /// <param name="schema"></param>
        private void AddInlineExtendedTypes(XmlSchema schema)
        {
            // For each pending base type without a derived copy, the global type of the same local
            // name is copied with the caching builder, named, and marked as a base type through
            // XmlSchemaHelper. It is then added unless the schema already has a type of that name.
            XmlSchemaType newType = null;
            foreach (XmlQualifiedName type in _baseTypesToAdd)
            {
                if (_derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name) == null)
                {
                    var originalType = GetOriginalType(type);

                    if (originalType != null)
                    {
                        if (originalType is XmlSchemaSimpleType)
                        {
                            newType = CreateTypeWithAsLittleEffortAsPossible<XmlSchemaSimpleType>(originalType, originalType.QualifiedName, null, null, false, false) as XmlSchemaSimpleType;
                        }
                        else
                        {
                            newType = CreateTypeWithAsLittleEffortAsPossible<XmlSchemaComplexType>(originalType, originalType.QualifiedName, null, null, false, false) as
                          XmlSchemaComplexType;
                        }

                        if (!originalType.QualifiedName.IsEmpty)
                            newType.Name = originalType.QualifiedName.Name; XmlSchemaHelper.MarkBaseType(newType);

                        AddIfNotPresent(newType, schema);
                    }
                }
            }
        }

        /// <summary>
        /// Gets base type
        /// </summary>
        /// <param name="qualifiedName"></param>
        /// <returns></returns>
        private XmlSchemaType GetOriginalType(XmlQualifiedName qualifiedName)
        {
            XmlSchemaType type = null;

            // First global type with the same local name; namespaces are not compared.
            foreach (DictionaryEntry item in _schemaSet.GlobalTypes)
            {
                type = item.Value as XmlSchemaType;
                if (type != null && type.Name == qualifiedName.Name) return type;
            }
            return null;
        }


        private XmlSchemaType GetBaseType(string name)
        {
            // Same lookup by local name as GetOriginalType, over the values of the global type
            // table.
            foreach (XmlSchemaType type in _schemaSet.GlobalTypes.Values)
            {
                if (type.QualifiedName.Name == name) return type;
            }
            return null;
        }

        /// <summary>
        /// Fills all derived types
        /// </summary>
        /// <param name="allDerivedTypes"></param>
        private void FillDerivedTypes(Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes, GroupContext context)
        {
            // Three passes. First, collect the derived types of each base type, keeping the first
            // list stored for a base name and dropping names already listed. Second, mark base and
            // any types through XmlSchemaHelper for each derived type. Third, strip each derived
            // type's constraints, name it after its qualified name, and store a cached copy in
            // _derivedTypes.
            List<XmlQualifiedName> baseTypes = XmlSchemaHelper.GetBaseTypes(_schemaSet);
            foreach (XmlQualifiedName item in baseTypes)
            {
                List<XmlSchemaType> list = XmlSchemaHelper.GetDerivedTypesFor(item, _schemaSet);
                // remove all types that are already processed
                list = SieveExistingTypes(list, allDerivedTypes);
                if (!allDerivedTypes.ContainsKey(item))
                    allDerivedTypes.Add(item, list);
            }

            List<XmlSchemaType> tmpFoundBaseTypes = new List<XmlSchemaType>();

            foreach (var derivedType in allDerivedTypes)
            {
                XmlSchemaElement tmpElement = new XmlSchemaElement() { Name = derivedType.Key.Name };
                foreach (var type in derivedType.Value)
                {
                    // A temporary element named after the base type carries each derived type for
                    // the marking helper.
                    tmpElement.SchemaType = type;
                    XmlSchemaHelper.FindAndMarkAllBaseTypes(tmpElement, _schemaSet, baseTypes, new List<XmlQualifiedName>(), out tmpFoundBaseTypes);
                    XmlSchemaHelper.FindAndMarkAllAnyTypes(_schemaSet);
                }
            }

            foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> validItem in allDerivedTypes)
            {
                List<XmlSchemaType> derivedTypes = validItem.Value;
                XmlQualifiedName name = validItem.Key;
                foreach (XmlSchemaType newItem in derivedTypes)
                {
                    // RemoveConstaints and the name assignment change the type objects inside
                    // _schemaSet itself, and that set is reused for later operations of the same
                    // description.
                    RemoveConstaints(newItem, null);
                    newItem.Name = newItem.QualifiedName.Name;
                    if (newItem is XmlSchemaSimpleType)
                    {
                        XmlSchemaSimpleType simpleType = CreateTypeWithAsLittleEffortAsPossible<XmlSchemaSimpleType>(newItem, newItem.QualifiedName, null, null, false, false) as
                            XmlSchemaSimpleType;
                        if (!newItem.QualifiedName.IsEmpty)
                            simpleType.Name = newItem.QualifiedName.Name;
                        _derivedTypes.Add(simpleType);
                    }
                    else
                    {
                        XmlSchemaComplexType complexType = CreateTypeWithAsLittleEffortAsPossible<XmlSchemaComplexType>(newItem, newItem.QualifiedName, null, null, false, false) as
                            XmlSchemaComplexType;
                        if (!newItem.QualifiedName.IsEmpty)
                            complexType.Name = newItem.QualifiedName.Name;
                        _derivedTypes.Add(complexType);
                    }
                }
            }
        }

        /// <summary>
        /// Adds item to the xml schems if it wasn't added before
        /// </summary>
        /// <param name="typeToAdd"></param>
        /// <param name="schema"></param>
        private void AddIfNotPresent(XmlSchemaType typeToAdd, XmlSchema schema)
        {
            // Only type items are compared by name; an element with the same name does not count.
            // Adding type 'Order' twice leaves one definition.
            bool isAdded = false;
            foreach (XmlSchemaObject item in schema.Items)
            {
                XmlSchemaType type = item as XmlSchemaType;
                if (type != null && type.Name == typeToAdd.Name)
                {
                    isAdded = true;
                }
            }

            if (!isAdded)
                schema.Items.Add(typeToAdd);
        }

        /// <summary>
        /// Retrieves operation header from soap and adds it to main sequence
        /// </summary>
        /// <param name="mainSequence"></param>
        /// <param name="operationHeader"></param>
        private void AddOperationHeader(XmlSchemaSequence mainSequence, XmlSchemaElement operationHeader, GroupContext context)
        {
            // The header becomes an element of the same name. A simple header type is copied and
            // referenced by the copy's qualified name; a complex one is copied inline. Without an
            // inline type the element stays untyped, which XML Schema treats as xs:anyType.
            XmlSchemaElement headerElement = new XmlSchemaElement { Name = operationHeader.Name };
            if (operationHeader.SchemaType is XmlSchemaSimpleType)
            {
                XmlSchemaType createdTypeName = CreateType<XmlSchemaSimpleType>(operationHeader.SchemaType, operationHeader.SchemaTypeName, null, null, false, true, context);
                if (headerElement.SchemaType != null)
                    headerElement.SchemaType = createdTypeName;
                else
                    headerElement.SchemaTypeName = createdTypeName.QualifiedName;
            }
            else if (operationHeader.SchemaType is XmlSchemaComplexType)
            {
                headerElement.SchemaType = CreateType<XmlSchemaComplexType>(operationHeader.SchemaType, operationHeader.SchemaTypeName, null, null, false, true, context);
            }
            mainSequence.Items.Add(headerElement);
        }

        /// <summary>
        /// Creates Xml schema set from service description parts
        /// </summary>
        /// <param name="serviceDescription">WSDL service description</param>
        /// <returns>Complete schema set</returns>
        private XmlSchemaSet CreateSchemaSet(ServiceDescription serviceDescription)
        {
            XmlSchemaSet xmlSchemaSet;

            // Built once per description object and reused while that same object is passed; a
            // different description replaces the cache.
            if (_schemaSet != null && _schemaSetDescription == serviceDescription)
            {
                xmlSchemaSet = _schemaSet;
            }
            else
            {
                xmlSchemaSet = new XmlSchemaSet();
                foreach (XmlSchema schema in serviceDescription.Types.Schemas)
                {
                    // Each inline schema is compiled on its own with the empty handler, which
                    // receives errors instead of having them thrown, before RepairSchema edits it.
                    schema.Compile(schemaSet_ValidationEventHandler);
                    RepairSchema(schema);
                    xmlSchemaSet.Add(schema);
                }
                foreach (XmlSchema schema in _importedSchemas)
                {
                    // Imported and included schemas are added only when no schema with the same
                    // target namespace is in the set yet.
                    if (!ContainsSchema(xmlSchemaSet, schema))
                    {
                        RepairSchema(schema);
                        xmlSchemaSet.Add(schema);
                    }
                }
                // Cached before compiling, so a set that fails to compile is still reused for this
                // description.
                _schemaSet = xmlSchemaSet;
                _schemaSetDescription = serviceDescription;
                try
                {
                    xmlSchemaSet.ValidationEventHandler += schemaSet_ValidationEventHandler;
                    // UPA checking is off; compile errors go to the empty handler or are caught,
                    // so lookups continue on whatever the set holds.
                    xmlSchemaSet.CompilationSettings = new XmlSchemaCompilationSettings { EnableUpaCheck = false };
                    xmlSchemaSet.Compile();
                }
                catch (XmlSchemaException)
                {
                }
                if (xmlSchemaSet.IsCompiled) _schemaSet = xmlSchemaSet;
            }
            return xmlSchemaSet;
        }

        /// <summary>
        /// It is needed because Compile throws an exception when UPA check is failed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void schemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
        {

        }

        /// <summary>
        /// Checks if schema set already contains schema.
        /// </summary>
        /// <param name="schemaSet">Schema set with all schemas</param>
        /// <param name="schema">Schema to be added to schemaset</param>
        /// <returns>TRUE if schemaSet contains schema, FALSE otherwise</returns>
        private bool ContainsSchema(XmlSchemaSet schemaSet, XmlSchema schema)
        {
            // Compares target namespaces only; two schemas without a target namespace count as the
            // same.
            foreach (XmlSchema schem in schemaSet.Schemas())
                if (schem.TargetNamespace == schema.TargetNamespace) return true;
            return false;
        }

        /// <summary>
        /// This method is used to repair currently known problems in wsdls - things that can't be tested by Compile method
        /// </summary>
        /// <param name="s"></param>
        private void RepairSchema(XmlSchema s)
        {
            // Walks each top-level item with fresh lists, replacing references to a 'schema'
            // element inside sequences. Then, when the schema's text mentions the quoted SOAP
            // encoding namespace, encoding imports without a location get the namespace as
            // location. If the schema has no includes at all, such an import is added.
            List<XmlSchemaObject> elementsToRemove = new List<XmlSchemaObject>();
            foreach (XmlSchemaObject entry in s.Items)
            {
                elementsToRemove = new List<XmlSchemaObject>();
                List<XmlSchemaComplexType> visitedElements = new List<XmlSchemaComplexType>();
                CheckAndRepair(entry, elementsToRemove, visitedElements);
            }
            if (ContainsEncoding(s))
            {
                if (s.Includes.Count > 0)
                {
                    foreach (XmlSchemaObject obj in s.Includes)
                    {
                        XmlSchemaImport import = obj as XmlSchemaImport;
                        if (import != null)
                        {
                            if (import.Namespace == ENCODING_NS && String.IsNullOrEmpty(import.SchemaLocation))
                            {
                                import.SchemaLocation = ENCODING_NS;
                            }
                        }
                    }
                }
                else
                {
                    XmlSchemaImport import = new XmlSchemaImport { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS };
                    s.Includes.Add(import);
                }
            }
        }
        private bool ContainsEncoding(XmlSchema s)
        {
            // Serializes the schema and searches the text for the namespace in double quotes, so a
            // namespace declaration or any attribute value using it counts.
            StringBuilder builder = new StringBuilder();
            s.Write(new System.IO.StringWriter(builder));
            return builder.ToString().Contains(ENCODING);
        }

        /// <summary>
        /// Checks object for mistakes. If it contains mistakes it is stored in a list and removed from Schema itself
        /// </summary>
        /// <param name="schemaObj"></param>
        /// <param name="elementsToRemove"></param>
        /// <returns></returns>
        private bool CheckAndRepair(XmlSchemaObject schemaObj, List<XmlSchemaObject> elementsToRemove, List<XmlSchemaComplexType> typesAlreadyDone)
        {
            // Recursive walk over complex types, elements, sequences, complex content extensions
            // and choices; other objects return false. typesAlreadyDone stops cycles through
            // self-referencing complex types.
            XmlSchemaSimpleType simpleType = schemaObj as XmlSchemaSimpleType;
            XmlSchemaComplexType complexType = schemaObj as XmlSchemaComplexType;
            XmlSchemaElement element = schemaObj as XmlSchemaElement;
            XmlSchemaSequence sequence = schemaObj as XmlSchemaSequence;
            XmlSchemaContent complexContent = schemaObj as XmlSchemaContent;
            XmlSchemaChoice choice = schemaObj as XmlSchemaChoice;

            if (simpleType != null)
            {
                return false;
            }
            else if (complexType != null)
            {
                if (!typesAlreadyDone.Contains(complexType))
                {
                    typesAlreadyDone.Add(complexType);
                    XmlSchemaObject particle = complexType.Particle;
                    return CheckAndRepair(particle, elementsToRemove, typesAlreadyDone);
                }
                else
                    return false;
            }
            else if (element != null)
            {
                // An element referring to something named 'schema' is queued; the enclosing
                // sequence replaces it with a string element.
                if (element.RefName.Name == "schema")
                {
                    elementsToRemove.Add(element);
                }
                // Descends into the element's inline or compiled type.
                XmlSchemaType objectType = element.SchemaType != null ? element.SchemaType : element.ElementSchemaType;
                return CheckAndRepair(objectType, elementsToRemove, typesAlreadyDone);
            }
            else if (sequence != null)
            {
                bool hasAny = false;
                foreach (XmlSchemaObject itemObj in sequence.Items)
                {
                    hasAny = CheckAndRepair(itemObj, elementsToRemove, typesAlreadyDone);
                }

                // For each queued element, the sequence removes it if present and appends an
                // 'inline_schema' string element at its end. The queue is then cleared for the
                // next sequence.
                foreach (XmlSchemaObject item in elementsToRemove)
                {
                    sequence.Items.Remove(item);
                    sequence.Items.Add(CreateInlineSchemaElement());
                }
                elementsToRemove.Clear();
                return hasAny;
            }
            else if (complexContent != null)
            {
                bool hasAny = false;
                if (complexContent is XmlSchemaComplexContentExtension)
                {
                    XmlSchemaComplexContentExtension xmlSchemaComplexContentExtension = complexContent as XmlSchemaComplexContentExtension;
                    return CheckAndRepair(xmlSchemaComplexContentExtension.Particle, elementsToRemove, typesAlreadyDone);
                }
                return hasAny;
            }
            else if (choice != null)
            {
                bool hasAny = false;
                foreach (XmlSchemaObject itemObj in choice.Items)
                {
                    hasAny = CheckAndRepair(itemObj, elementsToRemove, typesAlreadyDone);
                }
                return hasAny;
            }
            return false;
        }

        private XmlSchemaElement CreateInlineSchemaElement()
        {
            // Replacement for schema references: an element named 'inline_schema' of type
            // xs:string.
            return new XmlSchemaElement { Name = "inline_schema", SchemaTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS) };
        }

        /// <summary>
        /// Gets all derived types from referenced types
        /// </summary>
        /// <returns></returns>
        private List<XmlSchemaType> GetDerivedTypes(XmlSchemaElement originalSchemaElement, XmlQualifiedName nameOfBaseType, XmlSchemaSet schemaSet)
        {
            // Collects the global types whose compiled base matches the given name and namespace,
            // then appends the base type itself when _schemaSet defines it. Example: Dog and Cat
            // extending Animal give [Dog, Cat, Animal].
            List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();

            foreach (DictionaryEntry element in schemaSet.GlobalTypes)
            {
                if (element.Value is XmlSchemaType)
                {

                    XmlSchemaType schemaType = element.Value as XmlSchemaType;
                    if (schemaType.BaseXmlSchemaType != null &&
                        schemaType.BaseXmlSchemaType.QualifiedName.Name == nameOfBaseType.Name &&
                        schemaType.BaseXmlSchemaType.QualifiedName.Namespace == nameOfBaseType.Namespace &&
                        !derivedTypes.Contains(element.Value as XmlSchemaType))
                    {
                        derivedTypes.Add(element.Value as XmlSchemaType);
                    }
                }
            }
            XmlSchemaType baseType = _schemaSet.GlobalTypes[nameOfBaseType] as XmlSchemaType;
            if (baseType != null)
                derivedTypes.Add(baseType);
            return derivedTypes;
        }
        /// <summary>
        /// Gets derived types from sequence
        /// </summary>
        /// <param name="nameOfBaseType"></param>
        /// <param name="sequence"></param>
        /// <returns></returns>
        private List<XmlSchemaType> GetDerivedTypes(XmlQualifiedName nameOfBaseType, XmlSchemaSequence sequence)
        {
            // Walks a sequence and the sequences of nested complex types. For each simple type
            // item whose base has the given local name, it returns that base type object, not the
            // item.
            List<XmlSchemaType> foundTypes = new List<XmlSchemaType>();

            foreach (XmlSchemaObject item in sequence.Items)
            {
                if (item is XmlSchemaSimpleType)
                {
                    XmlSchemaSimpleType simpleType = item as XmlSchemaSimpleType;
                    if (simpleType.BaseXmlSchemaType != null && simpleType.BaseXmlSchemaType.QualifiedName.Name == nameOfBaseType.Name)
                    {
                        foundTypes.Add(simpleType.BaseXmlSchemaType);
                    }
                }
                else if (item is XmlSchemaComplexType)
                {
                    XmlSchemaSequence itemSequence = (item as XmlSchemaComplexType).Particle as XmlSchemaSequence;
                    if (itemSequence != null) foundTypes.AddRange(GetDerivedTypes(nameOfBaseType, itemSequence));
                }
            }

            return foundTypes;
        }

        private XmlSchemaType CreateTypeWithAsLittleEffortAsPossible<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes) where T : XmlSchemaType, new()
        {
            return CreateTypeWithAsLittleEffortAsPossible<T>(originalType, originalTypeName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, String.Empty);
        }
        private XmlSchemaType CreateType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, GroupContext context) where T : XmlSchemaType, new()
        {
            // Forwarding overload with no element name and typesOnly false, which allows the
            // single-item wrapping in the complex content branch.
            return CreateType<T>(originalType, originalTypeName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, String.Empty, false, context);
        }
        private XmlSchemaType CreateType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, string elementName, bool typesOnly, GroupContext context) where T : XmlSchemaType, new()
        {
            // Copies originalType into a new T, moving names into the target namespace. A complex
            // type has its particle or content model and its attributes copied; anything else goes
            // to CreateSimpleType. A null result comes from a reparsed element whose type has
            // complex children.
            bool fitsInElement = true;
            T retObj = default(T);

            if (parsedTypes == null)
                parsedTypes = new List<XmlSchemaType>();

            // parsedTypes records the originals along the current path; ParentIsOperation treats
            // fewer than two entries as the top-level call.
            if (originalType != null) parsedTypes.Add((XmlSchemaType)originalType);

            if (originalType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType original = originalType as XmlSchemaComplexType;
                retObj = new T();
                retObj.IsMixed = original.IsMixed;

                // An abstract type copies only its content model or particle, and returns before
                // its attributes are recreated and before the name is set at the end.
                if (original.IsAbstract)
                {
                    (retObj as XmlSchemaComplexType).IsAbstract = original.IsAbstract;
                    if (original.ContentModel != null)
                    {
                        if (original.ContentModel is XmlSchemaSimpleContent)
                            (retObj as XmlSchemaComplexType).ContentModel = (XmlSchemaContentModel)CreateSimpleContentModel((XmlSchemaSimpleContent)original.ContentModel);
                        else
                            (retObj as XmlSchemaComplexType).ContentModel =
                                (XmlSchemaContentModel)(XmlSchemaComplexContent)CreateComplexContent((XmlSchemaComplexContent)original.ContentModel, new List<XmlSchemaType>(), new List<XmlSchemaElement>(), false, false, elementName, context);
                    }
                    else if (original.Particle != null)
                    {
                        XmlSchemaGroupBase groupBase = CreateXmlSchemaGroup(originalType, original.Particle, parsedTypes, parsedElements, resolveBaseTypes, context);
                        (retObj as XmlSchemaComplexType).Particle = PostProcessParticle(groupBase, original.Particle, context);
                    }
                    return (XmlSchemaType)retObj;
                }
                else
                {
                    // A complex anyType becomes a simple type copy from CreateSimpleType.
                    if (originalType.QualifiedName.Name == AnyType.ANY_TYPE)
                    {
                        return CreateSimpleType<XmlSchemaSimpleType>(originalType, originalType.QualifiedName, retObj as XmlSchemaSimpleType);
                    }
                    // When an element is reparsed, any child element without an inline simple type
                    // makes the type unfit, and the method returns null.
                    if (isReparsingElement)
                    {
                        if (original.Particle is XmlSchemaGroupBase)
                        {
                            foreach (XmlSchemaObject itemm in (original.Particle as XmlSchemaGroupBase).Items)
                            {
                                if (itemm is XmlSchemaElement && !((itemm as XmlSchemaElement).SchemaType is XmlSchemaSimpleType))
                                {
                                    fitsInElement = false;
                                }
                            }
                        }
                        else if (original.ContentModel is XmlSchemaComplexContent && original.ContentTypeParticle is XmlSchemaGroupBase)
                        {
                            foreach (XmlSchemaObject itemm in (original.ContentTypeParticle as XmlSchemaGroupBase).Items)
                            {
                                if (itemm is XmlSchemaElement && !((itemm as XmlSchemaElement).SchemaType is XmlSchemaSimpleType))
                                {
                                    fitsInElement = false;
                                }
                            }
                        }
                    }

                    if (!fitsInElement)
                    {
                        return null;
                    }
                    else if (original.Particle is XmlSchemaGroupBase)
                    {
                        XmlSchemaGroupBase createdSchemaGroup = CreateXmlSchemaGroup(originalType, original.Particle, parsedTypes, parsedElements, resolveBaseTypes, elementName, context);
                        // The group keeps the original maxOccurs; PostProcessParticle wraps a
                        // choice in a ChoiceItems element.
                        createdSchemaGroup.MaxOccurs = original.Particle.MaxOccurs;
                        (retObj as XmlSchemaComplexType).Particle = PostProcessParticle(createdSchemaGroup, original.Particle, context);
                    }
                    else if (original.ContentModel is XmlSchemaComplexContent)
                    {
                        // CreateComplexContent returns a sequence when it meets a SOAP array type
                        // attribute, and copied complex content otherwise.
                        XmlSchemaObject createdObject = CreateComplexContent((XmlSchemaComplexContent)original.ContentModel, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, elementName, context);
                        if (createdObject is XmlSchemaSequence)
                        {
                            // For a top-level copy holding one array item, the sequence is wrapped
                            // in an element named after the item. During output processing, the
                            // item is first renamed to the first output part's name plus '1',
                            // unless some part is named 'result'. Example: with output parts
                            // ['return'], item 'string' becomes 'return1'.
                            if (parsedElements == null && !typesOnly)
                            {
                                XmlSchemaSequence sequence = (XmlSchemaSequence)createdObject;
                                XmlSchemaSequence sequenceToAdd = new XmlSchemaSequence();
                                XmlSchemaComplexType complexType = new XmlSchemaComplexType();
                                XmlSchemaElement elementToAdd = new XmlSchemaElement();
                                //need to change element name
                                if (sequence.Items.Count == 1)
                                {
                                    XmlSchemaElement itemToChangedName = (sequence.Items[0] as XmlSchemaElement);
                                    if (itemToChangedName != null)
                                    {
                                        if (_isOutputProcessing)
                                        {
                                            bool containsResultVariable = false;
                                            foreach (var messagePart in _currentOutputMessageParts)
                                            {
                                                if (messagePart.Name == "result") containsResultVariable = true;
                                            }
                                            if (!containsResultVariable)
                                                itemToChangedName.Name = _currentOutputMessageParts[0].Name + "1";
                                        }
                                        elementToAdd.Name = itemToChangedName.Name;
                                        complexType.Particle = sequence;
                                        elementToAdd.SchemaType = complexType;
                                        sequenceToAdd.Items.Add(elementToAdd);
                                        (retObj as XmlSchemaComplexType).Particle = sequenceToAdd;
                                    }
                                }
                            }
                            else
                            {
                                (retObj as XmlSchemaComplexType).Particle = (XmlSchemaSequence)createdObject;
                            }
                        }
                        else if (createdObject is XmlSchemaComplexContent && (createdObject as XmlSchemaComplexContent).Content != null)
                        {
                            (retObj as XmlSchemaComplexType).ContentModel = (XmlSchemaContentModel)createdObject;
                        }
                    }
                    else
                    {
                        // Simple content is rebuilt, and a copy of xs:anyType itself is marked
                        // through XmlSchemaHelper.
                        if (original.ContentModel is XmlSchemaSimpleContent)
                        {
                            (retObj as XmlSchemaComplexType).ContentModel = (XmlSchemaContentModel)CreateSimpleContentModel((XmlSchemaSimpleContent)original.ContentModel);
                        }

                        if (original.QualifiedName == AnyTypeQualifiedName)
                        {
                            XmlSchemaHelper.MarkAnyType(retObj);
                        }
                    }

                    // Recreated attributes go onto the type when it has no content model, or onto
                    // its complex content extension; other content models receive none here.
                    XmlSchemaObjectCollection c = RecreateAttributes(originalType as XmlSchemaComplexType, context);
                    XmlSchemaComplexType ret = retObj as XmlSchemaComplexType;
                    if (ret != null)
                    {
                        if (ret.ContentModel == null)
                        {
                            foreach (XmlSchemaObject item in c)
                                ret.Attributes.Add(item);
                        }
                        else
                        {
                            XmlSchemaObject createdObject = ret.ContentModel.Content;
                            XmlSchemaComplexContentExtension complexContent = ret.ContentModel.Content as XmlSchemaComplexContentExtension;

                            if (complexContent != null)
                            {
                                foreach (XmlSchemaObject item in c)
                                    complexContent.Attributes.Add(item);
                            }
                        }
                    }
                }
            }
            else
            {
                // Simple types, and a null original, go to CreateSimpleType.
                retObj = CreateSimpleType<T>(originalType, originalTypeName, retObj);
            }

            // A named original passes its local name to the copy through
            // XmlSchemaHelper.SetTypeName.
            if (originalType != null && !originalType.QualifiedName.IsEmpty)
                XmlSchemaHelper.SetTypeName(retObj, originalType.QualifiedName.Name);
            return retObj;
        }

        private XmlSchemaParticle PostProcessParticle(XmlSchemaGroupBase createdGroup, XmlSchemaParticle originalParticle, GroupContext context)
        {
            // A choice is replaced by a sequence holding one ChoiceItems element that wraps the
            // choice; other groups pass through unchanged.
            if (createdGroup is XmlSchemaChoice)
            {
                return CreateChoiceItemSequence(createdGroup, context);
            }
            return createdGroup;
        }

        private XmlSchemaType CreateTypeWithAsLittleEffortAsPossible<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, string elementName) where T : XmlSchemaType, new()
        {
            // Returns the cached copy of a named original; that value is null while the type is
            // still being built further up the recursion. Otherwise the type is copied with
            // typesOnly set and a new choice counter, and a named original's copy is cached.
            if (null != originalType &&
                null != originalTypeName &&
                !originalTypeName.IsEmpty &&
                _createdTypes.Keys.Contains(originalTypeName))
            {
                return _createdTypes[originalTypeName];
            }

            XmlSchemaType createdType = CreateType<T>(originalType, originalTypeName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, elementName, true, new GroupContext());

            if (originalType != null && originalTypeName != null && !originalTypeName.IsEmpty)
            {
                _createdTypes[originalTypeName] = createdType;
            }

            return createdType;
        }

        private XmlSchemaElement CreateChoiceItemsElement(XmlSchemaParticle typeParticle, GroupContext context)
        {
            // we create new schematype and element to create best possible schema, 
            // which will be more exact then '<xs:any namespace="##other" minOccurs="0" maxOccurs="unbounded"'
            var createdElement = new XmlSchemaElement() { Name = String.Format("ChoiceItems{0}", context.ChoiceCount == 0 ? "" : context.ChoiceCount.ToString()) };
            context.ChoiceCount++;
            createdElement.SchemaType = new XmlSchemaComplexType() { Particle = typeParticle };
            return createdElement;
        }

        private XmlSchemaParticle CreateChoiceItemSequence(XmlSchemaGroupBase createdGroup, GroupContext context)
        {
            if (createdGroup is XmlSchemaChoice)
            {
                XmlSchemaSequence createdSequence = new XmlSchemaSequence();
                XmlSchemaElement createdElement = CreateChoiceItemsElement(createdGroup, context);
                createdSequence.Items.Add(createdElement);
                return createdSequence;
            }
            return createdGroup;
        }

        private XmlSchemaObjectCollection RecreateAttributes(XmlSchemaComplexType originalType, GroupContext context)
        {
            // Collects the recreated attributes of the type itself and of its complex content
            // extension or restriction, flattening attribute groups through AddAttributes. A null
            // type gives null.
            XmlSchemaObjectCollection collection = new XmlSchemaObjectCollection();
            if (originalType == null) return null;
            foreach (XmlSchemaObject originalItem in originalType.Attributes)
            {
                XmlSchemaObject createdItem = RecreateAttribute(originalItem, context);
                AddAttributes(collection, createdItem);
            }
            if (originalType.ContentModel != null)
            {
                XmlSchemaComplexContentExtension extension = originalType.ContentModel.Content as XmlSchemaComplexContentExtension;
                XmlSchemaComplexContentRestriction restriction = originalType.ContentModel.Content as XmlSchemaComplexContentRestriction;
                XmlSchemaObjectCollection attributes = null;
                if (extension != null) attributes = extension.Attributes;
                else if (restriction != null) attributes = restriction.Attributes;
                if (attributes != null)
                    foreach (XmlSchemaObject originalItem in attributes)
                    {
                        XmlSchemaObject createdItem = RecreateAttribute(originalItem, context);
                        AddAttributes(collection, createdItem);
                    }
            }
            return collection;
        }

        private XmlSchemaObject RecreateAttribute(XmlSchemaObject original, GroupContext context)
        {
            // Rebuilds an attribute, an attribute group or a group reference. A reference is
            // resolved through GetGroupByName and rebuilt as a group, so AddAttributes later
            // inlines its attributes; an unknown reference gives null.
            XmlSchemaObject retAttribute = null;
            XmlSchemaAttribute originalAttribute = original as XmlSchemaAttribute;
            XmlSchemaAttributeGroup originalGroup = original as XmlSchemaAttributeGroup;
            XmlSchemaAttributeGroupRef originalGroupRef = original as XmlSchemaAttributeGroupRef;
            if (originalAttribute != null)
            {
                retAttribute = new XmlSchemaAttribute();
                XmlSchemaAttribute attribute = retAttribute as XmlSchemaAttribute;
                attribute.Name = originalAttribute.Name;
                // An attribute in a W3C namespace, such as an xml or xsi attribute, gets the xs
                // prefix declared and takes its qualified local name; a reference into such a
                // namespace keeps its reference name.
                if (originalAttribute.QualifiedName.Namespace.StartsWith("http://www.w3.org/"))
                {
                    attribute.Namespaces.Add("xs", DEFAULT_SCHEMA_NS);
                    attribute.Name = originalAttribute.QualifiedName.Name;
                }
                else if (originalAttribute.RefName.Namespace.StartsWith("http://www.w3.org/"))
                {
                    attribute.RefName = originalAttribute.RefName;
                }

                XmlSchemaType schemaType = originalAttribute.SchemaType;
                if (schemaType == null) schemaType = originalAttribute.AttributeSchemaType;
                // The known type, else the attribute's type name, decides: an xs type is kept by
                // name, another is copied inline (rebuilt from the type name when unknown). A
                // reference keeps no known type of its own.
                XmlQualifiedName typeName = schemaType == null ? originalAttribute.SchemaTypeName : schemaType.QualifiedName;
                if (schemaType == null || attribute.RefName.IsEmpty)
                {
                    if (typeName.Namespace == DEFAULT_SCHEMA_NS)
                    {
                        attribute.SchemaTypeName = typeName;
                    }
                    else
                    {
                        attribute.SchemaType =
                            CreateType<XmlSchemaSimpleType>(schemaType, originalAttribute.SchemaTypeName, null, null, false, false, context) as XmlSchemaSimpleType;
                        attribute.SchemaType.Name = null;
                    }

                }
                attribute.Use = originalAttribute.Use;
                // An attribute left without a name, qualified name or reference is dropped by
                // returning null.
                if (String.IsNullOrEmpty(attribute.Name) && attribute.QualifiedName == XmlQualifiedName.Empty && attribute.RefName == XmlQualifiedName.Empty)
                    retAttribute = null;
            }
            else if (originalGroup != null)
            {
                retAttribute = new XmlSchemaAttributeGroup();
                XmlSchemaAttributeGroup group = retAttribute as XmlSchemaAttributeGroup;
                group.Name = originalGroup.Name;
                foreach (XmlSchemaObject item in originalGroup.Attributes)
                {
                    AddAttributes(group.Attributes, RecreateAttribute(item, context));
                }
            }
            else if (originalGroupRef != null)
            {
                XmlSchemaAttributeGroup group = GetGroupByName(originalGroupRef.RefName);
                if (group != null) retAttribute = RecreateAttribute(group, context);
            }
            return retAttribute;
        }

        private XmlSchemaAttributeGroup GetGroupByName(XmlQualifiedName qualifiedName)
        {
            XmlSchemaAttributeGroup returnGroup = _schemaSet.GlobalAttributes[qualifiedName] as XmlSchemaAttributeGroup;
            if (returnGroup == null) returnGroup = _schemaSet.GlobalTypes[qualifiedName] as XmlSchemaAttributeGroup;
            if (returnGroup == null) returnGroup = _schemaSet.GlobalElements[qualifiedName] as XmlSchemaAttributeGroup;
            // Attribute groups are held only in the attribute group table of their schema.
            if (returnGroup == null)
                foreach (XmlSchema schema in _schemaSet.Schemas())
                {
                    returnGroup = schema.AttributeGroups[qualifiedName] as XmlSchemaAttributeGroup;
                    if (returnGroup != null) break;
                }
            return returnGroup;
        }

        /// <summary>
        /// Adds a recreated attribute, or each attribute of a recreated group, since a group copy
        /// cannot stand among attributes. Null is skipped.
        /// </summary>
        private void AddAttributes(XmlSchemaObjectCollection collection, XmlSchemaObject createdItem)
        {
            if (createdItem is XmlSchemaAttributeGroup)
            {
                foreach (XmlSchemaObject item in (createdItem as XmlSchemaAttributeGroup).Attributes)
                    collection.Add(item);
            }
            else if (createdItem != null) collection.Add(createdItem);
        }

        private XmlSchemaObject CreateComplexContent(XmlSchemaComplexContent content, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, string elementName, GroupContext context)
        {
            // Copies complex content. A restriction keeps a copy of its particle and maps its
            // base: XML Schema and SOAP encoding names stay, any other base moves to the target
            // namespace. An extension also copies its particle, wrapping choices, and queues a
            // base outside XML Schema in _baseTypesToAdd. A wsdl:arrayType attribute ends the
            // method early with a sequence for the array item instead of complex content.
            XmlSchemaComplexContent createdContent = new XmlSchemaComplexContent();
            XmlSchemaComplexContentRestriction restriction = content.Content as XmlSchemaComplexContentRestriction;
            XmlSchemaComplexContentExtension extension = content.Content as XmlSchemaComplexContentExtension;
            if (restriction != null)
            {
                XmlSchemaComplexContentRestriction createdRestriction = new XmlSchemaComplexContentRestriction();
                XmlSchemaComplexContentExtension createdExtension = new XmlSchemaComplexContentExtension();
                XmlSchemaParticle particle = restriction.Particle;
                if (restriction.Particle != null)
                    createdRestriction.Particle = CreateXmlSchemaGroup(restriction.Particle, restriction.Particle, parsedTypes, parsedElements, resolveBaseTypes, context);

                // Restricting a type from the SOAP encoding namespace, such as an encoded array,
                // requires the encoding import in the generated schema.
                if (restriction.BaseTypeName.Namespace == ENCODING_NS)
                {
                    _encodingMustBeAdded = true;
                }
                if (restriction.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                    createdRestriction.BaseTypeName = new XmlQualifiedName(restriction.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                else if (restriction.BaseTypeName.Namespace == ENCODING_NS)
                {
                    createdRestriction.BaseTypeName = new XmlQualifiedName(restriction.BaseTypeName.Name, ENCODING_NS);
                }
                else
                    createdRestriction.BaseTypeName = new XmlQualifiedName(restriction.BaseTypeName.Name, ALLADOR_NAMESPACE);

                foreach (XmlSchemaObject item in restriction.Attributes)
                {
                    XmlSchemaAttribute attr = item as XmlSchemaAttribute;
                    if (attr != null)
                    {
                        XmlSchemaAttribute newAttr = new XmlSchemaAttribute();
                        newAttr.Name = attr.Name;
                        newAttr.DefaultValue = attr.DefaultValue;
                        newAttr.FixedValue = attr.FixedValue;
                        if (attr.UnhandledAttributes != null)
                        {
                            List<XmlAttribute> unhandledAttribiutesList = new List<XmlAttribute>();
                            foreach (XmlAttribute atribute in attr.UnhandledAttributes)
                            {
                                // Example: wsdl:arrayType 'tns:Item[]' becomes the name Item in
                                // the namespace text before the last colon. If that type is
                                // defined, the result holds an element 'Item' with an inline copy,
                                // or xs:anyType, wrapped at the top level in an element named
                                // after the type. If it is not defined, an element typed by that
                                // name is wrapped the same way.
                                if (atribute.Name.ToLower() == "wsdl:arraytype")
                                {
                                    XmlQualifiedName typeName = NormalizeArrayTypeName(atribute.Value);
                                    XmlSchemaType foundSchemaType = _schemaSet.GlobalTypes[typeName] as XmlSchemaType;
                                    if (foundSchemaType != null)
                                    {
                                        XmlSchemaType createdType = null;
                                        if (foundSchemaType is XmlSchemaSimpleType)
                                            createdType = CreateType<XmlSchemaSimpleType>(foundSchemaType, foundSchemaType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        else if (foundSchemaType is XmlSchemaComplexType)
                                            createdType = CreateType<XmlSchemaComplexType>(foundSchemaType, foundSchemaType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        XmlSchemaSequence localSequence = new XmlSchemaSequence();
                                        XmlSchemaElement newSequenceElement = new XmlSchemaElement();
                                        newSequenceElement.Name = (foundSchemaType.Name != null ? foundSchemaType.Name : foundSchemaType.QualifiedName.Name);
                                        if (foundSchemaType.QualifiedName.Name == AnyType.ANY_TYPE)
                                        {
                                            newSequenceElement.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                                            XmlSchemaHelper.MarkAnyType(newSequenceElement);
                                        }
                                        else
                                        {
                                            newSequenceElement.SchemaType = createdType;
                                        }
                                        // The inline copy must be anonymous.
                                        if (newSequenceElement.SchemaType != null)
                                            newSequenceElement.SchemaType.Name = null;
                                        localSequence.Items.Add(newSequenceElement);
                                        XmlSchemaSequence seq;
                                        if (ParentIsOperation(parsedTypes) && foundSchemaType != null)
                                        {
                                            seq = CreateSubSequence(foundSchemaType, localSequence);
                                        }
                                        else
                                        {
                                            seq = localSequence;
                                        }
                                        return seq;
                                    }
                                    else
                                    {
                                        XmlSchemaSequence localSequence = new XmlSchemaSequence();
                                        XmlSchemaElement newSequenceElement = new XmlSchemaElement();
                                        newSequenceElement.Name = typeName.Name;
                                        newSequenceElement.SchemaTypeName = typeName;
                                        localSequence.Items.Add(newSequenceElement);
                                        XmlSchemaSequence seq;
                                        if (foundSchemaType != null)
                                        {
                                            seq = CreateSubSequence(foundSchemaType, localSequence);
                                        }
                                        else
                                        {
                                            seq = CreateSubSequence(typeName, localSequence);
                                        }
                                        return seq;
                                    }
                                }
                                else
                                {
                                    XmlDocument doc = new XmlDocument();
                                    XmlAttribute lAttr = doc.CreateAttribute(atribute.Name);
                                    lAttr.Value = atribute.Value;
                                    unhandledAttribiutesList.Add(lAttr);
                                }
                            }
                            newAttr.UnhandledAttributes = unhandledAttribiutesList.ToArray();
                        }
                    }
                }
                createdContent.Content = createdRestriction;
            }
            else if (extension != null)
            {
                XmlSchemaComplexContentExtension createdExtension = new XmlSchemaComplexContentExtension();
                XmlSchemaGroupBase groupBase = extension.Particle as XmlSchemaGroupBase;
                if (groupBase != null)
                {
                    XmlSchemaGroupBase groupBaseCreated = CreateXmlSchemaGroup(createdExtension, groupBase, parsedTypes, parsedElements, resolveBaseTypes, elementName, context);
                    createdExtension.Particle = PostProcessParticle(groupBaseCreated, groupBase, context);
                }

                // A base type outside the XML Schema namespace is moved to the target namespace
                // and queued, so that a definition for it is added later.
                if (extension.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                    createdExtension.BaseTypeName = new XmlQualifiedName(extension.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                else
                {
                    createdExtension.BaseTypeName = new XmlQualifiedName(extension.BaseTypeName.Name, ALLADOR_NAMESPACE);
                    if (!_baseTypesToAdd.Contains(createdExtension.BaseTypeName))
                        _baseTypesToAdd.Add(createdExtension.BaseTypeName);
                }

                foreach (XmlSchemaObject item in extension.Attributes)
                {
                    XmlSchemaAttribute attr = item as XmlSchemaAttribute;
                    if (attr != null)
                    {
                        XmlSchemaAttribute newAttr = new XmlSchemaAttribute();
                        newAttr.Name = attr.Name;
                        newAttr.DefaultValue = attr.DefaultValue;
                        newAttr.FixedValue = attr.FixedValue;
                        if (attr.UnhandledAttributes != null)
                        {
                            List<XmlAttribute> unhandledAttribiutesList = new List<XmlAttribute>();
                            foreach (XmlAttribute atribute in attr.UnhandledAttributes)
                            {
                                // Same wsdl:arrayType handling as for restrictions.
                                if (atribute.Name.ToLower() == "wsdl:arraytype")
                                {
                                    XmlQualifiedName typeName = NormalizeArrayTypeName(atribute.Value);
                                    XmlSchemaType foundSchemaType = _schemaSet.GlobalTypes[typeName] as XmlSchemaType;
                                    if (foundSchemaType != null)
                                    {
                                        XmlSchemaType createdType = null;
                                        if (foundSchemaType is XmlSchemaSimpleType)
                                            createdType = CreateType<XmlSchemaSimpleType>(foundSchemaType, foundSchemaType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        else if (foundSchemaType is XmlSchemaComplexType)
                                            createdType = CreateType<XmlSchemaComplexType>(foundSchemaType, foundSchemaType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        XmlSchemaSequence localSequence = new XmlSchemaSequence();
                                        XmlSchemaElement newSequenceElement = new XmlSchemaElement();
                                        newSequenceElement.Name = (foundSchemaType.Name != null ? foundSchemaType.Name : foundSchemaType.QualifiedName.Name);
                                        if (foundSchemaType.QualifiedName.Name == AnyType.ANY_TYPE)
                                        {
                                            newSequenceElement.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                                            XmlSchemaHelper.MarkAnyType(newSequenceElement);
                                        }
                                        else
                                        {
                                            newSequenceElement.SchemaType = createdType;
                                        }
                                        if (newSequenceElement.SchemaType != null)
                                            newSequenceElement.SchemaType.Name = null;
                                        localSequence.Items.Add(newSequenceElement);
                                        XmlSchemaSequence seq;
                                        if (ParentIsOperation(parsedTypes) && foundSchemaType != null)
                                        {
                                            seq = CreateSubSequence(foundSchemaType, localSequence);
                                        }
                                        else
                                        {
                                            seq = localSequence;
                                        }
                                        return seq;
                                    }
                                    else
                                    {
                                        XmlSchemaSequence localSequence = new XmlSchemaSequence();
                                        XmlSchemaElement newSequenceElement = new XmlSchemaElement();
                                        newSequenceElement.Name = typeName.Name;
                                        newSequenceElement.SchemaTypeName = typeName;
                                        localSequence.Items.Add(newSequenceElement);
                                        XmlSchemaSequence seq;
                                        if (foundSchemaType != null)
                                        {
                                            seq = CreateSubSequence(foundSchemaType, localSequence);
                                        }
                                        else
                                        {
                                            seq = CreateSubSequence(typeName, localSequence);
                                        }
                                        return seq;
                                    }
                                }
                                else
                                {
                                    XmlDocument doc = new XmlDocument();
                                    XmlAttribute lAttr = doc.CreateAttribute(atribute.Name);
                                    lAttr.Value = atribute.Value;
                                    unhandledAttribiutesList.Add(lAttr);
                                }
                            }
                            newAttr.UnhandledAttributes = unhandledAttribiutesList.ToArray();
                        }
                    }
                }
                createdContent.Content = createdExtension;
            }
            return createdContent;
        }

        /// <summary>
        /// Creates sub sequence
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="sequence"></param>
        /// <returns></returns>
        private static XmlSchemaSequence CreateSubSequence(XmlQualifiedName typeName, XmlSchemaSequence sequence)
        {
            // Wraps a sequence in an element named after the type's local name, inside a one-item
            // sequence. Example: sequence [string] with type name 'Item' becomes sequence [element
            // 'Item' whose complex type holds sequence [string]].
            XmlSchemaSequence retSequence = new XmlSchemaSequence();
            XmlSchemaComplexType ct = new XmlSchemaComplexType();
            ct.Particle = sequence;
            XmlSchemaElement seqElement = new XmlSchemaElement();
            seqElement.Name = typeName.Name;
            seqElement.SchemaType = ct;
            retSequence.Items.Add(seqElement);
            return retSequence;
        }

        /// <summary>
        /// Creates sub sequence
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sequence"></param>
        /// <returns></returns>
        private static XmlSchemaSequence CreateSubSequence(XmlSchemaType type, XmlSchemaSequence sequence)
        {
            // Same wrapping, named by the type's Name or, when that is null, by its qualified
            // local name.
            XmlSchemaSequence retSequence = new XmlSchemaSequence();
            XmlSchemaComplexType ct = new XmlSchemaComplexType();
            ct.Particle = sequence;
            XmlSchemaElement seqElement = new XmlSchemaElement();
            seqElement.Name = type.Name == null ? type.QualifiedName.Name : type.Name;
            seqElement.SchemaType = ct;
            retSequence.Items.Add(seqElement);
            return retSequence;
        }

        /// <summary>
        /// Checks if parent is CXXSchemaElement with scheme operation
        /// </summary>
        /// <param name="parsedTypes"></param>
        /// <returns></returns>
        private bool ParentIsOperation(List<XmlSchemaType> parsedTypes)
        {
            // Fewer than two recorded originals means the current type is the first one on the
            // path, that is, the top-level copy.
            return parsedTypes.Count < 2;
        }

        /// <summary>
        /// Creates new qualified name for array type
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private XmlQualifiedName NormalizeArrayTypeName(string value)
        {
            // Cuts a trailing '[]', then takes the text after the last colon as the local name and
            // everything before it, rejoined with colons, as the namespace. Examples:
            // 'urn:shop:Item[]' gives name Item in 'urn:shop'; 'tns:Item[]' gives namespace 'tns'.
            string qualifiedNamespace = string.Empty;
            string name = string.Empty;
            string valueToProcess = value;
            if (value.EndsWith("[]"))
                valueToProcess = value.Substring(0, value.Length - 2);

            string[] items = valueToProcess.Split(':');

            for (int i = 0; i < items.Length - 1; i++)
            {
                qualifiedNamespace += items[i];
                qualifiedNamespace += ":";
            }
            qualifiedNamespace = qualifiedNamespace.Substring(0, qualifiedNamespace.Length - 1);

            return new XmlQualifiedName(items[items.Length - 1], qualifiedNamespace);
        }

        /// <summary>
        /// Creates content simple type or complex type with simple context
        /// </summary>
        /// <param name="contentModel"></param>
        /// <returns></returns>
        private XmlSchemaSimpleContent CreateSimpleContentModel(XmlSchemaSimpleContent contentModel)
        {
            // Rebuilds simple content as an extension, and only an original extension contributes
            // to it. Its attributes keep XML Schema types and get xs:string otherwise. Attribute
            // group references keep XML Schema or encoding names, and any other becomes a
            // reference named 'string'. A base outside XML Schema moves to the target namespace
            // and is queued. A restriction yields an extension with neither base nor attributes.
            XmlSchemaSimpleContent createdModel = new XmlSchemaSimpleContent();

            XmlSchemaSimpleContentExtension extension = new XmlSchemaSimpleContentExtension();
            XmlSchemaSimpleContentExtension originalExtension = contentModel.Content as XmlSchemaSimpleContentExtension;
            if (originalExtension != null)
            {
                foreach (XmlSchemaObject item in originalExtension.Attributes)
                {
                    XmlSchemaAttribute attr = item as XmlSchemaAttribute;
                    XmlSchemaAttributeGroupRef group = item as XmlSchemaAttributeGroupRef;
                    if (attr != null)
                    {
                        bool isLang = attr.Name == "lang";
                        XmlSchemaAttribute newAttr = new XmlSchemaAttribute { Name = attr.Name };
                        if (attr.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
                        {
                            newAttr.SchemaTypeName = new XmlQualifiedName(attr.SchemaTypeName.Name, DEFAULT_SCHEMA_NS);
                        }
                        else
                        {
                            newAttr.SchemaTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                        }
                        extension.Attributes.Add(newAttr);
                    }
                    else if (group != null)
                    {
                        XmlSchemaAttributeGroupRef newGroup = new XmlSchemaAttributeGroupRef();
                        if (group.RefName.Namespace == DEFAULT_SCHEMA_NS)
                        {
                            newGroup.RefName = new XmlQualifiedName(group.RefName.Name, DEFAULT_SCHEMA_NS);
                        }
                        else if (group.RefName.Namespace == ENCODING_NS)
                        {
                            newGroup.RefName = new XmlQualifiedName(group.RefName.Name, ENCODING_NS);
                        }
                        else
                        {
                            newGroup.RefName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                        }
                        extension.Attributes.Add(newGroup);
                    }
                }
                if (originalExtension.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                    extension.BaseTypeName = new XmlQualifiedName(originalExtension.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                else
                {
                    extension.BaseTypeName = new XmlQualifiedName(originalExtension.BaseTypeName.Name, ALLADOR_NAMESPACE);
                    if (!_baseTypesToAdd.Contains(extension.BaseTypeName)) _baseTypesToAdd.Add(extension.BaseTypeName);
                }
            }

            createdModel.Content = extension;
            return createdModel;
        }

        /// <summary>
        /// Creates simple type from base type
        /// </summary>
        /// <param name="originalType"></param>
        /// <param name="originalTypeName"></param>
        /// <param name="createdType"></param>
        /// <returns></returns>
        private T CreateSimpleType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, T createdType) where T : XmlSchemaType, new()
        {
            // XML Schema or SOAP encoding types other than anyType are returned as the original
            // object. Other types become a new T carrying the original's name (or
            // originalTypeName's) and annotation. A simple type with a base also gets content
            // built by CreateContent from the base type's content, not from its own. The
            // createdType argument is replaced at once.
            createdType = new T();
            if (originalType != null)
            {
                if (originalType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS || originalType.QualifiedName.Namespace == ENCODING_NS)
                {
                    if (originalType.QualifiedName.Name != AnyType.ANY_TYPE)
                        return (T)originalType;
                }

                if (!String.IsNullOrEmpty(originalType.Name))
                    createdType.Name = originalType.Name;
                else
                    createdType.Name = originalTypeName.Name;
                createdType.Annotation = originalType.Annotation;
                if (originalType is XmlSchemaSimpleType)
                {
                    XmlSchemaSimpleType tempOriginalType = originalType as XmlSchemaSimpleType;
                    if (tempOriginalType.BaseXmlSchemaType != null)
                    {
                        (createdType as XmlSchemaSimpleType).Content = CreateContent((tempOriginalType.BaseXmlSchemaType as XmlSchemaSimpleType).Content);
                    }
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(originalTypeName.Name))
                    createdType.Name = originalTypeName.Name;
            }
            // An empty name becomes null so the type is written as anonymous; missing content then
            // defaults to a restriction of xs:string.
            if (String.IsNullOrEmpty(createdType.Name))
            {
                createdType.Name = null;
            }
            XmlSchemaSimpleType createdTypeSimple = createdType as XmlSchemaSimpleType;
            if (createdTypeSimple.Content == null)
            {
                XmlSchemaSimpleTypeRestriction restriction = new XmlSchemaSimpleTypeRestriction();
                restriction.BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                createdTypeSimple.Content = restriction;
            }
            if (createdType.Name == AnyType.ANY || createdType.Name == AnyType.ANY_SIMPLE_TYPE)
            {
                XmlSchemaHelper.MarkAnyType(createdType);
            }
            return createdType;
        }



        /// <summary>
        /// Creates content schema model
        /// </summary>
        /// <param name="xmlSchemaSimpleTypeContent"></param>
        /// <returns></returns>
        private XmlSchemaSimpleTypeContent CreateContent(XmlSchemaSimpleTypeContent xmlSchemaSimpleTypeContent)
        {
            // Restrictions not based on anySimpleType, unions and lists are reused as the same
            // objects. A restriction of anySimpleType, or any other content including null,
            // becomes a restriction of xs:string.
            XmlSchemaSimpleTypeContent createdContentModel = null;
            XmlSchemaSimpleTypeRestriction restriction = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeRestriction;
            XmlSchemaSimpleTypeUnion union = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeUnion;
            XmlSchemaSimpleTypeList list = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeList;
            if (restriction != null)
            {
                if (restriction.BaseTypeName.Name != "anySimpleType")
                {
                    createdContentModel = restriction as XmlSchemaSimpleTypeContent;
                }
                else
                {
                    createdContentModel = new XmlSchemaSimpleTypeRestriction();
                    (createdContentModel as XmlSchemaSimpleTypeRestriction).BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                }
            }
            else if (union != null) createdContentModel = union as XmlSchemaSimpleTypeContent;
            else if (list != null) createdContentModel = list as XmlSchemaSimpleTypeContent;
            else
            {
                createdContentModel = new XmlSchemaSimpleTypeRestriction();
                (createdContentModel as XmlSchemaSimpleTypeRestriction).BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
            }
            return createdContentModel;
        }

        /// <summary>
        /// Creates XML Schema from group
        /// </summary>
        /// <param name="particle"></param>
        /// <param name="parsedNames"></param>
        /// <param name="resolveBaseType"></param>
        /// <returns></returns>
        private XmlSchemaGroupBase CreateXmlSchemaGroup(XmlSchemaObject originalObject, XmlSchemaParticle particle, List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, bool resolveBaseType, GroupContext context)
        {
            return CreateXmlSchemaGroup(originalObject, particle, parsedNames, parsedElements, resolveBaseType, String.Empty, context);
        }

        /// <summary>
        /// Creates XML Schema from group
        /// </summary>
        /// <param name="particle"></param>
        /// <param name="parsedNames"></param>
        /// <param name="resolveBaseType"></param>
        /// <returns></returns>
        private XmlSchemaGroupBase CreateXmlSchemaGroup(XmlSchemaObject originalObject, XmlSchemaParticle particle, List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, bool resolveBaseType, string elementName, GroupContext context)
        {
            // Copies a group particle item by item into a group of the same kind. Elements become
            // copies whose types are referenced or inlined depending on base types and repetition.
            // Choices become ChoiceItems wrappers, xs:any and anyType elements are marked, and
            // nested groups are copied recursively. A particle that is not a group gives null.
            XmlSchemaGroupBase originalSchemaGroup = particle as XmlSchemaGroupBase;
            if (originalSchemaGroup == null) return null;

            XmlSchemaGroupBase createdSchemaGroup = CreateGroupBaseOnOriginalGroupType(particle);
            XmlSchemaGroupBase baseType = null;

            // With resolveBaseType, a complex type's derivation is flattened: the copied base
            // type's items come first, then the items of the derivation's own particle, then the
            // original group's items.
            if (resolveBaseType)
            {
                XmlSchemaComplexType type = originalObject as XmlSchemaComplexType;
                if (type != null && type.ContentModel != null)
                {

                    XmlSchemaComplexContentRestriction restriction = type.ContentModel.Content as XmlSchemaComplexContentRestriction;
                    XmlSchemaComplexContentExtension extension = type.ContentModel.Content as XmlSchemaComplexContentExtension;
                    XmlSchemaType currentType = null;
                    if (restriction != null)
                    {
                        currentType = _schemaSet.GlobalTypes[restriction.BaseTypeName] as XmlSchemaType;
                        baseType = restriction.Particle as XmlSchemaGroupBase;
                    }
                    else if (extension != null)
                    {
                        currentType = _schemaSet.GlobalTypes[extension.BaseTypeName] as XmlSchemaType;
                        baseType = extension.Particle as XmlSchemaGroupBase;
                    }

                    if (currentType is XmlSchemaComplexType)
                    {
                        XmlSchemaGroupBase createdBaseGroup = (this.CreateType<XmlSchemaComplexType>(currentType, currentType.QualifiedName, parsedNames, parsedElements, false, resolveBaseType, context) as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
                        if (createdBaseGroup != null)
                            foreach (var baseItem in createdBaseGroup.Items)
                            {
                                createdSchemaGroup.Items.Add((XmlSchemaObject)baseItem);
                            }

                        if (baseType != null)
                            foreach (var baseItem in CreateXmlSchemaGroup(currentType, baseType, parsedNames, parsedElements, false, context).Items)
                            {
                                createdSchemaGroup.Items.Add((XmlSchemaObject)baseItem);
                            }
                    }
                }
            }

            foreach (XmlSchemaObject item in originalSchemaGroup.Items)
            {
                // Saves the element count so ClearAddedElements can cut later additions back to
                // this point.
                if (parsedElements != null)
                    _nextElementItemIndex = parsedElements.Count;

                if (item is XmlSchemaAny)
                {
                    XmlSchemaAny newAny = new XmlSchemaAny();
                    XmlSchemaHelper.MarkAnyType(newAny);
                    createdSchemaGroup.Items.Add(newAny);
                }

                if (IsAnyTypeElement(item))
                {
                    XmlSchemaElement elementType = item as XmlSchemaElement;
                    XmlSchemaElement newElement = new XmlSchemaElement();
                    newElement.Name = elementType.Name;
                    newElement.MinOccurs = elementType.MinOccurs;
                    newElement.MaxOccurs = elementType.MaxOccurs;
                    newElement.IsNillable = elementType.IsNillable;
                    newElement.SchemaTypeName = new XmlQualifiedName("anyType", DEFAULT_SCHEMA_NS);
                    XmlSchemaHelper.MarkAnyType(newElement);
                    createdSchemaGroup.Items.Add(newElement);
                }
                else if (item is XmlSchemaElement)
                {
                    XmlSchemaElement element = item as XmlSchemaElement;
                    XmlSchemaElement createdElement = new XmlSchemaElement();
                    // SetName also stores the compiled type on the original element when it has no
                    // inline type.
                    SetName(element, createdElement, parsedElements);

                    createdElement.MinOccurs = element.MinOccurs;
                    createdElement.MaxOccurs = element.MaxOccurs;
                    // A list created here is local to this call; a caller that passed null still
                    // holds null.
                    if (parsedElements == null) parsedElements = new List<XmlSchemaElement>();
                    parsedElements.Add(createdElement);
                    // A reference is swapped for the global element it names, so the copy follows
                    // the referenced element's type.
                    element = ReplaceReferencedElement(element);
                    // Items the base type already supplies are skipped: when the original type
                    // derives from a known base type and the element belongs to that base's
                    // sequence, the reference to the base type covers it.
                    if (originalObject is XmlSchemaType)
                    {
                        XmlSchemaType org = originalObject as XmlSchemaType;
                        if (org.BaseXmlSchemaType != null)
                            if (_baseTypeNames.Contains(org.BaseXmlSchemaType.QualifiedName) && GetBaseElements(org.BaseXmlSchemaType.QualifiedName).Contains(element.QualifiedName))
                                continue;
                    }

                    ArrayType arrayType = IsArrayType(element);


                    // True when the element recurs below the current part's element deeper than
                    // the first level; it decides whether a base-typed element repeated per
                    // element is written by reference.
                    bool hasParent = HasParent(_currentOperationSchemaObject as XmlSchemaElement, element, 0, new List<XmlQualifiedName>());
                    bool typeIsBase = _baseTypeNames.Contains(element.SchemaTypeName);
                    // A base-typed element is written as a reference in the target namespace when
                    // it does not repeat, or when it repeats per element inside a recursive
                    // structure; its definition comes from the derived and base type handling.
                    if ((typeIsBase && arrayType == ArrayType.None) ||
                        (typeIsBase && arrayType == ArrayType.PerElement && hasParent))
                    {
                        createdElement.SchemaTypeName = new XmlQualifiedName(element.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                        if (element.Annotation != null)
                            createdElement.Annotation = (item as XmlSchemaElement).Annotation;
                        if (!Contains(createdSchemaGroup, createdElement))
                            createdSchemaGroup.Items.Add(createdElement);
                    }
                    else
                    {
                        if (element.Annotation != null && arrayType == ArrayType.None)
                            createdElement.Annotation = (item as XmlSchemaElement).Annotation;

                        if (element.SchemaType != null)
                        {
                            // A repeated element is wrapped: the copy gets a complex type whose
                            // sequence holds one unbounded element named after the element's type.
                            // Example: 'items' with maxOccurs 'unbounded' and type 'tns:Item'
                            // gives 'items' containing an unbounded 'Item'.
                            if ((arrayType == ArrayType.PerSequence) ||
                                ((arrayType == ArrayType.PerElement & !hasParent)))
                            {
                                string typeName = element.SchemaType.Name;
                                if (String.IsNullOrEmpty(typeName) && !element.SchemaTypeName.IsEmpty)
                                    typeName = element.SchemaTypeName.Name;
                                if (String.IsNullOrEmpty(typeName))
                                {
                                    // With no type name at all, the element name is doubled: 'row'
                                    // gives 'rowrow'.
                                    typeName = element.Name + element.Name;
                                }

                                if (!String.IsNullOrEmpty(typeName))
                                {
                                    XmlSchemaElement xmlSchemaElement = new XmlSchemaElement();
                                    xmlSchemaElement.MaxOccursString = "unbounded";
                                    xmlSchemaElement.Name = typeName;
                                    if (!_baseTypeNames.Contains(element.SchemaTypeName))
                                    {
                                        if (element.SchemaType is XmlSchemaComplexType)
                                        {
                                            // The parsedNames count is saved, and the list is cut
                                            // back after the copy, so types visited during the
                                            // copy do not block sibling elements from copying them
                                            // again.
                                            _nextNameItemIndex = parsedNames.Count;
                                            CreateComplexTypeSequenceElement(parsedNames, parsedElements, element, xmlSchemaElement, resolveBaseType, new GroupContext());
                                            ClearAddedElements(parsedNames, parsedElements);
                                        }
                                        else
                                        {
                                            CreateSimpleTypeSequenceElement(originalObject, element, xmlSchemaElement, context);
                                        }
                                    }
                                    else
                                    {
                                        // A base-typed item is referenced by name and marked
                                        // abstract through XmlSchemaHelper.
                                        xmlSchemaElement.SchemaTypeName = new XmlQualifiedName(element.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                                        if (element.Annotation != null)
                                            xmlSchemaElement.Annotation = (item as XmlSchemaElement).Annotation;
                                        AddAbstractIndication(xmlSchemaElement);
                                    }

                                    XmlSchemaComplexType complexType = new XmlSchemaComplexType();
                                    XmlSchemaSequence sequence = new XmlSchemaSequence();
                                    complexType.Particle = sequence;
                                    sequence.Items.Add(xmlSchemaElement);
                                    createdElement.SchemaType = complexType;
                                }
                                else if (element.SchemaType is XmlSchemaComplexType)
                                {
                                    _nextNameItemIndex = parsedNames.Count;
                                    CreateComplexTypeSequenceElement(parsedNames, parsedElements, element, createdElement, resolveBaseType, new GroupContext());
                                    ClearAddedElements(parsedNames, parsedElements);
                                }
                                else
                                {
                                    CreateSimpleTypeSequenceElement(originalObject, element, createdElement, context);
                                }

                            }
                            else if (element.SchemaType is XmlSchemaComplexType)
                            {
                                // A complex type that does not repeat is copied into the element.
                                if (parsedNames != null)
                                    _nextNameItemIndex = parsedNames.Count;
                                else _nextNameItemIndex = 0;
                                CreateComplexTypeSequenceElement(parsedNames, parsedElements, element, createdElement, resolveBaseType, new GroupContext());
                                ClearAddedElements(parsedNames, parsedElements);
                            }
                            else
                            {
                                CreateSimpleTypeSequenceElement(originalObject, element, createdElement, context);
                            }
                        }
                        else
                        {
                            // No type on the element even after SetName: its type name decides,
                            // see CreateOtherSequenceElement.
                            CreateOtherSequenceElement(element, createdElement, new GroupContext());
                        }

                        // An element whose name is already in the group is not added again.
                        if (!Contains(createdSchemaGroup, createdElement))
                            createdSchemaGroup.Items.Add(createdElement);
                    }
                }
                else if (item is XmlSchemaChoice)
                {

                    // Snapshots of the visited lists, restored before each alternative so that
                    // alternatives do not block each other's copies.
                    XmlSchemaElement[] parsedElementsArray = null;
                    XmlSchemaType[] parsedNamesArray = null;
                    if (parsedNames != null)
                    {
                        parsedNamesArray = new XmlSchemaType[parsedNames.Count];
                        parsedNames.CopyTo(parsedNamesArray);
                    }
                    if (parsedElements != null)
                    {
                        parsedElementsArray = new XmlSchemaElement[parsedElements.Count];
                        parsedElements.CopyTo(parsedElementsArray);
                    }
                    XmlSchemaChoice choice = new XmlSchemaChoice();
                    XmlSchemaChoice originalChoice = item as XmlSchemaChoice;
                    choice.MinOccurs = originalChoice.MinOccurs;
                    choice.MaxOccurs = originalChoice.MaxOccurs;
                    foreach (XmlSchemaObject element in originalChoice.Items)
                    {
                        if (parsedElementsArray != null) parsedElements = parsedElementsArray.ToList();
                        if (parsedNamesArray != null) parsedNames = parsedNamesArray.ToList();
                        // Only element alternatives with a resolvable type are kept; other
                        // alternatives are dropped.
                        if (element is XmlSchemaElement)
                        {
                            var choiceElement = element as XmlSchemaElement;
                            var choiceElementCreated = new XmlSchemaElement();
                            choiceElementCreated.Name = GetElementName(choiceElement);
                            choiceElementCreated.MinOccurs = choiceElement.MinOccurs;
                            choiceElementCreated.MaxOccurs = choiceElement.MaxOccurs;
                            XmlSchemaType elementType = choiceElement.SchemaType ?? choiceElement.ElementSchemaType;
                            if (elementType != null)
                            {
                                if (elementType is XmlSchemaSimpleType)
                                {
                                    CreateSimpleTypeSequenceElement(originalObject, choiceElement, choiceElementCreated, context);
                                }
                                else
                                {
                                    CreateComplexTypeSequenceElement(parsedNames, parsedElements, choiceElement, choiceElementCreated, resolveBaseType, context);
                                    ClearAddedElements(parsedNames, parsedElements);
                                }
                                choice.Items.Add(choiceElementCreated);
                            }
                        }
                    }
                    // The rebuilt choice is added inside a ChoiceItems element unless the group
                    // already holds a choice with the same element names.
                    if (!Contains(createdSchemaGroup, choice))
                    {

                        XmlSchemaElement choiceElement = CreateChoiceItemsElement(choice, context);
                        createdSchemaGroup.Items.Add(choiceElement);
                    }

                }
                else if (item is XmlSchemaGroup)
                {
                    // Group definitions and group references are copied recursively and added as
                    // nested groups.
                    XmlSchemaGroup group = item as XmlSchemaGroup;
                    XmlSchemaGroupBase groupBase = CreateXmlSchemaGroup(item, group.Particle, parsedNames, parsedElements, resolveBaseType, context);
                    createdSchemaGroup.Items.Add(groupBase);
                }
                else if (item is XmlSchemaGroupRef)
                {
                    XmlSchemaGroupRef group = item as XmlSchemaGroupRef;
                    XmlSchemaGroupBase groupBase = CreateXmlSchemaGroup(item, group.Particle, parsedNames, parsedElements, resolveBaseType, context);
                    createdSchemaGroup.Items.Add(groupBase);
                }
            }
            return createdSchemaGroup;
        }

        private string GetElementName(XmlSchemaElement element)
        {
            // A reference has no name of its own, so the qualified local name is used.
            if (!String.IsNullOrEmpty(element.Name)) return element.Name;
            return element.QualifiedName.Name;
        }

        /// <summary>
        /// Creates XmlSchemaGroupBase from original wsdl
        /// </summary>
        /// <param name="particle"></param>
        /// <returns></returns>
        private XmlSchemaGroupBase CreateGroupBaseOnOriginalGroupType(XmlSchemaParticle particle)
        {
            // Keeps the kind of group; any other particle becomes a sequence.
            if (particle is XmlSchemaSequence) return new XmlSchemaSequence();
            else if (particle is XmlSchemaChoice) return new XmlSchemaChoice();
            else if (particle is XmlSchemaAll) return new XmlSchemaAll();
            else return new XmlSchemaSequence();
        }

        /// <summary>
        /// Marks element as abstract
        /// </summary>
        /// <param name="element"></param>
        private void AddAbstractIndication(XmlSchemaElement element)
        {
            XmlSchemaHelper.MarkAsAbstract(element);
        }

        /// <summary>
        /// Clears added items 
        /// </summary>
        /// <param name="parsedElements"></param>
        private void ClearAddedElements(List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements)
        {
            // Example: with 5 parsed elements and a saved index of 3, the last 2 are removed. An
            // index of -1, or one not below the count, removes nothing.
            if (parsedElements != null && parsedElements.Count > _nextElementItemIndex && _nextElementItemIndex > -1)
            {
                parsedElements.RemoveRange(_nextElementItemIndex, parsedElements.Count - _nextElementItemIndex);
            }
            if (parsedNames != null && parsedNames.Count > _nextNameItemIndex && _nextNameItemIndex > -1)
            {
                parsedNames.RemoveRange(_nextNameItemIndex, parsedNames.Count - _nextNameItemIndex);
            }
        }

        private bool HasParent(XmlSchemaElement originalElement, XmlSchemaElement element, int currentLevel, List<XmlQualifiedName> visitedElements)
        {
            // Depth-first search from the part's element through the direct elements of complex
            // type groups. It is true on reaching an element with the same qualified name as
            // element above level 1, unless that element's parent group has more than one item.
            // currentLevel is pre-incremented for each child visited, so it grows with siblings as
            // well as depth; visitedElements prevents a name from being visited twice.
            if (originalElement == null) return false;
            if (originalElement.QualifiedName == element.QualifiedName && currentLevel > 1)
            {
                if (originalElement.Parent is XmlSchemaGroupBase)
                {
                    XmlSchemaGroupBase parent = originalElement.Parent as XmlSchemaGroupBase;
                    if (parent != null && parent.Items.Count > 1) return false;
                }
                return true;
            }
            XmlSchemaType type = originalElement.SchemaType;
            if (type == null) type = originalElement.ElementSchemaType;
            if (type != null)
            {
                if (type is XmlSchemaComplexType)
                {
                    var groupBase = (type as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
                    if (groupBase == null) groupBase = (type as XmlSchemaComplexType).ContentTypeParticle as XmlSchemaGroupBase;
                    if (groupBase != null)
                    {
                        foreach (XmlSchemaObject itemObj in groupBase.Items)
                        {
                            XmlSchemaElement item = itemObj as XmlSchemaElement;
                            if (item != null)
                            {
                                if (!visitedElements.Contains(item.QualifiedName))
                                {
                                    visitedElements.Add(item.QualifiedName);
                                    bool isParent = HasParent(item, element, ++currentLevel, visitedElements);
                                    if (isParent) return isParent;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private bool IsOperationNode(XmlSchemaElement element)
        {
            // True for a top-level schema element named like the current operation.
            return (element.Parent is XmlSchema && element.Name == _currentOperation.Name);
        }

        private bool IsAnyTypeElement(XmlSchemaObject originalItem)
        {
            // Checks for the local name 'anyType' on the compiled complex type, or on the type
            // name when the compiled type is not complex. Namespaces are not compared, and
            // non-elements such as xs:any give false.
            bool isAnyType = false;
            XmlSchemaElement elementObj = originalItem as XmlSchemaElement;
            if (elementObj != null)
            {
                XmlSchemaComplexType typeComplex = elementObj.ElementSchemaType as XmlSchemaComplexType;
                if (typeComplex != null)
                {
                    if (typeComplex.QualifiedName.Name == "anyType") isAnyType = true;
                }
                else if (elementObj.SchemaTypeName != null)
                {
                    if (elementObj.SchemaTypeName.Name == "anyType") isAnyType = true;
                }
            }
            return isAnyType;
        }

        /// <summary>
        /// Checks if elements are same
        /// </summary>
        /// <param name="group"></param>
        /// <param name="createdObject"></param>
        /// <returns></returns>
        private bool Contains(XmlSchemaGroupBase group, XmlSchemaObject createdObject)
        {
            // Elements match by name. A choice matches when IsTheSame finds an existing choice
            // with the same element names. Other objects give false.
            _contains = false;
            XmlSchemaElement element = createdObject as XmlSchemaElement;
            XmlSchemaChoice choice = createdObject as XmlSchemaChoice;
            if (element != null)
            {
                foreach (XmlSchemaObject item in group.Items)
                {
                    XmlSchemaElement schemaElement = item as XmlSchemaElement;
                    if (schemaElement != null)
                        if (schemaElement.Name == element.Name) _contains = true;
                }
            }
            else if (choice != null)
            {
                foreach (XmlSchemaObject item in group.Items)
                {

                    if (item is XmlSchemaChoice)
                    {
                        _contains = IsTheSame(choice, item as XmlSchemaChoice);
                        if (_contains)
                            break;
                    }
                }
            }
            return _contains;
        }

        public bool IsTheSame(XmlSchemaChoice first, XmlSchemaChoice second)
        {
            _isTheSame = false;
            // Example: choices (a, b) and (b, a) are the same; (a, b) and (a, c) are not; choices
            // with different item counts differ at once. Non-element items of the first choice are
            // ignored.
            if (first.Items.Count != second.Items.Count) return _isTheSame;

            foreach (XmlSchemaObject firstObj in first.Items)
            {
                XmlSchemaElement firstElement = firstObj as XmlSchemaElement;

                if (firstElement != null)
                {
                    var contains = false;
                    foreach (XmlSchemaObject schemaObj in second.Items)
                    {
                        XmlSchemaElement secondElement = schemaObj as XmlSchemaElement;
                        if (secondElement != null && secondElement.Name == firstElement.Name)
                        {
                            contains = true;
                            break;
                        }
                    }

                    if (!contains) return _isTheSame;
                }
            }
            _isTheSame = true;
            return _isTheSame;
        }

        private bool ArrayInsideElement(XmlSchemaElement originalElement)
        {
            // True when the element is the only item of its parent group.
            XmlSchemaGroupBase parent = originalElement.Parent as XmlSchemaGroupBase;
            if (parent != null && parent.Items.Count == 1) return true;
            return false;
        }

        private ArrayType IsArrayType(XmlSchemaElement originalElement)
        {
            // Example: maxOccurs 'unbounded' or '5' gives PerElement. '1' inside a parent sequence
            // with maxOccurs 'unbounded' gives PerSequence. Unset values on both give None.
            if (!String.IsNullOrEmpty(originalElement.MaxOccursString) && IndicatesArray(originalElement.MaxOccursString))
            {
                return ArrayType.PerElement;
            }
            XmlSchemaGroupBase group = originalElement.Parent as XmlSchemaGroupBase;
            if (group != null)
                if (!string.IsNullOrEmpty(group.MaxOccursString) && IndicatesArray(group.MaxOccursString))
                {
                    return ArrayType.PerSequence;
                }
            return ArrayType.None;
        }

        private bool IndicatesArray(string value)
        {
            const string one = "1";
            const string zero = "0";
            // Any text other than exactly '0' or '1' counts as repeating, so both '2' and
            // 'unbounded' do.
            return !(value == one || value == zero);
        }

        private void CreateOtherSequenceElement(XmlSchemaElement originalElement, XmlSchemaElement createdElement, GroupContext context)
        {
            // A type in the XML Schema namespace is referenced by name. Otherwise the global type
            // is looked up, its Name is cleared on the global object itself, and an anonymous copy
            // goes inline. An unknown type name leaves the element untyped.
            if (originalElement.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
            {
                createdElement.SchemaTypeName = originalElement.SchemaTypeName;
                return;
            }
            else
            {
                XmlSchemaType baseType = _schemaSet.GlobalTypes[originalElement.SchemaTypeName] as XmlSchemaType;
                if (baseType != null)
                {
                    baseType.Name = null;
                    if (baseType is XmlSchemaSimpleType)
                    {
                        createdElement.SchemaType = CreateType<XmlSchemaSimpleType>(baseType, baseType.QualifiedName, null, null, false, true, context);
                        createdElement.SchemaType.Name = null;
                    }
                    else if (baseType is XmlSchemaComplexType)
                    {
                        createdElement.SchemaType = CreateType<XmlSchemaComplexType>(baseType, baseType.QualifiedName, null, null, false, true, context);
                        createdElement.SchemaType.Name = null;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Adds complex type
        /// </summary>
        /// <param name="originalElement"></param>
        /// <param name="createdElement"></param>
        private void CreateComplexTypeSequenceElement(List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, XmlSchemaElement originalElement, XmlSchemaElement createdElement, bool resolveBaseType, GroupContext context)
        {
            // Resolves the element's inline or compiled type. A named type is copied once per
            // pass: a cached copy is reused, and a null marker in _createdTypes means the type is
            // being built higher up, so the element refers to it by name in the target namespace.
            // Named copies are referenced by name and kept in _referencedTypes for the compile
            // retry. An anonymous type already on the parsedNames path is skipped to stop
            // recursion.
            XmlSchemaType originalElementType = originalElement.SchemaType;
            if (originalElementType == null)
                originalElementType = originalElement.ElementSchemaType;
            // checks if created type already exists
            XmlSchemaType complexType = null;
            if (originalElementType != null)
            {
                if (originalElementType.QualifiedName != null && !originalElementType.QualifiedName.IsEmpty)
                {
                    if (_createdTypes.Keys.Contains(originalElementType.QualifiedName))
                    {
                        complexType = _createdTypes[originalElementType.QualifiedName];
                        // Reusing a copy that depends on the SOAP encoding namespace requires the
                        // encoding import.
                        if (ContainsTypeFromEncodingNs(complexType))
                            _encodingMustBeAdded = true;
                    }
                    else
                    {
                        // mark as processed
                        _createdTypes[originalElementType.QualifiedName] = null;
                        // typesOnly is true, so CreateType skips the single-item wrapping; the
                        // original element's name is passed along.
                        complexType = CreateType<XmlSchemaComplexType>(originalElementType, originalElementType.QualifiedName, parsedNames, parsedElements, false, resolveBaseType, originalElement.Name, true, context);
                        complexType.Name = originalElementType.QualifiedName.Name;
                        _createdTypes[originalElementType.QualifiedName] = complexType;
                    }
                    if (complexType == null)
                    {
                        XmlQualifiedName typeName =
                            new XmlQualifiedName(originalElementType.QualifiedName.Name, ALLADOR_NAMESPACE);
                        createdElement.SchemaTypeName = typeName;
                    }
                    else
                    {
                        if (_createdTypes.Keys.Contains(originalElementType.QualifiedName) && _createdTypes[originalElementType.QualifiedName].Name != null)
                        {
                            XmlQualifiedName validSchemaTypeName =
                                new XmlQualifiedName(_createdTypes[originalElementType.QualifiedName].Name, ALLADOR_NAMESPACE);
                            createdElement.SchemaTypeName = validSchemaTypeName;
                            _referencedTypes[validSchemaTypeName] = _createdTypes[originalElementType.QualifiedName];
                        }
                        else createdElement.SchemaType = complexType;
                    }
                }
                else
                {
                    if (!parsedNames.Contains(originalElementType))
                        createdElement.SchemaType = this.CreateType<XmlSchemaComplexType>(originalElementType, originalElementType.QualifiedName, parsedNames, parsedElements, false, resolveBaseType, originalElement.Name, true, context);
                }
            }
        }

        private bool ContainsTypeFromEncodingNsInGroup(XmlSchemaGroupBase group)
        {
            // Looks only at the inline types of the group's direct element children.
            if (group != null)
            {
                foreach (var item in group.Items)
                {
                    if (item is XmlSchemaElement)
                        if (ContainsTypeFromEncodingNs((item as XmlSchemaElement).SchemaType))
                        {
                            return true;
                        }
                }
            }

            return false;
        }

        private bool ContainsTypeFromEncodingNs(XmlSchemaType type)
        {
            // A simple type depends on the encoding namespace when it or its direct base is in it.
            // A complex type does when its base is in it, or when its particle or its complex
            // content does through a base name or a direct child's inline type.
            if (type == null)
                return false;

            if (type is XmlSchemaSimpleType)
            {
                if (type.QualifiedName.Namespace == ENCODING_NS)
                    return true;
                else if (type.BaseXmlSchemaType != null && type.BaseXmlSchemaType.QualifiedName.Namespace == ENCODING_NS)
                    return true;
            }
            else
            {
                XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
                if (complexType != null)
                {
                    if (complexType.BaseXmlSchemaType != null && complexType.BaseXmlSchemaType.QualifiedName.Namespace == ENCODING_NS)
                        return true;
                    XmlSchemaGroupBase group = complexType.Particle as XmlSchemaGroupBase;
                    if (ContainsTypeFromEncodingNsInGroup(group))
                        return true;

                    XmlSchemaComplexContent complexContent = complexType.ContentModel as XmlSchemaComplexContent;
                    if (complexContent != null)
                    {
                        XmlSchemaComplexContentRestriction restriction = complexContent.Content as XmlSchemaComplexContentRestriction;
                        XmlSchemaComplexContentExtension extension = complexContent.Content as XmlSchemaComplexContentExtension;
                        if (restriction != null && restriction.BaseTypeName.Namespace == ENCODING_NS)
                            return true;
                        else if (restriction != null && restriction.Particle != null)
                        {
                            group = restriction.Particle as XmlSchemaGroupBase;
                            if (ContainsTypeFromEncodingNsInGroup(group))
                                return true;
                        }
                        else if (extension != null && extension.BaseTypeName.Namespace == ENCODING_NS)
                            return true;
                        else if (extension != null && extension.Particle != null)
                        {
                            group = extension.Particle as XmlSchemaGroupBase;
                            if (ContainsTypeFromEncodingNsInGroup(group))
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates sequence element for simple type
        /// </summary>
        /// <param name="originalObject"></param>
        /// <param name="originalItem"></param>
        /// <param name="createdElement"></param>
        private void CreateSimpleTypeSequenceElement(XmlSchemaObject originalObject, XmlSchemaObject originalItem, XmlSchemaElement createdElement, GroupContext context)
        {
            // Same pattern as CreateComplexTypeSequenceElement, for simple types. XML Schema and
            // SOAP encoding type names are kept by name. Named types are copied once, cached and
            // referenced by name in the target namespace; anonymous ones are copied inline.
            XmlSchemaElement element = originalItem as XmlSchemaElement;
            XmlSchemaType originalElementType = element.SchemaType;
            if (originalElementType == null)
                originalElementType = element.ElementSchemaType;
            if (originalElementType == null)
                originalElementType = _schemaSet.GlobalTypes[element.SchemaTypeName] as XmlSchemaType;
            if (element.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS || element.SchemaTypeName.Namespace == ENCODING_NS)
            {
                createdElement.SchemaTypeName = element.SchemaTypeName;
                return;
            }
            // checks if created type already exists
            if (originalElementType.QualifiedName != null && !originalElementType.QualifiedName.IsEmpty)
            {
                XmlSchemaType type;
                if (_createdTypes.Keys.Contains(originalElementType.QualifiedName))
                {
                    type = _createdTypes[originalElementType.QualifiedName];
                    if (ContainsTypeFromEncodingNs(type))
                        _encodingMustBeAdded = true;
                }
                else
                {
                    // mark as processed
                    _createdTypes[originalElementType.QualifiedName] = null;
                    type = CreateType<XmlSchemaSimpleType>(originalElementType, originalElementType.QualifiedName, null, null, false, true, context);
                    type.Name = originalElementType.QualifiedName.Name;
                    _createdTypes[originalElementType.QualifiedName] = type;
                }

                if (type == null)
                {
                    XmlQualifiedName typeName = new XmlQualifiedName(
                        originalElementType.QualifiedName.Name, ALLADOR_NAMESPACE);
                    createdElement.SchemaTypeName = typeName;

                    return;
                }
                else
                {
                    if (_createdTypes.Keys.Contains(originalElementType.QualifiedName) && _createdTypes[originalElementType.QualifiedName].Name != null)
                    {
                        var typeName = new XmlQualifiedName(_createdTypes[originalElementType.QualifiedName].Name, ALLADOR_NAMESPACE);
                        createdElement.SchemaTypeName = typeName;
                        _referencedTypes[typeName] = _createdTypes[originalElementType.QualifiedName];
                    }
                    else createdElement.SchemaType = type;
                }
            }
            else
                createdElement.SchemaType = CreateType<XmlSchemaSimpleType>(originalElementType, originalElementType.QualifiedName, null, null, false, true, context);
        }

        private XmlSchemaElement ReplaceReferencedElement(XmlSchemaElement originalElement)
        {
            // For a reference, the global element receives the reference's annotation and, if it
            // has no inline type, its own compiled type as SchemaType. Both changes are made on
            // the global element inside _schemaSet.
            XmlSchemaAnnotation annotation = originalElement.Annotation;
            if (!originalElement.RefName.IsEmpty)
            {
                originalElement = GetReferencedElement(originalElement.RefName);
                originalElement.Annotation = annotation;

                if (originalElement.SchemaType == null && originalElement.ElementSchemaType != null)
                    originalElement.SchemaType = originalElement.ElementSchemaType;
            }
            return originalElement;
        }

        /// <summary>
        /// Sets element name
        /// </summary>
        /// <param name="originalElement"></param>
        /// <param name="createdElement"></param>
        /// <param name="parsedElements"></param>
        private static void SetName(XmlSchemaElement originalElement, XmlSchemaElement createdElement, List<XmlSchemaElement> parsedElements)
        {
            // The original element gets its compiled type as SchemaType, so later steps can read a
            // single property.
            if (originalElement.SchemaType == null && originalElement.ElementSchemaType != null)
                originalElement.SchemaType = originalElement.ElementSchemaType;

            // Name order: own name, then qualified name, then reference name; if none is set,
            // NullReferenceException is thrown.
            if (!String.IsNullOrEmpty(originalElement.Name))
                createdElement.Name = originalElement.Name;
            else if (!originalElement.QualifiedName.IsEmpty)
                createdElement.Name = originalElement.QualifiedName.Name;
            else if (!originalElement.RefName.IsEmpty)
                createdElement.Name = originalElement.RefName.Name;
            else
                throw new NullReferenceException("Name");
            if (createdElement.Name == AnyType.ANY)
            {
                XmlSchemaHelper.MarkAnyType(createdElement);
            }
        }

        private List<XmlQualifiedName> GetBaseElements(XmlQualifiedName xmlQualifiedName)
        {
            // Qualified names of the direct elements in a global complex type's sequence; empty
            // for simple, unknown or non-sequence types.
            List<XmlQualifiedName> returnList = new List<XmlQualifiedName>();
            XmlSchemaType type = _schemaSet.GlobalTypes[xmlQualifiedName] as XmlSchemaType;
            if (type != null && type is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
                var sequence = complexType.Particle as XmlSchemaSequence ?? complexType.ContentTypeParticle as XmlSchemaSequence;
                if (sequence == null) return returnList;
                foreach (XmlSchemaObject item in sequence.Items)
                {
                    if (item is XmlSchemaElement)
                        returnList.Add((item as XmlSchemaElement).QualifiedName);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Check if type has qualified name of x:string or x:anyType
        /// </summary>
        /// <param name="originalObject"></param>
        /// <returns></returns>
        private bool IsBaseType(XmlSchemaObject originalObject)
        {
            XmlSchemaComplexType complexType = originalObject as XmlSchemaComplexType;
            if (complexType == null) return false;
            if (_baseTypeNames.Contains(complexType.QualifiedName)) return true;
            return false;
        }

        /// <summary>
        /// Gets referenced element from Xml schemta set
        /// </summary>
        /// <param name="refName"></param>
        /// <returns></returns>
        private XmlSchemaElement GetReferencedElement(XmlQualifiedName refName)
        {
            // Null when refName is not a global element.
            if (_schemaSet.GlobalElements.Contains(refName))
                return _schemaSet.GlobalElements[refName] as XmlSchemaElement;

            return null;
        }

        /// <summary>
        /// Gets first base standard type - qualified name of //www.w3.org
        /// </summary>
        /// <param name="xmlSchemaType"></param>
        /// <returns></returns>
        private XmlSchemaType GetStandardBaseType(XmlSchemaType xmlSchemaType)
        {
            // Walks up the base chain to the first type in the XML Schema namespace. Example: Code
            // restricting BaseCode, which restricts xs:string, gives xs:string. Null when the
            // chain ends first.
            if (xmlSchemaType == null) return null;
            if (xmlSchemaType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS) return xmlSchemaType;
            return GetStandardBaseType(xmlSchemaType.BaseXmlSchemaType);
        }

        private void SetAnnotationForElement(XmlSchemaComplexType complexType, XmlQualifiedName nameOfElementWithBaseType, XmlSchemaAnnotation annotation)
        {
            // Sets the annotation on each element of the type's sequence, or of its extension's
            // sequence, whose qualified name matches.
            XmlSchemaParticle elements = complexType.Particle;
            if (elements == null && complexType.ContentModel != null && complexType.ContentModel.Content != null)
            {
                XmlSchemaComplexContentExtension extension = complexType.ContentModel.Content as XmlSchemaComplexContentExtension;
                if (extension != null) elements = extension.Particle;
            }

            if (elements != null)
            {
                foreach (XmlSchemaObject elem in (elements as XmlSchemaSequence).Items)
                {
                    XmlSchemaElement originalElement = elem as XmlSchemaElement;
                    if (originalElement.QualifiedName == nameOfElementWithBaseType) originalElement.Annotation = annotation;
                }
            }
        }
        /// <summary>
        /// Tried fix - removed all constraints (mainly for simple types
        /// </summary>
        /// <param name="type"></param>
        public void RemoveConstaints(XmlSchemaType type, List<XmlQualifiedName> alreadyVisited)
        {
            // Removes facets. A simple type loses its whole content. A complex type is walked
            // through its group's direct elements, recursing into their inline types. The passed
            // objects themselves are changed, and alreadyVisited stops repeats by qualified name.
            if (alreadyVisited == null)
                alreadyVisited = new List<XmlQualifiedName>();
            if (type is XmlSchemaSimpleType)
            {
                (type as XmlSchemaSimpleType).Content = null;
            }
            else if (type is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
                if (complexType.Particle is XmlSchemaGroupBase)
                {
                    foreach (var item in (complexType.Particle as XmlSchemaGroupBase).Items)
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaType schemaType = (item as XmlSchemaElement).SchemaType;
                            if (schemaType != null)
                            {
                                alreadyVisited.Add(type.QualifiedName);
                                if (!alreadyVisited.Contains(schemaType.QualifiedName))
                                    RemoveConstaints(schemaType, alreadyVisited);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converting text to Node
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private System.Xml.XmlNode[] TextToNode(string text)
        {
            // Wraps the text in a single text node from a throwaway document.
            XmlDocument doc = new XmlDocument();
            return new XmlNode[] { doc.CreateTextNode(text) };
        }

        /// <summary>
        /// Checks what base type original type element has
        /// </summary>
        /// <param name="xmlSchemaElement"></param>
        /// <param name="validatedElements"></param>
        /// <returns></returns>
        private bool ValidateIfBaseType(XmlSchemaObject xmlSchemaElement, XmlSchemaSet schemaSet, out XmlQualifiedName nameOfElementWithBaseType, out XmlQualifiedName nameOfBaseType, List<XmlSchemaElement> validatedElements)
        {
            // Recursive search for an element whose type name is the base of another type. For
            // complex types it walks the particle, or the extension's particle, and the result and
            // out names come from the last child visited. For other elements it is true when any
            // type in the set's schemas has that type name as its base outside the XML Schema
            // namespace; the out names are then the element's name and the base type's name.
            bool isBaseType = false;
            nameOfElementWithBaseType = null;
            nameOfBaseType = null;
            if (xmlSchemaElement is XmlSchemaElement)
            {
                XmlSchemaElement originalElement = xmlSchemaElement as XmlSchemaElement;
                XmlSchemaType originalType = originalElement.SchemaType;
                if (validatedElements == null) validatedElements = new List<XmlSchemaElement>();
                validatedElements.Add(originalElement);
                if (originalType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType originalComplexType = originalType as XmlSchemaComplexType;
                    XmlSchemaParticle elements = originalComplexType.Particle;
                    if (elements == null && originalComplexType.ContentModel != null && originalComplexType.ContentModel.Content != null)
                    {
                        XmlSchemaComplexContentExtension extension = originalComplexType.ContentModel.Content as XmlSchemaComplexContentExtension;
                        if (extension != null) elements = extension.Particle;
                    }
                    if (elements != null)
                    {
                        foreach (XmlSchemaObject elemObj in (elements as XmlSchemaGroupBase).Items)
                        {
                            XmlSchemaElement elem = elemObj as XmlSchemaElement;
                            if (elem == null || !validatedElements.Contains(elem))
                                isBaseType = ValidateIfBaseType(elem, schemaSet, out nameOfElementWithBaseType, out nameOfBaseType, validatedElements);
                        }
                    }
                }
                else
                {
                    foreach (XmlSchema schema in schemaSet.Schemas())
                    {
                        foreach (DictionaryEntry item in schema.SchemaTypes)
                        {
                            if (item.Value is XmlSchemaType)
                            {
                                XmlSchemaType schemaType = item.Value as XmlSchemaType;
                                if (schemaType.BaseXmlSchemaType != null &&
                                    schemaType.BaseXmlSchemaType.QualifiedName == (xmlSchemaElement as XmlSchemaElement).SchemaTypeName && schemaType.BaseXmlSchemaType.QualifiedName.Namespace != DEFAULT_SCHEMA_NS)
                                {
                                    isBaseType = true;
                                    nameOfElementWithBaseType = (xmlSchemaElement as XmlSchemaElement).QualifiedName;
                                    nameOfBaseType = schemaType.BaseXmlSchemaType.QualifiedName;
                                }
                            }
                        }
                    }
                }
            }
            return isBaseType;
        }

        /// <summary>
        /// Gets message parts from service description
        /// </summary>
        /// <param name="serviceDescription"></param>
        /// <param name="messageName"></param>
        /// <returns></returns>
        public List<MessagePart> GetMessageParts(ServiceDescription serviceDescription, string messageName)
        {
            // Returns every part of the named message in order, whether element- or type-based. An
            // empty name or an unknown message gives an empty list.
            List<MessagePart> returnList = new List<MessagePart>();
            if (String.IsNullOrEmpty(messageName))
                return returnList;

            if (serviceDescription.Messages[messageName] == null)
                return returnList;

            foreach (MessagePart part in serviceDescription.Messages[messageName].Parts)
            {
                if (part.Element.IsEmpty)
                {
                    returnList.Add(part);
                }
                else
                {
                    returnList.Add(part);
                }
            }
            return returnList;
        }

        private string GetWebServiceUrl(ServiceDescription serviceDescription)
        {
            // Returns the cached URL once it is set. Otherwise it takes the last SOAP address
            // location across all ports of the description and caches it.
            if (!String.IsNullOrEmpty(_wsUrl)) return _wsUrl;
            foreach (Service service in serviceDescription.Services)
            {
                foreach (Port port in service.Ports)
                {
                    foreach (var obj in port.Extensions)
                    {
                        SoapAddressBinding lUrl = obj as SoapAddressBinding;
                        if (lUrl != null)
                        {
                            _wsUrl = lUrl.Location;
                        }
                    }
                }
            }
            return _wsUrl;
        }
    }
}
