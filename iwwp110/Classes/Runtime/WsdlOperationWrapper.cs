/*
 * Wraps one operation of a WSDL-described web service so it can be called at runtime. The
 * constructor copies configured constants and the service URL into a namespace resolver and reads
 * a SOAP version from the registry. InitialiseOp generates and compiles a client proxy assembly in
 * memory, either as an old-style web reference through ServiceDescriptionImporter or as a WCF
 * service reference through WsdlImporter and ServiceContractGenerator. It then picks an endpoint
 * and binding and configures authentication and binding defaults. LoadCallData builds the caller
 * against a resolved address and loads the request XML, and DoCall sends it and captures the
 * output and error XML, optionally adding a namespace or an OutputSchema wrapper. The calls must
 * come in the order InitialiseOp, LoadCallData, DoCall, because each one relies on the assembly
 * wrapper that initialisation creates.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;
using System.Reflection;
using System.IO;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using TIAPI.StrongTypes;
using Lanrinex;
using Tool.Interfaces.Runtime;
using Microsoft.Win32;
using solvelio.Interfaces;
using System.Collections.Generic;
using solvelio;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using solvelio.Interfaces.Runtime;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Runtime adapter for a single WSDL operation. It sends messages, exposes the operation's
    /// input schema and cookies, and reports status such as the operation name and the response
    /// namespace settings.
    /// </summary>
    internal class WsdlOperationWrapper : ISendWebServiceMessage 
        , IWebServiceOperationCall
        , IWebServiceRuntimeStatusInformation
    {

        #region ConstructorVars
        /// <summary>
        /// The operation being wrapped; it supplies the input and output message schemas and the
        /// operation name.
        /// </summary>
        private WsdlOperation _thisOperation;
        /// <summary>
        /// Parent service of the operation; it supplies constants, the URL, authentication
        /// settings, custom SOAP headers, endpoint selection and feature flags.
        /// </summary>
        private WsdlWebService _thisWebService;
        /// <summary>
        /// Top-level object whose constants are merged into the multi-service constants and whose
        /// Name is the fallback registry key for per-service settings.
        /// </summary>
        private Lanrinex.Lanrinex _thisLanrinex;

        /// <summary>
        /// Step-level store entry, stored by InitialiseOp.
        /// </summary>
        private IStoreEntry _stepData;
        private IStoreEntry _globalData;
        private IStatusUpdater _statusUpdater;
        private ILogger _logger;

        /// <summary>
        /// Created once in the constructor; its ExpandText substitutes constants into URLs,
        /// credentials and custom header XML, and it is handed to the assembly wrapper.
        /// </summary>
        private readonly IWebServiceNamespaceResolver _webServiceNamespaceResolver;
        #endregion ConstructorVars

        #region RuntimeVars
        /// <summary>
        /// Multi-service constants taken from the resolver and overlaid in the constructor with the
        /// top-level object's export parameters.
        /// </summary>
        private Dictionary<string, string> _thisMultiServiceConstants;
        /// <summary>
        /// Service constants taken from the resolver and overlaid in the constructor with the
        /// service's own export parameters.
        /// </summary>
        private Dictionary<string, string> _thisServiceConstants;

        /// <summary>
        /// Bindings imported from the WSDL metadata; only the service-reference path fills this.
        /// </summary>
        private System.Collections.ObjectModel.Collection<System.ServiceModel.Channels.Binding> _bindings;
        /// <summary>
        /// Endpoints imported from the WSDL metadata; SelectChosenEndpoint picks one of them.
        /// </summary>
        private ServiceEndpointCollection _endpoints;

        /// <summary>
        /// Null until InitialiseOp runs, so DoCall, LoadCallData and Cookies throw a
        /// NullReferenceException if called before it.
        /// </summary>
        private IWebServiceAssemblyWrapper _thisWebServiceAssemblyWrapper = null;

        /// <summary>
        /// Endpoint and binding chosen during InitialiseOp on the service-reference path; the
        /// old-style path leaves them unset.
        /// </summary>
        private ServiceEndpoint _chosenEndpoint;
        private System.ServiceModel.Channels.Binding _chosenBinding;
        /// <summary>
        /// Name of the generated proxy class that the assembly wrapper instantiates; it is cleaned
        /// by CleanWebServiceClientName before use.
        /// </summary>
        private String _serviceClientName;

        /// <summary>
        /// Selects between the old-style web reference proxy and the WCF service reference proxy;
        /// InitialiseOp takes the value from the service settings.
        /// </summary>
        private bool _useOldStyleWebReference = false;

        /// <summary>
        /// Results copied from the assembly wrapper at the end of every DoCall, including failed
        /// ones.
        /// </summary>
        private string _outputXml;
        private string _errorXml;
        private string _cookies;
        /// <summary>
        /// Read from the registry in the constructor and passed only to the old-style caller.
        /// </summary>
        private SoapProtocolVersion _soapVersion;

        /// <summary>
        /// Response post-processing settings set through ResponseXmlNamespace and
        /// IncludeOutputSchemaNode and applied in DoCall.
        /// </summary>
        private string _namespaceToApplyToResponseXml;
        private bool _includeOutputSchemaNode = false;

        /// <summary>
        /// Root element used to wrap custom SOAP header XML, so several sibling header elements
        /// parse as a single document.
        /// </summary>
        private const string SOAP_HEADER_ROOT = "headers";

        #endregion RuntimeVars

        #region Constructors

        /// <summary>
        /// Merges constants into the resolver, publishes the service URL and reads the SOAP
        /// version. No proxy is generated here; that waits for InitialiseOp.
        /// </summary>
        public WsdlOperationWrapper(WsdlOperation thisOperation, Lanrinex.Lanrinex thisLanrinex, IWebServiceNamespaceResolverFactory resolverFactory)
        {
            _thisOperation = thisOperation;
            _thisLanrinex = thisLanrinex;
            _thisWebService = _thisOperation.ParentWebService;
            
            _useOldStyleWebReference = false;
            _webServiceNamespaceResolver = resolverFactory.CreateInstance();

            // Each export parameter overwrites any entry with the same name, so a later parameter
            // in the list wins over an earlier one and over a value already held by the resolver.
            _thisMultiServiceConstants = _webServiceNamespaceResolver.ThisMultiService.Constants;
            foreach (ExportParameter exportParameter in _thisLanrinex.Constants)
            {
                _thisMultiServiceConstants[exportParameter.Name] = exportParameter.Value;
            }
            _thisServiceConstants = _webServiceNamespaceResolver.ThisService.Constants;
            foreach (ExportParameter exportParameter in _thisWebService.Constants)
            {
                _thisServiceConstants[exportParameter.Name] = exportParameter.Value;
            }

            // Makes the WSDL service URL available to the resolver alongside the constants.
            _webServiceNamespaceResolver.ThisService.URL = _thisWebService.Url.Value;

            // The per-service registry key is checked first and the top-level object's key only
            // when the first is absent; if neither exists, SoapProtocolVersion.Default is used.
            _soapVersion = ReadSoapVersion(_thisLanrinex.Name, _thisWebService.Name);

            _includeOutputSchemaNode = false;
        }

        #endregion Constructors

        #region ISendWebServiceMessage implementation

        /// <summary>
        /// Sends the loaded request through the assembly wrapper. The finally block makes sure the
        /// dynamic URL is cleared and the output and error XML are captured even when the call
        /// throws; the exception still propagates.
        /// </summary>
        public void DoCall()
        {
            WebServiceRuntimeTracer.Tracer.InfoTrace("Pre-DoCall()");
            try
            {
                _thisWebServiceAssemblyWrapper.DoCall();
            }
            finally
            {
                // Clearing the static override means a URL that LoadCallData picked up for this
                // call does not carry into the next call.
                URLManager.DynamicURL = string.Empty;
                // The error XML is taken as is; only the output XML is post-processed below.
                _errorXml = _thisWebServiceAssemblyWrapper.ErrorXml;
                _outputXml = _thisWebServiceAssemblyWrapper.OutputXml;
                // If a response namespace is set, the output is wrapped in an OutputSchema element
                // when IncludeOutputSchemaNode is true, and otherwise only gets an xmlns. Without
                // a namespace it stays untouched, so IncludeOutputSchemaNode alone has no effect.
                // This also runs after a failed call, which means LoadXml must be able to parse
                // the output whenever a namespace is set.
                if (_includeOutputSchemaNode && !string.IsNullOrEmpty(_namespaceToApplyToResponseXml))
                {
                    _outputXml = AddOutputSchemaNode(_outputXml, _namespaceToApplyToResponseXml);
                }
                else if (!string.IsNullOrEmpty(_namespaceToApplyToResponseXml))
                {
                    _outputXml = AddTargetNamespace(_outputXml, _namespaceToApplyToResponseXml);
                }
            }
            WebServiceRuntimeTracer.Tracer.InfoTrace("Post-DoCall()");
        }

        /// <summary>
        /// Stores the runtime collaborators, loads the output schema, generates and compiles the
        /// proxy assembly, and wraps it. Authentication and binding defaults are set last because
        /// they act on the wrapper and the chosen binding created here.
        /// </summary>
        public void InitialiseOp(IStoreEntry stepData, IStoreEntry globalData, IStatusUpdater statusUpdater, ILogger logger, XmlSchemaSet resolvedOperationSchema, IConfigurationCollectionFactory ccFactory, IWebServiceNamespaceResolverFactory resolverFactory)
        { 

            _stepData = stepData;
            _globalData = globalData;
            _statusUpdater = statusUpdater;
            _logger = logger;

            // Log the operation schema
            foreach (XmlSchema schema in resolvedOperationSchema.Schemas())
            {
                 // Each resolved input schema is serialised to text only so that it can be written
                 // to the debug trace.
                 StringBuilder sb = new StringBuilder();
                 System.IO.StringWriter sw = new System.IO.StringWriter(sb);
                 schema.Write(sw);
                 WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising Wsdl Operation, input schema:", sb.ToString());
            }
            WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising Wsdl Operation, output schema:", _thisOperation.OutputMessageSchema.Value);

            // Because a handler is supplied, problems found while reading the output schema are
            // reported to XSDValidationEventHandler, which only traces them, rather than thrown.
            var eventHandler = new ValidationEventHandler(XSDValidationEventHandler);
            var outputSchema = new XmlSchema();
            outputSchema = System.Xml.Schema.XmlSchema.Read(new StringReader(_thisOperation.OutputMessageSchema.Value), eventHandler);
            var outputSchemaSet = new XmlSchemaSet();
            // With the Unique Particle Attribution check off, output schemas with ambiguous
            // content models do not fail compilation of the set.
            outputSchemaSet.CompilationSettings.EnableUpaCheck = false;
            outputSchemaSet.Add(outputSchema);

            // Options carries the operation, the embedded WSDLs, the imported schemas and both
            // message schemas to the assembly generators and the wrapper.
            Options opts = new Options(_thisOperation){Wsdls = _thisWebService.EmbeddedWsdls, ImportedSchemas = _thisWebService.ImportedSchemas, InputMessageSchema = resolvedOperationSchema, OutputMessageSchema = outputSchemaSet };

            // If reading UseOldStyleWrappers throws, the service-reference path is used.
            try
            {
                _useOldStyleWebReference = _thisWebService.UseOldStyleWrappers;
            }
            catch (System.Exception)
            {
                _useOldStyleWebReference = false;
            }
            if (_useOldStyleWebReference)
            {
                // GenerateWebReferenceAssembly also sets _serviceClientName from the WSDL service
                // name, so that name is only cleaned after generation.
                Assembly a = GenerateWebReferenceAssembly(opts);
                _serviceClientName = CleanWebServiceClientName(_serviceClientName);
                _thisWebServiceAssemblyWrapper = new WebServiceOldStyleAssemblyWrapper(a, _serviceClientName,opts);
                ((_thisWebServiceAssemblyWrapper as WebServiceOldStyleAssemblyWrapper)).NamespaceResolver = this._webServiceNamespaceResolver;
            }
            else
            {
                // The generation must run first because it fills _endpoints and _bindings; binding
                // selection then depends on the chosen endpoint.
                Assembly a = GenerateServiceReferenceAssembly(opts);
                _chosenEndpoint = SelectChosenEndpoint();
                _chosenBinding = ChooseFirstMatchingBindingForChosenEndpoint();
                // The generated WCF client class is named after the contract; for example,
                // contract OrderService gives OrderServiceClient.
                _serviceClientName = _chosenEndpoint.Contract.Name + "Client";
                _serviceClientName = CleanWebServiceClientName(_serviceClientName);

                // The port name handed to the wrapper is the contract name of the chosen endpoint.
                opts.PortName = _chosenEndpoint.Contract.Name;

                try
                {
                    _thisWebServiceAssemblyWrapper = new WebServiceAssemblyWrapper(a, _serviceClientName,opts);
                    ((_thisWebServiceAssemblyWrapper as WebServiceAssemblyWrapper)).NamespaceResolver = this._webServiceNamespaceResolver;
                }
                catch (NamedServiceClientNotFoundException ex)
                {
                    if (_serviceClientName[0] == 'I')
                    {
                        WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", "Trying alternate service client name");
                        _serviceClientName = _serviceClientName.Substring(1);
                        _thisWebServiceAssemblyWrapper = new WebServiceAssemblyWrapper(a, _serviceClientName,opts);
                        ((_thisWebServiceAssemblyWrapper as WebServiceAssemblyWrapper)).NamespaceResolver = this._webServiceNamespaceResolver;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            // Authentication comes before binding defaults, and both need the wrapper and
            // _chosenBinding set above.
            SetCallerAuthentication();
            SetupDefaultBindingSettings();
        }

        /// <summary>
        /// Passes the stored OAuth values to the wrapper as they are, without ExpandText, unlike
        /// the Basic, Digest and Windows credentials. SetCallerAuthentication has already rejected
        /// wrappers lacking IOAUTH2Authorization.
        /// </summary>
        private void SetOAUTH2Auth()
        {
            ((_thisWebServiceAssemblyWrapper as IOAUTH2Authorization)).SetOAUTH2Authorisation(_thisWebService.Authentication.AccessToken.Value, 
                            _thisWebService.Authentication.SharedSecret.Value, 
                            _thisWebService.Authentication.ConsumerKey.Value, 
                            _thisWebService.Authentication.TokenSecret.Value, 
                            _thisWebService.Authentication.SignatureMethod.Value);
        }

        /// <summary>
        /// Builds the caller for one call and loads the request XML. On the service-reference path
        /// the address is chosen in this order: the dynamic URL if set, otherwise the overridden
        /// service URL, otherwise the chosen endpoint's address. Custom SOAP headers are attached
        /// to whichever address wins.
        /// </summary>
        public void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType, string cookies)
        {
            // Cookie mapping is copied from the service settings before every call.
            _thisWebServiceAssemblyWrapper.AllowCookiesMapping = _thisWebService.AllowCookieMapping;
            if (_useOldStyleWebReference)
            {
                // The old-style caller receives an empty URL unless the service URL is overridden,
                // in which case the constants in the override are expanded first.
                string url = "";
                if (_thisWebService.OverrideWebServiceUrl)
                {
                    url = _webServiceNamespaceResolver.ExpandText(_thisWebService.OverriddenWebServiceUrl.Value);
                }
                ((_thisWebServiceAssemblyWrapper as WebServiceOldStyleAssemblyWrapper)).ConstructCaller(url, _soapVersion);
            }
            else
            {
                // The default is the address imported from the WSDL for the chosen endpoint.
                var remoteAddress = _chosenEndpoint.Address;
                //if present, Add headers to Endpoint address
                if (!string.IsNullOrEmpty(_thisWebService.CustomSOAPHeaders))
                {
                    // Headers are rebuilt from the configured XML on every call, so constants
                    // referenced inside them are expanded afresh each time.
                    remoteAddress = new EndpointAddress(remoteAddress.Uri, CreateAddressHeadersFromAnyXml(_thisWebService.CustomSOAPHeaders));
                }
                //Allow explicit URL Changes. Used primarily for the OAUTH process as URL re-direction is not supported by the normal process.
                if (!string.IsNullOrWhiteSpace(URLManager.DynamicURL))
                {
                    // A new EndpointAddress drops the headers attached above, which is why they
                    // are added again here and in the override branch.
                    remoteAddress = new EndpointAddress(URLManager.DynamicURL);
                    if (!string.IsNullOrEmpty(_thisWebService.CustomSOAPHeaders))
                    {
                        remoteAddress = new EndpointAddress(remoteAddress.Uri, CreateAddressHeadersFromAnyXml(_thisWebService.CustomSOAPHeaders));
                    }

                }
                else if (_thisWebService.OverrideWebServiceUrl)
                {
                    // Constants in the overridden URL are expanded each time the caller is built.
                    remoteAddress = new EndpointAddress(_webServiceNamespaceResolver.ExpandText(_thisWebService.OverriddenWebServiceUrl.Value));
                    if (!string.IsNullOrEmpty(_thisWebService.CustomSOAPHeaders))
                    {
                        remoteAddress = new EndpointAddress(remoteAddress.Uri, CreateAddressHeadersFromAnyXml(_thisWebService.CustomSOAPHeaders));
                    }
                }
                (_thisWebServiceAssemblyWrapper as WebServiceAssemblyWrapper).ConstructCaller(_chosenBinding, remoteAddress);
            }
            // OAuth2 credentials are applied after the caller is constructed, on every call,
            // rather than during initialisation.
            if (_thisWebService.AuthMode == WsdlWebService.WsdlAuthModeEnum.OAuth2)
            {
                SetOAUTH2Auth();
            }
            // Cookies may be null, for example when the call comes through DoSampleCall.
            _thisWebServiceAssemblyWrapper.LoadCallData(xmlCallData, cookies);

        }

        /// <summary>
        /// Always throws; the output schema has to be read from the step configuration instead.
        /// </summary>
        public string OutputXmlSchema
        {
            get { throw new NotImplementedException("OutputXmlSchema is not supported on the WsdlOperationWrapper. Read from the Step Configuration"); }
        }

        public string OutputXml
        {
            get { return _outputXml; }
        }

        public string ErrorXml
        {
            get { return _errorXml; }
        }

        /// <summary>
        /// No document output is produced, so the stream is always null and the content type below
        /// is always empty.
        /// </summary>
        public Stream OutputDocumentStream
        {
            get { return null; }
        }

        public string OutputDocumentContentType
        {
            get { return ""; }
        }

        #endregion ISendWebServiceMessage implementation

        #region IWebServiceOperationCall implementation

        /// <summary>
        /// Raw input message schema text of the operation, as stored on it.
        /// </summary>
        public string InputXmlSchema
        {
            get
            {
                return _thisOperation.InputMessageSchema.Value;
            }
        }

        /// <summary>
        /// Same setting as the one LoadCallData copies onto the wrapper, read through the
        /// operation's parent service.
        /// </summary>
        public bool AllowCookieMapping
        {
            get { 
                return _thisOperation.ParentWebService.AllowCookieMapping; 
            }
        }

        /// <summary>
        /// Cookies held by the assembly wrapper after a call.
        /// </summary>
        public string Cookies
        {
            get { 
                return _thisWebServiceAssemblyWrapper.Cookies; 
            }
        }

        public int TotalCalls { get; set; }

        public int ThisCallNo { get; set; }

        /// <summary>
        /// Runs a complete call with no document, content type or cookies and returns the
        /// post-processed output XML; exceptions from the call propagate.
        /// </summary>
        public string DoSampleCall(string xmlCallData)
        {
            LoadCallData(xmlCallData, null, null, null);
            DoCall();
            return _outputXml;
        }
        #endregion

        #region IWebServiceRuntimeStatusInformation members

        public string OperationName
        {
            get { 
                return _thisOperation.Name; 
            }
        }

        /// <summary>
        /// The namespace that DoCall applies to the response XML; null or empty disables
        /// post-processing.
        /// </summary>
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

        /// <summary>
        /// Only takes effect when ResponseXmlNamespace is also set; see DoCall.
        /// </summary>
        public bool IncludeOutputSchemaNode
        {
            get
            {
                return _includeOutputSchemaNode;
            }
            set
            {
                _includeOutputSchemaNode = value;
            }
        }
        
        #endregion

        #region private methods

        /// <summary>
        /// Adds a default namespace declaration to the root only when the root has no namespace; a
        /// root that already has one keeps it. The document is then serialised and parsed into a
        /// second document whose text is returned. Empty or malformed XML makes LoadXml throw an
        /// XmlException.
        /// </summary>
        private string AddTargetNamespace(string xml, string targetNamespace)
        {
            XmlDocument outputDoc = new XmlDocument();
            XmlDocument outputDocXmlns = new XmlDocument();
            outputDoc.LoadXml(xml);
            if (String.IsNullOrEmpty(outputDoc.DocumentElement.NamespaceURI))
            {
                outputDoc.DocumentElement.SetAttribute("xmlns", targetNamespace);
            }
            outputDocXmlns.LoadXml(outputDoc.OuterXml);
            return outputDocXmlns.OuterXml;
        }

        /// <summary>
        /// Moves the root's first child into a new OutputSchema element appended to the root, using
        /// the root's prefix and namespace, and declares the moved element's own namespace on it.
        /// </summary>
        private string AddOutputSchemaNode(string xml)
        {
            XmlDocument outputDoc = new XmlDocument();
            outputDoc.LoadXml(xml);

            XmlElement rootElement;
            rootElement = outputDoc.DocumentElement;
            XmlElement responseNode;
            responseNode = rootElement.FirstChild as XmlElement;
            XmlElement container = rootElement.AppendChild(outputDoc.CreateElement(rootElement.Prefix, "OutputSchema", rootElement.NamespaceURI)) as XmlElement;
            container.AppendChild(responseNode);
            responseNode.SetAttribute("xmlns", responseNode.NamespaceURI);
            return outputDoc.OuterXml;
        }
        
        /// <summary>
        /// Moves every child of the root into a new OutputSchema element in the given namespace,
        /// using the root's prefix. For example, &lt;R&gt;&lt;a/&gt;&lt;b/&gt;&lt;/R&gt; becomes
        /// &lt;R&gt;&lt;OutputSchema&gt;&lt;a/&gt;&lt;b/&gt;&lt;/OutputSchema&gt;&lt;/R&gt;, with
        /// each moved element carrying an xmlns of its own namespace URI.
        /// </summary>
        private string AddOutputSchemaNode(string xml, string namespaceUri)
        {
            XmlDocument outputDoc = new XmlDocument();
            outputDoc.LoadXml(xml);

            XmlElement rootElement;
            rootElement = outputDoc.DocumentElement;
            XmlElement outputSchemaElement;
            outputSchemaElement = outputDoc.CreateElement(rootElement.Prefix, "OutputSchema", namespaceUri);
            // The children are snapshotted first because AppendChild moves nodes and would change
            // ChildNodes during enumeration. Taking the snapshot before adding OutputSchema also
            // keeps the wrapper itself out of the list.
            var nodeList = new List<XmlNode>();
            foreach(XmlNode n in rootElement.ChildNodes)
            {
                nodeList.Add(n);
            }
            rootElement.AppendChild(outputSchemaElement);
            foreach (XmlNode node in nodeList)
            {
                outputSchemaElement.AppendChild(node);
                if (node is XmlElement)
                {
                    (node as XmlElement).SetAttribute("xmlns", node.NamespaceURI);
                }
            }
            return outputDoc.OuterXml;
        }

        /// <summary>
        /// Configures credentials on the wrapper and security on the chosen binding according to
        /// the service's auth mode. Afterwards, for every mode, a registry flag can switch the
        /// security mode to TransportWithMessageCredential.
        /// </summary>
        private void SetCallerAuthentication()
        {
            var _bindingHelper = new BindingHelper(_chosenBinding);

            switch (_thisWebService.AuthMode)
            {
                case WsdlWebService.WsdlAuthModeEnum.BasicDigest:
                    // Basic or Digest is taken from the configuration; any other value keeps the
                    // credential type the binding already has. Only Digest uses digest
                    // credentials, and every other result, including the kept type, gets basic
                    // credentials.
                    var mode =_thisWebService.BasicDigestAuthMode;
                    HttpClientCredentialType authenticationType;
                    switch (mode)
                    {
                        case BasicDigestAuthenticationMode.Basic:
                            authenticationType = HttpClientCredentialType.Basic;
                            break;
                        case BasicDigestAuthenticationMode.Digest:
                            authenticationType = HttpClientCredentialType.Digest;
                            break;
                        default:
                            authenticationType = _bindingHelper.AuthenticationType;
                            break;
                    }
                    _bindingHelper.AuthenticationType = authenticationType;
                    if (authenticationType == HttpClientCredentialType.Digest)
                    {
                        _thisWebServiceAssemblyWrapper.SetDigestAuthentication(_webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Username.Value),
                                                                            _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Password.Value));
                    }
                    else
                    {
                        _thisWebServiceAssemblyWrapper.SetBasicAuthentication(_webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Username.Value),
                                                                            _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Password.Value));
                    }
                        break;
                // Only checks that the wrapper supports OAuth2 here; the tokens themselves are
                // applied in LoadCallData before each call.
                case WsdlWebService.WsdlAuthModeEnum.OAuth2:
                    //set down at point of soap call for OAUTH2
                    if (!(_thisWebServiceAssemblyWrapper as IOAUTH2Authorization != null))
                    {
                        throw new NotSupportedException("The OAUTH 2.0 Authorisation can be set for version SR10 and newer only.");
                    }
                    break;
                // After the helper sets up Windows authentication, the ForceNtlm registry flag
                // changes the transport credential type to NTLM for BasicHttpBinding and
                // WSHttpBinding; other binding types are left as they are.
                case WsdlWebService.WsdlAuthModeEnum.Windows:
                    _bindingHelper.SetupWindowsAuthentication();
                    if (ReadForceNtlm(_thisLanrinex.Name, _thisWebService.Name))
                    {
                        if (_chosenBinding is BasicHttpBinding)
                        {
                            (_chosenBinding as BasicHttpBinding).Security.Transport.ClientCredentialType =
                                HttpClientCredentialType.Ntlm;
                        }
                        else if (_chosenBinding is WSHttpBinding)
                        {
                            (_chosenBinding as WSHttpBinding).Security.Transport.ClientCredentialType =
                                HttpClientCredentialType.Ntlm;
                        }
                    }
                    // Because && binds tighter than ||, named credentials are used when the
                    // username is non-empty, or the password is non-empty, or the password is not
                    // null and the domain is not the empty string. For example, user "", password
                    // "" and domain D1 take the named branch; when all three are empty strings the
                    // call falls through to transparent authentication.
                    if (!(_thisWebService.Authentication.Username.Value == null
                          || _thisWebService.Authentication.Username.Value == string.Empty)
                        || !(_thisWebService.Authentication.Password.Value == null
                             || _thisWebService.Authentication.Password.Value == string.Empty)
                        || _thisWebService.Authentication.Password.Value != null
                        && _thisWebService.Authentication.Domain.Value != string.Empty)
                    {
                        _thisWebServiceAssemblyWrapper.SetNamedWindowsAuthentication(_webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Username.Value),
                                                                                  _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Password.Value),
                                                                                  _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Domain.Value));
                    }
                    else
                    {
                        _thisWebServiceAssemblyWrapper.SetTransparentWindowsAuthentication();
                    }
                    break;
                // The stored certificate is deserialised only when its text is non-empty;
                // otherwise null is passed to the wrapper.
                case WsdlWebService.WsdlAuthModeEnum.X509Certificate:
                    _bindingHelper.SetupCertificateTransportSecurity();

                    X509Certificate2 certificate = null;
                    if (!String.IsNullOrEmpty(_thisWebService.X509Certificate.Value))
                    {
                        certificate = CertificateHelper.DeserializeCertificate(_thisWebService.X509Certificate.Value);
                    }
                    (_thisWebServiceAssemblyWrapper as IWebServiceAssemblyWrapperWithCertificate).SetCertificateAuthentication(certificate);

                    break;
                // No credentials are configured for this mode.
                case WsdlWebService.WsdlAuthModeEnum.None:
                    break;
            }

            // The same per-service-then-top-level registry lookup as the other flags; binding
            // types other than the two checked keep their security mode.
            if (ReadUseTransportWithMessageCredentials(_thisLanrinex.Name, _thisWebService.Name))
            {
                if (_chosenBinding is BasicHttpBinding)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Setting TransportWithMessageCredentials, basic http binding", _thisLanrinex.Name);
                    (_chosenBinding as BasicHttpBinding).Security.Mode = BasicHttpSecurityMode.TransportWithMessageCredential;
                }
                else if (_chosenBinding is WSHttpBinding)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Setting TransportWithMessageCredentials, ws http binding", _thisLanrinex.Name);
                    (_chosenBinding as WSHttpBinding).Security.Mode = SecurityMode.TransportWithMessageCredential;
                }
            }

        }

        /// <summary>
        /// Applies the helper's default settings to the chosen binding and then switches it to MTOM
        /// encoding if the service asks for it.
        /// </summary>
        private void SetupDefaultBindingSettings()
        {
            var _bindingHelper = new BindingHelper(_chosenBinding);

            _bindingHelper.SetupDefaultBindingSettings();
            if (_thisWebService.UseMTOMMessageEncoding)
            {
                _bindingHelper.SetMtomMessageEncoding();
            }
        }

        /// <summary>
        /// A single imported endpoint is used whatever SelectedEndPoint says. Otherwise the name
        /// must match exactly, and the comparison is case-sensitive. With zero endpoints the loop
        /// finds nothing and the exception is thrown. On Mono the names compared are port names,
        /// set by NameEndpointsAfterTheirPorts.
        /// </summary>
        private ServiceEndpoint SelectChosenEndpoint()
        {
            if (_endpoints.Count == 1)
            {
                return _endpoints[0];
            }
            else
            {
                foreach (var endpoint in _endpoints)
                {
                    if (endpoint.Name == _thisWebService.SelectedEndPoint)
                    {
                        return endpoint;
                    }
                }
                throw new Exception("the selected endpoint does not exist");
            }
        }

        /// <summary>
        /// Returns the first imported binding whose URI scheme, such as http or https, equals the
        /// chosen endpoint's binding scheme, and falls back to the last binding. With an empty
        /// collection the fallback index is -1 and the indexer throws.
        /// </summary>
        private System.ServiceModel.Channels.Binding ChooseFirstMatchingBindingForChosenEndpoint()
        {
            foreach (var binding in _bindings)
            {
                if (binding.Scheme == _chosenEndpoint.Binding.Scheme)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", String.Format("choosing binding {0} for endpoint {1}",binding.Name,_chosenEndpoint.Name));
                    return binding;
                }
            }
            return _bindings[_bindings.Count - 1];
        }

        /// <summary>
        /// Errors and warnings from reading the output schema are only traced; neither kind stops
        /// initialisation.
        /// </summary>
        static void XSDValidationEventHandler(object sender, ValidationEventArgs e)
        {
            WebServiceRuntimeTracer.Tracer.DebugTrace("Output Schema Validation Event", e.Message);
        }

        /// <summary>
        /// Removes the XML-encoded space _x0020_ and then every non-word character. For example,
        /// My_x0020_Service.v2 becomes MyService.v2 and then MyServicev2; underscores are word
        /// characters and are kept.
        /// </summary>
        private string CleanWebServiceClientName(string webServiceClientName)
        {
            return Regex.Replace(webServiceClientName.Replace("_x0020_",""), @"[\W]", "");
        }

        /// <summary>
        /// Imports all WSDLs and schemas as a SOAP client proxy, adds a custom HTTP header field
        /// and a GetWebRequest override to the proxy class, and compiles the result in memory. Any
        /// import warning is treated as an invalid WSDL.
        /// </summary>
        private Assembly GenerateWebReferenceAssembly(Options opts)
        {
            System.Web.Services.Description.ServiceDescriptionImporter importer = new System.Web.Services.Description.ServiceDescriptionImporter();
            foreach (System.Web.Services.Description.ServiceDescription description in opts.ServiceDescriptions)
            {
                importer.AddServiceDescription(description, null, null);
                if (description.Services.Count > 0 && description.Services[0].Name != null && description.Services[0].Name != string.Empty)
                {
                    // Each description that has a named first service overwrites the client name,
                    // so the last such description in the list decides it.
                    this._serviceClientName = description.Services[0].Name;
                }

            }
            foreach (XmlSchema schema in opts.XmlSchemas)
            {
                importer.Schemas.Add(schema);
            }
            importer.Style = ServiceDescriptionImportStyle.Client;
            importer.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;
            CodeNamespace codeNamespace = new CodeNamespace();
            CodeCompileUnit codeUnit = new CodeCompileUnit();
            codeUnit.Namespaces.Add(codeNamespace);
            // ServiceDescriptionImportWarnings is a flags enum; any bit set after Import rejects
            // the WSDL below.
            ServiceDescriptionImportWarnings importWarnings = 0;
            try
            {
                importer.ProtocolName = "Soap";
                importWarnings = importer.Import(codeNamespace, codeUnit);
            }
            catch (ArgumentException aex)
            {
                throw aex;
            }

            // The proxy class is located by the uncleaned service name, because cleaning only
            // happens in InitialiseOp after this method returns.
            CodeNamespace classReference = GetServiceClientNamespace(_serviceClientName, codeUnit); 
            // The added members refer to Dictionary and KeyValuePair by short name, so the
            // generated file needs this import.
            classReference.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
            CodeTypeDeclaration serviceClientDeclaration = GetServiceClientClassDeclaration(_serviceClientName, codeUnit);
            AddCustomHeaderProperty(serviceClientDeclaration);
            AddGetWebRequestMethodOverride(serviceClientDeclaration);

            if ((int)importWarnings == 0)
            {
                CodeDomProvider codeProvider = CodeDomProvider.CreateProvider("CSharp");
                // GenerateInMemory keeps the proxy assembly out of the file system; the assembly
                // is loaded directly from the compiler results.
                CompilerParameters parameters = new CompilerParameters(
                    new string[] { "System.Web.Services.dll", "System.Xml.dll", "System.Data.dll" });
                parameters.GenerateInMemory = true;

                CompilerResults results = codeProvider.CompileAssemblyFromDom(parameters, codeUnit);
                // The first entry in the error collection aborts generation with its text.
                foreach (CompilerError error in results.Errors)
                {
                    throw new System.Exception(String.Format("Compilation Error Creating Assembly: {0}", error.ErrorText));
                }
                return results.CompiledAssembly;
            }
            else
            {
                throw new Exception("Invalid WSDL");
            }
        }

        /// <summary>
        /// Packs every WSDL service description and then every schema into one MetadataSet, WSDL
        /// sections first, and passes it to the overload that imports and compiles it.
        /// </summary>
        private Assembly GenerateServiceReferenceAssembly(Options opts)
        {
            WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", "Generating assembly from wsdls");            
            var metadataSections = new MetadataSection[opts.ImportedSchemas.Count + opts.Wsdls.Count];
            var index = 0;

            foreach (var wsdl in opts.ServiceDescriptions)
            {
                metadataSections[index++] = MetadataSection.CreateFromServiceDescription(wsdl);
            }

            WebServiceRuntimeTracer.Tracer.DebugTrace("Importing Schemas", String.Format("importing {0} schemas", opts.ImportedSchemas.Count));

            foreach (var schema in opts.XmlSchemas)
            {
                metadataSections[index++] = MetadataSection.CreateFromSchema(schema);
            }
            var metadataSet = new MetadataSet(metadataSections);
            return GenerateServiceReferenceAssembly(metadataSet);
        }

        /// <summary>
        /// Imports contracts, bindings and endpoints from the metadata, generates the contract and
        /// client code into one compile unit, and compiles it in memory. Import, generation and
        /// compilation problems are each raised as an exception carrying every message, one per
        /// line.
        /// </summary>
        private Assembly GenerateServiceReferenceAssembly(MetadataSet metadata)
        {
            var importer = CreateWsdlImporter(metadata);

            var importedCodeCompileUnit = new CodeCompileUnit();
            var compiler = CodeDomProvider.CreateProvider("CSharp");

            // The serializer and data contract importer options must be in importer state before
            // contracts are imported, so the generated types go into the same compile unit.
            // Mono's XmlSerializerImportOptions has none of these options, so there they are not set.
            if (!RunsOnMono)
            {
                AddStateXmlSerializerImportOptions(compiler, importer, importedCodeCompileUnit);
            }
            AddStateXsdDataContractImporter(compiler, importer, importedCodeCompileUnit);

            // The generator writes into the same compile unit that the serializer and data
            // contract importers were given, so all generated types compile together from
            // TargetCompileUnit.
            var serviceContractGenerator = new ServiceContractGenerator(importedCodeCompileUnit);
            var contracts = importer.ImportAllContracts();
            // These fields are what SelectChosenEndpoint and
            // ChooseFirstMatchingBindingForChosenEndpoint work from later in InitialiseOp.
            _bindings = importer.ImportAllBindings();
            _endpoints = importer.ImportAllEndpoints();
            // Mono's importer names each endpoint "<binding>_<portType>" and leaves each request's
            // Action as "*": there they take their port's name and the WSDL's soapAction, as on .NET.
            if (RunsOnMono)
            {
                NameEndpointsAfterTheirPorts(importer.WsdlDocuments, _endpoints);
                SetRequestSoapActions(importer.WsdlDocuments, contracts);
            }

            // Import errors only abort here when they leave no endpoints or no bindings; otherwise
            // they are ignored and generation continues.
            if (_endpoints.Count == 0 || _bindings.Count == 0)
            {
                if (importer.Errors.Count > 0)
                {
                    var errorStrBuilder = new StringBuilder();
                    foreach (var error in importer.Errors)
                    {
                        WebServiceRuntimeTracer.Tracer.DebugTrace("Wsdl Import Error", error.Message);
                        errorStrBuilder.AppendLine(error.Message);
                    }
                    throw new Exception(errorStrBuilder.ToString());
                }
            }

            foreach (var contract in contracts)
            {
                WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", String.Format("Generating code reference for contract {0}", contract.Name));
                serviceContractGenerator.GenerateServiceContractType(contract);
            }

            // Every generator error is traced and joined into the message of a single exception.
            if (serviceContractGenerator.Errors.Count != 0)
            {
                var errorStrBuilder = new StringBuilder();
                foreach (var error in serviceContractGenerator.Errors)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Wsdl Import Error", error.Message);
                    errorStrBuilder.AppendLine(error.Message);
                }
                throw new Exception(errorStrBuilder.ToString());
            }
                // The runtime directory is passed through /lib so the listed framework assemblies
                // resolve by file name alone. The trailing separator is trimmed so the closing
                // quote does not directly follow a backslash.
                var parameters = new CompilerParameters(new[]{"System.dll", "System.Runtime.Serialization.dll", "System.Web.Services.dll", "System.Xml.dll", "System.ServiceModel.dll"})
						             	{
						             		CompilerOptions = String.Format(" /lib:\"{0}\"", System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory().TrimEnd('\\', '/'))
						             	};
                parameters.GenerateInMemory = true;

                var results = compiler.CompileAssemblyFromDom(parameters, serviceContractGenerator.TargetCompileUnit);
                if (results.Errors.Count != 0)
                {
                    var errorStrBuilder = new StringBuilder();
                    foreach (CompilerError error in results.Errors)
                    {
                        WebServiceRuntimeTracer.Tracer.DebugTrace("Compile web service assembly error", error.ErrorText);
                        errorStrBuilder.AppendLine(error.ErrorText);
                    }
                    throw new Exception(errorStrBuilder.ToString());
                }
                return results.CompiledAssembly;
        }

        /// <summary>
        /// On .NET a second importer is built with maximum metadata quotas.
        /// </summary>
        private static WsdlImporter CreateWsdlImporter(MetadataSet metadata)
        {
            var importer = new WsdlImporter(metadata);
            // Mono's WCF has no metadata quotas: there the first importer is used as it is.
            if (RunsOnMono)
            {
                return importer;
            }
            return CreateWsdlImporterWithMaxQuotas(metadata, importer);
        }

        /// <summary>
        /// For each WSDL port with a SOAP address, every endpoint whose binding name, binding
        /// namespace and address URI all match is renamed to the port's name. Ports without a SOAP
        /// address are skipped.
        /// </summary>
        private static void NameEndpointsAfterTheirPorts(ServiceDescriptionCollection wsdls, ServiceEndpointCollection endpoints)
        {
            foreach (System.Web.Services.Description.ServiceDescription wsdl in wsdls)
            {
                foreach (Service service in wsdl.Services)
                {
                    foreach (Port port in service.Ports)
                    {
                        var address = (SoapAddressBinding)port.Extensions.Find(typeof(SoapAddressBinding));
                        if (address == null)
                        {
                            continue;
                        }
                        // Uri equality compares the parsed values, so differences in textual form
                        // that Uri normalises still match.
                        var location = new Uri(address.Location);
                        foreach (var endpoint in endpoints)
                        {
                            if (endpoint.Binding.Name == port.Binding.Name && endpoint.Binding.Namespace == port.Binding.Namespace
                                && endpoint.Address.Uri == location)
                            {
                                endpoint.Name = port.Name;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches each WSDL binding to a contract by name and namespace, then copies every
        /// non-empty soapAction onto the request message of the operation with the same name.
        /// Operations without a soapAction keep their action.
        /// </summary>
        private static void SetRequestSoapActions(ServiceDescriptionCollection wsdls, System.Collections.ObjectModel.Collection<ContractDescription> contracts)
        {
            // Action has no setter; Mono's MessageDescription keeps it in its field "action".
            FieldInfo action = typeof(MessageDescription).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (System.Web.Services.Description.ServiceDescription wsdl in wsdls)
            {
                foreach (System.Web.Services.Description.Binding binding in wsdl.Bindings)
                {
                    foreach (var contract in contracts)
                    {
                        if (contract.Name != binding.Type.Name || contract.Namespace != binding.Type.Namespace)
                        {
                            continue;
                        }
                        foreach (OperationBinding operationBinding in binding.Operations)
                        {
                            var soapOperation = (SoapOperationBinding)operationBinding.Extensions.Find(typeof(SoapOperationBinding));
                            OperationDescription operation = contract.Operations.Find(operationBinding.Name);
                            if (soapOperation != null && operation != null && !string.IsNullOrEmpty(soapOperation.SoapAction))
                            {
                                // Messages[0] is the request message, the one whose Action is set
                                // here.
                                action.SetValue(operation.Messages[0], soapOperation.SoapAction);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the Mono.Runtime type can be loaded; the check runs again on every access.
        /// </summary>
        internal static bool RunsOnMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }

        /// <summary>
        /// Reuses the policy and WSDL import extensions of the first importer and lifts the
        /// metadata import limits to their maximum.
        /// </summary>
        private static WsdlImporter CreateWsdlImporterWithMaxQuotas(MetadataSet metadata, WsdlImporter importer)
        {
            return new WsdlImporter(metadata,
                                    importer.PolicyImportExtensions,
                                    importer.WsdlImportExtensions,
                                    MetadataImporterQuotas.Max);
        }

        /// <summary>
        /// Looks for the per-service key first and only when that key is absent for the top-level
        /// key. A per-service key that exists but has no version value yields Default; it does not
        /// fall back to the top-level key.
        /// </summary>
        private SoapProtocolVersion ReadSoapVersion(string topLevelWebServiceConfigName, string webServiceConfigName)
        {
            SoapProtocolVersion soapProtocolVersion = SoapProtocolVersion.Default;

            string subKey = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\WebServiceParameters\";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    String.Format("{0}{1}", subKey, webServiceConfigName)))
            {
                if (key == null)
                {
                    using (RegistryKey topLevelWebServiceConfigKey = Registry.LocalMachine.OpenSubKey(
                    String.Format("{0}{1}", subKey, topLevelWebServiceConfigName)))
                    {
                        if (topLevelWebServiceConfigKey == null)
                        {
                            return soapProtocolVersion;
                        }
                        soapProtocolVersion = ReadSettingsFromKey(topLevelWebServiceConfigKey);
                    }
                }
                else
                {
                    soapProtocolVersion = ReadSettingsFromKey(key);
                }
            }
            return soapProtocolVersion;
        }

        /// <summary>
        /// Same lookup order as ReadSoapVersion; the flag is on only when the value is the integer
        /// 1. A present key without the value yields false with no fallback, and a value that is
        /// not an integer makes the unboxing cast throw an InvalidCastException.
        /// </summary>
        private bool ReadUseTransportWithMessageCredentials(string topLevelWebServiceConfigName, string webServiceConfigName)
        {
            string subKey = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\WebServiceParameters\";
            WebServiceRuntimeTracer.Tracer.DebugTrace("Checking for ", String.Format("{0}{1}", subKey, webServiceConfigName));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    String.Format("{0}{1}", subKey, webServiceConfigName)))
            {
                if (key == null)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Checking for ", String.Format("{0}{1}", subKey, topLevelWebServiceConfigName));
                    using (RegistryKey topLevelWebServiceConfigKey = Registry.LocalMachine.OpenSubKey(
                                String.Format("{0}{1}", subKey, topLevelWebServiceConfigName)))
                    {
                        if (topLevelWebServiceConfigKey != null)
                        {
                            if (((int?)topLevelWebServiceConfigKey.GetValue("UseTransportWithMessageCredentials")) == 1)
                            {
                                WebServiceRuntimeTracer.Tracer.DebugTrace("Found ", String.Format("{0}{1}\\{2}", subKey, topLevelWebServiceConfigName, "UseTransportWithMessageCredentials"));
                                return true;
                            }
                        }
                        return false;
                    }
                }
                if (((int?)key.GetValue("UseTransportWithMessageCredentials")) == 1)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Found ", String.Format("{0}{1}\\{2}", subKey, webServiceConfigName, "UseTransportWithMessageCredentials"));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup and rules as ReadUseTransportWithMessageCredentials, for the ForceNtlm value
        /// read by the Windows authentication branch.
        /// </summary>
        private bool ReadForceNtlm(string topLevelWebServiceConfigName, string webServiceConfigName)
        {
            string subKey = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\WebServiceParameters\";
            WebServiceRuntimeTracer.Tracer.DebugTrace("Checking for ", String.Format("{0}{1}", subKey, webServiceConfigName));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    String.Format("{0}{1}", subKey, webServiceConfigName)))
            {
                if (key == null)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Checking for ", String.Format("{0}{1}", subKey, topLevelWebServiceConfigName));
                    using (RegistryKey topLevelWebServiceConfigKey = Registry.LocalMachine.OpenSubKey(
                                String.Format("{0}{1}", subKey, topLevelWebServiceConfigName)))
                    {
                        if (topLevelWebServiceConfigKey != null)
                        {
                            if (((int?)topLevelWebServiceConfigKey.GetValue("ForceNtlm")) == 1)
                            {
                                WebServiceRuntimeTracer.Tracer.DebugTrace("Found ", String.Format("{0}{1}\\{2}", subKey, topLevelWebServiceConfigName, "ForceNtlm"));
                                return true;
                            }
                        }
                        return false;
                    }
                }
                if (((int?)key.GetValue("ForceNtlm")) == 1)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Found ", String.Format("{0}{1}\\{2}", subKey, webServiceConfigName, "ForceNtlm"));
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Only the exact strings 1.2 and 1.1 select a version; any other string, a missing value,
        /// or a non-string value whose cast throws gives Default. For example, "1.2" gives Soap12,
        /// while "soap12" gives Default.
        /// </summary>
        private SoapProtocolVersion ReadSettingsFromKey(RegistryKey key)
        {
            SoapProtocolVersion soapProtocolVersion = SoapProtocolVersion.Default;
            string soapVersionString = "";
            string versionKey = "SoapProtocolVersion";
            try
            {
                soapVersionString = (string)key.GetValue(versionKey);
                if (soapVersionString == null)
                {
                    return soapProtocolVersion;
                }
                if (soapVersionString == "1.2")
                {
                    soapProtocolVersion = SoapProtocolVersion.Soap12;
                }
                else if (soapVersionString == "1.1")
                {
                    soapProtocolVersion = SoapProtocolVersion.Soap11;
                }
                return soapProtocolVersion;
            }
            catch (Exception)
            {
                return SoapProtocolVersion.Default;
            }
        }

        /// <summary>
        /// Registers XmlSerializer import options in the importer state, keyed by type, so that
        /// XmlSerializer-based contracts generate properties in declared order into the shared
        /// compile unit. The registered extensions also handle DataSet and typed DataSet schemas.
        /// </summary>
        private static void AddStateXmlSerializerImportOptions(
                    CodeDomProvider compiler,
                    WsdlImporter importer,
                    CodeCompileUnit codeCompileUnit)
        {
            var options = new XmlSerializerImportOptions(codeCompileUnit);
            options.WebReferenceOptions = new WebReferenceOptions();
            options.WebReferenceOptions.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties | CodeGenerationOptions.GenerateOrder;
            options.WebReferenceOptions.SchemaImporterExtensions.Add(typeof(System.Data.Design.TypedDataSetSchemaImporterExtension).AssemblyQualifiedName);
            options.WebReferenceOptions.SchemaImporterExtensions.Add(typeof(System.Data.DataSetSchemaImporterExtension).AssemblyQualifiedName);
            options.CodeProvider = compiler;
            importer.State.Add(typeof(XmlSerializerImportOptions), options);
        }

        /// <summary>
        /// Registers a data contract importer writing into the shared compile unit. It generates
        /// public, non-serializable types without data-binding notifications.
        /// </summary>
        private static void AddStateXsdDataContractImporter(
                    CodeDomProvider compiler,
                    WsdlImporter importer,
                    CodeCompileUnit codeCompileUnit)
        {
            var xsdDataContractImporter = new XsdDataContractImporter(codeCompileUnit);
            var importOptions = new ImportOptions
                                {
                                    GenerateSerializable = false,
                                    GenerateInternal = false,
                                    ImportXmlType = false,
                                    EnableDataBinding = false,
                                    CodeProvider = compiler
                                };
            xsdDataContractImporter.Options = importOptions;
            importer.State.Add(typeof(XsdDataContractImporter), xsdDataContractImporter);
        }

        /// <summary>
        /// Returns the namespace holding the first class with exactly this name, or null when none
        /// matches.
        /// </summary>
        private CodeNamespace GetServiceClientNamespace(string serviceClientName, CodeCompileUnit codeUnit)
        {
            foreach (CodeNamespace codeNamespace in codeUnit.Namespaces)
            {
                foreach (CodeTypeDeclaration typeDeclaration in codeNamespace.Types)
                {
                    if (typeDeclaration.IsClass && typeDeclaration.Name == serviceClientName)
                    {
                        return codeNamespace;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first class with exactly this name, or null, and adds the generic
        /// collections import to its namespace as it does so.
        /// </summary>
        private CodeTypeDeclaration GetServiceClientClassDeclaration(string serviceClientName, CodeCompileUnit codeUnit)
        {
            foreach (CodeNamespace codeNamespace in codeUnit.Namespaces)
            {
                foreach (CodeTypeDeclaration typeDeclaration in codeNamespace.Types)
                {
                    if (typeDeclaration.IsClass && typeDeclaration.Name == serviceClientName)
                    {
                        codeNamespace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
                        return typeDeclaration;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a public field named CustomHttpHeaders of type Dictionary&lt;string, string&gt; to
        /// the proxy class, initialised to an empty dictionary. Despite the variable name, this is
        /// a field, not a property.
        /// </summary>
        private void AddCustomHeaderProperty(CodeTypeDeclaration typeDeclaration)
        {
            CodeMemberField property = new CodeMemberField();
            property.Attributes = MemberAttributes.Public;
            property.Name = "CustomHttpHeaders";
            property.Type = new CodeTypeReference("Dictionary", new CodeTypeReference[] 
            { 
            new CodeTypeReference(typeof(string)),
            new CodeTypeReference(typeof(string)) 
            });
            property.Comments.Add(new CodeCommentStatement("Custom Http Headers."));
            property.InitExpression = new CodeObjectCreateExpression(new CodeTypeReference("Dictionary", new CodeTypeReference[] 
            { 
            new CodeTypeReference(typeof(string)),
            new CodeTypeReference(typeof(string)) 
            }));

            typeDeclaration.Members.Add(property);
        }

        /// <summary>
        /// Generates a GetWebRequest override that takes the base request as an HttpWebRequest and
        /// adds every CustomHttpHeaders entry to its Headers before returning it.
        /// </summary>
        private void AddGetWebRequestMethodOverride(CodeTypeDeclaration typeDeclaration)
        {
            //GetWebRequest
            CodeMemberMethod method = new CodeMemberMethod();
            method.Attributes = MemberAttributes.Family | MemberAttributes.Override;
            method.Name = "GetWebRequest";
            method.Comments.Add(new CodeCommentStatement("Overridden GetWebRequest method for Custom Http Headers"));
            method.ReturnType = new CodeTypeReference(typeof(System.Net.WebRequest));
            method.Parameters.Add(new CodeParameterDeclarationExpression("System.Uri", "uri"));

            //request = (HttpWebRequest)base.GetWebRequest(uri);
            method.Statements.Add(
                new CodeVariableDeclarationStatement(
                new CodeTypeReference("System.Net.HttpWebRequest"),
                "request",
                new CodeCastExpression(
                new CodeTypeReference(typeof(System.Net.HttpWebRequest)),
                new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "GetWebRequest", new CodeVariableReferenceExpression("uri")))));

            //foreach (KeyValuePair<string, string> pair in CustomHttpHeaders)
            method.Statements.Add(
                new CodeVariableDeclarationStatement(
                new CodeTypeReference("Dictionary<string,string>.Enumerator"),
                "e",
                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("CustomHttpHeaders"), "GetEnumerator")));
            // CodeDom has no foreach statement, so the loop is emitted as a for statement with
            // empty init and increment that calls e.MoveNext, reading each entry from e.Current.
            method.Statements.Add(
                new CodeIterationStatement(
                                new CodeSnippetStatement(),
                                new CodeMethodInvokeExpression(
                                new CodeVariableReferenceExpression("e"), "MoveNext"),
                                new CodeSnippetStatement(),
                                    new CodeVariableDeclarationStatement(
                                    new CodeTypeReference("KeyValuePair<string, string>"),
                                    "kvp",
                                    new CodeCastExpression(
                                    new CodeTypeReference(typeof(System.Collections.Generic.KeyValuePair<string, string>)),
                                    new CodeFieldReferenceExpression(new CodeVariableReferenceExpression("e"), "Current"))),
                                    new CodeExpressionStatement(
                                    new CodeMethodInvokeExpression(
                                    new CodeFieldReferenceExpression(new CodeVariableReferenceExpression("request"), "Headers"),
                                    "Add",
                                    new CodeFieldReferenceExpression(new CodeVariableReferenceExpression("kvp"), "Key"),
                                    new CodeFieldReferenceExpression(new CodeVariableReferenceExpression("kvp"), "Value")))));

            //return request;
            method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("request")));
            typeDeclaration.Members.Add(method);
        }
        /// <summary>
        /// Turns the configured header XML into WCF address headers, one per top-level element.
        /// Each header takes its name and namespace from that element, and its value is the
        /// element's last child element. For example, &lt;h:Token
        /// xmlns:h="urn:h"&gt;&lt;v&gt;1&lt;/v&gt;&lt;/h:Token&gt;&lt;Other/&gt; gives Token in
        /// urn:h with value &lt;v&gt;1&lt;/v&gt;, plus Other with a null value.
        /// </summary>
        private AddressHeader[] CreateAddressHeadersFromAnyXml(string xml)
        {
            //Wrap the headers in root element - outer node is removed when headers are added.
            xml = String.Format("<{0}>{1}</{0}>", SOAP_HEADER_ROOT, xml);

            //look for variables etc and replace
            xml = this._webServiceNamespaceResolver.ExpandText(xml); 

            //load text into document
            var xmlDocument = new XmlDocument();
            // Constants are expanded before parsing, so expanded values must keep the XML
            // well-formed, or LoadXml throws.
            xmlDocument.LoadXml(xml);
            // set number of available headers
            int nodeCount = 0;
            // The headers are counted first so the array has exactly one slot per element; text
            // and comment nodes between headers are ignored.
            foreach(XmlNode node in xmlDocument.DocumentElement.ChildNodes)
            {
                if (node is XmlElement) nodeCount += 1;
            }
            //add the headers

            var addressHeaders = new AddressHeader[nodeCount];

            int index = 0;
            foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
            {
                if (node is XmlElement)
                {
                    var outerElement = node as XmlElement;
                    XmlElement innerElement = null; 
                    // A later child element replaces an earlier one, so only the last child
                    // element becomes the value; text content directly inside the header is not
                    // used.
                    foreach(XmlNode childNode in outerElement.ChildNodes)
                    {
                        if (childNode is XmlElement)
                        {
                            innerElement = childNode as XmlElement;
                        }
                    }
                    addressHeaders[index] = AddressHeader.CreateAddressHeader(outerElement.LocalName, outerElement.NamespaceURI, innerElement);
                    index += 1;
                }
            }

            return addressHeaders;
        }
        #endregion private methods
    }
}
