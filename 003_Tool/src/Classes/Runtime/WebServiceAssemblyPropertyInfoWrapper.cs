using System;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Wraps a runtime PropertyInfo with BRAMENIX
    /// </summary>
    internal class WebServiceAssemblyPropertyInfoWrapper
    {
        private PropertyInfo _propertyInfo;
        private XmlSchemaElement _inputSchemaElement;
        private XmlSchemaElement _outputSchemaElement;
        private Assembly _thisWebServiceAssembly; // store the assembly reference for this tree

        /// <summary>
        /// Assign the assembly that will be used for runtime discovery of types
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
        /// Sets the output schemaElement that relates to this element
        /// </summary>
        public XmlSchemaElement OutputSchemaElement
        {
            set
            {
                _outputSchemaElement = value;
            }
        }

        /// <summary>
        /// Exposes the output xml schemaset internally
        /// </summary>
        public XmlSchemaSet OutputSchemaSet { get; set; }

        /// <summary>
        /// Gets the wrapped type for this wrapped parameter
        /// </summary>
        public Type WrappedParameterType
        {
            get
            {
                return _propertyInfo.PropertyType;
            }
        }

        /// <summary>
        /// Builds a new wrapped property
        /// </summary>
        /// <param name="p"></param>
        public WebServiceAssemblyPropertyInfoWrapper(PropertyInfo p)
        {
            this._propertyInfo = p;
            this._inputSchemaElement = null;
            this._outputSchemaElement = null;
        }

        /// <summary>
        /// Sets the inputParentSchemaElement used to locate a subobject in the parent
        /// </summary>
        /// <param name="inputParentSchemaElement">The parent schemaElement</param>
        public void SetInputParentSchemaElement(XmlSchemaElement inputParentSchemaElement, string alternativeNodeName)
        {
            _inputSchemaElement = GetPropertySchemaElement(inputParentSchemaElement, alternativeNodeName);
        }
        
        /// <summary>
        /// Sets the inputParentSchemaElement used to locate a subobject in the parent
        /// Uses the property name as the alternative node name. Used for setting the root node schema
        /// </summary>
        /// <param name="inputParentSchemaElement">The parent schemaElement</param>
        public void SetInputParentSchemaElement(XmlSchemaElement inputParentSchemaElement)
        {
            _inputSchemaElement = GetPropertySchemaElement(inputParentSchemaElement, _propertyInfo.Name);
        }
        
        /// <summary>
        /// Creates an xml fragment given the current parent context o.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public string CreateXmlFromObject(object o)
        {
            WebServiceAssemblyTypeInfoWrapper wrappedType;
                        
            // A value whose runtime type differs from the declared property type is serialized as
            // its runtime type.
            if ((_propertyInfo.PropertyType != null) && (_propertyInfo.PropertyType != o.GetType()))
            {
                // fix for derived types such as xmlelements .. allow type to be switched if it is obviously an inherited derived type..
                wrappedType = new WebServiceAssemblyTypeInfoWrapper(o.GetType());
            }
            else
            {
                wrappedType = new WebServiceAssemblyTypeInfoWrapper(_propertyInfo.PropertyType);
            }

            wrappedType.OutputSchemaSet = this.OutputSchemaSet; // this needs to be fast changing prob!
            
            if (_outputSchemaElement != null)
            {
                // When the schema names a base type of the value, a copy of the element typed with
                // the derived schema type is used for this call only; the stored element is kept.
                XmlSchemaElement outputElement = this._outputSchemaElement;
                if (RequiresDerivedTypeLookup(o))
                {
                    outputElement = NewElementForDerivedType(_outputSchemaElement, o);
                }
                return wrappedType.CreateXmlFromObject(o, outputElement);
            }
            else
            {
                return wrappedType.CreateXmlFromObject(o, this._propertyInfo.Name);
            }
        }

        /// <summary>
        /// Creates an object given the input node
        /// </summary>
        /// <param name="thisNode"></param>
        /// <returns></returns>
        public object BuildObjectForPropertySet(XmlNode thisNode)
        {            
            // default - find named property in node tree
            string xpathExpr = string.Format("{0}", _propertyInfo.Name);
            // The property name is used as an XPath, so it must be a valid XPath name step.
            XmlNode thisPropertyNode = thisNode.SelectSingleNode(xpathExpr); 
            if (thisPropertyNode != null)
            {
                XmlNode definitiveSchemaXmlNode = null;
                // if we still haven't got an element use the overall one?
                WebServiceAssemblyTypeInfoWrapper wrappedType = new WebServiceAssemblyTypeInfoWrapper(XmlUtilities.MergeSchemaType(_thisWebServiceAssembly, _propertyInfo.PropertyType, _inputSchemaElement, thisPropertyNode, out definitiveSchemaXmlNode));
                wrappedType.InputSchemaElement = _inputSchemaElement;
                wrappedType.WebServiceAssembly = this._thisWebServiceAssembly;
                return wrappedType.CreateObjectOfType(definitiveSchemaXmlNode);
            }

            // ok, that didn't work ... look for attribute instead!
            if (thisNode.Attributes != null)
            {
                thisPropertyNode = this.ToXmlElement(thisNode.Attributes[xpathExpr]);
            }
            if (thisPropertyNode != null)
            {
                XmlNode definitiveSchemaXmlNode = null;

                // if we still haven't got an element use the overall one?
                WebServiceAssemblyTypeInfoWrapper wrappedType = new WebServiceAssemblyTypeInfoWrapper(XmlUtilities.MergeSchemaType(_thisWebServiceAssembly, this._propertyInfo.PropertyType, _inputSchemaElement, thisPropertyNode, out definitiveSchemaXmlNode));
                wrappedType.InputSchemaElement = _inputSchemaElement;
                wrappedType.WebServiceAssembly = this._thisWebServiceAssembly;
                return wrappedType.CreateObjectOfType(definitiveSchemaXmlNode);
            }

            // When the node is itself named after the property, the lookup repeats on the parent,
            // where the node can be found by name; this ends at the document root.
            if (thisNode.ParentNode != null && thisNode.Name == _propertyInfo.Name)
            {
                return BuildObjectForPropertySet(thisNode.ParentNode);
            }

            // just ignore it... shouldn't really happen very often
            // this can happen if a property is inside a comm command (for component specific data in the webservice runtime)
            WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it is not in transformed xml", _propertyInfo.Name);
            WebServiceRuntimeTracer.Tracer.DebugTrace("XmlNode:", thisNode.InnerXml);
            WebServiceRuntimeTracer.Tracer.DebugTrace("query (which failed):", xpathExpr);

            // A missing property yields null, so the caller leaves that property unset.
            return null;
        }

        private XmlNode ToXmlElement(XmlAttribute attr)
        {
            if (attr == null)
            {
                return null;
            }
            String name = attr.Name;

            XmlElement element = attr.OwnerDocument.CreateElement(name);

            // The value is assigned as InnerText, so markup characters in the attribute value are
            // kept as text.
            element.InnerText = attr.Value;

            return element;
        }

        /// <summary>
        /// Creates an object given the input node
        /// </summary>
        /// <param name="thisNode"></param>
        /// <returns></returns>
        public object BuildObjectForPropertySet(XmlNode thisNode, string alternativeNodeName)
        {
            // default - find named property in node tree
            string xpathExpr = string.Format("{0}", alternativeNodeName);
            XmlNode thisPropertyNode = thisNode.SelectSingleNode(xpathExpr);
            if (thisPropertyNode != null)
            {
                XmlNode definitiveSchemaXmlNode = null;
                // if we still haven't got an element use the overall one?
                WebServiceAssemblyTypeInfoWrapper wrappedType = new WebServiceAssemblyTypeInfoWrapper(XmlUtilities.MergeSchemaType(_thisWebServiceAssembly, _propertyInfo.PropertyType, _inputSchemaElement, thisPropertyNode, out definitiveSchemaXmlNode));
                wrappedType.InputSchemaElement = _inputSchemaElement;
                wrappedType.WebServiceAssembly = this._thisWebServiceAssembly;
                return wrappedType.CreateObjectOfType(definitiveSchemaXmlNode);
            }

            // just ignore it... shouldn't really happen very often
            // this can happen if a property is inside a comm command (for component specific data in the webservice runtime)
            WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it is not in transformed xml", _propertyInfo.Name);
            WebServiceRuntimeTracer.Tracer.DebugTrace("XmlNode:", thisNode.InnerXml);
            WebServiceRuntimeTracer.Tracer.DebugTrace("query (which failed):", xpathExpr);

            return null;
        }

        private bool RequiresDerivedTypeLookup(object o)
        {
            if ((_outputSchemaElement != null) && (_outputSchemaElement.ElementSchemaType != null) &&
                (_outputSchemaElement.ElementSchemaType.Name != o.GetType().Name))
            {
                // we should walk through the chain of derivation from the object to see if any of the parent types was used by the schema
                Type baseType = o.GetType();
                // The walk stops before System.Object, so a schema type named "Object" never
                // matches.
                while (baseType.BaseType != null) // until we get to the top of the inheritance chain
                {
                    // if the schema element refers to any parent of this type, then its the type we actually expect
                    if (_outputSchemaElement.ElementSchemaType.Name == baseType.Name)
                    {
                        return true;
                    }
                    baseType = baseType.BaseType;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches only top-level named types across all schemas by short CLR type name; with no
        /// match the old element is returned unchanged.
        /// </summary>
        private XmlSchemaElement NewElementForDerivedType(XmlSchemaElement oldElement, object o)
        {
            foreach (XmlSchema schema in OutputSchemaSet.Schemas())
            {
                foreach (XmlSchemaObject item in schema.Items)
                {
                    if (item is XmlSchemaType)
                    {
                        XmlSchemaType type = item as XmlSchemaType;
                        if (type.Name == o.GetType().Name)
                        {
                            // we have found the right type to use
                            XmlSchemaElement element = new XmlSchemaElement();
                            element.Name = oldElement.Name;
                            element.SchemaType = type;
                            element.SchemaTypeName = type.QualifiedName;
                            return element;
                        }
                    }
                }
            }
            return oldElement;
        }

        private XmlSchemaElement GetPropertySchemaElement(XmlSchemaElement parent, string alternativeNodeName)
        {
            // complex types (single element nodes within the parent element        
            if (parent != null)
            {
                // An inline type takes precedence; otherwise the compiled type, which needs a
                // compiled schema set to be non-null.
                XmlSchemaType declaredType = parent.SchemaType;
                if (declaredType == null)
                {
                    declaredType = parent.ElementSchemaType;
                }

                if (declaredType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType type = (XmlSchemaComplexType)declaredType;
                    // are we a sequence?
                    XmlSchemaParticle seq = type.Particle;
                    if (seq == null)
                    {
                        seq = type.ContentTypeParticle;
                    }

                    if (seq is XmlSchemaSequence)
                    {
                        foreach (var item in ((XmlSchemaSequence)seq).Items)
                        {
                            if (item is XmlSchemaElement)
                            {
                                XmlSchemaElement element = (XmlSchemaElement)item;                                
                                if (element.Name == alternativeNodeName)
                                {
                                    return element;
                                }
                                else if (element.Name == parent.Name + "Type")
                                {
                                    // Examine the derived type
                                    XmlSchemaElement thisElement = GetPropertySchemaElement(element, alternativeNodeName);
                                    if (thisElement != null)
                                    {
                                        return thisElement;
                                    }

                                }
                                else if (_propertyInfo.PropertyType.IsArray)
                                {
                                    // to handle array types
                                    XmlSchemaComplexType xsdType = element.ElementSchemaType as XmlSchemaComplexType;
                                    if (xsdType != null)
                                    {
                                        XmlSchemaChoice xsdSeq = xsdType.ContentTypeParticle as XmlSchemaChoice;
                                        if (xsdSeq != null)
                                        {
                                            if (xsdSeq.MaxOccursString == "unbounded")
                                            {
                                                return element;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            // didnt find anything that continue to look for
            return null;
        }
    }
}
