/*
 * Converts objects of types loaded from a web-service assembly to XML text and back, using XML
 * schema elements to pick element names, attributes and item layouts when they are available. Each
 * wrapper covers one reflected type: the constructor strips a by-ref marker, wraps each
 * non-indexed property, and pairs every boolean "XSpecified" property with its property "X".
 * CreateXmlFromObject and CreateObjectOfType both check the type in a fixed order (XML node,
 * simple value, enum, array, derived list, then choice or plain complex type). For array items,
 * list items and nullable values they recurse through fresh wrappers, and for single properties
 * they hand off to the property wrappers. The OutputSchemaSet, WebServiceAssembly and
 * InputSchemaElement setters pass their values on to the property wrappers made in the
 * constructor, so callers set them after construction and before the calls that read them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Tool.Classes.Runtime {
    /// <summary>
    /// Every nested item, list element or nullable value gets its own new wrapper. So a wrapper's
    /// schema, assembly and schema-set state reach only the objects that are passed them on
    /// purpose.
    /// </summary>
    class WebServiceAssemblyTypeInfoWrapper
    {


        /// <summary>
        /// The type as given. It may be a by-ref type whose FullName ends in '&amp;'.
        /// </summary>
        Type _type;
        /// <summary>
        /// The same type with any by-ref marker removed. Every category check, reflection call and
        /// instance creation uses this field, never _type.
        /// </summary>
        Type _dereferencedType;
        /// <summary>
        /// Keyed by property name. It holds only properties that take no index parameters, and it
        /// is filled once in the constructor.
        /// </summary>
        Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> _properties;
        /// <summary>
        /// Maps "XSpecified" to "X" only when both properties exist and XSpecified's wrapped type
        /// is Boolean. For example, properties Age and AgeSpecified:bool give the entry
        /// "AgeSpecified" -&gt; "Age".
        /// </summary>
        Dictionary<string, string> _booleanSpecifieds;
        /// <summary>
        /// Schema of the incoming element. It stays null until InputSchemaElement is assigned, and
        /// CreateObjectOfType may narrow it to a child element when it unwraps a node.
        /// </summary>
        XmlSchemaElement _inputSchemaElement;
        /// <summary>
        /// Used to resolve concrete item types by name and is handed on to the wrappers built while
        /// reading arrays.
        /// </summary>
        Assembly _thisWebServiceAssembly;

        /// <summary>
        /// Searched by GetPropertySchemas to find the base type of a complexContent extension.
        /// </summary>
        XmlSchemaSet _outputSchemaSet;

        public XmlSchemaSet OutputSchemaSet
        {
            get { return _outputSchemaSet; }
            // Changes also reach every property wrapper. Those exist from construction on, so
            // assigning at any later time covers them all.
            set {
                _outputSchemaSet = value;
                foreach(WebServiceAssemblyPropertyInfoWrapper wmp in _properties.Values)
                {
                    wmp.OutputSchemaSet = value;
                }
            }
        }

        public Assembly WebServiceAssembly
        {
            get { return _thisWebServiceAssembly; }
            // Also forwarded to each property wrapper, which may need it to resolve types of its
            // own.
            set
            {
                _thisWebServiceAssembly = value;
                foreach (var item in _properties)
                {
                    item.Value.WebServiceAssembly = value;
                }
            }
        }

        /// <summary>
        /// Write-only. Each property wrapper receives this element as its parent schema, which it
        /// can use to find its own child element.
        /// </summary>
        public XmlSchemaElement InputSchemaElement
        {
            set {
                _inputSchemaElement = value;
                foreach (var item in _properties)
                {
                    item.Value.SetInputParentSchemaElement(value);
                }
            }
        }

        /// <summary>
        /// Builds the dereferenced type and the property map, then the Specified pairs. The pairs
        /// come in a second pass so the lookup sees every property whatever order reflection
        /// returns them in.
        /// </summary>
        public WebServiceAssemblyTypeInfoWrapper(Type t) {
            this._inputSchemaElement = null;
            _type = t;
            // check for reference
            string checkString = _type.FullName;
            _booleanSpecifieds = new Dictionary<string, string>();
            // A by-ref type such as "Ns.Order&" ends in '&'. Its element type is found by
            // resolving the same assembly-qualified name without that marker.
            if(checkString[checkString.Length-1] == '&') {
                _dereferencedType = Type.GetType(DereferenceAssemblyQualifiedName(_type.AssemblyQualifiedName));
            }
            else {
                _dereferencedType = _type;
            }
            _properties = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            // Indexed properties are skipped because reading them needs index arguments, which the
            // serialization code never supplies.
            foreach(PropertyInfo thisProperty in _dereferencedType.GetProperties()) {
                // skip any indexed properties
                if(thisProperty.GetIndexParameters().Length == 0) {
                    _properties.Add(thisProperty.Name, new WebServiceAssemblyPropertyInfoWrapper(thisProperty));
                }
                else {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it contains index parameters", thisProperty.Name);
                }
            }
            foreach(string thisKey in _properties.Keys) {
                string specifiedKey = thisKey + "Specified";
                // The companion must itself be a wrapped property of type Boolean. A non-boolean
                // "XSpecified" stays an ordinary property and is serialized like any other.
                if(_properties.Keys.Contains(specifiedKey) && _properties[specifiedKey].WrappedParameterType == typeof(Boolean)) {
                    _booleanSpecifieds[specifiedKey] = thisKey;
                }
            }
        }

        /// <summary>
        /// Splits on commas, trims trailing '&amp;' from the first segment only (the type name),
        /// and joins with commas again, so the other segments keep their spacing. For example,
        /// "Ns.Order&amp;, Asm" becomes "Ns.Order, Asm".
        /// </summary>
        string DereferenceAssemblyQualifiedName(string assemblyQualifiedName) {
            string[] nameElements = assemblyQualifiedName.Split(new char[] { ',' });
            string typeName = nameElements[0];
            if(typeName[typeName.Length-1] == '&') {
                typeName = typeName.TrimEnd(new char[] { '&' });
            }
            nameElements[0] = typeName;
            return String.Join(",", nameElements);
        }

        /// <summary>
        /// Compares against the dereferenced type, so a by-ref parameter still matches the name of
        /// its element type.
        /// </summary>
        bool checkTypeFullNameIgnoringReferences(string checkName) {
            return _dereferencedType.FullName == checkName;
        }

        /// <summary>
        /// True only if an input schema element is known, its compiled type (ElementSchemaType) is
        /// complex with simple content, and the wrapped type has a Value property.
        /// CreateObjectOfType then fills Value from the element text instead of reading child
        /// elements.
        /// </summary>
        bool isComplexExtendedTypeWithSimpleContent() {
            if(_inputSchemaElement != null 
                && _inputSchemaElement.ElementSchemaType is XmlSchemaComplexType 
                && (_inputSchemaElement.ElementSchemaType as XmlSchemaComplexType).ContentModel is XmlSchemaSimpleContent 
                && _properties.ContainsKey("Value")) {
                return true;
            }
            return false;
        }

        bool isArrayType() {
            // Every T[] has System.Array as its base type, so this matches single- and
            // multi-dimensional arrays alike.
            if(_dereferencedType.BaseType != null && _dereferencedType.BaseType.Name == "Array") {
                return true;
            }
            return false;
        }

        bool isGenericListType() {
            // Matches only types whose direct base is List<T>. A bare List<T> has Object as its
            // base, so it does not match and is treated as a complex object.
            if(_dereferencedType.BaseType != null && _dereferencedType.BaseType.IsGenericType && _dereferencedType.BaseType.Name == "List`1") {
                return true;
            }
            return false;
        }

        bool isXmlType() {
            // Only exact XmlNode or XmlElement count. XElement is handled separately in
            // CreateObjectOfType and is not recognized when writing.
            if(checkTypeFullNameIgnoringReferences("System.Xml.XmlNode") || checkTypeFullNameIgnoringReferences("System.Xml.XmlElement"))
                return true;
            else
                return false;
        }

        bool isSimpleDeserializableType() {
            // Primitive types (int, bool, double, char and the like) plus the listed types are
            // treated as leaf values read from or written as element text.
            if (_dereferencedType.IsPrimitive ||
                checkTypeFullNameIgnoringReferences("System.Decimal") ||
                checkTypeFullNameIgnoringReferences("System.String") ||
                checkTypeFullNameIgnoringReferences("System.DateTime") ||
                checkTypeFullNameIgnoringReferences("System.Guid") ||
                checkTypeFullNameIgnoringReferences("System.Byte[]")
                ) return true;
            else
                return false;
        }

        bool isEnum() {
            return _dereferencedType.IsEnum;
        }

        /// <summary>
        /// Positions an XmlNodeReader on the element and converts its text to the target type with
        /// the reader's typed conversion. For example, &lt;Count&gt;3&lt;/Count&gt; read for Int32
        /// gives 3. Guid is built from the element's string text with the Guid constructor instead.
        /// </summary>
        object DeserializeFromNode(XmlNode n) {
            object o = null;
            try {
                XmlNodeReader reader = new XmlNodeReader(n);
                reader.MoveToContent();
                if(_dereferencedType != typeof(Guid)) {
                    o = reader.ReadElementContentAs(_dereferencedType, null);
                }
                else {
                    o = new Guid(reader.ReadElementContentAsString());
                }
            } catch(Exception e) {
                // Every conversion failure is rethrown with the original as inner exception. For
                // example, <Count>abc</Count> for Int32 reports "Count (of type Int32) cannot be
                // built from value 'abc'."
                throw new Exception(String.Format("{0} (of type {1}) cannot be built from value '{2}'.", n.Name, _dereferencedType.Name, n.InnerText), e);
            }
            // build a string first to feed the (expensive) ToString call
            StringBuilder traceMessage = new StringBuilder();
            traceMessage.AppendFormat("{0} (of type {1}) from {2} '{3}'.", o, _dereferencedType.Name, n.Name, n.InnerText);
            WebServiceRuntimeTracer.Tracer.DebugTrace("built object from Xml:", traceMessage.ToString());
            return o;
        }

        /// <summary>
        /// Reads the element text as a string and hands it to Enum.Parse, which is case-sensitive
        /// and accepts a member name or a numeric string. For example, "Red" gives Color.Red, and
        /// "2" gives the value 2.
        /// </summary>
        object DeserializeEnumFromNode(XmlNode n) {
            object enumObject = null;
            try {
                XmlNodeReader reader = new XmlNodeReader(n);
                reader.MoveToContent();
                // get the value for this enum
                string valueString = (string)reader.ReadElementContentAs(typeof(string), null);
                // Get the value of the specified enum
                enumObject = Enum.Parse(_dereferencedType, valueString);
            } catch(Exception e) {
                throw new Exception(String.Format("{0} (of type {1}) cannot be built from value '{2}'.", n.Name, _dereferencedType.Name, n.InnerText), e);
            }
            // build a string first to feed the (expensive) ToString call
            StringBuilder traceMessage = new StringBuilder();
            traceMessage.AppendFormat("{0} (of type {1}) from {2} '{3}'.", enumObject, _dereferencedType.Name, n.Name, n.InnerText);
            WebServiceRuntimeTracer.Tracer.DebugTrace("built object from Xml:", traceMessage.ToString());
            return enumObject;
        }

        /// <summary>
        /// Uses only the schema element's name, so a null schema element fails here before any
        /// writing.
        /// </summary>
        string SerializeXmlType(object o, XmlSchemaElement schemaElement) {
            return SerializeXmlType(o, schemaElement.Name);
        }

        /// <summary>
        /// Returns the node's own OuterXml, so the output keeps the node's name and content
        /// whatever name is passed. Any other type yields an empty string after a trace.
        /// </summary>
        string SerializeXmlType(object o, string objectName) {
            if(checkTypeFullNameIgnoringReferences("System.Xml.XmlNode")) {
                return ((XmlNode)o).OuterXml;
            }
            if(checkTypeFullNameIgnoringReferences("System.Xml.XmlElement")) {
                return ((XmlElement)o).OuterXml;
            }
            WebServiceRuntimeTracer.Tracer.DebugTrace("unrecognised Xml type", _dereferencedType.FullName);
            return "";
        }

        string SerializeEnumTypeFromObject(object o, XmlSchemaElement schemaElement) {
            return SerializeEnumTypeFromObject(o, schemaElement.Name);
        }

        /// <summary>
        /// Writes the enum's ToString form (its member name, or the number when no member matches)
        /// as the element text. The XmlWriter over a StringBuilder emits an XML declaration by
        /// default, so the result is reparsed to drop it.
        /// </summary>
        string SerializeEnumTypeFromObject(object o, string schemaElementName) {
            StringBuilder newXml = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(newXml);
            try {
                // start the root element
                writer.WriteStartElement(schemaElementName);
                writer.WriteValue(o.ToString());
            } catch(Exception e) {
                WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing enum type {0}, value {1}", _dereferencedType.Name, o.ToString()), e);
                throw e;
            }
            writer.WriteEndElement();
            // Close flushes the buffered writer. The StringBuilder is not complete until then.
            writer.Close();
            // check for extraneous xml declaration
            XmlDocument checkDoc = new XmlDocument();
            checkDoc.LoadXml(newXml.ToString());
            // Two children with a leading declaration gives back only the element. For example, a
            // declaration followed by <Color>Red</Color> returns "<Color>Red</Color>".
            if(checkDoc.ChildNodes.Count == 2 && checkDoc.FirstChild is XmlDeclaration) {
                return checkDoc.LastChild.OuterXml;
            }
            else if(checkDoc.ChildNodes.Count == 1 && !(checkDoc.FirstChild is XmlDeclaration)) {
                return checkDoc.FirstChild.OuterXml;
            }
            return newXml.ToString();
        }

        string SerializeFromObject(object o, XmlSchemaElement schemaElement) {
            return SerializeFromObject(o, schemaElement.Name);
        }

        /// <summary>
        /// First tries the writer's typed WriteValue, which formats values in XML schema form (for
        /// example 12.5m as "12.5", true as "true"). When the writer cannot map the value's type it
        /// throws InvalidCastException, and the element is written again with the value's ToString
        /// text instead.
        /// </summary>
        string SerializeFromObject(object o, string schemaElementName) {
            StringBuilder newXml = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(newXml);
            // start the root element
            writer.WriteStartElement(schemaElementName);
            try {
                writer.WriteValue(o);
            } catch(InvalidCastException) {
                // The first writer already holds a start element, so a fresh builder and writer
                // are created and the start element is written again. Without this the output
                // would contain a half-written element.
                newXml = new StringBuilder();
                writer = XmlWriter.Create(newXml);
                writer.WriteStartElement(schemaElementName);
                try {
                    writer.WriteValue(o.ToString());
                } catch(Exception ex2) {
                    WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing type {0}, value {1}", _dereferencedType.Name, o.ToString()), ex2);
                    throw ex2;
                }
            }catch(Exception e) {
                WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing type {0}, value {1}", _dereferencedType.Name, o.ToString()), e);
                throw e;
            }
            writer.WriteEndElement();
            writer.Close();
            // check for extraneous xml declaration
            XmlDocument checkDoc = new XmlDocument();
            checkDoc.LoadXml(newXml.ToString());
            // Same declaration removal as for enums. When the parsed document has neither shape,
            // the raw text is returned unchanged.
            if(checkDoc.ChildNodes.Count == 2 && checkDoc.FirstChild is XmlDeclaration) {
                return checkDoc.LastChild.OuterXml;
            }
            else if(checkDoc.ChildNodes.Count == 1 && !(checkDoc.FirstChild is XmlDeclaration)) {
                return checkDoc.FirstChild.OuterXml;
            }
            return newXml.ToString();
        }

        /// <summary>
        /// Looks only at SchemaType, the inline anonymous type. An element that refers to a named
        /// complex type is never reported as a choice here.
        /// </summary>
        bool ThisSchemaElementIsAChoice(XmlSchemaElement thisSchemaElement) {
            if(thisSchemaElement != null) {
                XmlSchemaType elementType = thisSchemaElement.SchemaType;
                if((elementType is XmlSchemaComplexType) && (((XmlSchemaComplexType)elementType).Particle is XmlSchemaChoice)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each child element name of the element's inline complex type to its schema element,
        /// whether the children sit in a sequence, choice or all. For a complexContent extension it
        /// first gathers the base type's children by recursing on a temporary element carrying that
        /// base type, then adds the extension's own children. For example, base Animal{Name}
        /// extended by Dog{Breed} gives {Name, Breed}.
        /// </summary>
        Dictionary<string, XmlSchemaElement> GetPropertySchemas(XmlSchemaElement thisSchemaElement) {
            Dictionary<string, XmlSchemaElement> propertySchema = new Dictionary<string, XmlSchemaElement>();
            if(thisSchemaElement != null) {
                XmlSchemaType elementType = thisSchemaElement.SchemaType;
                if((elementType is XmlSchemaComplexType)) {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)elementType;
                    if((complexType.Particle is XmlSchemaSequence)) {
                        // Only direct XmlSchemaElement items are taken. Nested groups,
                        // any-elements and group references add nothing. A name that repeats
                        // throws from Dictionary.Add.
                        foreach(XmlSchemaObject item in ((XmlSchemaSequence)complexType.Particle).Items) {
                            if(item is XmlSchemaElement) {
                                XmlSchemaElement schemaItem = (XmlSchemaElement)item;
                                propertySchema.Add(schemaItem.Name, schemaItem);
                            }
                        }
                    }
                    else if((complexType.Particle is XmlSchemaChoice)) {
                        foreach(XmlSchemaObject item in ((XmlSchemaChoice)complexType.Particle).Items) {
                            if(item is XmlSchemaElement) {
                                XmlSchemaElement schemaItem = (XmlSchemaElement)item;
                                propertySchema.Add(schemaItem.Name, schemaItem);
                            }
                        }
                    }
                    else if((complexType.Particle is XmlSchemaAll)) {
                        foreach(XmlSchemaObject item in ((XmlSchemaAll)complexType.Particle).Items) {
                            if(item is XmlSchemaElement) {
                                XmlSchemaElement schemaItem = (XmlSchemaElement)item;
                                propertySchema.Add(schemaItem.Name, schemaItem);
                            }
                        }
                    }
                    else if((complexType.ContentModel is XmlSchemaComplexContent) && (complexType.ContentModel.Content is XmlSchemaComplexContentExtension)) {
                        // inherit (extend) the parent element schema(s)
                        XmlSchemaComplexContentExtension extensionContent = (complexType.ContentModel.Content as XmlSchemaComplexContentExtension);
                        if(extensionContent.BaseTypeName != null) {
                            // Base types are matched by local name only, ignoring namespace. The
                            // break leaves only the inner loop, so a matching type found in a
                            // later schema replaces the result from an earlier one.
                            foreach(XmlSchema schema in OutputSchemaSet.Schemas()) {
                                foreach(System.Collections.DictionaryEntry entry in schema.SchemaTypes) {
                                    if(entry.Value is XmlSchemaType) {
                                        XmlSchemaType schemaType = entry.Value as XmlSchemaType;
                                        if(schemaType.Name != null && schemaType.Name == extensionContent.BaseTypeName.Name) {
                                            propertySchema = GetPropertySchemas(new XmlSchemaElement() { Name = thisSchemaElement.Name, SchemaType = schemaType });
                                            break;
                                        }
                                    }
                                }
                            }
                            // The extension's own particle is added after the inherited entries,
                            // so a child that repeats an inherited name throws from
                            // Dictionary.Add.
                            if(extensionContent.Particle is XmlSchemaSequence) {
                                foreach(XmlSchemaObject item in ((XmlSchemaSequence)extensionContent.Particle).Items) {
                                    if(item is XmlSchemaElement) {
                                        XmlSchemaElement schemaItem = (XmlSchemaElement)item;
                                        propertySchema.Add(schemaItem.Name, schemaItem);
                                    }
                                }
                            }
                            else if(extensionContent.Particle is XmlSchemaChoice) {
                                foreach(XmlSchemaObject item in ((XmlSchemaChoice)extensionContent.Particle).Items) {
                                    if(item is XmlSchemaElement) {
                                        XmlSchemaElement schemaItem = (XmlSchemaElement)item;
                                        propertySchema.Add(schemaItem.Name, schemaItem);
                                    }
                                }
                            }
                            else if(extensionContent.Particle is XmlSchemaAll) {
                                foreach(XmlSchemaObject item in ((XmlSchemaAll)extensionContent.Particle).Items) {
                                    if(item is XmlSchemaElement) {
                                        XmlSchemaElement schemaItem = (XmlSchemaElement)item;
                                        propertySchema.Add(schemaItem.Name, schemaItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return propertySchema;
        }

        /// <summary>
        /// Returns the attributes declared directly on the element's inline complex type, keyed by
        /// name. Each item in the collection is cast to XmlSchemaAttribute.
        /// </summary>
        Dictionary<string, XmlSchemaAttribute> GetPropertySchemaAttributes(XmlSchemaElement thisSchemaElement) {
            Dictionary<string, XmlSchemaAttribute> propertySchemaAttributes = new Dictionary<string, XmlSchemaAttribute>();
            if(thisSchemaElement == null) return propertySchemaAttributes;
            if(thisSchemaElement.SchemaType is XmlSchemaComplexType) {
                foreach(XmlSchemaObject item in ((XmlSchemaComplexType)thisSchemaElement.SchemaType).Attributes) {
                    XmlSchemaAttribute schemaItem = (XmlSchemaAttribute)item;
                    propertySchemaAttributes.Add(schemaItem.Name, schemaItem);
                }
            }
            return propertySchemaAttributes;
        }

        /// <summary>
        /// Returns the first element in the inline type's sequence, treated as the schema of each
        /// array or list item. For example, a wrapper whose sequence holds &lt;Item
        /// maxOccurs="unbounded"/&gt; returns Item. It returns null for any other shape.
        /// </summary>
        XmlSchemaElement GetArraySchema(XmlSchemaElement thisSchemaElement) {
            if(thisSchemaElement != null) {
                XmlSchemaType elementType = thisSchemaElement.SchemaType;
                if((elementType is XmlSchemaComplexType)) {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)elementType;
                    if((complexType.Particle is XmlSchemaSequence)) {
                        foreach(XmlSchemaObject item in ((XmlSchemaSequence)complexType.Particle).Items) {
                            if(item is XmlSchemaElement) {
                                return (XmlSchemaElement)item;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Serializes an object into an element named after the schema element. The order of checks
        /// decides the form: leaf types become text elements, arrays and derived lists become
        /// repeated children, choices follow the Items/ItemsElementName pair, and any other type
        /// writes the properties that the schema names.
        /// </summary>
        public string CreateXmlFromObject(object o, XmlSchemaElement schemaElement) {
            if(isXmlType()) {
                return SerializeXmlType(o, schemaElement);
            }
            if(isSimpleDeserializableType()) {
                return SerializeFromObject(o, schemaElement);
            }
            if(isEnum()) {
                return SerializeEnumTypeFromObject(o, schemaElement);
            }
            if(isArrayType()) {
                XmlSchemaElement arraySchem = null;
                arraySchem = GetArraySchema(schemaElement);
                XmlDocument createDocument = new XmlDocument();
                // Elements are created with an empty namespace URI, so the output elements carry
                // no namespace.
                XmlNode startNode = createDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                createDocument.AppendChild(startNode);
                // Null items are skipped, so the output has one child per non-null item. Each item
                // is serialized to text, parsed into a fragment, and only the fragment's first
                // child is appended.
                foreach(object i in ((Array)o)) {
                    if(i != null) {
                        Type t = i.GetType();
                        XmlDocumentFragment itemDocument = createDocument.CreateDocumentFragment();
                        // we may weave together object types here
                        WebServiceAssemblyTypeInfoWrapper constructorTypeWrapper = new WebServiceAssemblyTypeInfoWrapper(t);
                        constructorTypeWrapper.OutputSchemaSet = OutputSchemaSet;
                        // Items whose runtime type is exactly the declared element type use the
                        // schema's item element. Instances of derived types are written by name
                        // with their runtime type name as the element name.
                        if(_dereferencedType.GetElementType() == t) {
                            itemDocument.InnerXml = constructorTypeWrapper.CreateXmlFromObject(i, arraySchem);
                        }
                        else {
                            itemDocument.InnerXml = constructorTypeWrapper.CreateXmlFromObject(i, t.Name);
                        }
                        startNode.AppendChild(itemDocument.FirstChild);
                    }
                }
                return startNode.OuterXml;
            }
            if(isGenericListType()) {
                XmlSchemaElement arraySchem = null;
                arraySchem = GetArraySchema(schemaElement);
                XmlDocument createDocument = new XmlDocument();
                XmlNode startNode = createDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                createDocument.AppendChild(startNode);
                // Count and the Item indexer are read through reflection. One item wrapper is
                // built from the base's generic argument, so every item is written as the declared
                // item type whatever its runtime type.
                int thisCount = (int)_dereferencedType.InvokeMember("Count", BindingFlags.GetProperty, null, o, (object[])new Object[] { });
                WebServiceAssemblyTypeInfoWrapper genericConstructorTypeWrapper = new WebServiceAssemblyTypeInfoWrapper(_dereferencedType.BaseType.GetGenericArguments()[0]);
                genericConstructorTypeWrapper.OutputSchemaSet = OutputSchemaSet;
                for(int i = 0; i < thisCount; i++) {
                    XmlDocumentFragment itemDocument = createDocument.CreateDocumentFragment();
                    object thisItem = _dereferencedType.InvokeMember("Item", BindingFlags.GetProperty, null, o, (object[])new Object[] { i });
                    itemDocument.InnerXml = genericConstructorTypeWrapper.CreateXmlFromObject(thisItem, arraySchem);
                    startNode.AppendChild(itemDocument.FirstChild);
                }
                return startNode.OuterXml;
            }
            // In a choice, the i-th ItemsElementName entry names the element chosen for the i-th
            // entry of Items. When that name is one of the schema's children, its schema is used.
            // If that child's type has exactly one child element, the item is written against that
            // inner element instead. Unknown or missing names fall back to the item's runtime type
            // name.
            if(ThisSchemaElementIsAChoice(schemaElement)) {
                Dictionary<string, XmlSchemaElement> propertySchemas = GetPropertySchemas(schemaElement);
                XmlDocument createDocument = new XmlDocument();
                XmlNode startNode = createDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                createDocument.AppendChild(startNode);
                // for a choice we require an ItemsChoiceType and Items array
                object itemChoiceValue = _dereferencedType.InvokeMember("ItemsElementName", BindingFlags.GetProperty, null, o, null);
                object itemValue = _dereferencedType.InvokeMember("Items", BindingFlags.GetProperty, null, o, null);
                Array itemChoiceValues = null;
                if(itemChoiceValue != null) {
                    itemChoiceValues = itemChoiceValue as Array;
                }
                if(itemValue != null) {
                    Array itemValues = itemValue as Array;
                    if(itemValues != null) {
                        int i = 0;
                        foreach(object item in itemValues) {
                            Type t = item.GetType();
                            XmlDocumentFragment itemDocument = createDocument.CreateDocumentFragment();
                            WebServiceAssemblyTypeInfoWrapper constructorTypeWrapper = new WebServiceAssemblyTypeInfoWrapper(t);
                            constructorTypeWrapper.OutputSchemaSet = OutputSchemaSet;
                            string itemChoiceValueString = null;
                            if(itemChoiceValues != null) {
                                object tempValue = itemChoiceValues.GetValue(i);
                                if(tempValue != null) {
                                    itemChoiceValueString = tempValue.ToString();
                                }
                            }
                            if(itemChoiceValueString != null && propertySchemas.Keys.Contains(itemChoiceValueString)) {
                                XmlSchemaElement arraySchem = propertySchemas[itemChoiceValueString];
                                Dictionary<string, XmlSchemaElement> arrayPropertySchemas = GetPropertySchemas(arraySchem);
                                if(arrayPropertySchemas.Count == 1) {
                                    itemDocument.InnerXml = constructorTypeWrapper.CreateXmlFromObject(item, arrayPropertySchemas.First().Value);
                                }
                                else {
                                    itemDocument.InnerXml = constructorTypeWrapper.CreateXmlFromObject(item, arraySchem);
                                }
                            }
                            else {
                                itemDocument.InnerXml = constructorTypeWrapper.CreateXmlFromObject(item, t.Name);
                            }
                            startNode.AppendChild(itemDocument.FirstChild);
                            i++;
                        }
                    }
                }
                return startNode.OuterXml;
            }
            else {
                // Writes each property whose name is a child element in the schema as a child
                // element, and each whose name is a schema attribute as an attribute. Null values
                // are left out. Children appear in the order GetProperties returns, not in schema
                // order, and Specified flags are not consulted here.
                Dictionary<string, XmlSchemaElement> propertySchemas = GetPropertySchemas(schemaElement);
                Dictionary<string, XmlSchemaAttribute> attributeSchemas = GetPropertySchemaAttributes(schemaElement);
                XmlDocument createDocument = new XmlDocument();
                XmlNode startNode = createDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                createDocument.AppendChild(startNode);
                // now parse through the properties
                for(int pI = 0; pI < _dereferencedType.GetProperties().Count(); pI++) {
                    string propertyName = _dereferencedType.GetProperties()[pI].Name;
                    if(propertySchemas.Keys.Contains(propertyName)) {
                        XmlDocumentFragment itemDocument = createDocument.CreateDocumentFragment();
                        object[] arrayArgs = new object[] { };
                        object thisProperty = _dereferencedType.InvokeMember(propertyName, BindingFlags.GetProperty, null, o, arrayArgs);
                        if(thisProperty != null) {
                            // One property wrapper serves every call, so its output schema is set
                            // again before each use to match the schema in use now.
                            _properties[propertyName].OutputSchemaElement = propertySchemas[propertyName];
                            itemDocument.InnerXml = _properties[propertyName].CreateXmlFromObject(thisProperty);
                            startNode.AppendChild(itemDocument.FirstChild);
                        }
                    }
                    if(attributeSchemas.Keys.Contains(propertyName)) {
                        object[] arrayArgs = new object[] { };
                        object thisProperty = _dereferencedType.InvokeMember(propertyName, BindingFlags.GetProperty, null, o, arrayArgs);
                        // An attribute is written only for a property that has a wrapper, that is,
                        // one without index parameters.
                        if(thisProperty != null && _properties.Keys.Contains(propertyName)) {
                            XmlAttribute newAttribute = createDocument.CreateAttribute(propertyName);
                            // Assigning Value keeps the text as it is, and the value is the
                            // property's ToString form.
                            newAttribute.Value = thisProperty.ToString();
                            startNode.Attributes.Append(newAttribute);
                        }
                    }
                }
                return startNode.OuterXml;
            }
        }

        /// <summary>
        /// Schema-free variant, used for derived item types and when no schema is known. Element
        /// names come from objectName and the property names only.
        /// </summary>
        public string CreateXmlFromObject(object o, string objectName) {
            if(isXmlType()) {
                return SerializeXmlType(o, objectName);
            }
            if(isSimpleDeserializableType()) {
                return SerializeFromObject(o, objectName);
            }
            if(isEnum()) {
                return SerializeEnumTypeFromObject(o, objectName);
            }
            if(isArrayType()) {
                XmlDocument createDocument = new XmlDocument();
                XmlNode startNode = createDocument.CreateNode(XmlNodeType.Element, objectName, "");
                createDocument.AppendChild(startNode);
                // Every item is written under the same objectName as its container. For example,
                // string[]{"a","b"} named Tags becomes <Tags><Tags>a</Tags><Tags>b</Tags></Tags>.
                foreach(object i in ((Array)o)) {
                    if(i == null) {
                        continue;
                    }
                    Type t = i.GetType();
                    XmlDocumentFragment itemDocument = createDocument.CreateDocumentFragment();
                    WebServiceAssemblyTypeInfoWrapper constructorTypeWrapper = new WebServiceAssemblyTypeInfoWrapper(t);
                    constructorTypeWrapper.OutputSchemaSet = OutputSchemaSet;
                    itemDocument.InnerXml = constructorTypeWrapper.CreateXmlFromObject(i, objectName);
                    startNode.AppendChild(itemDocument.FirstChild);
                }
                return startNode.OuterXml;
            }
            if(isGenericListType()) {
                XmlDocument createDocument = new XmlDocument();
                XmlNode startNode = createDocument.CreateNode(XmlNodeType.Element, objectName, "");
                createDocument.AppendChild(startNode);
                int thisCount = (int)_dereferencedType.InvokeMember("Count", BindingFlags.GetProperty, null, o, (object[])new Object[] { });
                // Like the schema variant, the item wrapper is built from the generic argument,
                // and every item element is named objectName.
                WebServiceAssemblyTypeInfoWrapper genericConstructorTypeWrapper = new WebServiceAssemblyTypeInfoWrapper(_dereferencedType.BaseType.GetGenericArguments()[0]);
                genericConstructorTypeWrapper.OutputSchemaSet = OutputSchemaSet;
                for(int i = 0; i < thisCount; i++) {
                    XmlDocumentFragment itemDocument = createDocument.CreateDocumentFragment();
                    object thisItem = _dereferencedType.InvokeMember("Item", BindingFlags.GetProperty, null, o, (object[])new Object[] { i });
                    itemDocument.InnerXml = genericConstructorTypeWrapper.CreateXmlFromObject(thisItem, objectName);
                    startNode.AppendChild(itemDocument.FirstChild);
                }
                return startNode.OuterXml;
            }
            else {
                // Without a schema, every property except the Specified flags is written as a
                // child element, and null values are skipped. Attributes are never produced on
                // this path.
                XmlDocument createDocument = new XmlDocument();
                XmlNode startNode = createDocument.CreateNode(XmlNodeType.Element, objectName, "");
                createDocument.AppendChild(startNode);
                // now parse through the properties
                for(int pI = 0; pI < _dereferencedType.GetProperties().Count(); pI++) {
                    string propertyName = _dereferencedType.GetProperties()[pI].Name;
                    if(!_booleanSpecifieds.Keys.Contains(propertyName)) {
                        XmlDocumentFragment itemDocument = createDocument.CreateDocumentFragment();
                        object[] arrayArgs = new object[] { };
                        object thisProperty = _dereferencedType.InvokeMember(propertyName, BindingFlags.GetProperty, null, o, arrayArgs);
                        if(thisProperty != null) {
                            // Cleared so that a schema left on the shared property wrapper by an
                            // earlier schema-driven call does not shape this output.
                            _properties[propertyName].OutputSchemaElement = null;
                            itemDocument.InnerXml = _properties[propertyName].CreateXmlFromObject(thisProperty);
                            startNode.AppendChild(itemDocument.FirstChild);
                        }
                    }
                }
                return startNode.OuterXml;
            }
        }

        /// <summary>
        /// Builds an instance from an element, checking the node against the same type categories
        /// as the writers. A null node gives null.
        /// </summary>
        public object CreateObjectOfType(XmlNode thisNode) {
            if(thisNode == null)
                return null;
            // Unwraps a container holding one child named after the type. For example, for type
            // Address, <ShipTo><Address>…</Address></ShipTo> is read from <Address>. The schema
            // narrowing stays on this instance for later calls.
            if(_dereferencedType.Name != thisNode.Name && thisNode.ChildNodes.Count == 1 && thisNode.FirstChild.Name == _dereferencedType.Name) {
                _inputSchemaElement = GetChildElement(thisNode.FirstChild);
                thisNode = thisNode.FirstChild;
            }
            // check for nullable primitive type
            Type underlyingType = Nullable.GetUnderlyingType(_dereferencedType);
            // For Nullable<T> the value is built by a fresh wrapper for T, which has no schema or
            // assembly set, and then wrapped in a new Nullable<T>.
            if(null != underlyingType) {
                WebServiceAssemblyTypeInfoWrapper underlyingTypeWrapper = new WebServiceAssemblyTypeInfoWrapper(underlyingType);
                object underlyingObject = underlyingTypeWrapper.CreateObjectOfType(thisNode);
                // new up the nullable
                return Activator.CreateInstance(_dereferencedType, new object[] { underlyingObject });
            }
            if(checkTypeFullNameIgnoringReferences("System.Xml.XmlNode")) {
                // XmlNode-typed targets receive the element's first child, not the element itself.
                return thisNode.FirstChild;
            }
            if(checkTypeFullNameIgnoringReferences("System.Xml.Linq.XElement")) {
                // Copies the element's first child into a new XDocument and returns that
                // document's root, so the result is detached from the source document.
                XDocument doc = new XDocument();
                using(XmlWriter writer = doc.CreateWriter()) {
                    thisNode.FirstChild.WriteTo(writer);
                }
                return doc.Root;
            }
            if(isSimpleDeserializableType()) {
                return DeserializeFromNode(thisNode);
            }
            if(isEnum()) {
                return DeserializeEnumFromNode(thisNode);
            }
            if(isArrayType()) {
                // Items come from the children of the node returned by MergeSchemaType, typed as
                // the returned type. The array length equals that node's child count, and every
                // child node fills one slot in order.
                int i = 0;
                Type arrayType = _dereferencedType.GetElementType();
                XmlSchemaElement arrayElementSchema = XmlUtilities.GetArrayElementSchemaElement(_inputSchemaElement, thisNode);
                // sent to be merged with the derived doc here
                XmlNode resultNode = null;
                // merge the doc with any derived types, silently fail because this is impossible currently
                Type resultType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly, arrayType, arrayElementSchema, thisNode, out resultNode);
                // create a new constructor wrapper of the new type
                WebServiceAssemblyTypeInfoWrapper constructor = new WebServiceAssemblyTypeInfoWrapper(resultType);
                // The item wrapper gets the item schema and assembly directly. Its schema field is
                // assigned without going through the property setter.
                constructor._inputSchemaElement = arrayElementSchema;
                constructor.WebServiceAssembly = _thisWebServiceAssembly;
                XmlNode itemsNode = resultNode;
                WebServiceRuntimeTracer.Tracer.DebugTrace("Building Array", String.Format("{0}[{1}] from node ", resultType.Name, itemsNode.ChildNodes.Count));
                WebServiceRuntimeTracer.Tracer.DebugTrace("Array Root Node", itemsNode.OuterXml);
                // create an array of the necessary type
                Array arrayOfObjects = Array.CreateInstance(resultType, itemsNode.ChildNodes.Count);
                if(itemsNode != null) {
                    // iterate through the child nodes and merge the array of types
                    foreach(XmlNode childNode in itemsNode.ChildNodes) {
                        // For an abstract item type, each child's first child names the concrete
                        // type. That name is resolved with the assembly's GetType, and the inner
                        // node is read with a wrapper for that type.
                        if(constructor._dereferencedType.IsAbstract) {
                            XmlNode wrappedNode = childNode.FirstChild;
                            WebServiceRuntimeTracer.Tracer.DebugTrace("Array Element Node", wrappedNode.OuterXml);
                            WebServiceAssemblyTypeInfoWrapper thisConstructor = new WebServiceAssemblyTypeInfoWrapper(_thisWebServiceAssembly.GetType(childNode.FirstChild.Name));
                            arrayOfObjects.SetValue(thisConstructor.CreateObjectOfType(wrappedNode), i);
                        }
                        else {
                            XmlNode useNode = childNode;
                            // Matches the nested same-name layout that the schema-free writer
                            // produces for array items by stepping down one level before reading.
                            if(childNode.ChildNodes.Count > 0 && childNode.FirstChild.Name == childNode.Name) {
                                WebServiceRuntimeTracer.Tracer.DebugTrace("Array Element Node", String.Format("skipped root, moved to the first child (name:'{0}')", childNode.Name));
                                useNode = childNode.FirstChild;
                            }
                            WebServiceRuntimeTracer.Tracer.DebugTrace("Array Element Node", useNode.OuterXml);
                            arrayOfObjects.SetValue(constructor.CreateObjectOfType(useNode), i);
                        }
                        i++;
                    }
                }
                return arrayOfObjects;
            }
            if(isGenericListType()) {
                WebServiceRuntimeTracer.Tracer.DebugTrace("doing generic lists for the first time", thisNode.InnerXml);
                // invoke the add
                object thisList = Activator.CreateInstance(_dereferencedType);
                WebServiceAssemblyTypeInfoWrapper itemWrapper = null;
                // The loop keeps the last generic argument of the base type, which for List<T> is
                // its only one. The item wrapper gets no schema or assembly.
                foreach(Type t in _dereferencedType.BaseType.GetGenericArguments()) {
                    itemWrapper = new WebServiceAssemblyTypeInfoWrapper(t);
                }
                foreach(XmlNode childNode in thisNode.ChildNodes) {
                    object[] addArgs = new object[] { itemWrapper.CreateObjectOfType(childNode) };
                    _dereferencedType.InvokeMember("Add", BindingFlags.InvokeMethod, null, thisList, addArgs);
                }
                return thisList;
            }
            else {
                // Complex objects need a parameterless constructor. Properties whose builder
                // returns null keep the values the constructor set.
                object newObject = Activator.CreateInstance(_dereferencedType);
                if(isComplexExtendedTypeWithSimpleContent()) {
                    // Simple content: the element text is read through a wrapper for the Value
                    // property's type and assigned to Value. Child properties are not read on this
                    // path.
                    WebServiceAssemblyTypeInfoWrapper typeWrapper = new WebServiceAssemblyTypeInfoWrapper(_properties["Value"].WrappedParameterType);
                    typeWrapper.InputSchemaElement = _inputSchemaElement;
                    typeWrapper.WebServiceAssembly = _thisWebServiceAssembly;
                    object value = typeWrapper.CreateObjectOfType(thisNode);
                    if(value != null) {
                        object[] arrayArgs = new object[] { value };
                        _dereferencedType.InvokeMember("Value", BindingFlags.SetProperty, null, newObject, arrayArgs);
                    }
                }
                else {
                    for(int pI = 0; pI < _dereferencedType.GetProperties().Count(); pI++) {
                        string propertyName = _dereferencedType.GetProperties()[pI].Name;
                        if(_booleanSpecifieds.Keys.Contains(propertyName)) {
                            string nodeName = String.Format("{0}", _booleanSpecifieds[propertyName]);
                            // A Specified flag is true when a child element or an attribute
                            // carries the paired property's name. For example, AgeSpecified is
                            // true if <Age> or Age="…" is present.
                            bool propertyValue = thisNode.SelectSingleNode(nodeName) != null || thisNode.Attributes[nodeName] != null;
                            object[] arrayArgs = new object[] { propertyValue };
                            _dereferencedType.InvokeMember(propertyName, BindingFlags.SetProperty, null, newObject, arrayArgs);
                        }
                        else if(_properties.ContainsKey(propertyName)) {
                            // The property wrapper finds and builds its own value from the parent
                            // node.
                            object builtObject = _properties[propertyName].BuildObjectForPropertySet(thisNode);
                            if(builtObject != null) {
                                object[] arrayArgs = new object[] { builtObject };
                                try {
                                    _dereferencedType.InvokeMember(propertyName, BindingFlags.SetProperty, null, newObject, arrayArgs);
                                } catch(System.MissingMethodException objException) {
                                    // When the setter rejects the built object but that object has
                                    // a Value property, its Value is assigned instead. Otherwise
                                    // the original MissingMethodException is rethrown.
                                    if(builtObject.GetType().GetProperty("Value") != null) {
                                        object valueProperty = builtObject.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, builtObject, null);
                                        arrayArgs = new object[] { valueProperty };
                                        _dereferencedType.InvokeMember(propertyName, BindingFlags.SetProperty, null, newObject, arrayArgs);
                                    }
                                    else
                                        throw objException;
                                }
                            }
                        }
                    }
                }
                return newObject;
            }
        }

        /// <summary>
        /// Looks in the current schema's inline sequence, choice or all for a child element with
        /// the node's name. If none matches, the current schema is returned unchanged.
        /// </summary>
        private XmlSchemaElement GetChildElement(XmlNode xmlNode) {
            if(_inputSchemaElement != null && _inputSchemaElement.SchemaType is XmlSchemaComplexType && ((_inputSchemaElement.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaGroupBase) != null) {
                var xmlSchemaGroupBase = ((_inputSchemaElement.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaGroupBase);
                foreach(XmlSchemaObject child in xmlSchemaGroupBase.Items) {
                    if(child is XmlSchemaElement && (child as XmlSchemaElement).Name == xmlNode.Name) {
                        return child as XmlSchemaElement;
                    }
                }
            }
            return _inputSchemaElement;
        }
    }
}
