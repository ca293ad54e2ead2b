using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Wraps the parameter info from runtime reflection so we can add stuff to it
    /// </summary>
    internal class WebServiceAssemblyParameterInfoWrapper
    {
        private ParameterInfo _parameterInfo; //the actual reflected parameter
        private XmlSchemaElement _inputSchemaElement; // the parameters built from the Wsdl in our input parameters schemasets
        private XmlSchemaElement _outputSchemaElement; // the parameters built from the Wsdl in our parameters our output parameters schemasets
        private Assembly _thisWebServiceAssembly; // store the assembly reference for this tree

        public string PartName { get; set; }

        /// <summary>
        /// Used to expose the OutputSchemaSet for this parameter
        /// </summary>
        public XmlSchemaSet OutputSchemaSet { get; set; }

        /// <summary>
        /// The assembly used for runtime type lookup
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
            }
        }

        /// <summary>
        /// Used to determine whether our parameterInfo is for an out or inout type parameter
        /// </summary>
        public bool IsOutOrInOut
        {
            get
            {
                // Reflection gives by-ref parameter types a full name ending in '&', covering both
                // out and ref.
                if (_parameterInfo.ParameterType.FullName[_parameterInfo.ParameterType.FullName.Length - 1] == '&')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Set or get the input schema element that defines the xml for this parameterInfo
        /// </summary>
        public XmlSchemaElement InputSchemaElement
        {
            get
            {
                return _inputSchemaElement;
            }
            set
            {
                _inputSchemaElement = value;
            }
        }

        /// <summary>
        /// Set or get the identifier name for a method before we create it
        /// </summary>
        public string ReturnParameterName { get; set; }

        /// <summary>
        /// Set or get the output schema element that defines the xml for this parameterInfo
        /// </summary>
        public XmlSchemaElement OutputSchemaElement
        {
            get
            {
                return _outputSchemaElement;
            }
            set
            {
                _outputSchemaElement = value;
            }
        }

        /// <summary>
        /// Get the type of the wrapped parameter info
        /// </summary>
        public Type WrappedParameterType
        {
            get
            {
                return _parameterInfo.ParameterType;
            }
        }

        /// <summary>
        /// Creates a new wrapper for a runtime reflected parameter
        /// </summary>
        /// <param name="p">The parameter concerned</param>
        public WebServiceAssemblyParameterInfoWrapper(ParameterInfo p)
        {
            this._parameterInfo = p;
        }

        /// <summary>
        /// Just dumps some debug data about this parameter
        /// </summary>
        public void DebugDump()
        {
            WebServiceRuntimeTracer.Tracer.DebugTrace(string.Format("Parameter {0}", _parameterInfo.Name), string.Format("is return: {0}, is out: {1}, is in: {2}, Type:{3}"
                , _parameterInfo.IsRetval, _parameterInfo.IsOut, _parameterInfo.IsIn, _parameterInfo.ParameterType.ToString()));
        }

        /// <summary>
        /// Recursively deserializes the produced input xml into the object graph required to call this method.
        /// </summary>
        public object BuildObjectForMethodCall(XmlNode thisMethodNode)
        {
            XmlNode definitiveSchemaXmlNode = null;
            // The merged type may be a more specific type chosen from the schema and node, so the
            // declared parameter type can be overridden.
            WebServiceAssemblyTypeInfoWrapper wrappedType = new WebServiceAssemblyTypeInfoWrapper(XmlUtilities.MergeSchemaType(_thisWebServiceAssembly, _parameterInfo.ParameterType, _inputSchemaElement, thisMethodNode, out definitiveSchemaXmlNode));
            wrappedType.InputSchemaElement = _inputSchemaElement;
            wrappedType.WebServiceAssembly = this._thisWebServiceAssembly;

            return wrappedType.CreateObjectOfType(thisMethodNode);
        }

        /// <summary>
        /// Creates an xml representation for the runtime object (from this parameterInfo) given the outputXmlSchemaset.
        /// </summary>
        /// <param name="o">The object to serialize</param>        
        /// <param name="outputDoc">The containing document for the new serialized xml node</param>
        /// <returns>The XMLNode that was serialized</returns>
        public System.Xml.XmlNode BuildXmlFromMethodOutput(object o, System.Xml.XmlDocument outputDoc)
        {
            // Uses the runtime type of the value, so a derived object serializes with its own
            // members; o must not be null.
            WebServiceAssemblyTypeInfoWrapper wrappedType = new WebServiceAssemblyTypeInfoWrapper(o.GetType());
            wrappedType.OutputSchemaSet = this.OutputSchemaSet;

            string output = "";
            // Name precedence: schema element, then the parameter name, then ReturnParameterName
            // for the unnamed return parameter.
            if (_outputSchemaElement != null)
            {
                output = wrappedType.CreateXmlFromObject(o, _outputSchemaElement);
            }
            else if (!String.IsNullOrEmpty(_parameterInfo.Name))
            {
                output = wrappedType.CreateXmlFromObject(o, _parameterInfo.Name);
            }
            else
            {
                output = wrappedType.CreateXmlFromObject(o, ReturnParameterName);
            }

            // Only a declaration plus one element, or a single non-declaration node, is accepted;
            // any other shape yields null and is dropped by the caller.
            if (output != "")
            {
                XmlDocumentFragment xmlSerializedType = outputDoc.CreateDocumentFragment();
                xmlSerializedType.InnerXml = output;
                if ((xmlSerializedType.ChildNodes.Count == 2) && (xmlSerializedType.FirstChild is XmlDeclaration))
                {
                    // skip the xml declaration
                    return xmlSerializedType.LastChild;
                }
                else if ((xmlSerializedType.ChildNodes.Count == 1) && !(xmlSerializedType.FirstChild is XmlDeclaration))
                {
                    // we got back a non-encapsulated serialization for some reason .. maybe because it was of a specific type?
                    return xmlSerializedType.FirstChild;
                }
            }
            return null;
        }
    }
}
