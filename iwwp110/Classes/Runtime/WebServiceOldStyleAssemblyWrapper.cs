/*
 * Wraps a generated SOAP client proxy type, loaded from an assembly, so that one web method can be
 * called with XML in and XML out. The constructor finds the proxy type by simple name, maps
 * response schema elements to proxy header properties and prepares a method wrapper.
 * ConstructCaller then creates the proxy instance and applies the URL, SOAP version, credentials
 * and timeout. LoadCallData moves the custom HTTP header nodes out of the request XML, sets SOAP
 * header properties on the proxy and builds the argument array, and DoCall invokes the method by
 * reflection. Results land in OutputXml, or in ErrorXml for SOAP and web faults, with response
 * header objects and optionally cookies added after the call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Lanrinex;
using solvelio;
using solvelio.Interfaces.Runtime;
using Tool.Interfaces.Runtime;
using System.Web.Services.Protocols;
using System.Net;
using System.Xml.Schema;
using Tool.Enums.Runtime;
using Tool.Controls.OAuth2;
using System.Security.Cryptography.X509Certificates;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Calls must run in the order ConstructCaller, LoadCallData, DoCall, because the last two read
    /// the proxy instance and its URL. Credentials chosen by the authentication setters are applied
    /// only when ConstructCaller builds a new proxy, which happens on the first call or when the
    /// service URI changes.
    /// </summary>
    class WebServiceOldStyleAssemblyWrapper : IWebServiceAssemblyWrapper, IWebServiceAssemblyWrapperWithCertificate, IOAUTH2Authorization
    {
        private string _serviceClientName;
        private string _methodName;
        /// <summary>
        /// The proxy instance. It is null until ConstructCaller runs and is reused across calls
        /// while the service URI stays the same.
        /// </summary>
        private object _caller = null;
        private Assembly _webServiceAssembly;
        /// <summary>
        /// The argument array for the reflected call, rebuilt by each LoadCallData. InvokeMember
        /// writes ref and out values back into this array.
        /// </summary>
        private object[] _callArgs = null;
        private string _outputXml = string.Empty;
        private string _errorXml = string.Empty;
        private WebServiceAssemblyMethodInfoWrapper _methodWrapper;
        /// <summary>
        /// Keyed by the proxy type's full name. The constructor throws if this is still empty after
        /// scanning the assembly.
        /// </summary>
        private Dictionary<string, WebServiceAssemblyServiceWrapper> _availableServices = null;
        private string _username;
        private string _password;
        private string _domain;
        /// <summary>
        /// The URI used for the current proxy. ConstructCaller compares against it to decide
        /// whether a new proxy is needed.
        /// </summary>
        private string _lastServiceUri = string.Empty;
        private XmlSchemaSet _inputSchemaSet = null;
        private XmlSchemaSet _outputSchemaSet = null;
        private WsdlAuthenticationType _authType;
        /// <summary>
        /// Keyed by response node name, for example "AuthHeader" for a proxy property named
        /// "AuthHeaderValue". Both header dictionaries share these keys, so a schema and its
        /// wrapper can be paired when the output is built.
        /// </summary>
        private Dictionary<string, XmlSchemaElement> _outputSoapHeaderPropertySchemas = null;
        private Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> _outputSoapHeaderPropertyWrappers = null;
        private string _cookies;
        /// <summary>
        /// The headers sent with the next call. LoadCallData rebuilds it from _optionHttpHeaders
        /// plus the headers found in the request XML.
        /// </summary>
        private Dictionary<string, string> _customHttpHeaders = new Dictionary<string, string>();
        /// <summary>
        /// A snapshot of the constructor headers. Every LoadCallData starts from it, so headers
        /// from one call never carry into the next.
        /// </summary>
        private Dictionary<string, string> _optionHttpHeaders;
        private IWebServiceNamespaceResolver _namespaceResolver = null;
        private X509Certificate2 _certificate;
        /// <summary>
        /// The Authorization header value, computed once by SetOAUTH2Authorisation. DoCall adds it
        /// when the auth type is OAUTH2.
        /// </summary>
        private string _oauth2Header;

        public string OutputXml
        {
            get { return _outputXml; }
        }

        public string ErrorXml
        {
            get { return _errorXml; }
        }

        /// <summary>
        /// When true, DoCall replaces Cookies with the cookies the proxy holds for its URL after
        /// the call.
        /// </summary>
        public bool AllowCookiesMapping { get; set; }

        /// <summary>
        /// Set from the cookies string passed to LoadCallData, and overwritten by DoCall only when
        /// AllowCookiesMapping is true.
        /// </summary>
        public string Cookies
        {
            get { return _cookies; }
        }

        /// <summary>
        /// DoCall passes every custom header value through this resolver, so it must be set before
        /// a call on a proxy that exposes a CustomHttpHeaders field.
        /// </summary>
        public IWebServiceNamespaceResolver NamespaceResolver
        {
            get
            {
                return _namespaceResolver;
            }
            set
            {
                _namespaceResolver = value;
            }
        }

        /// <summary>
        /// Headers from the options are gathered first, InputHttpHeaders before
        /// GlobalInputHttpHeaders. If the same name appears in both, the method-level value is
        /// kept.
        /// </summary>
        public WebServiceOldStyleAssemblyWrapper(Assembly thisWebServiceAssembly, string serviceClientName, Options opts)
        {
            _methodName = opts.MethodName;
            _inputSchemaSet = opts.InputMessageSchema;
            _outputSchemaSet = opts.OutputMessageSchema;
            _serviceClientName = serviceClientName;
            _webServiceAssembly = thisWebServiceAssembly;
            _authType = WsdlAuthenticationType.None;
            _availableServices = new Dictionary<string, WebServiceAssemblyServiceWrapper>();
            _caller = null;
            _lastServiceUri = string.Empty;
            _outputSoapHeaderPropertySchemas = new Dictionary<string, XmlSchemaElement>();
            _outputSoapHeaderPropertyWrappers = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            SetCustomHttpHeaders(opts.InputHttpHeaders);
            SetCustomHttpHeaders(opts.GlobalInputHttpHeaders);
            _optionHttpHeaders = new Dictionary<string, string>(_customHttpHeaders);
            // Types are matched by simple name. If several namespaces contain a type with that
            // name, each gets a service entry, and the method wrapper comes from the last one
            // matched.
            foreach (Type definedType in _webServiceAssembly.GetExportedTypes())
            {
                if (definedType.Name == serviceClientName)
                {
                    // does this client name have soap headers?
                    // we get the output schema type
                    // then match up the schema types to the properties on the client
                    // leaving us with a hash of schema element:property info
                    XmlSchemaElement outputElement = XmlUtilities.GetMethodOutputSchemaElement(_outputSchemaSet, _methodName);
                    PropertyInfo[] properties = definedType.GetProperties();
                    // this gets a hash back that is parameter name : its schema element.
                    // we want the hash all those bits that match a property on the proxy
                    foreach (var thisItem in XmlUtilities.GetParameterSchemas(outputElement))
                    {
                        foreach (PropertyInfo thisProperty in properties)
                        {
                            // A proxy property "AuthHeaderValue" matches a parameter node
                            // "AuthHeader". A property without the Value suffix matches a node of
                            // the same name.
                            if (thisItem.Key == AlternativeNodeNameForHeaderPropertySet(thisProperty.Name))
                            {
                                // Add throws if two properties map to the same node name, for
                                // example both "Foo" and "FooValue".
                                _outputSoapHeaderPropertySchemas.Add(thisItem.Key, thisItem.Value);
                                WebServiceAssemblyPropertyInfoWrapper newWrapper = new WebServiceAssemblyPropertyInfoWrapper(thisProperty);
                                _outputSoapHeaderPropertyWrappers.Add(thisItem.Key, newWrapper);
                                // now inject the schema element in to the wrapper for property access from it
                                newWrapper.OutputSchemaElement = thisItem.Value;
                                // and the schemaset to validate when we get to the point of wrappering objects
                                newWrapper.OutputSchemaSet = _outputSchemaSet;
                            }
                        }
                    }
                    // The services dictionary is keyed by FullName, and the next line looks it up
                    // by that same name.
                    _availableServices.Add(definedType.FullName, new WebServiceAssemblyServiceWrapper(definedType, opts, _outputSoapHeaderPropertySchemas));
                    _methodWrapper = _availableServices[definedType.FullName].Methods[_methodName];
                    _methodWrapper.WebServiceAssembly = _webServiceAssembly;
                    _methodWrapper.OutputXmlSchemaSet = _outputSchemaSet;
                    _methodWrapper.DumpMethodParams();
                }
            }
            // The dictionary is empty here only when no exported type has the given simple name.
            if (_availableServices.Count < 1)
            {
                throw new NamedServiceClientNotFoundException(_serviceClientName + " is not defined in this assembly");
            }
        }

        public void ConstructCaller(string serviceUri, SoapProtocolVersion soapVersion)
        {
            // A new proxy is built only when none exists or the URI differs from the last one.
            // Otherwise the existing proxy is reused, together with the credentials it was given.
            if (_caller == null || serviceUri != _lastServiceUri)
            {
                // The URI is stored before the proxy is created. The next call with the same URI
                // therefore reuses this proxy, even when an empty URI leaves the proxy's own Url
                // in place.
                _lastServiceUri = serviceUri;

                _caller = _webServiceAssembly.CreateInstance(_serviceClientName);
                // The created object must be a SoapHttpClientProtocol; any other type makes these
                // casts throw InvalidCastException.
                WebClientProtocol caller = (WebClientProtocol)_caller;

                SoapHttpClientProtocol soapCaller = (SoapHttpClientProtocol)_caller;
                soapCaller.SoapVersion = soapVersion;

                Type callerType = _caller.GetType();

                // An empty URI keeps the default Url compiled into the proxy.
                if (serviceUri != "")
                {
                    caller.Url = serviceUri;
                }

                // and then setup authentication
                if (_authType != WsdlAuthenticationType.None)
                {
                    CredentialCache cache = new CredentialCache();
                    switch (_authType)
                    {
                        case WsdlAuthenticationType.Basic:
                            // there are two sorts of caller, a web client thingamy and a soap caller thingamy
                            cache.Add(new Uri(caller.Url), "Basic", new NetworkCredential(_username, _password));
                            caller.Credentials = cache;
                            break;
                        case WsdlAuthenticationType.Digest:
                            // there are two sorts of caller, a web client thingamy and a soap caller thingamy
                            cache.Add(new Uri(caller.Url), "Digest", new NetworkCredential(_username, _password));
                            caller.Credentials = cache;
                            break;
                        case WsdlAuthenticationType.WindowsNamed:
                            // Named Windows credentials are registered for both Negotiate and
                            // NTLM, so they apply to whichever of the two schemes the server
                            // offers.
                            cache.Add(new Uri(caller.Url), "Negotiate", new NetworkCredential(_username, _password, _domain));
                            cache.Add(new Uri(caller.Url), "NTLM", new NetworkCredential(_username, _password, _domain));
                            caller.Credentials = cache;
                            break;
                        case WsdlAuthenticationType.WindowsTransparent:
                            // The process's own identity is used, so no username, password or
                            // domain is read.
                            caller.UseDefaultCredentials = true;
                            break;

                        case WsdlAuthenticationType.X509:
                            // The certificate stored by SetCertificateAuthentication is added to
                            // the proxy's client certificate collection. OAUTH2 has no case here;
                            // its header is added in DoCall.
                            CertificateHelper.SetCertificate(_certificate, soapCaller.ClientCertificates);
                            break;
                    }
                }

                // WebClientProtocol.Timeout is in milliseconds, so the setting is treated as
                // seconds: a value of 30 gives 30000.
                if (_caller is WebClientProtocol)
                {
                    (_caller as WebClientProtocol).Timeout = 1000 * GlobalSettings.Instance.ConnectionTimeout;
                }
            }
        }

        /// <summary>
        /// Turns the semicolon-separated cookie string into a CookieContainer scoped to the proxy's
        /// host with path "/". The container is then assigned through the proxy's CookieContainer
        /// property by reflection.
        /// </summary>
        private void SetCookies()
        {
            if (!string.IsNullOrEmpty(_cookies))
            {
                // Names are trimmed, so "a=1; b=2" gives the name "b".
                string[] cookieComponents = _cookies.Split(';');
                string hostnameOfService = new Uri(((WebClientProtocol)_caller).Url).Host;
                CookieContainer container = new CookieContainer();
                foreach (string thisCookieNameValuePair in cookieComponents)
                {
                    // Only pieces with exactly one '=' are kept, so "a=x=y" and the empty piece
                    // after a trailing ';' are both skipped. The value itself is not trimmed.
                    string[] parts = thisCookieNameValuePair.Split('=');
                    if (parts.Length == 2)
                    {
                        container.Add(new System.Net.Cookie(parts[0].Trim(), parts[1], "/", hostnameOfService));
                    }
                }
                // The container is assigned only when at least one cookie was parsed. A string
                // with no valid pairs leaves the proxy's existing container untouched.
                if (container.Count > 0)
                {
                    PropertyInfo property = _caller.GetType().GetProperty("CookieContainer");
                    property.GetSetMethod().Invoke(_caller, new object[] { container });
                }
            }
        }

        /// <summary>
        /// Like the other authentication setters, this only records the choice. ConstructCaller
        /// applies it when it next builds a proxy.
        /// </summary>
        public void SetBasicAuthentication(string username, string password)
        {
            _authType = WsdlAuthenticationType.Basic;
            _username = username;
            _password = password;
        }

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

        public void SetNamedWindowsAuthentication(string username, string password, string domain)
        {
            _authType = WsdlAuthenticationType.WindowsNamed;
            _username = username;
            _password = password;
            _domain = domain;
        }

        /// <summary>
        /// Verification runs first, so if it throws, the previous auth type and certificate stay in
        /// place.
        /// </summary>
        public void SetCertificateAuthentication(X509Certificate2 certificate)
        {
            CertificateHelper.PerformRuntimeX509Verification(certificate);
            _authType = WsdlAuthenticationType.X509;
            _certificate = certificate;
        }

        /// <summary>
        /// The header is signed against the constructed caller's URL, the overriding one or else
        /// the proxy's own, so it follows ConstructCaller; before that the URL is empty.
        /// </summary>
        public void SetOAUTH2Authorisation(string accessTokenVariable, string consumerSecret, string consumerKey, string refreshTokenVariable, string signatureMethod)
        {
            // The refresh token is fetched before the access token is read from its variable. The
            // resulting header is fixed at this point and is not recomputed for each call.
            OAUTH2TokenManager manager = new OAUTH2TokenManager();
            manager.GetRefreshToken(refreshTokenVariable, false);
            string accessToken = manager.GetAccessToken(accessTokenVariable);
            _authType = WsdlAuthenticationType.OAUTH2;
            // The header is signed for an HTTP POST, with no token secret and no query parameters.
            _oauth2Header = OAuth2Helper.CreateAuthorizationHeader(new AuthorizationData
            {
                ConsumerSecret = consumerSecret,
                Key = consumerKey,
                Token = accessToken,
                TokenSecret = null,
                Url = _caller != null ? ((WebClientProtocol)_caller).Url : _lastServiceUri,
                HttpMethod = "POST",
                SignatureMethod = signatureMethod,
                QueryParameters = new Dictionary<string, string>()
            });
        }

        /// <summary>
        /// The previous call's results are cleared first, so OutputXml and ErrorXml stay empty
        /// until DoCall succeeds or fails.
        /// </summary>
        public void LoadCallData(string xmlCallData, string cookies)
        {
            _callArgs = null;
            _outputXml = string.Empty;
            _errorXml = string.Empty;
            _cookies = cookies;

            // Both helpers return the headers found in this call's XML. They are merged into a
            // copy of the constructor headers, so values from earlier calls are not kept.
            Dictionary<string, string> headers = GetCustomHttpHeaders(xmlCallData);
            var configHeaders = GetGlobalCustomHttpHeaders(xmlCallData);
            _customHttpHeaders = new Dictionary<string, string>(_optionHttpHeaders);
            // The header nodes are stripped before the XML is used for SOAP header properties and
            // arguments, so they are never read as method parameters.
            xmlCallData = RemoveCustomHttpHeadersNode(xmlCallData);
            xmlCallData = RemoveGlobalCustomHttpHeadersNode(xmlCallData);
            // Constructor headers win over request headers, and request HttpHeaders win over
            // GlobalHttpHeaders. For example, if "X-A" is "1" in the options and "2" in
            // HttpHeaders, "1" is sent.
            foreach (KeyValuePair<string, string> thisHeader in headers)
            {
                if (!_customHttpHeaders.ContainsKey(thisHeader.Key))
                {
                    _customHttpHeaders.Add(thisHeader.Key, thisHeader.Value);                   
                }
            }
            foreach (KeyValuePair<string, string> thisHeader in configHeaders)
            {
                if (!_customHttpHeaders.ContainsKey(thisHeader.Key))
                {
                    _customHttpHeaders.Add(thisHeader.Key, thisHeader.Value);
                }
            }

            try
            {
                // SOAP header properties are set on the proxy before the arguments are built. Both
                // steps need the proxy created by ConstructCaller.
                SetCallerPropertiesForMethodCall(xmlCallData);
            }
            catch (Exception thisException)
            {
                WebServiceRuntimeTracer.Tracer.TraceException("Setting Soap Header properties for method call", thisException);
                throw thisException;
            }

            try
            {
                _callArgs = BuildArgsForMethodCall(xmlCallData);
                // Cookies are set after the arguments and take their domain from the proxy's
                // current Url.
                SetCookies();
            }
            catch (Exception thisException)
            {
                WebServiceRuntimeTracer.Tracer.TraceException("Building args for method call", thisException);
                throw thisException;
            }
        }

        /// <summary>
        /// Removes the HttpHeaders child of the root, matched by qualified Name, so a prefixed
        /// element is not removed. If several exist, foundNode ends on the last one and only that
        /// one is removed. Any parse failure returns the input unchanged.
        /// </summary>
        private string RemoveCustomHttpHeadersNode(string xml)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                XmlNode foundNode = null;

                foreach (XmlNode thisNode in doc.DocumentElement.ChildNodes)
                {
                    if (thisNode.Name == "HttpHeaders")
                    {
                        foundNode = thisNode;
                    }
                }
                if (foundNode != null)
                {
                    doc.DocumentElement.RemoveChild(foundNode);
                }
            }
            catch (Exception)
            {
                return xml;
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Works the same way as RemoveCustomHttpHeadersNode but matches by LocalName, so
        /// "x:GlobalHttpHeaders" is removed too.
        /// </summary>
        private string RemoveGlobalCustomHttpHeadersNode(string xml)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                XmlNode foundNode = null;

                foreach (XmlNode thisNode in doc.DocumentElement.ChildNodes)
                {
                    if (thisNode.LocalName == "GlobalHttpHeaders")
                    {
                        foundNode = thisNode;
                    }
                }
                if (foundNode != null)
                {
                    doc.DocumentElement.RemoveChild(foundNode);
                }
            }
            catch (Exception)
            {
                return xml;
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Requires ConstructCaller and LoadCallData to have run. On success it fills OutputXml; on
        /// a SOAP or web fault it fills ErrorXml and rethrows.
        /// </summary>
        public void DoCall()
        {
            Type callerType = _caller.GetType();
            object returnValue = null;

            try
            {
                // Headers are passed only when the proxy class has a public field named
                // CustomHttpHeaders. Otherwise _customHttpHeaders is not sent with this call.
                FieldInfo CustomHttpHeadersField = callerType.GetField("CustomHttpHeaders");
                if (CustomHttpHeadersField != default(FieldInfo))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>();

                    foreach (KeyValuePair<string, string> thisHeader in _customHttpHeaders)
                    {
                        // Values are expanded at call time through the namespace resolver, so the
                        // same stored header can produce different text on different calls.
                        headers.Add(thisHeader.Key, _namespaceResolver.ExpandText(thisHeader.Value));
                    }

                    if (_authType == WsdlAuthenticationType.OAUTH2)
                    {
                        // If a custom header is already named Authorization, this Add throws, and
                        // the general catch below traces and rethrows the exception.
                        headers.Add("Authorization", _oauth2Header);
                    }

                    CustomHttpHeadersField.SetValue(_caller, headers);
                }
                WebServiceRuntimeTracer.Tracer.DebugTrace("Calling Web Service", "invoking web service method call");
                // InvokeMember wraps any exception thrown by the proxy method in a
                // TargetInvocationException, which is handled below.
                returnValue = callerType.InvokeMember(_methodName,
                                                      BindingFlags.InvokeMethod,
                                                      null,
                                                      _caller,
                                                      _callArgs);
            }

            // faults manifest themselves here as soap exceptions
            catch (TargetInvocationException thisException)
            {
                // SOAP and web faults are turned into ErrorXml without tracing. Other inner
                // exceptions are traced and rethrown with no ErrorXml.
                if (thisException.InnerException is SoapException || thisException.InnerException is WebException)
                {
                    _errorXml = BuildErrorXmlFromException(thisException.InnerException);
                    throw thisException;
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.TraceException("Web Service Call", thisException);
                    throw thisException;
                }
            }
            catch (Exception thisException)
            {
                WebServiceRuntimeTracer.Tracer.TraceException("Web Service Call", thisException);
                throw thisException;
            }

            // Runs only after a successful call. The ref and out values written into _callArgs are
            // passed along with the return value.
            _outputXml = _methodWrapper.BuildXmlFromMethodOutput(returnValue, _callArgs);

            // Response SOAP header objects read from the proxy are appended after the method
            // output.
            _outputXml = InsertCallerPropertiesForOldStyleSoapHeadersIntoOutputXml(_caller, _outputXml);

            if (AllowCookiesMapping)
            {
                // The cookies are read back from the proxy, for example "sid=abc;", so the next
                // LoadCallData can pass them in again.
                _cookies = GetCookies();
            }
        }

        /// <summary>
        /// For each response header mapped in the constructor, reads the proxy's
        /// "&lt;node&gt;Value" property. When that value is not null, it is serialised through its
        /// wrapper and appended under the first child of the output document.
        /// </summary>
        private string InsertCallerPropertiesForOldStyleSoapHeadersIntoOutputXml(object caller, string xmlSoFar)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlSoFar);
            XmlNode docNode = doc.FirstChild;
            // Soap headers
            foreach (KeyValuePair<string, XmlSchemaElement> thisOutputSoapHeaderPropertySchema in _outputSoapHeaderPropertySchemas)
            {
                WebServiceAssemblyPropertyInfoWrapper wrapper = _outputSoapHeaderPropertyWrappers[thisOutputSoapHeaderPropertySchema.Key];
                wrapper.WebServiceAssembly = _webServiceAssembly;
                // The key "AuthHeader" becomes the property "AuthHeaderValue"; a key that already
                // ends in Value is used as it is.
                string headerPropertyName = AlternativePropertyNameForHeaderPropertyGet(thisOutputSoapHeaderPropertySchema.Key);
                object soapHeaderObject = _caller.GetType().InvokeMember(headerPropertyName,
                                                                         BindingFlags.GetProperty, null, _caller, new object[] { });
                if (soapHeaderObject != null)
                {
                    string soapHeaderNodeText = wrapper.CreateXmlFromObject(soapHeaderObject);
                    XmlDocumentFragment newFragment = doc.CreateDocumentFragment();
                    newFragment.InnerXml = soapHeaderNodeText;
                    docNode.AppendChild(newFragment);
                }
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Each cookie is written as name=value followed by ';', so two cookies give "a=1;b=2;".
        /// That string splits back cleanly in SetCookies, where the empty last piece is skipped. An
        /// empty string is returned when the proxy has no container.
        /// </summary>
        private string GetCookies()
        {
            Type callerType = _caller.GetType();
            string cookies = string.Empty;
            CookieContainer container = (callerType.GetProperty("CookieContainer").GetGetMethod().Invoke(_caller, null)) as CookieContainer;
            if (container != null)
            {
                foreach (Cookie thisCookie in container.GetCookies(new Uri(((WebClientProtocol)_caller).Url)))
                {
                    cookies += string.Format("{0}={1};", thisCookie.Name, thisCookie.Value);
                }
            }
            return cookies;
        }

        /// <summary>
        /// Any exception other than a SoapException or WebException gives an empty string. DoCall
        /// calls this only with those two types.
        /// </summary>
        private string BuildErrorXmlFromException(Exception exception)
        {
            string errorXml;
            if (exception is SoapException)
            {
                errorXml = BuildErrorXmlNodeFromSoapException(exception as SoapException).OuterXml;
            }
            else if (exception is WebException)
            {
                errorXml = BuildErrorXmlNodeFromWebException(exception as WebException).OuterXml;
            }
            else
            {
                errorXml = "";
            }
            return errorXml;
        }

        /// <summary>
        /// Builds &lt;method&gt;&lt;ErrorData&gt;&lt;ErrorInformation&gt; containing Code, Reason,
        /// Language and Source. The service's detail node follows, imported into this document, and
        /// then any subcodes.
        /// </summary>
        private XmlNode BuildErrorXmlNodeFromSoapException(SoapException exception)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement rootElement = doc.CreateElement(_methodName);
            doc.AppendChild(rootElement);
            XmlNode eiNode = rootElement.AppendChild(doc.CreateElement("ErrorData")).AppendChild(doc.CreateElement("ErrorInformation"));
            eiNode.AppendChild(doc.CreateElement("Code")).InnerText = GetFaultCodeValueFromSoapException(exception);
            eiNode.AppendChild(doc.CreateElement("Reason")).InnerText = exception.Message;
            eiNode.AppendChild(doc.CreateElement("Language")).InnerText = exception.Lang;
            eiNode.AppendChild(doc.CreateElement("Source")).InnerText = exception.Actor;
            // Add node provided by the service
            if (exception.Detail != null)
            {
                // The detail belongs to another XmlDocument, so it must be deep-imported before it
                // can be appended here.
                XmlNode serviceNode = doc.ImportNode(exception.Detail, true);
                eiNode.AppendChild(serviceNode);
            }
            // Optional subcode
            AppendFaultSubCodesFromSoapException(exception, eiNode);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Network faults carry no SOAP code, so Code is always CommunicationError. Reason holds
        /// the message and, on a new line, the inner exception's message when there is one.
        /// </summary>
        public XmlNode BuildErrorXmlNodeFromWebException(WebException exception)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement rootElement = doc.CreateElement(_methodName);
            doc.AppendChild(rootElement);
            XmlNode eiNode = rootElement.AppendChild(doc.CreateElement("ErrorData")).AppendChild(doc.CreateElement("ErrorInformation"));
            eiNode.AppendChild(doc.CreateElement("Code")).InnerText = "CommunicationError";
            XmlNode reasonNode = eiNode.AppendChild(doc.CreateElement("Reason"));
            string errorText = exception.Message;
            if (exception.InnerException != null)
            {
                errorText += "\r\n";
                errorText += exception.InnerException.Message;
            }

            reasonNode.InnerText = errorText;

            return doc.DocumentElement;
        }

        /// <summary>
        /// The SoapException helper checks run first. The remaining codes are compared with the
        /// SOAP 1.2 subcode constants, and anything unmatched gives Unknown.
        /// </summary>
        private string GetFaultCodeValueFromSoapException(SoapException exception)
        {
            if (SoapException.IsServerFaultCode(exception.Code))
            {
                return "Server";
            }
            else if (SoapException.IsClientFaultCode(exception.Code))
            {
                return "Client";
            }
            else if (SoapException.IsMustUnderstandFaultCode(exception.Code))
            {
                return "MustUnderstand";
            }
            else if (SoapException.IsVersionMismatchFaultCode(exception.Code))
            {
                return "VersionMismatch";
            }
            else if (exception.Code == Soap12FaultCodes.DataEncodingUnknownFaultCode)
            {
                return "DataEncodingUnknown";
            }
            else if (exception.Code == Soap12FaultCodes.EncodingMissingIdFaultCode)
            {
                return "EncodingMissingId";
            }
            else if (exception.Code == Soap12FaultCodes.EncodingUntypedValueFaultCode)
            {
                return "EncodingUntypedValue";
            }
            else if (exception.Code == Soap12FaultCodes.RpcBadArgumentsFaultCode)
            {
                return "RpcBadArguments";
            }
            else if (exception.Code == Soap12FaultCodes.RpcProcedureNotPresentFaultCode)
            {
                return "RpcProcedureNotPresent";
            }
            else // unknown
            {
                return "Unknown";
            }
        }

        private void AppendFaultSubCodesFromSoapException(SoapException exception, XmlNode destinationNode)
        {
            // Optional subcode
            if (exception.SubCode != null)
            {
                AppendFaultSubCodeFromSoapFaultSubCode(exception.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Each subcode becomes a SubFaultCode element with Namespace and FaultCode children.
        /// Nested subcodes are appended to the same destination node, so a chain of two gives two
        /// sibling SubFaultCode elements, outermost first.
        /// </summary>
        private void AppendFaultSubCodeFromSoapFaultSubCode(SoapFaultSubCode subcode, XmlNode destinationNode)
        {
            XmlDocument doc = destinationNode.OwnerDocument;
            XmlNode subCodeNode = destinationNode.AppendChild(doc.CreateElement("SubFaultCode"));
            // Namespace is appended before FaultCode, so it comes first even though its text is
            // set afterwards.
            XmlNode ns = subCodeNode.AppendChild(doc.CreateElement("Namespace"));
            subCodeNode.AppendChild(doc.CreateElement("FaultCode")).InnerText = subcode.Code.Name;
            ns.InnerText = subcode.Code.Namespace;
            // Recursion
            if (subcode.SubCode != null)
            {
                AppendFaultSubCodeFromSoapFaultSubCode(subcode.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Uses the document element as the parameters root, so an XML declaration or a leading
        /// comment is skipped.
        /// </summary>
        private object[] BuildArgsForMethodCall(string xml)
        {
            object[] result;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode docNode = doc.DocumentElement;

            if (docNode != null)
            {
                // The wrapper turns the root's content into the argument array that InvokeMember
                // receives.
                result = _methodWrapper.BuildObjectForMethodCall(docNode);
            }
            else
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Tries every public property of the proxy, looking each one up as a request node named
        /// after the property minus any Value suffix. Only non-null results are assigned, so
        /// properties with no matching node keep their current value.
        /// </summary>
        private void SetCallerPropertiesForMethodCall(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode docNode = doc.DocumentElement;
            if (docNode != null)
            {
                Type callerType = _caller.GetType();
                PropertyInfo[] properties = _caller.GetType().GetProperties();
                foreach (var thisProperty in properties)
                {
                    WebServiceAssemblyPropertyInfoWrapper wrapper = new WebServiceAssemblyPropertyInfoWrapper(thisProperty);
                    wrapper.WebServiceAssembly = _webServiceAssembly;
                    // The method's input schema element gives the wrapper the schema for the named
                    // child. For example, the property "AuthHeaderValue" looks for the node
                    // "AuthHeader".
                    wrapper.SetInputParentSchemaElement(XmlUtilities.GetMethodInputSchemaElement(_inputSchemaSet, _methodName), AlternativeNodeNameForHeaderPropertySet(thisProperty.Name));
                    object soapHeaderValue = wrapper.BuildObjectForPropertySet(docNode, AlternativeNodeNameForHeaderPropertySet(thisProperty.Name));
                    if (soapHeaderValue != null)
                    {
                        object[] argument = new object[1];
                        argument[0] = soapHeaderValue;
                        callerType.InvokeMember(thisProperty.Name,
                                                BindingFlags.SetProperty,
                                                null,
                                                _caller,
                                                argument);
                        WebServiceRuntimeTracer.Tracer.DebugTrace("setting property on old style web reference", string.Format("{0}={1}", thisProperty.Name, soapHeaderValue.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Only headers with AllowMapping false are stored, and the first value for a name wins, so
        /// later sources cannot override earlier ones.
        /// </summary>
        private void SetCustomHttpHeaders(Collection<Header> httpHeaders)
        {
            foreach (Header item in httpHeaders)
            {
                if (!item.AllowMapping)
                {
                    if (!_customHttpHeaders.ContainsKey(item.Name))
                    {
                        _customHttpHeaders.Add(item.Name, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the children of every root-level HttpHeaders element, matched by qualified Name,
        /// into name and inner-text pairs. The first value for a repeated name is kept.
        /// </summary>
        private Dictionary<string, string> GetCustomHttpHeaders(string xmlCallData)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlCallData);

            foreach (XmlNode thisChild in doc.DocumentElement.ChildNodes)
            {
                if (thisChild.Name == "HttpHeaders")
                {
                    foreach (XmlNode thisHttpHeader in thisChild.ChildNodes)
                    {
                        if (!headers.ContainsKey(thisHttpHeader.Name))
                        {
                            headers.Add(thisHttpHeader.Name, thisHttpHeader.InnerText);
                        }
                    }
                }
            }
            return headers;
        }

        /// <summary>
        /// Matches GlobalHttpHeaders and its children by LocalName, so prefixes are dropped:
        /// "x:Token" becomes the header "Token".
        /// </summary>
        private Dictionary<string, string> GetGlobalCustomHttpHeaders(string xmlCallData)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlCallData);

            foreach (XmlNode thisChild in doc.DocumentElement.ChildNodes)
            {
                if (thisChild.LocalName == "GlobalHttpHeaders")
                {
                    foreach (XmlNode thisHttpHeader in thisChild.ChildNodes)
                    {
                        if (!headers.ContainsKey(thisHttpHeader.LocalName))
                        {
                            headers.Add(thisHttpHeader.LocalName, thisHttpHeader.InnerText);
                        }
                    }
                }
            }
            return headers;
        }

        /// <summary>
        /// Strips a trailing Value to get the XML node name. "AuthHeaderValue" gives "AuthHeader",
        /// and "Value" alone gives an empty string.
        /// </summary>
        private string AlternativeNodeNameForHeaderPropertySet(string nodeName)
        {
            string result;
            if (nodeName.EndsWith("Value"))
            {
                result = nodeName.Remove(nodeName.Length - "Value".Length);
            }
            else
            {
                result = nodeName;
            }
            return result;
        }

        /// <summary>
        /// Appends Value unless the name already ends in it, so "AuthHeader" gives
        /// "AuthHeaderValue" and "AuthHeaderValue" stays the same.
        /// </summary>
        private string AlternativePropertyNameForHeaderPropertyGet(string nodeName)
        {
            string result;
            if (!nodeName.EndsWith("Value"))
            {
                result = String.Format("{0}Value", nodeName);
            }
            else
            {
                result = nodeName;
            }
            return result;
        }
    }
}
