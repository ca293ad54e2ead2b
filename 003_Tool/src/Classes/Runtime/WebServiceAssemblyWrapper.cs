/*
 * Calls one method of a WCF client type that is found by reflection in a loaded assembly. The
 * constructor finds the client type and the method's wrapper, and the Set...Authentication calls
 * record credentials. ConstructCaller builds or reuses the client instance for a binding and
 * endpoint. LoadCallData turns the input XML into call arguments and can attach a cookie
 * behaviour, and DoCall invokes the method and fills OutputXml, ErrorXml and Cookies. The calls
 * must come in that order, because cookie mapping in LoadCallData and DoCall both read the client
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using Tool.Enums.Runtime;

namespace Tool.Classes.Runtime
{
    internal class WebServiceAssemblyWrapper : Tool.Interfaces.Runtime.IWebServiceAssemblyWrapper
    {
        private string _serviceClientName;
        private string _methodName;
        /// <summary>
        /// Client instance created by ConstructCaller; it is null until then, so ConstructCaller
        /// must run before DoCall and before LoadCallData with cookie mapping.
        /// </summary>
        private object _caller;
        private Assembly _webServiceAssembly;
        private object[] _callArgs;
        private string _outputXml;
        private string _errorXml;
        private XmlSchemaSet _inputSchemaSet;

        /// <summary>
        /// Wrapper of the requested method on the last matching type; it turns input XML into
        /// arguments and turns return and out values into output XML.
        /// </summary>
        private WebServiceAssemblyMethodInfoWrapper _methodWrapper;
        /// <summary>
        /// Matching client types keyed by full name; besides holding the wrappers, its count shows
        /// whether any type matched.
        /// </summary>
        private Dictionary<string, WebServiceAssemblyServiceWrapper> _availableServices;

        public string OutputXml
        {
            get { return _outputXml; }
        }

        public string ErrorXml
        {
            get { return _errorXml; }
        }

        private string _username;
        private string _password;
        private string _domain;
        /// <summary>
        /// Set by the most recent Set...Authentication call and read only when ConstructCaller
        /// builds a new instance.
        /// </summary>
        private WsdlAuthenticationType _authType;

        /// <summary>
        /// Endpoint URI of the current _caller; a different URI makes ConstructCaller build a new
        /// instance.
        /// </summary>
        private Uri _lastEndpointUri;

        private string _cookies;
        /// <summary>
        /// When true, ConstructCaller turns off the binding's own cookie handling, LoadCallData
        /// attaches the cookie behaviour and DoCall reads the updated cookies back.
        /// </summary>
        public bool AllowCookiesMapping { get; set; }
        public string Cookies
        {
            get { return _cookies; }
        }

        /// <summary>
        /// The behaviour attached to the channel factory, or a detached one when there is no
        /// factory; DoCall reads Cookies back from it.
        /// </summary>
        private CookieBehavior _cookieBehaviour;

        public WebServiceAssemblyWrapper(Assembly thisWebServiceAssembly, string serviceClientName, Options opts)
        {
            _methodName = opts.MethodName;

            _serviceClientName = serviceClientName;
            _webServiceAssembly = thisWebServiceAssembly;

            _authType = WsdlAuthenticationType.None;

            _availableServices = new Dictionary<string, WebServiceAssemblyServiceWrapper>();

            // initialise all the service and schema objects
            _caller = null;
            _lastEndpointUri = null;

            // Types are matched on their short name and the dictionary is keyed and read by the
            // full name; a second type with the same short name in another namespace adds a
            // second entry.
            foreach (Type type in _webServiceAssembly.GetExportedTypes())
            {
                if (type.Name == serviceClientName)
                {
                    _availableServices.Add(type.FullName, new WebServiceAssemblyServiceWrapper(type, opts, new Dictionary<string, XmlSchemaElement>()));
                    // Each matching type overwrites this field, so when several types share the
                    // short name, the wrapper of the last one is used.
                    this._methodWrapper = _availableServices[type.FullName].Methods[_methodName];
                    _methodWrapper.DumpMethodParams();
                    _methodWrapper.WebServiceAssembly = _webServiceAssembly;
                }
            }

            // A count of zero means no exported type had the short name, so there is nothing to
            // call.
            if (_availableServices.Count < 1)
            {
                throw new NamedServiceClientNotFoundException(_serviceClientName + " is not defined in this assembly");
            }
        }


        /// <summary>
        /// Construct Caller
        /// </summary>
        public void ConstructCaller(Binding binding, EndpointAddress endpointAddress)
        {
            // if the caller is already constructed and the uri has not changed, do nothing
            if (_caller == null || endpointAddress.Uri != _lastEndpointUri)
            {

                // we're going to change the caller so save the new current endpoint address
                _lastEndpointUri = endpointAddress.Uri;

                // Create a work around for a problem in WCF where you cannot send anything bigger that 65KB 
                BindingHelper helper = new BindingHelper(binding);
                // These helper calls run before the constructor arguments are built, so whatever
                // they change on the binding is in effect for the new client.
                helper.SetMaxMessageSize(endpointAddress);

                helper.MatchSecurityModeForEndpointAddress(endpointAddress);
                if (AllowCookiesMapping)
                {
                    helper.DisableDefaultCookieHandling();
                }
                // Named Windows auth with a non-empty user and domain replaces the address with
                // one that carries a UPN identity; for example, user "svc" and domain "example"
                // give "svc@example". Only the URI of the old address is kept, and its headers are
                // not carried over.
                if (_authType == WsdlAuthenticationType.WindowsNamed && _username != "" && _domain != "")
                {
                    // work around for sts nub thing
                    string principalName = string.Format("{0}@{1}", _username, _domain);
                    endpointAddress = new EndpointAddress(endpointAddress.Uri, EndpointIdentity.CreateUpnIdentity(principalName), new AddressHeader[] { });
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Constructing Caller", string.Format("added user principle name {0} to endpoint address", principalName));
                }

                // The argument order must match a client constructor that takes (Binding,
                // EndpointAddress).
                object[] constructorArgs = new object[] { binding, endpointAddress };

                // The type is looked up by _serviceClientName exactly as passed, and ignoreCase is
                // false, so the match is case-sensitive.
                _caller = _webServiceAssembly.CreateInstance(_serviceClientName, false, BindingFlags.CreateInstance, null, constructorArgs, null, null);

                // set authentication properties if they have been set
                if (_authType != WsdlAuthenticationType.None)
                {
                    // ClientCredentials is read by reflection because _caller is typed as object.
                    // Credentials from a Set...Authentication call made after this point reach the
                    // client only when a different URI causes a rebuild.
                    ClientCredentials clientCredentials = (ClientCredentials)_caller.GetType().GetProperty("ClientCredentials").GetValue(_caller, null);
                    switch (_authType)
                    {
                        case WsdlAuthenticationType.Basic:
                            clientCredentials.UserName.UserName = _username;
                            clientCredentials.UserName.Password = _password;
                            break;                        

                        case WsdlAuthenticationType.Digest:
                            clientCredentials.HttpDigest.ClientCredential = new System.Net.NetworkCredential(_username, _password);
                            break;

                        case WsdlAuthenticationType.WindowsNamed:
                            clientCredentials.Windows.ClientCredential = new System.Net.NetworkCredential(_username, _password, _domain);
                            // Impersonation level lets the service act under the supplied Windows
                            // identity.
                            clientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
                            break;

                        case WsdlAuthenticationType.WindowsTransparent:
                            // Transparent Windows auth uses the process's current logon
                            // credentials instead of the stored username and password.
                            clientCredentials.Windows.ClientCredential = (System.Net.NetworkCredential)System.Net.CredentialCache.DefaultCredentials;
                            clientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
                            break;
                    }
                }


            }
        }

        /// <summary>
        /// Must run after ConstructCaller; the behaviour is added once per endpoint, and later
        /// LoadCallData calls hand their cookies to the one already added.
        /// </summary>
        private void AddCookieBehaviourToCaller()
        {
            // get the channel factory from the caller
            ChannelFactory channelFactory = _caller.GetType().GetProperty("ChannelFactory").GetGetMethod().Invoke(_caller, null) as ChannelFactory;
            // A fresh behaviour holding the current cookies is made on each call. If the factory
            // already has one, that one is updated and kept as _cookieBehaviour instead, so this
            // code never adds a second behaviour to an endpoint.
            _cookieBehaviour = new CookieBehavior(_cookies);
            // With a null factory, _cookieBehaviour stays detached, so DoCall reads back the same
            // cookie string that was passed in.
            if (channelFactory != null)
            {
                // add this behaviour to the cache factory
                CookieBehavior added = channelFactory.Endpoint.Behaviors.Find<CookieBehavior>();
                if (added != null)
                {
                    added.Cookies = _cookies;
                    _cookieBehaviour = added;
                }
                else
                    channelFactory.Endpoint.Behaviors.Add(_cookieBehaviour);

            }
        }

        #region Authentication


        /// <summary>
        /// These setters only record the choice; ConstructCaller applies it the next time it builds
        /// a client.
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

        /// <summary>
        /// Any username, password and domain from an earlier call stay stored but are not used for
        /// this type.
        /// </summary>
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

        #endregion
        
        /// <summary>
        /// Results from a previous call are reset first so they don't carry over. The cookie string
        /// is stored before the behaviour is attached because AddCookieBehaviourToCaller reads
        /// _cookies.
        /// </summary>
        public void LoadCallData(string xmlCallData, string cookies)
        {
            _callArgs = null;
            _cookies = cookies;
            _outputXml = string.Empty;
            _errorXml = string.Empty;

            try
            {
                // Malformed or empty XML makes LoadXml throw; the exception is traced and rethrown
                // with "throw;", which keeps its stack trace, and _callArgs stays null.
                _callArgs = BuildArgsForMethodCall(xmlCallData);
                if (AllowCookiesMapping)
                {
                    AddCookieBehaviourToCaller();
                }
            }
            catch (Exception ex)
            {
                WebServiceRuntimeTracer.Tracer.TraceException("Building args for method call", ex);
                throw;
            }
        }

        public void DoCall()
        {
            // A null _callArgs invokes the method with no arguments.
            Type callerType = _caller.GetType();
            object returnObj = null;
            try
            {
                WebServiceRuntimeTracer.Tracer.InfoTrace("Invoking web service method call");
                WebServiceRuntimeTracer.Tracer.DebugTrace("Calling Web Service", "invoking web service method call");
                // InvokeMember wraps anything the method throws in TargetInvocationException. Ref
                // and out values are copied back into _callArgs, which is why the output builder
                // receives the array as well as the return value.
                returnObj = callerType.InvokeMember(_methodName, BindingFlags.InvokeMethod, null, _caller, _callArgs);
                WebServiceRuntimeTracer.Tracer.InfoTrace("Web service method call Invoke Returned");
            }
            catch (TargetInvocationException ex)
            {
                // Faults and communication failures fill ErrorXml before the rethrow, so a caller
                // that catches the exception can still read it. EndpointNotFoundException is
                // itself a CommunicationException. Other failures are only traced and leave
                // ErrorXml empty.
                if (ex.InnerException is FaultException || ex.InnerException is CommunicationException || ex.InnerException is EndpointNotFoundException)
                {
                    _errorXml = BuildErrorXmlFromException(ex.InnerException);
                    throw ex;
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.InfoTrace("Web service method call Method returned Exception");
                    WebServiceRuntimeTracer.Tracer.TraceException("Web Service Call", ex);
                    throw ex;
                }
            }

            WebServiceRuntimeTracer.Tracer.InfoTrace("Building Xml Output");
            // This runs only after a successful call. Cookies are then read back from the attached
            // behaviour, which may have changed them during the call.
            _outputXml = _methodWrapper.BuildXmlFromMethodOutput(returnObj, _callArgs);
            if (AllowCookiesMapping)
            {
                _cookies = _cookieBehaviour.Cookies;
            }
            WebServiceRuntimeTracer.Tracer.InfoTrace("Xml Output Built");
        }

        /// <summary>
        /// FaultException is tested first because it derives from CommunicationException; testing
        /// the base type first would report every SOAP fault as a communication error. Any other
        /// type yields an empty string.
        /// </summary>
        private string BuildErrorXmlFromException(Exception exception)
        {
            if (exception is FaultException)
            {
                return BuildErrorXmlNodeFromFaultException(exception as FaultException).OuterXml;
            }
            else if (exception is CommunicationException)
            {
                return BuildErrorXmlNodeFromCommunicationException(exception as CommunicationException).OuterXml;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds method/ErrorData/ErrorInformation, with the method name as the root element name.
        /// A receiver fault gives the Code "Server", a sender fault "Client", and any other code
        /// its own name.
        /// </summary>
        private XmlNode BuildErrorXmlNodeFromFaultException(FaultException exception)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement methodE = doc.CreateElement(_methodName);
            doc.AppendChild(methodE);
            XmlNode error = methodE.AppendChild(doc.CreateElement("ErrorData")).AppendChild(doc.CreateElement("ErrorInformation"));
            XmlNode code = error.AppendChild(doc.CreateElement("Code"));
            if (exception.Code.IsReceiverFault)
            {
                code.InnerText = "Server";
            }
            else if (exception.Code.IsSenderFault)
            {
                code.InnerText = "Client";
            }
            else
            {
                code.InnerText = exception.Code.Name;
                code.Attributes.Append(doc.CreateAttribute("namespace", exception.Code.Namespace));
            }
            error.AppendChild(doc.CreateElement("Reason")).InnerText = exception.Message;
            // Language is the xml:lang of the translation that GetMatchingTranslation picks, and
            // it is written only when the reason has at least one translation.
            if (exception.Reason.Translations.Count > 0)
            {
                error.AppendChild(doc.CreateElement("Language")).InnerText = exception.Reason.GetMatchingTranslation().XmlLang;
            }
            MessageFault messageFault = exception.CreateMessageFault();
            // An empty actor string leaves out the Source element.
            if (messageFault.Actor.Length > 0)
            {
                error.AppendChild(doc.CreateElement("Source")).InnerText = messageFault.Actor;
            }
            if (messageFault.HasDetail)
            {
                // The detail contents are read through an XML reader and copied as markup into a
                // Detail element.
                XmlDictionaryReader reader = messageFault.GetReaderAtDetailContents();
                error.AppendChild(doc.CreateElement("Detail")).InnerXml = reader.ReadInnerXml();
            }
            AppendFaultSubCodesFromFaultException(exception, error);
            return doc.DocumentElement;
        }

        private void AppendFaultSubCodesFromFaultException(FaultException exception, XmlNode destinationNode)
        {
            if (exception.Code.SubCode != null)
            {
                AppendFaultSubCodeFromFaultCode(exception.Code.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Each nested subcode is appended to the same destination, so the chain becomes flat
        /// siblings, outermost first. For example, subcode A holding subcode B gives SubFaultCode A
        /// and then SubFaultCode B, each with Namespace before FaultCode.
        /// </summary>
        private void AppendFaultSubCodeFromFaultCode(FaultCode subcode, XmlNode destinationNode)
        {
            XmlDocument doc = destinationNode.OwnerDocument;
            XmlNode subFaultNode = destinationNode.AppendChild(doc.CreateElement("SubFaultCode"));
            XmlNode namespaceNode = subFaultNode.AppendChild(doc.CreateElement("Namespace"));
            subFaultNode.AppendChild(doc.CreateElement("FaultCode")).InnerText = subcode.Name;
            namespaceNode.InnerText = subcode.Namespace;
            if (subcode.SubCode != null)
            {
                AppendFaultSubCodeFromFaultCode(subcode.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Communication failures carry only the fixed Code "CommunicationError" and the exception
        /// message as Reason.
        /// </summary>
        private XmlNode BuildErrorXmlNodeFromCommunicationException(CommunicationException e)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement methodE = doc.CreateElement(_methodName);
            doc.AppendChild(methodE);
            XmlNode error = methodE.AppendChild(doc.CreateElement("ErrorData")).AppendChild(doc.CreateElement("ErrorInformation"));
            error.AppendChild(doc.CreateElement("Code")).InnerText = "CommunicationError";
            error.AppendChild(doc.CreateElement("Reason")).InnerText = e.Message;
            return doc.DocumentElement;
        }

       
        /// <summary>
        /// Parses the caller's XML and hands its root element to the method wrapper, which maps it
        /// to the argument array.
        /// </summary>
        private object[] BuildArgsForMethodCall(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            object[] returnObj;
            // DocumentElement skips an XML declaration or comment before the root element.
            XmlNode rootNode = doc.DocumentElement;
            if (rootNode != null)
            {
                returnObj = this._methodWrapper.BuildObjectForMethodCall(rootNode);
            }
            else
            {
                returnObj = null;
            }
            return returnObj;
        }

        /// <summary>
        /// Returns true when the child count equals the name count and every child's Name is in the
        /// list. Order and repeats are not checked, so children a,a match the names a,b. Text and
        /// comment children count too, and their names ("#text" and so on) fail the Contains test.
        /// </summary>
        private bool ChildNodesMatch(XmlNode thisNode, List<string> paramNames)
        {
            if (thisNode.ChildNodes.Count == 0)
            {
                return paramNames.Count == 0;
            }
            else
            {
                if (paramNames.Count != thisNode.ChildNodes.Count)
                {
                    return false;
                }
                else
                {
                    foreach (XmlNode child in thisNode.ChildNodes)
                    {
                        if (!paramNames.Contains(child.Name))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
        }
    }
}
