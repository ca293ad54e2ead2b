/*
 * Reads a WSDL description from a URL or file and turns each port-type operation into standalone
 * XML schemas for its input, output and fault messages. Parse loads the text, lets
 * WSDLParserHelper resolve services and imported or included schemas, maps endpoint names to
 * shared operation lists, and per operation calls GetSchema for input and output and the fault
 * builder for faults. GetSchema recreates the message types through the recursive CreateType,
 * CreateXmlSchemaGroup and CreateComplexContent in one fixed target namespace, then compiles the
 * result, adding referenced and derived types when compilation fails. Fields such as _schemaSet,
 * _createdTypes and _derivedTypes carry state between these calls within a Parse run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using Lanrinex;
using solvelio.Interfaces.Parsers;
using System.Web.Services.Description;
using System.Xml;
using System.Text;
using Tool.Parsers.Exceptions;
using System.Text.RegularExpressions;
using Tool;
using System.IO;
using System.Net;
using System.Threading;
using Operation = System.Web.Services.Description.Operation;

namespace Tool.Parsers
{
    public class WSDLParser : Parser, IWSDLParser
    {
        #region Properties
        /// <summary>
        /// Set when resolving services or imported and included schemas throws inside Parse. Parse
        /// then returns early and leaves Operations empty, so a caller has to check this after
        /// Parse rather than rely on an exception.
        /// </summary>
        public Exception LastException { get; set; }

        /// <summary>
        /// Address or file path given to the string constructor. ReadWsdlData uses it when no
        /// reader was supplied, and GetData hands it back unchanged through Url.
        /// </summary>
        private string _url;
        /// <summary>
        /// Cache for GetWebServiceUrl. Once it holds a non-empty value, later calls return it
        /// without looking at the description they were given.
        /// </summary>
        private string _wsUrl;
        /// <summary>
        /// Raw WSDL text of the service that Parse is currently walking. GetOperationHeaders
        /// reloads it into an XmlDocument to find header declarations by XPath, so it must be set
        /// before any schema is built for that service.
        /// </summary>
        private string _wsdl;
        /// <summary>
        /// WSDL text of every service visited by Parse, in visiting order. It is exposed as
        /// AllWsdls and passed on as WSDLs by GetData.
        /// </summary>
        private List<string> _allWsdls;
        /// <summary>
        /// Schema set compiled from the current description's inline schemas plus the imported
        /// ones. Nearly every lookup by type or element name (GlobalTypes, GlobalElements,
        /// AttributeGroups) reads this set, so CreateSchemaSet must have run before GetSchema.
        /// </summary>
        private XmlSchemaSet _schemaSet;
        /// <summary>
        /// Description that _schemaSet was built for. CreateSchemaSet compares it by reference to
        /// decide whether the cached set can be returned.
        /// </summary>
        private ServiceDescription _schemaSetDescription;
        /// <summary>
        /// Schemas reached through imports and includes, filled by Parse from WSDLParserHelper.
        /// CreateSchemaSet adds them to each set it builds unless a schema with the same target
        /// namespace is already in it.
        /// </summary>
        private List<XmlSchema> _importedSchemas = new List<XmlSchema>();
        /// <summary>
        /// Text form of _importedSchemas, in the same order, produced once by GetSchemasString in
        /// Parse and exposed as ImportedSchemas.
        /// </summary>
        private List<string> _importedSchemasString = new List<string>();
        /// <summary>
        /// Lazily built text of every schema in _schemaSet, see the XmlSchemas property.
        /// </summary>
        private List<string> _xmlSchemas;
        private WSDLReader _wsdlReader;
        /// <summary>
        /// True when the source address ends in .asmx, optionally followed by a query. It comes
        /// from the reader in the first constructor or from ReadWsdlData through its ref parameter.
        /// </summary>
        private bool _oldStyleWrapper;
        /// <summary>
        /// True while Parse builds the output and fault schemas of an operation. CreateType reads
        /// it to rename a wrapped array element after the first output part.
        /// </summary>
        private bool _isOutputProcessing;
        /// <summary>
        /// Builds the fault schema of each operation; it receives this parser in the constructor.
        /// </summary>
        private SoapFaultSchemaBuilder _faultBuilder;
        /// <summary>
        /// Maps an endpoint (port) name to its operations list. Several keys can point at the same
        /// list object, and the empty-string key holds the operations of port types that no
        /// endpoint uses.
        /// </summary>
        private Dictionary<string, List<WsdlOperation>> _operations = new Dictionary<string, List<WsdlOperation>>();
        /// <summary>
        /// Operation being processed in Parse; it is reset to null after each port type.
        /// IsOperationNode compares element names against its name.
        /// </summary>
        private Operation _currentOperation;
        /// <summary>
        /// Schema object of the message part whose type is being recreated. HasParent starts its
        /// search from it to decide whether an array element reappears deeper in that part's tree.
        /// </summary>
        private XmlSchemaObject _currentOperationSchemaObject;
        /// <summary>
        /// Qualified names of source types that other types derive from, as returned by
        /// XmlSchemaHelper.GetBaseTypes. Elements typed with one of these are emitted as by-name
        /// references into the target namespace instead of inline copies. CreateSchemaForElement
        /// clears and refills it per schema.
        /// </summary>
        private List<XmlQualifiedName> _baseTypeNames = new List<XmlQualifiedName>();
        /// <summary>
        /// Set to true by GetPortTypeName whenever a port's binding name matches a binding of the
        /// description.
        /// </summary>
        private bool _bindingFound;
        /// <summary>
        /// Holds the result of the latest Contains call; each call resets it to false first.
        /// </summary>
        private bool _contains;
        /// <summary>
        /// Holds the result of the latest IsTheSame call; each call resets it to false first.
        /// </summary>
        private bool _isTheSame;
        /// <summary>
        /// Raised when a recreated type restricts, or contains an element typed from, the SOAP
        /// encoding namespace. CreateSchemaForElement then adds an import of that namespace before
        /// recompiling and clears the flag again.
        /// </summary>
        private bool _encodingMustBeAdded;
        /// <summary>
        /// Cache from a source type's qualified name to its recreated copy, renewed per service in
        /// Parse and per schema in GetSchema. CreateComplexTypeSequenceElement stores null under a
        /// name while its copy is being built, so a recursive reference to the same type ends as a
        /// by-name reference instead of endless recursion.
        /// </summary>
        private Dictionary<XmlQualifiedName, XmlSchemaType> _createdTypes;
        /// <summary>
        /// Recreated named types that the generated schema refers to by name in the target
        /// namespace. When the first compile fails, CreateSchemaForElement adds each of them as a
        /// global type of the generated schema.
        /// </summary>
        private Dictionary<XmlQualifiedName, XmlSchemaType> _referencedTypes;
        /// <summary>
        /// Output message parts of the current operation, set by Parse before the output schema is
        /// built; CreateType reads them while _isOutputProcessing is true.
        /// </summary>
        private List<MessagePart> _currentOutputMessageParts = new List<MessagePart>();
        /// <summary>
        /// Position in the parsed-elements list recorded before descending into a child;
        /// ClearAddedElements cuts the list back to it. A value of -1 means no position is
        /// recorded, and ClearAddedElements then leaves the list alone.
        /// </summary>
        private int _nextElementItemIndex = -1;
        /// <summary>
        /// Position in the parsed-types list recorded before descending into a complex child;
        /// ClearAddedElements cuts the list back to it so types seen in one branch do not block the
        /// same type in a sibling. A value of -1 means no position is recorded.
        /// </summary>
        private int _nextNameItemIndex = -1;
        private Dictionary<XmlQualifiedName, List<XmlSchemaType>> _allDerivedTypes;
        /// <summary>
        /// Lightweight copies of every type derived from a base type in _schemaSet, filled once per
        /// schema by FillDerivedTypes. AddDerivedTypes and the compile fallbacks copy entries from
        /// here into the generated schema, matched by name.
        /// </summary>
        private List<XmlSchemaType> _derivedTypes = new List<XmlSchemaType>();
        /// <summary>
        /// Base type names, already moved into the target namespace, that recreated extensions
        /// refer to. CreateComplexContent and CreateSimpleContentModel add to it without
        /// duplicates, AddDerivedTypes pulls the matching derived copies, and
        /// CreateSchemaForElement clears it per schema.
        /// </summary>
        private List<XmlQualifiedName> _baseTypesToAdd = new List<XmlQualifiedName>();
        private int counter;
        private int _choicesCount;
        /// <summary>
        /// Port name to SOAP address location, filled by Parse; when two ports share a name, the
        /// first address found is kept.
        /// </summary>
        private Dictionary<string, string> _webServiceUlrs = new Dictionary<string, string>();
        /// <summary>
        /// Qualified name of xs:anyType; CreateType marks a copy of a type with exactly this name
        /// as an any type.
        /// </summary>
        private static XmlQualifiedName AnyTypeQualifiedName = new XmlQualifiedName("anyType", DEFAULT_SCHEMA_NS);
        public bool IsOldStyleWrapper { get { return _oldStyleWrapper; } }
        public Dictionary<string, List<WsdlOperation>> Operations { get { return _operations; } set { _operations = value; } }
        public List<string> AllWsdls { get { return _allWsdls; } }
        public string Url { get { return _url; } set { _url = value; } }
        public Dictionary<string, string> WebServiceUrls { get { return _webServiceUlrs; } }
        /// <summary>
        /// Only usable after the reader constructor; the string constructor leaves _wsdlReader
        /// null.
        /// </summary>
        public string WSDLUrl { get { return _wsdlReader.Source; } }
        public List<string> ImportedSchemas { get { return _importedSchemasString; } }

        /// <summary>
        /// Serializes each imported or included schema to text in list order; Parse calls it once
        /// after all schemas are resolved.
        /// </summary>
        private List<string> GetSchemasString()
        {
            List<string> result = new List<string>();
            foreach (XmlSchema importedSchema in _importedSchemas)
            {
                StringBuilder sb = new StringBuilder();
                // Schema.Write fills the StringBuilder through a StringWriter, so sb holds the
                // complete XML afterwards.
                importedSchema.Write(new StringWriter(sb));
                result.Add(sb.ToString());
            }
            return result;
        }

        public List<string> XmlSchemas
        {
            get
            {
                // The list is built on first read and then kept; a later change of _schemaSet is
                // not reflected unless the setter replaces the list.
                if (_xmlSchemas == null)
                {
                    _xmlSchemas = new List<string>();
                    // With no schema set yet, an empty list is cached, so later reads also return
                    // that empty list.
                    if (_schemaSet == null) { return _xmlSchemas; }
                    foreach (XmlSchema xmlSchema in _schemaSet.Schemas())
                    {
                        StringBuilder sb = new StringBuilder();
                        xmlSchema.Write(new StringWriter(sb));
                        _xmlSchemas.Add(sb.ToString());
                    }
                }
                return _xmlSchemas;
            }
            set { _xmlSchemas = value; }
        }

        #region Constants
        /// <summary>
        /// SOAP 1.2 envelope namespace, declared with the prefix from SOAP on each generated
        /// schema.
        /// </summary>
        const string SOAP_NS = "http://www.w3.org/2003/05/soap-envelope";
        /// <summary>
        /// XML Schema namespace; types in it are kept by name rather than copied, and it is the
        /// fallback for unknown attribute types.
        /// </summary>
        const string DEFAULT_SCHEMA_NS = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// The encoding namespace wrapped in double quotes; ContainsEncoding looks for this exact
        /// text in a serialized schema, so only an attribute value written in double quotes
        /// matches.
        /// </summary>
        const string ENCODING = "\"http://schemas.xmlsoap.org/soap/encoding/\"";
        /// <summary>
        /// SOAP encoding namespace; types from it are kept by name and trigger an import with this
        /// namespace as its schema location.
        /// </summary>
        const string ENCODING_NS = "http://schemas.xmlsoap.org/soap/encoding/";
        /// <summary>
        /// Target namespace of every schema CreateSchemaForElement generates. References to base
        /// types and to named recreated types are rewritten into this namespace so they resolve
        /// inside the generated schema.
        /// </summary>
        const string ALLADOR_NAMESPACE = "http://www.allador-software.example/WebSvcCon";
        const string ENCODING_STRING = "namespace=\"http://schemas.xmlsoap.org/soap/encoding/";
        const string VALID_ENCODING_STRING = "namespace=\"http://schemas.xmlsoap.org/soap/encoding/\" schemaLocation=\"http://schemas.xmlsoap.org/soap/encoding/";
        /// <summary>
        /// Prefix bound to the target namespace on each generated schema.
        /// </summary>
        const string ALLADOR_NAMESPACE_PREFIX = "orbWSC";
        const string XS_ANY = "<xs:any";
        const string VALID_XS_ANY = "<xs:any namespace=\"##other\" ";
        const string SOAP = "soap";

        /// <summary>
        /// Names compared against type and element names to spot any-type constructs, which are
        /// then marked through XmlSchemaHelper.MarkAnyType.
        /// </summary>
        class AnyType
        {
            public const string ANY_TYPE = "anyType";
            public const string ANY_SIMPLE_TYPE = "anySimpleType";

            public const string ANY = "any";
        }
        #endregion Constants
        #endregion Properties

        /// <summary>
        /// Counter shared through one recursive build so that wrapper elements for choices get
        /// distinct names: the first is ChoiceItems, the next ChoiceItems1, then ChoiceItems2. Many
        /// callers pass a new instance, which restarts the numbering.
        /// </summary>
        public class GroupContext
        {
            public int ChoiceCount;
        }

        /// <summary>
        /// Result of IsArrayType: PerElement when the element itself has maxOccurs unbounded,
        /// PerSequence when only its enclosing group has, None otherwise.
        /// </summary>
        private enum ArrayType
        {
            PerSequence,
            PerElement,
            None
        }

        #region Constructors
        /// <summary>
        /// Takes source, locality, old-style flag, HTTP status, response and credentials from a
        /// reader that has already fetched the WSDL; Parse then uses the reader's Data and Source
        /// instead of downloading.
        /// </summary>
        public WSDLParser(WSDLReader wsdlReader, Lanrinex.Lanrinex lanrinex)
            : base(wsdlReader.Source, wsdlReader.IsLocal, lanrinex)
        {
            _wsdlReader = wsdlReader;
            _oldStyleWrapper = _wsdlReader.IsOldStyleWrapper;
            _allWsdls = new List<string>();
            // The fault builder keeps a reference to this parser.
            _faultBuilder = new SoapFaultSchemaBuilder(this);
            if (wsdlReader != null)
            {
                ResponseStatusCode = wsdlReader.ResponseStatusCode;
                Response = wsdlReader.Response;
                Credentials = wsdlReader.Credentials;
            }
        }
        
        /// <summary>
        /// Parse will fetch or read the WSDL itself through ReadWsdlData, using source and
        /// isLocalSource.
        /// </summary>
        public WSDLParser(string source, bool isLocalSource, Lanrinex.Lanrinex lanrinex)
            : base(source, isLocalSource, lanrinex)
        {
            _isLocalSource = isLocalSource;
            _allWsdls = new List<string>();
            _faultBuilder = new SoapFaultSchemaBuilder(this);
            // A null source is rejected with the parameter name url.
            if (source == null) { throw new ArgumentNullException("url"); }
            _url = source;
        }
        #endregion Constructors

        #region Interface IWSDLParser
        /// <summary>
        /// XmlSchemas in the result carries the imported and included schema texts from Parse, not
        /// the compiled set exposed by the XmlSchemas property.
        /// </summary>
        public IWSDLParserOutputData GetData()
        {
            return new WSDLParserOutputData
            {
                IsOldStyleWrapper = IsOldStyleWrapper,
                Operations = Operations,
                Url = Url,
                WSDLs = AllWsdls,
                XmlSchemas = ImportedSchemas,
                Credentials = Credentials,
                WebServiceUrls = WebServiceUrls
            };
        }
        #endregion Interface IWSDLParser

        /// <summary>
        /// Remote sources are tried first with a ?wsdl suffix, then with a /mex suffix, stopping at
        /// the first non-empty answer; a local source is read as a file. Example: "Svc.asmx" is
        /// tried as "Svc.asmx?wsdl" and, if that yields nothing, as "Svc.asmx/mex". Every attempt
        /// is recorded for the error message.
        /// </summary>
        public string ReadWsdlData(string url, bool isLocal, ref bool oldStyleWrapper)
        {
            string wsdlData = "";
            // Trimmed before the check, so an all-whitespace url counts as empty and throws
            // ArgumentNullException.
            url = url.Trim();
            string fixedUrl = string.Empty;
            List<string> triedUrls = new List<string>();
            if (string.IsNullOrEmpty(url)) { throw new ArgumentNullException("Url"); }
            
            LongParsingWrapper.UpdateStatus(Language.Text(LanguageConstants.ParserReadWsdl, url));
            if (!isLocal)
            {
                // wsdlData starts empty, so the ?wsdl attempt is always made first for a remote
                // source.
                if (wsdlData == string.Empty)
                {
                    // The suffix is appended only when the url does not already end in ?wsdl,
                    // compared case-insensitively, so "x?WSDL" is used as given.
                    fixedUrl = url + (Regex.Match(url, @"\?wsdl$", RegexOptions.IgnoreCase).Success ? "" : "?wsdl");
                    wsdlData = GetSchemaFromUrl(fixedUrl);
                    // An entry gets the error message appended when _lastException is set after
                    // the fetch; otherwise only the address is recorded.
                    if (_lastException != null) { triedUrls.Add(string.Format("{0}: {1}", fixedUrl, _lastException.Message)); }
                    else { triedUrls.Add(fixedUrl); }
                }
                // The /mex attempt runs only when the ?wsdl attempt returned an empty string.
                if (wsdlData == string.Empty)
                {
                    fixedUrl = url + (Regex.Match(url, @"/mex$", RegexOptions.IgnoreCase).Success ? "" : "/mex");
                    wsdlData = GetSchemaFromUrl(fixedUrl);
                    if (_lastException != null) { triedUrls.Add(string.Format("{0}: {1}", fixedUrl, _lastException.Message)); }
                    else { triedUrls.Add(fixedUrl); }
                }
            }
            else if (isLocal)
            {
                fixedUrl = url;
                triedUrls.Add(fixedUrl);
                // A missing or unreadable file throws from File.ReadAllText, not
                // CannotReadWsdlException.
                wsdlData = File.ReadAllText(fixedUrl);
            }

            // An empty result with a 401 status is returned as an empty string instead of
            // throwing, leaving the status in ResponseStatusCode for the caller; Parse then
            // returns without operations.
            if (wsdlData == string.Empty && ResponseStatusCode != HttpStatusCode.Unauthorized)
            {
                throw new CannotReadWsdlException(triedUrls);
            }

            // Tested against the url as given, not the suffixed one. Example: "Svc.asmx" and
            // "Svc.asmx?wsdl" set the flag, "Svc.svc" clears it.
            oldStyleWrapper = Regex.Match(url, @".asmx(\?.*){0,1}$", RegexOptions.IgnoreCase).Success;

            return wsdlData;
        }
        
        public override void Parse()
        {
            string wsdlData = string.Empty;
            string localUrl = string.Empty;
            // Operations from an earlier Parse are dropped, so the dictionary holds only this
            // run's endpoints.
            _operations.Clear();
            // Without a reader the WSDL is loaded here; with one, the reader's already-loaded text
            // and source are used.
            if (_wsdlReader == null)
            {
                wsdlData = ReadWsdlData(_url, _isLocalSource, ref _oldStyleWrapper);
                localUrl = _url;
            } else
            {
                wsdlData = _wsdlReader.Data;
                localUrl = _wsdlReader.Source;
            }

            LongParsingWrapper.UpdateStatus(Language.Text(LanguageConstants.ParsingWebservice, _url));
            List<WSDLService> services = new List<WSDLService>();
            WSDLParserHelper wsdlHelper = null;

            // The helper gets the credentials so it can use them when resolving imported
            // documents.
            if (Credentials != null)
            {
                wsdlHelper = new WSDLParserHelper(Credentials);
            } else
            {
                wsdlHelper = new WSDLParserHelper();
            }

            // Empty WSDL text, as after an unauthorized response, ends Parse with no operations
            // and no error.
            if (string.IsNullOrEmpty(wsdlData)) { return; }
            try
            {
                // The locality flag comes from the reader when there is one, otherwise from the
                // constructor argument.
                if (_wsdlReader != null)
                {
                    services = wsdlHelper.GetWSDLWebServices(wsdlData, localUrl, _wsdlReader.IsLocal);
                    _importedSchemas = wsdlHelper.GetImportedSchemas(services, localUrl, _wsdlReader.IsLocal);
                } else
                {
                    services = wsdlHelper.GetWSDLWebServices(wsdlData, localUrl, _isLocalSource);
                    _importedSchemas = wsdlHelper.GetImportedSchemas(services, localUrl, _isLocalSource);
                }
                
                // Included schemas are appended after the imported ones; CreateSchemaSet later
                // skips any whose target namespace is already present.
                _importedSchemas.AddRange(wsdlHelper.GetIncludedSchemas(services, localUrl));
                _importedSchemasString = GetSchemasString();
            }
            catch (Exception ex)
            {
                // Resolution failures are stored, not thrown, and Parse stops before any operation
                // is built.
                LastException = ex;
                return;
            }
            // One web service object is created per Parse, and every operation below is created
            // under it.
            WsdlWebService webService = _lanrinex.CreateWsdlWebService(_lanrinex.GUID);
            List<WsdlOperation> webServiceOperations = null;

            // maxExecution counts operations across all port types of all services;
            // currentExecution is raised once per processed operation in the finally block below.
            int maxExecution = 0;
            int currentExecution = 0;
            foreach (var service in services)
            {
                // First pass: records the SOAP address of each port under the port's name, keeping
                // the first address when port names repeat.
                foreach (var serviceDesc in service.ServiceDescription.Services)
                {
                    foreach (Port port in ((Service)serviceDesc).Ports)
                    {
                        foreach (var extension in port.Extensions)
                        {
                            if (extension is SoapAddressBinding)
                            {
                                string url = (extension as SoapAddressBinding).Location;
                                if (!WebServiceUrls.ContainsKey(port.Name))
                                {
                                    WebServiceUrls.Add(port.Name, url);
                                }

                            }
                        }

                    }
                }
                foreach (PortType portType in service.ServiceDescription.PortTypes)
                {
                    maxExecution = maxExecution + portType.Operations.Count;
                }
            }
            // Renewed once per Parse here; GetSchema renews it again for each schema it builds.
            _referencedTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();
            foreach (WSDLService service in services)
            {
                // The WSDL text is kept for output and set as _wsdl so GetOperationHeaders reads
                // the document of this service.
                _allWsdls.Add(service.WSDLData);
                _wsdl = service.WSDLData;
                // Type copies are cached per service; GetSchema resets the cache again for each
                // schema.
                _createdTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();
                foreach (PortType portType in service.ServiceDescription.PortTypes)
                {
                    // Port types with the same name share one operations list. Each endpoint bound
                    // to this port type points at that list, so adding to webServiceOperations
                    // fills each of those endpoints.
                    if (!_operations.ContainsKey(portType.Name))
                    {
                        webServiceOperations = new List<WsdlOperation>();
                        // Candidate endpoints come from all services; the next check keeps only
                        // those whose port is bound to this port type. Example: with port type A
                        // bound at port PA and port type B at PB, the candidates for A are PA and
                        // PB, but only PA is mapped to A's list.
                        List<string> endpoints = GetEndpointsForPort(portType, services);
                        if (endpoints.Count > 0)
                        {
                            foreach (var endpoint in endpoints)
                            {
                                if (!_operations.ContainsKey(endpoint) && EndpointUsesPortType(endpoint, portType, services))
                                {
                                    _operations.Add(endpoint, webServiceOperations);
                                }
                            }
                        }
                        else
                        {
                            // A port type with no endpoint at all stores its operations under the
                            // empty-string key.
                            _operations.Add("", webServiceOperations);
                        }
                    }
                    foreach (Operation operation in portType.Operations)
                    {
                        // Exposed as a field so helpers deep in the recursion can see which
                        // operation is being converted.
                        _currentOperation = operation;
                        var tempCurrentService = service;
                        Operation tempCurrentOperation = operation;
                        try
                        {
                            string input = string.Empty;
                            string output = string.Empty;

                            // CreateSchemaSet builds _schemaSet on the first call for each service
                            // description.
                            CreateSchemaSet(tempCurrentService.ServiceDescription);

                            // An operation without an input or output message keeps an empty name,
                            // and GetMessageParts then returns no parts.
                            if (tempCurrentOperation.Messages.Input != null)
                            {
                                input = tempCurrentOperation.Messages.Input.Message.Name;
                            }
                            if (tempCurrentOperation.Messages.Output != null)
                            {
                                output = tempCurrentOperation.Messages.Output.Message.Name;
                            }
                            var inputMessages = GetMessageParts(tempCurrentService.ServiceDescription, input);
                            var outputMessages = GetMessageParts(tempCurrentService.ServiceDescription, output);
                            // The input schema is built with _isOutputProcessing false, so no
                            // output renaming happens for it.
                            var inlineInputSchema = GetSchema(tempCurrentService.ServiceDescription, inputMessages, tempCurrentOperation, true);
                            // Output state must be set before the output schema and fault schema
                            // are built; CreateType reads both fields while recreating array
                            // content.
                            _currentOutputMessageParts = outputMessages;
                            _isOutputProcessing = true;
                            var inlineOutputSchema = GetSchema(tempCurrentService.ServiceDescription, outputMessages, tempCurrentOperation, false);
                            var inlineFaultSchema = _faultBuilder.BuildSoapFaultSchema(service.ServiceDescription, operation.Faults);
                            _isOutputProcessing = false;
                            var webMethod = _lanrinex.CreateWsdlOperation(webService, webService.GUID);
                            webMethod.Available = true;
                            webMethod.Description = tempCurrentOperation.Documentation;
                            // The schemas are copied into the operation object, and the temporary
                            // LargeString instances are disposed right after.
                            webMethod.InputMessageSchema.CopyFrom(inlineInputSchema);
                            webMethod.OutputMessageSchema.CopyFrom(inlineOutputSchema);
                            webMethod.FaultMessageSchema.CopyFrom(inlineFaultSchema);
                            inlineInputSchema.Dispose();
                            inlineOutputSchema.Dispose();
                            inlineFaultSchema.Dispose();
                            // Both the display name and the method name are the WSDL operation
                            // name.
                            webMethod.Name = tempCurrentOperation.Name;
                            webMethod.MethodName = tempCurrentOperation.Name;
                            webServiceOperations.Add(webMethod);
                        } finally
                        {
                            // Counted in finally so an operation that throws is still counted
                            // before the exception leaves Parse.
                            currentExecution++;
                        }
                    }
                    _currentOperation = null;
                }
            }

            // Reports progress and sleeps in 100 ms steps while fewer operations have been counted
            // as processed than were counted up front.
            while (currentExecution != maxExecution)
            {
                LongParsingWrapper.UpdateStatus(Language.Text(LanguageConstants.ParserOutput, currentExecution, maxExecution));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Collects port names across every service: for a description with bindings, the port of
        /// each binding that has no HttpBinding extension; for a description without bindings,
        /// every named port. Parse filters the result with EndpointUsesPortType.
        /// </summary>
        private List<string> GetEndpointsForPort(PortType portType, List<WSDLService> services)
        {
            List<string> operations = new List<string>();
            foreach (var s in services)
            {
                if (s.ServiceDescription.Bindings.Count > 0)
                {
                    foreach (System.Web.Services.Description.Binding binding in s.ServiceDescription.Bindings)
                    {
                        bool isValid = true;
                        foreach (var item in binding.Extensions)
                        {
                            // A binding carrying an HttpBinding extension, as used for HTTP GET
                            // and POST, is skipped, so such ports get no operations list.
                            if (item is HttpBinding) { isValid = false; }
                        }
                        if (isValid)
                        {
                            string port = GetPortNameForBinding(binding);
                            // A binding that no port of its description uses yields an empty
                            // string and is not added.
                            if (string.Empty != port)
                            {
                                operations.Add(port);
                            }
                        }
                    }

                } else
                {
                    foreach (var item in s.ServiceDescription.Services)
                    {
                        foreach (Port port in ((Service)item).Ports)
                        {
                            if (port.Name != null && string.Empty != port.Name)
                            {
                                operations.Add(port.Name);
                            }
                        }
                    }
                }
            }
            return operations;
        }

        /// <summary>
        /// Returns the first port in the binding's own description whose binding local name equals
        /// the binding's name, or an empty string; namespaces of the names are not compared.
        /// </summary>
        private string GetPortNameForBinding(System.Web.Services.Description.Binding binding)
        {
            foreach (var item in binding.ServiceDescription.Services)
            {
                foreach (System.Web.Services.Description.Port port in ((Service)item).Ports)
                {
                    if (port.Binding.Name == binding.Name)
                    {
                        return port.Name;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True when the named port is bound to this port type, or when its description has no
        /// bindings.
        /// </summary>
        private bool EndpointUsesPortType(string endpoint, PortType portType, List<WSDLService> services)
        {
            foreach (var s in services)
            {
                foreach (var item in s.ServiceDescription.Services)
                {
                    foreach (Port port in ((Service)item).Ports)
                    {
                        // Port and endpoint are matched by name across all services, so the first
                        // service with a port of that name that passes the test decides.
                        if (port.Name == endpoint && (s.ServiceDescription.Bindings.Count == 0 || GetPortTypeName(port, s.ServiceDescription) == portType.Name))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Looks up the binding of the port by local name and returns that binding's port type
        /// name; when no binding matches, the port's own name is returned instead. If several
        /// bindings share the name, the last one wins.
        /// </summary>
        private string GetPortTypeName(Port port, ServiceDescription serviceDescription)
        {
            string portName = port.Name;
            System.Web.Services.Description.Binding secondBinding = null;
            foreach (System.Web.Services.Description.Binding binding in serviceDescription.Bindings)
            {
                if (binding.Name == port.Binding.Name)
                {
                    _bindingFound = true;
                    secondBinding = binding;
                }
            }
            if (secondBinding != null)
            {
                portName = secondBinding.Type.Name;
            }

            return portName;
        }
        /// <summary>
        /// Finds the binding holding an operation of this name, builds an XPath to the soap header
        /// declarations of its input or output, and turns each header's message part into a copy of
        /// the matching global element. The copies carry the element's inline or compiled type and
        /// are returned in document order.
        /// </summary>
        private List<XmlSchemaElement> GetOperationHeaders(ServiceDescription serviceDescription, Operation operation, bool isInput, XmlSchemaSet schemaSet)
        {
            string bindingName = string.Empty;
            string messageDirection = "input";
            if (!isInput)
            {
                messageDirection = "output";
            }
            List<XmlSchemaElement> headerElements = new List<XmlSchemaElement>();
            foreach (System.Web.Services.Description.Binding binding in serviceDescription.Bindings)
            {
                // The search stops at the first binding that has an operation of this name; later
                // bindings are not looked at.
                if (!string.IsNullOrEmpty(bindingName)) { break; }
                foreach (OperationBinding op in binding.Operations)
                {
                    if (op.Name == operation.Name)
                    {
                        bindingName = binding.Name;
                        break;
                    }
                }
            }

            // Headers are read from the raw WSDL XML of the current service rather than from the
            // ServiceDescription object.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(_wsdl);
            XmlQualifiedName[] namespaces = serviceDescription.Namespaces.ToArray();
            XmlNamespaceManager xmlnsmgr = new XmlNamespaceManager(doc.NameTable);
           
            // Each namespace declared on the description is registered with its prefix; the
            // default namespace is registered as "default" because an XPath step needs a prefix to
            // match a namespaced element.
            foreach (XmlQualifiedName ns in namespaces)
            {
                if (string.IsNullOrEmpty(ns.Name))
                {
                    xmlnsmgr.AddNamespace("default", ns.Namespace);
                }
                else
                {
                    xmlnsmgr.AddNamespace(ns.Name, ns.Namespace);
                }
            }
            
            // An empty query means some step of the path was not found, and no headers are
            // returned.
            string query = BuildXPathForHeaders(doc, messageDirection, bindingName, operation.Name, xmlnsmgr);
            if (!string.IsNullOrEmpty(query))
            {
                foreach (XmlNode header in doc.SelectNodes(query, xmlnsmgr))
                {
                    // The message attribute must have the form prefix:Name; an unprefixed value
                    // gives an empty name and matches no message.
                    string messageName = GetMessageName(header);
                    string partName = GetPartName(header);
                    foreach (Message message in serviceDescription.Messages)
                    {
                        if (message.Name == messageName)
                        {
                            foreach (MessagePart part in message.Parts)
                            {
                                if (part.Name == partName)
                                {
                                    XmlQualifiedName element = part.Element;
                                    // Parts declared with a type instead of an element produce no
                                    // header.
                                    if (element != (XmlQualifiedName)null)
                                    {
                                        // Global elements are matched by local name only, so
                                        // same-named elements in several namespaces each add a
                                        // header.
                                        foreach (DictionaryEntry gloablElement in schemaSet.GlobalElements)
                                        {
                                            XmlSchemaElement globalElement = gloablElement.Value as XmlSchemaElement;
                                            if (globalElement.Name == element.Name)
                                            {
                                                // A fresh element keeps the name and type of the
                                                // global one; the inline SchemaType is preferred,
                                                // otherwise the compiled ElementSchemaType is used.
                                                XmlSchemaElement newElement = new XmlSchemaElement();
                                                newElement.Name = globalElement.Name;
                                                if (globalElement.SchemaType != null)
                                                {
                                                    newElement.SchemaType = globalElement.SchemaType;
                                                }
                                                else
                                                {
                                                    newElement.SchemaType = globalElement.ElementSchemaType;
                                                }
                                                headerElements.Add(newElement);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return headerElements;
        }
        
        private string BuildXPathForHeaders(XmlDocument document, string messageDirection, string bindingName, string operationName, XmlNamespaceManager xmlnsmgr)
        {
            XmlNode parentNode = null;
            StringBuilder xPathBuilder = new StringBuilder();

            // The search for definitions starts at the document element itself, which
            // GetNamespaceForNode also tests.
            string definitionsNamespace = GetNamespaceForNode(document.DocumentElement, "definitions", document, xmlnsmgr);
            if (definitionsNamespace != String.Empty)
            {
                xPathBuilder.Append(definitionsNamespace + ":definitions/");
                parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);
                if (parentNode != null)
                {
                    string bindingNamespace = GetNamespaceForNode(parentNode, "binding", document, xmlnsmgr);
                    if (bindingNamespace != String.Empty)
                    {
                        xPathBuilder.AppendFormat(bindingNamespace + ":binding[@name='{0}']/", bindingName);
                        parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);
                        if (parentNode != null)
                        {
                            string operationNamespace = GetNamespaceForNode(parentNode, "operation", document, xmlnsmgr);
                            if (operationNamespace != String.Empty)
                            {
                                xPathBuilder.AppendFormat(operationNamespace + ":operation[@name='{0}']/", operationName);
                                parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);
                                if (parentNode != null)
                                {
                                    string directionNamespace = GetNamespaceForNode(parentNode, messageDirection, document, xmlnsmgr);
                                    if (directionNamespace != String.Empty)
                                    {
                                        // messageDirection is either input or output, chosen by
                                        // GetOperationHeaders.
                                        xPathBuilder.Append(directionNamespace + ":" + messageDirection + "/");
                                        parentNode = GetParentNode(xPathBuilder, document, xmlnsmgr);
                                        if (parentNode != null)
                                        {
                                            string headerNamespace = GetNamespaceForNode(parentNode, "header", document, xmlnsmgr);
                                            if (headerNamespace != String.Empty)
                                            {
                                                xPathBuilder.Append(headerNamespace + ":header");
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
        /// Drops one trailing slash from the partial path, evaluates it and returns the first node
        /// selected, or null when none is.
        /// </summary>
        private XmlNode GetParentNode(StringBuilder xPathBuilder, XmlDocument document, XmlNamespaceManager nsmgr)
        {
            XmlNode parentNode = null;
            string query = xPathBuilder.ToString();
            if (query.EndsWith("/"))
            {
                query = query.Remove(query.Length - 1, 1);
            }
            XmlNodeList nodes = document.SelectNodes(query, nsmgr);
            if (nodes != null && nodes.Count > 0)
            {
                parentNode = nodes[0];
            }
            return parentNode;
        }
        /// <summary>
        /// Depth-first search from parentElement for the first node with the given local name,
        /// returning the registered prefix whose namespace equals that node's namespace. Returns an
        /// empty string for a null start, when no node matches, or when no registered prefix maps
        /// to its namespace. The prefix may be "default", which GetOperationHeaders registered for
        /// the default namespace.
        /// </summary>
        private string GetNamespaceForNode(XmlNode parentElement, string elementLocalName, XmlDocument document, XmlNamespaceManager xmlnsmgr)
        {
            string result = string.Empty;
            if (parentElement == null) { return result; }
            if (parentElement.LocalName == elementLocalName)
            {
                foreach (var item in xmlnsmgr.GetNamespacesInScope(XmlNamespaceScope.All))
                {
                    if (item.Value == parentElement.NamespaceURI)
                    {
                        result = item.Key;
                        break;
                    }
                }
            } else
            {
                foreach (XmlNode node in parentElement.ChildNodes)
                {
                    result = GetNamespaceForNode(node, elementLocalName, document, xmlnsmgr);
                    if (result != string.Empty) { break; }
                }
            }
            return result;
        }

        /// <summary>
        /// Same search as GetNamespaceForNode, but also reports the matching node through
        /// parentNode. parentNode is set only when parentElement itself matches; deeper matches go
        /// through GetNamespaceForNode, and parentNode then stays null.
        /// </summary>
        private string GetNamespaceForNodeOperation(XmlNode parentElement, string elementLocalName, string operationName, XmlDocument document, XmlNamespaceManager xmlnsmgr, out XmlNode parentNode)
        {
            parentNode = null;
            string result = string.Empty;
            if (parentElement == null) { return result; }
            if (parentElement.LocalName == elementLocalName)
            {
                foreach (var item in xmlnsmgr.GetNamespacesInScope(XmlNamespaceScope.All))
                {
                    if (item.Value == parentElement.NamespaceURI)
                    {
                        parentNode = parentElement;
                        result = item.Key;
                        break;
                    }
                }
            }
            else
            {
                foreach (XmlNode node in parentElement.ChildNodes)
                {
                    result = GetNamespaceForNode(node, elementLocalName, document, xmlnsmgr);
                    if (result != string.Empty) { break; }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the header's part attribute, or an empty string when it has none.
        /// </summary>
        private string GetPartName(XmlNode header)
        {
            string partName = string.Empty;
            if (header.Attributes["part"] != null)
            {
                partName = header.Attributes["part"].Value;
            }
            return partName;
        }
        /// <summary>
        /// Returns the local part of the header's message attribute. Example: "tns:AuthHeader"
        /// gives "AuthHeader"; a value with no colon, or more than one, gives an empty string.
        /// </summary>
        private string GetMessageName(XmlNode header)
        {
            string messageName = string.Empty;
            string[] splitters = header.Attributes["message"].Value.Split(new char[] { ':' });
            if (splitters.Length == 2)
            {
                messageName = splitters[1];
            }
            return messageName;
        }

        /// <summary>
        /// Resets the per-schema caches, maps each message part to a schema object, builds the
        /// operation schema and writes it indented into a new LargeString. Every call starts with
        /// empty caches, so input and output schemas each carry their own copies of shared types.
        /// </summary>
        internal LargeString GetSchema(ServiceDescription description, List<MessagePart> messagePartNames, Operation operation, bool isInput)
        {

            _referencedTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();
            _createdTypes = new Dictionary<XmlQualifiedName, XmlSchemaType>();
            _derivedTypes = new List<XmlSchemaType>();
            // The part-to-object map decides the shape of the result: one entry takes the
            // single-part path of CreateSchemaForElement, any other count the sequence path.
            Dictionary<MessagePart, XmlSchemaObject> createdSchemaObjects = CreateSchemaForMessageParts(messagePartNames, description);
            var schema = CreateSchemaForElement(createdSchemaObjects, description, operation, isInput, new GroupContext());
            LargeString schemaResult = new LargeString();
            if (schema != null)
            {
                using (TextWriter tw = schemaResult.CreateWriter())
                {
                    schema.Write(XmlWriter.Create(tw, new XmlWriterSettings() { Indent = true }));
                }
            }
            return schemaResult;
        }

        /// <summary>
        /// Maps each message part to a schema object in three passes. First a global element whose
        /// local name and namespace match the part's element (or the part's name when it has no
        /// element). Then, while nothing has matched yet, a global complex type of that name. Last,
        /// for parts still unmatched, a new element built from the part's declared type. Parts that
        /// match nothing in any pass are left out of the map.
        /// </summary>
        private Dictionary<MessagePart, XmlSchemaObject> CreateSchemaForMessageParts(List<MessagePart> messagePartNames, ServiceDescription description)
        {
            List<string> parsedParameters = new List<string>();
            List<XmlSchema> tempSchemas = new List<XmlSchema>();
            Dictionary<MessagePart, XmlSchemaObject> createdObjects = new Dictionary<MessagePart, XmlSchemaObject>();
            XmlSchemaSet schemaSet = new XmlSchemaSet();

            foreach (MessagePart messageName in messagePartNames)
            {
                string messName = string.Empty;
                // Example: a part "parameters" with element tns:GetUser is searched as "GetUser";
                // a part "id" typed xs:int has an empty element and is searched as "id".
                if (messageName.Element.IsEmpty)
                {
                    messName = messageName.Name;
                }
                else
                {
                    messName = messageName.Element.Name;
                }
                foreach (DictionaryEntry schemaObject in _schemaSet.GlobalElements)
                {
                    XmlSchemaElement schemaElement = schemaObject.Value as XmlSchemaElement;
                    // For a type-based part the element's namespace is empty, so only a global
                    // element in no namespace can match here.
                    if (schemaElement != null && schemaElement.Name == messName && (schemaElement.QualifiedName.Namespace == messageName.Element.Namespace))
                    {
                        bool loadMessage = false;
                        // A simple-typed global element is wrapped only when a part with this name
                        // and element belongs to a message with exactly one part. The inner breaks
                        // leave only the parts loop, so later messages are still checked and can
                        // still set loadMessage.
                        if (schemaElement.ElementSchemaType is XmlSchemaSimpleType)
                        {

                            foreach (Message message in description.Messages)
                            {
                                foreach (MessagePart part in message.Parts)
                                {

                                    if (part.Name == messName && part.Element == messageName.Element)
                                    {
                                        if (message.Parts.Count == 1)
                                        {

                                            loadMessage = true;
                                            break;
                                        }
                                        break;
                                    }
                                }
                            }

                        }
                        if (!loadMessage)
                        {
                            // The global element is used as is, and the break ends the search
                            // through global elements for this part.
                            createdObjects.Add(messageName, schemaElement);
                            parsedParameters.Add(messageName.Name);
                            break;

                        }
                        // Example: a one-part message whose part "value" points at element "Price"
                        // of type xs:decimal becomes an element "value" whose sequence holds the
                        // "Price" element.
                        XmlSchemaElement element = new XmlSchemaElement() { Name = messageName.Name };
                        XmlSchemaComplexType type = new XmlSchemaComplexType();
                        XmlSchemaSequence seq = new XmlSchemaSequence();
                        seq.Items.Add((XmlSchemaObject)schemaElement);
                        type.Particle = seq;
                        element.SchemaType = type;
                        createdObjects.Add(messageName, element);
                        parsedParameters.Add(messageName.Name);
                        break;

                    }
                }
                // This fallback runs only while no part at all has been matched, not merely the
                // current one.
                if (createdObjects.Count == 0)
                {
                    foreach (DictionaryEntry schemaTypeEntry in _schemaSet.GlobalTypes)
                    {
                        XmlSchemaComplexType schemaComplexType = schemaTypeEntry.Value as XmlSchemaComplexType;
                        if (schemaComplexType != null && schemaComplexType.Name == messName && (schemaComplexType.QualifiedName.Namespace == messageName.Element.Namespace))
                        {

                            XmlSchemaElement element2 = new XmlSchemaElement() { Name = messName };
                            element2.SchemaType = schemaComplexType;
                            createdObjects.Add(messageName, element2);
                            parsedParameters.Add(messageName.Name);
                            break;
                        }
                    }
                }
            }
            // Parts not matched above are built from their declared type; a part whose name and
            // type match no message part stays unmatched.
            if (createdObjects.Count < messagePartNames.Count)
            {
                foreach (MessagePart messageName in messagePartNames)
                {
                    bool messageLoaded = false;
                    if (parsedParameters.Contains(messageName.Name))
                    {
                        continue;
                    }
                    foreach (Message message in description.Messages)
                    {
                        if (messageLoaded)
                        {
                            break;
                        }
                        foreach (MessagePart part in message.Parts)
                        {
                            // The first message in the description with a part of the same name
                            // and type decides.
                            if (part.Name == messageName.Name && part.Type == messageName.Type)
                            {
                                XmlQualifiedName xqName = GetValidType(part.Type);
                                // A single-part message whose type is a complex type with an
                                // xs:all particle is wrapped in an element named after the part;
                                // any other single part, and each part of a multi-part message,
                                // becomes a plain element named after the part that refers to the
                                // type.
                                if (message.Parts.Count == 1)
                                {
                                    bool allTypeExists = false;
                                    foreach (DictionaryEntry schemaTypeEntry in _schemaSet.GlobalTypes)
                                    {
                                        XmlSchemaComplexType schemaComplexType = schemaTypeEntry.Value as XmlSchemaComplexType;
                                        if (schemaComplexType != null && schemaComplexType.Name == messageName.Type.Name && schemaComplexType.QualifiedName.Namespace == messageName.Type.Namespace)
                                        {
                                            if (!(schemaComplexType.Particle is XmlSchemaAll))
                                            {
                                                // A same-named complex type without xs:all ends the
                                                // search with allTypeExists still false, so the
                                                // plain element is used.
                                                break;
                                            }
                                            allTypeExists = true;
                                            break;
                                        }

                                    }
                                    if (allTypeExists)
                                    {
                                        XmlSchemaElement element2 = new XmlSchemaElement() { Name = part.Name };
                                        XmlSchemaComplexType complex = new XmlSchemaComplexType();
                                        XmlSchemaSequence seque = new XmlSchemaSequence();
                                        seque.Items.Add((XmlSchemaObject)new XmlSchemaElement() { SchemaTypeName = xqName, Name = part.Name });
                                        complex.Particle = seque;
                                        element2.SchemaType = complex;
                                        createdObjects.Add(messageName, element2);
                                        parsedParameters.Add(messageName.Name);
                                        messageLoaded = true;
                                        break;
                                    }
                                    createdObjects.Add(messageName, (XmlSchemaObject)new XmlSchemaElement() { SchemaTypeName = xqName, Name = part.Name });
                                    parsedParameters.Add(messageName.Name);
                                    messageLoaded = true;
                                    break;
                                }
                                else
                                {
                                    createdObjects.Add(messageName, (XmlSchemaObject)new XmlSchemaElement() { SchemaTypeName = xqName, Name = part.Name });
                                    parsedParameters.Add(messageName.Name);
                                    messageLoaded = true;
                                    break;

                                }
                            }
                        }
                    }
                }
            }
            return createdObjects;
        }

        /// <summary>
        /// Drops one trailing slash from the namespace of a type name. Example: ("Item", "ns/")
        /// becomes ("Item", "ns"); other names are returned as given.
        /// </summary>
        private XmlQualifiedName GetValidType(XmlQualifiedName typeName)
        {
            if (typeName.Namespace.EndsWith("/"))
            {
                return new XmlQualifiedName(typeName.Name, typeName.Namespace.Remove(typeName.Namespace.Length - 1));
            }
            else
            {
                return typeName;
            }
        }

        /// <summary>
        /// Builds the schema for one message: a root element named after the operation in the fixed
        /// target namespace, holding headers first and then the recreated body. It then moves
        /// location-less encoding imports over and compiles, retrying after adding referenced types
        /// and the encoding import, then derived copies of base types the schema uses, then derived
        /// copies of all base types; only the last attempt throws on failure.
        /// </summary>
        private XmlSchema CreateSchemaForElement(Dictionary<MessagePart, XmlSchemaObject> schemaElements, ServiceDescription serviceDescription, Operation operation, bool isInput, GroupContext context)
        {
            _baseTypesToAdd.Clear();
            // Tracks, per base type name, the derived types already collected for this schema;
            // FillDerivedTypes fills it and SieveExistingTypes uses it to skip names seen before.
            Dictionary<XmlQualifiedName, List<XmlSchemaType>> _additionalDerivedTypes = new Dictionary<XmlQualifiedName, List<XmlSchemaType>>();

            XmlSchemaComplexType wrapper = null;
            XmlSchemaSequence sequenceWrapper = null;
            // Because the list is cleared here, the check below always recomputes base types from
            // the schema set.
            _baseTypeNames.Clear();

            XmlSchema createdSchema = new XmlSchema();
            createdSchema.TargetNamespace = ALLADOR_NAMESPACE;
            createdSchema.Namespaces.Add(ALLADOR_NAMESPACE_PREFIX, ALLADOR_NAMESPACE);
            // Returns the cached set when Parse already built it for this description.
            XmlSchemaSet schemaSet = CreateSchemaSet(serviceDescription);
            // Reading the property fills the lazy text list from the current schema set; assigning
            // it back keeps the same list.
            XmlSchemas = XmlSchemas;
            List<XmlQualifiedName> baseTypeNames = null;
            if (_baseTypeNames.Count == 0)
            {
                baseTypeNames = XmlSchemaHelper.GetBaseTypes(schemaSet);
                _baseTypeNames = baseTypeNames;
            } else
            {
                baseTypeNames = _baseTypeNames;
            }
            List<XmlSchemaElement> operationHeaders = GetOperationHeaders(serviceDescription, operation, isInput, schemaSet);           
            createdSchema.Namespaces.Add(SOAP, SOAP_NS);
            XmlSchemaElement newElement = new XmlSchemaElement();
            newElement.Name = operation.Name;
            // wrapper is still null here, so the root starts untyped until a branch below sets its
            // type.
            newElement.SchemaType = wrapper;

            // With headers, the root gets a complex type whose sequence holds the header elements
            // first; the body content is appended to the same sequence further down.
            if (operationHeaders.Count > 0)
            {
                wrapper = new XmlSchemaComplexType();
                sequenceWrapper = new XmlSchemaSequence();
                newElement.SchemaType = wrapper;
                List<XmlSchemaType> tempDerivedTypes = new List<XmlSchemaType>();
                foreach (XmlSchemaElement headerElement in operationHeaders)
                {
                    // The count of base types found under the header decides in AddDerivedTypes
                    // whether derived type copies are added to the schema.
                    int foundBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(headerElement, _schemaSet, baseTypeNames, new List<XmlQualifiedName>(), out tempDerivedTypes);
                    AddOperationHeader(sequenceWrapper, headerElement, context);
                    AddDerivedTypes(_additionalDerivedTypes, createdSchema, foundBaseTypes, context);
                }
            }
            // Single part: the part's type is recreated once and becomes either the root's type
            // or, with headers, content appended after them.
            if (schemaElements.Count == 1)
            {
                _currentOperationSchemaObject = schemaElements.Values.First();
                var schemaObject = _currentOperationSchemaObject;
                XmlSchemaElement xmlSchemaElement = schemaObject as XmlSchemaElement;
                XmlSchemaType xmlSchemaType = schemaObject as XmlSchemaType;
                List<XmlSchemaType> tempDerevedTypes = new List<XmlSchemaType>();
                int foundBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(schemaObject, _schemaSet, baseTypeNames, new List<XmlQualifiedName>(), out tempDerevedTypes);
                XmlSchemaType createdType = null;
                // For an element, its type is resolved from the inline type, the compiled type or
                // a global lookup by name, in that order.
                if (xmlSchemaType == null)
                {
                    xmlSchemaType = GetComplexType(xmlSchemaElement);
                }
                // A complex, non-any type is copied, and a single unbounded child in the copy is
                // renamed by SubstituteElementName.
                if (xmlSchemaType is XmlSchemaComplexType
                    && !IsAnyTypeElement(xmlSchemaElement))
                {
                    createdType = CreateType<XmlSchemaComplexType>(xmlSchemaType, xmlSchemaType.QualifiedName, null, null, false, true, context);
                    SubstituteElementName(createdType, xmlSchemaType);
                }

                else if (xmlSchemaType is XmlSchemaSimpleType)
                {
                    // The recreated simple type is made anonymous so it can sit inline under the
                    // root.
                    XmlSchemaSimpleType simpleType = CreateType<XmlSchemaSimpleType>(xmlSchemaType, xmlSchemaType.QualifiedName, null, null, false, true, context) as XmlSchemaSimpleType;
                    simpleType.Name = null;
                    createdType = simpleType;
                }
                else if (xmlSchemaType == null)
                {
                    // With no resolvable type, a non-XML-Schema type name is recreated as a simple
                    // type; an XML Schema type name instead makes the root a sequence built from
                    // the message parts.
                    if (xmlSchemaElement.SchemaTypeName.Namespace != DEFAULT_SCHEMA_NS)
                    {
                        createdType = CreateType<XmlSchemaSimpleType>(xmlSchemaElement.SchemaType, xmlSchemaElement.SchemaTypeName, null, null, false, true, context);
                    } else
                    {
                        createdType = new XmlSchemaComplexType();
                        (createdType as XmlSchemaComplexType).Particle = CreateSequenceFromMessageParts(schemaElements, context);
                    }
                    
                }
                // With headers, a non-abstract complex copy contributes the items of its top
                // group, flattened one level into the header sequence; any other result is wrapped
                // in a new element named after the part's element.
                if (sequenceWrapper != null)
                {
                    if (createdType != null)
                    {
                        XmlSchemaComplexType createdComplexType = createdType as XmlSchemaComplexType;
                        if (createdComplexType != null && !createdComplexType.IsAbstract)
                        {
                            if ((createdType as XmlSchemaComplexType).Particle != null)
                            {
                                XmlSchemaGroupBase createdGroup = (createdType as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
                                if (createdGroup != null)
                                {
                                    foreach (XmlSchemaObject xmlSchemaObject in createdGroup.Items)
                                    {
                                        sequenceWrapper.Items.Add(xmlSchemaObject);
                                    }
                                } else
                                {
                                    sequenceWrapper.Items.Add((XmlSchemaParticle)(createdType as XmlSchemaComplexType).Particle);
                                }
                            }
                        } else
                        {
                            XmlSchemaElement newElem = new XmlSchemaElement();
                            newElem.Name = xmlSchemaElement.Name;
                            newElem.Annotation = xmlSchemaElement.Annotation;
                            if (!IsAnyTypeElement(xmlSchemaElement))
                            {
                                // A base-typed element refers to its type by name in the target
                                // namespace, where the derived copies are later added.
                                if (_baseTypeNames.Contains(xmlSchemaElement.SchemaTypeName))
                                {
                                    newElem.SchemaTypeName = new XmlQualifiedName(xmlSchemaElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                                    newElem.Annotation = xmlSchemaElement.Annotation;
                                    newElem.SchemaType = null;
                                }
                                else
                                {
                                    // Types from the XML Schema and encoding namespaces are
                                    // referenced by name; any other copy is placed inline.
                                    if (createdType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS || createdType.QualifiedName.Namespace == ENCODING_NS)
                                    {
                                        newElem.SchemaTypeName = createdType.QualifiedName;
                                    }
                                    else
                                    {
                                        newElem.SchemaType = createdType;
                                    }
                                } 
                               
                            } else {
                                // Any-typed elements are written as xs:anyType and marked for
                                // later handling.
                                newElem.SchemaTypeName = new XmlQualifiedName("anyType", DEFAULT_SCHEMA_NS);
                                XmlSchemaHelper.MarkAnyType(newElem);
                            }

                            sequenceWrapper.Items.Add(newElem);
                        }
                    }
                } else
                {
                    // Without headers there are three outcomes: built-in and encoding types are
                    // referenced by name; an empty complex copy of a named source type becomes a
                    // named global type referenced by name; anything else is placed inline as an
                    // anonymous type.
                    if (createdType != null)
                    {
                        if (createdType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS || createdType.QualifiedName.Namespace == ENCODING_NS)
                        {
                            newElement.SchemaTypeName = createdType.QualifiedName;
                        } else if (createdType is XmlSchemaComplexType && (createdType as XmlSchemaComplexType).ContentModel == null && (createdType as XmlSchemaComplexType).Particle == null && !xmlSchemaElement.SchemaTypeName.IsEmpty)
                        {
                            XmlQualifiedName elemName = new XmlQualifiedName(xmlSchemaElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                            if (!_referencedTypes.ContainsKey(elemName))
                            {
                                createdType.Name = xmlSchemaElement.SchemaTypeName.Name;
                                _referencedTypes.Add(elemName, createdType);
                            }
                            newElement.SchemaTypeName = elemName;
                            if (xmlSchemaElement.Annotation != null)
                            {
                                newElement.Annotation = xmlSchemaElement.Annotation;
                            }
                        }
                        else
                        {
                            newElement.SchemaType = createdType;
                            if (newElement.SchemaType != null)
                            {
                                newElement.SchemaType.Name = null;
                            }
                        }
                        
                    }
                }
                // wrapper exists only when headers were found; its sequence already holds headers
                // plus body items.
                if (wrapper != null)
                {
                    wrapper.Particle = sequenceWrapper;
                }
                createdSchema.Items.Add(newElement);
                AddDerivedTypes(_additionalDerivedTypes, createdSchema, foundBaseTypes, context);
            } else
            {
                // With zero or several parts the root's type is a new complex type with one
                // element per part, so an operation without parts gets an empty sequence.
                XmlSchemaComplexType wrapperType = new XmlSchemaComplexType();
                wrapperType.Particle = CreateSequenceFromMessageParts(schemaElements, context);
                newElement.SchemaType = wrapperType;
                createdSchema.Items.Add(newElement);
                int foundTypes = 0;
                List<XmlSchemaType> tempDerivedTypes = new List<XmlSchemaType>();
                List<XmlSchemaType> foundDerivedOverParameters = new List<XmlSchemaType>();
                foreach (XmlSchemaObject xmlSchemaObject in schemaElements.Values)
                {
                    _currentOperationSchemaObject = xmlSchemaObject;
                    foundTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(xmlSchemaObject, _schemaSet, baseTypeNames, new List<XmlQualifiedName>(), out tempDerivedTypes);
                    // Choice numbering restarts for each part.
                    context = new GroupContext();
                    AddDerivedTypes(_additionalDerivedTypes, createdSchema, foundTypes, context);
                    if (foundTypes > 0 && !DerivedTypesAdded(foundDerivedOverParameters, tempDerivedTypes))
                    {
                        foundDerivedOverParameters.AddRange(tempDerivedTypes);
                    }
                }
            }

            // Encoding imports without a schema location are removed from the source schemas and
            // re-added to the generated schema with the namespace as location. This changes the
            // source schemas shared with _schemaSet.
            foreach (XmlSchema sch1 in serviceDescription.Types.Schemas)
            {
                XmlSchemaImport encodingInclude = null;
                foreach (XmlSchemaObject obj in sch1.Includes)
                {
                    if (obj is XmlSchemaImport)
                    {
                        XmlSchemaImport import = obj as XmlSchemaImport;
                        if (import.Namespace == ENCODING_NS && string.IsNullOrEmpty(import.SchemaLocation))
                        {
                            encodingInclude = import;
                            createdSchema.Includes.Add(new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS });
                        }
                    }
                }

                if (encodingInclude != null)
                {
                    sch1.Includes.Remove(encodingInclude);
                }
            }
            XmlSchemaSet createdSchemaSet = new XmlSchemaSet();
            createdSchemaSet.Add(createdSchema);
            // First attempt: the schema exactly as built; failures are swallowed here.
            bool success = trySchemaCompile(createdSchemaSet, createdSchema, false);
            
            if (!success)
            {
                // Second attempt: every type referred to by name in the target namespace is added
                // as a global type, skipping names already present.
                foreach (KeyValuePair<XmlQualifiedName, XmlSchemaType> referencedType in _referencedTypes)
                {
                    AddIfNotPresent(referencedType.Value, createdSchema);
                }
                foreach (KeyValuePair<XmlQualifiedName, XmlSchemaType> referencedType in _referencedTypes)
                {
                    // The flag is raised when any referenced type relies on the encoding
                    // namespace, then consumed and reset right after the import is added.
                    if (ContainsTypeFromEncodingNs(referencedType.Value))
                    {
                        _encodingMustBeAdded = true;
                    }
                }
                if (_encodingMustBeAdded)
                {
                    if (!EncodingNamespaceAdded(createdSchema))
                    {
                        createdSchema.Includes.Add(new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS });
                    }
                    _encodingMustBeAdded = false;
                }
                success = trySchemaCompile(createdSchemaSet, createdSchema, false);
            }
            if (!success)
            {
                // Third attempt: derived copies whose names match base types used by this schema
                // are added.
                List<XmlQualifiedName> baseTypes = XmlSchemaHelper.GetBaseTypes(_schemaSet);
                foreach (var type in XmlSchemaHelper.GetBaseTypesUsedBySchema(_schemaSet, createdSchema, baseTypes))
                {
                    var found = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                    if (found != null)
                    {
                        AddIfNotPresent(found, createdSchema);
                    }
                }
                success = trySchemaCompile(createdSchemaSet, createdSchema, false);
            }
            if (!success)
            {
                // Last attempt: derived copies matching any base type are added, and a failure now
                // throws XmlSchemaException out of GetSchema.
                foreach (var type in XmlSchemaHelper.GetBaseTypes(_schemaSet))
                {
                    var found = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                    if (found != null)
                    {
                        AddIfNotPresent(found, createdSchema);
                    }
                }
                success = trySchemaCompile(createdSchemaSet, createdSchema, true);
            }
            return createdSchema;
        }

        /// <summary>
        /// Reprocesses the edited schema, marks any types in the set, turns off the unique particle
        /// attribution check and compiles. Returns true on success; on XmlSchemaException it
        /// returns false, or rethrows when throwIfFail is set.
        /// </summary>
        private bool trySchemaCompile(XmlSchemaSet createdSchemaSet, XmlSchema schema, bool throwIfFail)
        {
            bool success = false;
            // Reprocess picks up items added to the schema object after it was put into the set.
            createdSchemaSet.Reprocess(schema);
            XmlSchemaHelper.FindAndMarkAllAnyTypes(createdSchemaSet);
            // With the check off, content models that break unique particle attribution, such as
            // ambiguous choices next to any wildcards, still compile.
            createdSchemaSet.CompilationSettings.EnableUpaCheck = false;
            try
            {
                createdSchemaSet.Compile();
                success = true;
            }
            catch (XmlSchemaException e)
            {
                if (throwIfFail)
                {
                    throw e;
                }
            }
            return success;
        }

        /// <summary>
        /// True when any import among the schema's includes targets the SOAP encoding namespace.
        /// </summary>
        private bool EncodingNamespaceAdded(XmlSchema schema)
        {
            bool encodingAdded = false;
            foreach (XmlSchemaObject obj in schema.Includes)
            {
                if (obj is XmlSchemaImport)
                {
                    encodingAdded = (obj as XmlSchemaImport).Namespace == ENCODING_NS;
                    if (encodingAdded) { break; }
                }
            }
            return encodingAdded;
        }
        

        /// <summary>
        /// Gives root the supplied type and returns a new anonymous complex type whose sequence
        /// holds just that root.
        /// </summary>
        private XmlSchemaType IncludeRoot(XmlSchemaElement root, XmlSchemaType type)
        {
            root.SchemaType = type;
            XmlSchemaSequence seq = new XmlSchemaSequence();
            XmlSchemaComplexType iwwType = new XmlSchemaComplexType();
            seq.Items.Add(root);
            iwwType.Particle = seq;
            return iwwType;
        }

        /// <summary>
        /// True when the element's type is complex and its particle is a group with more than one
        /// item.
        /// </summary>
        private bool IsAdditionalElementNeeded(XmlSchemaElement xmlSchemaElement)
        {
            bool isNeeded = false;
            XmlSchemaComplexType complexType = GetComplexType(xmlSchemaElement) as XmlSchemaComplexType;
            if (complexType != null)
            {
                XmlSchemaGroupBase gBase = complexType.Particle as XmlSchemaGroupBase;
                if (gBase != null && gBase.Items.Count > 1)
                {
                    isNeeded = true;
                }
            }
            return isNeeded;
        }

        /// <summary>
        /// Despite the name, returns any type of the element: inline SchemaType first, then the
        /// compiled ElementSchemaType, then a lookup of SchemaTypeName in _schemaSet. Returns null
        /// when none resolves.
        /// </summary>
        private XmlSchemaType GetComplexType(XmlSchemaElement element)
        {
            XmlSchemaType elemType = null;
            if (element.SchemaType != null)
            {
                elemType = element.SchemaType;
            }
            else if (element.ElementSchemaType != null)
            {
                elemType = element.ElementSchemaType;
            }
            else if (element.SchemaTypeName != XmlQualifiedName.Empty)
            {
                elemType = _schemaSet.GlobalTypes[element.SchemaTypeName] as XmlSchemaType;
            }
            return elemType;
        }

        /// <summary>
        /// When the copy's top group holds a single unbounded element, renames that element, or the
        /// only element inside its inline type, after the type name of the source's single element.
        /// Example: a source type holding one element "Item" of type tns:ItemType with maxOccurs
        /// unbounded gives a copy whose array element is named "ItemType". Other shapes are left
        /// unchanged.
        /// </summary>
        private void SubstituteElementName(XmlSchemaType createdType, XmlSchemaType xmlSchemaType)
        {
            XmlSchemaComplexType complexType = createdType as XmlSchemaComplexType;
            XmlSchemaElement elementToChange = GetOriginalElementToChange(xmlSchemaType);
            XmlSchemaGroupBase group = complexType.Particle as XmlSchemaGroupBase;
            if (group == null)
            {
                // Without a direct particle, the compiled content particle is used, which covers
                // types derived through complex content.
                group = complexType.ContentTypeParticle as XmlSchemaGroupBase;
            }
            if (group != null)
            {
                if (group.Items.Count == 1)
                {
                    XmlSchemaElement element = group.Items[0] as XmlSchemaElement;
                    if (element != null)
                    {
                        if (element.MaxOccursString == "unbounded")
                        {
                            XmlSchemaComplexType type = element.SchemaType as XmlSchemaComplexType;
                            if (type != null)
                            {
                                if (type.Particle is XmlSchemaGroupBase && (type.Particle as XmlSchemaGroupBase).Items.Count == 1)
                                {
                                    XmlSchemaElement innerElement = (type.Particle as XmlSchemaGroupBase).Items[0] as XmlSchemaElement;
                                    if (innerElement != null)
                                    {
                                        element = innerElement;
                                    }
                                }
                            }
                            if (element != null && elementToChange != null)
                            {
                                string newName = elementToChange.SchemaTypeName.Name;
                                // An element without a type name falls back to the name of its
                                // inline type; an anonymous inline type leaves the name unchanged.
                                if (string.IsNullOrEmpty(newName))
                                {
                                    newName = elementToChange.SchemaType.Name;
                                }
                                if (!string.IsNullOrEmpty(newName))
                                {
                                    element.Name = newName;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the single element of the source complex type's top group, or null when the
        /// group is missing or has another count; the argument must be a complex type.
        /// </summary>
        private XmlSchemaElement GetOriginalElementToChange(XmlSchemaType xmlSchemaType)
        {
            XmlSchemaElement originalElementToChange = null;
            XmlSchemaComplexType complexType = xmlSchemaType as XmlSchemaComplexType;
            XmlSchemaGroupBase complexGroup = complexType.Particle as XmlSchemaGroupBase;
            if (complexGroup == null)
            {
                complexGroup = complexType.ContentTypeParticle as XmlSchemaGroupBase;
            }
            if (complexGroup != null)
            {
                if (complexGroup.Items.Count == 1)
                {
                    originalElementToChange = complexGroup.Items[0] as XmlSchemaElement;
                }
            }
            return originalElementToChange;
        }

        /// <summary>
        /// True when any type in foundBaseTypes has a name already present in allFoundBaseTypes;
        /// names are compared without namespaces.
        /// </summary>
        private bool DerivedTypesAdded(List<XmlSchemaType> allFoundBaseTypes, List<XmlSchemaType> foundBaseTypes)
        {
            foreach (var foundBaseType in foundBaseTypes)
            {
                var found = allFoundBaseTypes.FirstOrDefault(c1 => c1.Name == foundBaseType.Name);
                if (found != null)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds one element per message part: complex types are copied through
        /// CreateComplexTypeSequenceElement, any types become xs:anyType, base types are referenced
        /// by name in the target namespace, and other types go through
        /// CreateSimpleTypeSequenceElement. A second element with a name already in the sequence is
        /// dropped, so the first one wins.
        /// </summary>
        internal XmlSchemaSequence CreateSequenceFromMessageParts(Dictionary<MessagePart, XmlSchemaObject> schemaObjects, GroupContext context)
        {
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            List<string> parsedParameters = new List<string>();
            List<XmlSchemaType> tempDerivedTypes = new List<XmlSchemaType>();
            foreach (var schemaObject in schemaObjects)
            {
                context = new GroupContext();
                XmlSchemaElement schemaElement = schemaObject.Value as XmlSchemaElement;
                XmlSchemaHelper.FindAndMarkAllBaseTypes(schemaElement, _schemaSet, _baseTypeNames, new List<XmlQualifiedName>(), out tempDerivedTypes);
                if (schemaElement == null)
                {
                    // A part mapped to a type rather than an element is rejected here.
                    throw new NotSupportedException("WSDL error: Message parts must be represented by XmlSchemaElements in schema.");
                }
                string messageName = schemaObject.Key.Name;
                // The element keeps the schema element's name when it differs from the part name.
                // Example: part "parameters" mapped to element "GetUser" gives a sequence item
                // named "GetUser".
                if (schemaElement.Name != messageName)
                {
                    messageName = schemaElement.Name;
                }
                XmlSchemaElement newElement = new XmlSchemaElement() { Name = messageName };
                if (HasComplexType(schemaElement) && !IsAnyTypeElement(schemaElement))
                {
                    // The resolved type is written onto the source element itself so the copy step
                    // can read it as an inline type.
                    schemaElement.SchemaType = GetComplexType(schemaElement);
                    CreateComplexTypeSequenceElement(new List<XmlSchemaType>(), new List<XmlSchemaElement>(), schemaElement, newElement, true, context);

                } else if (IsAnyTypeElement(schemaElement))
                {
                    newElement.SchemaTypeName = new XmlQualifiedName("anyType", DEFAULT_SCHEMA_NS);
                    XmlSchemaHelper.MarkAnyType(newElement);
                } else if (_baseTypeNames.Contains(schemaElement.SchemaTypeName))
                {
                    newElement.Annotation = schemaElement.Annotation;
                    newElement.SchemaTypeName = new XmlQualifiedName(schemaElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                    newElement.SchemaType = null;
                }
                else
                {
                    CreateSimpleTypeSequenceElement(schemaElement, schemaElement, newElement, context);
                }

                if (!parsedParameters.Contains(newElement.Name))
                {
                    sequence.Items.Add(newElement);
                    parsedParameters.Add(newElement.Name);
                }
            }

            return sequence;
        }

        /// <summary>
        /// True when the element's inline or compiled type is complex, or, with neither set, when
        /// its type name resolves to a complex global type in _schemaSet; false for null.
        /// </summary>
        private bool HasComplexType(XmlSchemaElement elem)
        {
            if (elem == null)
            {
                return false;
            }
            XmlSchemaElement typeFromElem = elem;
            if (typeFromElem.SchemaType != null || typeFromElem.ElementSchemaType != null)
            {
                return typeFromElem.SchemaType is XmlSchemaComplexType || typeFromElem.ElementSchemaType is XmlSchemaComplexType;
            }
            else if (!typeFromElem.SchemaTypeName.IsEmpty)
            {
                return _schemaSet.GlobalTypes[typeFromElem.SchemaTypeName] is XmlSchemaComplexType;
            }
            return false;
        }
        /// <summary>
        /// Keeps only types whose name appears in none of the lists already collected per base
        /// type, then removes repeated names within the result.
        /// </summary>
        private List<XmlSchemaType> SieveExistingTypes(List<XmlSchemaType> derivedTypes, Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes)
        {
            List<XmlSchemaType> result = new List<XmlSchemaType>();
            foreach (XmlSchemaType type in derivedTypes)
            {
                bool allow = true;
                foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> xTypeAndDerivedTypes in allDerivedTypes)
                {
                    if (xTypeAndDerivedTypes.Value.FirstOrDefault(t1 => t1.Name == type.Name) != null)
                    {
                        allow = false;
                    }
                }
                if (allow)
                {
                    result.Add(type);
                }
            }

            result = EnsureSingleInstances(result);
            return result;
        }

        /// <summary>
        /// True when any type in the list has exactly this name; namespaces are ignored.
        /// </summary>
        private bool CollectionContainsTypeOfName(string typeName, List<XmlSchemaType> types)
        {
            bool found = false;
            foreach (var type in types)
            {
                if (type.Name == typeName)
                {
                    found = true;
                }
            }
            return found;
        }
        /// <summary>
        /// Keeps the first type of each name and removes later ones by reference. Example: [A, B,
        /// A'] where A' shares A's name becomes [A, B].
        /// </summary>
        private List<XmlSchemaType> EnsureSingleInstances(List<XmlSchemaType> sievedTypes)
        {
            List<XmlSchemaType> typesToRemove = new List<XmlSchemaType>();
            foreach (var xmlSchemaType in sievedTypes)
            {
                List<XmlSchemaType> sameTypes = sievedTypes.FindAll(c1 => c1.Name == xmlSchemaType.Name);
                if (sameTypes.Count > 1)
                {
                    for (int i = 1; i < sameTypes.Count; i++)
                    {
                        typesToRemove.Add(sameTypes[i]);
                    }
      
                }
            }
            foreach (var xmlSchemaType in typesToRemove)
            {
                sievedTypes.Remove(xmlSchemaType);
            }
            return sievedTypes;
        }
        /// <summary>
        /// Removes the given type object from each per-base-type list that contains it.
        /// </summary>
        private void RemoveFromAddtional(XmlSchemaType type, Dictionary<XmlQualifiedName, List<XmlSchemaType>> additionalDerivedTypes)
        {
            foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> keyValuePair in additionalDerivedTypes)
            {
                if (keyValuePair.Value.Contains(type))
                {
                    keyValuePair.Value.Remove(type);
                }
            }
        }

        /// <summary>
        /// Fills the derived copies once per schema, then decides what to add. No base types found
        /// under the object but base names recorded by extensions: copies matching those names and
        /// all base types are added. No base types and nothing recorded: nothing. Base types found:
        /// every derived copy is added. Names already present in the schema are skipped.
        /// </summary>
        private void AddDerivedTypes(Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes, XmlSchema schema, int amountOfBaseTypes, GroupContext context)
        {
            if (_derivedTypes.Count == 0)
            {
                FillDerivedTypes(allDerivedTypes, context);
            }
            if (amountOfBaseTypes == 0 && _baseTypesToAdd.Count > 0)
            {
                if (_derivedTypes.Count > 0)
                {
                    foreach (var type in _baseTypesToAdd)
                    {
                        var found = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                        if (found != null)
                        {
                            AddIfNotPresent(found, schema);
                        }
                    }
                    foreach (var type in XmlSchemaHelper.GetBaseTypes(_schemaSet))
                    {
                        var found = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                        if (found != null)
                        {
                            AddIfNotPresent(found, schema);
                        }
                    }
                }
            }
            else if (amountOfBaseTypes == 0)
            {
                return;
            }
            else if (_derivedTypes.Count > 0)
            {
                foreach (XmlSchemaType type in _derivedTypes)
                {
                    AddIfNotPresent(type, schema);
                }
            }
        }
        /// <summary>
        /// For each base type in _schemaSet, collects its derived types not yet listed, marks base
        /// and any types below them, then strips constraints and stores a lightweight copy of each
        /// in _derivedTypes. The copies are cached by source name in _createdTypes, so a later
        /// request for the same name reuses them.
        /// </summary>
        private void FillDerivedTypes(Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes, GroupContext context)
        {
            List<XmlQualifiedName> baseTypes = XmlSchemaHelper.GetBaseTypes(_schemaSet);
            foreach (XmlQualifiedName xBaseType in baseTypes)
            {
                List<XmlSchemaType> derivedTypes = XmlSchemaHelper.GetDerivedTypesFor(xBaseType, _schemaSet);
                derivedTypes = SieveExistingTypes(derivedTypes, allDerivedTypes);

                if (!allDerivedTypes.ContainsKey(xBaseType))
                {
                    allDerivedTypes.Add(xBaseType, derivedTypes);
                }
            }

            List<XmlSchemaType> foundDerivedBases = new List<XmlSchemaType>();

            //Retrieve all references that might be used in the final schema
            foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> keyAndValue in allDerivedTypes)
            {
                XmlSchemaElement fakeElement = new XmlSchemaElement { Name = keyAndValue.Key.Name };
                foreach (XmlSchemaType type in keyAndValue.Value)
                {
                    fakeElement.SchemaType = type;
                    // A throwaway element is given each derived type in turn so the helper can
                    // walk and mark the base types that type uses.
                    XmlSchemaHelper.FindAndMarkAllBaseTypes(fakeElement, _schemaSet, baseTypes, new List<XmlQualifiedName>(), out foundDerivedBases);
                    XmlSchemaHelper.FindAndMarkAllAnyTypes(_schemaSet);
                }
            }

            foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> keyAndValue in allDerivedTypes)
            {
                List<XmlSchemaType> types = keyAndValue.Value;
                XmlQualifiedName qName = keyAndValue.Key;
                foreach (XmlSchemaType createdType in types)
                {
                    // The source type is changed in place here: simple types lose their content,
                    // and inline types nested in complex types are visited too.
                    RemoveConstaints(createdType, null);
                    // The name is taken from the compiled qualified name, so the copy made below
                    // is named like its source.
                    createdType.Name = createdType.QualifiedName.Name;
                    if (createdType is XmlSchemaSimpleType)
                    {
                        var simpleType = CreateTypeWithAsLittleEffortAsPossible<XmlSchemaSimpleType>(createdType, createdType.QualifiedName, null, null, false, false) as XmlSchemaSimpleType;
                        if (!createdType.QualifiedName.IsEmpty)
                        {
                            simpleType.Name = createdType.QualifiedName.Name;
                        }
                        _derivedTypes.Add(simpleType);
                    } else
                    {
                        var complexType = CreateTypeWithAsLittleEffortAsPossible<XmlSchemaComplexType>(createdType, createdType.QualifiedName, null, null, false, false) as XmlSchemaComplexType;
                        if (!createdType.QualifiedName.IsEmpty)
                        {
                            complexType.Name = createdType.QualifiedName.Name;
                        }
                        _derivedTypes.Add(complexType);
                    }
                    
                   
                }
            }
        }
        /// <summary>
        /// Adds the type as a top-level item unless a type of the same local name is already there;
        /// namespaces are not compared.
        /// </summary>
        private void AddIfNotPresent(XmlSchemaType typeToAdd, XmlSchema schema)
        {
            bool found = false;
            foreach (XmlSchemaObject obj in schema.Items)
            {
                XmlSchemaType xmlType = obj as XmlSchemaType;
                if (xmlType != null && xmlType.Name == typeToAdd.Name)
                {
                    found = true;
                }
            }
            if (!found) { schema.Items.Add(typeToAdd); }
        }
        /// <summary>
        /// Copies a header element into the body sequence, recreating a simple or complex header
        /// type; a header whose type is neither is added with only its name.
        /// </summary>
        private void AddOperationHeader(XmlSchemaSequence mainSequence, XmlSchemaElement operationHeader, GroupContext context)
        {
            XmlSchemaElement newElement = new XmlSchemaElement();
            newElement.Name = operationHeader.Name;
            if (operationHeader.SchemaType is XmlSchemaSimpleType)
            {
                XmlSchemaType createdType = CreateType<XmlSchemaSimpleType>(operationHeader.SchemaType, operationHeader.SchemaTypeName, null, null, false, true, context);
                if (newElement.SchemaType != null)
                {
                    newElement.SchemaType = createdType;
                }
                else
                {
                    newElement.SchemaTypeName = createdType.QualifiedName;
                }
            }
            else if( operationHeader.SchemaType is XmlSchemaComplexType)
            {
                newElement.SchemaType = CreateType<XmlSchemaComplexType>(operationHeader.SchemaType, operationHeader.SchemaTypeName, null, null, false, true, context);
            }
            mainSequence.Items.Add(newElement);
        }

        /// <summary>
        /// Builds a schema set from the description's inline schemas plus imported schemas with new
        /// target namespaces, repairing each first, and caches it for the description. With the
        /// handler attached, compile errors are reported to the empty handler instead of being
        /// thrown, so a set with errors is still returned and later lookups work on whatever
        /// compiled.
        /// </summary>
        private XmlSchemaSet CreateSchemaSet(ServiceDescription serviceDescription)
        {
            if (_schemaSet != null && _schemaSetDescription == serviceDescription) { return _schemaSet; }
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            foreach (XmlSchema schema in serviceDescription.Types.Schemas)
            {
                // Repairs happen on the source schema objects before they are added, so later
                // readers of these schemas see the repaired form.
                RepairSchema(schema);
                schemaSet.Add(schema);
            }
            foreach (XmlSchema schema in _importedSchemas)
            {
                if (!ContainsSchema(schemaSet, schema))
                {
                    RepairSchema(schema);
                    schemaSet.Add(schema);
                }
            }
            // Cached before compiling, so even a set that fails to compile is reused on later
            // calls for the same description.
            _schemaSet = schemaSet;
            _schemaSetDescription = serviceDescription;
            try
            {
                // The handler is attached on every build and ignores all warnings and errors.
                schemaSet.ValidationEventHandler += schemaSet_ValidationEventHandler;
                // The unique particle attribution check is disabled so ambiguous source content
                // models still compile.
                schemaSet.CompilationSettings = new XmlSchemaCompilationSettings() { EnableUpaCheck = false };
                schemaSet.Compile();
            }
            catch (XmlSchemaException)
            {
            }
            if (schemaSet.IsCompiled) { _schemaSet = schemaSet; }
            return schemaSet;
        }

        void schemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }

        /// <summary>
        /// True when a schema with the same target namespace is already in the set, whatever its
        /// content; an included schema sharing its includer's namespace is therefore skipped.
        /// </summary>
        private bool ContainsSchema(XmlSchemaSet schemaSet, XmlSchema schema)
        {
            foreach (var sc in schemaSet.Schemas())
            {
                if (((XmlSchema)sc).TargetNamespace == schema.TargetNamespace)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Replaces references to an element named "schema" with a string element named
        /// inline_schema and makes sure a schema that mentions the encoding namespace imports it
        /// with a location.
        /// </summary>
        private void RepairSchema(XmlSchema s)
        {
            List<XmlSchemaObject> removeElements = new List<XmlSchemaObject>();
            foreach (XmlSchemaObject element in s.Items)
            {
                // A fresh list per top-level item, so removals collected for one item do not reach
                // another.
                removeElements = new List<XmlSchemaObject>();
                CheckAndRepair(element, removeElements);
            }
            if (ContainsEncoding(s))
            {
                // Existing location-less encoding imports get the namespace as location; when the
                // schema has includes but no encoding import, nothing is added.
                if (s.Includes.Count > 0)
                {
                    foreach (XmlSchemaObject includeObject in s.Includes)
                    {
                        XmlSchemaImport importObject = includeObject as XmlSchemaImport;
                        if (importObject != null && importObject.Namespace == ENCODING_NS && string.IsNullOrEmpty(importObject.SchemaLocation))
                        {
                            importObject.SchemaLocation = ENCODING_NS;
                        }
                    }
                }
                else
                {
                    // A schema with no includes at all gets a new encoding import with the
                    // namespace as its location.
                    XmlSchemaImport schemaImport = new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS };
                    s.Includes.Add(schemaImport);
                }
            }
        }
        /// <summary>
        /// Serializes the schema and searches the text for the quoted encoding namespace.
        /// </summary>
        private bool ContainsEncoding(XmlSchema s)
        {
            StringBuilder sw = new StringBuilder();
            s.Write(new StringWriter(sw));
            return sw.ToString().Contains(ENCODING);
        }
        /// <summary>
        /// Walks complex types, elements, sequences, complex content extensions and choices,
        /// collecting elements that reference "schema". Sequences apply the removals: each
        /// collected element is removed and a new inline_schema element is appended at the end,
        /// then the list is cleared. Example: a sequence [ref to schema, any] becomes [any,
        /// inline_schema]. The return value reports the result for the last child visited.
        /// </summary>
        private bool CheckAndRepair(XmlSchemaObject schemaObj, List<XmlSchemaObject> elementsToRemove)
        {
            XmlSchemaSimpleType simpleType = schemaObj as XmlSchemaSimpleType;
            XmlSchemaComplexType complexType = schemaObj as XmlSchemaComplexType;
            XmlSchemaElement element = schemaObj as XmlSchemaElement;
            XmlSchemaSequence xmlSchemaSequence = schemaObj as XmlSchemaSequence;
            XmlSchemaContent content = schemaObj as XmlSchemaContent;
            XmlSchemaChoice choiceType = schemaObj as XmlSchemaChoice;

            if (simpleType != null) { return false; }
            if (complexType != null)
            {
                XmlSchemaObject xmlSchemaObject = complexType.Particle;
                return CheckAndRepair(xmlSchemaObject, elementsToRemove);
            }
            if (element != null)
            {
                if (element.RefName.Name == "schema")
                {
                    elementsToRemove.Add(element);
                }
                // On a schema that has not been compiled, ElementSchemaType is unset, so only
                // inline types are walked.
                var checkType = element.SchemaType != null ? element.SchemaType : element.ElementSchemaType;
                return CheckAndRepair(checkType, elementsToRemove);
            }
            if (xmlSchemaSequence != null)
            {
                var locatedSchema = false;
                foreach (XmlSchemaObject xo in xmlSchemaSequence.Items)
                {
                    locatedSchema = CheckAndRepair(xo, elementsToRemove);
                }
                foreach (XmlSchemaObject toRemove in elementsToRemove)
                {
                    xmlSchemaSequence.Items.Remove(toRemove);
                    xmlSchemaSequence.Items.Add(CreateInlineSchemaElement());
                }
                elementsToRemove.Clear();
                return locatedSchema;
            }
            if (content != null)
            {
                var located = false;
                if (content is XmlSchemaComplexContentExtension)
                {
                    XmlSchemaComplexContentExtension e = content as XmlSchemaComplexContentExtension;
                    return CheckAndRepair(e.Particle, elementsToRemove);
                }
                return located;
            }
            if (choiceType != null)
            {
                bool located = false;
                foreach (XmlSchemaObject xo in choiceType.Items)
                {
                    located = CheckAndRepair(xo, elementsToRemove);
                }
                return located;
            }
            return false;
        }
        /// <summary>
        /// Replacement element: a plain xs:string named inline_schema.
        /// </summary>
        private XmlSchemaElement CreateInlineSchemaElement()
        {
            return new XmlSchemaElement { Name = "inline_schema", SchemaTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS) };
        }
        /// <summary>
        /// Returns the types in schemaSet whose direct base has the given qualified name, without
        /// duplicates, followed by the base type itself when _schemaSet has it.
        /// </summary>
        private List<XmlSchemaType> GetDerivedTypes(XmlSchemaElement originalSchemaElement, XmlQualifiedName nameOfBaseType, XmlSchemaSet schemaSet)
        {
            List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();

            foreach (DictionaryEntry dictionaryEntry in schemaSet.GlobalTypes)
            {
                if (dictionaryEntry.Value is XmlSchemaType)
                {
                    XmlSchemaType type = dictionaryEntry.Value as XmlSchemaType;

                    if (type.BaseXmlSchemaType != null)
                    {
                        if (type.BaseXmlSchemaType.QualifiedName.Name == nameOfBaseType.Name &&
                            type.BaseXmlSchemaType.QualifiedName.Namespace == nameOfBaseType.Namespace)
                        {
                            if (!derivedTypes.Contains(dictionaryEntry.Value as XmlSchemaType))
                            {
                                derivedTypes.Add(dictionaryEntry.Value as XmlSchemaType);
                            }
                        }
                    }
                }
            }
            XmlSchemaType typeFromGlobal = _schemaSet.GlobalTypes[nameOfBaseType] as XmlSchemaType;

            if (typeFromGlobal != null)
            {
                derivedTypes.Add(typeFromGlobal);
            }

            return derivedTypes;
        }

        /// <summary>
        /// Walks types placed directly in the sequence: simple types whose base has the given local
        /// name contribute that base, and complex types with a sequence particle are searched
        /// recursively.
        /// </summary>
        private List<XmlSchemaType> GetDerivedTypes(XmlQualifiedName nameOfBaseType, XmlSchemaSequence sequence)
        {
            List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();

            foreach (XmlSchemaObject seqItem in sequence.Items)
            {
                if (seqItem is XmlSchemaSimpleType)
                {
                    XmlSchemaSimpleType simpleType = seqItem as XmlSchemaSimpleType;
                    if (simpleType.BaseXmlSchemaType != null)
                    {
                        if (simpleType.BaseXmlSchemaType.QualifiedName.Name == nameOfBaseType.Name)
                        {
                            derivedTypes.Add(simpleType.BaseXmlSchemaType);
                        }
                    }
                }
                else if (seqItem is XmlSchemaComplexType)
                {
                    XmlSchemaSequence subSeq = (seqItem as XmlSchemaComplexType).Particle as XmlSchemaSequence;
                    if (subSeq != null)
                    {
                        derivedTypes.AddRange(GetDerivedTypes(nameOfBaseType, subSeq));
                    }
                }
            }

            return derivedTypes;
        }
        /// <summary>
        /// Cached copy with an empty element name.
        /// </summary>
        private XmlSchemaType CreateTypeWithAsLittleEffortAsPossible<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes) where T : XmlSchemaType, new()
        {
            return CreateTypeWithAsLittleEffortAsPossible<T>(originalType, originalTypeName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, string.Empty);
        }
        /// <summary>
        /// Full copy with an empty element name and typesOnly false, which allows the top-level
        /// array wrapping in CreateType.
        /// </summary>
        private XmlSchemaType CreateType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, GroupContext context) where T : XmlSchemaType, new()
        {
            return CreateType<T>(originalType, originalTypeName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, string.Empty, false, context);
        }
        /// <summary>
        /// Recreates a source type as a new object, recursing through groups, complex content and
        /// attributes. Abstract complex types get their content or particle and return early,
        /// without name or attributes. A complex anyType becomes a simple type restricting
        /// xs:string. When isReparsingElement is set, a type with any element child whose inline
        /// type is not simple yields null. Simple types, and a null original, go to
        /// CreateSimpleType. The copy is finally named after the source's qualified name.
        /// </summary>
        private XmlSchemaType CreateType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, string elementName, bool typesOnly, GroupContext context) where T : XmlSchemaType, new()
        {
            bool canAdd = true;

            T createdType = default(T);
            if (parsedTypes == null) { parsedTypes = new List<XmlSchemaType>(); }
            if (originalType != null)
            {
                // parsedTypes is the chain of types on the current path; ParentIsOperation treats
                // fewer than two entries as the top level.
                parsedTypes.Add(originalType);
            }
            if (originalType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType originalComplexType = originalType as XmlSchemaComplexType;
                createdType = new T();
                createdType.IsMixed = originalComplexType.IsMixed;

                if (originalComplexType.IsAbstract)
                {
                    (createdType as XmlSchemaComplexType).IsAbstract = originalComplexType.IsAbstract;
                    if (originalComplexType.ContentModel != null)
                    {
                        if (originalComplexType.ContentModel is XmlSchemaSimpleContent)
                        {
                            (createdType as XmlSchemaComplexType).ContentModel = (XmlSchemaContentModel)CreateSimpleContentModel(originalComplexType.ContentModel as XmlSchemaSimpleContent);
                        } else
                        {
                            (createdType as XmlSchemaComplexType).ContentModel = (XmlSchemaContentModel)(XmlSchemaComplexContent)CreateComplexContent(originalComplexType.ContentModel as XmlSchemaComplexContent, new List<XmlSchemaType>(), new List<XmlSchemaElement>(), false, false, elementName, context);
                        }
                    } else if (originalComplexType.Particle != null) {
                        XmlSchemaGroupBase createdGroup = CreateXmlSchemaGroup(originalType, originalComplexType.Particle, parsedTypes, parsedElements, resolveBaseTypes, context);
                        (createdType as XmlSchemaComplexType).Particle = PostProcessParticle(createdGroup, originalComplexType.Particle, context);
                    }
                    return createdType as XmlSchemaType;
                }

                if (originalType.QualifiedName.Name == AnyType.ANY_TYPE)
                {
                    // The early return keeps the simple copy named as produced by
                    // CreateSimpleType.
                    return CreateSimpleType<XmlSchemaSimpleType>(originalType, originalType.QualifiedName, createdType as XmlSchemaSimpleType);
                }
                if (isReparsingElement)
                {
                    // Non-element children do not block the copy; only element children with a
                    // non-simple inline type do.
                    if (originalComplexType.Particle is XmlSchemaGroupBase)
                    {
                        foreach (XmlSchemaObject originalItem in (originalComplexType.Particle as XmlSchemaGroupBase).Items)
                        {
                            if ((originalItem is XmlSchemaElement) && !((originalItem as XmlSchemaElement).SchemaType is XmlSchemaSimpleType))
                            {
                                canAdd = false;
                            }
                        }
                    } else if (originalComplexType.ContentModel is XmlSchemaComplexContent && originalComplexType.ContentTypeParticle is XmlSchemaGroupBase)
                    {
                        foreach (XmlSchemaObject originalItem in (originalComplexType.ContentTypeParticle as XmlSchemaGroupBase).Items)
                        {
                            if ((originalItem is XmlSchemaElement) && !((originalItem as XmlSchemaElement).SchemaType is XmlSchemaSimpleType))
                            {
                                canAdd = false;
                            }
                        }
                    }
                }

                if (!canAdd)
                {
                    return null;
                }
                if (originalComplexType.Particle is XmlSchemaGroupBase)
                {
                    XmlSchemaGroupBase createdGroup = CreateXmlSchemaGroup(originalType, originalComplexType.Particle, parsedTypes, parsedElements, resolveBaseTypes, elementName, context);
                    // The group keeps its maxOccurs, so an unbounded sequence stays an array after
                    // copying.
                    createdGroup.MaxOccurs = originalComplexType.Particle.MaxOccurs;
                    (createdType as XmlSchemaComplexType).Particle = PostProcessParticle(createdGroup, originalComplexType.Particle, context);
                }
                else if (originalComplexType.ContentModel is XmlSchemaComplexContent)
                {
                    // Complex content comes back either as recreated complex content or, for a
                    // SOAP-encoded array, as a sequence holding the item element.
                    XmlSchemaObject obj = CreateComplexContent(originalComplexType.ContentModel as XmlSchemaComplexContent, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, elementName, context);
                    if (obj is XmlSchemaSequence)
                    {

                        // Wrapping applies only to a top-level call with no parsed-elements list
                        // and typesOnly false. The single item element is placed in a new element
                        // of the same name whose complex type holds the original sequence.
                        if (parsedElements == null && !typesOnly)
                        {
                            XmlSchemaSequence seqObj = obj as XmlSchemaSequence;
                            XmlSchemaSequence newSeq = new XmlSchemaSequence();
                            XmlSchemaComplexType complexItem1 = new XmlSchemaComplexType();
                            XmlSchemaElement complexElement = new XmlSchemaElement();
                            if (seqObj.Items.Count == 1)
                            {
                                XmlSchemaElement newRootElement = seqObj.Items[0] as XmlSchemaElement;
                                if (newRootElement != null)
                                {
                                    // While building output, the item is renamed after the first
                                    // output part plus "1" unless some part is named "result".
                                    // Example: output part "return" gives "return1".
                                    if (_isOutputProcessing)
                                    {
                                        bool hasResultParameter = false;
                                        foreach (MessagePart part in _currentOutputMessageParts)
                                        {
                                            if (part.Name == "result")
                                            {
                                                hasResultParameter = true;
                                            }
                                        }
                                        if (!hasResultParameter)
                                        {
                                            newRootElement.Name = _currentOutputMessageParts[0].Name + "1";
                                        }
                                    }
                                    complexElement.Name = newRootElement.Name;
                                    complexItem1.Particle = seqObj;
                                    complexElement.SchemaType = complexItem1;
                                    newSeq.Items.Add(complexElement);
                                    (createdType as XmlSchemaComplexType).Particle = newSeq;
                                }
                            }
                        }
                        else
                        {
                            (createdType as XmlSchemaComplexType).Particle = (obj as XmlSchemaSequence);
                        }
                    }
                    else if (obj is XmlSchemaComplexContent)
                    {
                        // Empty complex content, where neither restriction nor extension was
                        // recreated, is dropped.
                        if ((obj as XmlSchemaComplexContent).Content != null)
                        {
                            (createdType as XmlSchemaComplexType).ContentModel = (XmlSchemaContentModel)(obj as XmlSchemaComplexContent);
                        }
                    }
                }
                else
                {
                    if (originalComplexType.ContentModel is XmlSchemaSimpleContent)
                    {
                        (createdType as XmlSchemaComplexType).ContentModel = (XmlSchemaContentModel)CreateSimpleContentModel((XmlSchemaSimpleContent)originalComplexType.ContentModel);
                    }
                    if (originalComplexType.QualifiedName == AnyTypeQualifiedName)
                    {
                        XmlSchemaHelper.MarkAnyType(createdType);
                    }
                }
                // Attributes come from the type itself and from its complex content restriction or
                // extension; attribute groups are flattened into plain attributes.
                XmlSchemaObjectCollection attributesAndGroups = RecreateAttributes(originalType as XmlSchemaComplexType, context);

                XmlSchemaComplexType createdComplexType = createdType as XmlSchemaComplexType;
                if (createdComplexType != null)
                {
                    // Without a content model the attributes sit on the type; with an extension
                    // they go onto the extension; with a restriction they are not attached.
                    if (createdComplexType.ContentModel == null)
                    {
                        foreach (XmlSchemaObject attOrGroup in attributesAndGroups)
                        {
                            createdComplexType.Attributes.Add(attOrGroup);
                        }
                    }
                    else
                    {
                        XmlSchemaContent content = createdComplexType.ContentModel.Content;
                        XmlSchemaComplexContentExtension extension = content as XmlSchemaComplexContentExtension;
                        if (extension != null)
                        {
                            foreach (XmlSchemaObject attOrGroup in attributesAndGroups)
                            {
                                extension.Attributes.Add(attOrGroup);
                            }
                        }
                    }
                }
            } else
            {
                // T must be a simple type on this path, since CreateSimpleType reads the result as
                // XmlSchemaSimpleType.
                createdType = CreateSimpleType<T>(originalType, originalTypeName, createdType);
            }
            
            if (originalType != null && !originalType.QualifiedName.IsEmpty)
            {
                // Named copies keep the source's local name, so references into the target
                // namespace can find them.
                XmlSchemaHelper.SetTypeName(createdType, originalType.QualifiedName.Name);
            }

            return createdType;
        }

        /// <summary>
        /// A recreated choice is wrapped into a sequence with one ChoiceItems element; any other
        /// group is returned unchanged.
        /// </summary>
        private XmlSchemaParticle PostProcessParticle(XmlSchemaGroupBase createdGroup, XmlSchemaParticle originalParticle, GroupContext context)
        {
            if (createdGroup is XmlSchemaChoice)
            {
                return CreateChoiceItemSequence(createdGroup, context);
            }
            return createdGroup;
        }

        /// <summary>
        /// Returns the cached copy when the type's qualified name was seen before, including a null
        /// placeholder; otherwise builds a type-only copy with its own GroupContext and caches it
        /// by name. Anonymous types are neither looked up nor cached.
        /// </summary>
        private XmlSchemaType CreateTypeWithAsLittleEffortAsPossible<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, string elementName) where T : XmlSchemaType, new()
        {
            if (originalType != null && originalTypeName != (XmlQualifiedName)null && !originalTypeName.IsEmpty && _createdTypes.Keys.Contains(originalTypeName))
            {
                return _createdTypes[originalTypeName];
            }
            var type = CreateType<T>(originalType, originalTypeName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, elementName, true, new GroupContext());
            if (originalType != null && originalTypeName != (XmlQualifiedName)null && !originalTypeName.IsEmpty)
            {
                _createdTypes[originalTypeName] = type;
            }
            return type;
        }

        /// <summary>
        /// Wraps a particle in an element with an anonymous complex type and takes the next number
        /// from the context. Example: three choices in one context are named ChoiceItems,
        /// ChoiceItems1 and ChoiceItems2.
        /// </summary>
        private XmlSchemaElement CreateChoiceItemsElement(XmlSchemaParticle typeParticle, GroupContext context)
        {
            XmlSchemaElement choiceElement = new XmlSchemaElement()
            {
                Name = String.Format("ChoiceItems{0}", context.ChoiceCount == 0 ? "" : context.ChoiceCount.ToString())
            };
            context.ChoiceCount++;

            XmlSchemaComplexType complexObject = new XmlSchemaComplexType()
            {
                Particle = typeParticle
            };

            choiceElement.SchemaType = complexObject;
            return choiceElement;
        }

        /// <summary>
        /// Puts a choice into a new sequence as a single ChoiceItems element; any other group is
        /// returned as is.
        /// </summary>
        private XmlSchemaParticle CreateChoiceItemSequence(XmlSchemaGroupBase createdGroup, GroupContext context)
        {
            if (createdGroup is XmlSchemaChoice)
            {
                XmlSchemaSequence createdSequence = new XmlSchemaSequence();
                XmlSchemaElement newChoiceElement = CreateChoiceItemsElement(createdGroup, context);
                createdSequence.Items.Add(newChoiceElement);
                return createdSequence;
            }
            return createdGroup;
        }

        /// <summary>
        /// Recreates the type's own attributes, then those of its complex content extension or
        /// restriction, in that order. Returns null for a null type.
        /// </summary>
        private XmlSchemaObjectCollection RecreateAttributes(XmlSchemaComplexType originalType, GroupContext context)
        {
            XmlSchemaObjectCollection attributesAndGroups = new XmlSchemaObjectCollection();
            if (originalType == null) { return null; }
            foreach (XmlSchemaObject referenced in originalType.Attributes)
            {
                XmlSchemaObject attOrGroup = RecreateAttribute(referenced, context);
                AddAttributes(attributesAndGroups, attOrGroup);
            }
            if (originalType.ContentModel != null)
            {
                XmlSchemaComplexContentExtension contentExtension = originalType.ContentModel.Content as XmlSchemaComplexContentExtension;
                XmlSchemaComplexContentRestriction contentRestriction = originalType.ContentModel.Content as XmlSchemaComplexContentRestriction;
                XmlSchemaObjectCollection refAttributes = null;
                if (contentExtension != null)
                {
                    refAttributes = contentExtension.Attributes;

                }
                else if (contentRestriction != null)
                {
                    refAttributes = contentRestriction.Attributes;

                }
                if (refAttributes != null)
                {
                    foreach (XmlSchemaObject referenced in refAttributes)
                    {
                        XmlSchemaObject attOrGroup = RecreateAttribute(referenced, context);
                        AddAttributes(attributesAndGroups, attOrGroup);
                    }
                }

            }
            return attributesAndGroups;
        }
        

        /// <summary>
        /// Copies an attribute, attribute group or attribute group reference. An attribute keeps
        /// name and use, plus a reference when that reference is in a W3C namespace. A group is
        /// copied with each of its attributes recreated. A group reference is resolved by name and
        /// copied as a group, which AddAttributes later flattens. Anything else, or an unresolved
        /// reference, yields null.
        /// </summary>
        private XmlSchemaObject RecreateAttribute(XmlSchemaObject original, GroupContext context)
        {
            XmlSchemaObject attOrGroup = null;
            XmlSchemaAttribute att = original as XmlSchemaAttribute;
            XmlSchemaAttributeGroup grupo = original as XmlSchemaAttributeGroup;
            XmlSchemaAttributeGroupRef grupoRef = original as XmlSchemaAttributeGroupRef;

            if (att != null)
            {
                attOrGroup = new XmlSchemaAttribute();
                (attOrGroup as XmlSchemaAttribute).Name = att.Name;
                // An attribute whose own namespace is a W3C one gets the xs prefix declared and
                // keeps its local name.
                if (att.QualifiedName.Namespace.StartsWith("http://www.w3.org/"))
                {
                    (attOrGroup as XmlSchemaAttribute).Namespaces.Add("xs", DEFAULT_SCHEMA_NS);
                    (attOrGroup as XmlSchemaAttribute).Name = att.QualifiedName.Name;
                } else if (att.RefName.Namespace.StartsWith("http://www.w3.org/"))
                {
                    (attOrGroup as XmlSchemaAttribute).RefName = att.RefName;
                }
                XmlSchemaType attType = att.SchemaType;
                if (attType == null)
                {
                    attType = att.AttributeSchemaType;
                }
                // The known type, else the attribute's type name, decides: an xs type is kept by
                // name, another is copied inline. A reference keeps no known type of its own.
                XmlQualifiedName attTypeName = attType == null ? att.SchemaTypeName : attType.QualifiedName;
                if (attType == null || (attOrGroup as XmlSchemaAttribute).RefName.IsEmpty)
                {
                    if (attTypeName.Namespace == DEFAULT_SCHEMA_NS)
                    {
                        (attOrGroup as XmlSchemaAttribute).SchemaTypeName = attTypeName;
                    }
                    else
                    {
                        (attOrGroup as XmlSchemaAttribute).SchemaType = CreateType<XmlSchemaSimpleType>(attType, att.SchemaTypeName, null, null, false, false, context) as XmlSchemaSimpleType;
                        (attOrGroup as XmlSchemaAttribute).SchemaType.Name = null;
                    }

                } 
                (attOrGroup as XmlSchemaAttribute).Use = att.Use;
                // An attribute left with no name and no reference is turned into null so
                // AddAttributes drops it.
                if (string.IsNullOrEmpty((attOrGroup as XmlSchemaAttribute).Name) && (attOrGroup as XmlSchemaAttribute).QualifiedName == XmlQualifiedName.Empty && (attOrGroup as XmlSchemaAttribute).RefName == XmlQualifiedName.Empty)
                {
                    attOrGroup = null;
                }
            }
            else if (grupo != null)
            {
                attOrGroup = new XmlSchemaAttributeGroup();
                (attOrGroup as XmlSchemaAttributeGroup).Name = grupo.Name;
                foreach (XmlSchemaObject referenced in grupo.Attributes)
                {
                    AddAttributes((attOrGroup as XmlSchemaAttributeGroup).Attributes, RecreateAttribute(referenced, context));

                }
            } else if (grupoRef != null)
            {
                XmlSchemaAttributeGroup foundGroup = GetGroupByName(grupoRef.RefName);
                if (foundGroup != null)
                {
                    attOrGroup = RecreateAttribute(foundGroup, context);
                }
            }

            return attOrGroup;
        }
        /// <summary>
        /// Adds a recreated attribute, or each attribute of a recreated group, since a group copy
        /// cannot stand among attributes. Null is skipped.
        /// </summary>
        private void AddAttributes(XmlSchemaObjectCollection attributes, XmlSchemaObject attOrGroup)
        {
            if (attOrGroup is XmlSchemaAttributeGroup)
            {
                foreach (XmlSchemaObject groupAttribute in (attOrGroup as XmlSchemaAttributeGroup).Attributes)
                {
                    attributes.Add(groupAttribute);
                }
            }
            else if (attOrGroup != null)
            {
                attributes.Add(attOrGroup);
            }
        }
        /// <summary>
        /// Looks up the group among global attributes, then types, then elements, then the
        /// attribute groups of each schema, and returns the first match.
        /// </summary>
        private XmlSchemaAttributeGroup GetGroupByName(XmlQualifiedName qualifiedName)
        {
            XmlSchemaAttributeGroup result = _schemaSet.GlobalAttributes[qualifiedName] as XmlSchemaAttributeGroup;
            if (result == null) { result = _schemaSet.GlobalTypes[qualifiedName] as XmlSchemaAttributeGroup; }
            if (result == null) { result = _schemaSet.GlobalElements[qualifiedName] as XmlSchemaAttributeGroup; }
            if (result == null)
            {
                foreach (XmlSchema schema in _schemaSet.Schemas())
                {
                    result = schema.AttributeGroups[qualifiedName] as XmlSchemaAttributeGroup;
                    if (result != null) { break; }
                }
            }
            return result;
        }
        /// <summary>
        /// Recreates complex content. A restriction gets its particle copied and its base remapped:
        /// XML Schema and encoding bases are kept, others move to the target namespace. An
        /// extension does the same, but every non-XML-Schema base moves to the target namespace and
        /// is recorded in _baseTypesToAdd. A wsdl:arrayType attribute on either short-circuits the
        /// method and returns a sequence holding the array's item element instead.
        /// </summary>
        private XmlSchemaObject CreateComplexContent(XmlSchemaComplexContent content, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, string elementName, GroupContext context)
        {
            XmlSchemaComplexContent createdContent = new XmlSchemaComplexContent();
            XmlSchemaComplexContentRestriction complexContentRestriction = content.Content as XmlSchemaComplexContentRestriction;
            XmlSchemaComplexContentExtension complexContentExtension = content.Content as XmlSchemaComplexContentExtension;
            if (complexContentRestriction != null)
            {
                XmlSchemaComplexContentRestriction createdComplexContentRestriction = new XmlSchemaComplexContentRestriction();
                XmlSchemaComplexContentExtension createdComplexContentExtension = new XmlSchemaComplexContentExtension();

                if (complexContentRestriction.Particle != null)
                {
                    createdComplexContentRestriction.Particle = (XmlSchemaParticle)CreateXmlSchemaGroup(complexContentRestriction.Particle, complexContentRestriction.Particle, parsedTypes, parsedElements, resolveBaseTypes, context);
                }
                
                // Restricting an encoding type requires the encoding import later.
                if (complexContentRestriction.BaseTypeName.Namespace == ENCODING_NS)
                {
                    _encodingMustBeAdded = true;
                }
                if (complexContentRestriction.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                {
                    createdComplexContentRestriction.BaseTypeName = new XmlQualifiedName(complexContentRestriction.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                } else if (complexContentRestriction.BaseTypeName.Namespace == ENCODING_NS)
                {
                    createdComplexContentRestriction.BaseTypeName = new XmlQualifiedName(complexContentRestriction.BaseTypeName.Name, ENCODING_NS);
                } else
                {
                    createdComplexContentRestriction.BaseTypeName = new XmlQualifiedName(complexContentRestriction.BaseTypeName.Name, ALLADOR_NAMESPACE);
                }
                foreach (XmlSchemaObject xmlSchemaObject in complexContentRestriction.Attributes)
                {
                    XmlSchemaAttribute xmlSchemaAttribute = xmlSchemaObject as XmlSchemaAttribute;
                    if (xmlSchemaAttribute != null)
                    {
                        XmlSchemaAttribute createdAttribute = new XmlSchemaAttribute();
                        createdAttribute.Name = xmlSchemaAttribute.Name;

                        createdAttribute.DefaultValue = xmlSchemaAttribute.DefaultValue;
                        createdAttribute.FixedValue = xmlSchemaAttribute.FixedValue;
                        if (xmlSchemaAttribute.UnhandledAttributes != null)
                        {
                            List<XmlAttribute> newAttrs = new List<XmlAttribute>();
                            foreach (XmlAttribute att in xmlSchemaAttribute.UnhandledAttributes)
                            {
                                // Only an attribute written with the wsdl prefix matches, since
                                // the full prefixed name is compared case-insensitively.
                                if (att.Name.ToLower() == "wsdl:arraytype")
                                {
                                    XmlQualifiedName origType = NormalizeArrayTypeName(att.Value);
                                    // The item type is looked up in _schemaSet under the name
                                    // NormalizeArrayTypeName derives from the attribute value.
                                    XmlSchemaType localType = _schemaSet.GlobalTypes[origType] as XmlSchemaType;
                                    if (localType != null)
                                    {
                                        XmlSchemaType createdType = null;
                                        if (localType is XmlSchemaSimpleType)
                                        {
                                            createdType = CreateType<XmlSchemaSimpleType>(localType, localType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        } else if (localType is XmlSchemaComplexType)
                                        {
                                            createdType = CreateType<XmlSchemaComplexType>(localType, localType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        }
                                        XmlSchemaSequence nSeq = new XmlSchemaSequence();
                                        XmlSchemaElement nEle = new XmlSchemaElement() { Name = localType.Name != null ? localType.Name : localType.QualifiedName.Name };
                                        // An anyType item becomes xs:anyType and is marked; other
                                        // item types are placed inline as anonymous copies.
                                        if (localType.QualifiedName.Name == AnyType.ANY_TYPE)
                                        {
                                            nEle.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                                            XmlSchemaHelper.MarkAnyType(nEle);
                                        } else
                                        {
                                            nEle.SchemaType = createdType;    
                                        }
                                        if (nEle.SchemaType != null)
                                        {
                                            nEle.SchemaType.Name = null;
                                        }
                                        nSeq.Items.Add(nEle);
                                        // At the top of the type chain the item sequence is
                                        // wrapped in an element named after the item type; deeper
                                        // it is returned bare.
                                        if (ParentIsOperation(parsedTypes) && localType != null)
                                        {
                                            return CreateSubSequence(localType, nSeq);
                                        }
                                        else
                                        {
                                            return nSeq;
                                        }
                                    }
                                    else
                                    {
                                        // With no item type found, the item element refers to the
                                        // array type name as written, and the plain sequence is
                                        // returned.
                                        XmlSchemaSequence nSeq = new XmlSchemaSequence();
                                        XmlSchemaElement nEle = new XmlSchemaElement() { Name = origType.Name };
                                        nEle.SchemaTypeName = origType;
                                        nSeq.Items.Add(nEle);
                                        if (ParentIsOperation(parsedTypes) && localType != null)
                                        {
                                            return CreateSubSequence(localType, nSeq);
                                        }
                                        else
                                        {
                                            return nSeq;
                                        }
                                    }
                                }
                                else
                                {
                                    XmlAttribute newUnhandled = new XmlDocument().CreateAttribute(att.Name);
                                    newUnhandled.Value = att.Value;
                                    newAttrs.Add(newUnhandled);
                                }
                            }
                            createdAttribute.UnhandledAttributes = newAttrs.ToArray();
                        }
                    }
                }
                createdContent.Content = createdComplexContentRestriction;
            }
            else if (complexContentExtension != null)
            {
                // The new extension object is passed as the original, so CreateXmlSchemaGroup does
                // not resolve base type members for it.
                XmlSchemaComplexContentExtension createdComplexContentRestriction = new XmlSchemaComplexContentExtension();
                XmlSchemaGroupBase complexContent = complexContentExtension.Particle as XmlSchemaGroupBase;
                if (complexContent != null)
                {
                    XmlSchemaGroupBase createdGroup = CreateXmlSchemaGroup(createdComplexContentRestriction, complexContent, parsedTypes, parsedElements, resolveBaseTypes, elementName, context);
                    createdComplexContentRestriction.Particle = PostProcessParticle(createdGroup, complexContent, context);
                }

                if (complexContentExtension.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                {
                    createdComplexContentRestriction.BaseTypeName = new XmlQualifiedName(complexContentExtension.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                }
                else
                {
                    createdComplexContentRestriction.BaseTypeName = new XmlQualifiedName(complexContentExtension.BaseTypeName.Name, ALLADOR_NAMESPACE);
                    // Recorded so AddDerivedTypes can add copies derived from this base.
                    if (!_baseTypesToAdd.Contains(createdComplexContentRestriction.BaseTypeName))
                    {
                        _baseTypesToAdd.Add(createdComplexContentRestriction.BaseTypeName);
                    }
                }
                foreach (XmlSchemaObject xmlSchemaObject in complexContentExtension.Attributes)
                {
                    XmlSchemaAttribute xmlSchemaAttribute = xmlSchemaObject as XmlSchemaAttribute;
                    if (xmlSchemaAttribute != null)
                    {
                        XmlSchemaAttribute createdAttribute = new XmlSchemaAttribute();
                        createdAttribute.Name = xmlSchemaAttribute.Name;

                        createdAttribute.DefaultValue = xmlSchemaAttribute.DefaultValue;
                        createdAttribute.FixedValue = xmlSchemaAttribute.FixedValue;
                        if (xmlSchemaAttribute.UnhandledAttributes != null)
                        {
                            List<XmlAttribute> newAttrs = new List<XmlAttribute>();
                            foreach (XmlAttribute att in xmlSchemaAttribute.UnhandledAttributes)
                            {
                                if (att.Name.ToLower() == "wsdl:arraytype")
                                {
                                    XmlQualifiedName origType = NormalizeArrayTypeName(att.Value);
                                    XmlSchemaType localType = _schemaSet.GlobalTypes[origType] as XmlSchemaType;
                                    if (localType != null)
                                    {
                                        XmlSchemaType createdType = null;
                                        if (localType is XmlSchemaSimpleType)
                                        {
                                            createdType = CreateType<XmlSchemaSimpleType>(localType, localType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        }
                                        else if (localType is XmlSchemaComplexType)
                                        {
                                            createdType = CreateType<XmlSchemaComplexType>(localType, localType.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, context);
                                        }
                                        XmlSchemaSequence nSeq = new XmlSchemaSequence();
                                        XmlSchemaElement nEle = new XmlSchemaElement() { Name = localType.Name != null ? localType.Name : localType.QualifiedName.Name };
                                        if (localType.QualifiedName.Name == AnyType.ANY_TYPE)
                                        {
                                            nEle.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                                            XmlSchemaHelper.MarkAnyType(nEle);
                                        } else
                                        {
                                            nEle.SchemaType = createdType;
                                        }
                                        if (nEle.SchemaType != null)
                                        {
                                            nEle.SchemaType.Name = null;
                                        }
                                        nSeq.Items.Add(nEle);
                                        if (ParentIsOperation(parsedTypes) && localType != null)
                                        {
                                            return CreateSubSequence(localType, nSeq);
                                        }
                                        else
                                        {
                                            return nSeq;
                                        }

                                    }
                                    else
                                    {
                                        XmlSchemaSequence nSeq = new XmlSchemaSequence();
                                        XmlSchemaElement nEle = new XmlSchemaElement() { Name = origType.Name };
                                        nEle.SchemaTypeName = origType;
                                        nSeq.Items.Add(nEle);
                                        if (ParentIsOperation(parsedTypes) && localType != null)
                                        {
                                            return CreateSubSequence(localType, nSeq);
                                        }
                                        else
                                        {
                                            return nSeq;
                                        }
                                    }
                                }
                                else
                                {
                                    XmlAttribute newUnhandled = new XmlDocument().CreateAttribute(att.Name);
                                    newUnhandled.Value = att.Value;
                                    newAttrs.Add(newUnhandled);
                                }
                            }
                            createdAttribute.UnhandledAttributes = newAttrs.ToArray();
                        }
                    }
                }
                createdContent.Content = createdComplexContentRestriction;
            }
            return createdContent;
        }
        /// <summary>
        /// Wraps the sequence in an element named after the type. Example: item type "Item" gives a
        /// sequence holding element "Item" whose complex type holds the inner sequence with the
        /// "Item" items.
        /// </summary>
        private static XmlSchemaSequence CreateSubSequence(XmlSchemaType type, XmlSchemaSequence sequence)
        {
            XmlSchemaSequence newSeq = new XmlSchemaSequence();
            XmlSchemaComplexType newComplexType = new XmlSchemaComplexType();
            newComplexType.Particle = sequence;
            XmlSchemaElement newComplexElement = new XmlSchemaElement();
            newComplexElement.Name = type.Name == null ? type.QualifiedName.Name : type.Name;
            newComplexElement.SchemaType = newComplexType;
            newSeq.Items.Add(newComplexElement);
            return newSeq;
        }

        #region isParentRootElement
        /// <summary>
        /// CreateType adds each type to the list before recursing, so a count below two means the
        /// array type is the first on the path.
        /// </summary>
        private bool ParentIsOperation(List<XmlSchemaType> parsedTypes)
        {
            return parsedTypes.Count < 2;
        }
        #endregion isParentRootElement
        /// <summary>
        /// Strips one trailing "[]", then treats the text after the last colon as the local name
        /// and everything before it as the namespace. Example: "a:b:Item[]" gives name "Item" in
        /// namespace "a:b". A value without a colon leaves nothing before the name, and the
        /// Substring call then throws ArgumentOutOfRangeException.
        /// </summary>
        private XmlQualifiedName NormalizeArrayTypeName(string value)
        {
            string remaining = string.Empty;
            string processed = string.Empty;
            string updatedValue = value;
            if (value.EndsWith("[]"))
            {
                updatedValue = value.Substring(0, value.Length - 2);
            }
            string[] splitted = updatedValue.Split(new char[] { ':' });
            for (int i = 0; i < (splitted.Length - 1); i++)
            {
                remaining += splitted[i];
                remaining += ":";
            }
            remaining = remaining.Substring(0, remaining.Length - 1);
            return new XmlQualifiedName(splitted[splitted.Length - 1], remaining);
        }
        /// <summary>
        /// Always returns simple content with an extension. Attributes typed in the XML Schema
        /// namespace keep their type, other attributes become xs:string; group references in the
        /// XML Schema or encoding namespace are kept. A base outside the XML Schema namespace moves
        /// to the target namespace and is recorded in _baseTypesToAdd. Simple content that is not
        /// an extension yields an empty extension.
        /// </summary>
        private XmlSchemaSimpleContent CreateSimpleContentModel(XmlSchemaSimpleContent contentModel)
        {
            XmlSchemaSimpleContent createdContentModel = new XmlSchemaSimpleContent();
            XmlSchemaSimpleContentExtension simpleContenetExtension = new XmlSchemaSimpleContentExtension();
            XmlSchemaSimpleContentExtension extension = contentModel.Content as XmlSchemaSimpleContentExtension;
            if (extension != null)
            {
                foreach (XmlSchemaObject refAttribute in extension.Attributes)
                {
                    XmlSchemaAttribute simpleContentAttribute = refAttribute as XmlSchemaAttribute;
                    XmlSchemaAttributeGroupRef attributeGroup = refAttribute as XmlSchemaAttributeGroupRef;
                    if (simpleContentAttribute != null)
                    {
                        bool langAttribute = simpleContentAttribute.Name == "lang";
                        XmlSchemaAttribute createdContentModelAttribute = new XmlSchemaAttribute() { Name = simpleContentAttribute.Name };
                        if (simpleContentAttribute.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
                        {
                            createdContentModelAttribute.SchemaTypeName = new XmlQualifiedName(simpleContentAttribute.SchemaTypeName.Name, DEFAULT_SCHEMA_NS);
                        }
                        else
                        {
                            createdContentModelAttribute.SchemaTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                        }
                        simpleContenetExtension.Attributes.Add(createdContentModelAttribute);
                    } else if (attributeGroup != null)
                    {
                        XmlSchemaAttributeGroupRef createdContentGroup = new XmlSchemaAttributeGroupRef();
                        if (attributeGroup.RefName.Namespace == DEFAULT_SCHEMA_NS)
                        {
                            createdContentGroup.RefName = new XmlQualifiedName(attributeGroup.RefName.Name, DEFAULT_SCHEMA_NS);
                        } else if (attributeGroup.RefName.Namespace == ENCODING_NS)
                        {
                            createdContentGroup.RefName = new XmlQualifiedName(attributeGroup.RefName.Name, ENCODING_NS);
                        } else
                        {
                            createdContentGroup.RefName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                        }
                        simpleContenetExtension.Attributes.Add(createdContentGroup);
                    }
                }
                if (extension.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                {
                    simpleContenetExtension.BaseTypeName = new XmlQualifiedName(extension.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                } else
                {
                    simpleContenetExtension.BaseTypeName = new XmlQualifiedName(extension.BaseTypeName.Name, ALLADOR_NAMESPACE);
                    if (!_baseTypesToAdd.Contains(simpleContenetExtension.BaseTypeName))
                    {
                        _baseTypesToAdd.Add(simpleContenetExtension.BaseTypeName);
                    }
                }
               
            }
            
            createdContentModel.Content = simpleContenetExtension;
            return createdContentModel;
        }

        /// <summary>
        /// Types from the XML Schema or encoding namespace, other than anyType, are returned as the
        /// same object, not copied. Any other type becomes a new object with the source name (or
        /// the given name when anonymous), the source annotation and content taken from the base
        /// type. A type left without content gets a restriction of xs:string, and the names any and
        /// anySimpleType are marked as any.
        /// </summary>
        private T CreateSimpleType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, T createdType) where T : XmlSchemaType, new()
        {
            createdType = new T();

            if (originalType != null)
            {
                if ((originalType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS || originalType.QualifiedName.Namespace == ENCODING_NS))  
                {
                    if (originalType.QualifiedName.Name != AnyType.ANY_TYPE)
                    {
                        return (T)originalType;
                    }
                }
                if (!string.IsNullOrEmpty(originalType.Name))
                {
                    createdType.Name = originalType.Name;
                }
                else
                {
                    createdType.Name = originalTypeName.Name;
                }
                createdType.Annotation = originalType.Annotation;
                // The content comes from the base type's content, not the type's own, passed
                // through CreateContent.
                if (originalType is XmlSchemaSimpleType && (originalType as XmlSchemaSimpleType).BaseXmlSchemaType != null)
                {
                    (createdType as XmlSchemaSimpleType).Content = CreateContent(((originalType as XmlSchemaSimpleType).BaseXmlSchemaType as XmlSchemaSimpleType).Content);
                }
            }
            else if (!string.IsNullOrEmpty(originalTypeName.Name))
            {
                createdType.Name = originalTypeName.Name;
            }
            // An empty name is normalized to null so the type is written as anonymous.
            if (string.IsNullOrEmpty(createdType.Name))
            {
                createdType.Name = null;
            }
            XmlSchemaSimpleType createdSimpleType = createdType as XmlSchemaSimpleType;
            if (createdSimpleType.Content == null)
            {
                XmlSchemaSimpleTypeRestriction xmlSchemaSimpleTypeRestriction = new XmlSchemaSimpleTypeRestriction();
                xmlSchemaSimpleTypeRestriction.BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                createdSimpleType.Content = xmlSchemaSimpleTypeRestriction;
            }
            if (createdType.Name == AnyType.ANY || createdType.Name == "anySimpleType")
            {
                XmlSchemaHelper.MarkAnyType(createdType);
            }
            return createdType;
        }
        /// <summary>
        /// Restrictions, unions and lists are reused as the same objects. A restriction of
        /// anySimpleType, and a null or unknown content, become a fresh xs:string restriction
        /// without facets.
        /// </summary>
        private XmlSchemaSimpleTypeContent CreateContent(XmlSchemaSimpleTypeContent xmlSchemaSimpleTypeContent)
        {
            XmlSchemaSimpleTypeContent createdContent = null;
            XmlSchemaSimpleTypeRestriction restriction = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeRestriction;
            XmlSchemaSimpleTypeUnion union = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeUnion;
            XmlSchemaSimpleTypeList list = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeList;
            if (restriction != null)
            {
                if (restriction.BaseTypeName.Name != AnyType.ANY_SIMPLE_TYPE)
                {
                    createdContent = restriction;
                }
                else
                {
                    createdContent = new XmlSchemaSimpleTypeRestriction();
                    foreach (XmlSchemaObject facet in restriction.Facets)
                    {

                    }
                    (createdContent as XmlSchemaSimpleTypeRestriction).BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                }
            }
            else if (union != null)
            {
                createdContent = union;
            }
            else if (list != null)
            {
                createdContent = list;
            }
            else
            {
                createdContent = new XmlSchemaSimpleTypeRestriction();
                (createdContent as XmlSchemaSimpleTypeRestriction).BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
            }
            return createdContent;
        }

        private XmlSchemaGroupBase CreateXmlSchemaGroup(XmlSchemaObject originalObject, XmlSchemaParticle particle, List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, bool resolveBaseType, GroupContext context)
        {
            return CreateXmlSchemaGroup(originalObject, particle, parsedNames, parsedElements, resolveBaseType, string.Empty, context);
        }
        /// <summary>
        /// Recreates a group of the same kind item by item. With resolveBaseType and a complex type
        /// with complex content as original, the base type's copied items come first, then the
        /// items of its own restriction or extension particle. Then: wildcards become marked any;
        /// any-typed elements become xs:anyType; elements are copied with name and occurrence,
        /// references resolved and base members skipped; choices are recreated and wrapped in a
        /// numbered ChoiceItems element. Returns null when the particle is not a group.
        /// </summary>
        private XmlSchemaGroupBase CreateXmlSchemaGroup(XmlSchemaObject originalObject, XmlSchemaParticle particle, List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, bool resolveBaseType, string elementName, GroupContext context)
        {
            XmlSchemaGroupBase originalGroup = particle as XmlSchemaGroupBase;
            if (originalGroup == null) { return null; }
            XmlSchemaGroupBase createdGroup = CreateGroupBaseOnOriginalGroupType(particle);
            XmlSchemaGroupBase originalRestrictionOrExtentionParticle = null;

            if (resolveBaseType)
            {
                XmlSchemaComplexType originalComplexType = originalObject as XmlSchemaComplexType;
                if (originalComplexType != null && originalComplexType.ContentModel != null)
                {
                    XmlSchemaComplexContentRestriction restriction = originalComplexType.ContentModel.Content as XmlSchemaComplexContentRestriction;
                    XmlSchemaComplexContentExtension extension = originalComplexType.ContentModel.Content as XmlSchemaComplexContentExtension;

                    XmlSchemaType baseType = null;
                    if (restriction != null)
                    {
                        baseType = _schemaSet.GlobalTypes[restriction.BaseTypeName] as XmlSchemaType;
                        originalRestrictionOrExtentionParticle = restriction.Particle as XmlSchemaGroupBase;

                    }
                    else if (extension != null)
                    {
                        baseType = _schemaSet.GlobalTypes[extension.BaseTypeName] as XmlSchemaType;
                        originalRestrictionOrExtentionParticle = extension.Particle as XmlSchemaGroupBase;
                    }
                    if (baseType is XmlSchemaComplexType)
                    {
                        XmlSchemaGroupBase nB = (CreateType<XmlSchemaComplexType>(baseType, baseType.QualifiedName, parsedNames, parsedElements, false, resolveBaseType, context) as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
                        if (nB != null)
                        {
                            foreach (XmlSchemaObject xmlSchemaObject in nB.Items)
                            {
                                createdGroup.Items.Add(xmlSchemaObject);
                            }
                        }
                        if (originalRestrictionOrExtentionParticle != null)
                        {
                            foreach (XmlSchemaObject xmlSchemaObject in CreateXmlSchemaGroup(baseType, originalRestrictionOrExtentionParticle, parsedNames, parsedElements, false, context).Items)
                            {
                                createdGroup.Items.Add(xmlSchemaObject);
                            }
                        }
                    }
                }
            }
            foreach (XmlSchemaObject item in originalGroup.Items)
            {
                if (parsedElements != null)
                {
                    // The current end of the parsed-elements list is recorded before each item,
                    // giving ClearAddedElements its cut-back point.
                    _nextElementItemIndex = parsedElements.Count;
                }
                if (item is XmlSchemaAny)
                {
                    XmlSchemaAny newAny = new XmlSchemaAny();
                    XmlSchemaHelper.MarkAnyType(newAny);
                    createdGroup.Items.Add(newAny);
                }
                if (IsAnyTypeElement(item))
                {
                    XmlSchemaElement originalElement = item as XmlSchemaElement;
                    XmlSchemaElement createdElement = new XmlSchemaElement();
                    createdElement.Name = originalElement.Name;
                    createdElement.MinOccurs = originalElement.MinOccurs;
                    createdElement.MaxOccurs = originalElement.MaxOccurs;
                    createdElement.IsNillable = originalElement.IsNillable;
                    createdElement.SchemaTypeName = new XmlQualifiedName("anyType", DEFAULT_SCHEMA_NS);
                    XmlSchemaHelper.MarkAnyType(createdElement);
                    createdGroup.Items.Add(createdElement);
                } else if (item is XmlSchemaElement)
                { 
                    XmlSchemaElement originalElement = item as XmlSchemaElement;
                    XmlSchemaElement createdElement = new XmlSchemaElement();

                    // SetName also copies the compiled type into the source element's SchemaType,
                    // so named global types reach the SchemaType checks below.
                    SetName(originalElement, createdElement, parsedElements);
                    createdElement.MinOccurs = originalElement.MinOccurs;
                    createdElement.MaxOccurs = originalElement.MaxOccurs;

                    // From here on, nested calls receive a non-null list, so the top-level-only
                    // wrapping in CreateType does not apply to them.
                    if (parsedElements == null) { parsedElements = new List<XmlSchemaElement>(); }

                    parsedElements.Add(createdElement);

                    // A ref is replaced by the global element it names, carrying over the
                    // referencing element's annotation.
                    originalElement = ReplaceReferencedElement(originalElement);
                    if (originalObject is XmlSchemaType)
                    {
                        XmlSchemaType complexOriginalType = originalObject as XmlSchemaType;
                        // Elements declared in the sequence of a base type the source derives from
                        // are skipped, since the base type's own copy carries them.
                        if (complexOriginalType.BaseXmlSchemaType != null && _baseTypeNames.Contains(complexOriginalType.BaseXmlSchemaType.QualifiedName) && GetBaseElements(complexOriginalType.BaseXmlSchemaType.QualifiedName).Contains(originalElement.QualifiedName)) { continue; }
                    }
                    ArrayType isArray = IsArrayType(originalElement);
                    // HasParent walks down from the current part's element; moreThanOne is true
                    // unless the same element is found below as the only item of its group.
                    bool moreThanOne = !HasParent(_currentOperationSchemaObject as XmlSchemaElement, originalElement, 0, new List<XmlQualifiedName>());
                    bool baseType = _baseTypeNames.Contains(originalElement.SchemaTypeName);
                    // Base-typed elements are referenced by name when they are not arrays, or are
                    // per-element arrays not found below the part's element.
                    if ((baseType && isArray == ArrayType.None)
                        || (baseType && isArray == ArrayType.PerElement && !moreThanOne))
                    {
                        createdElement.SchemaTypeName = new XmlQualifiedName(originalElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                        if (originalElement.Annotation != null)
                        {
                            createdElement.Annotation = (item as XmlSchemaElement).Annotation;
                        }
                        if (!Contains(createdGroup, createdElement))
                        {
                            createdGroup.Items.Add(createdElement);
                        }
                    }
                    else
                    {
                        // Annotations are copied only for non-array elements on this path.
                        if (originalElement.Annotation != null && isArray == ArrayType.None)
                        {
                            createdElement.Annotation = (item as XmlSchemaElement).Annotation;
                        }
                        // Elements whose type never resolved, neither inline nor compiled, fall
                        // through to CreateOtherSequenceElement.
                        if (originalElement.SchemaType != null)
                        {
                            // Arrays are wrapped: the element gets an anonymous complex type whose
                            // sequence holds an unbounded element named after the item type.
                            // Example: element "items" typed as named type "Item" inside an
                            // unbounded sequence becomes items with a sequence of "Item" elements.
                            if (isArray == ArrayType.PerSequence || (isArray == ArrayType.PerElement & moreThanOne))
                            {
                                string newRootName = originalElement.SchemaType.Name;
                                if (string.IsNullOrEmpty(newRootName) && !originalElement.SchemaTypeName.IsEmpty)
                                {
                                    newRootName = originalElement.SchemaTypeName.Name;
                                }
                                if (!string.IsNullOrEmpty(newRootName))
                                {
                                    XmlSchemaElement rootElement = new XmlSchemaElement();
                                    rootElement.MaxOccursString = "unbounded";
                                    rootElement.Name = newRootName;
                                    if (!_baseTypeNames.Contains(originalElement.SchemaTypeName))
                                    {
                                        if (originalElement.SchemaType is XmlSchemaComplexType)
                                        {
                                            // The parsed-types position is recorded so the
                                            // recursion's additions are cut back afterwards.
                                            _nextNameItemIndex = parsedNames.Count;
                                            CreateComplexTypeSequenceElement(parsedNames, parsedElements, originalElement, rootElement, resolveBaseType, new GroupContext());
                                            ClearAddedElements(parsedNames, parsedElements);
                                        }
                                        else
                                        {
                                            CreateSimpleTypeSequenceElement(originalObject, originalElement, rootElement, context);
                                        }
                                    }
                                    else
                                    {
                                        // A base-typed array item refers to its type in the target
                                        // namespace and is marked abstract.
                                        rootElement.SchemaTypeName = new XmlQualifiedName(originalElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                                        if (originalElement.Annotation != null)
                                        {
                                            rootElement.Annotation = (item as XmlSchemaElement).Annotation;
                                        }
                                        AddAbstractIndication(rootElement);
                                    }

                                    XmlSchemaComplexType complexRoot = new XmlSchemaComplexType();
                                    XmlSchemaSequence sequenceRoot = new XmlSchemaSequence();
                                    complexRoot.Particle = sequenceRoot;
                                    sequenceRoot.Items.Add(rootElement);

                                    createdElement.SchemaType = complexRoot;

                                    XmlSchemaObject parentOfParentComplexType = originalElement.Parent.Parent;
                                }
                                else if (originalElement.SchemaType is XmlSchemaComplexType)
                                {
                                    _nextNameItemIndex = parsedNames.Count;
                                    CreateComplexTypeSequenceElement(parsedNames, parsedElements, originalElement, createdElement, resolveBaseType, new GroupContext());
                                    ClearAddedElements(parsedNames, parsedElements);
                                }
                                else
                                {
                                    CreateSimpleTypeSequenceElement(originalObject, originalElement, createdElement, context);
                                }
                            }
                            else if (originalElement.SchemaType is XmlSchemaComplexType)
                            {
                                if (parsedNames != null)
                                {
                                    _nextNameItemIndex = parsedNames.Count;
                                } else
                                {
                                    // With no parsed-types list yet the cut-back point is zero.
                                    _nextNameItemIndex = 0;
                                }
                                    CreateComplexTypeSequenceElement(parsedNames, parsedElements, originalElement, createdElement, resolveBaseType, new GroupContext());
                                ClearAddedElements(parsedNames, parsedElements);
                            }
                            else
                            {

                                CreateSimpleTypeSequenceElement(originalObject, originalElement, createdElement, context);
                            }
                        }
                        else
                        {
                            CreateOtherSequenceElement(originalElement, createdElement, new GroupContext());
                        }
                        // An element whose name is already in the group is not added again.
                        if (!Contains(createdGroup, createdElement))
                        {
                            createdGroup.Items.Add(createdElement);
                        }
                    }
                } else if (item is XmlSchemaChoice)
                {
                    XmlSchemaElement[] tempEleArray = null;
                    XmlSchemaType[] tempTypeArray = null;
                    // Snapshots of both lists are taken so each choice branch starts from the same
                    // state and entries from one branch do not block types in another.
                    if (parsedNames != null)
                    {
                        tempTypeArray = new XmlSchemaType[parsedNames.Count];
                        parsedNames.CopyTo(tempTypeArray);
                    }
                    if (parsedElements != null)
                    {
                        tempEleArray = new XmlSchemaElement[parsedElements.Count];
                        parsedElements.CopyTo(tempEleArray);
                    }
                    XmlSchemaChoice createdChoice = new XmlSchemaChoice();
                    XmlSchemaChoice choice = item as XmlSchemaChoice;
                    createdChoice.MinOccurs = choice.MinOccurs;
                    createdChoice.MaxOccurs = choice.MaxOccurs;
                    foreach (XmlSchemaObject choiceItems in choice.Items)
                    {
                        if (tempEleArray != null) { parsedElements = tempEleArray.ToList(); }
                        if (tempTypeArray != null) { parsedNames = tempTypeArray.ToList(); }
                        if (choiceItems is XmlSchemaElement)
                        {
                            XmlSchemaElement choiceElement = choiceItems as XmlSchemaElement;
                            XmlSchemaElement createdChoiceElement = new XmlSchemaElement();
                            createdChoiceElement.Name = choiceElement.Name;
                            createdChoiceElement.MinOccurs = choiceElement.MinOccurs;
                            createdChoiceElement.MaxOccurs = choiceElement.MaxOccurs;
                            XmlSchemaType choiceElementSchemaType = choiceElement.SchemaType;
                            if (choiceElementSchemaType == null)
                            {
                                choiceElementSchemaType = choiceElement.ElementSchemaType;
                            }
                            if (choiceElementSchemaType != null)
                            {
                                // Choice elements are copied as simple or complex; an element
                                // whose type never resolves is left out of the choice.
                                if (choiceElementSchemaType is XmlSchemaSimpleType)
                                {
                                    CreateSimpleTypeSequenceElement(originalObject, choiceElement, createdChoiceElement, context);
                                }
                                else
                                {
                                    CreateComplexTypeSequenceElement(parsedNames, parsedElements, choiceElement, createdChoiceElement, resolveBaseType, context);
                                    ClearAddedElements(parsedNames, parsedElements);
                                }
                                createdChoice.Items.Add(createdChoiceElement);
                            }
                        }
                    }
                    // The recreated choice is added wrapped in a ChoiceItems element, numbered
                    // through the shared context.
                    if (!Contains(createdGroup, createdChoice ))
                    {
                        XmlSchemaElement choiceItemsElement = CreateChoiceItemsElement(createdChoice, context);
                        createdGroup.Items.Add(choiceItemsElement);
                    }
                }
            }
            return createdGroup;
        }
        /// <summary>
        /// Returns a new empty group of the same kind; an unknown particle gives a sequence.
        /// </summary>
        private XmlSchemaGroupBase CreateGroupBaseOnOriginalGroupType(XmlSchemaParticle particle)
        {
            if (particle is XmlSchemaSequence)
            {
                return new XmlSchemaSequence();
            }
            else if (particle is XmlSchemaChoice)
            {
                return new XmlSchemaChoice();
            }
            else if (particle is XmlSchemaAll)
            {
                return new XmlSchemaAll();
            }
            return new XmlSchemaSequence();
        }
        private void AddAbstractIndication(XmlSchemaElement element)
        {
            XmlSchemaHelper.MarkAsAbstract(element);
        }
        /// <summary>
        /// Removes entries added after the recorded positions. Example: with the mark at 3 and 5
        /// entries, the last 2 are removed; a mark of -1 or beyond the list leaves it unchanged.
        /// </summary>
        private void ClearAddedElements(List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements)
        {
            
            if (parsedElements != null && parsedElements.Count > _nextElementItemIndex && _nextElementItemIndex > -1)
            {
                parsedElements.RemoveRange(_nextElementItemIndex, parsedElements.Count - _nextElementItemIndex);
            }
            if (parsedNames != null && parsedNames.Count > _nextNameItemIndex && _nextNameItemIndex > -1)
            {
                parsedNames.RemoveRange(_nextNameItemIndex, parsedNames.Count - _nextNameItemIndex);
            }
        }
        
        /// <summary>
        /// Depth-first search through element children of complex types, starting at
        /// originalElement. Returns true when an element with the same qualified name as element is
        /// reached above level one and is the only item of its group, or its parent is not a group.
        /// Visited names stop cycles. currentLevel is raised before each recursive call, so later
        /// siblings are passed higher levels.
        /// </summary>
        private bool HasParent(XmlSchemaElement originalElement, XmlSchemaElement element, int currentLevel, List<XmlQualifiedName> visitedElements)
        {
            if (originalElement == null) { return false; }
            if (originalElement.QualifiedName == element.QualifiedName && currentLevel > 1) 
            {
                XmlSchemaGroupBase parent = originalElement.Parent as XmlSchemaGroupBase;
                if (parent != null && parent.Items.Count > 1) { return false; }
                return true;
            }
            else
            {
                XmlSchemaType createdType = originalElement.SchemaType;
                if (createdType == null)
                {
                    createdType = originalElement.ElementSchemaType;
                }
                if (createdType != null && createdType is XmlSchemaComplexType)
                {
                    XmlSchemaGroupBase gBase = (createdType as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
                    if (gBase == null) { gBase = (createdType as XmlSchemaComplexType).ContentTypeParticle as XmlSchemaGroupBase; }
                    if (gBase != null)
                    {
                        foreach (XmlSchemaObject gBaseItem in gBase.Items)
                        {
                            XmlSchemaElement gBaseElement = gBaseItem as XmlSchemaElement;
                            if (gBaseElement != null && (!visitedElements.Contains(gBaseElement.QualifiedName)))
                            {
                                visitedElements.Add(gBaseElement.QualifiedName);
                                bool parentFound = HasParent(gBaseElement, element, ++currentLevel, visitedElements);
                                if (parentFound)
                                {
                                    return parentFound;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True for a top-level schema element named like the current operation; _currentOperation
        /// must be set.
        /// </summary>
        private bool IsOperationNode(XmlSchemaElement element)
        {
            return (element.Parent is XmlSchema && element.Name == _currentOperation.Name);
        }
        /// <summary>
        /// True when the element's compiled type is a complex type named anyType, or, with no
        /// compiled complex type, when its type name has the local name anyType in any namespace.
        /// Non-elements are never any-typed here.
        /// </summary>
        private bool IsAnyTypeElement(XmlSchemaObject originalItem)
        {
            bool isAny = false;
            XmlSchemaElement element = originalItem as XmlSchemaElement;
            if (element != null)
            {
                XmlSchemaComplexType hasType = element.ElementSchemaType as XmlSchemaComplexType;
                if (hasType != null)
                {
                    if (hasType.QualifiedName.Name == AnyType.ANY_TYPE)
                    {
                        isAny = true;
                    }
                }
                else
                {
                    if (element.SchemaTypeName != (XmlQualifiedName)null && element.SchemaTypeName.Name == AnyType.ANY_TYPE)
                    {
                        isAny = true;
                    }
                }
            }
            return isAny;
        }
        /// <summary>
        /// Elements are matched against elements of the group by name; choices against choices via
        /// IsTheSame, stopping at the first match. Other objects are never reported as contained.
        /// </summary>
        private bool Contains(XmlSchemaGroupBase group, XmlSchemaObject createdObject)
        {
            _contains = false;
            XmlSchemaElement element = createdObject as XmlSchemaElement;
            XmlSchemaChoice choice = createdObject as XmlSchemaChoice;

            if (element != null)
            {
                foreach (XmlSchemaObject xmlSchemaObject in group.Items)
                {
                    XmlSchemaElement xmlSchemaElement = xmlSchemaObject as XmlSchemaElement;
                    if (xmlSchemaElement != null && xmlSchemaElement.Name == element.Name)
                    {
                        _contains = true;
                    }
                }
            }
            else if (choice != null)
            {

                foreach (XmlSchemaObject xmlSchemaObject in group.Items)
                {
                    if (xmlSchemaObject is XmlSchemaChoice)
                    {
                        _contains = IsTheSame(choice, xmlSchemaObject as XmlSchemaChoice);
                        if (_contains)
                        {
                            break;
                        }
                    }
                }
            }
            return _contains;
        }

        /// <summary>
        /// True when both choices have the same item count and every element of the first has a
        /// same-named element in the second; order and non-element items are ignored.
        /// </summary>
        public bool IsTheSame(XmlSchemaChoice first, XmlSchemaChoice second)
        {
            _isTheSame = false;
            if (first.Items.Count != second.Items.Count) { return _isTheSame; }
            foreach (XmlSchemaObject item in first.Items)
            {
                XmlSchemaElement elem = item as XmlSchemaElement;
                if (elem != null)
                {
                    bool found = false;
                    foreach (XmlSchemaObject item2 in second.Items)
                    {
                        XmlSchemaElement elem2 = item2 as XmlSchemaElement;
                        if (elem2 != null && elem2.Name == elem.Name)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) { return _isTheSame; }
                }
            }
            _isTheSame = true;
            return _isTheSame;
        }

        /// <summary>
        /// True when the element is the only item of its parent group.
        /// </summary>
        private bool ArrayInsideElement(XmlSchemaElement originalElement)
        {
            XmlSchemaGroupBase parent = originalElement.Parent as XmlSchemaGroupBase;
            return (parent != null && parent.Items.Count == 1);
        }
        /// <summary>
        /// The comparison ignores case. Example: maxOccurs="unbounded" on the element gives
        /// PerElement, the same on its enclosing sequence gives PerSequence, maxOccurs="10" gives
        /// None.
        /// </summary>
        private ArrayType IsArrayType(XmlSchemaElement originalElement)
        {
            string unbounded = "unbounded";
            if (!string.IsNullOrEmpty(originalElement.MaxOccursString) && originalElement.MaxOccursString.ToLower() == unbounded)
            {
                return ArrayType.PerElement;
            }
            XmlSchemaGroupBase parent = originalElement.Parent as XmlSchemaGroupBase;
            if (parent != null && !string.IsNullOrEmpty(parent.MaxOccursString) && parent.MaxOccursString.ToLower() == unbounded)
            {
                return ArrayType.PerSequence;
            }
            return ArrayType.None;
        }
        #region CreateSequenceElements
        /// <summary>
        /// Keeps an XML Schema type name as is. For any other name it recreates the global type
        /// inline as an anonymous copy, clearing the Name of the global type in the source set
        /// itself. When the name resolves to no global type, the element stays untyped.
        /// </summary>
        private void CreateOtherSequenceElement(XmlSchemaElement originalElement, XmlSchemaElement createdElement, GroupContext context)
        {
            if (originalElement.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
            {
                createdElement.SchemaTypeName = originalElement.SchemaTypeName;
            }
            else
            {
                XmlSchemaType typeFromGlobal = _schemaSet.GlobalTypes[originalElement.SchemaTypeName] as XmlSchemaType;
                if (typeFromGlobal != null)
                {
                    typeFromGlobal.Name = null;
                    if (typeFromGlobal is XmlSchemaSimpleType)
                    {
                        createdElement.SchemaType = CreateType<XmlSchemaSimpleType>(typeFromGlobal, typeFromGlobal.QualifiedName, null, null, false, true, context);
                        createdElement.SchemaType.Name = null;
                    }
                    else if (typeFromGlobal is XmlSchemaComplexType)
                    {
                        createdElement.SchemaType = CreateType<XmlSchemaComplexType>(typeFromGlobal, typeFromGlobal.QualifiedName, null, null, false, true, context);
                        createdElement.SchemaType.Name = null;
                    }
                }
            }
        }
        /// <summary>
        /// Named types go through the _createdTypes cache: a copy with a name makes the element
        /// refer to it in the target namespace and records it in _referencedTypes, otherwise the
        /// copy is inline. Anonymous types are copied inline unless the same type object is already
        /// on the current path, in which case the element stays untyped.
        /// </summary>
        private void CreateComplexTypeSequenceElement(List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, XmlSchemaElement originalElement, XmlSchemaElement createdElement, bool resolveBaseType, GroupContext context)
        {
            XmlSchemaType elementSchemaType = originalElement.SchemaType;
            if (elementSchemaType == null)
            {
                elementSchemaType = originalElement.ElementSchemaType;
            }
            XmlSchemaType createdType = null;
            if (elementSchemaType != null)
            {
                if (elementSchemaType.QualifiedName != (XmlQualifiedName)null && !elementSchemaType.QualifiedName.IsEmpty)
                {
                    if (_createdTypes.Keys.Contains(elementSchemaType.QualifiedName))
                    {
                        createdType = _createdTypes[elementSchemaType.QualifiedName];
                        if (ContainsTypeFromEncodingNs(createdType))
                        {
                            _encodingMustBeAdded = true;
                        }
                    }
                    else
                    {
                        // The null placeholder marks the type as in progress, so a recursive
                        // reference to it stops at a by-name reference.
                        _createdTypes[elementSchemaType.QualifiedName] = null;
                        createdType = CreateType<XmlSchemaComplexType>(elementSchemaType, elementSchemaType.QualifiedName, parsedNames, parsedElements, false, resolveBaseType, originalElement.Name, true, context);
                        createdType.Name = elementSchemaType.QualifiedName.Name;
                        _createdTypes[elementSchemaType.QualifiedName] = createdType;
                    }
                    // A null copy, from an in-progress placeholder or a refused copy, becomes a
                    // reference by the source local name in the target namespace.
                    if (createdType == null) {
                        XmlQualifiedName localParent = new XmlQualifiedName(elementSchemaType.QualifiedName.Name, ALLADOR_NAMESPACE);
                        createdElement.SchemaTypeName = localParent;
                        return;
                    }
                    if (_createdTypes.Keys.Contains(elementSchemaType.QualifiedName) && _createdTypes[elementSchemaType.QualifiedName].Name != null)
                    {
                        XmlQualifiedName localParent = new XmlQualifiedName(_createdTypes[elementSchemaType.QualifiedName].Name, ALLADOR_NAMESPACE);
                        createdElement.SchemaTypeName = localParent;
                        _referencedTypes[localParent] = _createdTypes[elementSchemaType.QualifiedName];
                    } else
                    {
                        createdElement.SchemaType = createdType;
                    }
                } else
                {
                    if (!parsedNames.Contains(elementSchemaType))
                    {
                        createdElement.SchemaType = CreateType<XmlSchemaComplexType>(elementSchemaType, elementSchemaType.QualifiedName, parsedNames, parsedElements, false, resolveBaseType, originalElement.Name, true, context);
                    }
                }
            }
        }
        /// <summary>
        /// Checks only the inline types of elements directly in the group; nested groups are not
        /// searched.
        /// </summary>
        private bool ContainsTypeFromEncodingNsInGroup(XmlSchemaGroupBase group)
        {
            if (group != null)
            {
                foreach (XmlSchemaObject item in group.Items)
                {
                    if (item is XmlSchemaElement && ContainsTypeFromEncodingNs((item as XmlSchemaElement).SchemaType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True when a simple type or its direct base is in the encoding namespace, or a complex
        /// type's base, complex content base, or an element type directly inside its particle or
        /// content particle is. Null gives false.
        /// </summary>
        private bool ContainsTypeFromEncodingNs(XmlSchemaType type)
        {
            if (type == null) { return false; }
            if (type is XmlSchemaSimpleType)
            {
                if (type.QualifiedName.Namespace == ENCODING_NS) { return true; }
                if (type.BaseXmlSchemaType != null && type.BaseXmlSchemaType.QualifiedName.Namespace == ENCODING_NS) { return true; } 
            }
            XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
            if (complexType != null)
            {
                if (complexType.BaseXmlSchemaType != null && complexType.BaseXmlSchemaType.QualifiedName.Namespace == ENCODING_NS) { return true; }
                XmlSchemaGroupBase group = complexType.Particle as XmlSchemaGroupBase;
                if (ContainsTypeFromEncodingNsInGroup(group)) { return true; }
                XmlSchemaComplexContent complexContent = complexType.ContentModel as XmlSchemaComplexContent;
                if (complexContent != null)
                {
                    XmlSchemaComplexContentRestriction complexContentRestriction = complexContent.Content as XmlSchemaComplexContentRestriction;
                    XmlSchemaComplexContentExtension complexContentExtension = complexContent.Content as XmlSchemaComplexContentExtension;
                    if (complexContentRestriction != null && complexContentRestriction.BaseTypeName.Namespace == ENCODING_NS) { return true; }
                    if (complexContentRestriction != null && complexContentRestriction.Particle != null)
                    {
                        group = complexContentRestriction.Particle as XmlSchemaGroupBase;
                        if (ContainsTypeFromEncodingNsInGroup(group)) { return true; }
                    }
                    else
                    {
                        if (complexContentExtension != null && complexContentExtension.BaseTypeName.Namespace == ENCODING_NS) { return true; }
                        if (complexContentExtension != null && complexContentExtension.Particle != null)
                        {
                            group = complexContentExtension.Particle as XmlSchemaGroupBase;
                            if (ContainsTypeFromEncodingNsInGroup(group)) { return true; }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps XML Schema and encoding type names as is. Otherwise, for elements not owned by a
        /// base type, a compiled restriction is reused with its base switched to the nearest XML
        /// Schema ancestor, or the inline type is recreated anonymously. For elements owned by a
        /// base type, a type whose direct base is in the XML Schema namespace is referred to by
        /// that base. Names any and anySimpleType are marked.
        /// </summary>
        private void CreateSimpleTypeSequenceElement(XmlSchemaObject originalObject, XmlSchemaObject originalItem, XmlSchemaElement createdElement, GroupContext context)
        {
            XmlSchemaElement item = originalItem as XmlSchemaElement;
            if (item.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
            {
                createdElement.SchemaTypeName = item.SchemaTypeName;
            }
            else if (item.SchemaTypeName.Namespace == ENCODING_NS)
            {
                createdElement.SchemaTypeName = item.SchemaTypeName;
            }
            else
            {
                XmlSchemaSimpleTypeRestriction restriction = null;
                if (item.ElementSchemaType != null)
                {
                    restriction = (((item.ElementSchemaType as XmlSchemaSimpleType).Content as XmlSchemaSimpleTypeRestriction));
                }
                if (!IsBaseType(originalObject))
                {
                    if (restriction != null)
                    {
                        XmlSchemaSimpleType newType = new XmlSchemaSimpleType();
                        XmlSchemaSimpleType standard = GetStandardBaseType(item.ElementSchemaType) as XmlSchemaSimpleType;
                        if (restriction.BaseType != null)
                        {
                            // The restriction belongs to the compiled source type and is changed
                            // in place. Example: tns:Code restricting tns:ShortString restricting
                            // xs:string gets xs:string as its base, keeping only Code's own
                            // facets.
                            restriction.BaseType = standard;
                        }
                        else
                        {
                            restriction.BaseTypeName = standard.QualifiedName;
                        }
                        newType.Content = restriction;
                        createdElement.SchemaType = newType;
                    }
                    else
                    {
                        createdElement.SchemaType = CreateType<XmlSchemaSimpleType>(item.SchemaType, item.SchemaTypeName, null, null, false, false, context);
                        createdElement.SchemaType.Name = null;
                    }

                } else if (item.ElementSchemaType.BaseXmlSchemaType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS)
                {
                    createdElement.SchemaTypeName = item.ElementSchemaType.BaseXmlSchemaType.QualifiedName;
                }
                
                if (item.Annotation != null)
                {
                    createdElement.Annotation = item.Annotation;
                }
            }
            if (createdElement.SchemaTypeName.Name == AnyType.ANY || createdElement.SchemaTypeName.Name == AnyType.ANY_SIMPLE_TYPE)
            {
                XmlSchemaHelper.MarkAnyType(createdElement);
            }
        }
        #endregion CreateSequenceElements
        /// <summary>
        /// Resolves a ref to the global element it names, moves the referencing element's
        /// annotation onto it and fills its SchemaType from the compiled type; non-ref elements are
        /// returned unchanged.
        /// </summary>
        private XmlSchemaElement ReplaceReferencedElement(XmlSchemaElement originalElement)
        {
            XmlSchemaAnnotation originalAnnotation = originalElement.Annotation;
            if (!originalElement.RefName.IsEmpty)
            { 
                originalElement = GetReferencedElement(originalElement.RefName);
                originalElement.Annotation = originalAnnotation;
                if (originalElement.SchemaType == null && originalElement.ElementSchemaType != null)
                {
                    originalElement.SchemaType = originalElement.ElementSchemaType;
                }
            }
            return originalElement;
        }
        /// <summary>
        /// Also fills the source element's SchemaType from its compiled type. The copy is named
        /// from Name, then the qualified name, then the ref name; with none of them it throws
        /// NullReferenceException. A copy named "any" is marked.
        /// </summary>
        private static void SetName(XmlSchemaElement originalElement, XmlSchemaElement createdElement, List<XmlSchemaElement> parsedElements)
        {
            if (originalElement.SchemaType == null && originalElement.ElementSchemaType != null)
            {
                originalElement.SchemaType = originalElement.ElementSchemaType;
            }
            if (!string.IsNullOrEmpty(originalElement.Name))
            {
                createdElement.Name = originalElement.Name;
            } else if (!originalElement.QualifiedName.IsEmpty)
            {
                createdElement.Name = originalElement.QualifiedName.Name;
            }  else if (!originalElement.RefName.IsEmpty)
            {
                createdElement.Name = originalElement.RefName.Name;
            } else
            {
                throw new NullReferenceException("Name");
            }
            if (createdElement.Name == AnyType.ANY)
            {
                XmlSchemaHelper.MarkAnyType(createdElement);
            }
            
        }
        
        /// <summary>
        /// Returns the qualified names of elements directly in the sequence of the named complex
        /// type, using the compiled content particle when there is no own particle. Any other shape
        /// gives an empty list.
        /// </summary>
        private List<XmlQualifiedName> GetBaseElements(XmlQualifiedName xmlQualifiedName)
        {
            List<XmlQualifiedName> derivedElements = new List<XmlQualifiedName>();
            XmlSchemaType createdType = _schemaSet.GlobalTypes[xmlQualifiedName] as XmlSchemaType;
            if (createdType != null && createdType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = createdType as XmlSchemaComplexType;
                XmlSchemaSequence sequenceResult = complexType.Particle as XmlSchemaSequence;
                if (sequenceResult == null)
                {
                    sequenceResult = complexType.ContentTypeParticle as XmlSchemaSequence;
                }
                if (sequenceResult == null)
                {
                    return derivedElements;
                }
                foreach (XmlSchemaObject baseObject in sequenceResult.Items)
                {
                    if (baseObject is XmlSchemaElement)
                    {
                        derivedElements.Add((baseObject as XmlSchemaElement).QualifiedName);
                    }
                }
            }
            return derivedElements;
        }
        /// <summary>
        /// True only for a complex type whose qualified name is in _baseTypeNames.
        /// </summary>
        private bool IsBaseType(XmlSchemaObject originalObject)
        {
            XmlSchemaComplexType complexType = originalObject as XmlSchemaComplexType;
            if (complexType == null) { return false; }
            if (_baseTypeNames.Contains(complexType.QualifiedName)) 
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the global element with this qualified name from _schemaSet, or null.
        /// </summary>
        private XmlSchemaElement GetReferencedElement(XmlQualifiedName refName)
        {
            if (_schemaSet.GlobalElements.Contains(refName))
            {
                return (_schemaSet.GlobalElements[refName] as XmlSchemaElement);
            }
            return null;
        }
        /// <summary>
        /// Follows the base chain until a type in the XML Schema namespace; returns null when the
        /// chain ends first.
        /// </summary>
        private XmlSchemaType GetStandardBaseType(XmlSchemaType xmlSchemaType)
        {
            if (xmlSchemaType == null) { return null; }
            if (xmlSchemaType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS)
            {
                return xmlSchemaType;
            }
            return GetStandardBaseType(xmlSchemaType.BaseXmlSchemaType);
        }
        /// <summary>
        /// Sets the annotation on each element of the type's sequence, or its extension's sequence,
        /// whose qualified name matches; the particle must be a sequence of elements.
        /// </summary>
        private void SetAnnotationForElement(XmlSchemaComplexType complexType, XmlQualifiedName nameOfElementWithBaseType, XmlSchemaAnnotation annotation)
        {
            XmlSchemaParticle complexTypeParticle = complexType.Particle;
            if (complexTypeParticle == null && complexType.ContentModel != null && complexType.ContentModel.Content != null)
            {
                XmlSchemaComplexContentExtension extension = complexType.ContentModel.Content as XmlSchemaComplexContentExtension;
                if (extension != null)
                {
                    complexTypeParticle = extension.Particle;
                }
            }
            if (complexTypeParticle != null)
            {
                foreach (XmlSchemaObject originalItem in (complexTypeParticle as XmlSchemaSequence).Items)
                {
                    XmlSchemaElement originalElement = originalItem as XmlSchemaElement;
                    if (originalElement.QualifiedName == nameOfElementWithBaseType)
                    {
                        originalElement.Annotation = annotation;
                    }
                }
            }
        }

        #region Constraint removal
        /// <summary>
        /// Clears the content of a simple type, removing its facets. For a complex type it recurses
        /// into the inline types of elements in its top group, recording the parent's name first so
        /// a type is not revisited. Anonymous types share the empty name, so once one is recorded,
        /// inner anonymous types are not visited.
        /// </summary>
        public void RemoveConstaints(XmlSchemaType type, List<XmlQualifiedName> alreadyVisited)
        {
            if (alreadyVisited == null) { alreadyVisited = new List<XmlQualifiedName>(); }
            if (type is XmlSchemaSimpleType)
            {
                (type as XmlSchemaSimpleType).Content = null;
            }
            else if (type is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
                if (complexType.Particle is XmlSchemaGroupBase)
                {
                    foreach (XmlSchemaObject item in (complexType.Particle as XmlSchemaGroupBase).Items)
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaType innerType = (item as XmlSchemaElement).SchemaType;
                            if (innerType != null)
                            {
                                alreadyVisited.Add(type.QualifiedName);
                                if(!alreadyVisited.Contains(innerType.QualifiedName))
                                {
                                    RemoveConstaints(innerType, alreadyVisited);
                                }
            
                            }
                        }
                    }
                }
            }
        }

        #endregion Constraint removal
        /// <summary>
        /// Wraps the text in a single text node created from a new XmlDocument.
        /// </summary>
        private XmlNode[] TextToNode(string text)
        {
            XmlDocument xd = new XmlDocument();

            return new XmlNode[] { xd.CreateTextNode(text) };
        }
        /// <summary>
        /// For an element with a complex inline type, recurses into the items of its particle, or
        /// its extension's particle; each child's result replaces the previous one, so the last
        /// child decides. For any other element, scans every type in schemaSet for one whose direct
        /// base equals the element's type name outside the XML Schema namespace, and reports the
        /// element and base names through the out parameters.
        /// </summary>
        private bool ValidateIfBaseType(XmlSchemaObject xmlSchemaElement, XmlSchemaSet schemaSet, out XmlQualifiedName nameOfElementWithBaseType, out XmlQualifiedName nameOfBaseType, List<XmlSchemaElement> validatedElements)
        {
            bool result = false;
            nameOfElementWithBaseType = null;
            nameOfBaseType = null;
            if (xmlSchemaElement is XmlSchemaElement)
            {
                XmlSchemaElement elem = xmlSchemaElement as XmlSchemaElement;
                XmlSchemaType internalElementType = elem.SchemaType;
                if (validatedElements == null) { validatedElements = new List<XmlSchemaElement>(); }
                validatedElements.Add(elem);
                if (internalElementType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType internalComplexType = internalElementType as XmlSchemaComplexType;
                    XmlSchemaParticle internalComplexTypeParticle = internalComplexType.Particle;
                    if (internalComplexTypeParticle == null && internalComplexType.ContentModel != null && internalComplexType.ContentModel.Content != null)
                    {
                        XmlSchemaComplexContentExtension extension = internalComplexType.ContentModel.Content as XmlSchemaComplexContentExtension;
                        if (extension != null)
                        {
                            internalComplexTypeParticle = extension.Particle;
                        }
                    }
                    if (internalComplexTypeParticle != null)
                    {
                        foreach (XmlSchemaObject elementSubTypeItem in (internalComplexTypeParticle as XmlSchemaGroupBase).Items)
                        {
                            XmlSchemaElement subElem = elementSubTypeItem as XmlSchemaElement;
                            if (subElem == null || !validatedElements.Contains(subElem)) { result = ValidateIfBaseType(subElem, schemaSet, out nameOfElementWithBaseType, out nameOfBaseType, validatedElements); }
                        }
                    }
                }
                else
                {
                    foreach (XmlSchema schema in schemaSet.Schemas())
                    {
                        foreach (DictionaryEntry xmlSchemaType in schema.SchemaTypes)
                        {
                            if (xmlSchemaType.Value is XmlSchemaType)
                            {
                                XmlSchemaType baseType = xmlSchemaType.Value as XmlSchemaType;
                                if (baseType.BaseXmlSchemaType != null)
                                {
                                    if (xmlSchemaElement is XmlSchemaElement)
                                    {
                                        if (baseType.BaseXmlSchemaType.QualifiedName == (xmlSchemaElement as XmlSchemaElement).SchemaTypeName)
                                        {
                                            if (baseType.BaseXmlSchemaType.QualifiedName.Namespace != DEFAULT_SCHEMA_NS)
                                            {
                                                result = true;
                                                nameOfElementWithBaseType = (xmlSchemaElement as XmlSchemaElement).QualifiedName;
                                                nameOfBaseType = baseType.BaseXmlSchemaType.QualifiedName;
                                            }
                                        }
                                        
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every part of the named message, element-based or type-based alike, in
        /// declaration order.
        /// </summary>
        public List<MessagePart> GetMessageParts(ServiceDescription serviceDescription, string messageName )
        {
            List<MessagePart> parts = new List<MessagePart>();
            // An empty name, as for an operation without that message, gives an empty list.
            if (string.IsNullOrEmpty(messageName))
            {
                return parts;
            }

            // A name not found among the description's messages also gives an empty list.
            if (serviceDescription.Messages[messageName] == null)
            {
                return parts;
            }

            foreach (System.Web.Services.Description.MessagePart part in serviceDescription.Messages[messageName].Parts)
            {

                if (part.Element.IsEmpty)
                {
                    parts.Add(part);
                }
                else
                {
                    parts.Add(part);
                }
            }

            return parts;
        }

        #region GetWebService_URL
        /// <summary>
        /// Walks every port of every service and keeps the last SOAP address found, then caches it
        /// in _wsUrl for later calls.
        /// </summary>
        private string GetWebServiceUrl(ServiceDescription serviceDescription)
        {
            if (!string.IsNullOrEmpty(_wsUrl)) { return _wsUrl; }
            foreach (var serviceDesc in serviceDescription.Services)
            {
                foreach (var item in ((Service)serviceDesc).Ports)
                {
                    foreach (var extension in ((Port)item).Extensions)
                    {
                        SoapAddressBinding sab = extension as SoapAddressBinding;
                        if (sab != null)
                        {
                            _wsUrl = sab.Location;
                        }
                    }
                }
            }
            return _wsUrl;
        }
      #endregion GetWebService_URL

        }
}
