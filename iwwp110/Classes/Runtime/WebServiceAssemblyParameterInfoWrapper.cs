/*
 * Wraps one reflected parameter, or a method's return parameter, with the schema elements it was
 * matched to, and converts between XML and objects of its type through
 * WebServiceAssemblyTypeInfoWrapper. For input, it merges the parameter type with its input schema
 * element and the given node, then builds an object from the node that the merge hands back. For
 * output, it serializes a value by the output schema element, else by the parameter name, else by
 * ReturnParameterName. It then parses the text into a node owned by the caller's document.
 */
using System;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;

namespace Tool.Classes.Runtime
{
    class WebServiceAssemblyParameterInfoWrapper
    {
        public string PartName { get; set; }
        private System.Reflection.ParameterInfo _parameterInfo;
        private XmlSchemaElement _inputSchemaElement;
        private XmlSchemaElement _outputSchemaElement;
        private System.Reflection.Assembly _thisWebServiceAssembly;
        public XmlSchemaSet OutputSchemaSet { get; set; }

        public System.Reflection.Assembly WebServiceAssembly
        {
            get
            {
                return this._thisWebServiceAssembly;
            }
            set
            {
                _thisWebServiceAssembly = value;
            }
        }

        public bool IsOutOrInOut
        {
            get
            {
                // By-ref types have a FullName ending in "&", e.g. "System.Int32&", so this is
                // true for both out and ref parameters.
                return _parameterInfo.ParameterType.FullName[_parameterInfo.ParameterType.FullName.Length - 1] == @"&"[0];
            }
        }
        public XmlSchemaElement InputSchemaElement
        {
            get
            {
                return this._inputSchemaElement;
            }
            set
            {
                this._inputSchemaElement = value;
            }
        }
        /// <summary>
        /// Used as the element name only when there is no output schema element and the parameter
        /// name is null or empty, as for a return parameter.
        /// </summary>
        public string ReturnParameterName { get; set; }
        public XmlSchemaElement OutputSchemaElement
        {
            get
            {
                return this._outputSchemaElement;
            }
            set
            {
                this._outputSchemaElement = value;
            }

        }

        public Type WrappedParameterType
        {
            get
            {
                return this._parameterInfo.ParameterType;
            }
        }
        public WebServiceAssemblyParameterInfoWrapper(ParameterInfo p)
        {
            this._parameterInfo = p;

        }

        public void DebugDump()
        {
            WebServiceRuntimeTracer.Tracer.DebugTrace(String.Format("Parameter {0}", _parameterInfo.Name),
                String.Format("is return: {0}, is out: {1}, is in: {2}, Type:{3}",
                                            _parameterInfo.IsRetval, _parameterInfo.IsOut, _parameterInfo.IsIn,
                                            _parameterInfo.ParameterType.ToString()));
        }

        public object BuildObjectForMethodCall(XmlNode thisMethodNode)
        {
            XmlNode parameterNode = null;
            WebServiceAssemblyTypeInfoWrapper thisTypeWrapper =
                new WebServiceAssemblyTypeInfoWrapper(
                    XmlUtilities.MergeSchemaType(this._thisWebServiceAssembly, this._parameterInfo.ParameterType, this._inputSchemaElement, thisMethodNode, out parameterNode));
            thisTypeWrapper.InputSchemaElement = this._inputSchemaElement;
            thisTypeWrapper.WebServiceAssembly = this._thisWebServiceAssembly;
            return thisTypeWrapper.CreateObjectOfType(parameterNode);
        }
        public XmlNode BuildXmlFromMethodOutput(object o, XmlDocument outputDoc)
        {
            WebServiceAssemblyTypeInfoWrapper thisTypeWrapper =
                new WebServiceAssemblyTypeInfoWrapper(o.GetType());

            thisTypeWrapper.OutputSchemaSet = this.OutputSchemaSet;
            string xml = "";
            if (_outputSchemaElement != null)
            {
                xml = thisTypeWrapper.CreateXmlFromObject(o, this._outputSchemaElement, false);
            }
            else if (!string.IsNullOrEmpty(this._parameterInfo.Name))
            {
                xml = thisTypeWrapper.CreateXmlFromObject(o, this._parameterInfo.Name);
            }
            else
            {
                xml = thisTypeWrapper.CreateXmlFromObject(o, this.ReturnParameterName);
            }

            // An empty result returns null; the fragment must parse as well-formed markup, or
            // setting InnerXml throws.
            if (xml != "")
            {

                XmlDocumentFragment df = outputDoc.CreateDocumentFragment();
                df.InnerXml = xml;
                // A declaration followed by one node yields that node. A single node that isn't a
                // declaration is returned as is. Any other shape, such as several top-level
                // elements, falls through to null.
                if ((df.ChildNodes.Count == 2) && (df.FirstChild is System.Xml.XmlDeclaration))
                {
                    return df.LastChild;
                }
                if ((df.ChildNodes.Count == 1) && (!(df.FirstChild is System.Xml.XmlDeclaration)))
                {
                    return df.FirstChild;
                }
            }
            return null;
        }

    }
}
