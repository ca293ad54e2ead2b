/*
 * Converts between .NET objects of a reflected web-service type and XML shaped by XML Schema
 * elements, in both directions. A wrapper is built for one Type, strips a trailing by-ref '&'
 * marker, caches a property wrapper for each non-indexed property, and pairs each bool
 * "XSpecified" property with its "X" property. CreateXmlFromObject picks a path by kind: XML node
 * types, simple values, enums, arrays, List<T> subclasses, then complex types. For complex types
 * it walks the schema's child elements and choices and recurses through a new wrapper for each
 * child value. CreateObjectOfType goes the other way: it reads an XmlNode against
 * InputSchemaElement, may switch to a derived type found in WebServiceAssembly, and sets
 * properties one by one. The OutputSchemaSet, WebServiceAssembly and InputSchemaElement setters
 * push their values into the property wrappers, so they need setting before the wrapper serializes
 * or builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;


namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Instances are mutable. The complex serialization path and CreateObjectOfType can replace
    /// _dereferencedType and rebuild _properties when they find a better-matching type. After such
    /// a call, one instance describes the last type it switched to, not necessarily the Type given
    /// to the constructor.
    /// </summary>
    internal class WebServiceAssemblyTypeInfoWrapper
    {

        /// <summary>
        /// Maps a schema particle to the name of the node that holds it
        /// </summary>
        class ItemMapping
        {
            /// <summary>
            /// Holds either an XmlSchemaElement (an element of an abstract type) or an
            /// XmlSchemaChoice. CreateObjectOfType reads it to decide which child node an ItemN
            /// property is built from.
            /// </summary>
            public XmlSchemaParticle Particle;
            /// <summary>
            /// Name of the child node that contains the particle's nodes, such as a "ChoiceItems"
            /// element. Empty means those nodes sit directly under the node being built.
            /// </summary>
            public string Path;
        }
        Type _type;                             // the type of .NET class I'm wrapping
        /// <summary>
        /// Equals _type unless the type's full name ends in '&amp;'. Every type test, reflection
        /// call and property lookup in this class goes through this field. CreateObjectOfType and
        /// the complex serialization path can reassign it to a derived or property type.
        /// </summary>
        Type _dereferencedType;                 // the actual type, dereferenced (for use with SxEXE refs)
        Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> _properties; // interesting properties on this class
        /// <summary>
        /// Key is the "XSpecified" property name and value is the "X" property it guards. For
        /// example, properties Amount and AmountSpecified (bool) give the entry AmountSpecified →
        /// Amount. Serialization without a schema skips the keys, and object building sets them
        /// from whether X is present in the XML.
        /// </summary>
        Dictionary<string, string> _booleanSpecifieds; // any bool inputs with associated Specified inputs
        /// <summary>
        /// Null until InputSchemaElement is set. CreateObjectOfType uses it to find child schema
        /// elements, derived types, array item schemas and ItemN mappings.
        /// </summary>
        XmlSchemaElement _inputSchemaElement;   // This would be typically a complex runtime type
        Assembly _thisWebServiceAssembly;       // hang on to this

        /// <summary>
        /// Needed by FindTypeByName and by the extension branch of GetPropertySchemas, which
        /// dereference it without a null check. Nested wrappers created during serialization are
        /// handed the same set.
        /// </summary>
        XmlSchemaSet _outputSchemaSet;          // What are we building to?
        /// <summary>
        /// Compiling matters beyond speed: post-compilation members that this class reads, such as
        /// ElementSchemaType, ContentTypeParticle and AttributeUses, are only filled in once the
        /// set is compiled.
        /// </summary>
        public XmlSchemaSet OutputSchemaSet
        {
            get { return _outputSchemaSet; }
            set
            {
                _outputSchemaSet = value;

                if(_outputSchemaSet != null && !_outputSchemaSet.IsCompiled)
                {
                    // Compile now for speed
                    _outputSchemaSet.Compile();
                }

                // Every current property wrapper gets the same set. The complex serialization path
                // also assigns it to a property wrapper just before using it, which covers
                // wrappers created later by BuildProperties.
                foreach (var prop in _properties.Values)
                {
                    prop.OutputSchemaSet = value;
                }
            }
        }

        public Assembly WebServiceAssembly
        {
            get { return _thisWebServiceAssembly; }
            set
            {
                // Passes the assembly to each property wrapper, so nested builds can search the
                // same assembly.
                _thisWebServiceAssembly = value;
                foreach (var property in _properties)
                    property.Value.WebServiceAssembly = value;
            }
        }

        /// <summary>
        /// Write-only. Besides storing the element, it hands it to every property wrapper as their
        /// parent schema element. BuildProperties reassigns it after rebuilding _properties so that
        /// fresh wrappers get it too.
        /// </summary>
        public XmlSchemaElement InputSchemaElement
        {
            set
            {
                _inputSchemaElement = value;
                foreach (var property in _properties)
                    property.Value.SetInputParentSchemaElement(value);
            }
        }

        /// <summary>
        /// Captures the type and its assembly, resolves any by-ref form to the underlying type,
        /// then fills _properties and _booleanSpecifieds from that underlying type. No schema set
        /// is attached here; callers assign OutputSchemaSet or InputSchemaElement afterwards.
        /// </summary>
        public WebServiceAssemblyTypeInfoWrapper(Type t)
        {
            _inputSchemaElement = null; // no input schemaElement yet

            _type = t;
            string typeFullName = _type.FullName;

            _booleanSpecifieds = new Dictionary<string, string>();      // resets that dictionary!
            _thisWebServiceAssembly = t.Assembly;                       // note that this type's assembly

            // A by-ref parameter type has a FullName ending in '&', for example "Ns.Order&". Its
            // assembly-qualified name is rewritten without the '&' and resolved with Type.GetType,
            // so that properties come from Ns.Order rather than from the reference type, which has
            // none.
            if (typeFullName[typeFullName.Length - 1] == '&')
                _dereferencedType = Type.GetType(DereferenceAssemblyQualifiedName(_type.AssemblyQualifiedName));
            else
                _dereferencedType = _type;

            // acknowledge this type's properties
            _properties = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            // GetProperties returns public instance properties. Dictionary.Add would throw on a
            // duplicate name, so the type's property names must be unique.
            foreach (PropertyInfo p in _dereferencedType.GetProperties())
            {
                // accept standard properties but not indexed ones(e.g. this[int i])
                if (p.GetIndexParameters().Length == 0)
                {
                    // Indexers such as this[int i] are left out because they cannot be read or set
                    // without an index argument. Later code skips names that are missing from
                    // _properties.
                    _properties.Add(p.Name, new WebServiceAssemblyPropertyInfoWrapper(p));
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it contains index parameters", p.Name);
                }
            }

            // nominate any Boolean wrappers for OPTIONAL properties
            foreach (string name in _properties.Keys)
            {
                // For each property X, a bool property named "XSpecified" is recorded. For
                // example, Quantity plus QuantitySpecified gives the entry QuantitySpecified →
                // Quantity. A non-bool "XSpecified" property is treated as an ordinary property.
                string specifiedName = name + "Specified";

                if (_properties.Keys.Contains(specifiedName))
                {
                    if (_properties[specifiedName].WrappedParameterType == typeof(bool))
                    {
                        _booleanSpecifieds[specifiedName] = name;
                    }
                }
            }
        }


        /// <summary>
        /// Splits the assembly-qualified name at commas. Only the first component, the type name,
        /// is changed by trimming trailing '&amp;' characters, and the rest is joined back
        /// unchanged. Example: "Ns.Order&amp;, MyAssembly" becomes "Ns.Order, MyAssembly".
        /// </summary>
        string DereferenceAssemblyQualifiedName(string assemblyQualifiedName)
        {
            string[] assemblyQualifiedNameComponents = assemblyQualifiedName.Split(',');
            string typeFullName = assemblyQualifiedNameComponents[0];

            if (typeFullName[typeFullName.Length - 1] == '&')
                typeFullName = typeFullName.TrimEnd('&');

            assemblyQualifiedNameComponents[0] = typeFullName;

            return (string.Join(",", assemblyQualifiedNameComponents));
        }

        /// <summary>
        /// Compares by exact FullName of the dereferenced type, so subclasses of the named type do
        /// not match. For example, XmlDocument does not count as "System.Xml.XmlNode".
        /// </summary>
        bool checkTypeFullNameIgnoringReferences(string checkName)
        {
            return (_dereferencedType.FullName == checkName);
        }


        /// <summary>
        /// True when the input schema element is a complex type with simple content, meaning text
        /// plus attributes, and the wrapped type has a Value property to hold the text.
        /// InputSchemaElement must have been set, otherwise the result is false.
        /// </summary>
        bool isComplexExtendedTypeWithSimpleContent()
        {
            return _inputSchemaElement != null
                && _inputSchemaElement.ElementSchemaType is XmlSchemaComplexType
                && (_inputSchemaElement.ElementSchemaType as XmlSchemaComplexType).ContentModel is XmlSchemaSimpleContent
                && _properties.ContainsKey("Value");
        }

        /// <summary>
        /// Every CLR array type has System.Array as its BaseType, so this matches arrays of any
        /// element type and rank.
        /// </summary>
        bool isArrayType()
        {
            if (_dereferencedType.BaseType != null && _dereferencedType.BaseType.Name == "Array")
                return true;
            else
                return false;
        }

        // supports what seem to be subtypes of List<T> (as in the .NET 3.0 WCF style serialization classes)
        bool isGenericListType()
        {
            // Only types that derive directly from List<T> match. List<T> itself has object as its
            // base type and is not treated as a list here.
            if (_dereferencedType.BaseType != null && _dereferencedType.BaseType.IsGenericType && _dereferencedType.BaseType.Name == "List`1")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Limited to exactly these four DOM types. Such values are emitted as their own OuterXml
        /// rather than mapped through a schema.
        /// </summary>
        bool isXmlType()
        {
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlNode") || checkTypeFullNameIgnoringReferences("System.Xml.XmlElement") || checkTypeFullNameIgnoringReferences("System.Xml.XmlAttribute") || checkTypeFullNameIgnoringReferences("System.Xml.XmlText"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Covers CLR primitives (bool, char, the integer types, float, double and the
        /// pointer-sized integers) plus decimal, string, DateTime, Guid and byte[]. These types are
        /// serialized and parsed as a single element's text content.
        /// </summary>
        bool isSimpleDeserializableType()
        {
            if (!(_dereferencedType.IsPrimitive
            || checkTypeFullNameIgnoringReferences("System.Decimal")
            || checkTypeFullNameIgnoringReferences("System.String")
            || checkTypeFullNameIgnoringReferences("System.DateTime")
            || checkTypeFullNameIgnoringReferences("System.Guid")
            || checkTypeFullNameIgnoringReferences("System.Byte[]")))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Enums get their own path because they are written and parsed by member name, not by
        /// numeric value.
        /// </summary>
        bool isEnum()
        {
            if (_dereferencedType.IsEnum)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Parses the text of one element into the dereferenced simple type, using the reader's XML
        /// Schema lexical rules; for example, "&lt;Qty&gt;5&lt;/Qty&gt;" with Int32 gives 5. Any
        /// failure is rethrown as an Exception naming the element, the type and the text, with the
        /// original as the inner exception.
        /// </summary>
        object DeserializeFromNode(XmlNode n)
        {
            object t = null;
            try
            {
                XmlNodeReader knr = new XmlNodeReader(n);
                // Moves the reader to the node itself, so that ReadElementContentAs reads that
                // element's content.
                knr.MoveToContent();

                // Guid is handled separately: the reader reads the text as a string and the Guid
                // constructor parses it.
                if (_dereferencedType != typeof(Guid))
                    t = knr.ReadElementContentAs(_dereferencedType, null);
                else
                    t = new Guid(knr.ReadElementContentAsString());
            }
            catch (Exception xe)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} (of type {1}) cannot be built from value '{2}'.", n.Name, _dereferencedType.Name, n.InnerText);
                throw new Exception(sb.ToString(), xe);
            }

            StringBuilder dataBuilder = new StringBuilder();
            dataBuilder.AppendFormat("{0} (of type {1}) from {2} '{3}'.", t, _dereferencedType.Name, n.Name, n.InnerText);
            WebServiceRuntimeTracer.Tracer.DebugTrace("built object from Xml:", dataBuilder.ToString());

            return t;
        }

        /// <summary>
        /// Reads the element text as a string and parses it with Enum.Parse against the wrapped
        /// enum type. For example, "&lt;Colour&gt;Red&lt;/Colour&gt;" gives Colour.Red. Enum.Parse
        /// also accepts a numeric string. Failures are wrapped in the same descriptive Exception as
        /// DeserializeFromNode.
        /// </summary>
        object DeserializeEnumFromNode(XmlNode n)
        {
            object t = null;
            try
            {
                XmlNodeReader knr = new XmlNodeReader(n);
                knr.MoveToContent();

                string literalVal = (string)knr.ReadElementContentAs(typeof(string), null);

                t = Enum.Parse(_dereferencedType, literalVal);
            }
            catch (Exception xe)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} (of type {1}) cannot be built from value '{2}'.", n.Name, _dereferencedType.Name, n.InnerText);
                throw new Exception(sb.ToString(), xe);
            }

            StringBuilder dataBuilder = new StringBuilder();
            dataBuilder.AppendFormat("{0} (of type {1}) from {2} '{3}'.", t, _dereferencedType.Name, n.Name, n.InnerText);
            WebServiceRuntimeTracer.Tracer.DebugTrace("built object from Xml:", dataBuilder.ToString());
            return t;
        }

        string SerializeXmlType(object o, XmlSchemaElement schemaElement)
        {
            return SerializeXmlType(o, schemaElement.Name);
        }

        /// <summary>
        /// Returns the node's own OuterXml. objectName and the schema element name play no part, so
        /// the emitted element keeps its DOM name. A type that is not one of the four XML types
        /// gives an empty string, which callers then place into a document fragment.
        /// </summary>
        string SerializeXmlType(object o, string objectName)
        {
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlNode"))
                return ((XmlNode)o).OuterXml;
            else if (checkTypeFullNameIgnoringReferences("System.Xml.XmlElement"))
                return ((XmlElement)o).OuterXml;
            else if (checkTypeFullNameIgnoringReferences("System.Xml.XmlAttribute"))
                return ((XmlAttribute)o).OuterXml;
            else if (checkTypeFullNameIgnoringReferences("System.Xml.XmlText"))
                return ((XmlText)o).OuterXml;
            else
            {
                WebServiceRuntimeTracer.Tracer.DebugTrace("unrecognised Xml type", _dereferencedType.FullName);
                return "";
            }
        }

        string SerializeEnumTypeFromObject(object o, XmlSchemaElement schemaElement)
        {
            return SerializeEnumTypeFromObject(o, schemaElement.Name);
        }

        /// <summary>
        /// Writes the enum's member name as element text, for example Colour.Red under "Colour"
        /// gives "&lt;Colour&gt;Red&lt;/Colour&gt;". The text comes from ToString, so a flags value
        /// with several members yields a comma-separated list such as "Red, Blue".
        /// </summary>
        string SerializeEnumTypeFromObject(object o, string schemaElementName)
        {
            StringBuilder sb = new StringBuilder();
            // XmlWriter.Create with default settings writes an XML declaration. The output is
            // reloaded into an XmlDocument further down so that the declaration can be dropped.
            XmlWriter xmlOutput = XmlWriter.Create(sb);

            try
            {
                xmlOutput.WriteStartElement(schemaElementName);
                xmlOutput.WriteValue(o.ToString()); //serializes the enum string name such as 'Red'
            }
            catch (Exception x)
            {
                WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing enum type {0}, value {1}", _dereferencedType.Name, o.ToString()), x);
                throw x;
            }
            // The element is closed and the writer closed before the StringBuilder is read; until
            // the writer is closed, buffered output may not have reached the builder.
            xmlOutput.WriteEndElement();
            xmlOutput.Close();
            XmlDocument theDoc = new XmlDocument();
            theDoc.LoadXml(sb.ToString());
            // With a declaration the document has two children and the element is the last one.
            // Without a declaration there is one child, the element. Any other shape returns the
            // raw text unchanged.
            if (theDoc.ChildNodes.Count == 2 && theDoc.FirstChild is XmlDeclaration)
                return theDoc.LastChild.OuterXml;
            else if
                (theDoc.ChildNodes.Count == 1 && !(theDoc.FirstChild is XmlDeclaration))
                return theDoc.FirstChild.OuterXml;
            else
                return sb.ToString();
        }

        string SerializeFromObject(object o, XmlSchemaElement schemaElement)
        {
            return SerializeFromObject(o, schemaElement.Name);
        }
        /// <summary>
        /// Writes one element named schemaElementName whose text is the value in XML Schema form,
        /// such as "true" for a bool or an ISO-style string for a DateTime. The result is stripped
        /// of the XML declaration the same way as in the enum serializer.
        /// </summary>
        string SerializeFromObject(object o, string schemaElementName)
        {

            StringBuilder sb = new StringBuilder();

            XmlWriter xmlOutput = XmlWriter.Create(sb);

            xmlOutput.WriteStartElement(schemaElementName);

            try
            {
                // WriteValue(object) chooses the lexical form from the runtime type. If it rejects
                // a type with InvalidCastException, the catch starts again and writes ToString()
                // instead.
                xmlOutput.WriteValue(o);//serializes the actual type based on the XmlSerialization values of the Object
            }
            catch (InvalidCastException)
            {
                // the type may not be a valid primitive type, so serialize its string form instead
                sb = new StringBuilder();
                // A new builder and writer are needed because the first writer has already put the
                // start of the document and the element into the old builder.
                xmlOutput = XmlWriter.Create(sb);
                xmlOutput.WriteStartElement(schemaElementName);
                try
                {
                    xmlOutput.WriteValue(o.ToString());
                }
                catch (Exception x)
                {
                    WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing type {0}, value {1}", _dereferencedType.Name, o.ToString()), x);
                    throw x;
                }
            }
            catch (Exception x)
            {
                // Other exceptions are traced with the type name and value, then rethrown to the
                // caller.
                WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing type {0}, value {1}", _dereferencedType.Name, o.ToString()), x);
                throw x;
            }

            xmlOutput.WriteEndElement();
            xmlOutput.Close();
            XmlDocument theDoc = new XmlDocument();
            theDoc.LoadXml(sb.ToString());
            // Same declaration stripping as the enum serializer: keep the element when the
            // document has the declaration and the element, or just the element.
            if (theDoc.ChildNodes.Count == 2 && theDoc.FirstChild is XmlDeclaration)
                return theDoc.LastChild.OuterXml;
            else if (theDoc.ChildNodes.Count == 1 && !(theDoc.FirstChild is XmlDeclaration))
                return theDoc.FirstChild.OuterXml;
            else
                return sb.ToString();

        }

        /// <summary>
        /// True only when the element's type, resolved through GetElementSchemaType, is complex and
        /// its declared Particle is an xs:choice, as in
        /// &lt;complexType&gt;&lt;choice&gt;…&lt;/choice&gt;&lt;/complexType&gt;. A null element or
        /// simple type gives false.
        /// </summary>
        bool ThisSchemaElementIsAChoice(XmlSchemaElement thisSchemaElement)
        {

            if (null != thisSchemaElement)
            {
                XmlSchemaType thisSchemaElementType = GetElementSchemaType(thisSchemaElement);

                // Normal choices
                if (thisSchemaElementType is XmlSchemaComplexType
                    && (((XmlSchemaComplexType)thisSchemaElementType).Particle) is XmlSchemaChoice)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recognises a wrapper shape: a sequence holding exactly one element, whose own complex
        /// type is a choice. Example: &lt;sequence&gt;&lt;element
        /// name="ChoiceItems"&gt;&lt;complexType&gt;&lt;choice&gt;A|B&lt;/choice&gt;&lt;/complexType&gt;&lt;/element&gt;&lt;/sequence&gt;.
        /// The declared Particle is tried first and the compiled ContentTypeParticle second.
        /// </summary>
        bool ThisSchemaElementIsASequenceOfChoices(XmlSchemaElement thisSchemaElement)
        {

            if (null != thisSchemaElement)
            {
                XmlSchemaType thisSchemaElementType = GetElementSchemaType(thisSchemaElement);

                if (thisSchemaElementType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)thisSchemaElementType;

                    XmlSchemaSequence sequence = null;

                    if (complexType.Particle is XmlSchemaSequence)
                    {
                        sequence = complexType.Particle as XmlSchemaSequence;
                    }
                    else if (complexType.ContentTypeParticle is XmlSchemaSequence)
                    {
                        sequence = complexType.ContentTypeParticle as XmlSchemaSequence;
                    }

                    if (sequence != null && sequence.Items.Count == 1 && sequence.Items[0] is XmlSchemaElement)
                    {
                        XmlSchemaElement element = sequence.Items[0] as XmlSchemaElement;
                        // The child element's inline type is preferred. The compiled
                        // ElementSchemaType covers elements that refer to a named type.
                        XmlSchemaType theType = element.SchemaType;
                        if (null == theType)
                        {
                            theType = element.ElementSchemaType;
                        }

                        if (theType is XmlSchemaComplexType
                            && (((XmlSchemaComplexType)theType).Particle) is XmlSchemaChoice)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Resolves an element's type in three steps: the compiled ElementSchemaType, then the
        /// inline SchemaType, and finally a lookup of SchemaTypeName in OutputSchemaSet. The last
        /// step matters for synthetic or uncompiled elements such as the one GetPropertySchemas
        /// builds for base types. A null element gives null.
        /// </summary>
        XmlSchemaType GetElementSchemaType(XmlSchemaElement thisSchemaElement)
        {
            if (null == thisSchemaElement)
                return null;

            XmlSchemaType thisSchemaElementType = thisSchemaElement.ElementSchemaType;
            if (null == thisSchemaElementType)
                thisSchemaElementType = thisSchemaElement.SchemaType;

            if (null == thisSchemaElementType && thisSchemaElement.SchemaTypeName != null)
            {
                // this is a way of attaching the schema element to it's local type(this schema element is to be found in the typedefs at the end say)
                thisSchemaElementType = this.FindTypeByName(thisSchemaElement.SchemaTypeName);
            }

            return thisSchemaElementType;
        }

        /// <summary>
        /// Looks for a named type by local name only; the namespace is ignored. The first match in
        /// the set's schema order and each schema's SchemaTypes order wins, and null means no
        /// match. OutputSchemaSet must be set before this runs.
        /// </summary>
        XmlSchemaType FindTypeByName(XmlQualifiedName name)
        {

            foreach (XmlSchema schema in this.OutputSchemaSet.Schemas())
            {
                foreach (DictionaryEntry schemaType in schema.SchemaTypes)
                {
                    if (schemaType.Value is XmlSchemaType)
                    {
                        XmlSchemaType schemaTypeType = schemaType.Value as XmlSchemaType;
                        if (null != schemaTypeType.Name && schemaTypeType.Name == name.Name)
                        {
                            return schemaTypeType;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Maps each child element's name to its schema element for a complex type. The declared
        /// Particle is used, or the compiled ContentTypeParticle when there is none. A sequence
        /// contributes its direct elements plus the elements of any choice nested one level inside
        /// it; a choice or all contributes its direct elements. Groups, nested sequences and
        /// wildcards add nothing. A null element or simple type gives an empty dictionary, and a
        /// repeated child name makes Dictionary.Add throw.
        /// </summary>
        Dictionary<string, XmlSchemaElement> GetPropertySchemas(XmlSchemaElement thisSchemaElement)
        {
            Dictionary<string, XmlSchemaElement> results = new Dictionary<string, XmlSchemaElement>();


            if (null != thisSchemaElement)
            {

                XmlSchemaType thisSchemaElementType = GetElementSchemaType(thisSchemaElement);


                if (thisSchemaElementType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)thisSchemaElementType;

                    XmlSchemaParticle currentParticle = complexType.Particle;
                    if (null == currentParticle)
                        currentParticle = complexType.ContentTypeParticle;

                    if (currentParticle is XmlSchemaSequence)
                    {
                        foreach (Object item in ((XmlSchemaSequence)currentParticle).Items)
                        {
                            if (item is XmlSchemaElement)
                            {
                                XmlSchemaElement element = ((XmlSchemaElement)item);
                                results.Add(element.Name, element);
                            }
                            else if (item is XmlSchemaChoice)
                            {
                                // Choice members inside a sequence are flattened into the same
                                // dictionary. Serialization can then match a choice member by name
                                // just like a plain sequence child.
                                foreach (Object choiceItem in ((XmlSchemaChoice)item).Items)
                                {
                                    if (choiceItem is XmlSchemaElement)
                                    {
                                        XmlSchemaElement element = ((XmlSchemaElement)choiceItem);
                                        results.Add(element.Name, element);
                                    }
                                }
                            }
                        }
                    }
                    else if (currentParticle is XmlSchemaChoice)
                    {
                        foreach (Object item in ((XmlSchemaChoice)currentParticle).Items)
                        {
                            if (item is XmlSchemaElement)
                            {
                                XmlSchemaElement element = ((XmlSchemaElement)item);
                                results.Add(((XmlSchemaElement)item).Name, element);
                            }
                        }
                    }
                    else if (currentParticle is XmlSchemaAll)
                    {

                        foreach (Object item in ((XmlSchemaAll)currentParticle).Items)
                        {
                            if (item is XmlSchemaElement)
                            {
                                XmlSchemaElement element = ((XmlSchemaElement)item);
                                results.Add(((XmlSchemaElement)item).Name, element);
                            }
                        }
                    }

                    else if (complexType.ContentModel is XmlSchemaComplexContent
                        && complexType.ContentModel.Content is XmlSchemaComplexContentExtension)
                    {
                        // Reached only when neither particle is a sequence, choice or all, for
                        // example an uncompiled type derived by complexContent extension.
                        XmlSchemaComplexContentExtension extension = complexType.ContentModel.Content as XmlSchemaComplexContentExtension;
                        if (extension.BaseTypeName != null)
                        {
                            // pick up the elements of the base type first
                            foreach (XmlSchema schema in this.OutputSchemaSet.Schemas())
                            {
                                foreach (DictionaryEntry schemaType in schema.SchemaTypes)
                                {
                                    if (schemaType.Value is XmlSchemaType)
                                    {
                                        XmlSchemaType schemaTypeType = schemaType.Value as XmlSchemaType;
                                        if (null != schemaTypeType.Name && schemaTypeType.Name == extension.BaseTypeName.Name)
                                        {
                                            // The base type's elements are gathered by recursing
                                            // on a throwaway element whose inline SchemaType is
                                            // the base type. That result replaces results, and the
                                            // extension's own elements are then added after it.
                                            // The derived type's elements therefore come after the
                                            // base elements, and a name present in both makes Add
                                            // throw.
                                            results = GetPropertySchemas(new XmlSchemaElement { Name = thisSchemaElement.Name, SchemaType = schemaTypeType });
                                            break;
                                        }
                                    }
                                }
                            }

                            if (extension.Particle is XmlSchemaSequence)
                            {
                                foreach (Object item in ((XmlSchemaSequence)extension.Particle).Items)
                                {
                                    if (item is XmlSchemaElement)
                                    {
                                        XmlSchemaElement element = ((XmlSchemaElement)item);
                                        results.Add(element.Name, element);
                                    }
                                }
                            }
                            else if (extension.Particle is XmlSchemaChoice)
                            {
                                foreach (Object item in ((XmlSchemaChoice)extension.Particle).Items)
                                {
                                    if (item is XmlSchemaElement)
                                    {
                                        XmlSchemaElement element = ((XmlSchemaElement)item);
                                        results.Add(((XmlSchemaElement)item).Name, element);
                                    }
                                }
                            }
                            else if (extension.Particle is XmlSchemaAll)
                            {
                                foreach (Object item in ((XmlSchemaAll)extension.Particle).Items)
                                {
                                    if (item is XmlSchemaElement)
                                    {
                                        XmlSchemaElement element = ((XmlSchemaElement)item);
                                        results.Add(((XmlSchemaElement)item).Name, element);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return results;

        }

        /// <summary>
        /// Collects the attributes of a complex element type from the compiled AttributeUses, which
        /// include inherited attributes, keyed by local name. An uncompiled type or a simple type
        /// gives an empty dictionary.
        /// </summary>
        Dictionary<string, XmlSchemaAttribute> GetPropertySchemaAttributes(XmlSchemaElement thisSchemaElement)
        {
            Dictionary<string, XmlSchemaAttribute> results = new Dictionary<string, XmlSchemaAttribute>();

            if (null == thisSchemaElement)
                return results;

            XmlSchemaType thisSchemaElementType = GetElementSchemaType(thisSchemaElement);


            if (thisSchemaElementType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = (XmlSchemaComplexType)thisSchemaElementType;

                foreach (XmlSchemaAttribute item in complexType.AttributeUses.Values)
                {
                    results.Add(item.Name, item);
                }

            }

            return results;
        }

        /// <summary>
        /// Returns the first element directly inside the type's declared sequence, or null for a
        /// null element, a non-complex type, a non-sequence particle or a sequence without a direct
        /// element.
        /// </summary>
        XmlSchemaElement GetChoiceSchemas(XmlSchemaElement thisSchemaElement)
        {
            if (null != thisSchemaElement)
            {

                XmlSchemaType thisSchemaElementType = GetElementSchemaType(thisSchemaElement);


                if (thisSchemaElementType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)thisSchemaElementType;

                    if (complexType.Particle is XmlSchemaSequence)
                    {
                        foreach (Object item in ((XmlSchemaSequence)complexType.Particle).Items)
                        {
                            if (item is XmlSchemaElement)
                            {
                                return (XmlSchemaElement)item;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the repeating item element of an array-like type. For &lt;sequence&gt;&lt;element
        /// name="int" maxOccurs="unbounded"/&gt;&lt;/sequence&gt; it returns the "int" element. For
        /// an xs:all type it returns the element passed in, and for other shapes it returns null.
        /// </summary>
        XmlSchemaElement GetArraySchema(XmlSchemaElement thisSchemaElement)
        {
            if (null != thisSchemaElement)
            {

                XmlSchemaType thisSchemaElementType = GetElementSchemaType(thisSchemaElement);


                if (thisSchemaElementType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)thisSchemaElementType;

                    if (complexType.Particle is XmlSchemaSequence)
                    {
                        foreach (Object item in ((XmlSchemaSequence)complexType.Particle).Items)
                        {
                            if (item is XmlSchemaElement)
                            {
                                return (XmlSchemaElement)item;
                            }
                        }
                    }
                    else if (complexType.Particle is XmlSchemaAll)
                    {
                        return thisSchemaElement;
                    }
                }
            }

            return null;
        }



        /**
         * Creates a string containing XML based on an object of this class.  If anything goes wrong it throws
         * some kind of exception
         * 
         * @param o      If null, then none of the properties are evaluated and the element is left blank
         *               i.e. property tags  are not created.  XmlSchemaAttributes are ignored.
         * @param schemaElement The top level schemaElement that this object will be serialized against.  It is 
         *                  passed to all the nested calls so the XML can be cleverly prodded until it hopefully
         *                  fits the schema.
         */
        public string CreateXmlFromObject(object o, XmlSchemaElement schemaElement)
        {
            // we are a single type, not a complex type, and this schema element needs attention
            if (isXmlType())
                return SerializeXmlType(o, schemaElement);
            else if (isSimpleDeserializableType())
                return SerializeFromObject(o, schemaElement);
            else if (isEnum())
                return SerializeEnumTypeFromObject(o, schemaElement);

            // Array path. The output root takes the schema element's name, and each non-null item
            // becomes one child element inside it, or inside an inserted intermediate element when
            // the schema has one.
            if (isArrayType())
            {
                XmlSchemaElement arraySchemaElement = GetArraySchema(schemaElement);
                XmlDocument arrayXmlDocument = new XmlDocument();
                XmlNode thisRootNode = arrayXmlDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                arrayXmlDocument.AppendChild(thisRootNode);

                // we arrive at this level having encountered an array.  Now normally in rpc/enc this would mean
                // nominating arrayType so my processing needs to distinguish these cases
                XmlNode currentRoot = thisRootNode;

                // The array's item element may itself be a "ChoiceItems" wrapper. Then an extra
                // <ChoiceItems> level is written, and the item schema moves down one level: the
                // wrapper element becomes the new schemaElement and its own first sequence child
                // becomes the item element.
                if (arraySchemaElement != null && arraySchemaElement.Name == "ChoiceItems")
                {
                    currentRoot = arrayXmlDocument.CreateNode(XmlNodeType.Element, "ChoiceItems", "");
                    thisRootNode.AppendChild(currentRoot);

                    schemaElement = arraySchemaElement;
                    arraySchemaElement = GetArraySchema(schemaElement);
                }
                else if (arraySchemaElement != null)
                {
                    // if the array schema element here contains another array with the same name, it needs to be added...
                    XmlSchemaElement innerElementSchemaElement = GetArraySchema(arraySchemaElement);
                    // Handles an array nested inside a named wrapper. Example: schema Orders →
                    // OrderList → Order with CLR type Order[] gives
                    // <Orders><OrderList><Order/>…</OrderList></Orders>. The inequality check
                    // excludes the xs:all case, where GetArraySchema returns its own argument.
                    if (innerElementSchemaElement != null && innerElementSchemaElement != arraySchemaElement && _dereferencedType.HasElementType && innerElementSchemaElement.Name == _dereferencedType.GetElementType().Name)
                    {
                        currentRoot = arrayXmlDocument.CreateNode(XmlNodeType.Element, arraySchemaElement.Name, "");
                        thisRootNode.AppendChild(currentRoot);

                        schemaElement = arraySchemaElement;
                        arraySchemaElement = innerElementSchemaElement;
                    }
                }

                Dictionary<string, XmlSchemaElement> propertySchemas = null;
                // Only when no item element exists are the schema's child elements collected.
                // Items are then matched to those children by their runtime type.
                if (null == arraySchemaElement)
                {
                    // get the schemas for the types we are looking to match
                    propertySchemas = GetPropertySchemas(schemaElement);
                }

                // Null entries are skipped, so they leave no element behind and the output has
                // fewer children than the array has slots.
                foreach (object objectInArray in (Array)o)
                {
                    if (null == objectInArray)
                        continue;

                    Type objectType = objectInArray.GetType();

                    XmlDocumentFragment documentFragment = arrayXmlDocument.CreateDocumentFragment();

                    // Each item gets a fresh wrapper for its runtime type, which may be a subclass
                    // of the array's element type. The wrapper shares this wrapper's schema set.
                    WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(objectType);
                    wrapper.OutputSchemaSet = OutputSchemaSet;

                    // An item whose runtime type equals the array's element type is written
                    // against the item element. A derived-type instance falls through to the
                    // type-based matching below.
                    if (_dereferencedType.GetElementType() == objectType && arraySchemaElement != null)
                    {
                        // We have an excellent chance of serializing this element
                        documentFragment.InnerXml = wrapper.CreateXmlFromObject(objectInArray, arraySchemaElement);
                    }
                    else if (propertySchemas != null)
                    {
                        // Candidates are tried in order: a child element whose complex type
                        // carries a documentation annotation equal to the runtime type name; then
                        // a child whose own item element's type name equals the runtime type name,
                        // which is wrapped in an element named after that child; and finally a
                        // plain element named after the runtime type.
                        XmlSchemaElement propertySchemaElement = ChooseSchemaElementFromTypeAnnotation(objectType.Name, propertySchemas);
                        if (null != propertySchemaElement)
                        {
                            documentFragment.InnerXml = wrapper.CreateXmlFromObject(objectInArray, propertySchemaElement);
                        }
                        else
                        {
                            foreach (KeyValuePair<string, XmlSchemaElement> propertySchema in propertySchemas)
                            {
                                XmlSchemaElement arraySchema = GetArraySchema(propertySchema.Value);

                                string typeIdentifier = objectInArray.GetType().Name;
                                if (arraySchema != null && arraySchema.SchemaTypeName.Name == typeIdentifier)
                                {
                                    XmlNode theNode = arrayXmlDocument.CreateNode(XmlNodeType.Element, propertySchema.Value.Name, "");
                                    XmlDocumentFragment innerFragment = arrayXmlDocument.CreateDocumentFragment();
                                    WebServiceAssemblyTypeInfoWrapper innerWrapper = new WebServiceAssemblyTypeInfoWrapper(objectInArray.GetType());
                                    innerWrapper.OutputSchemaSet = OutputSchemaSet;
                                    innerFragment.InnerXml = innerWrapper.CreateXmlFromObject(objectInArray, arraySchema);
                                    theNode.AppendChild(innerFragment.FirstChild);
                                    documentFragment.AppendChild(theNode);
                                    break;

                                }
                            }

                            // An empty fragment means no child element matched the item's type, so
                            // the type name is used as the element name without a schema.
                            if (documentFragment.InnerXml == string.Empty)
                            {
                                documentFragment.InnerXml = wrapper.CreateXmlFromObject(objectInArray, objectType.Name);
                            }
                        }
                    }
                    else
                    {
                        documentFragment.InnerXml = wrapper.CreateXmlFromObject(objectInArray, objectType.Name);
                    }

                    // The fragment holds the single element returned by the recursive call. Its
                    // first child is moved into the current root, or into the inserted wrapper
                    // when there is one.
                    currentRoot.AppendChild(documentFragment.FirstChild);
                }
                return thisRootNode.OuterXml;
            }
            else if (isGenericListType())
            {

                // List<T> subclass path. Count and the Item indexer are read by reflection, and
                // each element is serialized with one shared wrapper for T against the list's item
                // element.
                XmlSchemaElement arraySchemaElement = GetArraySchema(schemaElement);
                XmlDocument arrayXmlDocument = new XmlDocument();
                XmlNode thisRootNode = arrayXmlDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                arrayXmlDocument.AppendChild(thisRootNode);

                int count = (int)_dereferencedType.InvokeMember("Count", BindingFlags.GetProperty, null, o, new object[0]);

                // For now we assume that our element type is the Base Type of the Generic Type, but i could be wrong
                WebServiceAssemblyTypeInfoWrapper innerWrapper = new WebServiceAssemblyTypeInfoWrapper(_dereferencedType.BaseType.GetGenericArguments()[0]);
                innerWrapper.OutputSchemaSet = OutputSchemaSet;

                for (int i = 0; i < count; i++)
                {
                    XmlDocumentFragment innerFragment = arrayXmlDocument.CreateDocumentFragment();
                    object[] parameters = new object[] { i };
                    // BindingFlags.GetProperty with one argument invokes the indexer, here
                    // returning element i.
                    object result = _dereferencedType.InvokeMember("Item", BindingFlags.GetProperty, null, o, parameters);

                    innerFragment.InnerXml = innerWrapper.CreateXmlFromObject(result, arraySchemaElement);
                    thisRootNode.AppendChild(innerFragment.FirstChild);
                }

                return thisRootNode.OuterXml;

            }
            else

            {
                // for now we are going to treat this like a complex structure
                XmlDocument complexObjDocument = new XmlDocument();
                // Complex-type path. The element named after the schema element is the root, and
                // its contents depend on which choice shape the schema shows.
                XmlNode nextLayerRootNode = complexObjDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                complexObjDocument.AppendChild(nextLayerRootNode);

                // The schema element's own type is an xs:choice. The two sub-branches depend on
                // whether the CLR type exposes an ItemsElementName/Items pair.
                if (ThisSchemaElementIsAChoice(schemaElement))
                {

                    // No Items pair, so the choice is modelled as singular Item-style properties.
                    // A new root is built, and each such property's non-null value is written into
                    // it. A getter that throws counts as null and is skipped.
                    if (!TypeHasItems())
                    {
                        // perhaps there is a rogue property already defined
                        // (only happens for Choices, because we have already "taken" the properties from the object)
                        Dictionary<string, XmlSchemaElement> choiceProperties = GetPropertySchemas(schemaElement);

                        XmlDocument choiceDocument = new XmlDocument();
                        XmlNode thisRootNode = choiceDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                        choiceDocument.AppendChild(thisRootNode);

                        // plough through all the properties of this object in order to dump them out

                        foreach (PropertyInfo p in _dereferencedType.GetProperties())
                        {
                            // Selects singular choice slots such as "Item" or "Item1" and leaves
                            // out plural ones such as "Items". Any other property starting with
                            // "Item" and not ending in "s" is also included.
                            if (p.Name.StartsWith("Item") && !p.Name.EndsWith("s"))
                            {
                                // Our choice object type stuff should use an untyped arg
                                object arg = null;
                                try
                                {
                                    arg = _dereferencedType.InvokeMember(p.Name, BindingFlags.GetProperty, null, o, null);
                                }
                                catch { }

                                if (null == arg)
                                    continue;

                                Type argType = arg.GetType();

                                XmlDocumentFragment fragment = choiceDocument.CreateDocumentFragment();
                                WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(argType);
                                wrapper.OutputSchemaSet = OutputSchemaSet;

                                // The matching element is chosen by type annotation first.
                                // Otherwise, a schema type name equal to the runtime type name,
                                // ignoring case, is used. Otherwise, the runtime type name becomes
                                // the element name with no schema.
                                XmlSchemaElement propertySchemaElement = ChooseSchemaElementFromTypeAnnotation(argType.Name, choiceProperties);

                                if (null != propertySchemaElement)
                                {
                                    fragment.InnerXml = wrapper.CreateXmlFromObject(arg, propertySchemaElement);
                                }
                                else
                                {
                                    foreach (KeyValuePair<string, XmlSchemaElement> propertySchema in choiceProperties)
                                    {
                                        // using a dictionary like this can sometimes give you different orderings of keys
                                        // Order Matters
                                        // so we try a number of different ways of guessing at this this type
                                        if (string.Equals(propertySchema.Value.SchemaTypeName.Name, argType.Name, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            fragment.InnerXml = wrapper.CreateXmlFromObject(arg, propertySchema.Value);
                                            break;
                                        }
                                    }

                                    // An empty fragment means neither the annotation nor the
                                    // type-name comparison found an element.
                                    if (fragment.InnerXml == "")
                                    {
                                        fragment.InnerXml = wrapper.CreateXmlFromObject(arg, argType.Name);
                                    }
                                }

                                thisRootNode.AppendChild(fragment.FirstChild);
                            }

                        }

                        return thisRootNode.OuterXml;


                    }
                    else
                    {
                        // Array based Choice Items

                        XmlDocument choiceDocument = new XmlDocument();
                        // Items-array choice. When the choice's only child element is
                        // "ChoiceItems", the code descends into it, so the returned root is named
                        // "ChoiceItems" and its children come from that inner element.
                        Dictionary<string, XmlSchemaElement> choiceProperties = GetPropertySchemas(schemaElement);

                        if (choiceProperties.Count == 1 && choiceProperties.ContainsKey("ChoiceItems"))
                        {
                            schemaElement = choiceProperties["ChoiceItems"];
                            choiceProperties = GetPropertySchemas(schemaElement);
                        }

                        XmlNode thisRootNode = choiceDocument.CreateNode(XmlNodeType.Element, schemaElement.Name, "");


                        object itemNames = null; // enum type
                        try
                        {
                            // ItemsElementName runs parallel to Items: entry i names the element
                            // that Items[i] appears under, usually as an enum member. A missing or
                            // throwing getter leaves it null, and each item is then written
                            // without a name wrapper.
                            itemNames = _dereferencedType.InvokeMember("ItemsElementName", BindingFlags.GetProperty, null, o, null);
                        }
                        catch { }

                        object items = _dereferencedType.InvokeMember("Items", BindingFlags.GetProperty, null, o, null);
                        Array elementNames = null;
                        if (itemNames != null)
                        {
                            elementNames = itemNames as Array;
                        }

                        if (items != null)
                        {
                            Array itemArray = items as Array;
                            XmlNode theRoot = thisRootNode;
                            if (itemArray != null)
                            {

                                int count = 0;
                                foreach (object item in itemArray)
                                {
                                    XmlNode keyNode = null;
                                    Type objType = item.GetType();

                                    XmlDocumentFragment fragment = choiceDocument.CreateDocumentFragment();
                                    WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(objType);
                                    wrapper.OutputSchemaSet = OutputSchemaSet;

                                    string schemaElementName = null;
                                    if (elementNames != null)
                                    {
                                        // count tracks the position in Items, so names and items
                                        // are paired by index. For example, names {Price, Label}
                                        // and items {5, "x"} put 5 under a <Price> element and "x"
                                        // under <Label>.
                                        object inames = elementNames.GetValue(count);
                                        if (inames != null)
                                        {
                                            schemaElementName = inames.ToString();
                                            keyNode = choiceDocument.CreateNode(XmlNodeType.Element, schemaElementName, "");
                                        }
                                    }

                                    // When the entry's name is a known child element, the item is
                                    // written against that element. If the element has exactly one
                                    // child element of its own, the item is written against that
                                    // inner child instead, one level deeper.
                                    if (schemaElementName != null && choiceProperties.Keys.Contains(schemaElementName))
                                    {
                                        XmlSchemaElement currentSchemaElement = choiceProperties[schemaElementName];
                                        Dictionary<string, XmlSchemaElement> schemaChildren = GetPropertySchemas(currentSchemaElement);
                                        if (schemaChildren.Count == 1)
                                        {
                                            {
                                                XmlDocumentFragment innerFragment = fragment;
                                                WebServiceAssemblyTypeInfoWrapper innerWrapper = wrapper;
                                                object innerObject = item;
                                                KeyValuePair<string, XmlSchemaElement> kvp = schemaChildren.First();
                                                innerFragment.InnerXml = innerWrapper.CreateXmlFromObject(innerObject, kvp.Value);
                                            }
                                        }
                                        else
                                        {
                                            fragment.InnerXml = wrapper.CreateXmlFromObject(item, currentSchemaElement);
                                        }
                                    }
                                    else
                                    {
                                        // With no usable name, the element is named after the
                                        // item's runtime type and no schema applies.
                                        fragment.InnerXml = wrapper.CreateXmlFromObject(item, objType.Name);
                                    }

                                    // When an element name was given, the serialized item is
                                    // nested inside a new element of that name. Otherwise it is
                                    // appended to the root directly.
                                    if (keyNode != null)
                                    {
                                        keyNode.AppendChild(fragment.FirstChild);
                                        theRoot.AppendChild(keyNode);
                                    }
                                    else
                                    {
                                        theRoot.AppendChild(fragment.FirstChild);
                                    }

                                    count++;
                                }
                            }

                        }


                        return thisRootNode.OuterXml;
                    }
                }
                else if (ThisSchemaElementIsASequenceOfChoices(schemaElement) && TypeHasItems())
                {
                    // We will do something special here for a two layer thing - it may not always be the case
                    // but seems to cover a few cases.
                    XmlDocument complexXml = new XmlDocument();
                    // Sequence-of-choices shape, where the CLR type has the Items pair. The output
                    // has two levels: the outer element, then an element for the single sequence
                    // child (often ChoiceItems), then the choice items.
                    XmlNode complexRootNode = complexXml.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    complexXml.AppendChild(complexRootNode);

                    // perhaps there is a rogue property already defined
                    // (only happens for Choices, because we have already "taken" the properties from the object)
                    Dictionary<string, XmlSchemaElement> complexProperties = GetPropertySchemas(schemaElement);

                    // When the single child is "ChoiceItems", its own children become the
                    // candidates. Its name is also used for the middle element.
                    if (complexProperties.Count == 1 && complexProperties.ContainsKey("ChoiceItems"))
                    {
                        schemaElement = complexProperties["ChoiceItems"];
                        complexProperties = GetPropertySchemas(schemaElement);
                    }

                    XmlNode choiceHoldingRoot = complexXml.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    complexRootNode.AppendChild(choiceHoldingRoot);


                    object itemNames = null; // enum type
                    try
                    {
                        // Same parallel ItemsElementName/Items handling as the plain choice
                        // branch, except that items land under the middle element rather than
                        // under the outer root.
                        itemNames = _dereferencedType.InvokeMember("ItemsElementName", BindingFlags.GetProperty, null, o, null);
                    }
                    catch { }

                    object items = _dereferencedType.InvokeMember("Items", BindingFlags.GetProperty, null, o, null);
                    Array elementNames = null;
                    if (itemNames != null)
                    {
                        elementNames = itemNames as Array;
                    }

                    if (items != null)
                    {
                        Array itemArray = items as Array;
                        XmlNode theRoot = choiceHoldingRoot;
                        if (itemArray != null)
                        {

                            int count = 0;
                            foreach (object item in itemArray)
                            {
                                XmlNode keyNode = null;
                                Type objType = item.GetType();

                                XmlDocumentFragment fragment = complexXml.CreateDocumentFragment();
                                WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(objType);
                                wrapper.OutputSchemaSet = OutputSchemaSet;

                                string schemaElementName = null;
                                if (elementNames != null)
                                {
                                    object inames = elementNames.GetValue(count);
                                    if (inames != null)
                                    {
                                        schemaElementName = inames.ToString();
                                        keyNode = complexXml.CreateNode(XmlNodeType.Element, schemaElementName, "");
                                    }
                                }

                                // Same element choice as before: a named child element, then its
                                // single inner child if it has exactly one, else a runtime type
                                // name without a schema.
                                if (schemaElementName != null && complexProperties.Keys.Contains(schemaElementName))
                                {
                                    XmlSchemaElement currentSchemaElement = complexProperties[schemaElementName];
                                    Dictionary<string, XmlSchemaElement> schemaChildren = GetPropertySchemas(currentSchemaElement);
                                    if (schemaChildren.Count == 1)
                                    {
                                        {
                                            XmlDocumentFragment innerFragment = fragment;
                                            WebServiceAssemblyTypeInfoWrapper innerWrapper = wrapper;
                                            object innerObject = item;
                                            KeyValuePair<string, XmlSchemaElement> kvp = schemaChildren.First();
                                            innerFragment.InnerXml = innerWrapper.CreateXmlFromObject(innerObject, kvp.Value);
                                        }
                                    }
                                    else
                                    {
                                        fragment.InnerXml = wrapper.CreateXmlFromObject(item, currentSchemaElement);
                                    }
                                }
                                else
                                {
                                    fragment.InnerXml = wrapper.CreateXmlFromObject(item, objType.Name);
                                }

                                if (keyNode != null)
                                {
                                    keyNode.AppendChild(fragment.FirstChild);
                                    theRoot.AppendChild(keyNode);
                                }
                                else
                                {
                                    theRoot.AppendChild(fragment.FirstChild);
                                }

                                count++;
                            }
                        }

                    }


                    return complexRootNode.OuterXml;
                }
                else if (ThisSchemaElementIsASequenceOfChoices(schemaElement) && !TypeHasItems())
                {
                    // We will do something special here for a two layer thing - it may not always be the case
                    // but seems to cover a few cases.
                    XmlDocument complexXml = new XmlDocument();
                    // Sequence-of-choices shape without the Items pair. Singular Item properties
                    // and any plural one with a parallel name array are all written into the
                    // middle element.
                    XmlNode complexRootNode = complexXml.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    complexXml.AppendChild(complexRootNode);

                    // perhaps there is a rogue property already defined
                    // (only happens for Choices, because we have already "taken" the properties from the object)
                    Dictionary<string, XmlSchemaElement> complexProperties = GetPropertySchemas(schemaElement);

                    if (complexProperties.Count == 1 && complexProperties.ContainsKey("ChoiceItems"))
                    {
                        schemaElement = complexProperties["ChoiceItems"];
                        complexProperties = GetPropertySchemas(schemaElement);
                    }

                    XmlNode choiceHoldingRoot = complexXml.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    complexRootNode.AppendChild(choiceHoldingRoot);


                    // plough through all the properties of this object in order to dump them out

                    foreach (PropertyInfo p in _dereferencedType.GetProperties())
                    {
                        // Properties starting with "Item" split two ways. Those not ending in "s"
                        // are single choice values. Those ending in "s" trigger the
                        // ItemsElementName/Items handling, which reads those two properties by
                        // name.
                        if (p.Name.StartsWith("Item"))
                        {
                            if (!p.Name.EndsWith("s"))
                            {
                                // Our choice object type stuff should use an untyped arg
                                object arg = null;
                                try
                                {
                                    arg = _dereferencedType.InvokeMember(p.Name, BindingFlags.GetProperty, null, o, null);
                                }
                                catch { }
                                if (null == arg)
                                    continue;
                                Type argType = arg.GetType();

                                XmlDocumentFragment fragment = complexXml.CreateDocumentFragment();
                                WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(argType);
                                wrapper.OutputSchemaSet = OutputSchemaSet;

                                // A singular item is placed by type annotation; otherwise it is
                                // written under its runtime type name.
                                XmlSchemaElement propertySchemaElement = ChooseSchemaElementFromTypeAnnotation(argType.Name, complexProperties);

                                if (null != propertySchemaElement)
                                {
                                    fragment.InnerXml = wrapper.CreateXmlFromObject(arg, propertySchemaElement);
                                }
                                else
                                {
                                    fragment.InnerXml = wrapper.CreateXmlFromObject(arg, argType.Name);
                                }

                                choiceHoldingRoot.AppendChild(fragment.FirstChild);
                            }
                            else
                            {
                                object itemNames = null; // enum type
                                try
                                {
                                    itemNames = _dereferencedType.InvokeMember("ItemsElementName", BindingFlags.GetProperty, null, o, null);
                                }
                                catch { }

                                object items = _dereferencedType.InvokeMember("Items", BindingFlags.GetProperty, null, o, null);
                                Array elementNames = null;
                                if (itemNames != null)
                                {
                                    elementNames = itemNames as Array;
                                }

                                if (items != null)
                                {
                                    Array itemArray = items as Array;
                                    XmlNode theRoot = choiceHoldingRoot;
                                    if (itemArray != null)
                                    {

                                        int count = 0;
                                        foreach (object item in itemArray)
                                        {
                                            XmlNode keyNode = null;
                                            Type objType = item.GetType();

                                            XmlDocumentFragment fragment = complexXml.CreateDocumentFragment();
                                            WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(objType);
                                            wrapper.OutputSchemaSet = OutputSchemaSet;

                                            string schemaElementName = null;
                                            if (elementNames != null)
                                            {
                                                object inames = elementNames.GetValue(count);
                                                if (inames != null)
                                                {
                                                    schemaElementName = inames.ToString();
                                                    keyNode = complexXml.CreateNode(XmlNodeType.Element, schemaElementName, "");
                                                }
                                            }

                                            if (schemaElementName != null && complexProperties.Keys.Contains(schemaElementName))
                                            {
                                                XmlSchemaElement currentSchemaElement = complexProperties[schemaElementName];
                                                Dictionary<string, XmlSchemaElement> schemaChildren = GetPropertySchemas(currentSchemaElement);
                                                if (schemaChildren.Count == 1)
                                                {
                                                    {
                                                        XmlDocumentFragment innerFragment = fragment;
                                                        WebServiceAssemblyTypeInfoWrapper innerWrapper = wrapper;
                                                        object innerObject = item;
                                                        KeyValuePair<string, XmlSchemaElement> kvp = schemaChildren.First();
                                                        innerFragment.InnerXml = innerWrapper.CreateXmlFromObject(innerObject, kvp.Value);
                                                    }
                                                }
                                                else
                                                {
                                                    fragment.InnerXml = wrapper.CreateXmlFromObject(item, currentSchemaElement);
                                                }
                                            }
                                            else
                                            {
                                                // When the name array gives no known element, a
                                                // child whose name plus "Type" equals the runtime
                                                // type name is tried. For example, an item of type
                                                // AddressType is written against child element
                                                // "Address".
                                                XmlSchemaElement propertySchemaElement = null;
                                                foreach (KeyValuePair<string, XmlSchemaElement> propertySchema in complexProperties)
                                                {

                                                    if (propertySchema.Value.Name + "Type" == objType.Name)
                                                    {
                                                        propertySchemaElement = propertySchema.Value;
                                                        break;
                                                    }

                                                }

                                                if (null != propertySchemaElement)
                                                {
                                                    fragment.InnerXml = wrapper.CreateXmlFromObject(item, propertySchemaElement);
                                                }
                                                else
                                                {
                                                    fragment.InnerXml = wrapper.CreateXmlFromObject(item, objType.Name);
                                                }

                                            }

                                            if (keyNode != null)
                                            {
                                                keyNode.AppendChild(fragment.FirstChild);
                                                theRoot.AppendChild(keyNode);
                                            }
                                            else
                                            {
                                                theRoot.AppendChild(fragment.FirstChild);
                                            }

                                            count++;
                                        }
                                    }

                                }
                            }
                        }
                    }

                    return complexRootNode.OuterXml;

                }
                else
                {
                    // General complex type: child elements are emitted in schema order from
                    // same-named properties, and attributes from same-named properties.
                    Dictionary<string, XmlSchemaElement> propertySchemas = GetPropertySchemas(schemaElement);

                    Dictionary<string, XmlSchemaAttribute> propertyAttributeSchemas = GetPropertySchemaAttributes(schemaElement);

                    // If the type has a property named like the schema element itself, for example
                    // element "Order" and property Order, that property's value replaces the
                    // object. The wrapper switches to the value's type, rebuilds its properties
                    // and serializes the value against the same element. A null value continues
                    // normally.
                    if (_dereferencedType.GetProperty(schemaElement.Name) != null)
                    {
                        // The property is the same name and is present, is this something special in a complex object?
                        // e.g. .net 3.0 style WCF serialization(ComplexTypes are named the same as their properties)

                        object[] parameters = new object[] { };
                        object theResult = _dereferencedType.InvokeMember(schemaElement.Name,
                                                                       BindingFlags.GetProperty,
                                                                        null,
                                                                        o,
                                                                        parameters);
                        if (theResult != null)
                        {
                            _dereferencedType = theResult.GetType();
                            BuildProperties();
                            return CreateXmlFromObject(theResult, schemaElement);

                        }
                    }

                    // plough through the elements of the schema in order to dump the matching properties out into xml
                    foreach (string propertyName in propertySchemas.Keys)
                    {
                        if (_dereferencedType.GetProperty(propertyName) != null)
                        {
                            XmlDocumentFragment documentFragment = complexObjDocument.CreateDocumentFragment();

                            object[] propParameters = new object[] { };
                            object propResult = _dereferencedType.InvokeMember(propertyName,
                                                                             BindingFlags.GetProperty,
                                                                              null,
                                                                              o,
                                                                              propParameters);
                            if (null != propResult)
                            {
                                // The property wrapper receives the schema set and its child
                                // element just before serializing, so its output is shaped by that
                                // element.
                                this._properties[propertyName].OutputSchemaSet = this.OutputSchemaSet;
                                this._properties[propertyName].OutputSchemaElement = propertySchemas[propertyName];
                                documentFragment.InnerXml = _properties[propertyName].CreateXmlFromObject(propResult);
                                nextLayerRootNode.AppendChild(documentFragment.FirstChild);
                            }
                        }
                        else if (ChoiceItemsRegex.IsMatch(propertyName))
                        {
                            // the choice items are held by this object itself
                            XmlDocumentFragment documentFragment = complexObjDocument.CreateDocumentFragment();
                            // A "ChoiceItems" or "ChoiceItemsN" child with no matching CLR
                            // property means the object itself carries the choice. The same object
                            // is serialized again against that child element, and the result is
                            // placed under the current root.
                            documentFragment.InnerXml = CreateXmlFromObject(o, propertySchemas[propertyName]);
                            nextLayerRootNode.AppendChild(documentFragment.FirstChild);
                        }
                    }

                    // .Net attributes are intrinsically linked to properties.  For now we will need to rely on
                    // specification by class member naming, but maybe in the fullness of time we could decorate
                    // this info into the type itself
                    foreach (string propertyAttributeName in propertyAttributeSchemas.Keys)
                    {
                        // Attributes come from properties with the same name as the attribute. The
                        // value is written with ToString, so a bool gives "True" and a DateTime
                        // follows the current culture rather than the schema's lexical form.
                        if (_dereferencedType.GetProperty(propertyAttributeName) != null)
                        {
                            object[] parameters = new object[] { };
                            object result = _dereferencedType.InvokeMember(propertyAttributeName,
                                                                           BindingFlags.GetProperty,
                                                                            null,
                                                                            o,
                                                                            parameters);

                            if (null != result && _properties.Keys.Contains(propertyAttributeName))
                            {
                                XmlAttribute theAttribute = complexObjDocument.CreateAttribute(propertyAttributeName);
                                theAttribute.Value = result.ToString();
                                nextLayerRootNode.Attributes.Append(theAttribute);
                            }
                        }
                    }

                    return nextLayerRootNode.OuterXml;

                }
            }

        }

        bool ThisSchemaElementIsASequenceOfXsAllElement(XmlSchemaElement schemaElement)
        {
            // True when the element's compiled type is complex with an xs:all particle. Unlike the
            // other shape tests, it reads ElementSchemaType directly and needs a non-null element.
            XmlSchemaComplexType complexType = schemaElement.ElementSchemaType as XmlSchemaComplexType;
            if (complexType != null && complexType.Particle is XmlSchemaAll)
                return true;

            return false;
        }

        // For some objects that have ElementNames/Items structures
        bool TypeHasItems()
        {
            // Both properties must exist. This is the paired-array form of a choice, where Items
            // holds the values and ItemsElementName holds which element each value belongs to.
            return _dereferencedType.GetProperty("ItemsElementName") != null && _dereferencedType.GetProperty("Items") != null;
        }

        // The only way to send in an incorrectly cased name...
        public string CreateXmlFromObject(object o, string objectName)
        {
            // Schema-free serialization: element names come from objectName and the CLR property
            // names, so the casing is whatever the caller passes.
            if (isXmlType())
                return SerializeXmlType(o, objectName);
            else if (isSimpleDeserializableType())
                return SerializeFromObject(o, objectName);
            else if (isEnum())
                return SerializeEnumTypeFromObject(o, objectName);

            // Each array item is written under the same objectName as the array itself. For
            // example, int[] {1, 2} with "Ids" gives <Ids><Ids>1</Ids><Ids>2</Ids></Ids>. Null
            // items are skipped.
            if (isArrayType())
            {
                XmlDocument arrayXmlDocument = new XmlDocument();
                XmlNode thisRootNode = arrayXmlDocument.CreateNode(XmlNodeType.Element, objectName, "");
                arrayXmlDocument.AppendChild(thisRootNode);

                foreach (Object objectInArray in (Array)o)
                {
                    if (null == objectInArray)
                        continue;

                    Type objectType = objectInArray.GetType();

                    XmlDocumentFragment documentFragment = arrayXmlDocument.CreateDocumentFragment();
                    WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(objectType);
                    wrapper.OutputSchemaSet = OutputSchemaSet;
                    documentFragment.InnerXml = wrapper.CreateXmlFromObject(objectInArray, objectName);
                    thisRootNode.AppendChild(documentFragment.FirstChild);
                }
                return thisRootNode.OuterXml;
            }
            else if (isGenericListType())
            {
                XmlDocument arrayXmlDocument = new XmlDocument();
                XmlNode thisRootNode = arrayXmlDocument.CreateNode(XmlNodeType.Element, objectName, "");
                arrayXmlDocument.AppendChild(thisRootNode);

                // As in the schema-driven overload, T comes from the base List<T>. Each element is
                // written under objectName.
                int count = (int)_dereferencedType.InvokeMember("Count", BindingFlags.GetProperty, null, o, new object[0]);

                // For now we assume that our element type is the Base Type of the Generic Type, but i could be wrong
                WebServiceAssemblyTypeInfoWrapper innerWrapper = new WebServiceAssemblyTypeInfoWrapper(_dereferencedType.BaseType.GetGenericArguments()[0]);
                innerWrapper.OutputSchemaSet = OutputSchemaSet;

                for (int i = 0; i < count; i++)
                {
                    XmlDocumentFragment innerFragment = arrayXmlDocument.CreateDocumentFragment();
                    object[] parameters = new object[] { i };
                    object result = _dereferencedType.InvokeMember("Item", BindingFlags.GetProperty, null, o, parameters);

                    innerFragment.InnerXml = innerWrapper.CreateXmlFromObject(result, objectName);
                    thisRootNode.AppendChild(innerFragment.FirstChild);
                }

                return thisRootNode.OuterXml;
            }
            else
            {
                XmlDocument complexObjDocument = new XmlDocument();
                XmlNode thisRootNode = complexObjDocument.CreateNode(XmlNodeType.Element, objectName, "");
                complexObjDocument.AppendChild(thisRootNode);

                // Walks every public property in GetProperties order, skipping the bool
                // "XSpecified" companions. An "X" property is still written whenever its value is
                // non-null, whatever its Specified flag says. Null values produce no element.
                for (int i = 0; i < _dereferencedType.GetProperties().Count(); i++)
                {
                    string propertyName = _dereferencedType.GetProperties()[i].Name;
                    // ignoring serializer convenience Specified properties
                    if (true == _booleanSpecifieds.Keys.Contains(propertyName))
                    {
                        // dont output bool<property>Specified properties
                        continue;
                    }

                    // for each property we make a document fragment containing xml of it
                    XmlDocumentFragment documentFragment = complexObjDocument.CreateDocumentFragment();
                    object[] parameters = new object[] { };
                    object result = _dereferencedType.InvokeMember(propertyName,
                                                                   BindingFlags.GetProperty,
                                                                   null,
                                                                   o,
                                                                   parameters);
                    if (null != result)
                    {
                        // Clearing the property wrapper's schema element makes it serialize
                        // without a schema, in step with this overload.
                        _properties[propertyName].OutputSchemaElement = null;
                        documentFragment.InnerXml = _properties[propertyName].CreateXmlFromObject(result);
                        thisRootNode.AppendChild(documentFragment.FirstChild);
                    }
                }
                return thisRootNode.OuterXml;
            }
        }

        // building
        public object CreateObjectOfType(XmlNode thisNode)
        {
            // This needs to be overrided according to the Schema.
            if (thisNode == null)
                return null;

            // The node name and the type name differ. Three recoveries follow: step into a
            // same-named child, step into a ChoiceItems child, or look for a better-matching
            // derived type.
            if (_dereferencedType.Name != thisNode.Name)
            {
                // For example, <order><Order>…</Order></order> with type Order: building starts
                // from the inner <Order>, and the input schema element moves to the declared child
                // element with that name, if there is one.
                if (thisNode.ChildNodes.Count == 1 && thisNode.FirstChild.Name == _dereferencedType.Name)
                {
                    // bde templates - thisNode contains typename as element w/o schemaelement..
                    // ..start at childelem, but keep type wrapper
                    _inputSchemaElement = GetChildElement(thisNode.FirstChild);
                    thisNode = thisNode.FirstChild;
                }
                else if (thisNode.ChildNodes.Count == 1 && (ChoiceItemsRegex.IsMatch(thisNode.FirstChild.Name) && ChoiceItemsRegex.IsMatch(_inputSchemaElement.Name)))
                {
                    thisNode = thisNode.FirstChild;
                }
                else
                {
                    // perhaps we can work out a better typename have a look through the Type->XMLSchema map
                    Type derivedType = GetDerivedType(thisNode);

                    if (derivedType == null && _inputSchemaElement != null && null != _inputSchemaElement.ElementSchemaType && !string.IsNullOrEmpty(_inputSchemaElement.ElementSchemaType.Name))
                    {
                        derivedType = GetDerivedType(_inputSchemaElement.ElementSchemaType.Name);
                    }

                    if (derivedType == null && _inputSchemaElement != null && null != _inputSchemaElement.ElementSchemaType && null != _inputSchemaElement.ElementSchemaType.QualifiedName)
                    {
                        derivedType = GetSimpleBuiltinType(_inputSchemaElement.ElementSchemaType.QualifiedName);
                    }

                    // Without this guard, a wrapper for Order[] could find Order. It would then
                    // swap the array type for its own element type and stop treating the node as
                    // an array.
                    if (_dereferencedType != null && derivedType != null && _dereferencedType.Name == derivedType.Name + "[]")
                    {
                        derivedType = null; // stops infinite loop issue!
                    }

                    if (null != derivedType)
                    {
                        // The switch is permanent for this wrapper. Properties are rebuilt from
                        // the new type, and the rest of the build uses it.
                        _dereferencedType = derivedType;
                        BuildProperties();
                    }
                }
            }
            // Nullable types are built from their underlying type
            Type nullableType = Nullable.GetUnderlyingType(_dereferencedType);
            if (null != nullableType)
            {
                WebServiceAssemblyTypeInfoWrapper wrapper = new WebServiceAssemblyTypeInfoWrapper(nullableType);
                object innerValue = wrapper.CreateObjectOfType(thisNode);
                return Activator.CreateInstance(_dereferencedType, innerValue);
            }


            // For XmlNode and XElement targets the node's first child is returned, so the content
            // is kept rather than the wrapper element. An XElement is produced by writing that
            // child into a new XDocument and taking its root.
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlNode"))
                return thisNode.FirstChild;
            else if (checkTypeFullNameIgnoringReferences("System.Xml.Linq.XElement"))
            {
                XDocument raw = new XDocument();
                using (var writer = raw.CreateWriter())
                {
                    thisNode.FirstChild.WriteTo(writer);
                }
                return raw.Root;
            }
            else if (isSimpleDeserializableType())
                return DeserializeFromNode(thisNode);
            else if (isEnum())
                return DeserializeEnumFromNode(thisNode);

            if (isArrayType())
            {
                int i = 0;

                Type elementType = _dereferencedType.GetElementType();

                // The array item schema comes from XmlUtilities, based on the input schema element
                // and the node.
                XmlSchemaElement schemaRootForArrayType = XmlUtilities.GetArrayElementSchemaElement(_inputSchemaElement, thisNode);

                // only one node in the array can exist as a single node - partially this helps but we really
                // need to handle the whole one or more cases embodied in schema generation
                bool thisSchemaElementIsAChoice = ThisSchemaElementIsAChoice(schemaRootForArrayType) && ChoiceItemsRegex.IsMatch("ChoiceItems");

                XmlNode nodeRoot = thisNode;
                if (thisSchemaElementIsAChoice)
                {
                    // For a choice array, the item nodes sit one level down, for example
                    // <Items><ChoiceItems><A/><B/></ChoiceItems></Items>, so iteration starts from
                    // the first child.
                    nodeRoot = nodeRoot.FirstChild;
                }

                XmlNode arrayRoot = null;
                // XmlUtilities gives the CLR type for each item and sets arrayRoot through the ref
                // argument. The array is sized from arrayRoot's child count, while items are read
                // from nodeRoot's children.
                Type typeInArray = XmlUtilities.MergeSchemaType(this._thisWebServiceAssembly, elementType, schemaRootForArrayType, thisNode, ref arrayRoot);


                XmlNode root = arrayRoot;
                WebServiceRuntimeTracer.Tracer.DebugTrace("Building Array", string.Format("{0}[{1}] from node ", typeInArray.Name, root.ChildNodes.Count));
                WebServiceRuntimeTracer.Tracer.DebugTrace("Array Root Node", root.OuterXml);
                Array arr = Array.CreateInstance(typeInArray, root.ChildNodes.Count);
                if (null != root)
                {
                    foreach (XmlNode theNode in nodeRoot.ChildNodes)
                    {
                        XmlNode thisObject = theNode;
                        WebServiceAssemblyTypeInfoWrapper innerWrapper = null;
                        XmlSchemaElement thisElemSchemaElement = null;
                        //Choice object
                        if (thisSchemaElementIsAChoice)
                        {
                            // For a choice, the choice member named like the node is selected. If
                            // that member's type is a single required sequence containing
                            // "<NodeName>Type", and the node's first child has that name, the item
                            // is built from the inner node and its schema. For example,
                            // <Address><AddressType>…</AddressType></Address> is built from
                            // <AddressType>.
                            foreach (XmlSchemaObject item in ((XmlSchemaChoice)((XmlSchemaComplexType)schemaRootForArrayType.ElementSchemaType).Particle).Items)
                            {
                                XmlSchemaElement elem = item as XmlSchemaElement;
                                if (elem != null && elem.Name == theNode.Name)
                                {
                                    thisElemSchemaElement = elem;
                                    XmlSchemaComplexType elemTheComplexType = thisElemSchemaElement.ElementSchemaType as XmlSchemaComplexType;
                                    if (elemTheComplexType == null)
                                        break;
                                    XmlSchemaSequence elemTypeParticleSequence = elemTheComplexType.Particle as XmlSchemaSequence;
                                    if (elemTypeParticleSequence == null)
                                        break;
                                    if (elemTypeParticleSequence.MinOccurs != 1 || elemTypeParticleSequence.MaxOccurs != 1)
                                        break;

                                    foreach (XmlSchemaObject thisNode2 in elemTypeParticleSequence.Items)
                                    {
                                        XmlSchemaElement elemTypeParticle = thisNode2 as XmlSchemaElement;
                                        if (elemTypeParticle != null
                                            && elemTypeParticle.Name == theNode.Name + "Type"
                                            && theNode.FirstChild != null
                                            && theNode.FirstChild.Name == theNode.Name + "Type")
                                        {
                                            thisElemSchemaElement = elemTypeParticle;
                                            thisObject = theNode.FirstChild;
                                            break;
                                        }

                                    }
                                    break;
                                }

                            }
                        }

                        // When no choice member applies, every item uses the array's item schema
                        // element.
                        if (thisElemSchemaElement == null)
                            thisElemSchemaElement = schemaRootForArrayType;
                        if (null == innerWrapper)
                        {
                            innerWrapper = new WebServiceAssemblyTypeInfoWrapper(typeInArray);
                        }
                        // Each item wrapper gets its schema element and the same assembly before
                        // building, so derived-type lookup and nested mappings work for it.
                        innerWrapper.InputSchemaElement = thisElemSchemaElement;
                        innerWrapper.WebServiceAssembly = this._thisWebServiceAssembly;
                        XmlNode serializeNode = thisObject;
                        // moved up a level in generic list types
                        if (serializeNode.ChildNodes.Count > 0
                            && serializeNode.FirstChild.Name == theNode.Name)// checks for GenericList types
                        {
                            WebServiceRuntimeTracer.Tracer.DebugTrace("Array Element Node", string.Format("skipped root, moved to the first child (name:'{0}')", theNode.Name));
                            serializeNode = serializeNode.FirstChild;
                        }

                        WebServiceRuntimeTracer.Tracer.DebugTrace("Array Element Node", serializeNode.OuterXml);

                        // i counts processed child nodes. It gives the array slot for each built
                        // item, in document order.
                        arr.SetValue(innerWrapper.CreateObjectOfType(serializeNode), i);
                        i++;
                    }
                }
                return arr;
            }
            else if (isGenericListType())
            {
                WebServiceRuntimeTracer.Tracer.DebugTrace("doing generic lists for the first time", thisNode.InnerXml);

                // List<T> subclass: an instance is created with its parameterless constructor.
                // Each child node is built with a wrapper for T and appended through the list's
                // Add method by reflection.
                object genericListInstance = Activator.CreateInstance(_dereferencedType);

                WebServiceAssemblyTypeInfoWrapper innerWrapper = null;

                foreach (Type eachType in _dereferencedType.BaseType.GetGenericArguments())
                {
                    // List<T> has one generic argument, so the loop leaves innerWrapper set for T.
                    // That wrapper is given neither a schema element nor an assembly.
                    innerWrapper = new WebServiceAssemblyTypeInfoWrapper(eachType);
                }

                foreach (XmlNode item in thisNode.ChildNodes)
                {
                    object arg = innerWrapper.CreateObjectOfType(item);
                    object[] parameters1 = new object[] { arg };
                    _dereferencedType.InvokeMember("Add", BindingFlags.InvokeMethod, null, genericListInstance, parameters1);
                }
                return genericListInstance;

            }
            else
            {
                // Complex type: an instance is created with its parameterless constructor and then
                // filled property by property. Activator throws MissingMethodException when the
                // type has none.
                object newinst = Activator.CreateInstance(_dereferencedType);

                // Simple-content type: the element's text, with its attributes left to the loop
                // below, is built into the Value property's type against the same schema element,
                // then assigned to Value.
                if (isComplexExtendedTypeWithSimpleContent())
                {
                    // i have matched the addressComplexType with a Custom complex type WITH simple extension (value+attribute)
                    XmlNode currentXmlNode = thisNode;

                    object propWrap = new WebServiceAssemblyTypeInfoWrapper(_properties["Value"].WrappedParameterType)
                    {
                        InputSchemaElement = _inputSchemaElement,
                        WebServiceAssembly = _thisWebServiceAssembly
                    }.CreateObjectOfType(currentXmlNode);
                    if (propWrap != null)
                    {
                        object[] parameters1 = new object[] { propWrap };
                        _dereferencedType.InvokeMember("Value",
                                                        BindingFlags.SetProperty,
                                                        null,
                                                        newinst,
                                                        parameters1);
                    }
                }


                // ItemN properties that cannot be built by name are resolved through these
                // mappings. They come from choices and abstract-type elements in the input schema.
                Dictionary<int, ItemMapping> mapping = getItemsMappings(_inputSchemaElement);

                // Recursively traverse our cached type properties, applying Xml data where necessary
                for (int i = 0; i < _dereferencedType.GetProperties().Count(); i++)
                {
                    string property = _dereferencedType.GetProperties()[i].Name;
                    // indexed properties were skipped in the constructor
                    if (!_properties.ContainsKey(property))
                        continue;
                    // RPC encoding support Boolean Specified properties are set from the presence of their property
                    if (true == _booleanSpecifieds.Keys.Contains(property))
                    {
                        string propertyToSearchFor = string.Format("{0}", _booleanSpecifieds[property]);

                        // Sets "XSpecified" to true when a child element or an attribute named X
                        // exists. For example, <Order><Amount>5</Amount></Order> sets
                        // AmountSpecified = true, and its absence sets it to false.
                        // SelectSingleNode with a bare name matches child elements only.
                        bool propertyToSearchForExists = (null != thisNode.SelectSingleNode(propertyToSearchFor)
                                                        || null != thisNode.Attributes[propertyToSearchFor]);

                        object[] parameters1 = new object[] { propertyToSearchForExists };

                        _dereferencedType.InvokeMember(property,
                                                       BindingFlags.SetProperty,
                                                       null,
                                                       newinst,
                                                       parameters1);
                        continue;
                    }


                    // The property wrapper builds the value from this node. A non-null result is
                    // assigned to the property.
                    object propertyFromXml = _properties[property].BuildObjectForPropertySet(thisNode);

                    if (null != propertyFromXml)
                    {
                        object[] parameters1 = new object[] { propertyFromXml };
                        try
                        {
                            _dereferencedType.InvokeMember(property,
                                                           BindingFlags.SetProperty,
                                                           null,
                                                           newinst,
                                                           parameters1);
                        }
                        catch (MissingMethodException mme1)
                        {
                            if (propertyFromXml.GetType().GetProperty("Value") != null)
                            {
                                object valueProperty = propertyFromXml.GetType().InvokeMember("Value",
                                                                BindingFlags.GetProperty,
                                                                null,
                                                                propertyFromXml,
                                                                null);
                                parameters1 = new object[] { valueProperty };
                                _dereferencedType.InvokeMember(property,
                                                               BindingFlags.SetProperty,
                                                               null,
                                                               newinst,
                                                               parameters1);
                            }
                            else
                            {
                                throw mme1;
                            }
                        }
                    }
                    else if (mapping.Count > 0 && ItemRegex.IsMatch(property))
                    {
                        int itemNumber = getItemNumber(property);

                        ItemMapping iut = null;
                        if (mapping.TryGetValue(itemNumber, out iut))
                        {
                            XmlSchemaElement choiceParticle = null;

                            XmlNode path = null;
                            // A mapping with a Path is searched for among the direct children by
                            // name, and nothing is built when no such child exists. An empty Path
                            // means the choice's nodes sit directly under this node.
                            if (!string.IsNullOrEmpty(iut.Path))
                            {
                                foreach (XmlNode childNode in thisNode.ChildNodes)
                                {
                                    if (childNode.Name == iut.Path)
                                    {
                                        path = childNode;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Path has obviously been pruned due to no MaxOccurs=1 on group
                                path = thisNode;
                            }

                            if (path != null)
                            {
                                XmlNode child = null;
                                // An element particle matches the child of the same name. A choice
                                // particle only looks at the path node's first child and picks the
                                // choice member whose name equals it.
                                if (iut.Particle is XmlSchemaElement)
                                {
                                    choiceParticle = (XmlSchemaElement)iut.Particle;
                                    foreach (XmlNode childNode in path.ChildNodes)
                                    {
                                        if (childNode.Name == choiceParticle.Name)
                                        {
                                            child = childNode;
                                            break;
                                        }
                                    }
                                }
                                else if (iut.Particle is XmlSchemaChoice)
                                {

                                    XmlSchemaChoice choiceA = (XmlSchemaChoice)iut.Particle;
                                    if (choiceA != null)
                                    {
                                        XmlNode nextNode = path.FirstChild;
                                        if (nextNode != null)
                                        {
                                            foreach (XmlSchemaObject currItem in choiceA.Items)
                                            {
                                                XmlSchemaElement currElem = currItem as XmlSchemaElement;
                                                if (currElem != null && currElem.Name == nextNode.Name)
                                                {
                                                    choiceParticle = currElem;
                                                    child = nextNode;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (child != null)
                                {
                                    // When the chosen element is itself a choice type, the actual
                                    // value is one level further down, under its first child.
                                    if (ThisSchemaElementIsAChoice(choiceParticle))
                                    {
                                        child = child.FirstChild;
                                    }

                                    // The property's own CLR type is built from the child node,
                                    // with the chosen particle as its schema element. A null
                                    // result leaves the property unset.
                                    object arg = new WebServiceAssemblyTypeInfoWrapper(_properties[property].WrappedParameterType)
                                    {
                                        InputSchemaElement = choiceParticle,
                                        WebServiceAssembly = this._thisWebServiceAssembly
                                    }.CreateObjectOfType(child);
                                    if (arg != null)
                                    {
                                        object[] parameters1 = new object[] { arg };
                                        _dereferencedType.InvokeMember(property,
                                                                       BindingFlags.SetProperty,
                                                                       null,
                                                                       newinst,
                                                                       parameters1);
                                    }
                                }

                            }



                        }


                    }
                    else
                    {
                        // Last resort for properties whose names start with "Value": when the
                        // element holds only one text node, the raw text is passed to the setter
                        // as a string.
                        if (thisNode is XmlElement && property.StartsWith("Value"))
                        {
                            if (!string.IsNullOrEmpty(thisNode.InnerText) && thisNode.ChildNodes != null && thisNode.ChildNodes.Count == 1 && thisNode.ChildNodes[0].NodeType == XmlNodeType.Text)
                            {
                                object[] parameters1 = new object[] { thisNode.InnerText };

                                if (_dereferencedType.GetProperty(property) != null)
                                {
                                    _dereferencedType.InvokeMember(property,
                                                                   BindingFlags.SetProperty,
                                                                   null,
                                                                   newinst,
                                                                   parameters1);
                                }
                            }
                        }
                    }
                }
                return newinst;
            }
        }

        /// <summary>
        /// Reads the digits after "Item". For example, "Item3" gives 3, and plain "Item" gives
        /// empty digits, treated as 0.
        /// </summary>
        int getItemNumber(string pName)
        {
            // element mapping on choices found...
            string num = ItemRegex.Match(pName).Groups[1].Value;
            // a plain "Item" is the first one
            if (string.IsNullOrEmpty(num))
            {
                num = "0";
            }
            return int.Parse(num);
        }

        /// <summary>
        /// Matches "ChoiceItems" and "ChoiceItems" followed by digits, such as "ChoiceItems2". The
        /// anchors reject longer names.
        /// </summary>
        private static Regex ChoiceItemsRegex = new Regex(@"^ChoiceItems([\d]*)$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches "Item" and "Item" followed by digits, such as "Item1", but not "Items" or
        /// "ItemsElementName".
        /// </summary>
        private static Regex ItemRegex = new Regex(@"^Item([\d]*)$", RegexOptions.Compiled | RegexOptions.Singleline);

        // Instance Member, because we keep in-scope types here for things like subtypes
        Dictionary<int, ItemMapping> getItemsMappings(XmlSchemaElement _inputSchemaElement)
        {
            // The parameter hides the field of the same name. The result is keyed 0, 1, 2… in the
            // order found in the compiled content sequence, so null or non-sequence content gives
            // no mappings. Example: sequence [Name, ChoiceItems(choice A|B), choice C|D] gives 0 →
            // {choice A|B, "ChoiceItems"} and 1 → {choice C|D, ""}.
            Dictionary<int, ItemMapping> iut = new Dictionary<int, ItemMapping>();

            if (_inputSchemaElement == null)
                return iut;

            // Create quick lookup of property names
            List<string> properties = new List<string>();
            for (int i = 0; i < _dereferencedType.GetProperties().Count(); i++)
            {
                string property = _dereferencedType.GetProperties()[i].Name;
                properties.Add(property);
            }

            // We only really need to look up Element mappings
            XmlSchemaComplexType complexType = _inputSchemaElement.ElementSchemaType as XmlSchemaComplexType;
            if (complexType != null)
            {
                // ContentTypeParticle is the compiled content, so inherited content is included,
                // and this only works on a compiled schema.
                XmlSchemaParticle currentParticle = complexType.ContentTypeParticle;
                if (currentParticle is XmlSchemaSequence)
                {
                    foreach (XmlSchemaObject item in (currentParticle as XmlSchemaSequence).Items)
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaElement element = (XmlSchemaElement)item;
                            // Is this a choice element?
                            if (ChoiceItemsRegex.IsMatch(element.Name))
                            {
                                XmlSchemaComplexType childType = element.ElementSchemaType as XmlSchemaComplexType;
                                if (childType != null)
                                {
                                    XmlSchemaChoice choice = childType.ContentTypeParticle as XmlSchemaChoice;
                                    // Only a non-repeating choice is mapped; a repeating choice
                                    // gets no ItemN entry here.
                                    if (choice != null && choice.MaxOccurs == 1)
                                    {
                                        // We can treat this case specially as an element nodes
                                        iut[iut.Count] = new ItemMapping() { Particle = choice, Path = element.Name };
                                    }
                                }
                            }
                            else
                            {
                                XmlSchemaComplexType childType = element.ElementSchemaType as XmlSchemaComplexType;
                                if (childType != null)
                                {
                                    // An element counts as subtype-generated when its complex
                                    // type, or that type's direct base, is abstract. It is mapped
                                    // only when no property carries its name, since a named
                                    // property is set by name.
                                    bool isAbstract = childType.IsAbstract;
                                    if (!isAbstract)
                                    {
                                        XmlSchemaComplexType baseType = childType.BaseXmlSchemaType as XmlSchemaComplexType;
                                        if (baseType != null)
                                        {
                                            isAbstract = baseType.IsAbstract;
                                        }
                                    }

                                    if (isAbstract && !properties.Contains(element.Name))
                                    {
                                        // this would be a subtype generated type, add it when it doesn't exist as a
                                        // property
                                        iut[iut.Count] = new ItemMapping() { Particle = element, Path = string.Empty };
                                    }
                                }
                            }
                        }
                        else if (item is XmlSchemaChoice)
                        {
                            // A choice written inline in the sequence has no wrapper element, so
                            // its path is empty and its nodes are looked for among the current
                            // node's direct children.
                            XmlSchemaChoice choice = (XmlSchemaChoice)item;
                            // We will always have to treat this case specially as an element nodes are not laid out
                            iut[iut.Count] = new ItemMapping() { Particle = choice, Path = string.Empty };
                        }
                    }
                }
            }
            return iut;
        }

        void BuildProperties()
        {
            // Rebuilds the property wrappers from the current _dereferencedType after the type has
            // been switched. Indexers are left out and Specified pairs recorded, as in the
            // constructor. Entries in _booleanSpecifieds are added or overwritten, never removed.
            _properties = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            foreach (PropertyInfo p in _dereferencedType.GetProperties())
            {
                // accept standard properties but not indexed ones(e.g. this[int i])
                if (p.GetIndexParameters().Length == 0)
                {
                    _properties.Add(p.Name, new WebServiceAssemblyPropertyInfoWrapper(p));
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it contains index parameters", p.Name);
                }
            }

            // nominate any Boolean wrappers for OPTIONAL properties
            foreach (string name in _properties.Keys)
            {
                string specifiedName = name + "Specified";

                if (_properties.Keys.Contains(specifiedName))
                {
                    if (_properties[specifiedName].WrappedParameterType == typeof(bool))
                    {
                        _booleanSpecifieds[specifiedName] = name;
                    }
                }
            }
            // pass the current schema element and assembly on to the new properties
            InputSchemaElement = _inputSchemaElement;
            WebServiceAssembly = _thisWebServiceAssembly;
        }

        Type GetSimpleBuiltinType(XmlQualifiedName qualifiedName)
        {
            // Only names in the XML Schema namespace are mapped; any other namespace gives null,
            // so the caller keeps its current type.
            if (qualifiedName.Namespace == "http://www.w3.org/2001/XMLSchema")
            {
                switch (qualifiedName.Name)
                {
                    case "anyType":
                        return Type.GetType("System.Object");
                    case "anyURI":
                        return Type.GetType("System.Uri");
                    case "boolean":
                        return Type.GetType("System.Boolean");
                    case "byte":
                        // xs:byte is signed in XML Schema, so it maps to SByte, while unsignedByte
                        // maps to Byte.
                        return Type.GetType("System.SByte");
                    case "date":
                        // xs:date is kept as a string, not a DateTime.
                        return Type.GetType("System.String");
                    case "dateTime":
                        return Type.GetType("System.DateTime");
                    case "decimal":
                        return Type.GetType("System.Decimal");
                    case "double":
                        return Type.GetType("System.Double");
                    case "duration":
                        return Type.GetType("System.TimeSpan");
                    case "float":
                        return Type.GetType("System.Single");
                    case "int":
                        return Type.GetType("System.Int32");
                    case "integer":
                        // xs:integer and its restricted forms (positive, negative and so on) all
                        // map to Int64.
                        return Type.GetType("System.Int64");
                    case "long":
                        return Type.GetType("System.Int64");
                    case "negativeInteger":
                        return Type.GetType("System.Int64");
                    case "nonNegativeInteger":
                        return Type.GetType("System.Int64");
                    case "nonPositiveInteger":
                        return Type.GetType("System.Int64");
                    case "positiveInteger":
                        return Type.GetType("System.Int64");
                    case "short":
                        return Type.GetType("System.Int16");
                    case "unsignedLong":
                        return Type.GetType("System.UInt64");
                    case "unsignedInt":
                        return Type.GetType("System.UInt32");
                    case "unsignedShort":
                        return Type.GetType("System.UInt16");
                    case "unsignedByte":
                        return Type.GetType("System.Byte");
                    case "string":
                        return Type.GetType("System.String");
                    case "Byte":
                        return Type.GetType("System.SByte");
                    case "base64Binary":
                        return Type.GetType("System.Byte[]");
                    case "QName":
                        return typeof(XmlQualifiedName);
                    default:


                        // Any other built-in name in the XML Schema namespace, such as token or
                        // NCName, is treated as a string.
                        return Type.GetType("System.String");
                }
            }
            return null;
        }

        Type GetDerivedType(XmlNode thisNode)
        {
            // Uses the node's element name as the type name to search for.
            return this.GetDerivedType(thisNode.Name);

        }

        /// <summary>
        /// Scans the assembly's non-abstract types named typeName, typeName + "Type" or typeName +
        /// "ItemType". A candidate is accepted when it or any of its base types has the same simple
        /// name as the current type, or when the current type is an array of it. The first accepted
        /// type in GetTypes order is returned, and null means none matched.
        /// </summary>
        Type GetDerivedType(string typeName)
        {
            // iterate through the current assembly looking for types that have a basetype of inputtype.Name
            foreach (Type type in _thisWebServiceAssembly.GetTypes())
            {
                if (type.IsAbstract)
                    continue;

                if (type.Name == typeName || type.Name == typeName + "Type" || type.Name == typeName + "ItemType") // some derived types will have "Type" suffix, e.g. Q01987352207079239613ArrayTypeType
                {
                    // now i want to check this type is really based on our prototype deserialized type...
                    Type typeToTest = type;
                    while (typeToTest != null)
                    {
                        // Only simple names are compared, so same-named types in different
                        // namespaces count as related.
                        if (typeToTest.Name == _dereferencedType.Name || ((typeToTest.Name + "[]") == _dereferencedType.Name))
                        {
                            return type;
                        }

                        // type loop
                        typeToTest = typeToTest.BaseType;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the first candidate element whose complex type has a documentation annotation
        /// whose first markup node's text equals typeName. For example,
        /// &lt;documentation&gt;Car&lt;/documentation&gt; matches CLR type Car. Candidates are
        /// checked in dictionary order, and null means no annotation matched.
        /// </summary>
        XmlSchemaElement ChooseSchemaElementFromTypeAnnotation(string typeName, Dictionary<string, XmlSchemaElement> schemaElements)
        {
            // It would be nice at this point to consider an annotation on the complexType that will assist us in determining
            // what type we want to pick

            foreach (KeyValuePair<string, XmlSchemaElement> kvp in schemaElements)
            {
                XmlSchemaElement xmlSchemaElement = kvp.Value;

                XmlSchemaComplexType complexType = GetElementSchemaType(xmlSchemaElement) as XmlSchemaComplexType;
                if (null != complexType)
                {
                    // the type factored annotation should come from an outside generation process such as the WS import process
                    XmlSchemaAnnotation annotations = complexType.Annotation;
                    if (null != annotations)
                    {
                        foreach (XmlSchemaObject annotation in annotations.Items)
                        {

                            if (annotation is XmlSchemaDocumentation)
                            {
                                if (((XmlSchemaDocumentation)annotation).Markup[0].InnerText == typeName)
                                {
                                    return xmlSchemaElement;
                                }
                            }

                        }
                    }
                }


            }

            return null;
        }

        /// <summary>
        /// Finds the child element of the input schema element whose name equals the node's name.
        /// It searches the declared sequence, choice or all. The input schema element itself is
        /// returned when nothing matches, and null when no input element is set.
        /// </summary>
        XmlSchemaElement GetChildElement(XmlNode xmlNode)
        {

            XmlSchemaType thisSchemaElementType = GetElementSchemaType(_inputSchemaElement);

            if (thisSchemaElementType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = (XmlSchemaComplexType)thisSchemaElementType;
                XmlSchemaGroupBase thisGroupBase = complexType.Particle as XmlSchemaGroupBase;
                if (thisGroupBase != null)
                {
                    foreach (XmlSchemaObject item in thisGroupBase.Items)
                    {
                        if (item is XmlSchemaElement && (item as XmlSchemaElement).Name == xmlNode.Name)
                            return item as XmlSchemaElement;
                    }
                }
            }
            return _inputSchemaElement;
        }

    }
}
