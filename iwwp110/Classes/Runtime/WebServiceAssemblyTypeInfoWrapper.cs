/*
 * Converts between objects of types from a web service proxy assembly and XML text, using an
 * XmlSchemaElement as a guide when one is supplied. The constructor reflects over one type, strips
 * a by-reference '&' from it, wraps each non-indexed property and records which boolean
 * XxxSpecified property guards which property Xxx. CreateXmlFromObject sorts the type into a
 * category (DOM node, simple value, enum, array, List<T>-derived, choice, sequence of choices,
 * plain complex type) and builds an element string, creating a new wrapper for each child value
 * and recursing. CreateObjectOfType works the other way: from an XmlNode it may first replace the
 * working type with a derived type found in the assembly, then fills arrays, lists, choice Items
 * and ordinary properties. The input schema element, output schema set and assembly are pushed
 * down to every property wrapper by their setters, so they need to be set before the recursive
 * calls that rely on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Security;
using Tool.ConversionHelpers;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// An instance keeps mutable state: CreateObjectOfType and the plain complex branch of
    /// CreateXmlFromObject can replace _dereferencedType and rebuild _properties, so later calls on
    /// the same instance see the replaced type rather than the one given to the constructor.
    /// </summary>
    class WebServiceAssemblyTypeInfoWrapper
    {
        /// <summary>
        /// The type exactly as passed in, which may be a by-reference type whose FullName ends in
        /// '&amp;'; the constructor uses it only to work out _dereferencedType.
        /// </summary>
        private System.Type _type;
        /// <summary>
        /// The type that every classification check, reflection lookup and InvokeMember call uses.
        /// It starts as the non-reference form of _type, and it is reassigned to a derived or
        /// runtime type in CreateObjectOfType and in the complex branch of CreateXmlFromObject.
        /// </summary>
        private System.Type _dereferencedType;
        // used instead of reflection wherever possible
        private Dictionary<string, WebServiceAssemblyPropertyInfoWrapper> _properties;
        /// <summary>
        /// Keyed by the name of the Specified property, with the property it guards as the value;
        /// for example, Count plus a bool CountSpecified gives the entry CountSpecified -&gt;
        /// Count. BuildProperties adds entries to this dictionary without clearing it, so entries
        /// from an earlier working type stay in it.
        /// </summary>
        private Dictionary<string, string> _booleanSpecifieds;
        /// <summary>
        /// Null means no schema guidance: getItemsMappings then returns no mappings and
        /// isComplexExtendedTypeWithSimpleContent returns false. It is set through
        /// InputSchemaElement and is also replaced inside CreateObjectOfType when that method steps
        /// into a child node.
        /// </summary>
        private XmlSchemaElement _inputSchemaElement;

        /// <summary>
        /// GetDerivedType and FindCLRTypeForElement search this assembly by type name; the
        /// constructor sets it to the wrapped type's own assembly.
        /// </summary>
        private System.Reflection.Assembly _thisWebServiceAssembly;

        // this means more when deserializing as the schemas can be merged into
        // a single instance - but we want that either way for performance
        private XmlSchemaSet _outputSchemaSet;
        /// <summary>
        /// FindTypeByName and the extension branch of GetPropertySchemas enumerate this set, so
        /// those paths throw NullReferenceException when it has not been set.
        /// </summary>
        public XmlSchemaSet OutputSchemaSet
        {
            get
            {
                return _outputSchemaSet;
            }
            set
            {
                _outputSchemaSet = value;
                // The set is compiled before it is used because post-compilation properties such
                // as ElementSchemaType, ContentTypeParticle and AttributeUses, which the schema
                // helpers below read, are only filled in by Compile.
                if ((_outputSchemaSet != null) && (!_outputSchemaSet.IsCompiled))
                {
                    _outputSchemaSet.Compile();
                }

                // The same set reference goes to each property wrapper, so nested property
                // serialization resolves types against the same compiled schemas.
                foreach (WebServiceAssemblyPropertyInfoWrapper thisProperty in _properties.Values)
                {
                    thisProperty.OutputSchemaSet = value;
                }
            }
        }
        
        public System.Reflection.Assembly WebServiceAssembly
        {
            get
            {
                return _thisWebServiceAssembly;
            }
            set
            {
                // Setting the assembly also sets it on every current property wrapper.
                // BuildProperties relies on this to pass the assembly on to the wrappers it
                // creates again.
                _thisWebServiceAssembly = value;
                // i know i want this to pick up the web service assembly 
                // wherever possible, and recurse all children
                foreach (KeyValuePair<string, WebServiceAssemblyPropertyInfoWrapper> k in _properties)
                {
                    k.Value.WebServiceAssembly = value;
                }
            }
        }

        /// <summary>
        /// The wrapper starts with no input schema element and with its assembly set to the type's
        /// own assembly; callers that deserialize set InputSchemaElement and WebServiceAssembly
        /// afterwards.
        /// </summary>
        public WebServiceAssemblyTypeInfoWrapper(System.Type t)
        {
            _inputSchemaElement = null;
            _type = t;
            string name = _type.FullName;
            _booleanSpecifieds = new Dictionary<string, string>();
            _thisWebServiceAssembly = t.Assembly;
            // A by-reference type (for example a ref or out parameter type) has a FullName ending
            // in '&'. Its assembly-qualified name is stripped of that character and resolved again
            // with Type.GetType. If that lookup returns null, the GetProperties call below throws.
            if (name.Last<char>() == '&')
            {
                _dereferencedType = System.Type.GetType(DereferenceAssemblyQualifiedName(_type.AssemblyQualifiedName));
            }
            else
            {
                _dereferencedType = _type;
            }
            // populate the properties
            _properties = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            // Indexers are skipped because reading them needs arguments, which the parameterless
            // InvokeMember calls elsewhere never supply. CreateObjectOfType later checks
            // _properties.ContainsKey to skip them.
            foreach (System.Reflection.PropertyInfo prop in _dereferencedType.GetProperties())
            {
                // need this for some stupid abstract types
                if (prop.GetIndexParameters().Length == 0)
                {
                    _properties.Add(prop.Name, new WebServiceAssemblyPropertyInfoWrapper(prop));
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it contains index parameters", prop.Name);
                }
            }
            // find the Specified properties and add to the booleanSpecifieds wrapper
            foreach (string k in _properties.Keys)
            {
                // Only a Specified partner of type bool counts. For example, Size with a string
                // SizeSpecified is not recorded, so SizeSpecified is then serialized like an
                // ordinary property.
                string specified = k + "Specified";
                if (_properties.Keys.Contains(specified) && (_properties[specified].WrappedParameterType == typeof(bool)))
                {
                    _booleanSpecifieds[specified] = k;
                }
            }
        }

        /// <summary>
        /// Only the first comma-separated segment, which holds the type name, is changed. For
        /// example, "A.B&amp;, Lib" becomes "A.B, Lib"; the assembly part is joined back unchanged.
        /// </summary>
        private string DereferenceAssemblyQualifiedName(string assemblyQualifiedName)
        {
            string[] firstSplit = assemblyQualifiedName.Split(',');
            string derefString = firstSplit[0];
            if (derefString.Last<char>() == '&')
            {
                derefString = derefString.TrimEnd('&');
            }
            firstSplit[0] = derefString;
            return String.Join(",", firstSplit);
        }

        // xml checkers
        private bool checkTypeFullNameIgnoringReferences(string checkName)
        {
            // The comparison uses the dereferenced type, so a by-reference string parameter still
            // matches "System.String" in the checks below.
            return (_dereferencedType.FullName == checkName);
        }

        // this says that we have a complex type that is an extension of a simple base type
        // the example in the case was a Property that extended double with additional
        // info (like a detailed unit of measure) - and this needs to be picked up in
        // serialization and deserialization
        private bool isComplexExtendedTypeWithSimpleContent()
        {
            // Returns true only when a schema element is present, its compiled type is a complex
            // type with simpleContent, and the CLR type has a property named Value. An example is
            // an element holding a double with a unit attribute, mapped to a class with Value and
            // a unit property.
            if (_inputSchemaElement != null)
            {
                if ((_inputSchemaElement.ElementSchemaType is XmlSchemaComplexType) && (((_inputSchemaElement.ElementSchemaType as XmlSchemaComplexType).ContentModel) is XmlSchemaSimpleContent) && (_properties.ContainsKey("Value")))
                {
                    return true;
                }
            }
            return false;
        }

        private bool isArrayType()
        {
            // Every T[] has System.Array as its base type, so this holds for every
            // single-dimensional or multi-dimensional array type and for no other type.
            if ((_dereferencedType.BaseType != null) && (_dereferencedType.BaseType.Name == "Array"))
            {
                return true;
            }
            return false;
        }

        private bool isGenericListType()
        {
            // Only types that derive directly from List<T> pass. List<int> itself has Object as
            // its base type and is not treated as a list; a class Codes : List<int> is.
            if ((_dereferencedType.BaseType != null) && (_dereferencedType.BaseType.IsGenericType) && (_dereferencedType.BaseType.Name == "List`1"))
            {
                return true;
            }
            return false;
        }
        private bool isXmlType()
        {
            // These four DOM node types are written out as their raw markup. XElement is not in
            // this list; CreateObjectOfType handles it separately on the reading side.
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlNode") ||
                checkTypeFullNameIgnoringReferences("System.Xml.XmlElement") ||
                checkTypeFullNameIgnoringReferences("System.Xml.XmlAttribute") ||
                checkTypeFullNameIgnoringReferences("System.Xml.XmlText"))
            {
                return true;
            }
            return false;
        }

       private bool isSimpleDeserializableType()
        {
            // The types listed here, together with every CLR primitive (bool, the integer types,
            // char, double, single and the native-int types), are read and written as element text
            // by DeserializeFromNode and SerializeFromObject.
            if (_dereferencedType.IsPrimitive ||
                checkTypeFullNameIgnoringReferences("System.Decimal") ||
                checkTypeFullNameIgnoringReferences("System.String") ||
                checkTypeFullNameIgnoringReferences("System.DateTime") ||
                checkTypeFullNameIgnoringReferences("System.Guid") ||
                checkTypeFullNameIgnoringReferences("System.Byte[]")
                )
            {
                return true;
            }
            return false;
        }

        private bool isEnum()
        {
            return _dereferencedType.IsEnum;
        }

        // xml builders
        private object DeserializeFromNode(XmlNode n)
        {
            // The node is read with an XmlNodeReader positioned on its content, and the text is
            // converted to the working type by ReadElementContentAs. Guid is not converted that
            // way: its string content is passed to the Guid constructor instead.
            object o = null;
            // parse from string
            try
            {
                XmlNodeReader reader = new XmlNodeReader(n);
                reader.MoveToContent();
                if (_dereferencedType != typeof(Guid))
                {
                    o = reader.ReadElementContentAs(_dereferencedType, null);
                    
                    // special handling for CDATA section types
                    if (o is string && n.InnerXml.Contains("<![CDATA"))
                    {
                        // wrap n.InnerXml in a ROOT node so that it can be loaded as a document
                        try
                        {
                            XmlDocument xdoc = new XmlDocument();
                            xdoc.LoadXml("<ROOT>" + n.InnerXml + "</ROOT>");
                            string s = "";
                            foreach (XmlNode node in xdoc.DocumentElement.ChildNodes)
                            {
                                if (node.NodeType == XmlNodeType.CDATA)
                                {
                                    s += node.OuterXml;
                                }
                                else
                                {
                                    s += node.Value;
                                }
                            }
                            o = s;

                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    o = new Guid(reader.ReadElementContentAsString());
                }
            }
            catch (Exception ex)
            {
                // Any conversion failure is rethrown with the node name, target type name and node
                // text, and the original exception is kept as the inner exception.
                throw new Exception(String.Format("{0} (of type {1}) cannot be built from value '{2}'.", n.Name, _dereferencedType.Name, n.InnerText), ex);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} (of type {1}) from {2} '{3}'.", o, _dereferencedType.Name, n.Name, n.InnerText);
            WebServiceRuntimeTracer.Tracer.DebugTrace("built object from Xml:", sb.ToString());
            return o;
        }

        /// <summary>
        /// Builds an array whose element type comes from MergeSchemaType. It makes one slot per
        /// child node and deserializes each child with a new wrapper. Each wrapper gets either the
        /// matching choice alternative or the item schema element from
        /// GetArrayElementSchemaElement.
        /// </summary>
        private object DeserializeArrayFromNode(XmlNode thisNode)
        {
            // should probably guard against not having an input schema element
            int retCount = 0;
            Type thisClrType = _dereferencedType.GetElementType();
            XmlSchemaElement thisSchemaElement = XmlUtilities.GetArrayElementSchemaElement(_inputSchemaElement, thisNode);

            bool thisSchemaElementIsAChoice = ThisSchemaElementIsAChoice(thisSchemaElement) && ChoiceItemsRegex.IsMatch("ChoiceItems");
            XmlNode WorkChoiceNode = thisNode;
            // For a choice the items sit one level lower. With <list><wrap><a/><b/></wrap></list>,
            // the children of wrap (a and b) are the items rather than wrap itself.
            if (thisSchemaElementIsAChoice) WorkChoiceNode = WorkChoiceNode.FirstChild;

            XmlNode xmlRoot = null;

            // The item type from the CLR type, the schema element and the node is used for every
            // slot, so each deserialized item has to be assignable to it or SetValue throws
            // InvalidCastException.
            Type MergedType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly, thisClrType, thisSchemaElement, thisNode, out xmlRoot);

            XmlNode workNode = xmlRoot;

            WebServiceRuntimeTracer.Tracer.DebugTrace("Building Array",
                String.Format("{0}[{1}] from node ", MergedType.Name, workNode.ChildNodes.Count));

            WebServiceRuntimeTracer.Tracer.DebugTrace("Array Root Node", workNode.OuterXml);

            // (unfortunately) requires a bycopy call so we know the size
            Array arrayRet = Array.CreateInstance(MergedType, WorkChoiceNode.ChildNodes.Count);
            
            if (workNode != null)
            {
                foreach (XmlNode o in WorkChoiceNode.ChildNodes)
                {
                    XmlNode RetNode = o;
                    WebServiceAssemblyTypeInfoWrapper repropertyinfo = null;
                    XmlSchemaElement arraySchema = null;

                    // Are we working with a Schema type so that we can intelligently handle a choice string
                    if (thisSchemaElementIsAChoice)
                    {
                        // For a choice, the alternative whose name equals the child's local name
                        // supplies that item's schema element; the first match ends the search.
                        foreach (XmlSchemaObject objSchemaItem in ((XmlSchemaChoice)(((XmlSchemaComplexType)thisSchemaElement.ElementSchemaType).Particle)).Items)
                        {
                            XmlSchemaElement choiceElement = objSchemaItem as XmlSchemaElement;

                            if (choiceElement != null && choiceElement.Name == RetNode.LocalName)
                            {
                                arraySchema = choiceElement;

                                // A matched alternative whose type is not complex, or whose
                                // particle is not a sequence occurring exactly once, stays as the
                                // item schema without any deeper step.
                                XmlSchemaComplexType choice1 = arraySchema.ElementSchemaType as XmlSchemaComplexType;
                                if (choice1 == null) break;

                                XmlSchemaSequence sequence = choice1.Particle as XmlSchemaSequence;
                                if (sequence == null || sequence.MinOccurs != 1 || sequence.MaxOccurs != 1) break;

                                foreach (XmlSchemaObject objSeqItem in sequence.Items)
                                {
                                    XmlSchemaElement thisElement = objSeqItem as XmlSchemaElement;

                                    // A further level is entered only when the sequence holds an
                                    // element named child name + "Type" and the node's first child
                                    // has that same name. For example,
                                    // <Car><CarType>…</CarType></Car> is read from <CarType> using
                                    // the CarType schema element.
                                    if (thisElement != null && thisElement.Name == RetNode.LocalName + "Type" && RetNode.FirstChild != null && RetNode.FirstChild.LocalName == RetNode.LocalName + "Type")
                                    {
                                        arraySchema = thisElement; // some cases, this is not the final schema type
                                        RetNode = RetNode.FirstChild; // and there is another level of nodes to follow
                                        break;
                                    }
                                }

                                break;
                            }
                        }
                    }

                    if (arraySchema == null)
                    {
                        // Without a matching choice alternative, each item uses the item schema
                        // element found for the whole array.
                        arraySchema = thisSchemaElement;
                    }

                    // must account for multiple ITEMs there...according the the XmlArrayItem attribute
                    // which it is not possible to add in the man time
                    repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(MergedType);
                    repropertyinfo.InputSchemaElement = arraySchema;
                    repropertyinfo.WebServiceAssembly = _thisWebServiceAssembly;

                    XmlNode sendToDeSerializeNode = RetNode;
                    // special case for strong word - wse does this weirdly so that we end up with the wrapper
                    // property inside the element xml node - need to skip into that node then try deserializing again
                    if (sendToDeSerializeNode.ChildNodes.Count > 0 && string.Compare(sendToDeSerializeNode.FirstChild.LocalName, o.LocalName, true) == 0)
                    {
                        WebServiceRuntimeTracer.Tracer.DebugTrace("Array Element Node", string.Format(@"skipped root, moved to the first child (name:'{0}')", o.LocalName));
                        sendToDeSerializeNode = sendToDeSerializeNode.FirstChild;
                    }
                    
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Array Element Node", sendToDeSerializeNode.OuterXml);

                    // retCount follows the foreach position, so slot i holds the i-th child node.
                    arrayRet.SetValue(repropertyinfo.CreateObjectOfType(sendToDeSerializeNode), retCount);
                    retCount++;
                }
            }

            return arrayRet;
        }

        /// <summary>
        /// Creates the list with its parameterless constructor and calls Add once for each child
        /// node. An empty node gives an empty list, and every child, text nodes included, goes
        /// through the element wrapper.
        /// </summary>
        private object DeserializeGenericListFromNode(XmlNode thisNode)
        {
            WebServiceRuntimeTracer.Tracer.DebugTrace("doing generic lists for the first time", thisNode.InnerXml);

            object ret = Activator.CreateInstance(_dereferencedType);
            XmlSchemaElement thisSchemaElement = XmlUtilities.GetArrayElementSchemaElement(_inputSchemaElement, thisNode);

            WebServiceAssemblyTypeInfoWrapper repropertyinfo = null;
            // List<T> has one generic argument, so this loop builds exactly one wrapper, for T,
            // using the item schema element found for the whole list.
            foreach (Type t in _dereferencedType.BaseType.GetGenericArguments())
            {
                repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                repropertyinfo.InputSchemaElement = thisSchemaElement;
                repropertyinfo.WebServiceAssembly = _thisWebServiceAssembly;
            }

            foreach (XmlNode o in thisNode.ChildNodes)
            {
                object[] parameters = { repropertyinfo.CreateObjectOfType(o) };
                // Add is called by name through reflection, so an Add defined on the derived class
                // is bound by argument type in the same way as the inherited one.
                _dereferencedType.InvokeMember("Add", BindingFlags.InvokeMethod, null, ret, parameters);
            }
            return ret;
        }

        /// <summary>
        /// The element text is read as a string and passed to Enum.Parse, which matches member
        /// names case-sensitively here. Any failure is rethrown with the node name, type and text.
        /// </summary>
        private object DeserializeEnumFromNode(XmlNode n)
        {
            object o = null;
            // parse from string
            try
            {
                XmlNodeReader reader = new XmlNodeReader(n);
                reader.MoveToContent();
                // get values back as strings
                string s = (string)reader.ReadElementContentAs(typeof(string), null);
                // An integer text gets the prefix "Item" before parsing, so "12" must match a
                // member named Item12, and "-1" becomes "Item-1". Numeric text is therefore never
                // parsed as an underlying numeric value.
                if (IsInteger(s))
                {
                    s = "Item" + s;
                    o = System.Enum.Parse(_dereferencedType, s);
                }
                else
                {
                    o = System.Enum.Parse(_dereferencedType, s);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0} (of type {1}) cannot be built from value '{2}'.", n.LocalName, _dereferencedType.Name, n.InnerText), ex);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} (of type {1}) from {2} '{3}'.", o, _dereferencedType.Name, n.LocalName, n.InnerText);
            WebServiceRuntimeTracer.Tracer.DebugTrace("built object from Xml:", sb.ToString());
            return o;
        }

        /// <summary>
        /// int.TryParse with the current culture accepts a leading sign and surrounding white
        /// space. A value outside the int range, such as "99999999999", returns false and is then
        /// parsed as a member name.
        /// </summary>
        private bool IsInteger(string text)
        {
            int returnValue = -1;
            return int.TryParse(text, out returnValue);
        }

        private string SerializeXmlType(object o, XmlSchemaElement schemaElement)
        {
            // The element name is taken from the schema element; a null schemaElement throws here.
            return SerializeXmlType(o, schemaElement.Name);
        }

        private string SerializeXmlType(object o, string objectName)
        {
            // The node is returned as its own OuterXml; the name passed in does not rename it.
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlNode"))
            {
                return ((XmlNode)o).OuterXml;
            }
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlElement"))
            {
                return ((XmlElement)o).OuterXml;
            }
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlAttribute"))
            {
                return ((XmlAttribute)o).OuterXml;
            }
            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlText"))
            {
                return ((XmlText)o).OuterXml;
            }
            // Any other type reaching this method returns an empty string after a trace line.
            WebServiceRuntimeTracer.Tracer.DebugTrace("unrecognised Xml type", _dereferencedType.FullName);
            return "";
        }

        private string SerializeEnumTypeFromObject(object o, XmlSchemaElement schemaElement)
        {
            return SerializeEnumTypeFromObject(o, schemaElement.Name);
        }

        /// <summary>
        /// The enum is written as its ToString text, that is the member name. A member named Item12
        /// is therefore written as "Item12", and a combined flags value as a comma-separated list
        /// of names.
        /// </summary>
        private string SerializeEnumTypeFromObject(object o, string schemaElementName)
        {
            StringBuilder writerTarget = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(writerTarget);
            try
            {
                writer.WriteStartElement(schemaElementName);
                writer.WriteValue(o.ToString());
            }
            catch (Exception ex)
            {
                // A writer failure is traced with the type and value and then rethrown to the
                // caller.
                WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing enum type {0}, value {1}", _dereferencedType.Name, o.ToString()), ex);
                throw ex;
            }
            writer.WriteEndElement();
            writer.Close();
            // XmlWriter.Create over a StringBuilder writes an XML declaration by default. The
            // output is parsed again so that only the element is returned: "<?xml
            // …?><Color>Red</Color>" has two children, the first a declaration, so
            // "<Color>Red</Color>" is returned.
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(writerTarget.ToString());
            if (ret.ChildNodes.Count == 2 && ret.FirstChild is XmlDeclaration)
            {
                return ret.LastChild.OuterXml;
            }
            else if (ret.ChildNodes.Count == 1 && !(ret.FirstChild is XmlDeclaration))
            {
                return ret.FirstChild.OuterXml;
            }
            return writerTarget.ToString();
        }

        /// <summary>
        /// Standard passes a value to XmlWriter.WriteValue unchanged; Date writes a DateTime as a
        /// date only.
        /// </summary>
        private enum SchemaAwareWriteType { Standard, Date }

        private void WriteValue(XmlWriter writer, object o)
        {
            // The choice depends on RelatedProperty's attributes, not on the value, so one wrapper
            // writes every value in the same way.
            var writeType = GetSchemaAwareWriteType();
            switch(writeType)
            {
                case SchemaAwareWriteType.Date:
                    WriteDateSchemaTypeAware(writer,o);
                    return;
                default:
                    // just write whatever is there
                    writer.WriteValue(o);
                    return;
            }
        }

        private SchemaAwareWriteType GetSchemaAwareWriteType()
        {
            // for special DateTime write handling
            // if no elementattribute info, return default
            if(RelatedProperty == null)
                return SchemaAwareWriteType.Standard;

            // Takes the first XmlElementAttribute on the related property that has a non-empty
            // DataType. Attributes without a DataType are ignored.
            XmlElementAttribute schemaAppropriateAttribute = RelatedProperty.GetCustomAttributes(true).Where(attr => (attr is XmlElementAttribute) && !string.IsNullOrEmpty((attr as XmlElementAttribute).DataType)).FirstOrDefault() as XmlElementAttribute;

            if(schemaAppropriateAttribute == null)
                return SchemaAwareWriteType.Standard;

            // The comparison ignores case, but only "date" selects date output. "dateTime"
            // lowercases to "datetime" and is written in the standard way.
            string dataType = schemaAppropriateAttribute.DataType.ToLowerInvariant();
        
            switch (dataType)
            {
                case "date":
                    return SchemaAwareWriteType.Date;
                default:
                    return SchemaAwareWriteType.Standard;
            }
        }

        /// <summary>
        /// A DateTime is written as yyyy-MM-dd text, which drops its time of day and its kind; any
        /// other value type is written unchanged.
        /// </summary>
        private static void WriteDateSchemaTypeAware(XmlWriter writer, object o)
        {
            if(o is DateTime)
            {
                var value = (DateTime)o;
                writer.WriteValue(value.ToString("yyyy-MM-dd"));
            }
            else
            {
                writer.WriteValue(o);
            }
        }

        /// <summary>
        /// The element name comes from the schema element, so a null schemaElement throws here.
        /// </summary>
        private string SerializeFromObject(object o, XmlSchemaElement schemaElement)
        {
            return SerializeFromObject(o, schemaElement.Name);
        }

        private string SerializeFromObject(object o, string schemaElementName)
        {
            StringBuilder writerTarget = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(writerTarget);
            writer.WriteStartElement(schemaElementName);
            try
            {
                WriteValue(writer,o);
            }
            catch (InvalidCastException)
            {
                // try conversion
                writerTarget = new StringBuilder();
                writer = XmlWriter.Create(writerTarget);
                writer.WriteStartElement(schemaElementName);
                try
                {
                    writer.WriteValue(o.ToString());
                }
                catch (Exception e)
                {
                    WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing type {0}, value {1}", _dereferencedType.Name, o.ToString()), e);
                    throw e;
                }
            }
            catch (Exception e)
            {
                WebServiceRuntimeTracer.Tracer.TraceException(string.Format("Exception serializing type {0}, value {1}", _dereferencedType.Name, o.ToString()), e);
                throw e;
            }
            writer.WriteEndElement();
            writer.Close();
            // Parsing the output again removes the XML declaration that the writer adds by
            // default, in the same way as in SerializeEnumTypeFromObject.
            XmlDocument ret = new XmlDocument();
            ret.LoadXml(writerTarget.ToString());
            if (ret.ChildNodes.Count == 2 && ret.FirstChild is XmlDeclaration)
            {
                return ret.LastChild.OuterXml;
            }
            else if (ret.ChildNodes.Count == 1 && !(ret.FirstChild is XmlDeclaration))
            {
                return ret.FirstChild.OuterXml;
            }
            return writerTarget.ToString();
        }

        /// <summary>
        /// Returns true only when the element's resolved type is a complex type whose own particle
        /// is an xs:choice. A null element, a simple type or a choice nested inside a sequence
        /// returns false.
        /// </summary>
        private bool ThisSchemaElementIsAChoice(XmlSchemaElement thisSchemaElement)
        {
            if (thisSchemaElement != null)
            {
                XmlSchemaType st = GetElementSchemaType(thisSchemaElement);
                if (st is XmlSchemaComplexType)
                {
                    if (((XmlSchemaComplexType)st).Particle is XmlSchemaChoice)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches a complex type whose sequence, taken from Particle or else ContentTypeParticle,
        /// holds exactly one item, an element whose complex type has a choice particle. An example
        /// is a sequence holding only a ChoiceItems element that wraps an xs:choice.
        /// </summary>
        private bool ThisSchemaElementIsASequenceOfChoices(XmlSchemaElement thisSchemaElement)
        {
            if (thisSchemaElement != null)
            {
                XmlSchemaType st = GetElementSchemaType(thisSchemaElement);
                if (st is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)st;
                    XmlSchemaSequence seq = null;
                    if (complexType.Particle is XmlSchemaSequence)
                    {
                        seq = complexType.Particle as XmlSchemaSequence;
                    }
                    else if (complexType.ContentTypeParticle is XmlSchemaSequence)
                    {
                        seq = complexType.ContentTypeParticle as XmlSchemaSequence;
                    }
                    if (seq != null)
                    {
                        if ((seq.Items.Count == 1) && (seq.Items[0] is XmlSchemaElement))
                        {
                            XmlSchemaElement e = seq.Items[0] as XmlSchemaElement;
                            // For this inner element the inline type is checked before the
                            // compiled one, the reverse of the order used by GetElementSchemaType.
                            XmlSchemaType et = e.SchemaType;
                            if (et == null)
                            {
                                et = e.ElementSchemaType;
                            }
                            if (et is XmlSchemaComplexType)
                            {
                                XmlSchemaComplexType elementComplexType = (XmlSchemaComplexType)et;
                                if (elementComplexType.Particle is XmlSchemaChoice)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves an element's type in three steps: the compiled ElementSchemaType, then an
        /// inline SchemaType, then a lookup by SchemaTypeName. An unset SchemaTypeName is
        /// XmlQualifiedName.Empty rather than null, and its empty name matches no named type, so
        /// the result is null.
        /// </summary>
        private XmlSchemaType GetElementSchemaType(XmlSchemaElement thisSchemaElement)
        {
            if (thisSchemaElement == null)
            {
                return null;
            }
            XmlSchemaType st = thisSchemaElement.ElementSchemaType;
            if (st == null)
            {
                // This reads the inline SchemaType. A null result falls through to the lookup by
                // name.
                st = thisSchemaElement.SchemaType;
            }
            if ((st == null) && (thisSchemaElement.SchemaTypeName != null))
            {
                st = FindTypeByName(thisSchemaElement.SchemaTypeName);
            }
            return st;
        }

        /// <summary>
        /// Searches every schema in OutputSchemaSet and compares local names only, ignoring
        /// namespaces. The first match in schema enumeration order is returned, and null is
        /// returned when there is none.
        /// </summary>
        private XmlSchemaType FindTypeByName(XmlQualifiedName name)
        {
            foreach (var obj in this.OutputSchemaSet.Schemas())
            {
                foreach (System.Collections.DictionaryEntry kvp in ((XmlSchema)obj).SchemaTypes)
                {
                    // little bit slow this...
                    if (kvp.Value is XmlSchemaType)
                    {
                        XmlSchemaType xst = kvp.Value as XmlSchemaType;
                        if ((xst.Name != null) && (xst.Name == name.Name))
                        {
                            return xst;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps each child element name to its schema element. The particle is taken from Particle
        /// or else ContentTypeParticle, and sequences, choices nested one level inside a sequence,
        /// choices and xs:all groups are read. Dictionary.Add throws ArgumentException when the
        /// same name appears twice, for example in two choice branches.
        /// </summary>
        private Dictionary<string, XmlSchemaElement> GetPropertySchemas(XmlSchemaElement thisSchemaElement)
        {
            // the possibility of ChoiceItems will emerge here
            Dictionary<string, XmlSchemaElement> ret = new Dictionary<string, XmlSchemaElement>();
            if (thisSchemaElement != null)
            {
                XmlSchemaType st = GetElementSchemaType(thisSchemaElement);
                if (st is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType sct = (XmlSchemaComplexType)st;
                    XmlSchemaParticle p = sct.Particle;
                    if (p == null)
                    {
                        p = sct.ContentTypeParticle;
                    }
                    if (p is XmlSchemaSequence)
                    {
                        foreach (var obj in ((XmlSchemaSequence)p).Items)
                        {
                            if (obj is XmlSchemaElement)
                            {
                                XmlSchemaElement e = (XmlSchemaElement)obj;
                                ret.Add(e.Name, e);
                            }
                            else if (obj is XmlSchemaChoice)
                            {
                                foreach (var choiceItem in ((XmlSchemaChoice)obj).Items)
                                {
                                    if (choiceItem is XmlSchemaElement)
                                    {
                                        XmlSchemaElement e = (XmlSchemaElement)choiceItem;
                                        ret.Add(e.Name, e);
                                    }
                                }
                            }
                        }
                    }
                    else if (p is XmlSchemaChoice)
                    {
                        foreach (var obj in ((XmlSchemaChoice)p).Items)
                        {
                            if (obj is XmlSchemaElement)
                            {
                                XmlSchemaElement e = (XmlSchemaElement)obj;
                                ret.Add(e.Name, e);
                            }
                        }
                    }
                    else if (p is XmlSchemaAll)
                    {
                        foreach (var obj in ((XmlSchemaAll)p).Items)
                        {
                            if (obj is XmlSchemaElement)
                            {
                                XmlSchemaElement e = (XmlSchemaElement)obj;
                                ret.Add(e.Name, e);
                            }
                        }
                    }
                    else if (sct.ContentModel is XmlSchemaComplexContent && sct.ContentModel.Content is XmlSchemaComplexContentExtension)
                    {
                        XmlSchemaComplexContentExtension extension = sct.ContentModel.Content as XmlSchemaComplexContentExtension;
                        if (extension.BaseTypeName != null)
                        {
                            foreach (var schemaSetObj in this.OutputSchemaSet.Schemas())
                            {
                                foreach (System.Collections.DictionaryEntry kvp in ((XmlSchema)schemaSetObj).SchemaTypes)
                                {
                                    // little bit slow this...
                                    if (kvp.Value is XmlSchemaType)
                                    {
                                        XmlSchemaType xst = kvp.Value as XmlSchemaType;
                                        if ((xst.Name != null) && (xst.Name == extension.BaseTypeName.Name))
                                        {
                                            // The synthetic element is not compiled, so its
                                            // ElementSchemaType is null and GetElementSchemaType
                                            // falls back to the inline SchemaType set here. The
                                            // break leaves only the inner loop, so a same-named
                                            // type in a later schema replaces the map again.
                                            ret = GetPropertySchemas(new XmlSchemaElement { Name = thisSchemaElement.Name, SchemaType = xst });
                                            break;
                                        }
                                    }
                                }
                            }

                            if (extension.Particle is XmlSchemaSequence)
                            {
                                foreach (var obj in ((XmlSchemaSequence)extension.Particle).Items)
                                {
                                    if (obj is XmlSchemaElement)
                                    {
                                        XmlSchemaElement e = (XmlSchemaElement)obj;
                                        ret.Add(e.Name, e);
                                    }
                                }
                            }
                            else if (extension.Particle is XmlSchemaChoice)
                            {
                                foreach (var obj in ((XmlSchemaChoice)extension.Particle).Items)
                                {
                                    if (obj is XmlSchemaElement)
                                    {
                                        XmlSchemaElement e = (XmlSchemaElement)obj;
                                        ret.Add(e.Name, e);
                                    }
                                }
                            }
                            else if (extension.Particle is XmlSchemaAll)
                            {
                                foreach (var obj in ((XmlSchemaAll)extension.Particle).Items)
                                {
                                    if (obj is XmlSchemaElement)
                                    {
                                        XmlSchemaElement e = (XmlSchemaElement)obj;
                                        ret.Add(e.Name, e);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns attribute uses keyed by name. AttributeUses is filled only by compilation, so an
        /// uncompiled type gives an empty map, and a null element also gives an empty map.
        /// </summary>
        private Dictionary<string, XmlSchemaAttribute> GetPropertySchemaAttributes(XmlSchemaElement thisSchemaElement)
        {
            Dictionary<string, XmlSchemaAttribute> ret = new Dictionary<string, XmlSchemaAttribute>();
            if (thisSchemaElement == null)
            {
                return ret;
            }
            XmlSchemaType st = GetElementSchemaType(thisSchemaElement);
            if (st is XmlSchemaComplexType)
            {
                XmlSchemaComplexType sct = (XmlSchemaComplexType)st;
                foreach (XmlSchemaAttribute sa in sct.AttributeUses.Values)
                {
                    ret.Add(sa.Name, sa);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first element in the type's sequence particle; any other particle, or no
        /// element in it, returns null.
        /// </summary>
        private XmlSchemaElement GetChoiceSchemas(XmlSchemaElement thisSchemaElement)
        {
            if (thisSchemaElement != null)
            {
                XmlSchemaType st = GetElementSchemaType(thisSchemaElement);
                if (st is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType sct = (XmlSchemaComplexType)st;
                    if (sct.Particle is XmlSchemaSequence)
                    {
                        //should be one child element for choice items
                        foreach (var obj in ((XmlSchemaSequence)sct.Particle).Items)
                        {
                            if (obj is XmlSchemaElement)
                            {
                                return (XmlSchemaElement)obj;
                            }
                        }
                    }
                }
            }
            return null;
        }

        
        private XmlSchemaElement GetArraySchema(XmlSchemaElement thisSchemaElement)
        {
            bool multipleItems;
            return GetArraySchema(thisSchemaElement, out multipleItems);
        }

        /// <summary>
        /// Works out which schema element describes the items of an array. A sequence with one
        /// element child returns that child, and a sequence with two or more returns the element
        /// itself with multipleItems set. An xs:all also returns the element itself. Particle is
        /// tried before ContentTypeParticle.
        /// </summary>
        private XmlSchemaElement GetArraySchema(XmlSchemaElement thisSchemaElement, out bool multipleItems)
        {
            multipleItems = false;

            // should be one child element for choice items
            if (thisSchemaElement != null)
            {
                XmlSchemaType st = GetElementSchemaType(thisSchemaElement);
                if (st is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType sct = (XmlSchemaComplexType)st;
                    XmlSchemaParticle[] particles = { sct.Particle, sct.ContentTypeParticle };

                    foreach (XmlSchemaParticle p in particles)
                    {
                        if (p is XmlSchemaSequence)
                        {
                            XmlSchemaSequence XmlSequence = (XmlSchemaSequence)p;

                            int count = 0;
                            foreach (var obj in XmlSequence.Items)
                            {
                                if (obj is XmlSchemaElement)
                                {
                                    count++;
                                }
                            }

                            // A sequence with zero element children finds nothing in the inner
                            // loop, so the outer loop goes on to ContentTypeParticle. For example,
                            // {item} returns item, while {a, b} returns the element itself with
                            // multipleItems set to true.
                            if (count < 2)
                            {
                                foreach (var obj in XmlSequence.Items)
                                {
                                    if (obj is XmlSchemaElement)
                                    {
                                        return (XmlSchemaElement)obj;
                                    }
                                }
                            }
                            else
                            {
                                multipleItems = true;
                                return thisSchemaElement;
                            }
                        }
                        else if (p is XmlSchemaAll)
                        {
                            return thisSchemaElement;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Serializes o as an element named after schemaElement, choosing the branch from the
        /// working type first and then from the schema's shape. isSingleChoiceNode only matters in
        /// the choice branch for types without Items/ItemsElementName.
        /// </summary>
        public string CreateXmlFromObject(object o, XmlSchemaElement schemaElement, bool isSingleChoiceNode = false)
        {
            if (isXmlType())
            {
                return SerializeXmlType(o, schemaElement);
            }
            if (isSimpleDeserializableType())
            {
                return SerializeFromObject(o, schemaElement);
            }
            if (isEnum())
            {
                return SerializeEnumTypeFromObject(o, schemaElement);
            }
            // Arrays build their output in a scratch document, with one new wrapper for each
            // non-null item.
            if (isArrayType())
            {
                bool multipleItems;
                XmlSchemaElement itemSchemaElement = GetArraySchema(schemaElement, out multipleItems);

                XmlDocument ret = new XmlDocument();

                // With several element kinds in the item schema, a document fragment is used
                // instead of a wrapper element, so the items come out side by side with no element
                // named after schemaElement around them.
                XmlNode returnNode = multipleItems ? ret.CreateDocumentFragment() : ret.CreateNode(XmlNodeType.Element, schemaElement.Name, "");

                ret.AppendChild(returnNode);
                XmlNode retParent = returnNode;

                // A ChoiceItems item element adds an extra ChoiceItems element under the root. The
                // items then go into that element, using the schema GetArraySchema finds inside
                // ChoiceItems.
                if (itemSchemaElement != null && itemSchemaElement.Name == "ChoiceItems")
                {
                    retParent = ret.CreateNode(XmlNodeType.Element, "ChoiceItems", "");
                    returnNode.AppendChild(retParent);
                    schemaElement = itemSchemaElement;
                    itemSchemaElement = GetArraySchema(schemaElement);
                }
                else if (itemSchemaElement != null)
                {
                    // This handles one more wrapper level. For Car[] with schema Cars -> CarList
                    // -> Car, the output is <Cars><CarList><Car/>…</CarList></Cars>, but only when
                    // the innermost name equals the CLR element type's Name.
                    XmlSchemaElement itemSchemaChildElement = GetArraySchema(itemSchemaElement);
                    if (itemSchemaChildElement != null && itemSchemaChildElement != itemSchemaElement && _dereferencedType.HasElementType && ((itemSchemaChildElement.Name == _dereferencedType.GetElementType().Name)))
                    {
                        retParent = ret.CreateNode(XmlNodeType.Element, itemSchemaElement.Name, "");
                        returnNode.AppendChild(retParent);
                        schemaElement = itemSchemaElement;
                        itemSchemaElement = itemSchemaChildElement;
                    }
                }

                Dictionary<string, XmlSchemaElement> itemSchemas = null;
                // The candidate schemas for items whose element is not known are gathered only
                // when no single item schema element was found.
                if (itemSchemaElement == null)
                {
                    itemSchemas = GetPropertySchemas(schemaElement);
                }

                foreach (object arrayItem in (Array)o)
                {
                    // Null items are skipped, so the output can have fewer children than the array
                    // has slots.
                    if (arrayItem != null)
                    {
                        Type t = arrayItem.GetType();
                        XmlDocumentFragment docfrag = ret.CreateDocumentFragment();
                        WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                        repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;
                        // An item whose runtime type is exactly the declared element type uses the
                        // item schema. Derived items, or items with no item schema, are matched
                        // first by annotation, then by a property schema whose item type name
                        // equals the runtime type name, and finally by the type name as the
                        // element name.
                        if (_dereferencedType.GetElementType() == t && itemSchemaElement != null)
                        {
                            docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, itemSchemaElement);
                        }
                        else
                        {
                            if(itemSchemas != null)
                            {

                                XmlSchemaElement useThisSchema = ChooseSchemaElementFromTypeAnnotation(t.Name, itemSchemas);

                                if(useThisSchema != null)
                                {
                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, useThisSchema);
                                }
                                else
                                {
                                    foreach (var property in itemSchemas)
                                    {
                                        XmlSchemaElement schemaElementTmp = GetArraySchema(property.Value);
                                        string schemaType = arrayItem.GetType().Name;
                                        // A match wraps the item in an element named after the
                                        // property schema element, so the derived value comes out
                                        // as <Property><Item…/></Property>.
                                        if (schemaElementTmp != null && schemaElementTmp.SchemaTypeName.Name == schemaType)
                                        {
                                            XmlNode schemaNode = ret.CreateNode(XmlNodeType.Element, property.Value.Name, "");
                                            XmlDocumentFragment docFragTmp = ret.CreateDocumentFragment();
                                            WebServiceAssemblyTypeInfoWrapper repropertyinfoTmp = new WebServiceAssemblyTypeInfoWrapper(arrayItem.GetType());
                                            repropertyinfoTmp.OutputSchemaSet = this.OutputSchemaSet;
                                            docFragTmp.InnerXml = repropertyinfoTmp.CreateXmlFromObject(arrayItem, schemaElementTmp);

                                            schemaNode.AppendChild(docFragTmp.FirstChild);
                                            docfrag.AppendChild(schemaNode);
                                            break;
                                        }
                                    }

                                    // An empty fragment means no schema matched, so the runtime
                                    // type name becomes the element name and no schema is used.
                                    if(docfrag.InnerXml == string.Empty)
                                        docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, t.Name);
                                }
                            }
                            else
                            {
                                docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, t.Name);
                            }
                        }

                        // Only the first top-level node of each item's XML is kept; any further
                        // top-level nodes in that string are dropped.
                        retParent.AppendChild(docfrag.FirstChild);
                    }
                }
                // For a fragment, OuterXml is the items' markup run together, with no enclosing
                // element.
                return returnNode.OuterXml;
            }
            if (isGenericListType())
            {
                XmlSchemaElement itemSchemaElement = GetArraySchema(schemaElement);
                XmlDocument doc = new XmlDocument();
                XmlNode retParent = doc.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                doc.AppendChild(retParent);
                // Count and the Item indexer are read through reflection, so any List<T>-derived
                // type works without being cast.
                int k = (int)_dereferencedType.InvokeMember("Count", BindingFlags.GetProperty, null, o, new object[0] { });

                // One wrapper, for the list's generic argument, serializes every item with the
                // single item schema from GetArraySchema, so derived items are written against the
                // base item's schema.
                WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(_dereferencedType.BaseType.GetGenericArguments()[0]);
                repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;
                for (int i = 0; i < k; i++)
                {
                    XmlDocumentFragment docfrag = doc.CreateDocumentFragment();
                    object listItem = _dereferencedType.InvokeMember("Item", BindingFlags.GetProperty, null, o, new object[] { i });
                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(listItem, itemSchemaElement);
                    retParent.AppendChild(docfrag.FirstChild);
                }

                return retParent.OuterXml;
            }

            if (ThisSchemaElementIsAChoice(schemaElement))
            {
                // Without the Items/ItemsElementName pair, the choice is held in single properties
                // named Item, Item1, Item2 and so on, and each one that passes the name test below
                // and is non-null becomes a child element.
                if (!TypeHasItems())
                {
                    // this is not an array of choice item types, with the same Particle Type

                    Dictionary<string, XmlSchemaElement> itemSchemas1 = GetPropertySchemas(schemaElement);

                    XmlDocument doc = new XmlDocument();
                    XmlNode seqParent = doc.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    doc.AppendChild(seqParent);
                    foreach (PropertyInfo propInfoMember in _dereferencedType.GetProperties())
                    {
                        // Names ending in "s" are skipped, so Items and Items2 do not take part in
                        // this branch.
                        if (propInfoMember.Name.StartsWith("Item") && !propInfoMember.Name.EndsWith("s"))
                        {
                            char propertyLastChar = propInfoMember.Name[propInfoMember.Name.Length - 1];
                            char elementLastChar = schemaElement.Name[schemaElement.Name.Length - 1];

                            // A property is written when its last digit equals the element's last
                            // digit (Item2 for Choice2), when neither name ends in a digit (Item
                            // for Payment), or whenever isSingleChoiceNode is true. The && binds
                            // before ||, giving (A && B) || ((C && D) || E).
                            if (char.IsNumber(propertyLastChar) && propertyLastChar == elementLastChar ||
                                (!char.IsNumber(propertyLastChar) && !char.IsNumber(elementLastChar) || isSingleChoiceNode))
                            {
                                object oChild = null;
                                try
                                {
                                    // A getter that throws is treated as unset: oChild stays null
                                    // and the property is skipped.
                                    oChild = _dereferencedType.InvokeMember(propInfoMember.Name, BindingFlags.GetProperty, null, o, null);
                                }
                                catch
                                {
                                }
                                if (oChild == null) continue;
                                Type t = oChild.GetType();

                                XmlDocumentFragment docfrag = doc.CreateDocumentFragment();
                                WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                                repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;

                                // The schema for the value is chosen by annotation, then by schema
                                // type name compared without case, and finally the runtime type
                                // name is used as the element name with no schema.
                                XmlSchemaElement useThisSchema = ChooseSchemaElementFromTypeAnnotation(t.Name, itemSchemas1);

                                if (useThisSchema != null)
                                {
                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(oChild, useThisSchema);
                                }
                                else
                                {
                                    foreach (KeyValuePair<string, XmlSchemaElement> property in itemSchemas1)
                                    {
                                        if (string.Equals(property.Value.SchemaTypeName.Name, t.Name, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(oChild, property.Value);
                                            break;
                                        }
                                    }

                                    if (docfrag.InnerXml == "")
                                    {
                                        docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(oChild, t.Name);
                                    }
                                }

                                seqParent.AppendChild(docfrag.FirstChild);
                            }
                        }
                    }
                    return seqParent.OuterXml;
                }

                // This branch is the parallel-array form: Items holds the values and
                // ItemsElementName holds one entry per value whose ToString text is the element
                // name for that value. For example, Items {"x", 5} with names {Name, Count} gives
                // children Name and Count.
                XmlDocument xdoc = new XmlDocument();
                Dictionary<string, XmlSchemaElement> itemSchemas = GetPropertySchemas(schemaElement);
                // When the only child of the schema is ChoiceItems, that element's name and
                // children are used instead, so the output element is named ChoiceItems.
                if (itemSchemas.Count == 1 && itemSchemas.ContainsKey("ChoiceItems"))
                {
                    // and it is also a child choice element (not weirdly completely flattened)
                    // so we drill on down to the choice items
                    schemaElement = itemSchemas["ChoiceItems"];
                    itemSchemas = GetPropertySchemas(schemaElement);
                }

                XmlNode node = xdoc.CreateNode(XmlNodeType.Element, schemaElement.Name, "");

                object itemsElementNameArrayObject = null;

                try
                {
                    itemsElementNameArrayObject = _dereferencedType.InvokeMember("ItemsElementName", BindingFlags.GetProperty, null, o, null);
                }
                catch
                {
                    // this request is not always successful, so fine to fail silently if need be
                }

                // Items is read without a try block, so a type without a readable Items property
                // throws here, unlike the ItemsElementName read above.
                object itemsValueArrayObject = _dereferencedType.InvokeMember("Items", BindingFlags.GetProperty, null, o, null);

                Array itemsElementNameArray = null;

                if (itemsElementNameArrayObject != null)
                {
                    itemsElementNameArray = itemsElementNameArrayObject as Array;
                }

                if (itemsValueArrayObject != null)
                {
                    Array itemsValueArray = itemsValueArrayObject as Array;

                    XmlNode chooseParent = node;

                    if (itemsValueArray != null)
                    {
                        int nCurrentIndex = 0;
                        foreach (object arrayItem in itemsValueArray)
                        {
                            Type t = arrayItem.GetType();
                            XmlDocumentFragment docfrag = xdoc.CreateDocumentFragment();
                            WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                            repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;

                            string itemElementName = null;
                            if (itemsElementNameArray != null)
                            {
                                // The name array is indexed at the same position as the value, so
                                // a name array shorter than Items throws IndexOutOfRangeException.
                                object oItemElementName = itemsElementNameArray.GetValue(nCurrentIndex);
                                if (oItemElementName != null)
                                {
                                    itemElementName = oItemElementName.ToString();
                                }
                            }

                            if (itemElementName != null && itemSchemas.Keys.Contains(itemElementName))
                            {
                                XmlSchemaElement thisSchemaElement = itemSchemas[itemElementName];

                                Dictionary<string, XmlSchemaElement> subItemSchemas = GetPropertySchemas(thisSchemaElement);
                                // When the named element's type has exactly one child element and
                                // its name equals the value's runtime type name, that child schema
                                // describes the value. Otherwise the named element itself is used.
                                if (subItemSchemas.Count == 1)
                                {
                                    KeyValuePair<string, XmlSchemaElement> thisSubItem = subItemSchemas.First();
                                    if (thisSubItem.Key == arrayItem.GetType().Name)
                                    {
                                        docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, thisSubItem.Value);
                                    }
                                }

                                if (docfrag.InnerXml == "")
                                {
                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, thisSchemaElement);
                                }
                            }
                            else
                            {
                                // A value with no element name, or with a name not in the schema,
                                // is written under its runtime type name without a schema.
                                docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, t.Name);
                            }

                            chooseParent.AppendChild(docfrag.FirstChild);
                            nCurrentIndex++;
                        }
                    }
                }

                return node.OuterXml;
            }
            else if (ThisSchemaElementIsASequenceOfChoices(schemaElement))
            {
                // Same parallel-array handling as above, but the output is nested as outer element
                // > choice element > items, because the choice lies inside a one-element sequence.
                if (TypeHasItems())
                {
                    // this is an array of choice item types, with the same Particle Type
                    XmlDocument xdoc = new XmlDocument();
                    XmlNode node = xdoc.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    xdoc.AppendChild(node);

                    Dictionary<string, XmlSchemaElement> itemSchemas = GetPropertySchemas(schemaElement);
                    if (itemSchemas.Count == 1 && itemSchemas.ContainsKey("ChoiceItems"))
                    {
                        // and it is also a child choice element (not weirdly completely flattened)
                        // so we drill on down to the choice items
                        schemaElement = itemSchemas["ChoiceItems"];
                        itemSchemas = GetPropertySchemas(schemaElement);
                    }

                    XmlNode seqParent = xdoc.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    node.AppendChild(seqParent);

                    object itemsElementNameArrayObject = null;

                    try
                    {
                        itemsElementNameArrayObject = _dereferencedType.InvokeMember("ItemsElementName", BindingFlags.GetProperty, null, o, null);
                    }
                    catch
                    {
                        // this request is not always successful, so fine to fail silently if need be
                    }

                    object itemsValueArrayObject = _dereferencedType.InvokeMember("Items", BindingFlags.GetProperty, null, o, null);

                    Array itemsElementNameArray = null;

                    if (itemsElementNameArrayObject != null)
                    {
                        itemsElementNameArray = itemsElementNameArrayObject as Array;
                    }

                    if (itemsValueArrayObject != null)
                    {
                        Array itemsValueArray = itemsValueArrayObject as Array;

                        XmlNode chooseParent = seqParent;

                        if (itemsValueArray != null)
                        {
                            int nCurrentIndex = 0;
                            foreach (object arrayItem in itemsValueArray)
                            {
                                XmlNode item = null;
                                Type t = arrayItem.GetType();
                                XmlDocumentFragment docfrag = xdoc.CreateDocumentFragment();
                                WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                                repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;

                                string itemElementName = null;
                                if (itemsElementNameArray != null)
                                {
                                    object oItemElementName = itemsElementNameArray.GetValue(nCurrentIndex);
                                    if (oItemElementName != null)
                                    {
                                        itemElementName = oItemElementName.ToString();
                                        // A value with a name also gets a wrapper element of that
                                        // name. Whatever the value's own serialization produces
                                        // goes inside it, so a value named N comes out as <N>
                                        // enclosing that output.
                                        item = xdoc.CreateNode(XmlNodeType.Element, itemElementName, "");
                                    }
                                }

                                if (itemElementName != null && itemSchemas.Keys.Contains(itemElementName))
                                {
                                    XmlSchemaElement thisSchemaElement = itemSchemas[itemElementName];

                                    Dictionary<string, XmlSchemaElement> subItemSchemas = GetPropertySchemas(thisSchemaElement);
                                    if (subItemSchemas.Count == 1)
                                    {
                                        KeyValuePair<string, XmlSchemaElement> thisSubItem = subItemSchemas.First();
                                        if (thisSubItem.Key == arrayItem.GetType().Name)
                                        {
                                            docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, thisSubItem.Value);
                                        }
                                    }

                                    if (docfrag.InnerXml == "")
                                    {
                                        docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, thisSchemaElement);
                                    }
                                }
                                else
                                {
                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, t.Name);
                                }

                                if (item != null)
                                {
                                    item.AppendChild(docfrag.FirstChild);
                                    chooseParent.AppendChild(item);
                                }
                                else
                                {
                                    chooseParent.AppendChild(docfrag.FirstChild);
                                }

                                nCurrentIndex++;
                            }
                        }
                    }

                    return node.OuterXml;
                }
                else
                {
                    // this is not an array of choice item types, with the same Particle Type
                    XmlDocument xdoc = new XmlDocument();
                    XmlNode node = xdoc.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    xdoc.AppendChild(node);

                    Dictionary<string, XmlSchemaElement> itemSchemas = GetPropertySchemas(schemaElement);
                    if (itemSchemas.Count == 1 && itemSchemas.ContainsKey("ChoiceItems"))
                    {
                        // and it is also a child choice element (not weirdly completely flattened)
                        // so we drill on down to the choice items
                        schemaElement = itemSchemas["ChoiceItems"];
                        itemSchemas = GetPropertySchemas(schemaElement);
                    }

                    XmlNode seqParent = xdoc.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                    node.AppendChild(seqParent);

                    // In this form, singular Item properties are written one by one, and any
                    // property starting with Item and ending in "s" is handled with the
                    // Items/ItemsElementName arrays.
                    foreach (PropertyInfo propInfoMember in _dereferencedType.GetProperties())
                    {
                        if (propInfoMember.Name.StartsWith("Item"))
                        {
                            if (!propInfoMember.Name.EndsWith("s"))
                            {
                                object oChild = null;
                                try
                                {
                                    oChild = _dereferencedType.InvokeMember(propInfoMember.Name, BindingFlags.GetProperty, null, o, null);
                                }
                                catch
                                {
                                }
                                if (oChild == null) continue;
                                Type t = oChild.GetType();

                                XmlDocumentFragment docfrag = xdoc.CreateDocumentFragment();
                                WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                                repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;

                                XmlSchemaElement useThisSchema = ChooseSchemaElementFromTypeAnnotation(t.Name, itemSchemas);

                                if (useThisSchema != null)
                                {
                                    // Singular Item values are matched only by annotation;
                                    // otherwise they are written under their runtime type name.
                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(oChild, useThisSchema);
                                }
                                else
                                {
                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(oChild, t.Name);
                                }

                                seqParent.AppendChild(docfrag.FirstChild);
                            }
                            else
                            {
                                object itemsElementNameArrayObject = null;

                                try
                                {
                                    itemsElementNameArrayObject = _dereferencedType.InvokeMember("ItemsElementName", BindingFlags.GetProperty, null, o, null);
                                }
                                catch
                                {
                                    // this request is not always successful, so fine to fail silently if need be
                                }

                                object itemsValueArrayObject = _dereferencedType.InvokeMember("Items", BindingFlags.GetProperty, null, o, null);

                                Array itemsElementNameArray = null;

                                if (itemsElementNameArrayObject != null)
                                {
                                    itemsElementNameArray = itemsElementNameArrayObject as Array;
                                }

                                if (itemsValueArrayObject != null)
                                {
                                    Array itemsValueArray = itemsValueArrayObject as Array;

                                    XmlNode chooseParent = seqParent;

                                    if (itemsValueArray != null)
                                    {
                                        int nCurrentIndex = 0;
                                        foreach (object arrayItem in itemsValueArray)
                                        {
                                            XmlNode item = null;
                                            Type t = arrayItem.GetType();
                                            XmlDocumentFragment docfrag = xdoc.CreateDocumentFragment();
                                            WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                                            repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;

                                            string itemElementName = null;
                                            if (itemsElementNameArray != null)
                                            {
                                                object oItemElementName = itemsElementNameArray.GetValue(nCurrentIndex);
                                                if (oItemElementName != null)
                                                {
                                                    itemElementName = oItemElementName.ToString();
                                                    item = xdoc.CreateNode(XmlNodeType.Element, itemElementName, "");
                                                }
                                            }

                                            if (itemElementName != null && itemSchemas.Keys.Contains(itemElementName))
                                            {
                                                XmlSchemaElement thisSchemaElement = itemSchemas[itemElementName];

                                                Dictionary<string, XmlSchemaElement> subItemSchemas = GetPropertySchemas(thisSchemaElement);
                                                if (subItemSchemas.Count == 1)
                                                {
                                                    KeyValuePair<string, XmlSchemaElement> thisSubItem = subItemSchemas.First();
                                                    if (thisSubItem.Key == arrayItem.GetType().Name)
                                                    {
                                                        docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, thisSubItem.Value);
                                                    }
                                                }

                                                if (docfrag.InnerXml == "")
                                                {
                                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, thisSchemaElement);
                                                }
                                            }
                                            else
                                            {
                                                // A value without a usable name is matched to a
                                                // schema child by compiled type name, then by
                                                // element name + "Type". For example, element
                                                // Address matches a runtime type AddressType.
                                                XmlSchemaElement justHereToFindSchemaElement = null;
                                                foreach (var property in itemSchemas)
                                                {
                                                    if ((property.Value.ElementSchemaType != null) && (!string.IsNullOrEmpty(property.Value.ElementSchemaType.Name)) && property.Value.ElementSchemaType.Name == t.Name)
                                                    {
                                                        justHereToFindSchemaElement = property.Value;
                                                        break;
                                                    }
                                                }

                                                if (justHereToFindSchemaElement == null)
                                                {
                                                    foreach (var property in itemSchemas)
                                                    {
                                                        if (property.Value.Name + "Type" == t.Name)
                                                        {
                                                            justHereToFindSchemaElement = property.Value;
                                                            break;
                                                        }
                                                    }
                                                }

                                                if (justHereToFindSchemaElement != null)
                                                {
                                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, justHereToFindSchemaElement);
                                                }
                                                else
                                                {
                                                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, t.Name);
                                                }
                                            }

                                            if (item != null)
                                            {
                                                item.AppendChild(docfrag.FirstChild);
                                                chooseParent.AppendChild(item);
                                            }
                                            else
                                            {
                                                chooseParent.AppendChild(docfrag.FirstChild);
                                            }

                                            nCurrentIndex++;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return node.OuterXml;
                }
            }

            // just a normal complex type
            {
                // The plain complex case: child elements come from the schema's child elements and
                // attributes come from its attribute uses. Each one is read from the property of
                // the same name.
                Dictionary<string, XmlSchemaElement> propertySchemas = GetPropertySchemas(schemaElement);
                Dictionary<string, XmlSchemaAttribute> propertySchemaAtts = GetPropertySchemaAttributes(schemaElement);

                XmlDocument ret = new XmlDocument();
                XmlNode retParent = ret.CreateNode(XmlNodeType.Element, schemaElement.Name, "");
                ret.AppendChild(retParent);

                PropertyInfo[] properties = _dereferencedType.GetProperties();

                // When the type has a property with the same name as the element, that property's
                // value is serialized instead of o, with the same schema element. The working type
                // of this instance is switched to the value's runtime type, and its property
                // wrappers are rebuilt before the recursive call.
                if (_dereferencedType.GetProperty(schemaElement.Name) != null)
                {
                    object[] parameters = new object[0] { };
                    object oInner = _dereferencedType.InvokeMember(schemaElement.Name, BindingFlags.GetProperty, null, o, parameters);

                    if (oInner != null)
                    {
                        _dereferencedType = oInner.GetType();
                        BuildProperties();

                        return CreateXmlFromObject(oInner, schemaElement);
                    }
                }

                // special case for Value type simple values - just want them to be returned
                // as plain elements whereever possible (say before addressing the deserialization problem)
                foreach (PropertyInfo thisinfo in properties)
                {
                    // A Value property that is neither a schema element nor an attribute is
                    // written as the element's content. The first child of the node its wrapper
                    // produces (for a text-only element, its text node) is moved directly under
                    // retParent.
                    if (thisinfo.Name == "Value" && !propertySchemas.Keys.Contains("Value") && !propertySchemaAtts.Keys.Contains("Value"))
                    {
                        XmlDocumentFragment docfrag = ret.CreateDocumentFragment();
                        object[] parameters = new object[0] { };
                        object oChild = _dereferencedType.InvokeMember("Value", BindingFlags.GetProperty, null, o, parameters);

                        if (oChild != null)
                        {
                            // The property wrappers are not created again by BuildProperties with
                            // the output schema set, so it and the target schema element are set
                            // on the wrapper right before it is used.
                            _properties["Value"].OutputSchemaSet = this.OutputSchemaSet;
                            _properties["Value"].OutputSchemaElement = schemaElement;
                            docfrag.InnerXml = _properties["Value"].CreateXmlFromObject(oChild);
                            if (!docfrag.HasChildNodes)
                                break;
                            var parentNode = docfrag.FirstChild;
                            if (!parentNode.HasChildNodes)
                                break;
                            retParent.AppendChild(parentNode.FirstChild);
                            break;
                        }
                    }
                }

                foreach (string key in propertySchemas.Keys)
                {
                    // so need to fetch the values associated with this type
                    if (_dereferencedType.GetProperty(key) != null)
                    {
                        XmlDocumentFragment docfrag = ret.CreateDocumentFragment();
                        object[] parameters = new object[0] { };

                        bool hasValue = true;
                        string fullSpecifiedPropertyName = string.Format("{0}Specified", key);
                        // A false XxxSpecified value means the property is neither read nor
                        // written. If the Specified getter throws, hasValue stays true.
                        if (_dereferencedType.GetProperty(fullSpecifiedPropertyName) != null)
                        {
                            try
                            {
                                hasValue = (bool)_dereferencedType.InvokeMember(fullSpecifiedPropertyName, BindingFlags.GetProperty, null, o, parameters);
                            }
                            catch
                            {
                            }
                        }

                        object oChild = null;
                        if (hasValue)
                        {
                            oChild = _dereferencedType.InvokeMember(key, BindingFlags.GetProperty, null, o, parameters);
                        }

                        if (oChild != null)
                        {
                            _properties[key].OutputSchemaSet = this.OutputSchemaSet;
                            _properties[key].OutputSchemaElement = propertySchemas[key];
                            docfrag.InnerXml = _properties[key].CreateXmlFromObject(oChild);
                            // A property can produce several top-level nodes, for example an array
                            // written as a fragment. All of them are moved in by appending the
                            // whole fragment.
                            if (docfrag.ChildNodes.Count < 2)
                            {
                                retParent.AppendChild(docfrag.FirstChild);
                            }
                            else
                            {
                                retParent.AppendChild(docfrag); // might need to clone it...
                            }
                        }
                    }
                    else if (ChoiceItemsRegex.IsMatch(key))
                    {
                        XmlDocumentFragment docfrag = ret.CreateDocumentFragment();
                        // A ChoiceItems schema key with no matching CLR property is treated as a choice group.
                        // The same object is serialized again under that schema element.
                        // Single-choice mode is used unless the schema has more than one
                        // ChoiceItems group.
                        docfrag.InnerXml = CreateXmlFromObject(o, propertySchemas[key], !ContainsMultipleChoiceNodes(propertySchemas.Keys.ToList()));
                        retParent.AppendChild(docfrag.FirstChild);
                    }
                }

                foreach (string attKey in propertySchemaAtts.Keys)
                {
                    // Attributes are found by exact property name. Failing that, by a property
                    // whose name is the attribute name followed only by digits, so attribute "id"
                    // can be read from property "id1".
                    PropertyInfo pi = _dereferencedType.GetProperty(attKey);
                    string useAttKey = attKey;
                    if (pi == null)
                    {
                        // then look for the equivalent in the sorts of changes that go on in web services for
                        // elements that are minOccurs zero and maxOccurs one
                        var digitSearch = new Regex(string.Format("^{0}([\\d]*)$", attKey), RegexOptions.Compiled | RegexOptions.Singleline);
                        foreach (PropertyInfo test in _dereferencedType.GetProperties())
                        {
                            if (digitSearch.IsMatch(test.Name))
                            {
                                pi = test;
                                useAttKey = test.Name;
                                break;
                            }
                        }
                    }
                    if (pi != null)
                    {
                        object[] parameters = new object[0] { };
                        object oChild = _dereferencedType.InvokeMember(useAttKey, BindingFlags.GetProperty, null, o, parameters);

                        bool hasValue = true;
                        string fullSpecifiedPropertyName = string.Format("{0}Specified", useAttKey);
                        // This check tests the property itself rather than its Specified partner.
                        // When no Specified property exists, InvokeMember throws
                        // MissingMethodException, which is caught, so hasValue stays true.
                        if (_dereferencedType.GetProperty(useAttKey) != null)
                        {
                            try
                            {
                                hasValue = (bool)_dereferencedType.InvokeMember(fullSpecifiedPropertyName, BindingFlags.GetProperty, null, o, parameters);
                            }
                            catch
                            {
                            }
                        }

                        if ((oChild != null) && (_properties.Keys.Contains(useAttKey)))
                        {
                            if (hasValue)
                            {
                                // The value's ToString text is escaped and then assigned as
                                // InnerXml, which turns the entities back into text. For example,
                                // "a<b" is stored as the attribute value a<b. A bool is written as
                                // "True" or "False".
                                XmlAttribute attribute = ret.CreateAttribute(attKey);
                                attribute.InnerXml = SecurityElement.Escape(oChild.ToString());
                                retParent.Attributes.Append(attribute);
                            }
                        }
                    }
                }

                return retParent.OuterXml;
            }
        }

        /// <summary>
        /// Counts keys that contain "ChoiceItems" anywhere in them. ["ChoiceItems", "ChoiceItems1"]
        /// returns true; ["Name", "ChoiceItems"] returns false.
        /// </summary>
        private bool ContainsMultipleChoiceNodes(List<string> keys)
        {
            int count = 0;
            foreach (string key in keys)
            {
                if (key.Contains("ChoiceItems"))
                    count++;

                if (count > 1)
                    return true;
            }
            return false;
        }

        private bool ThisSchemaElementIsASequenceOfXsAllElement(XmlSchemaElement schemaElement)
        {
            // Reads the compiled type only and throws on a null element; returns true just for a
            // complex type with an xs:all particle.
            XmlSchemaComplexType contType = schemaElement.ElementSchemaType as XmlSchemaComplexType;

            if (contType != null)
            {
                if (contType.Particle is XmlSchemaAll)
                {
                    return true;
                }
            }

            return false;
        }

        private bool TypeHasItems()
        {
            // This is the pattern where Items holds the values and ItemsElementName holds the
            // element name for each value at the same index. Both must be public properties on the
            // working type.
            return (_dereferencedType.GetProperty("ItemsElementName") != null && _dereferencedType.GetProperty("Items") != null);
        }

        /// <summary>
        /// A variant that uses no schema, with element names taken from objectName, runtime type
        /// names and property names. It serializes every property except the bool Specified flags,
        /// and skips values whose flag is false and values that are null.
        /// </summary>
        public string CreateXmlFromObject(object o, string objectName)
        {
            // return Xml Node with Value of instance in Hierarchical XML Node wtih the type of instance
            // as the Name.
            // has side effect of setching many properties.

            if (isXmlType())
            {
                return SerializeXmlType(o, objectName);
            }
            if (isSimpleDeserializableType())
            {
                return SerializeFromObject(o, objectName);
            }
            if (isEnum())
            {
                return SerializeEnumTypeFromObject(o, objectName);
            }
            if (isArrayType())
            {
                XmlDocument ret = new XmlDocument();
                XmlNode retParent = ret.CreateNode(XmlNodeType.Element, objectName, "");
                ret.AppendChild(retParent);
                // Each non-null array item is written under its own runtime type name, so an int[]
                // named Codes gives <Codes><Int32>…</Int32>…</Codes>.
                foreach (object arrayItem in (Array)o)
                {
                    if (arrayItem == null) continue;
                    Type t = arrayItem.GetType();
                    XmlDocumentFragment docfrag = ret.CreateDocumentFragment();
                    WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(t);
                    repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;
                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(arrayItem, t.Name);
                    retParent.AppendChild(docfrag.FirstChild);
                }
                return retParent.OuterXml;
            }
            if (isGenericListType())
            {
                XmlDocument ret = new XmlDocument();
                XmlNode retParent = ret.CreateNode(XmlNodeType.Element, objectName, "");
                ret.AppendChild(retParent);
                int k = (int)_dereferencedType.InvokeMember("Count", BindingFlags.GetProperty, null, o, new object[0] { });

                WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(_dereferencedType.BaseType.GetGenericArguments()[0]);
                repropertyinfo.OutputSchemaSet = this.OutputSchemaSet;

                for (int i = 0; i < k; i++)
                {
                    XmlDocumentFragment docfrag = ret.CreateDocumentFragment();
                    object listItem = _dereferencedType.InvokeMember("Item", BindingFlags.GetProperty, null, o, new object[] { i });
                    // Each list item uses the list's own element name, so a list named Codes gives
                    // <Codes><Codes>…</Codes>…</Codes>.
                    docfrag.InnerXml = repropertyinfo.CreateXmlFromObject(listItem, objectName);
                    retParent.AppendChild(docfrag.FirstChild);
                }
                return retParent.OuterXml;
            }
            // generic implementation
            XmlDocument xdoc = new XmlDocument();
            XmlNode node = xdoc.CreateNode(XmlNodeType.Element, objectName, "");
            xdoc.AppendChild(node);
            // The loop indexes into a fresh GetProperties array on every pass, so it assumes the
            // array comes back in the same order on each call.
            for (int i = 0; i < _dereferencedType.GetProperties().Count<PropertyInfo>(); i++)
            {
                string s = _dereferencedType.GetProperties()[i].Name;

                // ignore booleanSpecifieds
                if (_booleanSpecifieds.Keys.Contains(s))
                {
                    continue;
                }

                string fullSpecifiedPropertyName = string.Format("{0}Specified", s);
                bool hasValue = true;
                // Only a Specified flag recorded by the constructor or BuildProperties is
                // consulted; a getter that throws leaves hasValue true.
                if (_booleanSpecifieds.Keys.Contains(fullSpecifiedPropertyName))
                {
                    if (_dereferencedType.GetProperty(fullSpecifiedPropertyName) != null)
                    {
                        try
                        {
                            object[] parameters = new object[0] { };
                            hasValue = (bool)_dereferencedType.InvokeMember(fullSpecifiedPropertyName, BindingFlags.GetProperty, null, o, parameters);
                        }
                        catch
                        {
                        }
                    }
                }

                if (hasValue)
                {
                    XmlDocumentFragment docfrag = xdoc.CreateDocumentFragment();
                    object[] parameters = new object[0] { };
                    object oChild = _dereferencedType.InvokeMember(s, BindingFlags.GetProperty, null, o, parameters);
                    if (oChild != null)
                    {
                        // The target schema element is cleared, so each property wrapper
                        // serializes without schema guidance in this variant.
                        _properties[s].OutputSchemaElement = null;
                        docfrag.InnerXml = _properties[s].CreateXmlFromObject(oChild);
                        node.AppendChild(docfrag.FirstChild);
                    }
                }
            }
            return node.OuterXml;
        }

        private bool IsXsAnyType(XmlQualifiedName xmlQualifiedName)
        {
            // Matches xs:anyType by both its XML Schema namespace and its local name.
            if (xmlQualifiedName.Namespace == "http://www.w3.org/2001/XMLSchema" && xmlQualifiedName.Name == "anyType")
                return true;

            return false;
        }

        /// <summary>
        /// Returns null for a null node. Otherwise it may first correct the working type and move
        /// to a different node, and then reads the value by category: Nullable, DOM node, XElement,
        /// simple value, enum, array, List&lt;T&gt;-derived, or complex object filled property by
        /// property.
        /// </summary>
        public object CreateObjectOfType(XmlNode thisNode)
        {
            if (thisNode == null)
            {
                return null;
            }

            // check to see if we need to set the dereferenced type from the thisNode
            if (_dereferencedType.Name != thisNode.LocalName || isSimpleDeserializableType())
            {
                // A node whose only child is named after the CLR type is entered, so for type
                // Order, <result><Order>…</Order></result> is read from <Order>. The schema
                // element is switched to the matching child, or stays as it is when none is found.
                if (thisNode.ChildNodes.Count == 1 && thisNode.FirstChild.LocalName == _dereferencedType.Name)
                {
                    // this must be handled for some old stuff that used to work in VXML before
                    // i wrote the clever stuff that kicks in below this block...
                    _inputSchemaElement = GetChildElement(thisNode.FirstChild);
                    thisNode = thisNode.FirstChild;
                }
                // special case for arrays because they don't necessarily come through as arrays
                // at all (should probably provide an input to this function if you do want it
                // to come through as an array....
                if (isArrayOfSimpleType(thisNode))
                {
                    // EXAMPLE <codes><code>12</code></codes>
                    // Should not vary the _dereferencedType (int[])
                    // make sure the input schema element refers to the particle...
                    _inputSchemaElement = GetChildElement(thisNode.FirstChild);
                    thisNode = thisNode.FirstChild;
                }
                // this doesn't fit in - as you can end up with things that look just like the inputschema element, but are not
                // after you sidle in at this point - after extracting an object from the containing object just above
                else if (thisNode.ChildNodes.Count == 1 && ChoiceItemsRegex.IsMatch(thisNode.FirstChild.LocalName) && ChoiceItemsRegex.IsMatch(_inputSchemaElement.Name))
                {
                    // if we have something that only has one child, and both the Particle name and the node name have ChoiceItems (and lead with that in the Regex)
                    thisNode = thisNode.FirstChild;
                }
                else
                {
                    // otherwise do the reassign the dereferenced type where we have to
                    Type derivedType = GetDerivedType(thisNode);

                    if (derivedType == null && _inputSchemaElement != null)
                    {
                        // autotypes clause
                        if (_inputSchemaElement.ElementSchemaType != null && !string.IsNullOrEmpty(_inputSchemaElement.ElementSchemaType.Name))
                        {
                            derivedType = GetDerivedType(_inputSchemaElement.ElementSchemaType.Name);
                        }

                        if (derivedType == null && _inputSchemaElement.ElementSchemaType != null && _inputSchemaElement.ElementSchemaType.QualifiedName != null)
                        {
                            // A schema string with an enum working type keeps the enum, so
                            // DeserializeEnumFromNode reads the text.
                            if (_inputSchemaElement.ElementSchemaType.QualifiedName.Name == "string" && _dereferencedType.IsEnum)
                            {
                                // don't want to deserialize this straight to a simple type, for easier enum handling - strings work fine.
                            }
                            else
                            {
                                // if we have an anyType qualified name with inline defined types of a simple type, 
                                // we want to use the Tool's capability to use the inner type - however, if we have an anyType and 
                                // the expected object type from the webservice is a complex type (not some other type of inferred 
                                // inner type with anyType as specified, we don't want to try converting the type)
                                
                                if (!IsXsAnyType(_inputSchemaElement.ElementSchemaType.QualifiedName))
                                {
                                    derivedType = XmlTypeConversionHelper.GetSimpleBuiltinType(_inputSchemaElement.ElementSchemaType.QualifiedName);
                                }
                            }
                        }
                    }

                    // fix for discrepancy when trying to deserialize an array to a non array type
                    if (_dereferencedType != null && derivedType != null && _dereferencedType.Name == derivedType.Name + "[]")
                    {
                        derivedType = null;
                    }
                    
                    if (derivedType != null)
                    {
                        // Switching the type rebuilds the property wrappers, so this instance
                        // deserializes, and later serializes, as the derived type.
                        _dereferencedType = derivedType;
                        BuildProperties();
                    }
                }
            }

            // A Nullable<T> is read as T by a separate wrapper, and the result is passed to the
            // nullable's constructor. That inner wrapper gets no input schema element, and its
            // assembly is T's own.
            Type underlyingType = Nullable.GetUnderlyingType(_dereferencedType);
            if (null != underlyingType)
            {
                // if it's a nullable type, it was understood to have 
                // been serialized based on its derived type alone, so
                // we fetch that and feed it into the constructor of 
                // the nullable
                WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(underlyingType);
                object underlyingTypeInstance = repropertyinfo.CreateObjectOfType(thisNode);
                return Activator.CreateInstance(_dereferencedType, underlyingTypeInstance);
            }

            if (checkTypeFullNameIgnoringReferences("System.Xml.XmlNode"))
            {
                // For an XmlNode target the node's first child is returned, not the node itself,
                // so an empty node gives null.
                return thisNode.FirstChild;
            }
            if (checkTypeFullNameIgnoringReferences("System.Xml.Linq.XElement"))
            {
                // Only the first child is copied into a new XDocument through its writer, and the
                // resulting root element is returned.
                XDocument doc = new XDocument();
                using (var writer = doc.CreateWriter())
                {
                    thisNode.FirstChild.WriteTo(writer);
                }
                return doc.Root;
            }
            if (isSimpleDeserializableType())
            {
                return DeserializeFromNode(thisNode);
            }
            if (isEnum())
            {
                return DeserializeEnumFromNode(thisNode);
            }
            if (isArrayType())
            {
                return DeserializeArrayFromNode(thisNode);
            }
            if (isGenericListType())
            {
                return DeserializeGenericListFromNode(thisNode);
            }

            // Complex types need a public parameterless constructor; otherwise
            // Activator.CreateInstance throws MissingMethodException.
            object o = Activator.CreateInstance(_dereferencedType);

            // this is one of the special deserialization cases where another property must be used to supplement a write
            // into the value store 
            if (isComplexExtendedTypeWithSimpleContent())
            {
                // For simpleContent types, Value is read from the same node with the same schema
                // element, using the Value property's type, so the text content fills Value while
                // the attributes are handled by the property loop below.
                WebServiceAssemblyTypeInfoWrapper typeInfo = new WebServiceAssemblyTypeInfoWrapper(_properties["Value"].WrappedParameterType);
                typeInfo.InputSchemaElement = this._inputSchemaElement;
                typeInfo.WebServiceAssembly = this._thisWebServiceAssembly;
                object valueObj = typeInfo.CreateObjectOfType(thisNode);

                if (valueObj != null)
                {
                    object[] objectArrayValue = { valueObj };
                    _dereferencedType.InvokeMember("Value", BindingFlags.SetProperty, null, o, objectArrayValue);
                }
            }

            // pre-read any "item" mappings
            // this allows us to know how many properties we babysit throughout the
      // exercise of reading properties in and out of the XmlSchemaElement and
      // hence do not waste a lot of time reading the schema over and over again
            Dictionary<int, ItemMapping> itemmappings = getItemsMappings(this._inputSchemaElement);

            // enumerate the type's properties
            // serialize the property - if it has a Specified or Value member - the member will behave like a Nullhandler and only get serialized if these are correct
            for (int i = 0; i < _dereferencedType.GetProperties().Count<PropertyInfo>(); i++)
            {
                // deserialize each property the best way we can...
                string pname = _dereferencedType.GetProperties()[i].Name;
                // Indexers were skipped in the constructor, so they have no wrapper.
                if (!_properties.ContainsKey(pname)) continue;
                // test for the Specified companion
                if (_booleanSpecifieds.Keys.Contains(pname))
                {
                    // read the attribute by the name of the "sister" property
                    string attName = string.Format("{0}", _booleanSpecifieds[pname]);
                    string OriginalAttributeName = attName;

                    bool hasValue = false;
                    XmlNode     foundNode = thisNode.SelectSingleNode(attName);
                    if (foundNode == null)
                    {
                        attName = string.Format("{0}:{1}", "orbWSC", _booleanSpecifieds[pname]);
                        foundNode = thisNode.SelectSingleNode(attName, XmlUtilities.CreateNamespaceManager(thisNode.OwnerDocument));
                    }

                    hasValue = (foundNode != null) || (thisNode.Attributes[OriginalAttributeName] != null);
                    object[] objectArray = { hasValue };
                    _dereferencedType.InvokeMember(pname, BindingFlags.SetProperty, null, o, objectArray);
                }
                else
                {
                    // this condition is there to test for Item properties with no XmlElementAttrbitue			  
                    // in the context of a choice node (where there are XmlElementAttributes)
                    // in the context, if there are values in the items property etc....
                    if (itemmappings.Count > 0)
                    {
                        if (ItemRegex.IsMatch(pname)
                    || ItemsRegex.IsMatch(pname))
                        {
                            // and it is a choice node/ chicken and egg, and does not
                            // have XmlElementAttributes!
                            int itemnumber = getItemNumber(pname);
                            ItemMapping mapping = null;
                            if (!itemmappings.TryGetValue(itemnumber, out mapping))
                            {
                                continue;
                            }
                            XmlSchemaElement inputSchema = null;
                            XmlNode itemnode = null;
                            // A mapping with a Path, such as a ChoiceItems wrapper, is read from
                            // the child node of that name; otherwise the element's own node holds
                            // the item.
                            if (!string.IsNullOrEmpty(mapping.Path))
                            {
                                // should always have a single child - in this circumstance - containing the node for this mapping
                                foreach (XmlNode pathNode in thisNode.ChildNodes)
                                {
                                    if (pathNode.LocalName == mapping.Path)
                                    {
                                        itemnode = pathNode;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                itemnode = thisNode;
                            }
                            if (itemnode == null)
                            {
                                continue;
                            }


                            XmlNode actualnode = null;
                            if (mapping.Particle is XmlSchemaElement)
                            {
                                inputSchema = (XmlSchemaElement)mapping.Particle;

                                // For an element particle, the first child with the element's name
                                // is used.
                                foreach (XmlNode childNode in itemnode.ChildNodes)
                                {
                                    if (childNode.LocalName == inputSchema.Name)
                                    {
                                        actualnode = childNode;
                                        break;
                                    }
                                }
                            }
                            else if (mapping.Particle is XmlSchemaChoice)
                            {
                                // if the particle is a choice - hence an xsd:choice hierarchy then 
                                // we should rather have an input node that has Property Name == Schema Element Name

                                // look for the child node in the item node with the name of the ChoiceElement
                                XmlSchemaChoice schemaChoice = mapping.Particle as XmlSchemaChoice;
                                if (schemaChoice != null)
                                {
                                    // Serious error in the schema.  chice is not mapping to all items - so make inputschema
                                    // the correct corresponding node for the node name
                                    XmlNode thisChildNode = itemnode.FirstChild;
                                    if (thisChildNode != null)
                                    {
                                        foreach (XmlSchemaObject choiceItem in schemaChoice.Items)
                                        {
                                            XmlSchemaElement xsechoiceEl = choiceItem as XmlSchemaElement;
                                            if ((xsechoiceEl != null) && (xsechoiceEl.Name == thisChildNode.LocalName))
                                            {
                                                inputSchema = xsechoiceEl;
                                                actualnode = thisChildNode;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (actualnode == null)
                            {
                                continue;
                            }
                            if (ThisSchemaElementIsAChoice(inputSchema))
                            {
                                // When the selected schema is itself a choice, the value lies one
                                // level further down, in the node's first child.
                                actualnode = actualnode.FirstChild;
                            }

                            Type propType = null;

                            if (_properties[pname].WrappedParameterType.FullName == "System.Object")
                            {
                                // A property typed as object gets its concrete type from the
                                // schema and node through LookupPropertyType; a typed property
                                // keeps its declared type.
                                propType = LookupPropertyType(actualnode, inputSchema, _properties[pname].WrappedParameterType);
                            }
                            else
                            {
                                propType = _properties[pname].WrappedParameterType;
                            }

                            WebServiceAssemblyTypeInfoWrapper repropertyinfo = new WebServiceAssemblyTypeInfoWrapper(propType);
                            repropertyinfo.InputSchemaElement = inputSchema;
                            repropertyinfo.WebServiceAssembly = _thisWebServiceAssembly;
                            object OContent = repropertyinfo.CreateObjectOfType(actualnode);

                            if (OContent != null)
                            {
                                object[] assignArray = {OContent};
                                if (ItemRegex.IsMatch(pname))
                                {
                                    _dereferencedType.InvokeMember(pname, BindingFlags.SetProperty, null, o, assignArray);
                                }
                                else if (ItemsRegex.IsMatch(pname))
                                {
                                    // An Items property is set to a one-element object[] holding
                                    // the value read, not to the value itself.
                                    object[] assignListArray = {assignArray};
                                    _dereferencedType.InvokeMember(pname, BindingFlags.SetProperty, null, o, assignListArray);
                                }
                            }
                            // The property is finished at this point even when nothing was read,
                            // so the Value and general paths below do not run for it.
                            continue;
                        }
                    }

                    // special case for use of Value (as it only exists on simpletype extensions
                    if (!isComplexExtendedTypeWithSimpleContent() && thisNode is XmlElement && pname.StartsWith("Value") && !string.IsNullOrEmpty(thisNode.InnerText) && 
                        thisNode.ChildNodes != null && thisNode.ChildNodes.Count == 1 && thisNode.ChildNodes[0].NodeType == XmlNodeType.Text)
                    {
                        // assume response was an extension response and item - so the Reader will need to be at 
                        // the element level
                        // should be a type cache...
                        WebServiceAssemblyTypeInfoWrapper typeInfo = new WebServiceAssemblyTypeInfoWrapper(_properties[pname].WrappedParameterType);
                        object valueObj = typeInfo.CreateObjectOfType(thisNode);
                        object[] objArrayValue = { valueObj };
                        if (_dereferencedType.GetProperty(pname) != null)
                            _dereferencedType.InvokeMember(pname, BindingFlags.SetProperty, null, o, objArrayValue);
                    }
                    else
                    {
                        // Other properties are read by their own wrapper from this node; a null
                        // result leaves the property at its default value.
                        object OContentDerefed = _properties[pname].BuildObjectForPropertySet(thisNode);
                        if (OContentDerefed != null)
                        {
                            object[] objectArrayType1 = { OContentDerefed };
                            try
                            {
                                _dereferencedType.InvokeMember(pname, BindingFlags.SetProperty, null, o, objectArrayType1);
                            }
                            catch (MissingMethodException mme)
                            {
                                // need to fail gracefully
                                if (OContentDerefed.GetType().GetProperty("Value") != null)
                                {
                                    object pValue = OContentDerefed.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, OContentDerefed, null);
                                    objectArrayType1 = new object[] { pValue };
                                    _dereferencedType.InvokeMember(pname, BindingFlags.SetProperty, null, o, objectArrayType1);
                                }
                                else
                                {
                                    throw mme;
                                }

                            }
                        }
                    }
                }
            }

            return o;
        }

        /// <summary>
        /// A named simple type is looked up in the web service assembly and, failing that, mapped
        /// from its base type to a built-in type; an anonymous simple type uses the built-in type
        /// too. A complex type is looked up only by name, with null when anonymous or not found.
        /// Assembly.GetType expects a namespace-qualified name, so a bare schema name only matches
        /// a type with no namespace.
        /// </summary>
        private Type FindCLRTypeForElement(XmlSchemaElement schemaElement)
        {
            Type t;

            XmlSchemaType st = schemaElement.ElementSchemaType;
            if (st is XmlSchemaSimpleType)
            {
                // could the name token be non null, but not related to a Type...
                if (!string.IsNullOrEmpty(st.Name))
                {
                    t = _thisWebServiceAssembly.GetType(st.Name);
                    if (t == null)
                    {
                        t = XmlTypeConversionHelper.GetSimpleBuiltinType(st.BaseXmlSchemaType.QualifiedName);
                    }
                }
                else
                {
                    t = XmlTypeConversionHelper.GetSimpleBuiltinType(st.BaseXmlSchemaType.QualifiedName);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(st.Name))
                {
                    t = _thisWebServiceAssembly.GetType(st.Name);
                    if (t == null)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return t;
        }

        private Type LookupPropertyType(XmlNode itemNode, XmlSchemaElement schemaElement, Type propertyType)
        {
            Type t = FindCLRTypeForElement(schemaElement);

            XmlNode xmlRoot = null;

            // The type found for the element is refined against the actual node by
            // XmlUtilities.MergeSchemaType, which also outputs a root node that is not used here.
            Type retType = XmlUtilities.MergeSchemaType(_thisWebServiceAssembly, t, schemaElement, itemNode, out xmlRoot);

            // A string result for an enum property keeps the enum type, so the text is later read
            // with DeserializeEnumFromNode.
            if (propertyType.IsEnum && retType.FullName == "System.String")
            {
                retType = propertyType;
            }

            return retType;
        }

        /// <summary>
        /// Returns true only when the node has one child, the schema matched for the node is a
        /// complex type whose sequence holds exactly one simple-typed element that can repeat, that
        /// element's name equals the child's name, and the child's first node is not text. For
        /// example, &lt;codes&gt;&lt;code/&gt;&lt;/codes&gt; passes, while a first child holding
        /// text fails.
        /// </summary>
        private bool isArrayOfSimpleType(XmlNode thisNode)
        {
            // for Arrays we have limited ability to do this right now
            // must be only one child
            if (thisNode.ChildNodes.Count != 1)
            {
                return false;
            }

            XmlSchemaElement xse = GetChildElement(thisNode);
            if (xse == null)
            {
                return false;
            }
            XmlSchemaComplexType xsect = xse.ElementSchemaType as XmlSchemaComplexType;
            if (xsect == null)
            {
                return false;
            }
            XmlSchemaSequence xssp = xsect.Particle as XmlSchemaSequence;
            if (xssp == null)
            {
                return false;
            }
            if (xssp.Items.Count != 1)
            {
                return false;
            }
            XmlSchemaElement actualXSE = xssp.Items[0] as XmlSchemaElement;
            if (actualXSE == null)
            {
                return false;
            }
            if (!(actualXSE.ElementSchemaType is XmlSchemaSimpleType))
            {
                return false;
            }

            // must also be an array type because  max Occurs (should really check wsdl max occurs too)
            if (actualXSE.MaxOccurs <= 1 && actualXSE.MaxOccursString != "unbounded")
            {
                return false;
            }
            // mustn't have the same name
            XmlNode cinode = thisNode.FirstChild;
            if (actualXSE.Name != cinode.LocalName)
            {
                return false;
            }
            // also can't have a node with text inside it
            if (cinode.FirstChild != null)
            {
                if (cinode.FirstChild.NodeType == XmlNodeType.Text)
                {
                    return false;
                }
            }
            return true;
        }

        private int getItemNumber(string pName)
        {
            // The digits after "Item" give the number; no digits gives 0. "Items" and "Items2" do
            // not match this pattern at all and so also give 0, and digits beyond the int range
            // make int.Parse throw OverflowException.
            string testString = ItemRegex.Match(pName).Groups[1].Value;
            if (String.IsNullOrEmpty(testString))
            {
                testString = "0";
            }
            return int.Parse(testString);
        }

        /// <summary>
        /// Particle is either a schema element or a choice. Path is the name of a wrapper child
        /// node to enter first, or empty when the particle's nodes are direct children.
        /// </summary>
        private class ItemMapping
        {
            public XmlSchemaParticle Particle;
            public String Path;
        }

        // we return the particles from either a sequence or a choice - and determine which is which by the type of particle
        private Dictionary<int, ItemMapping> getItemsMappings(XmlSchemaElement _inputSchemaElement)
        {
            // Mappings get keys 0, 1, 2… through ret.Count in the order found. For a sequence
            // [Name, ChoiceItems (choice, maxOccurs 1), Shape (abstract type, no Shape property),
            // choice], the result is 0 -> ChoiceItems choice with Path ChoiceItems, 1 -> Shape, 2
            // -> choice.
            Dictionary<int, ItemMapping> ret = new Dictionary<int, ItemMapping>();
            if (_inputSchemaElement == null)
            {
                return ret;
            }
            // build a list of properties to exclude from thingymabob
            List<string> ignorables = new List<string>();
            for (int i = 0; i < _dereferencedType.GetProperties().Count<PropertyInfo>(); i++)
            {
                string s = _dereferencedType.GetProperties()[i].Name;
                ignorables.Add(s);
            }


            XmlSchemaComplexType sct = _inputSchemaElement.ElementSchemaType as XmlSchemaComplexType;
            if (sct != null)
            {
                // ContentTypeParticle is filled by compilation, so an uncompiled schema gives no
                // mappings.
                XmlSchemaParticle p = sct.ContentTypeParticle;
                if (p is XmlSchemaSequence)
                {
                    foreach (var obj in ((XmlSchemaSequence)p).Items)
                    {
                        // if this is a direct child element and not an item in the contype (technically a more correctly correct
                        // way of seeing things)
                        if (obj is XmlSchemaElement)
                        {
                            XmlSchemaElement e = (XmlSchemaElement)obj;

                            if (ChoiceItemsRegex.IsMatch(e.Name))
                            {
                                XmlSchemaComplexType ect = e.ElementSchemaType as XmlSchemaComplexType;
                                if (ect != null)
                                {
                                    XmlSchemaChoice choicect = ect.ContentTypeParticle as XmlSchemaChoice;

                                    if (choicect != null && choicect.MaxOccurs == 1)
                                    {
                                        ret[ret.Count] = new ItemMapping() { Particle = choicect, Path = e.Name };
                                    }
                                }
                            }
                            else
                            {
                                XmlSchemaComplexType ect = e.ElementSchemaType as XmlSchemaComplexType;
                                if (ect != null)
                                {
                                    // An element counts when its complex type is abstract or
                                    // directly extends an abstract complex type, and only if no
                                    // CLR property already has the element's name.
                                    bool IsAbstract = ect.IsAbstract;
                                    if (!IsAbstract)
                                    {
                                        XmlSchemaComplexType pect = ect.BaseXmlSchemaType as XmlSchemaComplexType;
                                        if (pect != null)
                                        {
                                            IsAbstract = pect.IsAbstract;
                                        }
                                    }

                                    if (IsAbstract)
                                    {
                                        if (!ignorables.Contains(e.Name))
                                        {
                                            ret[ret.Count] = new ItemMapping() { Particle = e, Path = string.Empty };
                                        }
                                    }
                                }
                            }
                        }
                        else if (obj is XmlSchemaChoice)
                        {
                            XmlSchemaChoice e = (XmlSchemaChoice)obj;
                            ret[ret.Count] = new ItemMapping() { Particle = e, Path = string.Empty };
                        }
                    }
                }
            }

            return ret;
        }

        // re-builds the properties and booleanSpecifieds dictionary, as well as several other
        // wrappers
        private void BuildProperties()
        {
            // The property wrappers are created from scratch for the current working type. The
            // output schema set is not passed on here; the serialization paths set it on each
            // wrapper just before use.
            _properties = new Dictionary<string, WebServiceAssemblyPropertyInfoWrapper>();
            foreach (System.Reflection.PropertyInfo prop in _dereferencedType.GetProperties())
            {
                if (prop.GetIndexParameters().Length == 0)
                {
                    _properties.Add(prop.Name, new WebServiceAssemblyPropertyInfoWrapper(prop));
                }
                else
                {
                    WebServiceRuntimeTracer.Tracer.DebugTrace("ignoring property because it contains index parameters", prop.Name);
                }
            }
            // re-find the Specified properties and add to the booleanSpecifieds wrapper
            foreach (string k in _properties.Keys)
            {
                string specified = k + "Specified";
                if (_properties.Keys.Contains(specified) && (_properties[specified].WrappedParameterType == typeof(bool)))
                {
                    _booleanSpecifieds[specified] = k;
                }
            }

            // because the links have been broken here
            InputSchemaElement = _inputSchemaElement;
            WebServiceAssembly = _thisWebServiceAssembly;
        }

        private Type GetDerivedType(XmlNode thisNode)
        {
            return GetDerivedType(thisNode.LocalName);
        }

        /// <summary>
        /// Returns the first non-abstract type in the assembly named typeName, typeName + "Type" or
        /// typeName + "ItemType" whose own name or any base type's name equals the working type's
        /// name, or whose name + "[]" equals it. Only simple names are compared, not namespaces,
        /// and null is returned when nothing matches.
        /// </summary>
        private Type GetDerivedType(string typeName)
        {
            // looks for types derived from this _type in the web service assembly
            foreach (Type t in _thisWebServiceAssembly.GetTypes())
            {
                // include "Type" in the matching pattern since inline type definition xs:anyType doesn't include it.
                if (!t.IsAbstract && (t.Name == typeName || t.Name == (typeName + "Type") ||
                    t.Name == (typeName + "ItemType")))
                {
                    for (Type type = t; type != null; type = type.BaseType)
                    {
                        // The loop starts at the candidate itself, so a candidate with exactly the
                        // working type's name also matches.
                        if (type.Name == _dereferencedType.Name || (type.Name + "[]") == _dereferencedType.Name)
                        {
                            return t;
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Picks the first candidate whose complex type carries an xs:documentation whose first
        /// markup node's text equals the CLR type name, for example
        /// &lt;xs:documentation&gt;Circle&lt;/xs:documentation&gt; for a Circle value. Returns null
        /// when none does.
        /// </summary>
        XmlSchemaElement ChooseSchemaElementFromTypeAnnotation(string typeName, Dictionary<string, XmlSchemaElement> schemaElements)
        {
            foreach (var thisSchemaElement in schemaElements)
            {
                XmlSchemaElement schemaElement = thisSchemaElement.Value;

                XmlSchemaComplexType propEl = GetElementSchemaType(schemaElement) as XmlSchemaComplexType;

                if (propEl != null)
                {
                    XmlSchemaAnnotation xmlSchemaAnnotation = propEl.Annotation;

                    if (xmlSchemaAnnotation != null)
                    {
                        foreach (var annotation in xmlSchemaAnnotation.Items)
                        {
                            if (annotation is XmlSchemaDocumentation)
                            {
                                var xsDoc = annotation as XmlSchemaDocumentation;
                                if (xsDoc.Markup[0].InnerText == typeName)
                                {
                                    return schemaElement;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        private XmlSchemaElement GetChildElement(XmlNode xmlNode)
        {
            // Looks up a child with the node's local name among the direct items of the input
            // element's type's own particle group. When there is none, or when the type has no own
            // particle (as with a complexContent extension), the input element itself is returned.
            // A null input element returns null.
            XmlSchemaType xstype = GetElementSchemaType(this._inputSchemaElement);
            if (xstype is XmlSchemaComplexType)
            {
                XmlSchemaGroupBase children = (xstype as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
                if (children != null)
                {
                    foreach (var obj in children.Items)
                    {
                        if (obj is XmlSchemaElement && (obj as XmlSchemaElement).Name == xmlNode.LocalName)
                        {
                            return obj as XmlSchemaElement;
                        }
                    }
                }
            }
            return this._inputSchemaElement;
        }

        /// <summary>
        /// Matches "ChoiceItems" optionally followed by digits, such as ChoiceItems or
        /// ChoiceItems2, but not ChoiceItemsX.
        /// </summary>
        private static Regex ChoiceItemsRegex = new Regex("^ChoiceItems([\\d]*)$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches Item or ItemN; the digits are captured for getItemNumber.
        /// </summary>
        private static Regex ItemRegex = new Regex("^Item([\\d]*)$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches Items or ItemsN, the properties that receive a one-element object[] in
        /// CreateObjectOfType.
        /// </summary>
        private static Regex ItemsRegex = new Regex("^Items([\\d]*)$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Write-only. Setting it stores the element and also passes it to every current property
        /// wrapper through SetInputParentSchemaElement, so it needs to be set before
        /// CreateObjectOfType for schema-guided reading.
        /// </summary>
        public XmlSchemaElement InputSchemaElement
        {
            set
            {
                _inputSchemaElement = value;

                // it might just be good to reset this 
                // in any case need to pick up new item mappings
                // (especially in a context of adding new items...
                foreach (KeyValuePair<string, WebServiceAssemblyPropertyInfoWrapper> k in _properties)
                {
                    k.Value.SetInputParentSchemaElement(value);
                }
            }
        }

        /// <summary>
        /// Only GetSchemaAwareWriteType reads this, to find an XmlElementAttribute DataType. While
        /// it is null, values are written in the standard way.
        /// </summary>
        public PropertyInfo RelatedProperty { get; set; }
    }
}
