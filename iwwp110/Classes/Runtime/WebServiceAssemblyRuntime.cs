using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.CodeDom;
using Tool.ConversionHelpers;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Wraps one property of a generated client type and carries the input and output schema
    /// elements used to build that property's value from XML or write it back to XML.
    /// </summary>
    internal class WebServiceAssemblyPropertyInfoWrapper
    {
        private PropertyInfo _propertyInfo;
        private XmlSchemaElement _inputSchemaElement;
        private XmlSchemaElement _outputSchemaElement;
        private XmlSchemaElement _inputParentSchemaElement;
        private Assembly _thisWebServiceAssembly;
        /// <summary>
        /// Gets or sets the web service assembly.
        /// </summary>
        /// <value>The web service assembly.</value>
        public Assembly WebServiceAssembly
        {
            get { return _thisWebServiceAssembly; }
            set { _thisWebServiceAssembly = value; }
        }
        /// <summary>
        /// Sets the output schema element.
        /// </summary>
        /// <value>The output schema element.</value>
        public XmlSchemaElement OutputSchemaElement
        {
            set { _outputSchemaElement = value; }
        }
        /// <summary>
        /// Get or sets the output schema set 
        /// </summary>
        /// <value>The output schema set.</value>
        public XmlSchemaSet OutputSchemaSet { get; set; }
        /// <summary>
        /// Gets the type of the wrapped parameter.
        /// </summary>
        /// <value>The type of the wrapped parameter.</value>
        public Type WrappedParameterType
        {
            get { return _propertyInfo.PropertyType; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceAssemblyPropertyInfoWrapper"/> class.
        /// </summary>
        /// <param name="p">The p.</param>
        public WebServiceAssemblyPropertyInfoWrapper(PropertyInfo p)
        {
            _propertyInfo = p;
            _inputSchemaElement = null;
            _outputSchemaElement = null;
            _inputParentSchemaElement = null;
        }
        /// <summary>
        /// Sets the input parent schema element.
        /// </summary>
        /// <param name="inputParentSchemaElement">The input parent schema element.</param>
        /// <param name="alternativeNodeName">Name of the alternative node.</param>
        public void SetInputParentSchemaElement(XmlSchemaElement inputParentSchemaElement, string alternativeNodeName)
        {
            _inputSchemaElement = GetPropertySchemaElement(inputParentSchemaElement, alternativeNodeName);
            _inputParentSchemaElement = inputParentSchemaElement;
        }

        /// <summary>
        /// Sets the input parent schema element.
        /// </summary>
        /// <param name="inputParentSchemaElement">The input parent schema element.</param>
        public void SetInputParentSchemaElement(XmlSchemaElement inputParentSchemaElement)
        {
            _inputSchemaElement = GetPropertySchemaElement(inputParentSchemaElement, _propertyInfo.Name);
            _inputParentSchemaElement = inputParentSchemaElement;
        }
        /// <summary>
        /// Creates the XML from object.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public string CreateXmlFromObject(object o)
        {
            WebServiceAssemblyTypeInfoWrapper wrapper;

            //if the object is not type of _propertyInfo.PropertyType, then it is a descendent.
            //therefore we need to use the type from the instance somehow.....
            // e.g, the class is "ClassORB" and type is "ORB"
            if (_propertyInfo.PropertyType != null && _propertyInfo.PropertyType != o.GetType())
            {
                //This is in support of instances where we are building one of "derived" types of the parameter type....
                wrapper = new WebServiceAssemblyTypeInfoWrapper(o.GetType());
                wrapper.RelatedProperty = _propertyInfo;
            }
            else //We are building precisely the type of the parameter
            {
                wrapper = new WebServiceAssemblyTypeInfoWrapper(_propertyInfo.PropertyType);
                wrapper.RelatedProperty = _propertyInfo;
            }
            wrapper.OutputSchemaSet = OutputSchemaSet;

            if (_outputSchemaElement != null)
            {
                XmlSchemaElement outputElement = _outputSchemaElement;
                if (RequiresDerivedTypeLookup(o))
                {
                    // The replacement element is used for this call only, so later calls on this
                    // wrapper start from the declared element again.
                    outputElement = NewElementForDerivedType(_outputSchemaElement, o);
                }
                return wrapper.CreateXmlFromObject(o, outputElement, false);
            }
            else
            {
                return wrapper.CreateXmlFromObject(o, _propertyInfo.Name);
            }
        }
        /// <summary>
        /// Builds the object for property set.
        /// </summary>
        /// <param name="thisNode">The this node.</param>
        /// <returns></returns>
        public object BuildObjectForPropertySet(XmlNode thisNode)
        {
            // Looks for a child element named exactly after the property first; only when that
            // fails is the prefixed "orbWSC" form tried, and then attributes, then the Items,
            // ItemsN and ItemN fallbacks, in that order.
            string query = String.Format("{0}", _propertyInfo.Name);
            string nsQuery = String.Empty;
            int parameterCount = 0;

            XmlNode node = thisNode.SelectSingleNode(query);
            if (node == null)
            {
                nsQuery = String.Format("{0}:{1}", "orbWSC", _propertyInfo.Name);
                node = thisNode.SelectSingleNode(nsQuery, XmlUtilities.CreateNamespaceManager(thisNode.OwnerDocument));

            }
            if (node != null)
            {
                XmlNode targetNode = null;

                Type mergedType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly,
                    _propertyInfo.PropertyType,
                    _inputSchemaElement,
                    node,
                     out targetNode);

                // An enum property whose merged schema type comes back as string is built as the
                // enum type, so the value string is parsed into the enum rather than left as text.
                if (_propertyInfo.PropertyType.IsEnum && mergedType.FullName == "System.String")
                {
                    mergedType = _propertyInfo.PropertyType;
                }
                WebServiceAssemblyTypeInfoWrapper wrapper =
                    new WebServiceAssemblyTypeInfoWrapper(mergedType);
                wrapper.InputSchemaElement = _inputSchemaElement;
                wrapper.WebServiceAssembly = _thisWebServiceAssembly;
                return wrapper.CreateObjectOfType(targetNode);
            }
            else if (null != thisNode.Attributes && null != thisNode.Attributes[query])
            {
                // The attribute value is wrapped in a new element so that the element-based merge
                // and build path can process it unchanged.
                node = ToXmlElement(thisNode.Attributes[query]);

                if (node != null)
                {
                    XmlNode targetNode = null;

                    Type mergedType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly,
                        _propertyInfo.PropertyType,
                        _inputSchemaElement,
                        node,
                            out targetNode);

                    if (_propertyInfo.PropertyType.IsEnum && mergedType.FullName == "System.String")
                    {
                        mergedType = _propertyInfo.PropertyType;
                    }
                    WebServiceAssemblyTypeInfoWrapper wrapper =
                        new WebServiceAssemblyTypeInfoWrapper(mergedType);
                    wrapper.InputSchemaElement = _inputSchemaElement;
                    wrapper.WebServiceAssembly = _thisWebServiceAssembly;
                    return wrapper.CreateObjectOfType(targetNode);
                }
            }
            else if (_propertyInfo.Name == "Items") //ONLY if you are building the parent paramenter class of these items:
            {
                if (null != thisNode.ParentNode) //build this parent node's property this time around
                {
                    // Recursing only when this node itself is named Items, or orbWSC:Items, stops
                    // the recursion after one step up to the parent.
                    if (thisNode.Name == _propertyInfo.Name || //This one is always called
                        thisNode.Name == String.Format("{0}:{1}", "orbWSC", _propertyInfo.Name))
                    {
                        return BuildObjectForPropertySet(thisNode.ParentNode);
                    }
                }
            }
            else if (GetPropertyNameIndexedElement(_propertyInfo.Name, "Items", out parameterCount))
            {
                return BuildObjectForItemsProperty(parameterCount, thisNode);
            }
            else if (GetPropertyNameIndexedElement(_propertyInfo.Name, "Item", out parameterCount))
            {
                return BuildObjectForItemProperty(parameterCount, thisNode);
            }

            // Reached when no matching node was found; the property stays unset and null is
            // returned. nsQuery is still empty when the first query matched nothing and the node
            // had attributes.
            WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it is not in transformed xml", _propertyInfo.Name);
            WebServiceRuntimeTracer.Tracer.DebugTrace("XmlNode:", thisNode.InnerXml);
            WebServiceRuntimeTracer.Tracer.DebugTrace("query (which failed):", nsQuery);
            return null;

        }
        /// <summary>
        /// Gets the index of the property name indexed element.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyMatch">The property match.</param>
        /// <param name="itemNumberReturn">The item number return.</param>
        /// <returns></returns>
        private bool GetPropertyNameIndexedElement(string propertyName, string propertyMatch, out int itemNumberReturn)
        {
            // Accepts the match with no suffix as index 0, or the match followed by a number; for
            // example "Items3" with "Items" gives 3 and "Items" gives 0. A suffix such as "Foo"
            // returns false.
            itemNumberReturn = 0;
            int matchLength = propertyMatch.Length;

            //If the name doesn't start with the match
            if (!propertyName.StartsWith(propertyMatch))
            {
                return false;
            }
            //the remaining part of the property name
            string remainder = propertyName.Substring(matchLength);
            //If no remainder, its the unindexed one, zero
            if (String.IsNullOrEmpty(remainder))
            {
                return true;
            }
            //if still there is some left (has an index #), try to get it.
            if (Int32.TryParse(remainder, out itemNumberReturn))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the object for items property. Calls the other methonds on the item property to actually get the objects instaniated.
        /// This will forward calls the "BuildObjectForItemProperty" to be actually set into Choice arrays.
        /// </summary>
        /// <param name="itemsNumber">The items number. (Is used to resolve ChoiceItems rather than ChoiceItems{1} </param>
        /// <param name="thisNode">The this node.</param>
        /// <returns></returns>
        private object BuildObjectForItemsProperty(int itemsNumber, XmlNode thisNode)
        {
            string query;
            // Index 0 maps to the unsuffixed "ChoiceItems" container, and N maps to
            // "ChoiceItemsN", so Items and Items1 are different containers.
            if (itemsNumber == 0)
            {
                query = String.Format("ChoiceItems");
            }
            else
            {
                query = String.Format("ChoiceItems{0}", itemsNumber);
            }

            XmlNode node = thisNode.SelectSingleNode(query);
            if (node == null)
            {
                query = String.Format("{0}:{1}", "orbWSC", query);
                node = thisNode.SelectSingleNode(query, XmlUtilities.CreateNamespaceManager(thisNode.OwnerDocument));
            }
            if (node != null)
            {
                // The array is sized by ChildNodes, which includes text, comment and whitespace
                // nodes, and each of those also gets a slot.
                object[] items = new object[node.ChildNodes.Count];

                int i = 0;
                foreach (XmlNode xChild in node.ChildNodes)
                {
                    //Find the schema element for this node:
                    XmlSchemaElement schemaElement = ResolveElementByElementName(xChild.Name, itemsNumber);

                    //find the CLR type for this element:
                    Type t = FindCLRTypeForElement(schemaElement);

                    //merge the "end" node with the existing "empty node" not sure what that means:

                    XmlNode targetNode = null;
                    Type mergedType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly,
                        t,
                        schemaElement,
                        xChild,
                        out targetNode);

                    // This checks the Items property type rather than the item type t, so it only
                    // changes the result when the property itself is an enum.
                    if (_propertyInfo.PropertyType.IsEnum && mergedType.FullName == "System.String")
                    {
                        mergedType = _propertyInfo.PropertyType;
                    }
                    WebServiceAssemblyTypeInfoWrapper wrapper =
                        new WebServiceAssemblyTypeInfoWrapper(mergedType);

                    //provide the schema element for this choiceitem:
                    wrapper.InputSchemaElement = schemaElement;
                    wrapper.WebServiceAssembly = _thisWebServiceAssembly;

                    // Items keep the document order of the children inside the ChoiceItems
                    // container.
                    items[i++] = wrapper.CreateObjectOfType(targetNode);
                }
                return items;
            }
            return null;
        }

        /// <summary>
        /// Builds the object for item property.
        /// </summary>
        /// <param name="thisNode">The this node.</param>
        /// <returns></returns>
        private object BuildObjectForItemProperty(int itemNumber, XmlNode thisNode)
        {
            string query;
            if (itemNumber == 0)
            {
                query = String.Format("ChoiceItems");
            }
            else
            {
                query = String.Format("ChoiceItems{0}", itemNumber);
            }

            XmlNode node = thisNode.SelectSingleNode(query);
            if (node == null)
            {
                query = String.Format("{0}:{1}", "orbWSC", query);
                node = thisNode.SelectSingleNode(query, XmlUtilities.CreateNamespaceManager(thisNode.OwnerDocument));
            }
            if (node != null)
            {
                if (node.ChildNodes.Count > 0)
                {

                    XmlNode child = node.ChildNodes[0];

                    //just use the node we have to figure the I-side xmlschema to use
                    XmlSchemaElement schemaElement = ResolveElementByElementName(child.Name, itemNumber);

                    //find the CLR type for this element:
                    Type t = FindCLRTypeForElement(schemaElement);

                    XmlNode targetNode = null;
                    Type mergedType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly,
                        t,
                        schemaElement,
                        child,
                        out targetNode);

                    if (_propertyInfo.PropertyType.IsEnum && mergedType.FullName == "System.String")
                    {
                        mergedType = _propertyInfo.PropertyType;
                    }
                    WebServiceAssemblyTypeInfoWrapper wrapper =
                        new WebServiceAssemblyTypeInfoWrapper(mergedType);
                    wrapper.InputSchemaElement = schemaElement;
                    wrapper.WebServiceAssembly = _thisWebServiceAssembly;

                    return wrapper.CreateObjectOfType(targetNode);
                }
                else //IT happens alot and we don't care, ??
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a schema element to a type in the service assembly by schema type name; simple
        /// types without a match fall back to the built-in type of their base, and complex or
        /// anonymous types without a match give null.
        /// </summary>
        private Type FindCLRTypeForElement(XmlSchemaElement schemaElement)
        {
            Type t;
            XmlSchemaType schemaType = schemaElement.ElementSchemaType;
            if (schemaType is XmlSchemaSimpleType)
            {
                if (!String.IsNullOrEmpty(schemaType.Name))
                {
                    // Assembly.GetType needs a full type name, so this finds only types whose full
                    // name equals the schema type name.
                    t = _thisWebServiceAssembly.GetType(schemaType.Name);
                    if (t == null)
                    {
                        t = XmlTypeConversionHelper.GetSimpleBuiltinType(schemaType.BaseXmlSchemaType.QualifiedName);
                    }
                }
                else
                {
                    t = XmlTypeConversionHelper.GetSimpleBuiltinType(schemaType.BaseXmlSchemaType.QualifiedName);
                }
            }
            else if (!String.IsNullOrEmpty(schemaType.Name))
            {
                t = _thisWebServiceAssembly.GetType(schemaType.Name);
                if (t == null)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            return t;
        }
        /// <summary>
        /// Resolves the element by element name.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        private XmlSchemaElement ResolveElementByElementName(string elementName, int itemNumber)
        {
            string propertyName;
            if (itemNumber == 0)
            {
                propertyName = String.Format("ChoiceItems");
            }
            else
            {
                propertyName = String.Format("ChoiceItems{0}", itemNumber);
            }

            XmlSchemaElement choiceItemsSchemaElement =
                GetPropertySchemaElement(_inputParentSchemaElement, propertyName);
            string choiceItemElementName = RemoveNamespacePrefix(elementName);

            return GetPropertySchemaElement(choiceItemsSchemaElement, choiceItemElementName);
        }
        /// <summary>
        /// Removes the namespace prefix.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        private string RemoveNamespacePrefix(string elementName)
        {
            // Only a name with exactly one colon is stripped, so "p:Name" gives "Name", while a
            // name with no colon or with two or more colons is returned unchanged.
            string[] parts = elementName.Split(new string[] { ":" }, StringSplitOptions.None);
            if (parts.GetUpperBound(0) == 1)
            {
                return parts[1];
            }
            return elementName;
        }
        /// <summary>
        /// Convert the XmlAttribute to an XmlElement
        /// </summary>
        /// <param name="attr"></param>
        /// <returns></returns>
        private XmlNode ToXmlElement(XmlAttribute attr)
        {
            if (attr == null)
            {
                return null;
            }

            XmlElement xe = attr.OwnerDocument.CreateElement(attr.Name);
            // The value is assigned as InnerText, so characters such as "<" or "&" stay literal
            // text in the new element.
            xe.InnerText = attr.Value;
            return xe;
        }
        /// <summary>
        /// Builds the object for property set.
        /// </summary>
        /// <param name="thisNode">The this node.</param>
        /// <param name="alternativeNodeName">Name of the alternative node.</param>
        /// <returns></returns>
        public object BuildObjectForPropertySet(XmlNode thisNode, string alternativeNodeName)
        {
            string query = String.Format("{0}", alternativeNodeName);

            XmlNode node = thisNode.SelectSingleNode(query);
            if (node == null)
            {
                query = String.Format("{0}:{1}", "orbWSC", alternativeNodeName);
                node = thisNode.SelectSingleNode(query, XmlUtilities.CreateNamespaceManager(thisNode.OwnerDocument));
            }
            if (node != null)
            {
                XmlNode targetNode = null;
                Type schemaType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly,
                    _propertyInfo.PropertyType,
                    _inputSchemaElement,
                    node,
                     out targetNode);
                WebServiceAssemblyTypeInfoWrapper wrapper =
                    new WebServiceAssemblyTypeInfoWrapper(schemaType);
                wrapper.InputSchemaElement = _inputSchemaElement;
                wrapper.WebServiceAssembly = _thisWebServiceAssembly;
                return wrapper.CreateObjectOfType(targetNode);
            }
            WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it is not in transformed xml", _propertyInfo.Name);
            WebServiceRuntimeTracer.Tracer.DebugTrace("XmlNode:", thisNode.InnerXml);
            WebServiceRuntimeTracer.Tracer.DebugTrace("query (which failed):", query);
            return null;
        }
        /// <summary>
        /// Determines whether [is CLR object in derived schemas] [the specified o].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns>
        /// 	<c>true</c> if [is CLR object in derived schemas] [the specified o]; otherwise, <c>false</c>.
        /// </returns>
        private bool RequiresDerivedTypeLookup(object o)
        {
            if (_outputSchemaElement != null)
            {
                if (_outputSchemaElement.ElementSchemaType != null)
                {
                    if (_outputSchemaElement.ElementSchemaType.Name != o.GetType().Name)
                    {
                        //Since not the same we don't know if it is in derived schemas
                        Type iterateType = o.GetType();
                        while (iterateType.BaseType != null)
                        {
                            if (_outputSchemaElement.ElementSchemaType.Name == iterateType.Name)
                            {
                                return true;
                            }
                            iterateType = iterateType.BaseType;
                        }
                    } //else they are the same types so no lookup required
                }
            }

            return false;
        }
        /// <summary>
        /// Creates a new schema element for derived type. I.e, gets schema type for the passed object.
        /// </summary>
        /// <param name="oldElement">The old element.</param>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        private XmlSchemaElement NewElementForDerivedType(XmlSchemaElement oldElement, object o)
        {
            // Takes the first top-level schema type across the output schemas whose local name
            // equals the runtime class name; namespaces are not compared, and when none match the
            // old element is kept.
            foreach (XmlSchema xsd in OutputSchemaSet.Schemas())
            {
                foreach (XmlSchemaObject item in xsd.Items)
                {
                    if (item is XmlSchemaType)
                    {
                        XmlSchemaType schemaType = item as XmlSchemaType;
                        if (schemaType.Name == o.GetType().Name)
                        {
                            //create a new element based on proper schema and the old element name;
                            XmlSchemaElement newElement = new XmlSchemaElement();
                            newElement.Name = oldElement.Name;
                            newElement.SchemaType = schemaType;
                            newElement.SchemaTypeName = schemaType.QualifiedName;
                            return newElement;
                        }
                    }
                }
            }
            return oldElement;
        }
        /// <summary>
        /// PropertySets in xmlSchema are well known to be defined using names that do not
        /// necessarily match the properties..... We must scan them to find the correct type to call.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private XmlSchemaElement GetPropertySchemaElement(XmlSchemaElement parent, string alternativeNodeName)
        {
            if (parent != null)
            {
                // Hacked Up Error Handling, but it works for now.  Should try and build this in with the common schem factory.
                XmlSchemaType schemaType = parent.SchemaType;
                // An inline SchemaType is preferred; ElementSchemaType holds the resolved type and
                // is filled only after the schema set is compiled.
                if (schemaType == null)
                {
                    schemaType = parent.ElementSchemaType;
                }
                if (schemaType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType parentType = (XmlSchemaComplexType)schemaType;
                    XmlSchemaParticle particle = parentType.Particle;
                    // The declared Particle is empty for derived or named-type content, so the
                    // compiled ContentTypeParticle is used instead.
                    if (particle == null)
                    {
                        particle = parentType.ContentTypeParticle;
                    }

                    if (particle is XmlSchemaSequence)
                    {
                        return GetPropertySchemaElementUsingSchemaSequenceParticle(particle, parent.Name, alternativeNodeName);
                    }
                    else if (particle is XmlSchemaChoice)
                    {
                        return GetPropertySchemaElementUsingSchemaChoiceParticle(particle, parent.Name, alternativeNodeName); ;
                    }
                }
            }
            return null;
        }

        private XmlSchemaElement GetPropertySchemaElementUsingSchemaSequenceParticle(XmlSchemaParticle particle, string parentName, string alternativeNodeName)
        {
            foreach (XmlSchemaObject item in ((XmlSchemaSequence)particle).Items)
            {
                if (item is XmlSchemaElement)
                {
                    XmlSchemaElement element = (XmlSchemaElement)item;
                    if (element.Name == alternativeNodeName)
                    {
                        return element;
                    }
                    else if (element.Name == String.Format("{0}Type", parentName))
                    {
                        //We have passed something like Integrating then passed Integration due to a poor
                        //schema design so search the one deeper...
                        XmlSchemaElement innerElement = GetPropertySchemaElement(element, alternativeNodeName);
                        //If we don't find anything try another loop of the outer schema element scanning... should probablly let this
                        //go all the way down to the bottom using a while
                        if (innerElement != null)
                        {
                            return innerElement;
                        }
                    }
                    else if (_propertyInfo.PropertyType.IsArray)
                    {
                        //We are looking for a parameter that has maxOccurs so go inside the schema looking for a choice with
                        //maxOccurs=unbounded thats where the parameter might be...
                        XmlSchemaComplexType ct = element.ElementSchemaType as XmlSchemaComplexType;
                        if (ct != null)
                        {
                            XmlSchemaChoice choice = ct.ContentTypeParticle as XmlSchemaChoice;
                            if (choice != null)
                            {
                                if (choice.MaxOccursString == "unbounded")
                                {
                                    return element;
                                }
                            }
                        }
                    }
                }
                else if (item is XmlSchemaSequence)
                {
                    XmlSchemaElement e = GetPropertySchemaElementUsingSchemaSequenceParticle((XmlSchemaSequence)item, parentName, alternativeNodeName);
                    if (e != null)
                    {
                        return e;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same as the sequence scan but without the array rule or nested groups, so choices inside
        /// choices are not searched.
        /// </summary>
        public XmlSchemaElement GetPropertySchemaElementUsingSchemaChoiceParticle(XmlSchemaParticle particle, string parentName, string alternativeNodeName)
        {
            foreach (XmlSchemaObject item in ((XmlSchemaChoice)particle).Items)
            {
                if (item is XmlSchemaElement)
                {
                    XmlSchemaElement element = (XmlSchemaElement)item;
                    if (element.Name == alternativeNodeName)
                    {
                        return element;
                    }
                    else if (element.Name == String.Format("{0}Type", parentName))
                    {
                        //We have passed something like Integrating then passed Integration due to a poor
                        //schema design so search the one deeper...
                        XmlSchemaElement innerElement = GetPropertySchemaElement(element, alternativeNodeName);
                        //If we don't find anything try another loop of the outer schema element scanning... should probablly let this
                        //go all the way down to the bottom using a while
                        if (innerElement != null)
                        {
                            return innerElement;
                        }
                    }
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Collects the method wrappers matching the configured method name, plus wrappers for all
    /// public properties, of a generated service type.
    /// </summary>
    internal class WebServiceAssemblyServiceWrapper
    {
        private Type _type;
        private Dictionary<string, WebServiceAssemblyMethodInfoWrapper> _methods;
        private Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> _properties;

        /// <summary>
        /// Gets the methods.
        /// </summary>
        /// <value>The methods.</value>
        public Dictionary<string, WebServiceAssemblyMethodInfoWrapper> Methods
        {
            get { return _methods; }
        }
        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> Properties
        {
            get { return _properties; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceAssemblyServiceWrapper"/> class.
        /// </summary>
        /// <param name="t">The t.</param>
        public WebServiceAssemblyServiceWrapper(Type t, Options opts, Dictionary<string, XmlSchemaElement> ignoreSchemas)
        {
            _type = t;
            _methods = new Dictionary<string, WebServiceAssemblyMethodInfoWrapper>();
            _properties = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            MethodInfo[] methods = t.GetMethods();
            foreach (MethodInfo method in methods)
            {
                // When several overloads pass the parameter-count check, the second Add throws
                // because the key is the same method name.
                if (method.Name == opts.MethodName)
                {
                    if (IsDuplicateName(t, method))
                    {
                        // An overload is kept only when its non-out parameter count equals the
                        // number of parameter elements in the input message schema.
                        if (IsCurrentOverride(method, opts.InputMessageSchema, opts.OutputMessageSchema))
                        {
                            _methods.Add(method.Name, new WebServiceAssemblyMethodInfoWrapper(method, opts, ignoreSchemas));
                        }
                    }
                    else
                    {
                        _methods.Add(method.Name, new WebServiceAssemblyMethodInfoWrapper(method, opts, ignoreSchemas));
                    }
                }
            }
            PropertyInfo[] properties = t.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                // Public properties are keyed by name, so a hidden base property with the same
                // name as a derived one makes Add throw.
                _properties.Add(property.Name,
                    new WebServiceAssemblyPropertyInfoWrapper(property));
            }
        }
        /// <summary>
        /// Determines whether [is duplicate name] [the specified t].
        /// </summary>
        /// <param name="t">The t.</param>
        /// <param name="m">The m.</param>
        /// <returns>
        /// 	<c>true</c> if [is duplicate name] [the specified m]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDuplicateName(Type t, MethodInfo m)
        {
            // GetMethods lists only public methods, base class ones included, so an inherited
            // public method with the same name also counts as a duplicate.
            MethodInfo[] methods = t.GetMethods();
            foreach (MethodInfo method in methods)
            {
                if (method.Name == m.Name && method != m)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Determines whether [is current override] [the specified m].
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>
        /// 	<c>true</c> if [is current override] [the specified m]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsCurrentOverride(MethodInfo m, XmlSchemaSet inputSchemaSet, XmlSchemaSet outputSchemaSet)
        {
            XmlSchemaElement inputSchemaElement = XmlUtilities.GetMethodInputSchemaElement(inputSchemaSet, m.Name);
            var parameterSchemas = XmlUtilities.GetParameterSchemas(inputSchemaElement);
            if (parameterSchemas.Count == GetInputParameters(m).Count)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gets the input parameters.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns></returns>
        private List<ParameterInfo> GetInputParameters(MethodInfo m)
        {
            List<ParameterInfo> returnList = new List<ParameterInfo>();
            ParameterInfo[] parameterInfoArray = m.GetParameters();
            foreach (ParameterInfo parameterInfo in parameterInfoArray)
            {
                // Out parameters are skipped because they are not part of the request message; ref
                // parameters are counted.
                if (!parameterInfo.IsOut)
                {
                    returnList.Add(parameterInfo);
                }
            }
            return returnList;
        }
    }
}
