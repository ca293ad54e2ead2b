/*
 * Wraps a reflected proxy method so a request body in XML can be turned into an argument array,
 * and the call's results turned back into XML. The constructor matches each reflected parameter to
 * input and output schema elements. It tries the exact name, then the name without trailing
 * digits, then the WSDL part name, which is used only when all parameter type names differ. It
 * also pairs boolean "xSpecified" parameters with their partners and picks the schema element for
 * the return value. BuildObjectForMethodCall finds each parameter's node in the request and passes
 * it to that parameter's wrapper, and BuildXmlFromMethodOutput does the reverse for out/ref
 * arguments and the return value. Setting WebServiceAssembly copies the assembly into every
 * parameter wrapper the constructor built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using System.Web.Services.Description;
using System.Linq;
namespace Tool.Classes.Runtime
{
    //This class is a wrapper around the MethodInfo class of the proxy web
    //service dll object. It is used in order to invoke instance methods using
    // a variety of different formats of body xml.
    class WebServiceAssemblyMethodInfoWrapper
    {
        private System.Reflection.MethodInfo _methodInfo;
        /// <summary>
        /// Keyed by reflected parameter name and filled once in the constructor, in declaration
        /// order.
        /// </summary>
        private Dictionary<String, WebServiceAssemblyParameterInfoWrapper> _parameters;
        /// <summary>
        /// Wraps MethodInfo.ReturnParameter; at the end of the constructor it gets either an output
        /// schema element or the method name as a fallback element name.
        /// </summary>
        private WebServiceAssemblyParameterInfoWrapper _returnParameter;
        private XmlSchemaElement _outputMethodSchemaElement;
        /// <summary>
        /// Maps each bool "xSpecified" parameter name to its partner "x"; the flag's value comes
        /// from whether an "x" element is present, not from an element of its own.
        /// </summary>
        private Dictionary<String, String> _booleanSpecifieds;
        /// <summary>
        /// Output parameter elements keyed by element name, after removing any key listed in
        /// ignoreSchemas.
        /// </summary>
        private Dictionary<String, XmlSchemaElement> _outputParameterSchemas;
        private XmlSchemaElement _inputMethodSchemaElement;
        private Dictionary<String, XmlSchemaElement> _inputParameterSchemas;
        private System.Reflection.Assembly _thisWebServiceAssembly;
        private XmlSchemaSet _outputMethodSchemaSet;
        public System.Reflection.Assembly WebServiceAssembly
        {
            get
            {
                return this._thisWebServiceAssembly;
            }
            set
            {
                _thisWebServiceAssembly = value;
                // Only wrappers that already exist receive the assembly, which is every parameter,
                // because the constructor fills _parameters.
                foreach (KeyValuePair<String, WebServiceAssemblyParameterInfoWrapper> p in _parameters)
                {
                    p.Value.WebServiceAssembly = value;
                }
            }

        }

        public Dictionary<String, WebServiceAssemblyParameterInfoWrapper> Parameters
        {
            get
            {
                return this._parameters;
            }
        }
        public XmlSchemaSet OutputXmlSchemaSet
        {
            get
            {
                return this._outputMethodSchemaSet;
            }
            set
            {
                this._outputMethodSchemaSet = value;
            }
        }
        // Debug method that dumps information about the underlying proxy
        // method parameters.
        public void DumpMethodParams()
        {
            // Traces each parameter wrapper in declaration order, then the return wrapper.
            for (int i = 0; i < _methodInfo.GetParameters().Count(); i++)
            {
                string pName = _methodInfo.GetParameters()[i].Name;
                _parameters[pName].DebugDump();
            }
            _returnParameter.DebugDump();
        }
        // This method is used to create an array of .NET objects
        // in order to call a method on the proxy dll using reflection.
        // the input to the object is the raw xml of the body of the HTTP request.
        public object[] BuildObjectForMethodCall(XmlNode thisMethodNode)
        {
            // One slot per declared parameter, out parameters included, in declaration order, so
            // the array lines up with MethodInfo.GetParameters().
            object[] retval = new object[_methodInfo.GetParameters().Count()];
            // Counts non-out parameters; used only in the last fallback below, where a sole input
            // parameter takes the whole method node.
            int inCount = GetInputParametersCount(_methodInfo);
            for (int i = 0; i < _methodInfo.GetParameters().Count(); i++)
            {
                string pName = _methodInfo.GetParameters()[i].Name;
                // For parameters "amount" and "amountSpecified", a body containing an amount
                // element, prefixed or not, gives amountSpecified = true; otherwise false.
                if (_booleanSpecifieds.Keys.Contains(pName))
                {
                    // handle the boolean specified situation
                    string xs = String.Format("{0}", _booleanSpecifieds[pName]);
                    bool val = thisMethodNode.SelectSingleNode(xs) != null;
                    if (!val)
                    {
                        // This lookup uses the orbWSC prefix with a namespace manager, like
                        // the parameter lookups below.
                        xs = String.Format("{0}:{1}", "orbWSC", _booleanSpecifieds[pName]);
                        val = thisMethodNode.SelectSingleNode(xs, XmlUtilities.CreateNamespaceManager(thisMethodNode.OwnerDocument)) != null;
                    }
                    retval[i] = val;
                    continue;
                }

                WebServiceAssemblyParameterInfoWrapper paramWrapper = _parameters[pName];
                string xpath = String.Format("{0}", pName);
                WebServiceRuntimeTracer.Tracer.DebugTrace("creating object from xml node", String.Format("{0}", pName));
                // Lookup order for a normal parameter: an unprefixed child named like the
                // parameter, then the orbWSC-prefixed form resolved through a namespace manager
                // built from the owner document.
                XmlNode parameterNode = thisMethodNode.SelectSingleNode(xpath);
                if (parameterNode == null)
                {
                    xpath = String.Format("{0}:{1}", "orbWSC", pName);
                    WebServiceRuntimeTracer.Tracer.DebugTrace("creating object from xml node using namepsace prefix", String.Format("{0}", pName));
                    parameterNode = thisMethodNode.SelectSingleNode(xpath, XmlUtilities.CreateNamespaceManager(thisMethodNode.OwnerDocument));
                }

                if (parameterNode == null)
                {
                    // When nothing matches the parameter name, the part name recorded by
                    // mapInputSchemaElementByPartName is tried. Without a part name, the name with
                    // trailing digits removed is tried instead, e.g. "order2" becomes "order".
                    if (!string.IsNullOrEmpty(paramWrapper.PartName))
                    {
                        parameterNode = thisMethodNode.SelectSingleNode(paramWrapper.PartName);
                        if (parameterNode == null)
                        {
                            xpath = String.Format("{0}:{1}", "orbWSC", paramWrapper.PartName);
                            WebServiceRuntimeTracer.Tracer.DebugTrace("creating object from xml node using namepsace prefix", String.Format("{0}", paramWrapper.PartName));
                            parameterNode = thisMethodNode.SelectSingleNode(xpath, XmlUtilities.CreateNamespaceManager(thisMethodNode.OwnerDocument));
                        }
                    }
                    else
                    {
                        string parameterNameNoTrailingDigits = RemoveNumberedName(pName);
                        xpath = parameterNameNoTrailingDigits;
                        parameterNode = thisMethodNode.SelectSingleNode(xpath);
                        if (parameterNode == null)
                        {
                            xpath = String.Format("{0}:{1}", "orbWSC", parameterNameNoTrailingDigits);
                            WebServiceRuntimeTracer.Tracer.DebugTrace("creating object from xml node using namepsace prefix", String.Format("{0}", parameterNameNoTrailingDigits));
                            parameterNode = thisMethodNode.SelectSingleNode(xpath, XmlUtilities.CreateNamespaceManager(thisMethodNode.OwnerDocument));
                        }
                        // E.g. parameter "GetQuoteRequest1" on method "GetQuote" strips to
                        // "GetQuoteRequest", so the method node itself stands in for the
                        // parameter.
                        if (parameterNode == null && parameterNameNoTrailingDigits == _methodInfo.Name + "Request")
                        {
                            parameterNode = thisMethodNode;
                        }
                    }
                    // Runs after both branches above: if the node still isn't found, the method
                    // node is named after the method and there is exactly one non-out parameter,
                    // that parameter takes the whole method node.
                    if (parameterNode == null && thisMethodNode.LocalName == _methodInfo.Name && inCount == 1)
                    {
                        parameterNode = thisMethodNode;
                    }

                }
                // parameterNode may still be null here; it is passed on as null for the parameter
                // wrapper to handle.
                object p = paramWrapper.BuildObjectForMethodCall(parameterNode);
                retval[i] = p;
            }
            return retval;
        }

        /// <summary>
        /// Scans backward over trailing digits, leaving endLetterIx at the first digit of that run.
        /// "item12" gives endLetterIx 4 and "item". "item" breaks at once, so endLetterIx stays 0
        /// and the name comes back unchanged. An all-digit name such as "12" also ends at 0 and is
        /// returned whole, and an empty name returns empty.
        /// </summary>
        private string RemoveNumberedName(string name)
        {
            int endLetterIx = 0;
            int len = name.Length;
            string retval = string.Empty;
            for (int i = len - 1; i >= 0; i--)
            {
                if (!char.IsDigit(name[i]))
                    break;

                endLetterIx = i;
            }
            if (endLetterIx > 0)
            {
                retval = name.Substring(0, endLetterIx);
            }
            else
            {
                retval = name;
            }
            return retval;
        }
        /// <summary>
        /// By-ref parameters without the out flag count as inputs, since only IsOut is checked.
        /// </summary>
        private int GetInputParametersCount(System.Reflection.MethodInfo _methodInfo)
        {
            int in_count = 0;
            foreach (System.Reflection.ParameterInfo p in _methodInfo.GetParameters())
            {
                if (!p.IsOut)
                {
                    in_count++;
                }
            }
            return in_count;
        }
        // Builds the output xml from the .NET objects that result from
        // invoking the web service method on the proxy dll.
        public string BuildXmlFromMethodOutput(object returnValue, object[] callArgs)
        {
            XmlDocument xd = new XmlDocument();
            // The root element is named after the method; every output part is appended to it as a
            // child.
            XmlElement resultDoc = xd.CreateElement(_methodInfo.Name);
            xd.AppendChild(resultDoc);
            for (int i = 0; i < this._methodInfo.GetParameters().Count(); i++)
            {
                string pName = _methodInfo.GetParameters()[i].Name;
                // Only non-null arguments whose type is by-ref are serialized, in declaration
                // order; all others are traced and skipped.
                if ((callArgs[i] != null) && (_parameters[pName].IsOutOrInOut))
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Including output parameter:", pName);
                    XmlNode parameters = _parameters[pName].BuildXmlFromMethodOutput(callArgs[i], xd);
                    if (parameters != null)
                    {
                        resultDoc.AppendChild(parameters);
                    }
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Ignoring parameter:", pName);
                }
            }
            // The return value is appended after all out/ref parameters; a null return value adds
            // nothing.
            if (returnValue != null)
            {
                XmlNode _body = _returnParameter.BuildXmlFromMethodOutput(returnValue, xd);
                if (_body != null)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Including return value in output xml", returnValue.ToString());
                    resultDoc.AppendChild(_body);
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Return value is null", "");
                }
            }
            // With no outputs at all, the result is an empty root element named after the method.
            return xd.OuterXml;
        }

        /// <summary>
        /// Returns false only when the output method element has a complex type whose content
        /// particle is a group (sequence, choice or all) holding more than one item; a missing
        /// element or any other shape gives true.
        /// </summary>
        bool ShouldAppendBuiltNode()
        {
            if (_outputMethodSchemaElement == null)
                return true;
            if (_outputMethodSchemaElement.ElementSchemaType is XmlSchemaComplexType)
            {
                XmlSchemaParticle p = (_outputMethodSchemaElement.ElementSchemaType as XmlSchemaComplexType).ContentTypeParticle;
                if (p is XmlSchemaGroupBase)
                {
                    if ((p as XmlSchemaGroupBase).Items.Count > 1)
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        public WebServiceAssemblyMethodInfoWrapper(System.Reflection.MethodInfo m, Options opts, Dictionary<String, XmlSchemaElement> ignoreSchemas)
        {
            this._methodInfo = m;
            this._parameters = new Dictionary<string, WebServiceAssemblyParameterInfoWrapper>();
            _booleanSpecifieds = new Dictionary<String, String>();
            _outputMethodSchemaSet = opts.OutputMessageSchema;
            // The field refers to the same set as opts.OutputMessageSchema, so this disables the
            // UPA check on that shared set.
            _outputMethodSchemaSet.CompilationSettings.EnableUpaCheck = false;


            this._outputMethodSchemaElement = XmlUtilities.GetMethodOutputSchemaElement(opts.OutputMessageSchema, _methodInfo.Name);
            this._inputMethodSchemaElement = XmlUtilities.GetMethodInputSchemaElement(opts.InputMessageSchema, _methodInfo.Name);

            List<String> nMap = new List<string>();
            _outputParameterSchemas = XmlUtilities.GetParameterSchemas(_outputMethodSchemaElement);
            _inputParameterSchemas = XmlUtilities.GetParameterSchemas(_inputMethodSchemaElement);

            // Keys in ignoreSchemas are removed from both maps, so no parameter or return value is
            // bound to those elements.
            foreach (KeyValuePair<String, XmlSchemaElement> schemaKvp in ignoreSchemas)
            {
                if (_outputParameterSchemas.ContainsKey(schemaKvp.Key))
                    _outputParameterSchemas.Remove(schemaKvp.Key);

                if (_inputParameterSchemas.ContainsKey(schemaKvp.Key))
                    _inputParameterSchemas.Remove(schemaKvp.Key);

            }

            // Recurse through the method parameters and build
            // individual wrappers for each one.
            System.Reflection.ParameterInfo[] mParameters = m.GetParameters();
            Dictionary<string, string> partsMappingDictionary = new Dictionary<string, string>();
            Dictionary<string, string> outputPartsMappingDictionary = new Dictionary<string, string>();
            ServiceDescription operationService = opts.OperationServiceDescription;
            // Part-name mapping is built only when no two parameters share a type name; for
            // example, two string parameters turn it off for the whole method.
            bool all_part_types_unique = allPartTypeAreUnique(mParameters);
            if (all_part_types_unique)
            {
                initializeElementNameToPartNameMappings(operationService, ref partsMappingDictionary, ref outputPartsMappingDictionary, opts);
            }


            foreach (System.Reflection.ParameterInfo p in mParameters)
            {
                WebServiceAssemblyParameterInfoWrapper newWrapper = new WebServiceAssemblyParameterInfoWrapper(p);
                newWrapper.OutputSchemaSet = this._outputMethodSchemaSet;
                // Output matching tries the exact name, then the name without trailing digits.
                // Matched element names go into nMap so they are not picked later as the return
                // element.
                if (_outputParameterSchemas.Keys.Contains(p.Name))
                {
                    nMap.Add(p.Name);
                    newWrapper.OutputSchemaElement = _outputParameterSchemas[p.Name];
                }
                if (newWrapper.OutputSchemaElement == null)
                {
                    string pNameNonumber = RemoveNumberedName(p.Name);
                    if (_outputParameterSchemas.Keys.Contains(pNameNonumber))
                    {
                        nMap.Add(pNameNonumber);
                        newWrapper.OutputSchemaElement = _outputParameterSchemas[pNameNonumber];
                    }
                }
                // Input matching follows the same two steps but is not recorded in nMap, since it
                // doesn't affect the return element.
                if (_inputParameterSchemas.Keys.Contains(p.Name))
                {
                    newWrapper.InputSchemaElement = _inputParameterSchemas[p.Name];
                }
                if (newWrapper.InputSchemaElement == null)
                {
                    string pNameNonumber = RemoveNumberedName(p.Name);
                    if (_inputParameterSchemas.Keys.Contains(pNameNonumber))
                    {
                        newWrapper.InputSchemaElement = _inputParameterSchemas[pNameNonumber];
                    }
                }
                // Part-name mapping fills InputSchemaElement only if the name steps left it unset,
                // but it sets PartName whenever a match is found.
                if (all_part_types_unique)
                {
                    mapInputSchemaElementByPartName(newWrapper, p.Name, partsMappingDictionary);
                }
                this._parameters.Add(p.Name, newWrapper);
            }

            // Runs after all wrappers exist so both members of a pair can be looked up; the
            // "xSpecified" member must be of type bool.
            foreach (String pName in this._parameters.Keys)
            {
                string pNameSpecified = pName + "Specified";
                if (this._parameters.Keys.Contains(pNameSpecified) && (this._parameters[pNameSpecified].WrappedParameterType == typeof(Boolean)))
                {
                    _booleanSpecifieds[pNameSpecified] = pName;
                }

            }
            // Output elements not claimed by a parameter are counted. Exactly one unclaimed
            // element becomes the return element; e.g. elements {result, count} with parameter
            // "count" gives result. With two or more unclaimed, or none unclaimed while the map
            // has more than one entry, the whole output method element is used. An empty map, or a
            // single claimed entry, leaves _rType null and falls back to the method name.
            int ct = 0;
            XmlSchemaElement _rType = null;
            foreach (KeyValuePair<String, XmlSchemaElement> kvp in this._outputParameterSchemas)
            {
                if (!nMap.Contains(kvp.Key))
                {
                    ct++;
                    _rType = kvp.Value;
                }
            }
            if ((_rType == null && this._outputParameterSchemas.Count > 1) || ct > 1)
            {
                _rType = this._outputMethodSchemaElement;
            }
            this._returnParameter = new WebServiceAssemblyParameterInfoWrapper(m.ReturnParameter);
            this._returnParameter.OutputSchemaSet = this._outputMethodSchemaSet;
            if (_rType != null)
            {
                this._returnParameter.OutputSchemaElement = _rType;
            }
            else
            {
                this._returnParameter.ReturnParameterName = this._methodInfo.Name;
            }
        }
        /// <summary>
        /// Compares Type.Name, so "Int32" and by-ref "Int32&amp;" differ, while same-named types
        /// from different namespaces count as duplicates.
        /// </summary>
        private bool allPartTypeAreUnique(ParameterInfo[] parameters)
        {
            var hashSet = new HashSet<string>();

            foreach (var paramInfo in parameters)
            {
                if (hashSet.Contains(paramInfo.ParameterType.Name))
                    return false;

                hashSet.Add(paramInfo.ParameterType.Name);
            }
            return true;

        }
        /// <summary>
        /// Finds the operation named opts.MethodName in port type opts.PortName and treats its
        /// first message as the input message. Each part with a non-empty element name is mapped
        /// from that element name to the part name. Nothing is added to the output dictionary here.
        /// </summary>
        private void initializeElementNameToPartNameMappings(ServiceDescription operationService,
            ref Dictionary<string, string> intputElementNameToPartNameMapping, ref Dictionary<string, string> outputElementNameToPartNameMapping, Options opts)
        {
            if (operationService == null)
                return;
            string inputMessageName = null;
            Operation op = null;
            foreach (Operation s in operationService.PortTypes[opts.PortName].Operations)
            {
                if (s.Name == opts.MethodName)
                {
                    op = s;
                    break;
                }
            }
            if (op == null)
                return;
            if (op.Messages.Count > 0)
                inputMessageName = op.Messages[0].Message.Name;

            if (operationService != null)
            {
                var messages = operationService.Messages;
                if (inputMessageName != null)
                {
                    var messageParts = messages[inputMessageName].Parts;

                    foreach (MessagePart mp in messageParts)
                    {
                        if (mp.Element.Name != null && mp.Element.Name != String.Empty)
                        {
                            // Dictionary.Add throws if two parts of the message name the same
                            // element.
                            intputElementNameToPartNameMapping.Add(mp.Element.Name, mp.Name);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tries the parameter name, then the name with a single trailing digit removed, so
        /// "item12" yields "item1", unlike RemoveNumberedName. The first candidate whose part name
        /// has an input schema element wins, and the loop stops there.
        /// </summary>
        private void mapInputSchemaElementByPartName(WebServiceAssemblyParameterInfoWrapper newWrapper, string parameterName,
                Dictionary<string, string> intputElementNameToPartNameMapping)
        {
            if (intputElementNameToPartNameMapping.Count == 0)
                return;

            string[] oName = new string[] { parameterName, Regex.Replace(parameterName, @"\d$", "") };
            foreach (var t in oName)
            {
                if (intputElementNameToPartNameMapping.ContainsKey(t))
                {
                    var partName = intputElementNameToPartNameMapping[t];
                    if (_inputParameterSchemas.Keys.Contains(partName))
                    {
                        if (newWrapper.InputSchemaElement == null)
                            newWrapper.InputSchemaElement = _inputParameterSchemas[partName];
                        newWrapper.PartName = partName;
                        break;
                    }
                }
            }
        }
    }
}
