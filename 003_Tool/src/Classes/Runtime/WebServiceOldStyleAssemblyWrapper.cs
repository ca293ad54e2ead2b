/*
 * Calls one method of a SoapHttpClientProtocol proxy that is found by reflection in a loaded
 * assembly. SOAP headers are handled through proxy properties whose names end in "Value". The
 * constructor matches these against the method's output schema, LoadCallData sets them from the
 * input XML before building the arguments, and DoCall appends their values to the output XML after
 * the call. The order is the Set...Authentication calls, then ConstructCaller, LoadCallData and
 * DoCall; LoadCallData already needs the proxy instance. Cookies go in and come out as a
 * "name=value;" string, and SOAP and web exceptions become error XML before they are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Net;
using System.Xml.Schema;
using System.Web.Services;
using System.Web.Services.Protocols;


namespace Tool.Classes.Runtime
{
    internal class WebServiceOldStyleAssemblyWrapper : Tool.Interfaces.Runtime.IWebServiceAssemblyWrapper
    {

        private string _serviceClientName;
        private string _methodName;
        /// <summary>
        /// Proxy created by ConstructCaller; LoadCallData writes header properties onto it, so it
        /// must exist before that call.
        /// </summary>
        private object _caller;
        private Assembly _webServiceAssembly;
        private object[] _callArgs;
        private string _outputXml;
        private string _errorXml;
        private WebServiceAssemblyMethodInfoWrapper _methodWrapper;
        private Dictionary<string, WebServiceAssemblyServiceWrapper> _availableServices;
        private string _username;
        private string _password;
        private string _domain;
        /// <summary>
        /// URL the current proxy was built for; it starts empty, and the null check on _caller
        /// still forces the first build.
        /// </summary>
        private string _lastServiceUri;
        private XmlSchemaSet _inputSchemaSet;
        private XmlSchemaSet _outputSchemaSet;
        
        private Tool.Enums.Runtime.WsdlAuthenticationType _authType; 
        /// <summary>
        /// Output parameters that matched a header property, keyed by element name; for example,
        /// property "AuthHeaderValue" gives the key "AuthHeader". The same dictionary is shared by
        /// every matching type and is also passed to the service wrapper.
        /// </summary>
        private Dictionary<string, XmlSchemaElement> _outputSoapHeaderPropertySchemas;
        /// <summary>
        /// Property wrappers under the same keys; DoCall uses them to serialize header values into
        /// the output XML.
        /// </summary>
        private Dictionary<string,WebServiceAssemblyPropertyInfoWrapper> _outputSoapHeaderPropertyWrappers;
        public string OutputXml
        {
            get { return _outputXml; }
        }

        public string ErrorXml
        {
            get { return _errorXml; }
        }

        private string _cookies;        
        /// <summary>
        /// When true, DoCall replaces Cookies with the proxy's cookies for its URL. Cookies passed
        /// to LoadCallData are sent whether or not this is set.
        /// </summary>
        public bool AllowCookiesMapping { get; set; }
        public string Cookies
        {
            get { return _cookies; }
        }

        public WebServiceOldStyleAssemblyWrapper(Assembly thisWebServiceAssembly, string serviceClientName, Options opts)
        {

            _methodName = opts.MethodName;
            _inputSchemaSet = opts.InputMessageSchema;
            _outputSchemaSet = opts.OutputMessageSchema;
            _serviceClientName = serviceClientName;
            _webServiceAssembly = thisWebServiceAssembly;
            _authType = Tool.Enums.Runtime.WsdlAuthenticationType.None;
            

            _availableServices = new Dictionary<string, WebServiceAssemblyServiceWrapper>();

            // initialise all the service and schema objects
            _caller = null;
            _lastServiceUri = string.Empty;

            _outputSoapHeaderPropertySchemas = new Dictionary<string, XmlSchemaElement>();
            _outputSoapHeaderPropertyWrappers = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            foreach (Type type in _webServiceAssembly.GetExportedTypes())
            {
                
                if (type.Name == serviceClientName)
                {
                    // get header properties which are defined by xml schema
                    // these properties will have the same name as the header element they represent, so if we
                    // find a common name then we know it is a header
                    XmlSchemaElement outputSchemaElement = XmlUtilities.GetMethodOutputSchemaElement(_outputSchemaSet, _methodName);
                    PropertyInfo[] properties = type.GetProperties();
                    foreach(KeyValuePair<string, XmlSchemaElement> outputParam in XmlUtilities.GetParameterSchemas(outputSchemaElement)) 
                    {
                        foreach (PropertyInfo prop in properties)
                        {
                            // For example, property "SessionHeaderValue" trims to "SessionHeader"
                            // and matches an output element of that name, while a property without
                            // the suffix, such as "Url", is compared unchanged. Dictionary.Add
                            // throws ArgumentException if a key is added twice.
                            if (outputParam.Key == AlternativeNodeNameForHeaderPropertySet(prop.Name))
                            {
                                _outputSoapHeaderPropertySchemas.Add(outputParam.Key, outputParam.Value);
                                WebServiceAssemblyPropertyInfoWrapper wrap = new WebServiceAssemblyPropertyInfoWrapper(prop);
                                _outputSoapHeaderPropertyWrappers.Add(outputParam.Key, wrap);
                                wrap.OutputSchemaElement = outputParam.Value;
                                wrap.OutputSchemaSet = _outputSchemaSet;

                            }
                        }
                    }
                    // The header schema dictionary goes to the service wrapper; a second matching
                    // type would receive the same, already filled instance.
                    _availableServices.Add(type.FullName, new WebServiceAssemblyServiceWrapper(type, opts, _outputSoapHeaderPropertySchemas));
                    this._methodWrapper = _availableServices[type.FullName].Methods[_methodName];
                    _methodWrapper.WebServiceAssembly = _webServiceAssembly;
                    _methodWrapper.OutputXmlSchemaSet = _outputSchemaSet;                    
                    _methodWrapper.DumpMethodParams();

                }

            }

            // A count of zero means no exported type had the short name, so there is nothing to
            // call.
            if (_availableServices.Count < 1)
            {
                throw new NamedServiceClientNotFoundException(_serviceClientName + " is not defined in this assembly");
            }
        }

        public void ConstructCaller(string serviceUri, System.Web.Services.Protocols.SoapProtocolVersion soapVersion)
        {
            // A new proxy is built only on first use or when the URL changes; authentication set
            // later is applied only by such a rebuild.
            if (_caller == null || serviceUri != _lastServiceUri)
            {
                _lastServiceUri = serviceUri;
                // This uses the type's parameterless constructor, and the casts below require the
                // instance to be a SoapHttpClientProtocol.
                _caller = _webServiceAssembly.CreateInstance(_serviceClientName);
                      
          
                System.Web.Services.Protocols.WebClientProtocol client = (System.Web.Services.Protocols.WebClientProtocol)_caller;
                ((System.Web.Services.Protocols.SoapHttpClientProtocol)_caller).SoapVersion = soapVersion;
                Type type = _caller.GetType();

                // An empty serviceUri keeps the URL already set in the proxy, and the credential
                // entries below are keyed by whichever URL results.
                if (serviceUri != "")
                {
                    client.Url = serviceUri;
                }

                if (_authType != Tool.Enums.Runtime.WsdlAuthenticationType.None)
                {

                    // Each credential is registered for exactly the proxy URL and one scheme, so
                    // it is offered only for that URI prefix and scheme. Named Windows auth uses
                    // "Negotiate", which can settle on Kerberos or NTLM.
                    CredentialCache cache = new CredentialCache();
                    switch (_authType)
                    {
                        case Tool.Enums.Runtime.WsdlAuthenticationType.Basic:
                            cache.Add(new Uri(client.Url), "Basic", new System.Net.NetworkCredential(_username, _password));
                            client.Credentials = cache;
                            break;

                        case Tool.Enums.Runtime.WsdlAuthenticationType.Digest:                            
                            cache.Add(new Uri(client.Url), "Digest", new System.Net.NetworkCredential(_username, _password));
                            client.Credentials = cache;                            
                            break;

                        case Tool.Enums.Runtime.WsdlAuthenticationType.WindowsNamed:
                            cache.Add(new Uri(client.Url), "Negotiate", new System.Net.NetworkCredential(_username, _password, _domain));
                            client.Credentials = cache;
                            break;

                        case Tool.Enums.Runtime.WsdlAuthenticationType.WindowsTransparent:
                            // Transparent Windows auth sends the process's default credentials
                            // instead of a cache entry.
                            client.UseDefaultCredentials = true;
                            break;
                    }
                }
            }
        }

        private void SetCookies()
        {            
            // Null or empty cookies return early and leave any CookieContainer the proxy already
            // has.
            if (string.IsNullOrEmpty(_cookies))
            {
                return;
            }
            // Cookies are "name=value" pairs separated by ';'; parts with a value containing '='
            // or without one are dropped, and surrounding spaces are trimmed from names.
            string[] cookies = _cookies.Split(';');
            // For example, "a=1; b=2;c;d=x=y" gives cookies a=1 and b=2, with path "/" on the host
            // of the proxy URL; "c" and "d=x=y" don't split into exactly two parts and are
            // skipped.
            string hostUrl = new Uri(((WebClientProtocol)_caller).Url).Host;
            CookieContainer container = new CookieContainer();
            foreach (string cookie in cookies)
            {
                string[] cookieParts = cookie.Split('=');
                if (cookieParts.Length == 2)
                {
                    container.Add(new Cookie(cookieParts[0].Trim(), cookieParts[1], "/", hostUrl));
                }
            }
            // The container is set by reflection only when at least one cookie was parsed. It
            // replaces any container from an earlier call on a reused proxy.
            if (container.Count > 0)
            {
                _caller.GetType().GetProperty("CookieContainer").GetSetMethod().Invoke(_caller, new object[] { container });
            }

        }
        #region Authentication


        /// <summary>
        /// These setters only record the choice; ConstructCaller applies it the next time it builds
        /// a proxy.
        /// </summary>
        public void SetBasicAuthentication(string username, string password)
        {
            _authType = Tool.Enums.Runtime.WsdlAuthenticationType.Basic;
            _username = username;
            _password = password;        
        }

        public void SetDigestAuthentication(string username, string password)
        {
            _authType = Tool.Enums.Runtime.WsdlAuthenticationType.Digest;
            _username = username;
            _password = password;                                
        }

        public void SetTransparentWindowsAuthentication()
        {
            _authType = Tool.Enums.Runtime.WsdlAuthenticationType.WindowsTransparent;
        }

        public void SetNamedWindowsAuthentication(string username, string password, string domain)
        {
            _authType = Tool.Enums.Runtime.WsdlAuthenticationType.WindowsNamed;
            _username = username;
            _password = password;
            _domain = domain;
            
        }

        #endregion
        
        /// <summary>
        /// Cookies are stored first, then header properties are set on the existing proxy, then the
        /// arguments are built; each step parses the XML on its own. A failure in either step is
        /// traced and rethrown.
        /// </summary>
        public void LoadCallData(string xmlCallData, string cookies)
        {
            _callArgs = null;
            _outputXml = string.Empty;
            _errorXml = string.Empty;
            _cookies = cookies;

            try
            {
                // ConstructCaller must have run already, because header values are written onto
                // _caller.
                SetCallerPropertiesForMethodCall(xmlCallData);
            }
            catch (Exception ex)
            {
                WebServiceRuntimeTracer.Tracer.TraceException("Setting Soap Header properties for method call", ex);
                throw ex;
            }
            try
            {
                _callArgs = BuildArgsForMethodCall(xmlCallData);
                // SetCookies runs only after the arguments were built without error.
                SetCookies();
            }
            catch (Exception ex)
            {
                WebServiceRuntimeTracer.Tracer.TraceException("Building args for method call", ex);
                throw ex;
            }
        }



        public void DoCall()
        {
            Type callerType = _caller.GetType();
            object returnObj = null;
            try
            {
                WebServiceRuntimeTracer.Tracer.DebugTrace("Calling Web Service", "invoking web service method call");
                // InvokeMember wraps exceptions from the method in TargetInvocationException and
                // copies ref and out values back into _callArgs.
                returnObj = callerType.InvokeMember(_methodName, BindingFlags.InvokeMethod, null, _caller, _callArgs);
            }
            catch (TargetInvocationException ex)
            {
                // SOAP faults and HTTP-level WebExceptions fill ErrorXml before the rethrow; any
                // other inner exception is only traced and leaves ErrorXml empty.
                if(ex.InnerException is SoapException || ex.InnerException is WebException)
                {
                    _errorXml = BuildErrorXmlFromException(ex.InnerException);
                    throw ex;
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.TraceException("Web Service Call", ex);
                    throw ex;
                }
                
            }
            catch (Exception ex)
            {
                // This catches exceptions that InvokeMember raises itself, such as
                // MissingMethodException when no method has the name.
                WebServiceRuntimeTracer.Tracer.TraceException("Web Service Call", ex);
                throw ex;
            }
            
            // Header values are appended after the regular output is built, and cookies are read
            // last.
            _outputXml = this._methodWrapper.BuildXmlFromMethodOutput(returnObj, _callArgs);
            _outputXml = InsertCallerPropertiesForOldStyleSoapHeadersIntoOutputXml(_caller, _outputXml);
            if (AllowCookiesMapping)
            {
                _cookies = GetCookies();
            }
        }

        private string InsertCallerPropertiesForOldStyleSoapHeadersIntoOutputXml(object caller, string xmlSoFar)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlSoFar);
            // doc.FirstChild is used as the method element, so the header XML goes under whichever
            // node comes first in the output.
            XmlNode methodReturnNode = doc.FirstChild;
            foreach (KeyValuePair<string, XmlSchemaElement> param in _outputSoapHeaderPropertySchemas)
            {
                WebServiceAssemblyPropertyInfoWrapper wrapper = _outputSoapHeaderPropertyWrappers[param.Key];
                wrapper.WebServiceAssembly = _webServiceAssembly;
                // Maps the element name back to the property: "SessionHeader" becomes
                // "SessionHeaderValue", and a name already ending in "Value" is used as is.
                string alternativeName = AlternativePropertyNameForHeaderPropertyGet(param.Key);
                object returnObj = _caller.GetType().InvokeMember(alternativeName, BindingFlags.GetProperty, null, _caller, new object[] { });  
                // A null header property adds nothing; each non-null one is serialized by its
                // wrapper and appended as a fragment after the existing children.
                if ( returnObj != null)
                {
                    string returnString = wrapper.CreateXmlFromObject(returnObj);
                    XmlDocumentFragment frag = doc.CreateDocumentFragment();
                    frag.InnerXml = returnString;
                    methodReturnNode.AppendChild(frag);                    
                }
            }

            return doc.OuterXml; 
        }

        /// <summary>
        /// Returns the cookies the container holds for the proxy URL as "name=value;" pairs, for
        /// example "a=1;b=2;", which is the shape SetCookies parses. Without a container the result
        /// is empty.
        /// </summary>
        private string GetCookies()
        {
            Type type = _caller.GetType();
            string retString = string.Empty;
            CookieContainer container = type.GetProperty("CookieContainer").GetGetMethod().Invoke(_caller, null) as CookieContainer;
            if (container != null)
            {
                foreach (Cookie cookie in container.GetCookies(new Uri(((WebClientProtocol)_caller).Url)))
                {
                    retString += string.Format("{0}={1};", cookie.Name, cookie.Value);
                }               
            }

            return retString;
        }

        /// <summary>
        /// SoapException is checked before WebException, and any other exception yields an empty
        /// string.
        /// </summary>
        private string BuildErrorXmlFromException(Exception exception)
        {
            
            if (exception is SoapException)
            {
                return BuildErrorXmlNodeFromSoapException(exception as SoapException).OuterXml;
            }
            else if (exception is WebException)
            {
                return BuildErrorXmlNodeFromWebException(exception as WebException).OuterXml;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Language and Source are written even when they are empty. The SOAP detail element is
        /// imported whole, because a node from another document must be imported before it can be
        /// appended.
        /// </summary>
        private XmlNode BuildErrorXmlNodeFromSoapException(SoapException exception)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement methodE = doc.CreateElement(_methodName);
            doc.AppendChild(methodE);
            XmlNode error = methodE.AppendChild(doc.CreateElement("ErrorData")).AppendChild(doc.CreateElement("ErrorInformation"));
            error.AppendChild(doc.CreateElement("Code")).InnerText = GetFaultCodeValueFromSoapException(exception);
            error.AppendChild(doc.CreateElement("Reason")).InnerText = exception.Message;            
            error.AppendChild(doc.CreateElement("Language")).InnerText = exception.Lang;
            error.AppendChild(doc.CreateElement("Source")).InnerText = exception.Actor;
            if (exception.Detail != null)
            {
                XmlNode detailNode = doc.ImportNode(exception.Detail, true);
                error.AppendChild(detailNode);
            }
            AppendFaultSubCodesFromSoapException(exception, error);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Reason joins the message and any inner exception's message with CRLF; for example, "A"
        /// with inner "B" gives "A", a line break, then "B".
        /// </summary>
        public XmlNode BuildErrorXmlNodeFromWebException(System.Net.WebException exception)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement methodE = doc.CreateElement(_methodName);
            doc.AppendChild(methodE);
            XmlNode error = methodE.AppendChild(doc.CreateElement("ErrorData")).AppendChild(doc.CreateElement("ErrorInformation"));
            error.AppendChild(doc.CreateElement("Code")).InnerText = "CommunicationError";
            XmlNode reason = error.AppendChild(doc.CreateElement("Reason"));
            string text = exception.Message;
            if (exception.InnerException != null)
            {
                text += "\r\n";
                text += exception.InnerException.Message;
            }
            reason.InnerText = text;
            return doc.DocumentElement;
        }

        /// <summary>
        /// Checks run in order and the first match wins. The SOAP 1.2 encoding and RPC codes are
        /// compared as qualified names, so both the name and the namespace must match; any other
        /// code becomes "Unknown".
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
            else
            {
                return "Unknown";
            }
        }

        private void AppendFaultSubCodesFromSoapException(SoapException exception, XmlNode destinationNode)
        {
            if (exception.SubCode != null)
            {
                AppendFaultSubCodeFromSoapFaultSubCode(exception.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Nested subcodes are appended to the same destination, outermost first, as flat
        /// SubFaultCode siblings.
        /// </summary>
        private void AppendFaultSubCodeFromSoapFaultSubCode(SoapFaultSubCode subcode, XmlNode destinationNode)
        {
            XmlDocument doc = destinationNode.OwnerDocument;
            XmlNode subFaultNode = destinationNode.AppendChild(doc.CreateElement("SubFaultCode"));
            XmlNode namespaceNode = subFaultNode.AppendChild(doc.CreateElement("Namespace"));
            subFaultNode.AppendChild(doc.CreateElement("FaultCode")).InnerText = subcode.Code.Name;
            namespaceNode.InnerText = subcode.Code.Namespace;
            if (subcode.SubCode != null)
            {
                AppendFaultSubCodeFromSoapFaultSubCode(subcode.SubCode, destinationNode);
            }
        }

        /// <summary>
        /// Parses the input XML and passes its root element to the method wrapper to build the
        /// argument array; empty or malformed XML makes LoadXml throw.
        /// </summary>
        private object[] BuildArgsForMethodCall(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            object[] returnObj;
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
        /// Every public property of the proxy, inherited ones such as Url included, is tried. Its
        /// wrapper gets the method's input schema element and the property name with "Value"
        /// trimmed, builds a value from the input root, and only a non-null value is assigned.
        /// </summary>
        private void SetCallerPropertiesForMethodCall(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode rootNode = doc.DocumentElement;

            if(rootNode != null)
            {
                Type type = _caller.GetType();
                foreach(PropertyInfo prop in _caller.GetType().GetProperties())
                {
                    WebServiceAssemblyPropertyInfoWrapper propWrap = new WebServiceAssemblyPropertyInfoWrapper(prop);
                    propWrap.WebServiceAssembly = _webServiceAssembly;

                        
                    propWrap.SetInputParentSchemaElement(XmlUtilities.GetMethodInputSchemaElement(_inputSchemaSet, _methodName), AlternativeNodeNameForHeaderPropertySet(prop.Name));
                    object propObj = propWrap.BuildObjectForPropertySet(rootNode, AlternativeNodeNameForHeaderPropertySet(prop.Name));
                    if(propObj != null)
                    {
                        object[] thisPropVal = new object[]{propObj};
                        type.InvokeMember(prop.Name, BindingFlags.SetProperty, null, _caller, thisPropVal);
                        // The trace prints the value through ToString, so an object without an
                        // override shows as its type name.
                        WebServiceRuntimeTracer.Tracer.DebugTrace("setting property on old style web reference", string.Format("{0}={1}", prop.Name, propObj.ToString()));
                    }
                    }
                }
        }

        /// <summary>
        /// For example, "AuthHeaderValue" gives "AuthHeader" and "Value" alone gives an empty
        /// string; other names come back unchanged.
        /// </summary>
        private string AlternativeNodeNameForHeaderPropertySet(string nodeName)
        {
            if(nodeName.EndsWith("Value"))
            {
                return nodeName.Remove(nodeName.Length - "Value".Length);
            }
            return nodeName;
        }

        /// <summary>
        /// Reverses the trim above for names without the suffix, turning "AuthHeader" into
        /// "AuthHeaderValue".
        /// </summary>
        private string AlternativePropertyNameForHeaderPropertyGet(string nodeName)
        {
            if(!nodeName.EndsWith("Value"))
            {
               return string.Format("{0}Value", nodeName);
            }
            return nodeName;
        }

    }
}
