/*
 * Wraps a generated web service client type, found by reflection in a loaded assembly, and
 * performs one operation call on it from XML. The constructor finds the client type by its short
 * name and takes the wrapper for the configured operation. ConstructCaller then creates the client
 * instance from a WCF binding and endpoint, applying the timeout, message size, security mode and
 * stored credentials. LoadCallData must follow: it gathers HTTP headers, strips them from the XML,
 * turns the rest into call arguments and attaches the cookie and tracing behaviours. DoCall
 * invokes the operation with those headers and fills OutputXml, or fills ErrorXml and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Principal;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Lanrinex.SAP;
using Lanrinex;
using Lanrinex.ErrorHandling;
using Tool.Controls.OAuth2;
using Tool.Enums.Runtime;
using Tool.Interfaces.Runtime;
using solvelio;
using solvelio.Interfaces.Runtime;


namespace Tool.Classes.Runtime
{
    class WebServiceAssemblyWrapper : IWebServiceAssemblyWrapper, IWebServiceAssemblyWrapperWithCertificate, IOAUTH2Authorization
    {
        /// <summary>
        /// Short type name of the client class. It is matched against each exported type's Name and
        /// is passed as the type name to CreateInstance.
        /// </summary>
        string _serviceClientName;
        string _methodName;
        /// <summary>
        /// The generated client instance. It is null until ConstructCaller runs and is reused while
        /// the endpoint URI stays the same.
        /// </summary>
        object _caller;
        Assembly _webServiceAssembly;
        /// <summary>
        /// Arguments built from the call XML by LoadCallData. They are passed to InvokeMember and
        /// again to BuildXmlFromMethodOutput after the call.
        /// </summary>
        object[] _callArgs;
        string _outputXml;
        string _errorXml;
        private System.Xml.Schema.XmlSchemaSet _inputSchemaSet;
        WebServiceAssemblyMethodInfoWrapper _methodWrapper;
        /// <summary>
        /// Keyed by the type's FullName.
        /// </summary>
        Dictionary<string, WebServiceAssemblyServiceWrapper> _availableServices;
        string _username;
        string _password;
        string _domain;
        /// <summary>
        /// Chooses the credential branch applied in ConstructCaller. DoCall reads it to decide
        /// whether to send the OAuth2 Authorization header.
        /// </summary>
        WsdlAuthenticationType _authType = WsdlAuthenticationType.None;
        /// <summary>
        /// URI the current caller was built for. A different URI makes ConstructCaller rebuild the
        /// client, and SetOAUTH2Authorisation signs against this URI.
        /// </summary>
        Uri _lastEndpointUri = null;
        string _cookies;
        /// <summary>
        /// Set only when setCallerCookieBehaviour actually attached a new behaviour. DoCall reads
        /// its Cookies after the call when cookie mapping is on.
        /// </summary>
        CookieBehavior _cookieBehaviour;
        /// <summary>
        /// Headers sent with the next call. Each LoadCallData rebuilds this dictionary from
        /// _optionHttpHeaders plus the headers in the call XML.
        /// </summary>
        Dictionary<string, string> _customHttpHeaders = new Dictionary<string, string>();
        /// <summary>
        /// Snapshot of the headers taken from the options in the constructor. It is copied so that
        /// per-call additions never reach it.
        /// </summary>
        Dictionary<string, string> _optionHttpHeaders;
        IWebServiceNamespaceResolver _namespaceResolver;
        X509Certificate2 _certificate;
        /// <summary>
        /// Tracing behaviour attached to the endpoint. Its ResponseString supplies raw response
        /// text for error output.
        /// </summary>
        WCFTraceBehaviour _tracingBehaviour;
        /// <summary>
        /// Authorization header value built once by SetOAUTH2Authorisation and sent unchanged by
        /// every later DoCall.
        /// </summary>
        string _oauth2Header;

        /// <summary>
        /// Stores the options and collects the option headers, then scans every exported type of
        /// the assembly for the client. No network work happens here; the caller is created later
        /// by ConstructCaller.
        /// </summary>
        public WebServiceAssemblyWrapper(Assembly thisWebServiceAssembly, string serviceClientName, Options opts)
        {
            _methodName = opts.MethodName;
            _serviceClientName = serviceClientName;
            _webServiceAssembly = thisWebServiceAssembly;
            _authType = WsdlAuthenticationType.None;
            _availableServices = new Dictionary<string, WebServiceAssemblyServiceWrapper>();
            _caller = null;
            _lastEndpointUri = null;

            // Request-level headers are added before global ones, and SetCustomHttpHeaders keeps
            // the first value for a name. A header defined in both sets therefore keeps its
            // request-level value.
            SetCustomHttpHeaders(opts.InputHttpHeaders);
            SetCustomHttpHeaders(opts.GlobalInputHttpHeaders);
            _optionHttpHeaders = new Dictionary<string, string>(_customHttpHeaders);


            // Types are matched by short Name and stored and looked up by FullName. Two exported
            // types sharing the short name make Add throw on the duplicate key.
            Type[] exported = _webServiceAssembly.GetExportedTypes();

            foreach (Type thisType in exported)
            {
                if (thisType.Name == serviceClientName)
                {
                    _availableServices.Add(thisType.FullName, new WebServiceAssemblyServiceWrapper(thisType, opts, new Dictionary<string, XmlSchemaElement>()));
                    // The operation wrapper is looked up by the method name from the options. The
                    // assembly is then handed to it, after its parameters have been dumped.
                    _methodWrapper = _availableServices[thisType.FullName].Methods[_methodName];
                    _methodWrapper.DumpMethodParams();
                    _methodWrapper.WebServiceAssembly = _webServiceAssembly;
                }
            }
            // Reached when no exported type had the requested short name.
            if (_availableServices.Count < 1)
            {
                throw new NamedServiceClientNotFoundException(_serviceClientName + " is not defined in this assembly");
            }
        }


        /// <summary>
        /// Creates the client only when none exists yet or the endpoint URI differs from the one
        /// used last time. Otherwise it returns without any change, so a different binding or newly
        /// set credentials have no effect for the same URI.
        /// </summary>
        public void ConstructCaller(Binding binding, EndpointAddress endpointAddress)
        {
            if (_caller == null || endpointAddress.Uri != _lastEndpointUri)
            {
                // The URI is recorded before construction, and the OAuth2 signature later depends
                // on it.
                _lastEndpointUri = endpointAddress.Uri;
                //bind timeout
                binding.SendTimeout = TimeSpan.FromSeconds(GlobalSettings.Instance.ConnectionTimeout);

                // Every change to the binding is made here, before CreateInstance receives the
                // binding.
                BindingHelper bindingHelper = new BindingHelper(binding);
                bindingHelper.SetMaxMessageSize(endpointAddress);
                bindingHelper.MatchSecurityModeForEndpointAddress(endpointAddress);

                // With cookie mapping on, the binding's own cookie handling is turned off and
                // cookies are handled by the cookie behaviour attached in LoadCallData.
                if (AllowCookiesMapping)
                    bindingHelper.DisableDefaultCookieHandling();
                // For named Windows authentication with a user and a domain, the endpoint is given
                // a UPN identity. User "svc" and domain "CORP", for example, give "svc@CORP".
                // Bindings of type NetTcpBinding keep the endpoint address unchanged.
                if (_authType == WsdlAuthenticationType.WindowsNamed && _username != "" && _domain != "" && ! (binding is NetTcpBinding))
                {
                    var userPrincipleName = String.Format("{0}@{1}", _username, _domain);
                    var identity = EndpointIdentity.CreateUpnIdentity(userPrincipleName);
                    endpointAddress = new EndpointAddress(endpointAddress.Uri, identity);
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Constructing Caller", String.Format("added user principle name {0} to endpoint address", userPrincipleName));
                }


                // The argument order binding, endpoint address selects the client constructor that
                // takes those two values.
                object[] arguments = { binding, endpointAddress };
                _caller = _webServiceAssembly.CreateInstance(_serviceClientName, false, BindingFlags.CreateInstance, null, arguments, null, null);
                // The XML formatting behaviour is attached on every construction.
                // setCallerBehaviour skips it when one of the same type is already present.
                setCallerXmlBehaviour();
                // Mono's WsdlImporter imports no wsdl:fault, and Mono's client reads the detail of an
                // undeclared fault as an ExceptionDetail, which fails: there each operation takes any
                // detail as an XmlElement, so the fault arrives as a FaultException with its reason.
                if (WsdlOperationWrapper.RunsOnMono)
                {
                    foreach (OperationDescription operation in ((ServiceEndpoint)_caller.GetType().GetProperty("Endpoint").GetValue(_caller, null)).Contract.Operations)
                        operation.Faults.Add(new FaultDescription(operation.Name + "Fault") { DetailType = typeof(XmlElement) });
                }

                // The client's ClientCredentials are read through reflection, because the client
                // type is known only at runtime.
                if (_authType != WsdlAuthenticationType.None)
                {
                    ClientCredentials credentials = (_caller.GetType().GetProperty("ClientCredentials").GetValue(_caller, null) as ClientCredentials);
                    switch (_authType)
                    {
                        case WsdlAuthenticationType.Basic:
                            credentials.UserName.UserName = _username;
                            credentials.UserName.Password = _password;
                            break;

                        // Only the "@" form is split, and the username is passed unchanged.
                        // "svc@CORP" with no domain gives domain "CORP" and username "svc@CORP".
                        // "a@b@c" has two "@" signs, so the domain stays empty.
                        case WsdlAuthenticationType.Digest:
                            string domain = _domain;
                            string username = _username;
                            // Automatic splitting of DOMAIN\User and User@DOMAIN if domain is not specified.
                            if (string.IsNullOrEmpty(domain) && (!string.IsNullOrEmpty(username)))
                            {
                                int index = username.IndexOf('@');
                                if (index != -1 && index < username.Length)
                                {
                                    int nextAt = username.LastIndexOf('@');
                                    if (index == nextAt)
                                    {
                                        domain = username.Substring(index + 1);
                                    }
                                }
                            }
                            credentials.HttpDigest.ClientCredential = new System.Net.NetworkCredential(username, _password, domain);
                            credentials.HttpDigest.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
                            break;

                        // NTLM is allowed as well as Kerberos, with impersonation.
                        case WsdlAuthenticationType.WindowsNamed:
                            credentials.Windows.ClientCredential = new System.Net.NetworkCredential(_username, _password, _domain);
                            credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
                            credentials.Windows.AllowNtlm = true;
                            break;

                        case WsdlAuthenticationType.WindowsTransparent:
                            // The process's default credentials are used, so nothing stored in
                            // this class is sent.
                            credentials.Windows.ClientCredential = (System.Net.NetworkCredential)System.Net.CredentialCache.DefaultCredentials;
                            credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
                            credentials.Windows.AllowNtlm = true;
                            break;

                        // The certificate was already checked by SetCertificateAuthentication.
                        case WsdlAuthenticationType.X509:
                            credentials.ClientCertificate.Certificate = _certificate;
                            break;

                        // OAUTH2 falls through to here. It is applied in DoCall as an HTTP header
                        // rather than as client credentials.
                        default:
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Adds a behaviour to the endpoint of the client's channel factory unless a behaviour of
        /// the same type is already there. It returns true only when the behaviour was added.
        /// Callers therefore keep a new instance only on true, so on a reused caller the cookie
        /// behaviour created at the first LoadCallData stays, holding the cookie string it was
        /// given then.
        /// </summary>
        private bool setCallerBehaviour(IEndpointBehavior behaviour)
        {
            ChannelFactory channelFactory = (_caller.GetType().GetProperty("ChannelFactory").GetGetMethod().Invoke(_caller, null) as ChannelFactory);
            if (channelFactory == null)
            {
                return false;
            }
            // The check is by type, so a second instance of the same behaviour class is never
            // added.
            if (channelFactory.Endpoint.Behaviors.Contains(behaviour.GetType()))
            {
                return false;
            }
            channelFactory.Endpoint.Behaviors.Add(behaviour);
            return true;
        }

        private void setCallerXmlBehaviour()
        {
            FormatXMLBehaviour formatXMLBehaviour = new FormatXMLBehaviour();
            setCallerBehaviour(formatXMLBehaviour);
        }

        /// <summary>
        /// _cookieBehaviour changes only when this instance was added. Otherwise the field keeps
        /// the behaviour already on the endpoint.
        /// </summary>
        private void setCallerCookieBehaviour()
        {
            CookieBehavior cookieBehaviour = new CookieBehavior(_cookies);
            if (setCallerBehaviour(cookieBehaviour))
            {
                _cookieBehaviour = cookieBehaviour;
            }
        }

        /// <summary>
        /// A new instance is assigned to _tracingBehaviour only when it was added; otherwise the
        /// field keeps the instance already attached to the endpoint.
        /// </summary>
        private void SetWCFTracingBehaviour()
        {
            WCFTraceBehaviour tracingBehaviour = new WCFTraceBehaviour();
            if (!setCallerBehaviour(tracingBehaviour))
            {
                WebServiceRuntimeTracer.Tracer.InfoTrace("WCF Trace Behaviour not set: Already set");
            }
            else
            {
                _tracingBehaviour = tracingBehaviour;
            }
        }

        #region IWebServiceAssemblyWrapper Members

        public String OutputXml
        {
            get { return _outputXml; }
        }

        public string ErrorXml
        {
            get { return _errorXml; }
        }

        /// <summary>
        /// Read by ConstructCaller, LoadCallData and DoCall, so it should be set before
        /// ConstructCaller and kept unchanged until the call ends.
        /// </summary>
        public bool AllowCookiesMapping { get; set; }

        /// <summary>
        /// Holds the string passed to LoadCallData. After a DoCall with cookie mapping on, it holds
        /// the cookie behaviour's cookies instead.
        /// </summary>
        public string Cookies
        {
            get { return _cookies; }
        }

        /// <summary>
        /// DoCall passes every custom header value through ExpandText on this resolver, so it must
        /// be set whenever any headers exist.
        /// </summary>
        public IWebServiceNamespaceResolver NamespaceResolver
        {
            get { return _namespaceResolver; }
            set { _namespaceResolver = value; }
        }

        /// <summary>
        /// Reads the refresh token and the access token from the named variables and builds a
        /// header signed for a POST to the last endpoint URI. ConstructCaller must run first, since
        /// _lastEndpointUri.ToString() is called here.
        /// </summary>
        public void SetOAUTH2Authorisation(string accessTokenVariable, string consumerSecret, string consumerKey, string refreshTokenVariable, string signatureMethod)
        {
            var tokenManager = new OAUTH2TokenManager();
            tokenManager.GetRefreshToken(refreshTokenVariable, false);
            var accessToken = tokenManager.GetAccessToken(accessTokenVariable);

            _authType = WsdlAuthenticationType.OAUTH2;

            _oauth2Header = OAuth2Helper.CreateAuthorizationHeader(new AuthorizationData()
            {
                ConsumerSecret = consumerSecret,
                Key = consumerKey,
                Token = accessToken,
                TokenSecret = null,
                Url = _lastEndpointUri.ToString(),
                HttpMethod = "POST",
                SignatureMethod = signatureMethod,
                QueryParameters = new Dictionary<string, string>() // Empty list
            });
        }

        /// <summary>
        /// The setters below only record credentials. They take effect the next time
        /// ConstructCaller actually builds a client.
        /// </summary>
        public void SetBasicAuthentication(string username, string password)
        {
            _authType = WsdlAuthenticationType.Basic;
            _username = username;
            _password = password;

        }

        /// <summary>
        /// Leaves _domain as it was, so a domain stored by an earlier SetNamedWindowsAuthentication
        /// is still used for Digest.
        /// </summary>
        public void SetDigestAuthentication(string username, string password)
        {
            _authType = WsdlAuthenticationType.Digest;
            _username = username;
            _password = password;
        }

        public void SetTransparentWindowsAuthentication()
        {
            _authType = WsdlAuthenticationType.WindowsTransparent;
        }

        /// <summary>
        /// Verification runs first; if it throws, neither the auth type nor the certificate
        /// changes.
        /// </summary>
        public void SetCertificateAuthentication(X509Certificate2 certificate)
        {
            CertificateHelper.PerformRuntimeX509Verification(certificate);
            _authType = WsdlAuthenticationType.X509;
            _certificate = certificate;
        }

        public void SetNamedWindowsAuthentication(string username, string password, string domain)
        {
            _authType = WsdlAuthenticationType.WindowsNamed;
            _username = username;
            _password = password;
            _domain = domain;
        }

        /// <summary>
        /// Call after ConstructCaller: the cookie and tracing behaviours attach to the existing
        /// caller, which must not be null. Headers are merged into a copy of the constructor headers,
        /// with request-level headers before global ones, and are then stripped from the XML before
        /// it is mapped to arguments.
        /// </summary>
        public void LoadCallData(string xmlCallData, string cookies)
        {
            // Results are cleared first, so output or error text from an earlier call cannot be
            // read after this call fails.
            _callArgs = null;
            _cookies = cookies;
            _outputXml = string.Empty;
            _errorXml = string.Empty;
            _customHttpHeaders = new Dictionary<string, string>(_optionHttpHeaders);
            _customHttpHeaders = GetCustomHttpHeaders(xmlCallData);
            _customHttpHeaders = GetGlobalCustomHttpHeaders(xmlCallData);

            // The header nodes are removed before the arguments are built, so they are not mapped
            // as method parameters. Malformed XML already throws in GetCustomHttpHeaders, outside
            // the try, and is not traced.
            var xmlWithoutCustomHttpHeaders = RemoveCustomHttpHeadersNode(xmlCallData);
            var xmlWithoutCustomOrGlobalHttpHeaders = RemoveGlobalCustomHttpHeadersNode(xmlWithoutCustomHttpHeaders);

            xmlCallData = xmlWithoutCustomOrGlobalHttpHeaders;

            try
            {
                // Only argument building and behaviour attachment are traced here before the
                // exception is rethrown.
                _callArgs = BuildArgsForMethodCall(xmlCallData);
                if (AllowCookiesMapping)
                    setCallerCookieBehaviour();
                SetWCFTracingBehaviour();
            }
            catch (Exception ex)
            {
                WebServiceRuntimeTracer.Tracer.TraceException("Building args for method call", ex);
                throw;
            }
        }

        /// <summary>
        /// Removes the last direct child of the root whose qualified Name is exactly "HttpHeaders".
        /// An element written as "x:HttpHeaders" is not matched here, although GetCustomHttpHeaders
        /// reads it by LocalName.
        /// </summary>
        private string RemoveCustomHttpHeadersNode(string xml)
        {
            var result = new XmlDocument();
            try
            {
                result.LoadXml(xml);
                XmlNode toRemove = null;
                foreach (XmlNode node in result.DocumentElement.ChildNodes)
                {
                    if (node.Name == "HttpHeaders")
                    {
                        toRemove = node;
                    }
                }

                if (toRemove != null)
                {
                    result.DocumentElement.RemoveChild(toRemove);
                }
            }

            catch (Exception)
            {
                // Let Caller Handle errors.
                return xml;
            }

            // The document is serialized again, so formatting such as whitespace may differ from
            // the input.
            return result.OuterXml;
        }

        /// <summary>
        /// Same as above, but the match is on LocalName, so a prefixed GlobalHttpHeaders element is
        /// removed too.
        /// </summary>
        private string RemoveGlobalCustomHttpHeadersNode(string xml)
        {
            var result = new XmlDocument();
            try
            {
                result.LoadXml(xml);
                XmlNode toRemove = null;
                foreach (XmlNode node in result.DocumentElement.ChildNodes)
                {
                    if (node.LocalName == "GlobalHttpHeaders")
                    {
                        toRemove = node;
                    }
                }

                if (toRemove != null)
                {
                    result.DocumentElement.RemoveChild(toRemove);
                }
            }

            catch (Exception)
            {
                // Let Caller Handle errors.
                return xml;
            }

            return result.OuterXml;
        }

        /// <summary>
        /// Requires ConstructCaller and LoadCallData first, since it uses _caller, _callArgs and
        /// _customHttpHeaders. Only a TargetInvocationException is turned into ErrorXml. Any other
        /// exception propagates with ErrorXml still empty.
        /// </summary>
        public void DoCall()
        {
            Type type = _caller.GetType();
            object result = null;

            #region CallingTheService
            try
            {
                // The scope binds OperationContext.Current to the client's inner channel. The HTTP
                // property and message headers added below therefore apply to the invocation made
                // inside the using block.
                OperationContextScope scope = new OperationContextScope((IContextChannel)type.GetProperty("InnerChannel").GetGetMethod().Invoke(_caller, null));
                using (scope)
                {
                    var requestMessage = new HttpRequestMessageProperty();

                    // Add Authorization header
                    if (_authType == WsdlAuthenticationType.OAUTH2)
                    {
                        requestMessage.Headers.Add("Authorization", _oauth2Header);
                    }

                    // Header values come from the options and from the HttpHeaders and
                    // GlobalHttpHeaders nodes. Each value is expanded by the namespace resolver
                    // before it is sent.
                    if (_customHttpHeaders.Count > 0)
                    {
                        foreach (var key in _customHttpHeaders)
                        {
                            requestMessage.Headers.Add(key.Key, _namespaceResolver.ExpandText(key.Value));
                        }
                    }

                    OperationContext.Current.OutgoingMessageProperties.Add(HttpRequestMessageProperty.Name, requestMessage);
                    // Mono's client does not write the endpoint address's headers (the custom SOAP
                    // headers) into the message as .NET does: there they are added to each call.
                    if (WsdlOperationWrapper.RunsOnMono)
                    {
                        foreach (AddressHeader header in ((ServiceEndpoint)type.GetProperty("Endpoint").GetValue(_caller, null)).Address.Headers)
                            OperationContext.Current.OutgoingMessageHeaders.Add(new AddressMessageHeader(header));
                    }

                    WebServiceRuntimeTracer.Tracer.InfoTrace("Invoking web service method call");
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Calling Web Service", "invoking web service method call");

                    WebServiceRuntimeTracer.Tracer.SaveTraceData("Request headers", System.ServiceModel.Web.WebOperationContext.Current.OutgoingRequest);
                    // Mono's HTTP channel can continue on the caller's synchronization context, which
                    // waits here for the answer: a window's thread would wait for ever. The call is
                    // made without it.
                    var context = System.Threading.SynchronizationContext.Current;
                    System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                    try
                    {
                        // The operation is invoked by name with the built arguments. Exceptions
                        // thrown by it arrive wrapped in TargetInvocationException.
                        result = type.InvokeMember(_methodName, BindingFlags.InvokeMethod, null, _caller, _callArgs);
                    }
                    finally
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                    }

                    WebServiceRuntimeTracer.Tracer.InfoTrace("Web service method call Invoke Returned");
                    WebServiceRuntimeTracer.Tracer.SaveTraceData("Response headers", System.ServiceModel.Web.WebOperationContext.Current.IncomingResponse);
                }
            }
            catch (TargetInvocationException exTargetInvocation)
            {
                WebServiceRuntimeTracer.Tracer.InfoTrace("Web service method call Method returned Exception");
                WebServiceRuntimeTracer.Tracer.TraceException("Web Service Call", exTargetInvocation);

                // ErrorXml is filled before any rethrow, so code catching the exception can still
                // read it.
                _errorXml = BuildErrorXmlFromException(exTargetInvocation.InnerException);

                // Upon receiving "Additional XML content is present in the fault detail element. Only a single element is allowed." exception render the XML outside the MessageFault element.
                if (exTargetInvocation.InnerException is FormatException && exTargetInvocation.InnerException.Message == "Additional XML content is present in the fault detail element. Only a single element is allowed.")
                {
                    throw new Exception(_tracingBehaviour.ResponseString);

                }
                else
                {
                    throw exTargetInvocation;
                }
            }
            #endregion

            WebServiceRuntimeTracer.Tracer.InfoTrace("Building Xml Output");

            // The method wrapper builds the output from the return value and the argument array,
            // which was passed to the call.
            _outputXml = _methodWrapper.BuildXmlFromMethodOutput(result, _callArgs);
            // _cookieBehaviour was attached in LoadCallData when cookie mapping was on.
            if (AllowCookiesMapping)
                _cookies = _cookieBehaviour.Cookies;

            WebServiceRuntimeTracer.Tracer.InfoTrace("Xml Output Built");
        }

        #endregion

        /// <summary>
        /// Takes only headers whose AllowMapping is false, and the first value for a name wins.
        /// Input "X-A"=1 followed by global "X-A"=2, for example, keeps 1.
        /// </summary>
        private void SetCustomHttpHeaders(Collection<Header> httpHeaders)
        {
            foreach (Header header in httpHeaders)
            {
                if (!header.AllowMapping)
                {
                    if (!_customHttpHeaders.ContainsKey(header.Name))
                    {
                        _customHttpHeaders.Add(header.Name, header.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Adds to the shared dictionary and returns that same instance, so the assignments in
        /// LoadCallData keep one dictionary, reset to the constructor headers on each call. Existing
        /// keys are never overwritten, which means constructor headers win over call data values.
        /// </summary>
        private Dictionary<string, string> GetCustomHttpHeaders(string xmlCallData)
        {
            var inputHttpHeaders = new Dictionary<string, string>();

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlCallData);
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.LocalName == "HttpHeaders")
                {
                    foreach (XmlNode header in node.ChildNodes)
                    {
                        // Each child element's local name becomes the header name and its inner
                        // text becomes the value.
                        if (!_customHttpHeaders.ContainsKey(header.LocalName))
                        {
                            _customHttpHeaders.Add(header.LocalName, header.InnerText);
                        }
                    }
                }
            }

            return _customHttpHeaders;
        }
        /// <summary>
        /// Runs after GetCustomHttpHeaders on the same dictionary. Global values therefore only
        /// fill names that neither the options nor HttpHeaders already set.
        /// </summary>
        private Dictionary<string, string> GetGlobalCustomHttpHeaders(string xmlCallData)
        {
            var globalInputHttpHeaders = new Dictionary<string, string>();

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlCallData);
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.LocalName == "GlobalHttpHeaders")
                {
                    foreach (XmlNode header in node.ChildNodes)
                    {
                        if (!_customHttpHeaders.ContainsKey(header.LocalName))
                        {
                            // Do not override headers already set in the SIC (GlobalHttpHeaders should not have preference over HttpHeaders)
                            _customHttpHeaders.Add(header.LocalName, header.InnerText);
                        }
                    }
                }
            }

            return _customHttpHeaders;
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so it must be tested first.
        /// Otherwise faults would get the generic CommunicationError layout.
        /// </summary>
        private string BuildErrorXmlFromException(Exception exception)
        {
            string errorContent;
            if (exception is System.ServiceModel.FaultException)
            {
                errorContent = BuildErrorXmlNodeFromFaultException(exception as System.ServiceModel.FaultException).OuterXml;
            }
            else if (exception is System.ServiceModel.CommunicationException)
            {
                errorContent = BuildErrorXmlNodeFromCommunicationException(exception as System.ServiceModel.CommunicationException).OuterXml;
            }
            else
            {
                errorContent = BuildErrorXmlNodeFromOtherException(exception).OuterXml;
            }

            return errorContent;
        }

        /// <summary>
        /// Builds &lt;method&gt;&lt;ErrorData&gt;&lt;ErrorInformation&gt;, which holds Code and
        /// Reason, then Language, Source and Detail when present, then one SubFaultCode per
        /// sub-code level. The root element is named after the operation.
        /// </summary>
        private XmlNode BuildErrorXmlNodeFromFaultException(FaultException exception)
        {
            XmlDocument result = new XmlDocument();

            XmlElement responseElement = result.CreateElement(_methodName);
            result.AppendChild(responseElement);

            XmlNode errorInformation = responseElement.AppendChild(result.CreateElement("ErrorData")).AppendChild(result.CreateElement("ErrorInformation"));
            XmlNode codeNode = errorInformation.AppendChild(result.CreateElement("Code"));
            // Receiver and sender faults use the SOAP 1.1 names "Server" and "Client". Any other
            // code keeps its own name.
            if (exception.Code.IsReceiverFault)
            {
                codeNode.InnerText = "Server";
            }
            else if (exception.Code.IsSenderFault)
            {
                codeNode.InnerText = "Client";
            }
            else
            {
                codeNode.InnerText = exception.Code.Name;
                codeNode.Attributes.Append(result.CreateAttribute("namespace", exception.Code.Namespace));
            }
            errorInformation.AppendChild(result.CreateElement("Reason")).InnerText = exception.Message;

            // Language is the xml:lang of the reason translation matching the current culture.
            if (exception.Reason.Translations.Count > 0)
            {
                errorInformation.AppendChild(result.CreateElement("Language")).InnerText = exception.Reason.GetMatchingTranslation().XmlLang;
            }
            // The message fault is rebuilt from the exception. Its Actor becomes Source, and its
            // detail contents become Detail.
            MessageFault uncereializedDetailMessageFault = exception.CreateMessageFault();
            if (!string.IsNullOrEmpty(uncereializedDetailMessageFault.Actor))
            {
                errorInformation.AppendChild(result.CreateElement("Source")).InnerText = uncereializedDetailMessageFault.Actor;
            }
            if (uncereializedDetailMessageFault.HasDetail)
            {
                System.Xml.XmlDictionaryReader busDetailsXmlReader = uncereializedDetailMessageFault.GetReaderAtDetailContents();
                // Mono's reader starts before the detail's element; .NET's is on it already.
                busDetailsXmlReader.MoveToContent();
                errorInformation.AppendChild(result.CreateElement("Detail")).InnerXml = busDetailsXmlReader.ReadInnerXml();
            }

            AppendFaultSubCodesFromFaultException(exception, errorInformation);

            return result.DocumentElement;
        }

        /// <summary>
        /// Writes nothing when the fault code has no sub-code.
        /// </summary>
        private void AppendFaultSubCodesFromFaultException(FaultException exception, XmlNode destinationNode)
        {
            if (exception.Code.SubCode != null)
            {
                AppendFaultSubCodeFromFaultCode(exception.Code.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Each nested level is appended as a sibling SubFaultCode under the same node, outermost
        /// first. A code with sub-code A, which in turn has sub-code B, gives two SubFaultCode
        /// elements: A, then B. In each, Namespace comes before FaultCode.
        /// </summary>
        private void AppendFaultSubCodeFromFaultCode(FaultCode subcode, XmlNode destinationNode)
        {
            var destinationDocument = destinationNode.OwnerDocument;
            XmlNode newFaultCode = destinationNode.AppendChild(destinationDocument.CreateElement("SubFaultCode"));
            XmlNode newFaultCodeNamespace = newFaultCode.AppendChild(destinationDocument.CreateElement("Namespace"));
            newFaultCode.AppendChild(destinationDocument.CreateElement("FaultCode")).InnerText = subcode.Name;
            newFaultCodeNamespace.InnerText = subcode.Namespace;

            if (subcode.SubCode != null)
            {
                AppendFaultSubCodeFromFaultCode(subcode.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Same layout as a fault, with the fixed code "CommunicationError" and the exception
        /// message as Reason.
        /// </summary>
        private XmlNode BuildErrorXmlNodeFromCommunicationException(System.ServiceModel.CommunicationException e)
        {
            XmlDocument result = new XmlDocument();

            XmlElement responseElement = result.CreateElement(_methodName);
            result.AppendChild(responseElement);

            XmlNode errorInformation = responseElement.AppendChild(result.CreateElement("ErrorData")).AppendChild(result.CreateElement("ErrorInformation"));
            errorInformation.AppendChild(result.CreateElement("Code")).InnerText = "CommunicationError";
            errorInformation.AppendChild(result.CreateElement("Reason")).InnerText = e.Message;

            return result.DocumentElement;
        }

        /// <summary>
        /// Uses the same fixed code, plus a Detail holding the raw response captured by the tracing
        /// behaviour. The response is stored as XML when it parses and as escaped text otherwise,
        /// for example a malformed HTML error page.
        /// </summary>
        private XmlNode BuildErrorXmlNodeFromOtherException(Exception e)
        {
            XmlDocument result = new XmlDocument();

            XmlElement responseElement = result.CreateElement(_methodName);
            result.AppendChild(responseElement);

            XmlNode errorInformation = responseElement.AppendChild(result.CreateElement("ErrorData")).AppendChild(result.CreateElement("ErrorInformation"));
            errorInformation.AppendChild(result.CreateElement("Code")).InnerText = "CommunicationError";
            errorInformation.AppendChild(result.CreateElement("Reason")).InnerText = e.Message;
            if (_tracingBehaviour != null)
            {
                XmlNode unformattedDetail = errorInformation.AppendChild(result.CreateElement("Detail"));
                try
                {
                    unformattedDetail.InnerXml = _tracingBehaviour.ResponseString;
                }
                catch (XmlException)
                {
                    unformattedDetail.InnerText = _tracingBehaviour.ResponseString;
                }
            }

            return result.DocumentElement;
        }


        /// <summary>An address header as a message header, written as it is (Mono's ToMessageHeader is not implemented).</summary>
        private class AddressMessageHeader : MessageHeader
        {
            private readonly AddressHeader _header;
            public AddressMessageHeader(AddressHeader header) { _header = header; }
            public override string Name { get { return _header.Name; } }
            public override string Namespace { get { return _header.Namespace; } }
            /// <summary>
            /// Writes the contents through the address header's own writer.
            /// </summary>
            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                _header.WriteAddressHeaderContents(writer);
            }
        }

        /// <summary>
        /// Parses the call XML, which has already been stripped of its header nodes, and lets the
        /// method wrapper map it to the argument array.
        /// </summary>
        private object[] BuildArgsForMethodCall(string xml)
        {
            XmlDocument xmlCall = new XmlDocument();
            xmlCall.LoadXml(xml);
            // DocumentElement is used as the root, so an XML declaration or leading comment is
            // skipped.
            XmlNode baseNode = xmlCall.DocumentElement;
            if (baseNode != null)
            {
                return _methodWrapper.BuildObjectForMethodCall(baseNode);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when the node's child names match the parameter names in count and every child name
        /// is in the list. Because only membership is checked, children "a","a" against ["a","b"]
        /// still match: the counts are 2 and 2 and "a" is present. A node with no children matches
        /// only an empty list.
        /// </summary>
        private bool ChildNodesMatch(XmlNode thisNode, List<string> paramNames)
        {
            if (thisNode.ChildNodes.Count == 0)
            {
                return (paramNames.Count == 0);
            }

            if (paramNames.Count != thisNode.ChildNodes.Count)
            {
                return false;
            }
            foreach (XmlNode node in thisNode.ChildNodes)
            {
                if (!paramNames.Contains(node.Name))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
