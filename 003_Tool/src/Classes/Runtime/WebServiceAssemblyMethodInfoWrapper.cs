using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Text.RegularExpressions;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Wraps a method info class to help with parsing.
    /// </summary>
    internal class WebServiceAssemblyMethodInfoWrapper
    {
        /// <summary>
        /// Kept so the parameter order of the call array always follows the reflected signature,
        /// not dictionary order.
        /// </summary>
        private MethodInfo _methodInfo; // the runtime methodInfo class for this method
        private Dictionary<string, WebServiceAssemblyParameterInfoWrapper> _parameters; // all the parameters mapped to their namee
        private WebServiceAssemblyParameterInfoWrapper _returnParameter; // the return parameter of this method (can be null for void methods)
        private XmlSchemaElement _outputMethodSchemaElement; //the output schemaElement that corresponds to this methodInfo (from wsdl -> DataExchange schemas)
        /// <summary>
        /// Keyed by the "...Specified" parameter name, valued with the name of the parameter it
        /// flags; filled only when a bool parameter named X + "Specified" sits beside X.
        /// </summary>
        private Dictionary<string, string> _booleanSpecifieds; // IIRC Some arguments in .net web services are preceded by a boolean Specified in the Xml - this is to flag that boolean (saves us recomputing the fact all the time later)
        private Dictionary<string, XmlSchemaElement> _outputParameterSchemas; // the sub output schema elements, mapped by name
        private XmlSchemaElement _inputMethodSchemaElement; // our version of the corresponding input schemaElement for this methodInfo (from wsdl -> DataExchange schemas)
        private Dictionary<string, XmlSchemaElement> _inputParameterSchemas; // the sub input schema elements on the input, mapped by name
        private Assembly _thisWebServiceAssembly;// whenever we load schemas for this object, hang onto the webservice assembly for types loading in case we have actual types on here and not c#
        private XmlSchemaSet _outputMethodSchemaSet; // the output schemaset for this method

        /// <summary>
        /// The assembly that runtime type reflection will use
        /// </summary>
        public Assembly WebServiceAssembly
        {
            get
            {
                return _thisWebServiceAssembly;
            }
            set
            {
                _thisWebServiceAssembly = value;

                // fix down the tree...
                foreach (KeyValuePair<string, WebServiceAssemblyParameterInfoWrapper> kvp in _parameters)
                {
                    kvp.Value.WebServiceAssembly = value;
                }
            }
        }

        /// <summary>
        /// Reflected parameters
        /// </summary>
        public Dictionary<string, WebServiceAssemblyParameterInfoWrapper> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Expose the output xml schemaset internally
        /// </summary>
        public XmlSchemaSet OutputXmlSchemaSet
        {
            get
            {
                return _outputMethodSchemaSet;
            }
            set
            {
                _outputMethodSchemaSet = value;
            }
        }

        /// <summary>
        /// Dumps the method parameters to the debug trace - for testing
        /// </summary>
        public void DumpMethodParams()
        {
            // Throws KeyNotFoundException if a parameter was not wrapped; the return parameter is
            // built in the constructor, so it is never null here.
            foreach (string parameterName in _methodInfo.GetParameters().Select(x => x.Name))
            {
                _parameters[parameterName].DebugDump();
            }
            _returnParameter.DebugDump();
        }

        /// <summary>
        /// Builds the object to be used for invoking this method
        /// </summary>
        /// <param name="thisMethodNode">The xmlNode representing the parameters and content being passed to this method</param>
        /// <returns>An object[] which can be passed to the method to make a method call with the given data</returns>
        public object[] BuildObjectForMethodCall(XmlNode thisMethodNode)
        {
            // One slot per reflected parameter, including out parameters, because reflection
            // Invoke expects the full array and writes out values back into it.
            object[] methodCallObjects = new object[_methodInfo.GetParameters().Count()];

            // Out-only parameters are excluded, so a method with one input and one out still
            // counts as a single-input method.
            int numberOfInputParameters = GetInputParametersCount(_methodInfo);

            for (int i = 0; i < _methodInfo.GetParameters().Count(); i++)
            {
                string thisMethodParameterName = _methodInfo.GetParameters()[i].Name;

                // A "Specified" flag is true when the element it flags appears under the method
                // node at all, whatever its content.
                if (_booleanSpecifieds.Keys.Contains(thisMethodParameterName))
                {
                    // handle the boolean specified... just pass the value back theres no hard typing here
                    string xpathExpr = string.Format("{0}", _booleanSpecifieds[thisMethodParameterName]);
                    bool specifiedValue = thisMethodNode.SelectSingleNode(xpathExpr) != null;
                    methodCallObjects[i] = specifiedValue;                    
                }
                else
                {
                    WebServiceAssemblyParameterInfoWrapper wrappedParam = _parameters[thisMethodParameterName];

                    WebServiceRuntimeTracer.Tracer.DebugTrace("creating object from xml node", string.Format(thisMethodParameterName));
                    string xpathExpr = string.Format("{0}", thisMethodParameterName);
                    XmlNode thisParameterNode = thisMethodNode.SelectSingleNode(xpathExpr);
                    // Lookup order: exact parameter name, then the WSDL part name, else the name
                    // without a trailing number; the part-name path never tries the stripped name.
                    if (thisParameterNode == null)
                    {
                        if (!string.IsNullOrEmpty(wrappedParam.PartName))
                        {
                            thisParameterNode = thisMethodNode.SelectSingleNode(wrappedParam.PartName);
                        }
                        else
                        {
                            xpathExpr = RemoveNumberedName(thisMethodParameterName);
                            thisParameterNode = thisMethodNode.SelectSingleNode(xpathExpr);
                        }
                        // When a single-input method's XML holds the argument directly as the
                        // method element, that element itself becomes the parameter node.
                        if ((thisParameterNode == null &&
                             (thisMethodNode.Name == _methodInfo.Name))
                            && numberOfInputParameters == 1)
                        {
                            thisParameterNode = thisMethodNode;
                        }
                    }

                    // thisParameterNode may still be null here; the parameter wrapper receives it
                    // as is.
                    object t = wrappedParam.BuildObjectForMethodCall(thisParameterNode);

                    methodCallObjects[i] = t;
                }
            }

            return methodCallObjects;
        }

        /// <summary>
        /// Strips trailing digits, e.g. "order12" gives "order". A name that is all digits, or has
        /// none, comes back unchanged, because index 0 is treated as no suffix found.
        /// </summary>
        private string RemoveNumberedName(string name)
        {
            int lastCharIdxOfNumber = 0;
            int maxLength = name.Length;
            for (int idx = name.Length - 1; idx >= 0; idx--)
            {
                if (!Char.IsDigit(name[idx])) break;
                    lastCharIdxOfNumber = idx;
            }
            string vanillaName = string.Empty;
            if (lastCharIdxOfNumber > 0)
            {
                vanillaName = name.Substring(0, lastCharIdxOfNumber);
            }
            else vanillaName = name;
            return vanillaName;
        }

        /// <summary>
        /// Counts parameters not marked out; ref parameters count as input.
        /// </summary>
        private int GetInputParametersCount(MethodInfo _methodInfo)
        {
            int numberOfInputParameters = 0;
            foreach (ParameterInfo pi in _methodInfo.GetParameters())
            {
                if (!pi.IsOut)
                {
                    numberOfInputParameters++;
                }
            }
            return numberOfInputParameters;
        }

        /// <summary>
        /// Serializes the out and in/out parameters and the return value of a method call to xml
        /// </summary>
        /// <param name="returnValue">The return value from the methodcall being handled</param>
        /// <param name="callArgs">The arguments the method was called with</param>
        /// <returns>Returns an XML string which is the relevant portion of the document to be added into our final output</returns>
        public string BuildXmlFromMethodOutput(object returnValue, object[] callArgs)
        {
            // output xml 
            XmlDocument componentXml = new XmlDocument();
            XmlElement methodOutputElement = componentXml.CreateElement(this._methodInfo.Name);
            componentXml.AppendChild(methodOutputElement);

            // callArgs must be the same array passed to Invoke, since out and ref values are read
            // back from it by position.
            for (int i = 0; i < _methodInfo.GetParameters().Count(); i++)
            {
                string thisMethodParameterName = _methodInfo.GetParameters()[i].Name;

                // Only by-ref parameters with a non-null value are written; plain inputs and null
                // outputs produce no element.
                if (callArgs[i] != null && _parameters[thisMethodParameterName].IsOutOrInOut)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Including output parameter:", thisMethodParameterName);
                    // out or in out parameter which should be serialized to xml output
                    XmlNode parameterOutputXml = _parameters[thisMethodParameterName].BuildXmlFromMethodOutput(callArgs[i], componentXml);
                    if (parameterOutputXml != null)
                    {
                        methodOutputElement.AppendChild(parameterOutputXml);
                    }
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Ignoring parameter:", thisMethodParameterName);
                    // ignore parameters nulls and also ignore parameters that are merely In 
                }
            }

            // A null return value writes nothing, so void methods and null results give an element
            // holding only the out parameters.
            if (returnValue != null)
            {
                // return object also should be serialized
                XmlNode returnValueXml = _returnParameter.BuildXmlFromMethodOutput(returnValue, componentXml);
                if (returnValueXml != null)
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Including return value in output xml", returnValue.ToString());
                    methodOutputElement.AppendChild(returnValueXml);
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Return value is null", "");
                }
            }

            // return the outer xml
            return componentXml.OuterXml;
        }

        /// <summary>
        /// Create a new instance, wrapping a method info class for ease of use
        /// </summary>
        /// <param name="m"></param>
        public WebServiceAssemblyMethodInfoWrapper(MethodInfo m, Options opts, Dictionary<string, XmlSchemaElement> ignoreSchemas)
        {
            _methodInfo = m;
            _parameters = new Dictionary<string, WebServiceAssemblyParameterInfoWrapper>();
            _booleanSpecifieds = new Dictionary<string, string>();

            // The output schema set is stored before any wrapper is built, because each wrapper
            // needs it before its output element is assigned.
            _outputMethodSchemaSet = opts.OutputMessageSchema;
            _outputMethodSchemaElement = XmlUtilities.GetMethodOutputSchemaElement(opts.OutputMessageSchema, _methodInfo.Name);
            _inputMethodSchemaElement = XmlUtilities.GetMethodInputSchemaElement(opts.InputMessageSchema, _methodInfo.Name);

            List<string> arrayTypeRecorder = new List<string>();

            _outputParameterSchemas = XmlUtilities.GetParameterSchemas(_outputMethodSchemaElement);
            _inputParameterSchemas = XmlUtilities.GetParameterSchemas(_inputMethodSchemaElement);

            // Ignored names are removed from both maps, so those parameters never get a schema
            // element and no return array is guessed from them.
            foreach (var kvp in ignoreSchemas)
            {
                if (_outputParameterSchemas.ContainsKey(kvp.Key)) _outputParameterSchemas.Remove(kvp.Key);
                if (_inputParameterSchemas.ContainsKey(kvp.Key)) _inputParameterSchemas.Remove(kvp.Key);
            }

            ParameterInfo[] parameters = m.GetParameters();

            Dictionary<string, string> intputElementNameToPartNameMapping = new Dictionary<string, string>();
            Dictionary<string, string> outputElementNameToPartNameMapping = new Dictionary<string, string>();

            System.Web.Services.Description.ServiceDescription operationService = opts.OperationServiceDescription;

            // The part-name mapping is only built when no two parameters share a type name, e.g.
            // two string parameters disable it entirely.
            bool allTypesUnique = allPartTypeAreUnique(parameters);
            if (allTypesUnique)
            {
              initializeElementNameToPartNameMappings(operationService, ref intputElementNameToPartNameMapping, ref outputElementNameToPartNameMapping, opts);
            }

            foreach (ParameterInfo p in parameters)
            {
                WebServiceAssemblyParameterInfoWrapper newWrapper = new WebServiceAssemblyParameterInfoWrapper(p);
                newWrapper.OutputSchemaSet = _outputMethodSchemaSet; // schemaset needs to be set before output schema element is .. obviously

                // Names matched exactly are recorded so the leftover output elements can be
                // treated as the return value below.
                if (_outputParameterSchemas.Keys.Contains(p.Name))
                {
                    arrayTypeRecorder.Add(p.Name);
                    newWrapper.OutputSchemaElement = _outputParameterSchemas[p.Name];
                }

                // Falls back to the name without its numeric suffix; such matches are not
                // recorded, so that element can still be picked as the return.
                if (newWrapper.OutputSchemaElement == null)
                {
                    string name = RemoveNumberedName(p.Name);
                    if (_outputParameterSchemas.Keys.Contains(name))
                    {
                        newWrapper.OutputSchemaElement = _outputParameterSchemas[name];
                    }
                }
                if (_inputParameterSchemas.Keys.Contains(p.Name))
                {
                    newWrapper.InputSchemaElement = _inputParameterSchemas[p.Name];
                }

                if (newWrapper.InputSchemaElement == null)
                { 
                    string name = RemoveNumberedName(p.Name);
                    if (_inputParameterSchemas.Keys.Contains(name))
                    {
                        newWrapper.InputSchemaElement = _inputParameterSchemas[name];
                    }
                }
                
                // Runs after the name lookups, so an input element found by name is kept and only
                // PartName is added.
                if (allTypesUnique)
                {
                  mapInputSchemaElementByPartName(newWrapper, p.Name, intputElementNameToPartNameMapping);
                }
                // Duplicate parameter names would throw here, but reflected parameter names are
                // unique within one method.
                _parameters.Add(p.Name, newWrapper);
            }

            foreach (string parameterName in _parameters.Keys)
            {
                // For parameters "count" and "countSpecified" (bool), the map gets
                // "countSpecified" -> "count".
                string booleanSpecifiedName = parameterName + "Specified";
                if (_parameters.Keys.Contains(booleanSpecifiedName) && _parameters[booleanSpecifiedName].WrappedParameterType == typeof(bool))
                {
                    _booleanSpecifieds[booleanSpecifiedName] = parameterName;
                }
            }
            // we have handled all the arrays of types, now check for a return array
            XmlSchemaElement possibleArrayReturn = null;
            // If several output elements are unclaimed, the last one in dictionary order wins.
            foreach (KeyValuePair<string, XmlSchemaElement> kvp in _outputParameterSchemas)
            {
                if (!arrayTypeRecorder.Contains(kvp.Key))
                {
                    possibleArrayReturn = kvp.Value;
                }
            }

            // are we dealing with a mixed thing here .. .that we don't have the xsd for?
            if ((possibleArrayReturn == null) && (_outputParameterSchemas.Count > 1))
            {
                // no, we will assume its a potential return of arrays
                possibleArrayReturn = _outputMethodSchemaElement;
            }

            // Without a schema element the return value is serialized under the method name,
            // because a return ParameterInfo has no name.
            _returnParameter = new WebServiceAssemblyParameterInfoWrapper(m.ReturnParameter);
            _returnParameter.OutputSchemaSet = _outputMethodSchemaSet; // schemaset needs to be set before output schema element is .. obviously
            if (possibleArrayReturn != null)
            {
                // this should be an array return parameter
                _returnParameter.OutputSchemaElement = possibleArrayReturn;
            }
            else
            {
                // just pass the method name..
                _returnParameter.ReturnParameterName = _methodInfo.Name;
            }
        }
        //need to determine if we are dealing with webdesigner uniquely named parts rather and no type name identifiers.
        private bool allPartTypeAreUnique(ParameterInfo[] parameters)
        {
            HashSet<string> parameterType = new HashSet<string>();
            foreach (ParameterInfo p in parameters)
            {
                if (parameterType.Contains(p.ParameterType.Name))
                {
                    return false;
                }
                parameterType.Add(p.ParameterType.Name);
            }
            return true;
        }

        /// <summary>
        /// Only the input message is mapped; the output mapping is passed in but never filled here.
        /// </summary>
        private void initializeElementNameToPartNameMappings(System.Web.Services.Description.ServiceDescription operationService, ref Dictionary<string, string> intputElementNameToPartNameMapping, ref Dictionary<string, string> outputElementNameToPartNameMapping, Options opts)
        {
            if (operationService == null)
            {
                return;
            }
            string inputMsg = null;
            // PortTypes[opts.PortName] is assumed to exist; only the first operation named
            // MethodName is used, and its first message is taken as the input.
            foreach (System.Web.Services.Description.Operation operation in operationService.PortTypes[opts.PortName].Operations)
            {
                if (operation.Name == opts.MethodName)
                {
                    if (operation.Messages.Count > 0)
                    {
                        inputMsg = operation.Messages[0].Message.Name;
                    }
                    break;
                }
            }

            if (operationService != null && inputMsg != null)
            {
                foreach (System.Web.Services.Description.MessagePart part in operationService.Messages[inputMsg].Parts)
                {
                    if (part.Element.Name != null && part.Element.Name != string.Empty)
                    {
                        // Add throws if two parts reference the same element name.
                        intputElementNameToPartNameMapping.Add(part.Element.Name, part.Name);
                    }
                }
            }
        }

        //Note: WebDesigner may rename the RPC element with a numeric suffix.
        private void mapInputSchemaElementByPartName(WebServiceAssemblyParameterInfoWrapper newWrapper, string parameterName, Dictionary<string, string> intputElementNameToPartNameMapping)
        {
            // An empty map means part names equal element names, so name lookup has already done
            // the work.
            if (intputElementNameToPartNameMapping.Count == 0)
            {
                //partName is same as elementName
                return;
            }
            // Tries the exact name, then the name less one trailing digit, e.g. "item2" -> "item"
            // but "item12" -> "item1".
            string[] names = new string[] { parameterName, Regex.Replace(parameterName, @"\d$", "") };

            foreach (var name in names)
            {

                if (intputElementNameToPartNameMapping.ContainsKey(name))
                {
                    string partName = intputElementNameToPartNameMapping[name];

                    if (_inputParameterSchemas.Keys.Contains(partName))
                    {
                        // An input element already matched by name is kept; PartName is always set
                        // once the part exists in the input schemas.
                        if (newWrapper.InputSchemaElement == null)
                        {
                            newWrapper.InputSchemaElement = _inputParameterSchemas[partName];
                        }
                        newWrapper.PartName = partName;
                        return;
                    }

                }
            }
        }
    }
}
