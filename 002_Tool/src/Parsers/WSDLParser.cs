/*
 * Builds, for each operation of a WSDL document and its imported schemas, new XML schemas for
 * input, output and faults and stores them as WsdlOperation objects grouped by port. Parse loads
 * the text through the reader or ReadWsdlData, gets descriptions and imports from
 * WSDLParserHelper, records SOAP addresses, then per operation compiles a set (CreateSchemaSet)
 * and calls GetSchema. CreateSchemaForElement wraps headers and deep copies made by CreateType,
 * CreateXmlSchemaGroup and CreateComplexContent in one element named after the operation, adding
 * derived type copies. The builders share fields Parse sets in a fixed order: cached set, document
 * text, current operation, base type names.
 */
using System;
using System.Net;
using System.Xml;
using System.Text;
using System.Linq;
using System.Threading;
using System.Web.Services.Description;
using System.Text.RegularExpressions;

using iww.Interfaces;
using solvelio.Interfaces;
using solvelio.Interfaces.Parsers;
using solvelio.Interfaces.Wizard;

using Lanrinex;
using solvelio.Interfaces.UrlComponents;
using Tool.Parsers.Exceptions;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;
using Operation = System.Web.Services.Description.Operation;

namespace Tool.Parsers
{
    public class WSDLParser : Parser, IWSDLParser
    {
        #region Constants

        /// <summary>
        /// Bound to the "soap" prefix in every generated operation schema.
        /// </summary>
        private const string SOAP_NS = "http://www.w3.org/2003/05/soap-envelope";
        /// <summary>
        /// The XML Schema namespace. Types and attribute types from it are kept as references by
        /// name throughout the copying methods, while types from other namespaces are copied inline
        /// or moved into the generated schema's own target namespace.
        /// </summary>
        private const String DEFAULT_SCHEMA_NS = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// The SOAP encoding namespace wrapped in double quotes. ContainsEncoding searches a
        /// schema's serialized text for it, so it finds the namespace only where it appears as a
        /// quoted attribute value, such as an xmlns declaration or an import.
        /// </summary>
        private const String ENCODING = "\"http://schemas.xmlsoap.org/soap/encoding/\"";
        /// <summary>
        /// Types and attribute groups in the SOAP encoding namespace are referred to by name like
        /// XML Schema types; imports of it that lack a location are given this same string as
        /// location.
        /// </summary>
        private const String ENCODING_NS = "http://schemas.xmlsoap.org/soap/encoding/";
        /// <summary>
        /// Target namespace of every generated schema. Names of non-standard base types are
        /// rewritten into it, so the matching derived type copies have to be added to that same
        /// schema for the references to resolve when it is compiled.
        /// </summary>
        private const String ALLADOR_NAMESPACE = "http://www.allador-software.com/WebSvcCon";
        private const String ENCODING_STRING = @"namespace=""http://schemas.xmlsoap.org/soap/encoding/";
        private const String VALID_ENCODING_STRING = @"namespace=""http://schemas.xmlsoap.org/soap/encoding/"" schemaLocation=""http://schemas.xmlsoap.org/soap/encoding/";
        /// <summary>
        /// Prefix declared for the target namespace in each generated schema.
        /// </summary>
        private const String ALLADOR_NAMESPACE_PREFIX = "orbWSC";
        private const String XS_ANY = "<xs:any";
        private const String VALID_XS_ANY = "<xs:any namespace=\"##other\" ";
        /// <summary>
        /// Prefix under which the SOAP envelope namespace is declared in each generated schema.
        /// </summary>
        private const String SOAP = "soap";

        /// <summary>
        /// Compared with a copied complex type's qualified name in CreateType; a match marks the
        /// copy as any-type.
        /// </summary>
        private static XmlQualifiedName AnyTypeQualifiedName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);

        /// <summary>
        /// Local names the any-type checks compare against; the namespace is not part of those
        /// comparisons.
        /// </summary>
        private class AnyType {
            public const string ANY_TYPE = "anyType";
            public const string ANY_SIMPLE_TYPE = "anySimpleType";
            public const string ANY = "any";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by Parse when loading the service descriptions or imported schemas throws; Parse
        /// then returns with Operations empty. It is a separate value from the _lastException that
        /// ReadWsdlData reads after each download attempt.
        /// </summary>
        public Exception LastException { get; set; }
        /// <summary>
        /// Result of IsArrayType: PerElement when an element's own maxOccurs is unbounded,
        /// PerSequence when only its enclosing group's is, None otherwise.
        /// </summary>
        private enum ArrayType { PerSequence, PerElement, None }


        /// <summary>
        /// Comes from the reader, or from ReadWsdlData, which sets it when the address ends in
        /// .asmx with an optional query part.
        /// </summary>
        public bool IsOldStyleWrapper { get { return _oldStyleWrapper; } }

        //key=portname, values=list of operations belonging to that port
        public Dictionary<string, List<WsdlOperation>> Operations { get { return _operations; } set { _operations = value; } }
        /// <summary>
        /// Filled by Parse with the text of every loaded WSDL document, in service order. Parse
        /// appends without clearing, so a second Parse on the same instance adds the documents
        /// again.
        /// </summary>
        public List<String> AllWsdls {
            get
            {
                return _allWsdls;
            }
        }

        /// <summary>
        /// Only the string constructor sets this; with a reader it stays null, and Parse takes the
        /// text and base address from the reader instead.
        /// </summary>
        public String Url
        {
            get { return _url; }
            set { _url = value; }
        }

        // This will be a list of the WSDL's imported schemas or included schemas
        private List<XmlSchema> _importedSchemas = new List<XmlSchema>();

        /// <summary>
        /// Serialized form of the imported schemas, replaced by a new list on each successful Parse
        /// through GetSchemasString.
        /// </summary>
        private List<String> _importedSchemasString = new List<string>();

        /// <summary>
        /// Returned by GetData as the snapshot's XmlSchemas, so consumers receive the imported
        /// schemas as text rather than the compiled set.
        /// </summary>
        public List<String> ImportedSchemas
        {
            get { return _importedSchemasString; }
        }

        /// <summary>
        /// Writes each imported schema through XmlSchema.Write into its own string, keeping the
        /// order of the helper's list; with no imports the result is an empty list.
        /// </summary>
        private List<String> GetSchemasString() {

            List<String> list = new List<string>();

            foreach (var schema in _importedSchemas)
            {
                StringBuilder sb = new StringBuilder();
                schema.Write(new System.IO.StringWriter(sb));
                list.Add(sb.ToString());
            }

            return list;

        }

        /// <summary>
        /// Maps a port type name to the SOAP address of the first port found for it; addresses of
        /// later ports bound to the same port type are ignored.
        /// </summary>
        public Dictionary<String, String> WebServiceUrls { get { return _webServiceUlrs; } }

        /// <summary>
        /// Reads from the reader, so it can be used only on an instance built with the reader
        /// constructor.
        /// </summary>
        public String WSDLUrl { get { return _wsdlReader.Source; } }

        /// <summary>
        /// Built lazily from the compiled set on first read and then cached. If no set existed at
        /// that moment, the cached empty list is what every later read returns until the setter
        /// replaces it.
        /// </summary>
        public List<String> XmlSchemas
        {
            get
            {
                if (_xmlSchemas == null)
                {
                    _xmlSchemas = new List<String>();

                    if (_schemaSet == null)
                    {
                        return _xmlSchemas;
                    }

                    // add schema set to xmlSchemas
                    foreach (XmlSchema schema in _schemaSet.Schemas())
                    {
                        StringBuilder sb = new StringBuilder();
                        schema.Write(new System.IO.StringWriter(sb));

                        _xmlSchemas.Add(sb.ToString());
                    }
                }
                return _xmlSchemas;
            }
            set { _xmlSchemas = value; }
        }

        #endregion

        #region Private Variables

        private String _url;
        /// <summary>
        /// Cache for GetWebServiceUrl; once it holds a value that method returns it without looking
        /// at the description again.
        /// </summary>
        private String _wsUrl;
        /// <summary>
        /// Text of the WSDL document whose port types Parse is currently walking.
        /// GetOperationHeaders parses this text, so it must belong to the same document as the
        /// description passed alongside it.
        /// </summary>
        private String _wsdl;
        private List<String> _allWsdls;
        /// <summary>
        /// Compiled set for the description last passed to CreateSchemaSet. Most lookups of global
        /// types, elements and attribute groups in the copy methods read this field rather than a
        /// set passed as argument.
        /// </summary>
        private XmlSchemaSet _schemaSet;
        /// <summary>
        /// Key of the cache: the description the set was built for, compared by reference in
        /// CreateSchemaSet to decide whether to rebuild.
        /// </summary>
        private ServiceDescription _schemaSetDescription;
        private WSDLReader _wsdlReader;
        private bool _oldStyleWrapper;
        /// <summary>
        /// True while the output schema and then the fault schema are built; CreateType reads it
        /// when naming the single item of an array sequence.
        /// </summary>
        private bool _isOutputProcessing;

        // The Dictionary contains key = port name and Value= Operations under that port.
        private Dictionary<string, List<WsdlOperation>> _operations = new Dictionary<string, List<WsdlOperation>>();

        private List<String> _xmlSchemas;
        /// <summary>
        /// Operation being processed, set for each operation in Parse and cleared after each port
        /// type.
        /// </summary>
        private Operation _currentOperation;
        /// <summary>
        /// Top-level schema object of the message being copied; CreateXmlSchemaGroup starts
        /// HasParent from it to detect elements that contain themselves.
        /// </summary>
        private XmlSchemaObject _currentOperationSchemaObject;
        
        // A list containing all the base types. That will be used to mark schemaelements as AnyType
        private List<XmlQualifiedName> _baseTypeNames = new List<XmlQualifiedName>();

        /// <summary>
        /// Builds the fault schema of each operation; it receives this parser at construction.
        /// </summary>
        private SoapFaultSchemaBuilder _faultBuilder;
        /// <summary>
        /// Set by GetPortTypeName as soon as one port's binding name matches a binding of its
        /// description; AssignPortName then keys operations by port type name. Nothing resets it,
        /// so it stays set for later Parse calls.
        /// </summary>
        private bool _bindingFound;

        /// <summary>
        /// Parts of the current operation's output message, set in Parse before the output schema
        /// is built.
        /// </summary>
        List<MessagePart> _currentOutputMessageParts = new List<MessagePart>();

        #region Optimization Fields
        /// <summary>
        /// Result holders for Contains and IsTheSame; each call overwrites them before returning.
        /// </summary>
        private bool _contains;
        private bool _isTheSame;
        /// <summary>
        /// Raised by CreateComplexContent when a restriction's base type lies in the encoding
        /// namespace; CreateSchemaForElement consumes it, adds the encoding import once and resets
        /// it.
        /// </summary>
        private bool _encodingMustBeAdded;
        /// <summary>
        /// Lengths of parsedElements and parsedNames recorded before a nested copy, so
        /// ClearAddedElements can trim the lists back; -1 means no mark, and ClearAddedElements
        /// then leaves that list alone.
        /// </summary>
        private int _nextElementItemIndex = -1;
        private int _nextNameItemIndex = -1;

        #endregion

        #region Namevalue types found
        /// <summary>
        /// Copies of all derived types, built once by FillDerivedTypes while the list is empty.
        /// Nothing in this class clears it, so the copies made for the first operation serve every
        /// later one.
        /// </summary>
        private List<System.Xml.Schema.XmlSchemaType> _derivedTypes = new List<XmlSchemaType>();
        private Dictionary<XmlQualifiedName, List<XmlSchemaType>> _allDerivedTypes;
        /// <summary>
        /// Target-namespace names of base types referred to by copied extensions and simple
        /// content; cleared at the start of each CreateSchemaForElement and read by
        /// AddDerivedTypes.
        /// </summary>
        private List<XmlQualifiedName> _baseTypesToAdd = new List<XmlQualifiedName>();

        #endregion

        private int counter;

        /// <summary>
        /// Backing store of WebServiceUrls.
        /// </summary>
        private Dictionary<string, string> _webServiceUlrs = new Dictionary<string, string>();

        #endregion
        
        #region C-tor
        /// <summary>
        /// Used when the WSDL text has already been read. The reader's status code, response and
        /// credentials are taken over so GetData and the helper created in Parse see them; Url
        /// stays unset.
        /// </summary>
        public WSDLParser(WSDLReader wsdlReader, Lanrinex.Lanrinex lanrinex)
            : base(wsdlReader.Source, wsdlReader.IsLocal, lanrinex)
        {
            _wsdlReader = wsdlReader;
            // The reader's own wrapper flag is used as is; ReadWsdlData is not called on this
            // path.
            _oldStyleWrapper = _wsdlReader.IsOldStyleWrapper;
            _allWsdls = new List<string>();
            _faultBuilder = new SoapFaultSchemaBuilder(this);
            if (wsdlReader != null)
            {
                ResponseStatusCode = wsdlReader.ResponseStatusCode;
                Response = wsdlReader.Response;
                Credentials = wsdlReader.Credentials;
            }
        }

        /// <summary>
        /// Used when the parser fetches the WSDL itself; Parse later passes this source and
        /// isLocalSource to ReadWsdlData. A null source is rejected with ArgumentNullException.
        /// </summary>
        public WSDLParser(String source, bool isLocalSource, Lanrinex.Lanrinex lanrinex)
            : base(source, isLocalSource, lanrinex)
        {
            _isLocalSource = isLocalSource;
            _allWsdls = new List<string>();
            _faultBuilder = new SoapFaultSchemaBuilder(this);
            if (source == null)
            {
                throw new ArgumentNullException("url");
            }
            _url = source;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Packs the results into an output object. The collections are handed over by reference,
        /// so the dictionary returned as Operations is the same one the next Parse clears and
        /// refills.
        /// </summary>
        public IWSDLParserOutputData GetData()
        {
            return new WSDLParserOutputData()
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

        /// <summary>
        /// Loads WSDL text from a file or over the network. A remote address is tried first with a
        /// ?wsdl suffix and, only if that yields nothing, with a /mex suffix; every attempt is
        /// listed for the error message. The ref flag reports whether the address looks like an
        /// .asmx service.
        /// </summary>
        public string ReadWsdlData(String url, bool isLocal, ref bool oldStyleWrapper)
        {
            string wsdlData = "";
            // Surrounding spaces are removed before the suffix checks, so " Svc.asmx " is handled
            // as "Svc.asmx".
            url = url.Trim();
            string postfixUrl = "";
            List<string> visitedUrls = new List<string>();

            // An address that is blank after trimming is rejected here.
            if (String.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("Url");
            }

            LongParsingWrapper.UpdateStatus(Tool.Language.Text(LanguageConstants.TEXT_SERVICE_URL_RETRIEVE, url));

            if (!isLocal)
            {
                #region URL?WSDL
                if (wsdlData == String.Empty)
                {
                    // The suffix is appended only when the address does not already end with
                    // ?wsdl, compared case-insensitively: "Svc.asmx" becomes "Svc.asmx?wsdl",
                    // while "Svc.asmx?WSDL" is used as given.
                    postfixUrl = url + (Regex.Match(url, "\\?wsdl$", RegexOptions.IgnoreCase).Success ? "" : "?wsdl");
                    wsdlData = GetSchemaFromUrl(postfixUrl);
                    // GetSchemaFromUrl reports failures through _lastException, so a failed
                    // attempt is listed together with its message.
                    if (_lastException != null)
                    {
                        visitedUrls.Add(string.Format("{0}: {1}", postfixUrl, _lastException.Message));
                    }
                    else
                    {
                        visitedUrls.Add(postfixUrl);
                    }
                }
                #endregion

                #region URL/MEX
                // The /mex attempt runs only when the ?wsdl attempt returned empty text.
                if (wsdlData == String.Empty)
                {
                    // Same suffix rule, built from the original address: "Svc.svc" becomes
                    // "Svc.svc/mex", and "Svc.svc/MEX" is left alone.
                    postfixUrl = url + (Regex.Match(url, "/mex$", RegexOptions.IgnoreCase).Success ? "" : "/mex");
                    wsdlData = GetSchemaFromUrl(postfixUrl);
                    if (_lastException != null)
                    {
                        visitedUrls.Add(string.Format("{0}: {1}", postfixUrl, _lastException.Message));
                    }
                    else
                    {
                        visitedUrls.Add(postfixUrl);
                    }
                }
                #endregion
            }
            else
            {
                if (isLocal)
                {
                    postfixUrl = url;
                    visitedUrls.Add(postfixUrl);
                    // A local path is read directly; a missing or unreadable file raises the
                    // File.ReadAllText exception to the caller instead of CannotReadWsdlException.
                    wsdlData = System.IO.File.ReadAllText(postfixUrl);
                }

            }

            // With an Unauthorized status the empty text is returned without raising
            // CannotReadWsdlException, and Parse then stops early without operations.
            if (wsdlData == String.Empty && ResponseStatusCode != HttpStatusCode.Unauthorized)
            {
                throw new CannotReadWsdlException(visitedUrls);
            }

            // The test runs on the trimmed original address, case-insensitively: "Svc.asmx" and
            // "Svc.ASMX?wsdl" both set the flag, "Svc.svc" does not.
            oldStyleWrapper = Regex.Match(url, ".asmx(\\?.*){0,1}$", RegexOptions.IgnoreCase).Success;
            return wsdlData;
        }

        /// <summary>
        /// parses a wdsl file
        /// </summary>
        public override void Parse()
        {
            // Walks every operation of every port type in every loaded document and builds its
            // input, output and fault schema. The fields _wsdl, _currentOperation,
            // _currentOutputMessageParts and _isOutputProcessing are set for the schema builders
            // in a fixed order before each call that reads them.
            string wsdlData = string.Empty;
            string baseUri = string.Empty;
            // Earlier results are dropped here, but _allWsdls and the address map are not cleared,
            // so they keep growing across repeated calls.
            Operations.Clear();
            // Without a reader the text is fetched now, and the given source also serves as the
            // base address handed to the helper.
            if (_wsdlReader == null)
            {
                wsdlData = ReadWsdlData(_url, _isLocalSource, ref _oldStyleWrapper);
                baseUri = _url;
            }
            else
            {
                wsdlData = _wsdlReader.Data;
                baseUri = _wsdlReader.Source;
            }

            LongParsingWrapper.UpdateStatus(Tool.Language.Text(LanguageConstants.TEXT_SERVICE_PARSE, _url));

            List<WSDLService> allServices = new List<WSDLService>();
            WSDLParserHelper helpParser = null;

            if (Credentials != null)
            {
                helpParser = new WSDLParserHelper(Credentials);
            }
            else
            {
                helpParser = new WSDLParserHelper();
            }

            // Empty text, for instance after an Unauthorized response in ReadWsdlData, ends Parse
            // with no operations.
            if (string.IsNullOrEmpty(wsdlData)) return;

            // Any failure while loading descriptions or imports is stored in LastException and
            // ends Parse quietly; Operations stays empty.
            try
            {
                if (_wsdlReader != null)
                {
                    allServices = helpParser.GetWSDLWebServices(wsdlData, baseUri, _wsdlReader.IsLocal);
                    // The imported schemas are kept both as objects, for CreateSchemaSet, and as
                    // text, for GetData.
                    _importedSchemas = helpParser.GetImportedSchemas(allServices, baseUri, _wsdlReader.IsLocal);
                    _importedSchemasString = GetSchemasString();
                }
                else
                {
                    allServices = helpParser.GetWSDLWebServices(wsdlData, baseUri, _isLocalSource);
                    _importedSchemas = helpParser.GetImportedSchemas(allServices, baseUri, _isLocalSource);
                    _importedSchemasString = GetSchemasString();
                }
            }
            catch (Exception e)
            {
                LastException = e;
                return;
            }

            // One web service object owns all operations created in this call.
            WsdlWebService wsdlWebService = _lanrinex.CreateWsdlWebService(_lanrinex.GUID);
            List<WsdlOperation> wsdlOperations = null;

            int operationCounter = 0;

            // Despite its name, this sums the operation counts of all port types; the wait at the
            // end compares it with operationCounter.
            int allPortTypesInAllWsdls = 0;

            #region Set urls for portTypes and counting amount of porttypes
            // First pass: records SOAP addresses and counts operations. GetPortTypeName sets
            // _bindingFound here, which AssignPortName reads in the second pass, so this pass has
            // to come first.
            foreach (WSDLService wsdlService in allServices)
            {
                foreach (Service service in wsdlService.ServiceDescription.Services)
                {
                    foreach (Port port in service.Ports)
                    {
                        foreach (Object obj in port.Extensions)
                        {
                            if (obj is SoapAddressBinding)
                            {
                                // Only SOAP address extensions are used; other port extensions are
                                // ignored.
                                string location = (obj as SoapAddressBinding).Location;
                                string portTypeName = GetPortTypeName(port, wsdlService.ServiceDescription);
                                // The first address found for a port type is kept; with two ports
                                // bound to the same port type, the one listed first wins.
                                if (!_webServiceUlrs.ContainsKey(portTypeName))
                                {
                                    _webServiceUlrs.Add(portTypeName, location);
                                }
                            }
                        }
                    }
                }

                foreach (PortType portType in wsdlService.ServiceDescription.PortTypes)
                {
                    
                    allPortTypesInAllWsdls += portType.Operations.Count;
                }
            }

            #endregion

            // Second pass: builds the schemas. _wsdl is switched to each document before its
            // operations, because header lookup parses that text.
            foreach (WSDLService wsdlService in allServices)
            {
                _allWsdls.Add(wsdlService.WSDLData);
                _wsdl = wsdlService.WSDLData;
                foreach (PortType portType in wsdlService.ServiceDescription.PortTypes)
                {
                    // The new list is registered under AssignPortName's result, which may be a
                    // binding name rather than the port type name.
                    if (!_operations.ContainsKey(portType.Name))
                    {
                        wsdlOperations = new List<WsdlOperation>();
                        string nameOfPort = AssignPortName(portType);
                        _operations.Add(nameOfPort, wsdlOperations);
                    }

                    foreach (Operation operation in portType.Operations)
                    {
                        // Field copy read by IsOperationNode; it is cleared after each port type.
                        _currentOperation = operation;
                        WSDLService currentWsdlService = wsdlService;
                        Operation currentOperation = operation;

                        try
                        {
                            string inputMessageName = String.Empty;
                            string outputMessageName = String.Empty;
                            // CreateSchemaSet returns the cached set after the first call for a
                            // document. Every operation uses the schema set compiled from its own
                            // document plus the imports.
                            CreateSchemaSet(currentWsdlService.ServiceDescription);
                            // One-way operations have no output message; the empty name makes
                            // GetMessageParts return no parts, and the output schema is then built
                            // from an empty part list.
                            if (currentOperation.Messages.Input != null)
                                inputMessageName = currentOperation.Messages.Input.Message.Name;
                            if (currentOperation.Messages.Output != null)
                                outputMessageName = currentOperation.Messages.Output.Message.Name;
                            List<MessagePart> inputMessageParts = GetMessageParts(currentWsdlService.ServiceDescription, inputMessageName);
                            List<MessagePart> outputMessageParts = GetMessageParts(currentWsdlService.ServiceDescription, outputMessageName);
                            // Build complete operation input schema
                            Lanrinex.LargeString inputMessageSchemaString = GetSchema(currentWsdlService.ServiceDescription, inputMessageParts, currentOperation, true);

                            // Stored before the output schema is built so CreateType can check
                            // whether any output part is named "result".
                            _currentOutputMessageParts = outputMessageParts;
                            _isOutputProcessing = true;
                            // Build complete operation output schema
                            Lanrinex.LargeString outputMessageSchemaString =
                                GetSchema(currentWsdlService.ServiceDescription, outputMessageParts, currentOperation, false);
                            // Build complete operation fault schema
                            Lanrinex.LargeString faultMessageSchemaString = _faultBuilder.BuildSoapFaultSchema(
                                    currentWsdlService.ServiceDescription, currentOperation.Faults);
                            // Cleared only after the fault schema is built, so fault building also
                            // runs with the flag set.
                            _isOutputProcessing = false;

                            // Create WSDLOperation object
                            WsdlOperation wsdlOperation = _lanrinex.CreateWsdlOperation(wsdlWebService, wsdlWebService.GUID);
                            // Remove Error Marker
                            wsdlOperation.Available = true;
                            wsdlOperation.Description = currentOperation.Documentation;

                            // The results are copied into the operation's own large strings, after
                            // which the temporary ones are disposed.
                            wsdlOperation.InputMessageSchema.CopyFrom(inputMessageSchemaString);
                            wsdlOperation.OutputMessageSchema.CopyFrom(outputMessageSchemaString);
                            wsdlOperation.FaultMessageSchema.CopyFrom(faultMessageSchemaString);

                            inputMessageSchemaString.Dispose();
                            outputMessageSchemaString.Dispose();
                            faultMessageSchemaString.Dispose();

                            wsdlOperation.Name = currentOperation.Name;
                            wsdlOperation.MethodName = currentOperation.Name;


                            wsdlOperations.Add(wsdlOperation);
                        }
                        finally
                        {
                            // Runs even when building the operation throws, so the counter matches
                            // the number of operations attempted; the exception itself still
                            // propagates out of Parse.
                            operationCounter++;
                        }
                    }

                    // No operation is current between port types.
                    _currentOperation = null;

                }
            }

            // Waits until every counted operation has been processed, reporting progress every 100
            // ms. Both passes walk the same port types, so after a normal run the counts are
            // already equal and the loop body does not run.
            while (operationCounter != allPortTypesInAllWsdls)
            {
                LongParsingWrapper.UpdateStatus(Tool.Language.Text(LanguageConstants.TEXT_SERVICE_PARSE_PROGRESS, operationCounter, allPortTypesInAllWsdls));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Picks the key for a port type's operations. Once any port resolved its binding in the
        /// first pass, the port type name is used. Otherwise the first binding whose name ends with
        /// the port type name is chosen, e.g. port type "Calc" with bindings "CalcSoap" and
        /// "WsCalc" gives "WsCalc"; failing that the first binding of the document, and with no
        /// bindings the port type name.
        /// </summary>
        private string AssignPortName(PortType portType)
        {
            if (_bindingFound)
            {
                return portType.Name;
            }

            foreach (Binding binding in portType.ServiceDescription.Bindings)
            {
                if (binding.Name.EndsWith(portType.Name))
                {
                    return binding.Name;
                }
            }

            if (portType.ServiceDescription.Bindings.Count > 0)
            {
                return portType.ServiceDescription.Bindings[0].Name;
            }
            return portType.Name;
        }

        /// <summary>
        /// Finds the binding whose local name equals the port's binding reference, ignoring
        /// namespaces, and returns the local name of that binding's port type. With several matches
        /// the last one wins; with none the port's own name is returned. Any match sets
        /// _bindingFound for the rest of the instance's life.
        /// </summary>
        string GetPortTypeName(Port port, ServiceDescription serviceDescription)
        {
            string retval = port.Name;
            Binding curBinding = null;
            foreach (Binding binding in serviceDescription.Bindings)
            {
                if (binding.Name == port.Binding.Name)
                {
                    _bindingFound = true;
                    curBinding = binding;
                }
            }

            if (curBinding != null)
            {
                retval = curBinding.Type.Name;
            }
            return retval;
        }

        /// <summary>
        /// Collects the SOAP header elements of one direction of an operation. The binding is the
        /// first one holding an operation of that name; the path from BuildXPathForHeaders selects
        /// header nodes in the raw WSDL text; each header's message and part lead to a message part
        /// whose element is looked up in schemaSet and copied.
        /// </summary>
        private List<XmlSchemaElement> GetOperationHeaders(ServiceDescription serviceDescription,
                                                           Operation operation, bool isInput, XmlSchemaSet schemaSet)
        {
            string bindingName = string.Empty;
            string direction = "input";
            if (!isInput)
            {
                direction = "output";
            }

            List<XmlSchemaElement> headerInformation = new List<XmlSchemaElement>();

            // Find the name of the corresponding binding, we need this while finding the operation headers
            foreach (Binding bi in serviceDescription.Bindings)
            {
                // Stops at the first binding containing the operation; further bindings for the
                // same operation are not consulted.
                if (!string.IsNullOrEmpty(bindingName))
                {
                    break;
                }

                foreach (OperationBinding opBinding in bi.Operations)
                {
                    if (opBinding.Name == operation.Name)
                    {
                        bindingName = bi.Name;
                        break;
                    }
                }
            }

            // Header attributes are read from the raw text, so _wsdl must be the text of this
            // description; it is parsed again on every call.
            XmlDocument document = new XmlDocument();
            document.LoadXml(_wsdl);

            // Populate the namespaces found in the wsdl
            XmlQualifiedName[] array = serviceDescription.Namespaces.ToArray();
            XmlNamespaceManager xmlnsmgr = new XmlNamespaceManager(document.NameTable);
            foreach (var nSpaces in array)
            {
                if (String.IsNullOrEmpty(nSpaces.Name))
                {
                    // XPath cannot address a default namespace without a prefix, so the unprefixed
                    // declaration is registered under "default", which GetNamespaceForNode may
                    // then return as a prefix.
                    xmlnsmgr.AddNamespace("default", nSpaces.Namespace);
                }
                else
                {
                    xmlnsmgr.AddNamespace(nSpaces.Name, nSpaces.Namespace);
                }
            }

            string partName, messageName;


            // Build xpath statement for finding the operation headers in the wsdl file

            string xPathHeader = BuildXPathForHeaders(document, direction, bindingName, operation.Name, xmlnsmgr);

            // An empty path means a step was missing, for example an operation without headers,
            // and no headers are returned.
            if (!string.IsNullOrEmpty(xPathHeader))
            {

                XmlNodeList nodeSet = document.SelectNodes(xPathHeader, xmlnsmgr);
                foreach (XmlNode header in nodeSet)
                {

                    // Messages are matched by local name only, after dropping the prefix; see
                    // GetMessageName.
                    messageName = GetMessageName(header);
                    partName = GetPartName(header);

                    // Search for corresponding message with the message name found in the headers.
                    // The messages are found in the ServiceDescription.
                    foreach (Message msg in serviceDescription.Messages)
                    {

                        if (msg.Name == messageName)
                        {

                            // If the message is found, seek for the parts in it
                            foreach (MessagePart part in msg.Parts)
                            {

                                // When a part is found the part name must be equal to the part name found
                                // in the headers of the WSDL
                                if (part.Name == partName)
                                {

                                    // If the part is of type element, find the element in the schemaset => 
                                    // find the element with the same QualifiedName as the part element 
                                    XmlQualifiedName rootElement = part.Element;

                                    // Parts declared with a type have an empty element name and
                                    // match no global element, so they contribute no header.
                                    if (rootElement != null)
                                    {

                                        // Copy all relevant data to a new and clean element, so all additional namespaces
                                        // that are in the element will not come with the new one.
                                        foreach (DictionaryEntry el in schemaSet.GlobalElements)
                                        {
                                            XmlSchemaElement currentElement = el.Value as XmlSchemaElement;

                                            // Elements are matched by local name only, so equal
                                            // names in different namespaces each add a header.
                                            if (currentElement.Name == rootElement.Name)
                                            {
                                                XmlSchemaElement newElementcurrentElement = new XmlSchemaElement();
                                                newElementcurrentElement.Name = currentElement.Name;
                                                // The inline type is preferred; otherwise the
                                                // compiled type is used, so headers typed by a
                                                // global type name still carry a type object.
                                                if (currentElement.SchemaType != null)
                                                    newElementcurrentElement.SchemaType = currentElement.SchemaType;
                                                else
                                                    newElementcurrentElement.SchemaType = currentElement.ElementSchemaType;
                                                headerInformation.Add(newElementcurrentElement);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return headerInformation;
        }

        private string BuildXPathForHeaders(XmlDocument document, string messageDirection,
                                            string bindingName, string operationName, XmlNamespaceManager xmlnsmgr)
        {
            XmlNode currentElement = null;

            StringBuilder xPathBuilder = new StringBuilder();
            string namespaceForDefinitionsElement = GetNamespaceForNode(document.DocumentElement, "definitions", document,
                                                                        xmlnsmgr);
            // Build the xpath statement if the namespace for the definitions element is found
            if (namespaceForDefinitionsElement != string.Empty)
            {

                xPathBuilder.Append(namespaceForDefinitionsElement + ":definitions/");

                // Evaluates the partial path to get the node below which the next step is
                // searched.
                currentElement = GetParentNode(xPathBuilder, document, xmlnsmgr);

                if (currentElement != null)
                {
                    // Build the xpath statement if the namespace for the binding element is found
                    string namespaceForBindingElement = GetNamespaceForNode(currentElement, "binding", document, xmlnsmgr);

                    if (namespaceForBindingElement != string.Empty)
                    {

                        // The binding and operation names are placed between single quotes, e.g.
                        // bindingName "CalcSoap" gives binding[@name='CalcSoap'].
                        xPathBuilder.AppendFormat(namespaceForBindingElement + ":binding[@name='{0}']/", bindingName);

                        currentElement = GetParentNode(xPathBuilder, document, xmlnsmgr);

                        if (currentElement != null)
                        {

                            // Build the xpath statement if the namespace for the operation element is found
                            string namespaceForOperationElement = GetNamespaceForNode(currentElement, "operation", document, xmlnsmgr);

                            if (namespaceForOperationElement != string.Empty)
                            {
                                xPathBuilder.AppendFormat(namespaceForOperationElement + ":operation[@name='{0}']/", operationName);

                                currentElement = GetParentNode(xPathBuilder, document, xmlnsmgr);
                                if (currentElement != null)
                                {
                                    // messageDirection is "input" or "output" and is used directly
                                    // as element name.
                                    string namespaceForMessageElement = GetNamespaceForNode(currentElement, messageDirection, document, xmlnsmgr);

                                    if (namespaceForMessageElement != string.Empty)
                                    {
                                        xPathBuilder.Append(namespaceForMessageElement + ":" + messageDirection + "/");

                                        currentElement = GetParentNode(xPathBuilder, document, xmlnsmgr);

                                        if (currentElement != null)
                                        {
                                            // Headers are searched only below the input or output
                                            // element of this direction.
                                            string namespaceForHeaderElement = GetNamespaceForNode(currentElement, "header", document, xmlnsmgr);

                                            if (namespaceForHeaderElement != string.Empty)
                                            {
                                                xPathBuilder.Append(namespaceForHeaderElement + ":header");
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
        /// Drops the trailing slash so the partial path is valid XPath, then returns the first
        /// selected node, or null when nothing matches.
        /// </summary>
        private XmlNode GetParentNode(StringBuilder xPathBuilder, XmlDocument document, XmlNamespaceManager nsmgr)
        {

            XmlNode parentNode = null;

            string parentElement = xPathBuilder.ToString();

            if (parentElement.EndsWith("/"))
            {

                parentElement = parentElement.Remove(parentElement.Length - 1, 1);
            }
            XmlNodeList currentElementList = document.SelectNodes(parentElement, nsmgr);

            if (currentElementList != null && currentElementList.Count > 0)
            {
                parentNode = currentElementList[0];
            }

            return parentNode;
        }

        /// <summary>
        /// Searches depth-first in document order, starting with the node itself, for the first
        /// node with the given local name, and returns a prefix bound to that node's namespace in
        /// the manager. When a matching node has no registered prefix, the search goes on with the
        /// next sibling subtree. An empty result means not found.
        /// </summary>
        private string GetNamespaceForNode(XmlNode parentElement, string elementLocalName,
                                           XmlDocument document, XmlNamespaceManager xmlnsmgr)
        {

            string messageLocalName = string.Empty; // reset the localname

            if (parentElement == null)
            {
                return messageLocalName;
            }

            if (parentElement.LocalName == elementLocalName)
            {

                // Every prefix in scope, including the built-in xml and xmlns ones, is compared by
                // namespace URI; the first match enumerated is used.
                IDictionary<string, string> namespaceList = xmlnsmgr.GetNamespacesInScope(XmlNamespaceScope.All);

                foreach (KeyValuePair<string, string> kvp in namespaceList)
                {

                    if (kvp.Value == parentElement.NamespaceURI)
                    {
                        messageLocalName = kvp.Key;
                        break;
                    }
                }
            }
            else
            {
                foreach (XmlNode node in parentElement.ChildNodes)
                {
                    messageLocalName = GetNamespaceForNode(node, elementLocalName, document, xmlnsmgr);

                    if (messageLocalName != string.Empty)
                    {
                        break;
                    }
                }
            }

            return messageLocalName;
        }

        private string GetNamespaceForNodeOperation(XmlNode parentElement, string elementLocalName,
                                           string operationName, XmlDocument document, XmlNamespaceManager xmlnsmgr, out XmlNode parentNode)
        {

            parentNode = null;
            string messageLocalName = string.Empty; // reset the localname

            if (parentElement == null)
            {
                return messageLocalName;
            }

            if (parentElement.LocalName == elementLocalName)
            {

                IDictionary<string, string> namespaceList = xmlnsmgr.GetNamespacesInScope(XmlNamespaceScope.All);

                foreach (KeyValuePair<string, string> kvp in namespaceList)
                {

                    if (kvp.Value == parentElement.NamespaceURI)
                    {
                        parentNode = parentElement;
                        messageLocalName = kvp.Key;
                        break;
                    }
                }
            }
            else
            {
                foreach (XmlNode node in parentElement.ChildNodes)
                {
                    messageLocalName = GetNamespaceForNode(node, elementLocalName, document, xmlnsmgr);

                    if (messageLocalName != string.Empty)
                    {
                        break;
                    }
                }
            }

            return messageLocalName;
        }

        /// <summary>
        /// Empty when the header has no part attribute; such a header then matches no message part.
        /// </summary>
        private string GetPartName(XmlNode header)
        {
            string retval = string.Empty;

            if (header.Attributes["part"] != null)
            {

                retval = header.Attributes["part"].Value;
            }

            return retval;
        }

        /// <summary>
        /// Expects the message attribute in prefix:name form: "tns:AuthHeader" gives "AuthHeader",
        /// while an unprefixed "AuthHeader" or a value with two colons gives an empty name. A
        /// header without the attribute throws NullReferenceException.
        /// </summary>
        private string GetMessageName(XmlNode header)
        {
            string retval = string.Empty;

            string[] splitted = header.Attributes["message"].Value.Split(new char[] { ':' });

            if (splitted.Length == 2)
            {

                retval = splitted[1];
            }

            return retval;
        }

        #region Fill Schema Information

        /// <summary>
        /// Resolves the message parts to schema objects, builds the operation schema and writes it
        /// indented into a new LargeString, which the caller owns and disposes. A null schema
        /// yields an empty LargeString.
        /// </summary>
        internal Lanrinex.LargeString GetSchema(ServiceDescription description, List<MessagePart> messagePartNames, Operation operation, bool isInput)
        {

            // For every message found, find the corresponding elements in the xmlschemas
            Dictionary<MessagePart, XmlSchemaObject> schemaObjects = CreateSchemaForMessageParts(messagePartNames,
                                                                                                     description);
            XmlSchema opSchema = CreateSchemaForElement(schemaObjects, description, operation, isInput);

            Lanrinex.LargeString result = new Lanrinex.LargeString();

            if (opSchema != null)
            {
                using (System.IO.TextWriter textWriter = result.CreateWriter())
                {
                    opSchema.Write(XmlWriter.Create(textWriter,
                        new XmlWriterSettings()
                        {
                            Indent = true
                        }));
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each message part to a schema object of the compiled set. The first pass looks up
        /// global elements by name and namespace, then, while nothing at all has been resolved,
        /// global complex types. A second pass handles remaining parts by building elements that
        /// refer to the part's type by name. A part matching nothing is left out of the result.
        /// </summary>
        private Dictionary<MessagePart, XmlSchemaObject> CreateSchemaForMessageParts(
            List<MessagePart> messagePartNames, ServiceDescription description)
        {
            // List of found message parts that where of type element
            List<string> foundElementMessageParts = new List<string>();
            List<XmlSchema> importedSchemas = new List<XmlSchema>();
            Dictionary<MessagePart, XmlSchemaObject> schemaObjects = new Dictionary<MessagePart, XmlSchemaObject>();
            XmlSchemaSet schemaSet = new XmlSchemaSet();

            foreach (MessagePart message in messagePartNames)
            {

                // Parts declared with a type have an empty Element, so their own name is used and
                // the namespace compared below is empty.
                string elementName = string.Empty;

                if (message.Element.IsEmpty)
                {
                    elementName = message.Name;
                }
                else
                {

                    elementName = message.Element.Name;
                }

                foreach (DictionaryEntry el in _schemaSet.GlobalElements)
                {

                    XmlSchemaElement element = el.Value as XmlSchemaElement;
                    // Name and namespace must both match; for type parts only unqualified global
                    // elements named like the part can match.
                    if (element != null && element.Name == elementName && element.QualifiedName.Namespace == message.Element.Namespace)
                    {
                        // Handle the special case of a xmlschemaelement which is a simpletype
                        bool isSpecialCase = false;
                        // A simple-typed element used as the only part of a message is wrapped
                        // below in a new element named after the part, whose sequence holds the
                        // original element.
                        if (element.ElementSchemaType is XmlSchemaSimpleType)
                        {
                            foreach (Message serviceDesciptionMessage in description.Messages)
                            {
                                foreach(MessagePart mpart in serviceDesciptionMessage.Parts)
                                {
                                    // The match needs a part whose name equals the element's local
                                    // name and whose element reference is the same qualified name;
                                    // only then is that message's part count checked.
                                    if (mpart.Name == elementName && mpart.Element == message.Element)
                                    {
                                        if (serviceDesciptionMessage.Parts.Count == 1)
                                        {
                                            isSpecialCase = true;
                                        }

                                        break;
                                    }
                                }
                                
                            }
                        }

                        if (!isSpecialCase)
                        {
                            schemaObjects.Add(message, element);
                            foundElementMessageParts.Add(message.Name);
                            break;
                        }
                        else
                        {
                            // Example: part "code" referring to a global element "code" of type
                            // xs:string in a one-part message yields element "code" with an
                            // anonymous complex type whose sequence contains the global "code"
                            // element.
                            XmlSchemaElement newElement = new XmlSchemaElement();
                            newElement.Name = message.Name;
                            XmlSchemaType newType = new XmlSchemaComplexType();
                            XmlSchemaParticle newParticle = new XmlSchemaSequence();
                            ((XmlSchemaSequence)newParticle).Items.Add(element);
                            ((XmlSchemaComplexType)newType).Particle = newParticle;
                            newElement.SchemaType = newType;
                            schemaObjects.Add(message, newElement);
                            foundElementMessageParts.Add(message.Name);
                            break;

                        }

                    }

                }

                // The test is on the whole dictionary, so global complex types are searched only
                // while no part has been resolved yet.
                if (schemaObjects.Count == 0)
                {
                    foreach (DictionaryEntry t in _schemaSet.GlobalTypes)
                    {
                        XmlSchemaComplexType currentElement = t.Value as XmlSchemaComplexType;

                        // A complex type matched by name is wrapped in a new element of that name
                        // so every result value is an element.
                        if (currentElement != null && currentElement.Name == elementName && currentElement.QualifiedName.Namespace == message.Element.Namespace)
                        {
                            XmlSchemaElement newElement = new XmlSchemaElement();
                            newElement.Name = elementName;
                            newElement.SchemaType = currentElement;
                            schemaObjects.Add(message, newElement);
                            foundElementMessageParts.Add(message.Name);
                            break;
                        }
                    }
                }

            }

            // There might be message parts in the message that are not in the schemaset
            if (schemaObjects.Count < messagePartNames.Count)
            {
                foreach (MessagePart message in messagePartNames)
                {
                    bool found = false;
                    if (!foundElementMessageParts.Contains(message.Name))
                    {
                        // The message part was not found. That means that the part is in the message
                        // but not in the schema set.
                        // Now search for generated types. Do this by searching in all messages which are in the 
                        // schemaset.
                        foreach (Message serviceDesciptionMessage in description.Messages)
                        {
                            if (!found)
                            {
                                foreach (MessagePart msp in serviceDesciptionMessage.Parts)
                                {
                                    // Parts are matched on name and type name; the first match
                                    // across the description's messages decides, and found stops
                                    // the search in further messages.
                                    if (msp.Name == message.Name && msp.Type == message.Type)
                                    {
                                        // Generated types were used in the message
                                        if (serviceDesciptionMessage.Parts.Count == 1)
                                        {
                                            // For a one-part message, a complex type whose content
                                            // is an all group gets the wrapping below; the type
                                            // search stops at the first name match.
                                            bool isSpecialCaseComplexType = false;

                                                // check if the generated schemaType is a sequence or all
                                                foreach (DictionaryEntry typeEntry in _schemaSet.GlobalTypes)
                                                {
                                                    XmlSchemaComplexType complexType = typeEntry.Value as XmlSchemaComplexType;

                                                    if (complexType != null && complexType.Name == message.Type.Name
                                                        && complexType.QualifiedName.Namespace == message.Type.Namespace)
                                                    {
                                                        if (complexType.Particle is XmlSchemaAll)
                                                        {
                                                            isSpecialCaseComplexType = true;
                                                        }

                                                        break;
                                                    }
                                                }
                                                

                                                // If the type is an all group create a schemaobject, else proceed the normal way
                                                if (isSpecialCaseComplexType)
                                                {
                                                    // Example: part "order" of type tns:Order with an
                                                    // all group becomes element "order" whose anonymous
                                                    // sequence holds an element "order" of type
                                                    // tns:Order.
                                                    XmlSchemaElement newElement = new XmlSchemaElement();
                                                    newElement.Name = msp.Name;
                                                    XmlSchemaComplexType complexTypeSeq = new XmlSchemaComplexType();
                                                    XmlSchemaSequence element = new XmlSchemaSequence();
                                                    element.Items.Add( new XmlSchemaElement(){SchemaTypeName = msp.Type,Name = msp.Name});
                                                    complexTypeSeq.Particle = element;
                                                    newElement.SchemaType = complexTypeSeq;
                                                         
                                                    schemaObjects.Add(message, newElement);
                                                    foundElementMessageParts.Add(message.Name);
                                                    found = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    // Otherwise the part becomes an element named after
                                                    // the part that refers to its type by name; being
                                                    // uncompiled, it has only SchemaTypeName set.
                                                    schemaObjects.Add(message, new XmlSchemaElement() {SchemaTypeName = msp.Type, Name = msp.Name});
                                                    foundElementMessageParts.Add(message.Name);
                                                    found = true;
                                                    break;
                                                }

                                        }
                                        else
                                        {
                                            // message contains more than one part. process them normal way

                                            schemaObjects.Add(message, new XmlSchemaElement() { SchemaTypeName = msp.Type, Name = msp.Name });
                                            foundElementMessageParts.Add(message.Name);
                                            found = true;
                                            break;
                                        }
                                        

                                        
                                    }
                                }
                            }

                        }
                    }
                }
            }

            return schemaObjects;
        }

        /// <summary>
        /// Builds the operation schema: one element named after the operation in the generated
        /// target namespace. Headers, when present, come first in a sequence followed by the body
        /// items; a single part is copied and inlined, several parts become a sequence of part
        /// elements. Derived types are added as named types, encoding imports are moved over, and
        /// the result is compiled once before being returned.
        /// </summary>
        private XmlSchema CreateSchemaForElement(Dictionary<MessagePart, XmlSchemaObject> schemaElements,
                                                 ServiceDescription serviceDescription, Operation operation, bool isInput)
        {
            // Per-call state; _baseTypesToAdd is filled again while the parts are copied.
            _baseTypesToAdd.Clear();
            Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes = new Dictionary<XmlQualifiedName, List<XmlSchemaType>>();
            XmlSchemaComplexType mainComplexType = null;

            XmlSchemaSequence mainSequence = null;
            _baseTypeNames.Clear();

            XmlSchema soapSchema = new XmlSchema();
            soapSchema.TargetNamespace = ALLADOR_NAMESPACE;
            soapSchema.Namespaces.Add(ALLADOR_NAMESPACE_PREFIX, ALLADOR_NAMESPACE);

            // Also makes the cached compiled set current for this description, which the copy
            // methods read through _schemaSet.
            XmlSchemaSet schemaSet = CreateSchemaSet(serviceDescription);

            // Assigning the property to itself only triggers its lazy build from the compiled set.
            XmlSchemas = XmlSchemas;

            List<XmlQualifiedName> baseTypes = null;

            // _baseTypeNames was just cleared, so base type names are recomputed from the set on
            // every call and stored back in the field, where the copy methods read them.
            if (_baseTypeNames.Count == 0)
            {
                baseTypes = XmlSchemaHelper.GetBaseTypes(schemaSet);
                _baseTypeNames = baseTypes;
            }
            else
            {
                baseTypes = _baseTypeNames;
            }

            // find the headers that must be added to the created schema.
            List<XmlSchemaElement> headers = GetOperationHeaders(serviceDescription, operation, isInput, schemaSet);

            soapSchema.Namespaces.Add(SOAP, SOAP_NS);

            XmlSchemaElement mainElement = new XmlSchemaElement();
            mainElement.Name = operation.Name;
            // Important to set this to default value at once and override it at the end
            mainElement.SchemaType = mainComplexType;

            // With headers, the operation element gets a complex type whose sequence lists the
            // headers first; body items are appended after the message is processed.
            if (headers.Count > 0)
            {
                mainComplexType = new XmlSchemaComplexType();
                mainSequence = new XmlSchemaSequence();
                mainElement.SchemaType = mainComplexType;

                List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();
                foreach (XmlSchemaElement operationHeader in headers)
                {

                    // The number of base types found is passed to AddDerivedTypes, which adds
                    // derived type copies when it is positive or when copied extensions referred
                    // to base types.
                    int amountOfBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(operationHeader, _schemaSet, baseTypes, new List<XmlQualifiedName>(), out derivedTypes);
                    AddOperationHeader(mainSequence, operationHeader);
                    AddDerivedTypes(allDerivedTypes, soapSchema, amountOfBaseTypes);
                }
            }

            // A single part is unwrapped: its type is copied and becomes the content of the
            // operation element.
            if (schemaElements.Count == 1)
            {


                // Stored so CreateXmlSchemaGroup can run HasParent from the part's root element.
                _currentOperationSchemaObject = schemaElements.Values.First();

                XmlSchemaObject mainMessageSchemaObject = _currentOperationSchemaObject;

                XmlSchemaElement mainMessageSchemaElement = mainMessageSchemaObject as XmlSchemaElement;
                XmlSchemaType mainMessageSchemaType = mainMessageSchemaObject as XmlSchemaType;
                List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();
                int amountOfBaseTypes = XmlSchemaHelper.FindAndMarkAllBaseTypes(mainMessageSchemaObject, _schemaSet, baseTypes, new List<XmlQualifiedName>(), out derivedTypes);
                XmlSchemaType result = null;
                XmlSchemaElement originalElement = null;
                // Elements built from a part's type name carry no type object, so the type is
                // resolved through GetComplexType, which may still return null.
                if (mainMessageSchemaType == null)
                {
                    mainMessageSchemaType = GetComplexType(mainMessageSchemaElement);
                }

                if (originalElement != null)
                {

                    originalElement.SchemaType = mainMessageSchemaType;

                }

                // Complex types are deep-copied; an element typed xs:anyType skips this branch.
                if (mainMessageSchemaType is XmlSchemaComplexType && !IsAnyTypeElement(mainMessageSchemaElement))
                {

                    result = CreateType<XmlSchemaComplexType>(mainMessageSchemaType, mainMessageSchemaType.QualifiedName, null, null, false, true);
                    // Create element for result when the schematype is a complextype
                    SubstituteElementName(result, mainMessageSchemaType);
                    

                }
                else if (mainMessageSchemaType is XmlSchemaSimpleType)
                {

                    // The copy is used inline, so its name is cleared.
                    XmlSchemaSimpleType simpleType = CreateType<XmlSchemaSimpleType>(mainMessageSchemaType, mainMessageSchemaType.QualifiedName, null, null, false, true) as XmlSchemaSimpleType;
                    simpleType.Name = null;
                    result = simpleType;


                }
                else if (mainMessageSchemaType == null)
                {
                    // No type object was found. A type name outside the XML Schema namespace
                    // yields a simple type copy with a string restriction; an XML Schema name
                    // yields a sequence built from the parts, e.g. part "a" of type xs:int gives a
                    // sequence with one element "a" of type xs:int.
                    if (mainMessageSchemaElement.SchemaTypeName.Namespace != DEFAULT_SCHEMA_NS)
                    {
                        result = CreateType<XmlSchemaSimpleType>(mainMessageSchemaElement.SchemaType, mainMessageSchemaElement.SchemaTypeName, null, null, false, true);
                    }
                    else
                    {
                        result = new XmlSchemaComplexType();
                        (result as XmlSchemaComplexType).Particle = CreateSequenceFromMessageParts(schemaElements);
                    }

                }

                // With headers, the body's items are merged into the header sequence after the
                // headers.
                if (mainSequence != null)
                {

                    if (result != null)
                    {
                        XmlSchemaComplexType complexType = result as XmlSchemaComplexType;
                        // Non-abstract complex results contribute their group's items one by one,
                        // or their single particle when it is not a group.
                        if (complexType != null && !complexType.IsAbstract)
                        {

                            XmlSchemaParticle particle = (result as XmlSchemaComplexType).Particle;
                            if (particle != null)
                            {

                                XmlSchemaGroupBase groupBase = (result as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
                                if (groupBase != null)
                                {
                                    foreach (XmlSchemaObject item in groupBase.Items)
                                    {
                                        mainSequence.Items.Add(item);
                                    }
                                }
                                else
                                {
                                    mainSequence.Items.Add(particle);
                                }


                            }
                        }
                        else
                        {
                            // Abstract or non-complex results are wrapped in an element named like
                            // the part's element, keeping its annotation.
                            XmlSchemaElement RootElement = new XmlSchemaElement();
                            RootElement.Name = mainMessageSchemaElement.Name;
                            RootElement.Annotation = mainMessageSchemaElement.Annotation;

                            if (!IsAnyTypeElement(mainMessageSchemaElement))
                            {

                                // Base type references are redirected into the target namespace,
                                // where AddDerivedTypes adds the matching type copies.
                                if (_baseTypeNames.Contains(mainMessageSchemaElement.SchemaTypeName))
                                {
                                    RootElement.SchemaTypeName = new XmlQualifiedName(mainMessageSchemaElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                                    RootElement.Annotation = mainMessageSchemaElement.Annotation;
                                    RootElement.SchemaType = null;
                                }
                                else if (result.QualifiedName.Namespace == DEFAULT_SCHEMA_NS || result.QualifiedName.Namespace == ENCODING_NS)
                                {
                                    RootElement.SchemaTypeName = result.QualifiedName;
                                }
                                else
                                {
                                    RootElement.SchemaType = result;
                                }

                            }
                            else
                            {
                                // Make the type to anytype
                                RootElement.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                                XmlSchemaHelper.MarkAnyType(RootElement);

                            }

                            mainSequence.Items.Add(RootElement);
                        }



                    }

                }
                else
                {
                    if (originalElement != null)
                    {
                        result = IncludeRoot(originalElement, result);
                    }

                    if (result != null)
                    {

                        // Without headers the result becomes the operation element's type;
                        // built-in types are referred to by name.
                        if (result.QualifiedName.Namespace == DEFAULT_SCHEMA_NS || result.QualifiedName.Namespace == ENCODING_NS)
                        {

                            mainElement.SchemaTypeName = result.QualifiedName;

                        }
                        else if (result is XmlSchemaComplexType && (result as XmlSchemaComplexType).ContentModel == null
                            && (result as XmlSchemaComplexType).Particle == null && !mainMessageSchemaElement.SchemaTypeName.IsEmpty)
                        {

                            // An empty complex copy of a named type is replaced by a reference to
                            // that name in the target namespace, taking the part element's
                            // annotation when it has one.
                            mainElement.SchemaTypeName = new XmlQualifiedName(mainMessageSchemaElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);

                            if (mainMessageSchemaElement.Annotation != null)
                            {
                                mainElement.Annotation = mainMessageSchemaElement.Annotation;
                            }
                        }
                        else
                        {
                            // Otherwise the copy is inlined; a local type definition may not carry
                            // a name, so it is cleared.
                            mainElement.SchemaType = result;
                            if (mainElement.SchemaType != null)
                            {
                                mainElement.SchemaType.Name = null;
                            }
                        }

                    }
                }

                if (mainComplexType != null)
                {
                    // The sequence is attached only now, after headers and body items are in it.
                    mainComplexType.Particle = mainSequence;

                }
                soapSchema.Items.Add(mainElement);
                // Derived types are added with the count found for the main part; the header loop
                // has already called this once per header.
                AddDerivedTypes(allDerivedTypes, soapSchema, amountOfBaseTypes);
            }
            else
            {
                // create complextype for several messageparts
                XmlSchemaComplexType type = new XmlSchemaComplexType();
                // Several parts: each becomes a child element of the operation element in part
                // order, e.g. parts "a" and "b" give the sequence (a, b).
                type.Particle = CreateSequenceFromMessageParts(schemaElements);
                mainElement.SchemaType = type;
                soapSchema.Items.Add(mainElement);
                int derivedTypeCount = 0;
                List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();
                List<XmlSchemaType> allFoundBaseTypes = new List<XmlSchemaType>();
                foreach (XmlSchemaObject xmlSchemaObject in schemaElements.Values)
                {
                    _currentOperationSchemaObject = xmlSchemaObject;
                    // Each part gets its own base type search and derived type pass.
                    derivedTypeCount = XmlSchemaHelper.FindAndMarkAllBaseTypes(xmlSchemaObject, _schemaSet, baseTypes, new List<XmlQualifiedName>(), out derivedTypes);
                    AddDerivedTypes(allDerivedTypes, soapSchema, derivedTypeCount);
                    if (derivedTypeCount > 0 && !DerivedTypesAdded(allFoundBaseTypes, derivedTypes))
                        allFoundBaseTypes.AddRange(derivedTypes);
                }
            }


            // Encoding imports without a location are moved from the description's schemas into
            // the generated schema, with the namespace as location. The removal edits the shared
            // description, so later operations no longer see those imports; it happens after the
            // inner loop because a collection cannot be changed while foreach walks it.
            foreach (XmlSchema schema in serviceDescription.Types.Schemas)
            {
                XmlSchemaImport importToBeRemoved = null;

                foreach (XmlSchemaObject xmlSchemaObj in schema.Includes)
                {
                    if (xmlSchemaObj is XmlSchemaImport)
                    {
                        XmlSchemaImport import = xmlSchemaObj as XmlSchemaImport;
                        if (import.Namespace == ENCODING_NS && String.IsNullOrEmpty(import.SchemaLocation))
                        {
                            importToBeRemoved = import;
                            soapSchema.Includes.Add(new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS });
                        }

                    }
                }

                if (importToBeRemoved != null)
                {
                    schema.Includes.Remove(importToBeRemoved);
                }
            }

            // Set when a copied restriction was based on an encoding type; the import is added at
            // most once and the flag is reset for the next schema.
            if (_encodingMustBeAdded)
            {

                if (!EncodingNamespaceAdded(soapSchema))
                {
                    soapSchema.Includes.Add(new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS });
                }
                _encodingMustBeAdded = false;

            }
            // The generated schema is compiled in a set of its own, after any-type marking and
            // with UPA checking off. Without a validation handler, compile errors are thrown as
            // XmlSchemaException and leave Parse; compiling also fills the schema's
            // post-compilation properties.
            XmlSchemaSet newSchemaSet = new XmlSchemaSet();
            newSchemaSet.Add(soapSchema);

            XmlSchemaHelper.FindAndMarkAllAnyTypes(newSchemaSet);

            newSchemaSet.CompilationSettings.EnableUpaCheck = false;
            newSchemaSet.Compile();

            return soapSchema;
        }

        /// <summary>
        /// True when any import of the schema targets the encoding namespace, whatever its
        /// location.
        /// </summary>
        private bool EncodingNamespaceAdded(XmlSchema schema)
        {

            bool isAdded = false;

            foreach (XmlSchemaObject obj in schema.Includes)
            {

                if (obj is XmlSchemaImport)
                {
                    isAdded = (obj as XmlSchemaImport).Namespace == ENCODING_NS;
                    if (isAdded)
                    {
                        break;
                    }
                }
            }

            return isAdded;
        }

        /// <summary>
        /// Types the given element with the given type and wraps it as the only item of a sequence
        /// in a new anonymous complex type.
        /// </summary>
        private XmlSchemaType IncludeRoot(XmlSchemaElement root, XmlSchemaType type)
        {

            root.SchemaType = type;
            XmlSchemaParticle particle = new XmlSchemaSequence();
            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            (particle as XmlSchemaSequence).Items.Add(root);
            complexType.Particle = particle;

            return complexType;
        }

        private bool IsAdditionalElementNeeded(XmlSchemaElement xmlSchemaElement)
        {

            bool retVal = false;

            XmlSchemaComplexType currentType = GetComplexType(xmlSchemaElement) as XmlSchemaComplexType;

            if (currentType != null)
            {
                XmlSchemaGroupBase schemaType = currentType.Particle as XmlSchemaGroupBase;
                if (schemaType != null && schemaType.Items.Count > 1)
                {

                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Despite its name returns any kind of type: the inline type first, then the compiled
        /// type, then a global type looked up by name in _schemaSet; null when none of these
        /// exists.
        /// </summary>
        private XmlSchemaType GetComplexType(XmlSchemaElement element)
        {
            XmlSchemaType currentType = null;
            if (element.SchemaType != null)
            {

                currentType = element.SchemaType;
            }
            else if (element.ElementSchemaType != null)
            {

                currentType = element.ElementSchemaType;
            }
            else if (element.SchemaTypeName != XmlQualifiedName.Empty)
            {

                currentType = _schemaSet.GlobalTypes[element.SchemaTypeName] as XmlSchemaType;
            }

            return currentType;
        }

        /// <summary>
        /// Renames the repeated item of an array-like copy after its type. The copy must hold one
        /// element with maxOccurs "unbounded"; if that element's anonymous type again holds one
        /// element, that inner element is renamed. The name is the type name of the original type's
        /// single element, its type reference first, else its inline type's name. Example: an
        /// original single element "item" of type tns:Order leads to the chosen element being named
        /// "Order".
        /// </summary>
        private void SubstituteElementName(XmlSchemaType createdType, XmlSchemaType xmlSchemaType)
        {

            XmlSchemaComplexType scomplexType = createdType as XmlSchemaComplexType;

            XmlSchemaElement originalElement = GetOriginalElementToChange(xmlSchemaType);

            XmlSchemaGroupBase gBase = scomplexType.Particle as XmlSchemaGroupBase;
            if (gBase == null)
            {
                // For types defined by derivation, the compiled content particle holds the items.
                gBase = scomplexType.ContentTypeParticle as XmlSchemaGroupBase;
            }

            if (gBase != null && gBase.Items.Count == 1)
            {

                XmlSchemaElement innerElement = gBase.Items[0] as XmlSchemaElement;

                if (innerElement != null && innerElement.MaxOccursString == "unbounded")
                {
                    XmlSchemaComplexType innerComplexType =
                        innerElement.SchemaType as XmlSchemaComplexType;

                    if (innerComplexType != null && innerComplexType.Particle is XmlSchemaGroupBase && (innerComplexType.Particle as XmlSchemaGroupBase).Items.Count == 1)
                    {
                        XmlSchemaElement containedElement =
                            (innerComplexType.Particle as XmlSchemaGroupBase).Items[0] as XmlSchemaElement;

                        if (containedElement != null)
                        {

                            innerElement = containedElement;
                        }
                    }
                    if (innerElement != null && originalElement != null)
                    {
                        string typeName = originalElement.SchemaTypeName.Name;

                        // An element typed only by an inline anonymous type has an empty type
                        // reference, so the inline type's name is tried, which may also be empty
                        // and then no rename happens.
                        if (String.IsNullOrEmpty(typeName))
                        {
                            typeName = originalElement.SchemaType.Name;
                        }

                        if (!String.IsNullOrEmpty(typeName))
                        {
                            innerElement.Name = typeName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the original type's only element, or null when its group holds any other number
        /// of items; the type must be complex.
        /// </summary>
        private XmlSchemaElement GetOriginalElementToChange(XmlSchemaType xmlSchemaType)
        {

            XmlSchemaElement retElement = null;

            XmlSchemaComplexType type = xmlSchemaType as XmlSchemaComplexType;

            XmlSchemaGroupBase gBase = type.Particle as XmlSchemaGroupBase;
            if (gBase == null)
            {
                gBase = type.ContentTypeParticle as XmlSchemaGroupBase;
            }

            if (gBase != null && gBase.Items.Count == 1)
            {

                retElement = gBase.Items[0] as XmlSchemaElement;
            }

            return retElement;
        }

        /// <summary>
        /// True when any found type shares a name with a type already collected; only names are
        /// compared.
        /// </summary>
        private Boolean DerivedTypesAdded(List<XmlSchemaType> allFoundBaseTypes, List<XmlSchemaType> foundBaseTypes)
        {
            foreach (XmlSchemaType type in foundBaseTypes)
            {
                XmlSchemaType result = allFoundBaseTypes.FirstOrDefault(c1 => c1.Name == type.Name);

                if (result != null) return true;
            }

            return false;
        }

        /// <summary>
        /// Turns each resolved part into a child element of a new sequence. Complex types are
        /// deep-copied inline, xs:anyType stays anyType, base types become name references in the
        /// target namespace, and the rest goes through CreateSimpleTypeSequenceElement. Every value
        /// must be an XmlSchemaElement; anything else raises NotSupportedException.
        /// </summary>
        internal XmlSchemaSequence CreateSequenceFromMessageParts(Dictionary
            <MessagePart, System.Xml.Schema.XmlSchemaObject> schemaObjects)
        {
            // Add parts with method sending direction (input/output)

            XmlSchemaSequence sequence = new XmlSchemaSequence();
            List<string> addedElements = new List<string>();
            List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();

            foreach (KeyValuePair<MessagePart, XmlSchemaObject> valuePair in schemaObjects)
            {


                XmlSchemaElement originalElement = valuePair.Value as XmlSchemaElement;
                XmlSchemaHelper.FindAndMarkAllBaseTypes(originalElement, _schemaSet, _baseTypeNames, new List<XmlQualifiedName>(), out derivedTypes);

                if (originalElement == null)
                {
                    throw new NotSupportedException("WSDL error: Message parts must be represented by XmlSchemaElements in schema.");
                }

                string elementName = valuePair.Key.Name;
                // The element's own name wins over the part name, e.g. part "parameters" with
                // element "GetOrder" gives an item named "GetOrder".
                if (originalElement.Name != elementName)
                {
                    elementName = originalElement.Name;
                }

                XmlSchemaElement createdMessageElement = new XmlSchemaElement();
                createdMessageElement.Name = elementName;


                if (HasComplexType(originalElement) && !IsAnyTypeElement(originalElement))
                {
                    // Writes the resolved type back onto the source element so the copy below
                    // starts from a type object.
                    originalElement.SchemaType = GetComplexType(originalElement);

                    // A fresh visited list per part, so each part's copy guards only against its
                    // own cycles.
                    CreateComplexTypeSequenceElement(new List<XmlSchemaType>(), new List<XmlSchemaElement>(),
                                                     originalElement, createdMessageElement, true);
                }
                else if (IsAnyTypeElement(originalElement))
                {
                    createdMessageElement.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                    XmlSchemaHelper.MarkAnyType(createdMessageElement);
                }
                else if (_baseTypeNames.Contains(originalElement.SchemaTypeName))
                {
                    createdMessageElement.Annotation = originalElement.Annotation;
                    createdMessageElement.SchemaTypeName = new XmlQualifiedName(originalElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                    createdMessageElement.SchemaType = null;

                }
                else
                {
                    CreateSimpleTypeSequenceElement(originalElement, originalElement, createdMessageElement);
                }


                // Items with a name already used are dropped; two parts resolving to the same
                // element "id" produce a single "id".
                if (!addedElements.Contains(createdMessageElement.Name))
                {
                    sequence.Items.Add(createdMessageElement);
                    addedElements.Add(createdMessageElement.Name);

                }

            }
            return sequence;
        }

        /// <summary>
        /// Checks the inline or compiled type first; only when neither exists is the type name
        /// looked up in _schemaSet. A null element counts as not complex.
        /// </summary>
        private bool HasComplexType(XmlSchemaElement elem)
        {
            if (elem == null) return false;
            var element = elem;
            if (element.SchemaType != null || element.ElementSchemaType != null)
            {
                return (element.SchemaType is XmlSchemaComplexType)
                    || (element.ElementSchemaType is XmlSchemaComplexType);
            }
            else if (!element.SchemaTypeName.IsEmpty)
            {
                return _schemaSet.GlobalTypes[element.SchemaTypeName] is XmlSchemaComplexType;
            }
            else return false;
        }

        /// <summary>
        /// Keeps a derived type only when no list already in allDerivedTypes holds a type of the
        /// same name, then removes duplicate names within the result; found here means the type is
        /// kept.
        /// </summary>
        private List<XmlSchemaType> SieveExistingTypes(List<XmlSchemaType> derivedTypes, Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes)
        {

            List<XmlSchemaType> sievedTypes = new List<XmlSchemaType>();

            foreach (XmlSchemaType type in derivedTypes)
            {
                bool found = true;
                foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> kvp in allDerivedTypes)
                {
                    if (kvp.Value.FirstOrDefault(t1 => t1.Name == type.Name) != null)
                    {
                        found = false;
                    }

                }

                if (found)
                {

                    sievedTypes.Add(type);
                }
            }

            sievedTypes = EnsureSingleInstances(sievedTypes);

            return sievedTypes;
        }

        private bool CollectionContainsTypeOfName(string typeName, List<XmlSchemaType> types)
        {
            bool retval = false;
            foreach (XmlSchemaType xmls in types)
            {
                if (xmls.Name == typeName)
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Keeps the first type of each name. Example: [A, B, A2] with A2 also named A: both visits
        /// of that name add A2 to toDelete, the first Remove takes it out and the second finds
        /// nothing, leaving [A, B].
        /// </summary>
        private List<XmlSchemaType> EnsureSingleInstances(List<XmlSchemaType> sievedTypes)
        {
            List<XmlSchemaType> toDelete = new List<XmlSchemaType>();
            foreach (XmlSchemaType type in sievedTypes)
            {

                List<XmlSchemaType> found = sievedTypes.FindAll(delegate(XmlSchemaType c1)
                {
                    return c1.Name == type.Name;
                });

                if (found.Count > 1)
                {

                    for (int i = 1; i < found.Count; i++)
                    {

                        toDelete.Add(found[i]);
                    }
                }
            }

            foreach (XmlSchemaType type in toDelete)
            {

                sievedTypes.Remove(type);
            }

            return sievedTypes;
        }

        private void RemoveFromAddtional(XmlSchemaType type, Dictionary<XmlQualifiedName, List<XmlSchemaType>> additionalDerivedTypes)
        {

            foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> kvp in additionalDerivedTypes)
            {
                if (kvp.Value.Contains(type))
                {
                    kvp.Value.Remove(type);
                }
            }
        }

        /// <summary>
        /// Adds derived type copies as named types of the generated schema, skipping names already
        /// present. With a positive base type count all copies are added. With zero, copies are
        /// added only if copied extensions referred to base types: those matching the referred
        /// names, then those matching each base type of the set. Otherwise nothing is added.
        /// </summary>
        private void AddDerivedTypes(Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes, XmlSchema schema, int amountOfBaseTypes)
        {


            // The copies are made once, on the first call with an empty list; later calls and
            // later operations reuse them.
            if (_derivedTypes.Count == 0)
            {
                FillDerivedTypes(allDerivedTypes);
            }

            if (amountOfBaseTypes == 0 && _baseTypesToAdd.Count > 0)
            {
                if (_derivedTypes.Count > 0)
                {

                    foreach (XmlQualifiedName type in _baseTypesToAdd)
                    {
                        // Copies are matched by local name only.
                        XmlSchemaType typee = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                        if (typee != null)
                        {

                            AddIfNotPresent(typee, schema);
                        }
                    }

                    foreach (XmlQualifiedName type in XmlSchemaHelper.GetBaseTypes(_schemaSet))
                    {
                        XmlSchemaType typee = _derivedTypes.FirstOrDefault(c1 => c1.Name == type.Name);
                        if (typee != null)
                        {

                            AddIfNotPresent(typee, schema);
                        }
                    }

                }
                return;
            }
            else if (amountOfBaseTypes == 0)
            {
                return;
            }

            if (_derivedTypes.Count > 0)
            {
                foreach (XmlSchemaType type in _derivedTypes)
                {
                    AddIfNotPresent(type, schema);
                }
                return;
            }
        }

        /// <summary>
        /// For each base type of the set, collects its derived types not yet listed under another
        /// base, marks their base and any-type parts through a temporary element, then strips
        /// constraints and copies each as a named type into _derivedTypes. RemoveConstaints works
        /// on the types of _schemaSet themselves, so those compiled types lose their simple type
        /// content here.
        /// </summary>
        private void FillDerivedTypes(Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes)
        {
            List<XmlQualifiedName> baseTypes = XmlSchemaHelper.GetBaseTypes(_schemaSet);

            foreach (XmlQualifiedName baseType in baseTypes)
            {
                List<XmlSchemaType> derivedTypes = XmlSchemaHelper.GetDerivedTypesFor(baseType, _schemaSet);
                derivedTypes = SieveExistingTypes(derivedTypes, allDerivedTypes);

                // The first list found for a base type is kept.
                if (!allDerivedTypes.ContainsKey(baseType))
                {
                    allDerivedTypes.Add(baseType, derivedTypes);
                }
            }

            List<XmlSchemaType> allTypes = new List<XmlSchemaType>();

            foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> chosenSchemaType in allDerivedTypes)
            {
                // A temporary element named after the base type carries each derived type in turn,
                // so the helper can search it like a message element.
                XmlSchemaElement source = new XmlSchemaElement() { Name = chosenSchemaType.Key.Name };
                foreach (XmlSchemaType type in chosenSchemaType.Value)
                {

                    source.SchemaType = type;

                    XmlSchemaHelper.FindAndMarkAllBaseTypes(source, _schemaSet, baseTypes, new List<XmlQualifiedName>(), out allTypes);

                    XmlSchemaHelper.FindAndMarkAllAnyTypes(_schemaSet);
                }
            }

            foreach (KeyValuePair<XmlQualifiedName, List<XmlSchemaType>> chosenSchemaType in allDerivedTypes)
            {
                List<XmlSchemaType> derivedTypes = chosenSchemaType.Value;
                XmlQualifiedName baseType = chosenSchemaType.Key;

                foreach (XmlSchemaType currentType in derivedTypes)
                {

                    RemoveConstaints(currentType, null);
                    // The name is taken from the compiled qualified name.
                    currentType.Name = currentType.QualifiedName.Name;

                    if (currentType is XmlSchemaSimpleType)
                    {
                        // Copied with base resolution off; the name is set again from the
                        // qualified name when one exists.
                        XmlSchemaSimpleType simpleType = CreateType<XmlSchemaSimpleType>(currentType, currentType.QualifiedName,
                                                                                         null, null, false, false) as XmlSchemaSimpleType;
                        if (!currentType.QualifiedName.IsEmpty)
                        {
                            simpleType.Name = currentType.QualifiedName.Name;
                        }
                        _derivedTypes.Add(simpleType);
                    }
                    else
                    {
                        XmlSchemaComplexType complexType = CreateType<XmlSchemaComplexType>(currentType, currentType.QualifiedName, null, null, false, false) as XmlSchemaComplexType;
                        if (!currentType.QualifiedName.IsEmpty)
                        {
                            complexType.Name = currentType.QualifiedName.Name;
                        }

                        _derivedTypes.Add(complexType);
                    }
                }
            }
        }

        /// <summary>
        /// Compares names with the named types already in the schema; elements and other items are
        /// not compared.
        /// </summary>
        private void AddIfNotPresent(XmlSchemaType typeToAdd, XmlSchema schema)
        {
            bool containsType = false;

            foreach (XmlSchemaObject obj in schema.Items)
            {
                XmlSchemaType type = obj as XmlSchemaType;
                if (type != null && type.Name == typeToAdd.Name)
                {
                    containsType = true;
                }

            }
            if (!containsType)
            {
                schema.Items.Add(typeToAdd);
            }
        }

        /// <summary>
        /// Copies a header into an element of the operation sequence. Simple types are copied and
        /// referred to by qualified name, complex types are copied inline, and a header with
        /// neither keeps only its name.
        /// </summary>
        private void AddOperationHeader(XmlSchemaSequence mainSequence, XmlSchemaElement operationHeader)
        {
            XmlSchemaElement headerElement = new XmlSchemaElement();
            headerElement.Name = operationHeader.Name;


            if (operationHeader.SchemaType is XmlSchemaSimpleType)
            {
                XmlSchemaType st = CreateType<XmlSchemaSimpleType>(operationHeader.SchemaType,
                                                                                     operationHeader.SchemaTypeName, null, null, false, true);


                if (headerElement.SchemaType != null)
                {
                    headerElement.SchemaType = st;
                }
                else
                {
                    headerElement.SchemaTypeName = st.QualifiedName;
                }

            }
            else if (operationHeader.SchemaType is XmlSchemaComplexType)
            {
                headerElement.SchemaType = CreateType<XmlSchemaComplexType>(operationHeader.SchemaType,
                                                                                    operationHeader.SchemaTypeName, null, null, false, true);
            }

            mainSequence.Items.Add(headerElement);
        }

        /// <summary>
        /// Builds and compiles the schema set once per description and caches it. Later calls for
        /// the same description return the cached set. Imported schemas whose target
        /// namespace is already present are skipped.
        /// </summary>
        private XmlSchemaSet CreateSchemaSet(ServiceDescription serviceDescription)
        {
            // Import các schema vào schemaSet
            if (_schemaSet != null && _schemaSetDescription == serviceDescription)
            {
                return _schemaSet;
            }

            XmlSchemaSet schemaSet = new XmlSchemaSet();


            // Each schema of the description is repaired in place before being added, so the
            // description's own schema objects are changed.
            foreach (XmlSchema schema in serviceDescription.Types.Schemas)
            {
                RepairSchema(schema);
                schemaSet.Add(schema);
            }

            foreach (XmlSchema xschema in _importedSchemas)
            {
                if (!ContainsSchema(schemaSet, xschema))
                {
                    RepairSchema(xschema);
                    schemaSet.Add(xschema);
                }
            }

            // The set is cached before compiling, so even a failed compile is reused by later
            // calls for the same description.
            _schemaSet = schemaSet;
            _schemaSetDescription = serviceDescription;


            try
            {
                // With a handler attached, compile errors are reported to it instead of being
                // thrown, and the handler ignores them; XmlSchemaException still thrown is ignored
                // by the catch below.
                schemaSet.ValidationEventHandler += schemaSet_ValidationEventHandler;
                schemaSet.CompilationSettings = new XmlSchemaCompilationSettings() { EnableUpaCheck = false };
                schemaSet.Compile();
            }
            catch (XmlSchemaException)
            {
            }

            if (schemaSet.IsCompiled)
            {
                _schemaSet = schemaSet;
            }


            return schemaSet;

        }

        void schemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Prevent maximumexpection while compiling
        }

        /// <summary>
        /// Two schemas without a target namespace count as the same, so of several such imports
        /// only the first is added.
        /// </summary>
        private Boolean ContainsSchema(XmlSchemaSet schemaSet, XmlSchema schema)
        {

            foreach (XmlSchema schemaToCheckFor in schemaSet.Schemas())
            {

                if (schemaToCheckFor.TargetNamespace == schema.TargetNamespace)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Edits a schema in place before compiling. Elements that refer to an element named
        /// "schema" are replaced by a string-typed inline_schema element. When the schema text
        /// mentions the encoding namespace, encoding imports without location get the namespace as
        /// location, or one import is added if the schema has no includes at all.
        /// </summary>
        private void RepairSchema(XmlSchema s)
        {

            List<XmlSchemaObject> elementsToRemove = new List<XmlSchemaObject>();
            // first: repair root element
            foreach (XmlSchemaObject o in s.Items)
            {
                // The removal list starts empty for each top-level item.
                elementsToRemove = new List<XmlSchemaObject>();
                CheckAndRepair(o, elementsToRemove);
            }

            if (ContainsEncoding(s))
            {

                // A schema that has includes but none importing the encoding namespace gets no
                // import added.
                if (s.Includes.Count > 0)
                {

                    foreach (XmlSchemaObject xso in s.Includes)
                    {
                        XmlSchemaImport import = xso as XmlSchemaImport;
                        if (import != null)
                        {
                            if (import.Namespace == ENCODING_NS && string.IsNullOrEmpty(import.SchemaLocation))
                            {

                                import.SchemaLocation = ENCODING_NS;
                            }
                        }
                    }

                }
                else
                {
                    XmlSchemaImport import = new XmlSchemaImport() { Namespace = ENCODING_NS, SchemaLocation = ENCODING_NS };

                    s.Includes.Add(import);
                }

            }
        }

        /// <summary>
        /// Serializes the schema and looks for the quoted namespace, so any attribute holding
        /// exactly that namespace in the written text, such as an xmlns declaration, counts.
        /// </summary>
        private bool ContainsEncoding(XmlSchema s)
        {

            StringBuilder sb = new StringBuilder();
            s.Write(new System.IO.StringWriter(sb));

            return (sb.ToString().Contains(ENCODING));
        }

        /// <summary>
        /// Walks complex types, elements, sequences, complex content extensions and choices,
        /// collecting elements whose reference's local name is "schema" in the list passed down. A
        /// sequence then replaces each collected element by an inline_schema element and clears the
        /// list. Simple types, restrictions and other particles are not walked; the return value is
        /// that of the last child visited.
        /// </summary>
        private bool CheckAndRepair(XmlSchemaObject schemaObj, List<XmlSchemaObject> elementsToRemove)
        {
            XmlSchemaSimpleType simpleType = schemaObj as XmlSchemaSimpleType;
            XmlSchemaComplexType complexType = schemaObj as XmlSchemaComplexType;
            XmlSchemaElement element = schemaObj as XmlSchemaElement;
            XmlSchemaSequence sequence = schemaObj as XmlSchemaSequence;
            XmlSchemaContent content = schemaObj as XmlSchemaContent;
            XmlSchemaChoice choice = schemaObj as XmlSchemaChoice;

            if (simpleType != null)
            {
                return false;
            }
            else if (complexType != null)
            {
                XmlSchemaObject p = complexType.Particle;
                return CheckAndRepair(p, elementsToRemove);
            }
            else if (element != null)
            {
                if (element.RefName.Name == "schema")
                {
                    elementsToRemove.Add(element);
                }
                // ElementSchemaType is filled only once a schema has been compiled, as an imported
                // schema may already be.
                XmlSchemaType st = element.SchemaType != null ? element.SchemaType : element.ElementSchemaType;
                return CheckAndRepair(st, elementsToRemove);
            }
            else if (sequence != null)
            {
                bool retval = false;
                foreach (XmlSchemaObject o in sequence.Items)
                {
                    retval = CheckAndRepair(o, elementsToRemove);
                }

                foreach (XmlSchemaObject o in elementsToRemove)
                {
                    sequence.Items.Remove(o);
                    // The replacement goes to the end of the sequence, so order changes: (a, ref
                    // schema, b) becomes (a, b, inline_schema).
                    sequence.Items.Add(CreateInlineSchemaElement());
                }
                elementsToRemove.Clear();
                return retval;
            }
            else if (content != null)
            {
                bool retval = false;

                if (content is XmlSchemaComplexContentExtension)
                {
                    XmlSchemaComplexContentExtension extension = content as XmlSchemaComplexContentExtension;
                    return CheckAndRepair(extension.Particle, elementsToRemove);

                }
                return retval;
            }
            else if (choice != null)
            {
                bool retval = false;
                foreach (XmlSchemaObject item in choice.Items)
                {
                    retval = CheckAndRepair(item, elementsToRemove);
                }
                return retval;
            }
            return false;
        }

        private XmlSchemaElement CreateInlineSchemaElement()
        {

            // Typed as xs:string so the replaced content is described as plain text.
            XmlSchemaElement element = new XmlSchemaElement() { Name = "inline_schema", SchemaTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS) };

            return element;
        }

        private List<XmlSchemaType> GetDerivedTypes(XmlSchemaElement originalSchemaElement,
                                                    XmlQualifiedName nameOfBaseType, XmlSchemaSet schemaSet)
        {
            List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();

            foreach (DictionaryEntry entry in schemaSet.GlobalTypes)
            {
                if (entry.Value is XmlSchemaType)
                {
                    XmlSchemaType type = entry.Value as XmlSchemaType;
                    if ((type.BaseXmlSchemaType != null) &&
                        (type.BaseXmlSchemaType.QualifiedName.Name == nameOfBaseType.Name) &&
                        (type.BaseXmlSchemaType.QualifiedName.Namespace == nameOfBaseType.Namespace) &&
                        (!derivedTypes.Contains(entry.Value as XmlSchemaType)))
                    {
                        derivedTypes.Add(entry.Value as XmlSchemaType);
                    }
                }
            }

            XmlSchemaType baseType = _schemaSet.GlobalTypes[nameOfBaseType] as XmlSchemaType;
            if (baseType != null)
            {
                derivedTypes.Add(baseType);
            }
            return derivedTypes;
        }

        private List<XmlSchemaType> GetDerivedTypes(XmlQualifiedName nameOfBaseType, XmlSchemaSequence sequence)
        {

            List<XmlSchemaType> derivedTypes = new List<XmlSchemaType>();

            foreach (XmlSchemaObject obj in sequence.Items)
            {

                if (obj is XmlSchemaSimpleType)
                {
                    XmlSchemaSimpleType simpleType = obj as XmlSchemaSimpleType;

                    if ((simpleType.BaseXmlSchemaType != null) &&
                        (simpleType.BaseXmlSchemaType.QualifiedName.Name == nameOfBaseType.Name))
                    {

                        derivedTypes.Add(simpleType.BaseXmlSchemaType);
                    }

                }
                else if (obj is XmlSchemaComplexType)
                {

                    XmlSchemaSequence childSequence = (obj as XmlSchemaComplexType).Particle as XmlSchemaSequence;
                    if (childSequence != null)
                    {
                        derivedTypes.AddRange(GetDerivedTypes(nameOfBaseType, childSequence));
                    }
                }

            }

            return derivedTypes;
        }
        /// <summary>
        /// Same as the overload below with no owning element name.
        /// </summary>
        private XmlSchemaType CreateType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName,
            List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes) where T : XmlSchemaType, new()
        {
            return CreateType<T>(originalType, originalTypeName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, string.Empty);
        }


        /// <summary>
        /// Deep-copies a type into new schema objects. parsedTypes lists the types on the current
        /// copy path so nested copies stop at cycles; elementName is the owning element's name,
        /// used when a lone choice is wrapped. Abstract complex types keep only their content;
        /// other complex types get group, complex or simple content copied, then attributes; other
        /// types go through CreateSimpleType.
        /// </summary>
        private XmlSchemaType CreateType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName,
                                            List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements,
                                            bool isReparsingElement, bool resolveBaseTypes, string elementName) 
            where T: XmlSchemaType, new()
        {
            Boolean canCreateType = true;

            T createdType = default(T);

            // Callers at the top of a copy pass null and get a fresh path list.
            if (parsedTypes == null)
            {

                parsedTypes = new List<XmlSchemaType>();

            }
            if (originalType != null)
            {
                // The type is added before its content is copied; CreateComplexTypeSequenceElement
                // checks this list and skips a type already on the path.
                parsedTypes.Add(originalType);
            }

            if (originalType is XmlSchemaComplexType)
            {

                XmlSchemaComplexType xmlSchemaComplexType = originalType as XmlSchemaComplexType;

                // The complex branch casts the result to XmlSchemaComplexType, so T has to be that
                // type whenever originalType is complex.
                createdType = new T();
                createdType.IsMixed = xmlSchemaComplexType.IsMixed;
                // Abstract types return early: only their content model or group is copied,
                // without attributes and without a name.
                if (xmlSchemaComplexType.IsAbstract)
                {

                    (createdType as XmlSchemaComplexType).IsAbstract = xmlSchemaComplexType.IsAbstract;

                    if (xmlSchemaComplexType.ContentModel != null)
                    {

                        if (xmlSchemaComplexType.ContentModel is XmlSchemaSimpleContent)
                        {
                            (createdType as XmlSchemaComplexType).ContentModel = CreateSimpleContentModel(xmlSchemaComplexType.ContentModel as XmlSchemaSimpleContent);
                        }
                        else
                        {
                            (createdType as XmlSchemaComplexType).ContentModel = (XmlSchemaComplexContent)CreateComplexContent(xmlSchemaComplexType.ContentModel as XmlSchemaComplexContent, new List<XmlSchemaType>(), new List<XmlSchemaElement>(), false, false, elementName);
                        }
                    }
                    else if (xmlSchemaComplexType.Particle != null)
                    {
                        XmlSchemaGroupBase particle = CreateXmlSchemaGroup(originalType, xmlSchemaComplexType.Particle, parsedTypes, parsedElements, resolveBaseTypes);
                        if (particle is XmlSchemaChoice)
                        {

                            (createdType as XmlSchemaComplexType).Particle = CreateItemSeqence(particle);
                        }
                        else
                        {
                            (createdType as XmlSchemaComplexType).Particle = particle;
                        }

                    }

                    return createdType;
                }

                // A complex type named anyType comes back as a simple type copy with a string
                // restriction.
                if (originalType.QualifiedName.Name == AnyType.ANY_TYPE)
                {
                    return CreateSimpleType<XmlSchemaSimpleType>(originalType, originalType.QualifiedName, createdType as XmlSchemaSimpleType);
                }

                // In reparsing mode a type is copied only when every element of its group or
                // compiled content has an inline simple type; otherwise null is returned.
                if (isReparsingElement)
                {

                    if ((xmlSchemaComplexType.Particle as XmlSchemaGroupBase) != null)
                    {
                        foreach (XmlSchemaObject obj in (xmlSchemaComplexType.Particle as XmlSchemaGroupBase).Items)
                        {

                            if (obj is XmlSchemaElement)
                            {

                                if (!((obj as XmlSchemaElement).SchemaType is XmlSchemaSimpleType))
                                {
                                    canCreateType = false;
                                }
                            }
                        }
                    }
                    else if ((xmlSchemaComplexType.ContentModel is XmlSchemaComplexContent) && (xmlSchemaComplexType.ContentTypeParticle is XmlSchemaGroupBase))
                    {
                        foreach (XmlSchemaObject obj in (xmlSchemaComplexType.ContentTypeParticle as XmlSchemaGroupBase).Items)
                        {

                            if (obj is XmlSchemaElement)
                            {

                                if (!((obj as XmlSchemaElement).SchemaType is XmlSchemaSimpleType))
                                {
                                    canCreateType = false;
                                }
                            }
                        }
                    }

                }

                if (!canCreateType)
                {
                    return null;
                }

                // A choice copy is wrapped by CreateItemSeqence into a sequence with one Item
                // element.
                if ((xmlSchemaComplexType.Particle as XmlSchemaGroupBase) != null)
                {
                    XmlSchemaGroupBase createdGroup = CreateXmlSchemaGroup(originalType, xmlSchemaComplexType.Particle, parsedTypes, parsedElements, resolveBaseTypes, elementName);
                    if (createdGroup is XmlSchemaChoice)
                    {
                        (createdType as XmlSchemaComplexType).Particle = CreateItemSeqence(createdGroup);
                    }
                    else
                    {
                        (createdType as XmlSchemaComplexType).Particle = createdGroup;
                    }
                }
                else if (xmlSchemaComplexType.ContentModel is XmlSchemaComplexContent)
                {
                    // Complex content comes back as a sequence when a derivation attribute carried
                    // wsdl:arrayType, and as new complex content otherwise.
                    XmlSchemaObject complexContent = CreateComplexContent(xmlSchemaComplexType.ContentModel as XmlSchemaComplexContent, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes, elementName);
                    if (complexContent is XmlSchemaSequence)
                    {
                        // Only at the top of a copy, when no element list is passed, is a
                        // single-item array sequence wrapped in an element named after its item.
                        if (parsedElements == null)
                        {
                            XmlSchemaSequence sequence = complexContent as XmlSchemaSequence;
                            XmlSchemaSequence mainSequence = new XmlSchemaSequence();
                            XmlSchemaComplexType mainComplexType = new XmlSchemaComplexType();
                            XmlSchemaElement mainElement = new XmlSchemaElement();

                            if (sequence.Items.Count == 1)
                            {

                                XmlSchemaElement item = sequence.Items[0] as XmlSchemaElement;
                                if (item != null)
                                {
                                    // While the output schema is built, the item takes the first
                                    // output part's name plus "1", e.g. part "return" gives
                                    // "return1", unless some output part is named "result".
                                    if (_isOutputProcessing)
                                    {
                                        var addNumberToResultMp = true;
                                        foreach (MessagePart mp in _currentOutputMessageParts)
                                        {
                                            if (mp.Name == "result")
                                            {
                                                addNumberToResultMp = false;
                                            }
                                        }
                                        if (addNumberToResultMp)
                                            item.Name = _currentOutputMessageParts[0].Name + "1";
                                    }
                                    mainElement.Name = item.Name;
                                    mainComplexType.Particle = sequence;
                                    mainElement.SchemaType = mainComplexType;
                                    mainSequence.Items.Add(mainElement);
                                    (createdType as XmlSchemaComplexType).Particle = mainSequence;
                                }
                            }
                        }
                        else
                        {
                            (createdType as XmlSchemaComplexType).Particle = complexContent as XmlSchemaSequence;
                        }

                    }
                    else if (complexContent is XmlSchemaComplexContent)
                    {
                        // Copied complex content is kept only when it holds a derivation.
                        if ((complexContent as XmlSchemaComplexContent).Content != null)
                        {
                            (createdType as XmlSchemaComplexType).ContentModel = complexContent as XmlSchemaComplexContent;
                        }
                    }
                }
                else
                {

                    // Simple content is rebuilt as an extension by CreateSimpleContentModel.
                    if (xmlSchemaComplexType.ContentModel is XmlSchemaSimpleContent)
                    {
                        (createdType as XmlSchemaComplexType).ContentModel = CreateSimpleContentModel((xmlSchemaComplexType.ContentModel as XmlSchemaSimpleContent));
                    }

                    if (xmlSchemaComplexType.QualifiedName == AnyTypeQualifiedName)
                    {
                        XmlSchemaHelper.MarkAnyType(createdType);
                    }
                }

                // Attributes are recreated after the content, because where they go depends on
                // whether a content model was set.
                XmlSchemaObjectCollection attributes = RecreateAttributes(originalType as XmlSchemaComplexType);

                XmlSchemaComplexType complextype = createdType as XmlSchemaComplexType;

                if (complextype != null)
                {

                    // Without a content model the attributes go on the type; with one they go on
                    // its extension, and a restriction copy receives none.
                    if (complextype.ContentModel == null)
                    {
                        foreach (XmlSchemaObject obj in attributes)
                        {
                            complextype.Attributes.Add(obj);
                        }
                    }
                    else
                    {
                        XmlSchemaContent xmlSchemaContent = complextype.ContentModel.Content;
                        XmlSchemaComplexContentExtension extension = complextype.ContentModel.Content as XmlSchemaComplexContentExtension;
                        if (extension != null)
                        {
                            foreach (XmlSchemaObject obj in attributes)
                            {
                                extension.Attributes.Add(obj);
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-complex or null originals become simple type copies.
                createdType = CreateSimpleType<T>(originalType, originalTypeName, createdType);
            }

            // The copy takes the original's qualified local name, so global types keep their names
            // while anonymous ones stay unnamed.
            if ((originalType != null) && (!originalType.QualifiedName.IsEmpty))
            {
                XmlSchemaHelper.SetTypeName(createdType, originalType.QualifiedName.Name);
            }

            return createdType;
        }

        /// <summary>
        /// A choice becomes a sequence holding one element "Item" whose anonymous complex type
        /// contains the choice; other groups pass through unchanged.
        /// </summary>
        private XmlSchemaParticle CreateItemSeqence(XmlSchemaGroupBase createdGroup)
        {
            if (createdGroup is XmlSchemaChoice)
            {
                XmlSchemaSequence seq = new XmlSchemaSequence();
                XmlSchemaElement element = new XmlSchemaElement();
                element.Name = "Item";
                element.SchemaType = new XmlSchemaComplexType() { Particle = createdGroup };
                seq.Items.Add(element);
                return seq;
            }
            return createdGroup;
        }

        /// <summary>
        /// Copies the type's own attributes, then those of its complex content extension or
        /// restriction, flattening attribute groups; null is returned only for a null type.
        /// </summary>
        private XmlSchemaObjectCollection RecreateAttributes(XmlSchemaComplexType originalType)
        {

            XmlSchemaObjectCollection createdObj = new XmlSchemaObjectCollection();

            if (originalType == null)
            {

                return null;

            }

            foreach (XmlSchemaObject xso in originalType.Attributes)
            {
                XmlSchemaObject obj = RecreateAttribute(xso);

                AddAttributes(createdObj, obj);
            }

            if (originalType.ContentModel != null)
            {
                XmlSchemaComplexContentExtension extension = originalType.ContentModel.Content as XmlSchemaComplexContentExtension;
                XmlSchemaComplexContentRestriction restriction = originalType.ContentModel.Content as XmlSchemaComplexContentRestriction;

                XmlSchemaObjectCollection attributesToBeAdded = null;
                if (extension != null)
                {
                    attributesToBeAdded = extension.Attributes;
                }
                else if (restriction != null)
                {
                    attributesToBeAdded = restriction.Attributes;
                }

                if (attributesToBeAdded != null)
                {
                    foreach (XmlSchemaObject xso in attributesToBeAdded)
                    {
                        XmlSchemaObject obj = RecreateAttribute(xso);

                        AddAttributes(createdObj, obj);
                    }

                }
            }

            return createdObj;
        }

        /// <summary>
        /// Copies one attribute, attribute group or group reference. A group reference is resolved
        /// through GetGroupByName and copied as a group, which AddAttributes later flattens; an
        /// unresolved reference gives null.
        /// </summary>
        private XmlSchemaObject RecreateAttribute(XmlSchemaObject original)
        {
            XmlSchemaObject newObj = null;

            XmlSchemaAttribute origAttribute = original as XmlSchemaAttribute;
            XmlSchemaAttributeGroup origGroup = original as XmlSchemaAttributeGroup;
            XmlSchemaAttributeGroupRef origGroupRef = original as XmlSchemaAttributeGroupRef;

            if (origAttribute != null)
            {
                newObj = new XmlSchemaAttribute();
                XmlSchemaAttribute newAttribute = newObj as XmlSchemaAttribute;

                newAttribute.Name = origAttribute.Name;

                // When the compiled name lies under the W3C namespace prefix tested here, as for
                // xml:lang, the local name is used and the "xs" prefix is declared on the copy.
                if (origAttribute.QualifiedName.Namespace.StartsWith("http://www.w3.org/"))
                {
                    newAttribute.Namespaces.Add("xs", DEFAULT_SCHEMA_NS);
                    newAttribute.Name = origAttribute.QualifiedName.Name;
                }
                else if (origAttribute.RefName.Namespace.StartsWith("http://www.w3.org/"))
                {
                    newAttribute.RefName = origAttribute.RefName;
                }

                XmlSchemaType type = origAttribute.SchemaType;
                if (type == null)
                {
                    type = origAttribute.AttributeSchemaType;
                }

                // The known type, else the attribute's type name, decides: an xs type is kept by
                // name, another is copied inline. A reference keeps no known type of its own.
                XmlQualifiedName typeName = type == null ? origAttribute.SchemaTypeName : type.QualifiedName;
                // A reference with a known type gets no type here, since an attribute using ref
                // may not also declare a type.
                if (type == null || newAttribute.RefName.IsEmpty)
                {

                    if (typeName.Namespace == DEFAULT_SCHEMA_NS)
                    {
                        newAttribute.SchemaTypeName = typeName;
                    }
                    else
                    {
                        // With type null, the copy is made from the attribute's type name.
                        newAttribute.SchemaType =
                            CreateType<XmlSchemaSimpleType>(type, origAttribute.SchemaTypeName, null, null, false, false) as
                            XmlSchemaSimpleType;
                        // A type defined inside an attribute must be anonymous, so the copied name
                        // is cleared.
                        newAttribute.SchemaType.Name = null;
                    }
                }

                // The use setting (optional, required or prohibited) is carried over.
                newAttribute.Use = origAttribute.Use;

                // A new attribute's QualifiedName stays empty until compiled, so in effect copies
                // left with neither name nor ref are dropped.
                if (String.IsNullOrEmpty(newAttribute.Name) && newAttribute.QualifiedName == XmlQualifiedName.Empty && newAttribute.RefName == XmlQualifiedName.Empty)
                {
                    newObj = null;
                }

            }
            else if (origGroup != null)
            {

                newObj = new XmlSchemaAttributeGroup();

                XmlSchemaAttributeGroup newGroup = newObj as XmlSchemaAttributeGroup;

                newGroup.Name = origGroup.Name;

                foreach (
                    XmlSchemaObject orgSchemaObject in origGroup.Attributes)
                {

                    // Members are recreated one by one; nested groups are flattened into this
                    // group's list by AddAttributes.
                    AddAttributes(newGroup.Attributes, RecreateAttribute(orgSchemaObject));
                }


            }
            else if (origGroupRef != null)
            {

                XmlSchemaAttributeGroup group = GetGroupByName(origGroupRef.RefName);

                if (group != null)
                {
                    newObj = RecreateAttribute(group);
                }
            }

            return newObj;
        }

        /// <summary>
        /// Looks through the set's global tables, then each schema's attribute group table in set
        /// order; the first schema defining the name wins, and null means not found.
        /// </summary>
        private XmlSchemaAttributeGroup GetGroupByName(XmlQualifiedName qualifiedName)
        {

            XmlSchemaAttributeGroup group = _schemaSet.GlobalAttributes[qualifiedName] as XmlSchemaAttributeGroup;

            if (group == null)
            {
                group = _schemaSet.GlobalTypes[qualifiedName] as XmlSchemaAttributeGroup;
            }

            if (group == null)
            {
                group = _schemaSet.GlobalElements[qualifiedName] as XmlSchemaAttributeGroup;
            }

            // Attribute groups are held only in the attribute group table of their schema.
            if (group == null)
            {
                foreach (XmlSchema schema in _schemaSet.Schemas())
                {
                    group = schema.AttributeGroups[qualifiedName] as XmlSchemaAttributeGroup;
                    if (group != null)
                    {
                        break;
                    }
                }
            }

            return group;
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
        /// Copies complex content. The base type name keeps its namespace when it is XML Schema or,
        /// for restrictions, encoding; other bases move into the target namespace. A wsdl:arrayType
        /// attribute on a derivation's attribute ends the copy early and returns a sequence
        /// describing the array item instead of content.
        /// </summary>
        private XmlSchemaObject CreateComplexContent(XmlSchemaComplexContent content, List<XmlSchemaType> parsedTypes, List<XmlSchemaElement> parsedElements, bool isReparsingElement, bool resolveBaseTypes, String elementName)
        {

            XmlSchemaComplexContent newContent = new XmlSchemaComplexContent();

            XmlSchemaComplexContentRestriction restriction = content.Content as XmlSchemaComplexContentRestriction;
            XmlSchemaComplexContentExtension extension = content.Content as XmlSchemaComplexContentExtension;

            if (restriction != null)
            {

                XmlSchemaComplexContentRestriction complexContentRestriction =
                    new XmlSchemaComplexContentRestriction();
                XmlSchemaComplexContentExtension complexContentExtension = new XmlSchemaComplexContentExtension();
                XmlSchemaGroupBase group = restriction.Particle as XmlSchemaGroupBase;

                // Encoding-based restrictions later need the encoding import in the generated
                // schema.
                if (restriction.BaseTypeName.Namespace == ENCODING_NS)
                {
                    _encodingMustBeAdded = true;
                }

                if (restriction.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                {

                    complexContentRestriction.BaseTypeName = new XmlQualifiedName(restriction.BaseTypeName.Name, DEFAULT_SCHEMA_NS);

                }
                else if (restriction.BaseTypeName.Namespace == ENCODING_NS)
                {
                    complexContentRestriction.BaseTypeName = new XmlQualifiedName(restriction.BaseTypeName.Name, ENCODING_NS);
                }
                else
                {
                    // Unlike extensions, restrictions do not record the moved base name in
                    // _baseTypesToAdd.
                    complexContentRestriction.BaseTypeName = new XmlQualifiedName(restriction.BaseTypeName.Name, ALLADOR_NAMESPACE);
                }

                // Recreate attributes if defined
                foreach (XmlSchemaObject attribute in restriction.Attributes)
                {
                    XmlSchemaAttribute origAttribute = attribute as XmlSchemaAttribute;

                    if (origAttribute != null)
                    {
                        XmlSchemaAttribute newAttribute = new XmlSchemaAttribute();

                        newAttribute.Name = origAttribute.Name;
                        newAttribute.DefaultValue = origAttribute.DefaultValue;
                        newAttribute.FixedValue = origAttribute.FixedValue;

                        if (origAttribute.UnhandledAttributes != null)
                        {
                            List<XmlAttribute> attributes = new List<XmlAttribute>();
                            foreach (XmlAttribute orgAttr in origAttribute.UnhandledAttributes)
                            {
                                // The name is compared lowercased, so "WSDL:arrayType" matches as
                                // well, but a different prefix does not.
                                if (orgAttr.Name.ToLower() == "wsdl:arraytype")
                                {

                                    // E.g. value "tns:Order[]" yields local name "Order" with the
                                    // text "tns" as namespace; see NormalizeArrayTypeName.
                                    XmlQualifiedName arrayName = NormalizeArrayTypeName(orgAttr.Value);

                                    XmlSchemaType type = _schemaSet.GlobalTypes[arrayName] as XmlSchemaType;

                                    if (type != null)
                                    {
                                        XmlSchemaType lightType = null;
                                        if (type is XmlSchemaSimpleType)
                                        {

                                            // The array's item type is copied along the current
                                            // path lists.
                                            lightType = CreateType<XmlSchemaSimpleType>(type, type.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes);
                                        }
                                        else if (type is XmlSchemaComplexType)
                                        {
                                            lightType = CreateType<XmlSchemaComplexType>(type, type.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes);
                                        }

                                        XmlSchemaSequence sequence = new XmlSchemaSequence();
                                        // The element is named after the item type, using the
                                        // local part of its qualified name when the type has no
                                        // name of its own.
                                        XmlSchemaElement element = new XmlSchemaElement()
                                                                                                 {
                                                                                                     Name =
                                                                                                         type.
                                                                                                         Name ==
                                                                                                         null
                                                                                                         ? type.
                                                                                                               QualifiedName
                                                                                                               .
                                                                                                               Name
                                                                                                         : type.
                                                                                                               Name
                                                                                                 };

                                        // If the name of the group ref is anyType we have to mark it as such
                                        if (type.QualifiedName.Name == AnyType.ANY_TYPE)
                                        {
                                            element.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                                            XmlSchemaHelper.MarkAnyType(element);
                                        }
                                        else
                                        {
                                            element.SchemaType = lightType;
                                        }

                                        if (element.SchemaType != null)
                                        {
                                            // The inline copy must be anonymous.
                                            element.SchemaType.Name = null;
                                        }
                                        sequence.Items.Add(element);

                                        // make array sequence
                                        if (ParentIsOperation(parsedTypes) && type != null)
                                        {

                                            // When the array type is the outermost type of this
                                            // copy, the sequence is wrapped once more by
                                            // CreateSubSequence in an element named after the item
                                            // type.
                                            return CreateSubSequence(type, sequence);
                                        }
                                        else
                                        {
                                            return sequence;
                                        }
                                    }
                                    else
                                    {
                                        // When no global type matches, a single element named
                                        // after the item refers to the normalised name as it
                                        // stands.
                                        XmlSchemaSequence array = new XmlSchemaSequence();
                                        XmlSchemaElement arrayElement = new XmlSchemaElement()
                                        {
                                            Name = arrayName.Name
                                        };
                                        arrayElement.SchemaTypeName = arrayName;
                                        array.Items.Add(arrayElement);

                                        if (ParentIsOperation(parsedTypes) && type != null)
                                        {

                                            return CreateSubSequence(type, array);
                                        }
                                        else
                                        {
                                            return array;
                                        }
                                    }
                                }
                                else
                                {

                                    XmlDocument doc = new XmlDocument();
                                    XmlAttribute attr = doc.CreateAttribute(orgAttr.Name);
                                    attr.Value = orgAttr.Value;
                                    attributes.Add(attr);

                                }
                            }

                            newAttribute.UnhandledAttributes = attributes.ToArray();
                        }

                    }




                }
                // Apart from the array case, the copied restriction carries only its mapped base
                // name; its particle is not copied.
                newContent.Content = complexContentRestriction;
            }
            else if (extension != null)
            {

                XmlSchemaComplexContentExtension complexContentExtension = new XmlSchemaComplexContentExtension();
                XmlSchemaGroupBase group = extension.Particle as XmlSchemaGroupBase;

                if (group != null)
                {
                    // The extension's group is copied with the new extension as owner; base type
                    // expansion in CreateXmlSchemaGroup needs a complex type owner, so it does not
                    // apply here.
                    XmlSchemaGroupBase createdGroup = CreateXmlSchemaGroup(complexContentExtension, group, parsedTypes, parsedElements, resolveBaseTypes, elementName);
                    if (createdGroup is XmlSchemaChoice)
                    {
                        complexContentExtension.Particle = CreateItemSeqence(createdGroup);
                    }
                    else
                    {
                        complexContentExtension.Particle = createdGroup;

                    }
                }


                if (extension.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                {

                    complexContentExtension.BaseTypeName = new XmlQualifiedName(extension.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                }
                else
                {

                    // Non-XML Schema bases, encoding ones included, move into the target namespace
                    // and are recorded so AddDerivedTypes puts the base type's copy into the
                    // generated schema.
                    complexContentExtension.BaseTypeName = new XmlQualifiedName(extension.BaseTypeName.Name, ALLADOR_NAMESPACE);
                    if (!_baseTypesToAdd.Contains(complexContentExtension.BaseTypeName))
                    {
                        _baseTypesToAdd.Add(complexContentExtension.BaseTypeName);
                    }
                }

                // Recreate attributes if defined
                foreach (XmlSchemaObject attribute in extension.Attributes)
                {
                    XmlSchemaAttribute origAttribute = attribute as XmlSchemaAttribute;

                    if (origAttribute != null)
                    {
                        XmlSchemaAttribute newAttribute = new XmlSchemaAttribute();

                        newAttribute.Name = origAttribute.Name;
                        newAttribute.DefaultValue = origAttribute.DefaultValue;
                        newAttribute.FixedValue = origAttribute.FixedValue;

                        if (origAttribute.UnhandledAttributes != null)
                        {
                            List<XmlAttribute> attributes = new List<XmlAttribute>();
                            foreach (XmlAttribute orgAttr in origAttribute.UnhandledAttributes)
                            {
                                if (orgAttr.Name.ToLower() == "wsdl:arraytype")
                                {

                                    // Same array handling as for restrictions; the extension copy
                                    // is discarded when an array sequence is returned.
                                    XmlQualifiedName arrayName = NormalizeArrayTypeName(orgAttr.Value);

                                    XmlSchemaType type = _schemaSet.GlobalTypes[arrayName] as XmlSchemaType;

                                    if (type != null)
                                    {
                                        XmlSchemaType lightType = null;
                                        if (type is XmlSchemaSimpleType)
                                        {

                                            lightType = CreateType<XmlSchemaSimpleType>(type, type.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes);
                                        }
                                        else if (type is XmlSchemaComplexType)
                                        {
                                            lightType = CreateType<XmlSchemaComplexType>(type, type.QualifiedName, parsedTypes, parsedElements, isReparsingElement, resolveBaseTypes);
                                        }

                                        XmlSchemaSequence sequence = new XmlSchemaSequence();
                                        XmlSchemaElement element = new XmlSchemaElement()
                                        {
                                            Name =
                                                type.
                                                    Name ==
                                                null
                                                    ? type.
                                                          QualifiedName
                                                          .
                                                          Name
                                                    : type.
                                                          Name
                                        };

                                        // If the name of the group ref is anyType we have to mark it as such
                                        if (type.QualifiedName.Name == AnyType.ANY_TYPE)
                                        {
                                            element.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                                            XmlSchemaHelper.MarkAnyType(element);
                                        }
                                        else
                                        {
                                            element.SchemaType = lightType;
                                        }

                                        if (element.SchemaType != null)
                                        {
                                            element.SchemaType.Name = null;
                                        }
                                        sequence.Items.Add(element);

                                        // make array sequence
                                        if (ParentIsOperation(parsedTypes) && type != null)
                                        {

                                            return CreateSubSequence(type, sequence);
                                        }
                                        else
                                        {
                                            return sequence;
                                        }
                                    }
                                    else
                                    {
                                        XmlSchemaSequence array = new XmlSchemaSequence();
                                        XmlSchemaElement arrayElement = new XmlSchemaElement()
                                        {
                                            Name = arrayName.Name
                                        };
                                        arrayElement.SchemaTypeName = arrayName;
                                        array.Items.Add(arrayElement);

                                        if (ParentIsOperation(parsedTypes) && type != null)
                                        {

                                            return CreateSubSequence(type, array);
                                        }
                                        else
                                        {
                                            return array;
                                        }
                                    }
                                }
                                else
                                {
                                    XmlDocument doc = new XmlDocument();
                                    XmlAttribute attr = doc.CreateAttribute(orgAttr.Name);
                                    attr.Value = orgAttr.Value;
                                    attributes.Add(attr);

                                }
                            }

                            newAttribute.UnhandledAttributes = attributes.ToArray();
                        }

                    }
                }
                newContent.Content = complexContentExtension;
            }

            return newContent;
        }



        /// <summary>
        /// Example: type Order with sequence (Order) gives a sequence holding element Order, whose
        /// anonymous complex type contains the given sequence.
        /// </summary>
        private static XmlSchemaSequence CreateSubSequence(XmlSchemaType type, XmlSchemaSequence sequence)
        {
            XmlSchemaSequence mainSequence = new XmlSchemaSequence();
            XmlSchemaComplexType mainComplexType = new XmlSchemaComplexType();
            mainComplexType.Particle = sequence;
            XmlSchemaElement mainElement = new XmlSchemaElement();
            mainElement.Name = type.Name == null ? type.QualifiedName.Name : type.Name;
            mainElement.SchemaType = mainComplexType;
            mainSequence.Items.Add(mainElement);
            return mainSequence;
        }

        /// <summary>
        /// True when at most one type is on the copy path, i.e. the type being copied is the
        /// outermost one of this copy.
        /// </summary>
        private bool ParentIsOperation(List<XmlSchemaType> parsedTypes)
        {
            return parsedTypes.Count < 2;
        }

        /// <summary>
        /// Splits a wsdl:arrayType value into local name and the text before the last colon, used
        /// as namespace without resolving the prefix. One trailing "[]" is removed: "tns:Order[]"
        /// gives ("Order", "tns"), "a:b:Order" gives ("Order", "a:b"), "Order" gives ("Order", ""),
        /// and "tns:Order[][]" keeps "Order[]".
        /// </summary>
        private XmlQualifiedName NormalizeArrayTypeName(string value)
        {

            string preFix = string.Empty;

            string typeName = string.Empty;

            string tempvalue = value;

            if (value.EndsWith("[]"))
            {
                tempvalue = value.Substring(0, value.Length - 2);
            }

            string[] splitted = tempvalue.Split(new char[] { ':' });
            for (int i = 0; i < splitted.Length - 1; i++)
            {
                preFix += splitted[i];
                preFix += ":";

            }

            if (preFix.Length > 0)
            {
                preFix = preFix.Substring(0, preFix.Length - 1);
            }

            return new XmlQualifiedName(splitted[splitted.Length - 1], preFix);
        }

        /// <summary>
        /// Rebuilds simple content as an extension. Attributes keep an XML Schema type name or fall
        /// back to xs:string; the base type keeps its XML Schema name or moves into the target
        /// namespace and is recorded for AddDerivedTypes. Simple content defined by restriction
        /// gives an extension with no base and no attributes.
        /// </summary>
        private XmlSchemaSimpleContent CreateSimpleContentModel(XmlSchemaSimpleContent contentModel)
        {
            // skapa enkel typ med new

            XmlSchemaSimpleContent newSchemaSimpleContent = new XmlSchemaSimpleContent();

            XmlSchemaSimpleContentExtension extension = new XmlSchemaSimpleContentExtension();

            XmlSchemaSimpleContentExtension oldExtension = contentModel.Content as XmlSchemaSimpleContentExtension;
            if (oldExtension != null)
            {
                foreach (XmlSchemaObject attribute in oldExtension.Attributes)
                {

                    XmlSchemaAttribute schemaAttribute = attribute as XmlSchemaAttribute;
                    XmlSchemaAttributeGroupRef groupRef = attribute as XmlSchemaAttributeGroupRef;
                    if (schemaAttribute != null)
                    {
                        bool isNameSpaceXml = schemaAttribute.Name == "lang";

                        XmlSchemaAttribute newAttribute = new XmlSchemaAttribute() { Name = schemaAttribute.Name };

                        if (schemaAttribute.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
                        {
                            newAttribute.SchemaTypeName = new XmlQualifiedName(schemaAttribute.SchemaTypeName.Name, DEFAULT_SCHEMA_NS);
                        }
                        else
                        {
                            // E.g. an attribute typed tns:Code is typed xs:string in the copy.
                            newAttribute.SchemaTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                        }
                        extension.Attributes.Add(newAttribute);
                    }
                    else if (groupRef != null)
                    {

                        XmlSchemaAttributeGroupRef newGroupRef = new XmlSchemaAttributeGroupRef();

                        if (groupRef.RefName.Namespace == DEFAULT_SCHEMA_NS)
                        {
                            newGroupRef.RefName = new XmlQualifiedName(groupRef.RefName.Name, DEFAULT_SCHEMA_NS);
                        }
                        else if (groupRef.RefName.Namespace == ENCODING_NS)
                        {
                            newGroupRef.RefName = new XmlQualifiedName(groupRef.RefName.Name, ENCODING_NS);
                        }
                        else
                        {
                            newGroupRef.RefName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                        }

                        extension.Attributes.Add(newGroupRef);

                    }

                }

                if (oldExtension.BaseTypeName.Namespace == DEFAULT_SCHEMA_NS)
                {

                    extension.BaseTypeName = new XmlQualifiedName(oldExtension.BaseTypeName.Name, DEFAULT_SCHEMA_NS);
                }
                else
                {

                    extension.BaseTypeName = new XmlQualifiedName(oldExtension.BaseTypeName.Name, ALLADOR_NAMESPACE);
                    if (!_baseTypesToAdd.Contains(extension.BaseTypeName))
                    {
                        _baseTypesToAdd.Add(extension.BaseTypeName);
                    }
                }
            }
            newSchemaSimpleContent.Content = extension;
            return newSchemaSimpleContent;
        }

        /// <summary>
        /// Copies a simple type, or builds a simple type named after a type name when no type
        /// object exists. The createdType argument is replaced, not used. Content comes from the
        /// base type's content through CreateContent, and a copy left without content gets a
        /// restriction of xs:string. The names any and anySimpleType mark the copy as any-type.
        /// </summary>
        private T CreateSimpleType<T>(XmlSchemaType originalType, XmlQualifiedName originalTypeName, T createdType) where T: XmlSchemaType, new()
        {

            createdType = new T();
            if (originalType != null)
            {

                if ((originalType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS || originalType.QualifiedName.Namespace == ENCODING_NS) && originalType.QualifiedName.Name != "anyType")
                {
                    // This is the case when the type is i.e xs:string or another primitive type
                    // The simpleType is an element of itself.
                    // Do not create new because i.e RootSimpleType cannot be extended for instance
                    return (T)((XmlSchemaType)originalType);
                }

                // The type's own name wins; anonymous types take the given type name.
                if (!String.IsNullOrEmpty(originalType.Name))
                {
                    createdType.Name = originalType.Name;
                }
                else
                {
                    createdType.Name = originalTypeName.Name;
                }

                // The annotation object is shared with the original rather than duplicated.
                createdType.Annotation = originalType.Annotation;

                if ((originalType is XmlSchemaSimpleType) && ((originalType as XmlSchemaSimpleType).BaseXmlSchemaType != null))
                {
                    (createdType as XmlSchemaSimpleType).Content = CreateContent(((originalType as XmlSchemaSimpleType).BaseXmlSchemaType as XmlSchemaSimpleType).Content);
                }
            }
            else if (!String.IsNullOrEmpty(originalTypeName.Name))
            {

                createdType.Name = originalTypeName.Name;
            }

            // An empty name is turned into null so no empty name is set on the type.
            if (string.IsNullOrEmpty(createdType.Name))
            {
                createdType.Name = null;
            }

            XmlSchemaSimpleType simpleType = createdType as XmlSchemaSimpleType;

            // This cast requires T to be XmlSchemaSimpleType; another kind would give null here.
            if (simpleType.Content == null)
            {

                XmlSchemaSimpleTypeRestriction restriction = new XmlSchemaSimpleTypeRestriction();

                restriction.BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);

                simpleType.Content = restriction;

            }

            if (createdType.Name == "any" || createdType.Name == "anySimpleType")
            {
                XmlSchemaHelper.MarkAnyType(createdType);
            }

            return createdType;
        }

        /// <summary>
        /// Restriction, union and list contents are reused as the same objects; a restriction of
        /// anySimpleType, and any other or null content, becomes a fresh restriction of xs:string
        /// without facets.
        /// </summary>
        private XmlSchemaSimpleTypeContent CreateContent(XmlSchemaSimpleTypeContent xmlSchemaSimpleTypeContent)
        {

            XmlSchemaSimpleTypeContent newConent = null;
            XmlSchemaSimpleTypeRestriction restriction =
                xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeRestriction;
            XmlSchemaSimpleTypeUnion union = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeUnion;
            XmlSchemaSimpleTypeList list = xmlSchemaSimpleTypeContent as XmlSchemaSimpleTypeList;


            if (restriction != null)
            {
                if (restriction.BaseTypeName.Name != AnyType.ANY_SIMPLE_TYPE)
                {
                    newConent = restriction;
                }
                else
                {

                    newConent = new XmlSchemaSimpleTypeRestriction();

                    XmlSchemaSimpleTypeRestriction newRestriction = newConent as XmlSchemaSimpleTypeRestriction;

                    foreach (XmlSchemaObject xso in restriction.Facets)
                    {
                    }

                    newRestriction.BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);
                }
            }
            else if (union != null)
            {
                newConent = union;
            }
            else if (list != null)
            {

                newConent = list;
            }
            else
            {
                newConent = new XmlSchemaSimpleTypeRestriction();

                XmlSchemaSimpleTypeRestriction newRestriction = newConent as XmlSchemaSimpleTypeRestriction;

                newRestriction.BaseTypeName = new XmlQualifiedName("string", DEFAULT_SCHEMA_NS);

            }


            return newConent;
        }

        /// <summary>
        /// Same as the overload below with no owning element name.
        /// </summary>
        private XmlSchemaGroupBase CreateXmlSchemaGroup(XmlSchemaObject originalObject, XmlSchemaParticle particle, List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, bool resolveBaseType)
        {
            return CreateXmlSchemaGroup(originalObject, particle, parsedNames, parsedElements, resolveBaseType, string.Empty);
        }

        /// <summary>
        /// Copies a sequence, choice or all group item by item into a new group of the same kind.
        /// Elements are copied by name and occurrence, with their types copied, referred to by name
        /// or wrapped as arrays; anyType elements and any items are marked; choices are copied
        /// option by option. With resolveBaseType and a complex owner derived by complex content,
        /// base type items come first. Element names already present are skipped.
        /// </summary>
        private XmlSchemaGroupBase CreateXmlSchemaGroup(XmlSchemaObject originalObject, XmlSchemaParticle particle, List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, bool resolveBaseType, string elementName)
        {
            XmlSchemaGroupBase originalGroupType = particle as XmlSchemaGroupBase;
            // Non-group particles, and a null particle, give null.
            if (originalGroupType == null)
            {
                return null;
            }

            XmlSchemaGroupBase createdGroupType = CreateGroupBaseOnOriginalGroupType(particle);
            XmlSchemaGroupBase baseParticle = null;

            // The base type is copied with resolution still on, so items of bases further up are
            // included; the derivation's own particle is then copied with resolution off and
            // appended.
            if (resolveBaseType)
            {
                XmlSchemaComplexType lOriginalObject = originalObject as XmlSchemaComplexType;

                if (lOriginalObject != null && lOriginalObject.ContentModel != null)
                {

                    XmlSchemaComplexContentRestriction restriction =
                        lOriginalObject.ContentModel.Content as XmlSchemaComplexContentRestriction;
                    XmlSchemaComplexContentExtension extension =
                        lOriginalObject.ContentModel.Content as XmlSchemaComplexContentExtension;
                    XmlSchemaType baseType = null;
                    if (restriction != null)
                    {
                        baseType = _schemaSet.GlobalTypes[restriction.BaseTypeName] as XmlSchemaType;
                        baseParticle = restriction.Particle as XmlSchemaGroupBase;
                    }
                    else if (extension != null)
                    {
                        baseType = _schemaSet.GlobalTypes[extension.BaseTypeName] as XmlSchemaType;
                        baseParticle = extension.Particle as XmlSchemaGroupBase;
                    }

                    if (baseType is XmlSchemaComplexType)
                    {
                        XmlSchemaComplexType complexType = 
                            CreateType<XmlSchemaComplexType>(baseType, baseType.QualifiedName, 
                            parsedNames, parsedElements, false, resolveBaseType) as XmlSchemaComplexType;
                        XmlSchemaGroupBase baseGroup = complexType.Particle as XmlSchemaGroupBase;

                        if (baseGroup != null)
                        {
                            foreach (XmlSchemaObject o in baseGroup.Items)
                            {
                                createdGroupType.Items.Add(o);
                            }
                        }

                        if (baseParticle != null)
                        {
                            foreach (XmlSchemaObject o in CreateXmlSchemaGroup(baseType, baseParticle, parsedNames,
                                                                               parsedElements, false).Items)
                            {
                                createdGroupType.Items.Add(o);
                            }
                        }
                    }


                }
            }

            foreach (XmlSchemaObject item in originalGroupType.Items)
            {
                if (parsedElements != null)
                {
                    // Marks the element list length before each item so ClearAddedElements can
                    // later remove what nested copies add.
                    _nextElementItemIndex = parsedElements.Count;

                }
                // Beware - this works, but if we cant find a proper way to parse schemas
                // where soap lite is used this might create some problems

                if (item is XmlSchemaAny)
                {
                    // Only an unconstrained any is created; namespace and occurrence settings of
                    // the original are not copied.
                    XmlSchemaAny any = new XmlSchemaAny();
                    XmlSchemaHelper.MarkAnyType(any);
                    createdGroupType.Items.Add(any);
                }

                if (IsAnyTypeElement(item))
                {

                    // anyType elements keep occurrence and nillable settings and are added without
                    // the duplicate name check.
                    XmlSchemaElement originalElement = item as XmlSchemaElement;

                    XmlSchemaElement createdElement = new XmlSchemaElement();

                    createdElement.Name = originalElement.Name;
                    createdElement.MinOccurs = originalElement.MinOccurs;
                    createdElement.MaxOccurs = originalElement.MaxOccurs;
                    createdElement.IsNillable = originalElement.IsNillable;
                    createdElement.SchemaTypeName = new XmlQualifiedName(AnyType.ANY_TYPE, DEFAULT_SCHEMA_NS);
                    XmlSchemaHelper.MarkAnyType(createdElement);
                    createdGroupType.Items.Add(createdElement);


                }
                else if (item is XmlSchemaElement)
                {

                    XmlSchemaElement originalElement = item as XmlSchemaElement;
                    XmlSchemaElement createdElement = new XmlSchemaElement();

                    // SetName also writes the compiled type onto the source element as inline
                    // type, which the branches below rely on.
                    SetName(originalElement, createdElement, parsedElements);
                    createdElement.MinOccurs = originalElement.MinOccurs;
                    createdElement.MaxOccurs = originalElement.MaxOccurs;

                    if (parsedElements == null)
                    {
                        parsedElements = new List<XmlSchemaElement>();
                    }
                    parsedElements.Add(createdElement);

                    // A reference is replaced by the referenced global element; occurrence
                    // settings were already taken from the reference above.
                    originalElement = ReplaceReferencedElement(originalElement);


                    if (originalObject is XmlSchemaType)
                    {
                        XmlSchemaType type = originalObject as XmlSchemaType;
                        if (type.BaseXmlSchemaType != null)
                        {
                            if (_baseTypeNames.Contains(type.BaseXmlSchemaType.QualifiedName))
                            {

                                List<XmlQualifiedName> baseElements = GetBaseElements(type.BaseXmlSchemaType.QualifiedName);

                                if (baseElements.Contains(originalElement.QualifiedName))
                                {
                                    // The item is the same item as its base type. Do not add to avoid double items in the list
                                    continue;
                                }
                            }
                        }
                    }

                    // The array kind decides whether the element is wrapped; recursion found by
                    // HasParent and base type status decide whether it is only referred to by
                    // name.
                    ArrayType isArrayType = IsArrayType(originalElement);

                    bool isNotParentOfItself = !HasParent(_currentOperationSchemaObject as XmlSchemaElement, originalElement, 0, new List<XmlQualifiedName>());
                    bool isBaseType = _baseTypeNames.Contains(originalElement.SchemaTypeName);

                    // Base-typed elements are referred to by name in the target namespace when
                    // they are not arrays, or when they are per-element arrays that contain
                    // themselves.
                    if ((isBaseType && isArrayType == ArrayType.None) || (isBaseType && isArrayType == ArrayType.PerElement && !isNotParentOfItself))
                    {

                        createdElement.SchemaTypeName = new XmlQualifiedName(originalElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);

                        if (originalElement.Annotation != null)
                        {
                            createdElement.Annotation = (item as XmlSchemaElement).Annotation;
                        }

                        // The first element of a name wins; later ones with the same name are
                        // dropped.
                        if (!Contains(createdGroupType, createdElement))
                        {
                            createdGroupType.Items.Add(createdElement);

                        }
                    }
                    else
                    {

                        if (originalElement.Annotation != null && isArrayType == ArrayType.None)
                        {
                            createdElement.Annotation = (item as XmlSchemaElement).Annotation;
                        }
                        if (originalElement.SchemaType != null)
                        {
                            // Arrays are wrapped: element "items" with maxOccurs unbounded of type
                            // tns:Order becomes "items" with an anonymous sequence holding element
                            // "Order", maxOccurs unbounded, whose type is the copy of Order.
                            if ((isArrayType == ArrayType.PerSequence) || ((isArrayType == ArrayType.PerElement) && isNotParentOfItself))
                            {
                                string typeName = originalElement.SchemaType.Name;

                                if (String.IsNullOrEmpty(typeName) && !originalElement.SchemaTypeName.IsEmpty)
                                {
                                    typeName = originalElement.SchemaTypeName.Name;
                                }

                                if (!String.IsNullOrEmpty(typeName))
                                {
                                    XmlSchemaElement element = new XmlSchemaElement();
                                    element.MaxOccursString = "unbounded";
                                    element.Name = typeName;
                                    // Base-typed array items are referred to by name and marked
                                    // abstract instead of being copied.
                                    if (!_baseTypeNames.Contains(originalElement.SchemaTypeName))
                                    {
                                        if (originalElement.SchemaType is XmlSchemaComplexType)
                                        {

                                            _nextNameItemIndex = parsedNames.Count;
                                            CreateComplexTypeSequenceElement(parsedNames, parsedElements,
                                                                             originalElement, element, resolveBaseType);

                                            ClearAddedElements(parsedNames, parsedElements);
                                        }
                                        else
                                        {
                                            CreateSimpleTypeSequenceElement(originalObject, originalElement, element);
                                        }
                                    }
                                    else
                                    {
                                        element.SchemaTypeName =
                                            new XmlQualifiedName(originalElement.SchemaTypeName.Name, ALLADOR_NAMESPACE);
                                        if (originalElement.Annotation != null)
                                        {
                                            element.Annotation = (item as XmlSchemaElement).Annotation;
                                        }
                                        AddAbstractIndication(element);
                                    }

                                    XmlSchemaComplexType type = new XmlSchemaComplexType();
                                    XmlSchemaSequence sequence = new XmlSchemaSequence();
                                    type.Particle = sequence;

                                    sequence.Items.Add(element);

                                    createdElement.SchemaType = type;

                                    XmlSchemaObject parentObject = originalElement.Parent.Parent;
                                }
                                else if (originalElement.SchemaType is XmlSchemaComplexType)
                                {
                                    // Non-array elements, and per-element arrays that contain
                                    // themselves, are copied without the wrapper.
                                    _nextNameItemIndex = parsedNames.Count;

                                    CreateComplexTypeSequenceElement(parsedNames, parsedElements,
                                                                     originalElement, createdElement, resolveBaseType);

                                    ClearAddedElements(parsedNames, parsedElements);

                                }
                                else
                                {
                                    CreateSimpleTypeSequenceElement(originalObject, originalElement, createdElement);
                                }
                            }
                            else if (originalElement.SchemaType is XmlSchemaComplexType)
                            {
                                // Get the parsed elements index so that we can clear them
                                // when returning from the sub parsing method
                                
                                if (parsedNames != null)
                                {
                                    // Marks the visited type list length so the types collected by
                                    // this copy can be dropped again afterwards.
                                    _nextNameItemIndex = parsedNames.Count;

                                }
                                else
                                {
                                    _nextNameItemIndex = 0;
                                }
                                CreateComplexTypeSequenceElement(parsedNames,
                                                                 parsedElements,
                                                                 originalElement, createdElement,
                                                                 resolveBaseType);
                                // The trim means a sibling of the same type is copied in full
                                // again rather than skipped as already visited.
                                ClearAddedElements(parsedNames, parsedElements);
                            }
                            else
                            {

                                CreateSimpleTypeSequenceElement(originalObject, originalElement, createdElement);
                            }
                        }
                        else
                        {
                            // Elements with no type object, such as those typed by a name alone,
                            // are handled by name in CreateOtherSequenceElement.
                            CreateOtherSequenceElement(originalElement, createdElement);
                        }

                        if (!Contains(createdGroupType, createdElement))
                        {
                            createdGroupType.Items.Add(createdElement);
                        }
                    }

                }
                else if (item is XmlSchemaChoice)
                {
                    // The visited lists are snapshotted so each choice option starts from the same
                    // state and one option's visits cannot block another's copy.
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
                    
                    XmlSchemaChoice newChoice = new XmlSchemaChoice();
                    XmlSchemaChoice oldChoice = item as XmlSchemaChoice;
                    newChoice.MinOccurs = oldChoice.MinOccurs;
                    newChoice.MaxOccurs = oldChoice.MaxOccurs;

                    foreach (XmlSchemaObject o in oldChoice.Items)
                    {
                        if (parsedElementsArray != null)
                        {
                            parsedElements = parsedElementsArray.ToList();
                        }
                        if (parsedNamesArray != null)
                        {
                            parsedNames = parsedNamesArray.ToList();
                        }

                        if (o is XmlSchemaElement)
                        {
                            XmlSchemaElement el = (o as XmlSchemaElement);
                            XmlSchemaElement element = new XmlSchemaElement();
                            element.Name = el.Name;
                            element.MinOccurs = el.MinOccurs;
                            element.MaxOccurs = el.MaxOccurs;
                            XmlSchemaType type = el.SchemaType;

                            if (type == null)
                            {
                                type = el.ElementSchemaType;
                            }
                            // Options without any type, and options that are not elements, are
                            // left out of the copy.
                            if (type != null)
                            {
                                if (type is XmlSchemaSimpleType)
                                {
                                    CreateSimpleTypeSequenceElement(originalObject, el, element);

                                }
                                else
                                {
                                    CreateComplexTypeSequenceElement(parsedNames, parsedElements, el, element, resolveBaseType);

                                    ClearAddedElements(parsedNames, parsedElements);
                                }

                                newChoice.Items.Add(element);
                            }
                        }

                    }

                    if (!Contains(createdGroupType, newChoice))
                    {
                        // A choice that is the only item of its group is wrapped in an unbounded
                        // element named after the owning element, e.g. elementName "Shape" gives
                        // element "Shape" holding the choice; with no element name it is not added
                        // at all.
                        if (originalGroupType.Items.Count == 1)
                        {
                            if (!String.IsNullOrEmpty(elementName))
                            {

                                XmlSchemaElement el = new XmlSchemaElement();
                                el.MaxOccursString = "unbounded";
                                el.Name = elementName;

                                el.SchemaType = new XmlSchemaComplexType();
                                (el.SchemaType as XmlSchemaComplexType).Particle = newChoice;
                                createdGroupType.Items.Add(el);
                            }
                        }
                        else
                        {

                            createdGroupType.Items.Add(newChoice);

                        }
                    }
                }

            }

            return createdGroupType;
        }

        /// <summary>
        /// Returns an empty group of the same kind; any other particle falls back to a sequence.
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
        /// Trims each list back to its recorded length; e.g. parsedElements with 5 items and mark 3
        /// loses its last 2. A mark of -1, or one not below the count, leaves the list unchanged.
        /// </summary>
        private void ClearAddedElements(List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements)
        {
            if (parsedElements != null && parsedElements.Count > _nextElementItemIndex && _nextElementItemIndex > -1)
            {
                parsedElements.RemoveRange(
                    _nextElementItemIndex, parsedElements.Count - _nextElementItemIndex);
            }
            if (parsedNames != null && parsedNames.Count > _nextNameItemIndex && _nextNameItemIndex > -1)
            {
                parsedNames.RemoveRange(
                    _nextNameItemIndex, parsedNames.Count - _nextNameItemIndex);
            }
        }

        /// <summary>
        /// Searches the element tree below originalElement for an element with the same qualified
        /// name as element. A match counts only when currentLevel is above 1 and is rejected when
        /// it sits in a group of more than one item. Visited qualified names end cycles.
        /// currentLevel is pre-incremented for every child recursed into, so it grows with siblings
        /// as well as depth.
        /// </summary>
        private bool HasParent(XmlSchemaElement originalElement,
                               XmlSchemaElement element, int currentLevel,
                               List<XmlQualifiedName> visitedElements)
        {
            // Returns false when the starting object is not an element, for example when the part
            // object is a type.
            if (originalElement == null) return false;

            if (originalElement.QualifiedName == element.QualifiedName && currentLevel > 1)
            {

                XmlSchemaGroupBase groupBase = originalElement.Parent as XmlSchemaGroupBase;
                if (groupBase != null)
                {
                    if (groupBase.Items.Count > 1)
                    {
                        return false;
                    }

                }

                return true;
            }

            XmlSchemaType type = originalElement.SchemaType;

            if (type == null)
            {

                type = originalElement.ElementSchemaType;
            }

            if (type != null)
            {

                if (type is XmlSchemaComplexType)
                {

                    XmlSchemaGroupBase groupBase =
                        (((XmlSchemaComplexType)type).Particle as XmlSchemaGroupBase);

                    if (groupBase == null)
                    {

                        groupBase = (((XmlSchemaComplexType)type).ContentTypeParticle as XmlSchemaGroupBase);
                    }

                    if (groupBase != null)
                    {
                        foreach (XmlSchemaObject item in groupBase.Items)
                        {
                            XmlSchemaElement element2 = item as XmlSchemaElement;

                            if (element2 != null && !visitedElements.Contains(element2.QualifiedName))
                            {

                                visitedElements.Add(element2.QualifiedName);

                                bool matches = HasParent(element2, element, ++currentLevel, visitedElements);

                                if (matches)
                                {
                                    return matches;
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
            return (element.Parent is XmlSchema) && (element.Name == _currentOperation.Name);
        }

        /// <summary>
        /// True for an element whose compiled complex type has the local name anyType or, when the
        /// compiled type is not complex, whose type reference has that local name; namespaces are
        /// ignored. Non-elements, xs:any included, give false.
        /// </summary>
        private bool IsAnyTypeElement(XmlSchemaObject originalItem)
        {

            bool retVal = false;

            XmlSchemaElement element = originalItem as XmlSchemaElement;

            if (element != null)
            {

                XmlSchemaComplexType complextype = element.ElementSchemaType as XmlSchemaComplexType;

                if (complextype != null)
                {

                    if (complextype.QualifiedName.Name == AnyType.ANY_TYPE)
                    {
                        retVal = true;
                    }

                }
                else if (element.SchemaTypeName != null && element.SchemaTypeName.Name == AnyType.ANY_TYPE)
                {
                    retVal = true;

                }
            }

            return retVal;
        }

        /// <summary>
        /// Elements match by name among the group's elements; a choice matches any choice IsTheSame
        /// accepts; other objects never match.
        /// </summary>
        private bool Contains(XmlSchemaGroupBase group, XmlSchemaObject createdObject)
        {
            _contains = false;

            XmlSchemaElement createdElement = createdObject as XmlSchemaElement;
            XmlSchemaChoice createdChoice = createdObject as XmlSchemaChoice;
            if (createdElement != null)
            {
                foreach (XmlSchemaObject obj in group.Items)
                {
                    XmlSchemaElement element = obj as XmlSchemaElement;
                    if (element != null && element.Name == createdElement.Name)
                    {
                        _contains = true;
                    }

                }
            }
            else if (createdChoice != null)
            {
                foreach(XmlSchemaObject obj in group.Items)
                {
                    if (obj is XmlSchemaChoice)
                    {
                        _contains = IsTheSame(createdChoice, obj as XmlSchemaChoice);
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
        /// Choices count as the same when they have equal item counts and every element name of the
        /// first occurs among the second's elements, so (a, b) and (b, a) are the same; non-element
        /// items are ignored.
        /// </summary>
        public bool IsTheSame(XmlSchemaChoice first, XmlSchemaChoice second)
        {

            _isTheSame = false;
            if (first.Items.Count != second.Items.Count)
            {

                return _isTheSame;
            }

            foreach (XmlSchemaObject schemaObject in first.Items)
            {

                XmlSchemaElement firstElement = schemaObject as XmlSchemaElement;
                if (firstElement != null)
                {
                    bool found = false;
                    foreach (XmlSchemaObject schemaObjectSecond in second.Items)
                    {

                        XmlSchemaElement secondElement = schemaObjectSecond as XmlSchemaElement;

                        if (secondElement != null && secondElement.Name == firstElement.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        return _isTheSame;
                    }
                }
            }
            _isTheSame = true;
            return _isTheSame;
        }

        private bool ArrayInsideElement(XmlSchemaElement originalElement)
        {
            XmlSchemaGroupBase groupBase = originalElement.Parent as XmlSchemaGroupBase;

            if ((groupBase != null) && (groupBase.Items.Count == 1))
            {

                return true;
            }

            return false;
        }

        /// <summary>
        /// The element's own unbounded maxOccurs wins over its group's; the text is compared
        /// case-insensitively, and a numeric bound such as "10" counts as no array.
        /// </summary>
        private ArrayType IsArrayType(XmlSchemaElement originalElement)
        {
            string unbounded = "unbounded";

            if (!String.IsNullOrEmpty(originalElement.MaxOccursString) && (originalElement.MaxOccursString.ToLower() == unbounded))
            {

                return ArrayType.PerElement;
            }

            XmlSchemaGroupBase groupBase = originalElement.Parent as XmlSchemaGroupBase;

            if ((groupBase != null) && !String.IsNullOrEmpty(groupBase.MaxOccursString) && (groupBase.MaxOccursString.ToLower() == unbounded))
            {

                return ArrayType.PerSequence;

            }

            return ArrayType.None;
        }

        /// <summary>
        /// Types an element that only names its type. XML Schema names are kept; other global types
        /// are copied inline without a name. A name not found as a global type, such as an encoding
        /// type, leaves the created element untyped.
        /// </summary>
        private void CreateOtherSequenceElement(XmlSchemaElement originalElement, XmlSchemaElement createdElement)
        {

            if (originalElement.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
            {
                createdElement.SchemaTypeName = originalElement.SchemaTypeName;
            }
            else
            {

                XmlSchemaType type = _schemaSet.GlobalTypes[originalElement.SchemaTypeName] as XmlSchemaType;
                if (type != null)
                {
                    // This clears the name on the global type object in _schemaSet itself; the
                    // copy still gets its name from the qualified name passed along.
                    type.Name = null;
                    if (type is XmlSchemaSimpleType)
                    {
                        createdElement.SchemaType = CreateType<XmlSchemaSimpleType>(type, type.QualifiedName, null, null, false, true);
                        createdElement.SchemaType.Name = null;
                    }
                    else if (type is XmlSchemaComplexType)
                    {

                        createdElement.SchemaType = CreateType<XmlSchemaComplexType>(type, type.QualifiedName, null, null, false, true);
                        createdElement.SchemaType.Name = null;
                    }

                }

            }

        }

        /// <summary>
        /// Copies the element's inline or compiled type into createdElement, passing the element's
        /// name along for choice wrapping. A type already on the visited path is skipped, leaving
        /// createdElement untyped, which ends recursive structures. parsedNames must not be null.
        /// </summary>
        private void CreateComplexTypeSequenceElement(List<XmlSchemaType> parsedNames, List<XmlSchemaElement> parsedElements, XmlSchemaElement originalElement, XmlSchemaElement createdElement, bool resolveBaseType)
        {

            XmlSchemaType type = originalElement.SchemaType;

            if (type == null)
            {

                type = originalElement.ElementSchemaType;
            }

            if (type != null && !parsedNames.Contains(type))
            {
                createdElement.SchemaType = CreateType<XmlSchemaComplexType>(type, type.QualifiedName, parsedNames, parsedElements, false, resolveBaseType, originalElement.Name);

            }

        }


        /// <summary>
        /// Types createdElement from a simple-typed source. XML Schema and encoding names are kept.
        /// Otherwise a restriction is rebased onto its nearest XML Schema ancestor, e.g. tns:Code
        /// restricting tns:ShortString restricting xs:string gets base xs:string and keeps Code's
        /// facets; other simple types are copied anonymously. When the owner is a known base type
        /// only a reference to an XML Schema base is set.
        /// </summary>
        private void CreateSimpleTypeSequenceElement(XmlSchemaObject originalObject, XmlSchemaObject originalItem,
                                                     XmlSchemaElement createdElement)
        {

            XmlSchemaElement originalElement = originalItem as XmlSchemaElement;

            if (originalElement.SchemaTypeName.Namespace == DEFAULT_SCHEMA_NS)
            {

                createdElement.SchemaTypeName = originalElement.SchemaTypeName;
            }
            else if (originalElement.SchemaTypeName.Namespace == ENCODING_NS)
            {

                createdElement.SchemaTypeName = originalElement.SchemaTypeName;
            }
            else
            {
                XmlSchemaSimpleTypeRestriction restriction = null;
                if (originalElement.ElementSchemaType != null)
                {
                    // The compiled type is expected to be simple here; the restriction object
                    // belongs to the compiled set and is edited below.
                    restriction = ((originalElement.ElementSchemaType as XmlSchemaSimpleType).Content as XmlSchemaSimpleTypeRestriction);
                }

                if (!IsBaseType(originalObject))
                {
                    if (restriction != null)
                    {
                        XmlSchemaSimpleType createdSimpleType = new XmlSchemaSimpleType();
                        XmlSchemaSimpleType baseType = GetStandardBaseType(originalElement.ElementSchemaType) as XmlSchemaSimpleType;

                        if (restriction.BaseType != null)
                        {
                            // The inline base, or else the base name, is set to the XML Schema
                            // ancestor.
                            restriction.BaseType = baseType;
                        }
                        else
                        {
                            restriction.BaseTypeName = baseType.QualifiedName;
                        }

                        createdSimpleType.Content = restriction;
                        createdElement.SchemaType = createdSimpleType;
                    }
                    else
                    {

                        createdElement.SchemaType = CreateType<XmlSchemaSimpleType>(originalElement.SchemaType,
                                                                                            originalElement.SchemaTypeName, null, null, false, false);
                        createdElement.SchemaType.Name = null;

                    }

                }
                else if (originalElement.ElementSchemaType.BaseXmlSchemaType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS)
                {

                    createdElement.SchemaTypeName = originalElement.ElementSchemaType.BaseXmlSchemaType.QualifiedName;
                }

                if (originalElement.Annotation != null)
                {
                    createdElement.Annotation = originalElement.Annotation;
                }


            }

            // The names any and anySimpleType mark the element as any-type.
            if (createdElement.SchemaTypeName.Name == "any" || createdElement.SchemaTypeName.Name == "anySimpleType")
            {

                XmlSchemaHelper.MarkAnyType(createdElement);
            }




        }

        /// <summary>
        /// Follows a reference to its global element and returns that element. The global element
        /// itself receives the reference's annotation and, when missing, its compiled type as
        /// inline type, so the change is visible wherever it is used. A reference absent from
        /// _schemaSet gives null and a NullReferenceException on the next line.
        /// </summary>
        private XmlSchemaElement ReplaceReferencedElement(XmlSchemaElement originalElement)
        {
            XmlSchemaAnnotation annotation = originalElement.Annotation;

            if (!originalElement.RefName.IsEmpty)
            {

                originalElement = GetReferencedElement(originalElement.RefName);
                originalElement.Annotation = annotation;
                if (originalElement.SchemaType == null && originalElement.ElementSchemaType != null)
                {
                    originalElement.SchemaType = originalElement.ElementSchemaType;
                }
            }
            return originalElement;
        }

        /// <summary>
        /// Names the copy: the element's name, else its qualified local name, else the referenced
        /// name; with none a NullReferenceException is thrown. It also stores the compiled type on
        /// the source element as inline type.
        /// </summary>
        private static void SetName(XmlSchemaElement originalElement,
            XmlSchemaElement createdElement, List<XmlSchemaElement> parsedElements)
        {
            if (originalElement.SchemaType == null && originalElement.ElementSchemaType != null)
            {
                originalElement.SchemaType = originalElement.ElementSchemaType;
            }

            if (!string.IsNullOrEmpty(originalElement.Name))
            {
                createdElement.Name = originalElement.Name;
            }
            else if (!originalElement.QualifiedName.IsEmpty)
            {
                createdElement.Name = originalElement.QualifiedName.Name;
            }
            else if (!originalElement.RefName.IsEmpty)
            {
                createdElement.Name = originalElement.RefName.Name;
            }
            else
            {
                throw new NullReferenceException("Name");
            }

            // An element literally named "any" is marked as any-type.
            if (createdElement.Name == "any")
            {
                XmlSchemaHelper.MarkAnyType(createdElement);
            }
        }

        /// <summary>
        /// Qualified names of the elements directly in a global complex type's sequence, from its
        /// own particle or, for derived types, its compiled content particle; empty for other
        /// groups or unknown names.
        /// </summary>
        private List<XmlQualifiedName> GetBaseElements(XmlQualifiedName xmlQualifiedName)
        {
            List<XmlQualifiedName> baseElements = new List<XmlQualifiedName>();

            XmlSchemaType type = _schemaSet.GlobalTypes[xmlQualifiedName] as XmlSchemaType;
            if (type != null && type is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
                XmlSchemaSequence sequence = complexType.Particle as XmlSchemaSequence;
                if (sequence == null)
                {
                    sequence = complexType.ContentTypeParticle as XmlSchemaSequence;
                }
                if (sequence == null)
                {
                    return baseElements;
                }

                foreach (XmlSchemaObject obj in sequence.Items)
                {
                    if (obj is XmlSchemaElement)
                    {
                        baseElements.Add((obj as XmlSchemaElement).QualifiedName);
                    }
                }
            }

            return baseElements;
        }

        /// <summary>
        /// True only for a complex type object whose qualified name is among _baseTypeNames.
        /// </summary>
        private bool IsBaseType(XmlSchemaObject originalObject)
        {

            XmlSchemaComplexType complexType = originalObject as XmlSchemaComplexType;
            if (complexType == null)
            {
                return false;
            }

            if (_baseTypeNames.Contains(complexType.QualifiedName))
            {

                return true;
            }

            return false;
        }

        /// <summary>
        /// Null when the set holds no global element of that name.
        /// </summary>
        private XmlSchemaElement GetReferencedElement(XmlQualifiedName refName)
        {

            if (_schemaSet.GlobalElements.Contains(refName))
            {

                return _schemaSet.GlobalElements[refName] as XmlSchemaElement;
            }

            return null;
        }

        /// <summary>
        /// Walks the base type chain, the given type included, to the first type in the XML Schema
        /// namespace; null if the chain ends first.
        /// </summary>
        private XmlSchemaType GetStandardBaseType(XmlSchemaType xmlSchemaType)
        {
            if (xmlSchemaType == null)
            {

                return null;
            }

            if (xmlSchemaType.QualifiedName.Namespace == DEFAULT_SCHEMA_NS)
            {

                return xmlSchemaType;
            }

            return GetStandardBaseType(xmlSchemaType.BaseXmlSchemaType);
        }

        private void SetAnnotationForElement(XmlSchemaComplexType complexType, XmlQualifiedName nameOfElementWithBaseType, XmlSchemaAnnotation annotation)
        {

            XmlSchemaParticle particle = complexType.Particle;
            if (particle == null && complexType.ContentModel != null
                && complexType.ContentModel.Content != null)
            {

                XmlSchemaComplexContentExtension extension = complexType.ContentModel.Content as XmlSchemaComplexContentExtension;
                if (extension != null)
                {

                    particle = extension.Particle;
                }

            }
            if (particle != null)
            {

                foreach (XmlSchemaObject item in (particle as XmlSchemaSequence).Items)
                {
                    XmlSchemaElement element = item as XmlSchemaElement;
                    if (element.QualifiedName == nameOfElementWithBaseType)
                    {
                        element.Annotation = annotation;
                    }
                }
            }

        }

        /// <summary>
        /// Strips content from simple types and walks the inline types of elements directly in a
        /// complex type's group, editing the objects in place. Visited types are tracked by
        /// qualified name, and all anonymous types share the empty name, so the walk treats them as
        /// one. Complex content and nested groups are not walked.
        /// </summary>
        public void RemoveConstaints(XmlSchemaType type, List<XmlQualifiedName> alreadyVisited)
        {

            if (alreadyVisited == null)
            {

                alreadyVisited = new List<XmlQualifiedName>();
            }

            if (type is XmlSchemaSimpleType)
            {

                (type as XmlSchemaSimpleType).Content = null;
            }
            else if (type is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = (type as XmlSchemaComplexType);
                if (complexType.Particle is XmlSchemaGroupBase)
                {
                    foreach (XmlSchemaObject item in (complexType.Particle as XmlSchemaGroupBase).Items)
                    {
                        if (item is XmlSchemaElement)
                        {

                            XmlSchemaType elementType = (item as XmlSchemaElement).SchemaType;
                            if (elementType != null)
                            {
                                alreadyVisited.Add(type.QualifiedName);
                                if (!alreadyVisited.Contains(elementType.QualifiedName))
                                {
                                    RemoveConstaints(elementType, alreadyVisited);
                                }
                            }
                        }
                    }
                }


            }

        }
        #endregion

        #region miscellaneous
        private XmlNode[] TextToNode(string text)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode[] nodes = new XmlNode[1];
            nodes[0] = doc.CreateTextNode(text);
            return nodes;
        }
        private bool ValidateIfBaseType(XmlSchemaObject xmlSchemaElement, System.Xml.Schema.XmlSchemaSet schemaSet,
                                        out XmlQualifiedName nameOfElementWithBaseType, out XmlQualifiedName nameOfBaseType,
                                        List<XmlSchemaElement> validatedElements)
        {

            bool retVal = false;
            nameOfElementWithBaseType = null;
            nameOfBaseType = null;
            if (xmlSchemaElement is XmlSchemaElement)
            {
                var element = (xmlSchemaElement as XmlSchemaElement);

                XmlSchemaType type = element.SchemaType;
                if (validatedElements == null)
                {

                    validatedElements = new List<XmlSchemaElement>();
                }

                validatedElements.Add(element);

                if (type is System.Xml.Schema.XmlSchemaComplexType)
                {
                    XmlSchemaComplexType xmlSchemaComplexType = type as XmlSchemaComplexType;

                    XmlSchemaParticle particle = xmlSchemaComplexType.Particle;

                    if (particle == null && xmlSchemaComplexType.ContentModel != null
                        && xmlSchemaComplexType.ContentModel.Content != null)
                    {

                        XmlSchemaComplexContentExtension extension = xmlSchemaComplexType.ContentModel.Content as XmlSchemaComplexContentExtension;
                        if (extension != null)
                        {

                            particle = extension.Particle;
                        }


                    }

                    if (particle != null)
                    {

                        foreach (XmlSchemaObject item in (particle as XmlSchemaGroupBase).Items)
                        {

                            XmlSchemaElement el = item as XmlSchemaElement;

                            // hvis elementer ikke er parset for
                            if (el == null || (!validatedElements.Contains(el)))
                            {

                                retVal = ValidateIfBaseType(el, schemaSet, out nameOfElementWithBaseType, out
                                nameOfBaseType, validatedElements);

                            }

                        }

                    }



                }
                else
                {

                    foreach (System.Xml.Schema.XmlSchema schema in schemaSet.Schemas())
                    {
                        foreach (System.Collections.DictionaryEntry entry in schema.SchemaTypes)
                        {
                            if (entry.Value is System.Xml.Schema.XmlSchemaType)
                            {
                                XmlSchemaType type2 = entry.Value as XmlSchemaType;
                                if ((type2.BaseXmlSchemaType != null) && (xmlSchemaElement is XmlSchemaElement) &&
                                    (type2.BaseXmlSchemaType.QualifiedName ==
                                    (xmlSchemaElement as XmlSchemaElement).SchemaTypeName) &&
                                    (type2.BaseXmlSchemaType.QualifiedName.Namespace != DEFAULT_SCHEMA_NS))
                                {
                                    retVal = true;
                                    nameOfElementWithBaseType = (xmlSchemaElement as XmlSchemaElement).QualifiedName;
                                    nameOfBaseType = type2.BaseXmlSchemaType.QualifiedName;
                                }
                            }

                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns all parts of the named message of this description in declaration order, whether
        /// they use an element or a type; an empty name or unknown message gives an empty list.
        /// Messages are looked up by local name through the collection indexer.
        /// </summary>
        public List<MessagePart> GetMessageParts(ServiceDescription serviceDescription, string messageName)
        {

            List<MessagePart> parts = new List<MessagePart>();
            if (String.IsNullOrEmpty(messageName)) return parts;

            if (serviceDescription.Messages[messageName] == null)
            {

                return parts;
            }
            foreach (MessagePart part in serviceDescription.Messages[messageName].Parts)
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

        private string GetWebServiceUrl(ServiceDescription serviceDescription)
        {
            if (!string.IsNullOrEmpty(_wsUrl))
            {
                return _wsUrl;
            }

            foreach (Service service in serviceDescription.Services)
            {
                foreach (Port port in service.Ports)
                {
                    foreach (ServiceDescriptionFormatExtension ext in port.Extensions)
                    {
                        SoapAddressBinding addressBinding = ext as SoapAddressBinding;
                        if (addressBinding != null)
                        {
                            _wsUrl = addressBinding.Location;
                        }
                    }
                }
            }
            return _wsUrl;
        }



        #endregion
    }

    #endregion

}
