using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Tool.Parsers.ODATA
{
    /// <summary>
    /// Reads an OData $metadata document (edmx) for the OData operation parsers and builds the XML schemas of
    /// the operations' inputs and outputs. The schemas describe the XML that the runtime reads from and
    /// writes to Atom entries: an entity element with its Links, Category and Properties children, and a
    /// feed as an element named after the entity set that holds the entity elements. The documentation of
    /// Properties and of complex properties holds the OData type name (ODataOriginalTypeName).
    /// </summary>
    static class XmlHelper
    {
        const string XS_NS = "http://www.w3.org/2001/XMLSchema";
        const string EDMX_NS = "http://schemas.microsoft.com/ado/2007/06/edmx";
        const string METADATA_NS = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        const string COLLECTION_PREFIX = "Collection(";

        static readonly EdmTypeMapper _edmTypes = new EdmTypeMapper();

        /// <summary>
        /// Maps "edmx" to the document element's namespace, "edm" to the namespace of the first Schema
        /// element and "m" to the data services metadata namespace.
        /// </summary>
        public static XmlNamespaceManager CreateNamespaceManager(XmlDocument document)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(document.NameTable);
            string edmxNamespace = document.DocumentElement != null ? document.DocumentElement.NamespaceURI : EDMX_NS;
            nsmgr.AddNamespace("edmx", edmxNamespace);
            nsmgr.AddNamespace("m", METADATA_NS);
            XmlNode schema = document.SelectSingleNode("/edmx:Edmx/edmx:DataServices/*[local-name()='Schema']", nsmgr);
            nsmgr.AddNamespace("edm", schema != null ? schema.NamespaceURI : string.Empty);
            return nsmgr;
        }

        /// <summary>
        /// Value of the attribute with the given qualified name, the case ignored ("name" finds Name,
        /// "m:httpmethod" finds m:HttpMethod); an empty string when there is none.
        /// </summary>
        public static string GetAttributeValue(XmlNode node, string name)
        {
            if (node == null || node.Attributes == null)
            {
                return string.Empty;
            }

            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (string.Equals(attribute.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return attribute.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Name of the entity set whose EntityType is the given entity type; an empty string when no
        /// entity set holds it.
        /// </summary>
        public static string GetEntitySetName(XmlNode entity, XmlDocument document)
        {
            foreach (XmlNode entitySet in SelectEdm(document.DocumentElement, ".//edm:EntityContainer/edm:EntitySet", entity.NamespaceURI))
            {
                if (IsNameOf(entity, GetAttributeValue(entitySet, "EntityType")))
                {
                    return GetAttributeValue(entitySet, "Name");
                }
            }

            return string.Empty;
        }

        /// <summary>Name of the entity type's (first) key property.</summary>
        public static string GetKeyProperty(XmlNode entity)
        {
            XmlNode propertyRef = SelectEdm(entity, "edm:Key/edm:PropertyRef", entity.NamespaceURI).Item(0);
            return GetAttributeValue(propertyRef, "Name");
        }

        /// <summary>EDM type name (e.g. Edm.Int32) of the named property of the entity type.</summary>
        public static string GetKeyPropertyType(XmlNode entity, string propertyName)
        {
            foreach (XmlNode property in SelectEdm(entity, "edm:Property", entity.NamespaceURI))
            {
                if (GetAttributeValue(property, "Name") == propertyName)
                {
                    return GetAttributeValue(property, "Type");
                }
            }

            return string.Empty;
        }

        public static XmlNodeList GetNavigationProperties(XmlNode entity)
        {
            return SelectEdm(entity, "edm:NavigationProperty", entity.NamespaceURI);
        }

        /// <summary>
        /// The entity type at the navigation property's target end: the type of the End of its
        /// Relationship (association) whose Role is its ToRole.
        /// </summary>
        public static XmlNode GetLinkedEntity(XmlNode navigationProperty)
        {
            XmlNode end = GetAssociationEnd(navigationProperty.OwnerDocument,
                                            GetAttributeValue(navigationProperty, "Relationship"),
                                            GetAttributeValue(navigationProperty, "ToRole"),
                                            navigationProperty.NamespaceURI);
            return end != null ? FindType(navigationProperty.OwnerDocument, "EntityType", GetAttributeValue(end, "Type"), navigationProperty.NamespaceURI) : null;
        }

        /// <summary>Multiplicity ("0..1", "1" or "*") of the relationship's end with the given role.</summary>
        public static string GetRelationshipMultiplicity(XmlDocument document, string relationship, string role)
        {
            XmlNode schema = SelectEdm(document.DocumentElement, "//edm:Schema", null).Item(0);
            XmlNode end = GetAssociationEnd(document, relationship, role, schema != null ? schema.NamespaceURI : string.Empty);
            return GetAttributeValue(end, "Multiplicity");
        }

        /// <summary>The service operations: every FunctionImport of the entity containers.</summary>
        public static XmlNodeList GetServiceOperationEntities(XmlDocument document)
        {
            return SelectEdm(document.DocumentElement, "//edm:EntityContainer/edm:FunctionImport", null);
        }

        /// <summary>The function's parameters that go in: Mode In or InOut, or no Mode.</summary>
        public static XmlNodeList GetFunctionInputParameters(XmlNode function)
        {
            return SelectEdm(function, "edm:Parameter[not(@Mode) or @Mode='In' or @Mode='InOut']", function.NamespaceURI);
        }

        /// <summary>Schema of the entity type's entry: root element named after the entity type.</summary>
        public static string BuildSchemaForEntity(XmlNode entity, XmlDocument document)
        {
            return WriteSchema(writer => WriteEntityElement(writer, entity, document, "1"));
        }

        /// <summary>Schema of a feed of the entity set: root element named after the entity set, holding the entries.</summary>
        public static string BuildSchemaForFeed(string entitySet, XmlNode entity, XmlDocument document)
        {
            return WriteSchema(writer => WriteFeedElement(writer, entitySet, entity, document));
        }

        /// <summary>Schema of the function's input: root element named after the function, one element per input parameter.</summary>
        public static string BuildInputSchemaForFunction(XmlNode function)
        {
            return WriteSchema(writer =>
            {
                writer.WriteStartElement("xs", "element", XS_NS);
                writer.WriteAttributeString("name", GetAttributeValue(function, "Name"));
                writer.WriteStartElement("xs", "complexType", XS_NS);
                writer.WriteStartElement("xs", "sequence", XS_NS);
                foreach (XmlNode parameter in GetFunctionInputParameters(function))
                {
                    WritePropertyElement(writer, parameter, function.OwnerDocument, "1");
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
        }

        /// <summary>
        /// Schema of the function's result, from its ReturnType: a feed for a collection of entities, an
        /// entry for one entity, else an element named after the function that holds the value (or, for a
        /// collection, one "element" per item). No ReturnType gives an empty string.
        /// </summary>
        public static string BuildOutputSchemaForFunction(XmlNode function)
        {
            string returnType = GetAttributeValue(function, "ReturnType");
            if (returnType == string.Empty)
            {
                return string.Empty;
            }

            XmlDocument document = function.OwnerDocument;
            bool isCollection = returnType.StartsWith(COLLECTION_PREFIX) && returnType.EndsWith(")");
            string itemType = isCollection ? returnType.Substring(COLLECTION_PREFIX.Length, returnType.Length - COLLECTION_PREFIX.Length - 1) : returnType;
            XmlNode entity = FindType(document, "EntityType", itemType, function.NamespaceURI);

            return WriteSchema(writer =>
            {
                if (entity != null && isCollection)
                {
                    string entitySet = GetAttributeValue(function, "EntitySet");
                    WriteFeedElement(writer, entitySet != string.Empty ? entitySet : GetEntitySetName(entity, document), entity, document);
                }
                else if (entity != null)
                {
                    WriteEntityElement(writer, entity, document, "1");
                }
                else
                {
                    writer.WriteStartElement("xs", "element", XS_NS);
                    writer.WriteAttributeString("name", GetAttributeValue(function, "Name"));
                    if (isCollection)
                    {
                        writer.WriteStartElement("xs", "complexType", XS_NS);
                        writer.WriteStartElement("xs", "sequence", XS_NS);
                        WriteTypedElement(writer, "element", itemType, document, function.NamespaceURI, "0", "unbounded");
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    else
                    {
                        WriteTypeOf(writer, itemType, document, function.NamespaceURI);
                    }

                    writer.WriteEndElement();
                }
            });
        }

        /// <summary>The document's text without the XML declaration.</summary>
        public static string XmlToText(XmlDocument document)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                document.WriteTo(writer);
            }

            return sb.ToString();
        }

        #region Private helpers

        static XmlNodeList SelectEdm(XmlNode node, string xpath, string edmNamespace)
        {
            XmlDocument document = node as XmlDocument ?? node.OwnerDocument;
            XmlNamespaceManager nsmgr = CreateNamespaceManager(document);
            if (!string.IsNullOrEmpty(edmNamespace))
            {
                nsmgr.RemoveNamespace("edm", nsmgr.LookupNamespace("edm"));
                nsmgr.AddNamespace("edm", edmNamespace);
            }

            return node.SelectNodes(xpath, nsmgr);
        }

        /// <summary>Whether the qualified type name (Namespace.Name or Alias.Name) names the given type.</summary>
        static bool IsNameOf(XmlNode type, string qualifiedName)
        {
            string name = GetAttributeValue(type, "Name");
            XmlNode schema = type.ParentNode;
            foreach (string qualifier in new string[] { GetAttributeValue(schema, "Namespace"), GetAttributeValue(schema, "Alias") })
            {
                if (qualifier != string.Empty && qualifiedName == qualifier + "." + name)
                {
                    return true;
                }
            }

            return false;
        }

        static XmlNode FindType(XmlDocument document, string kind, string qualifiedName, string edmNamespace)
        {
            foreach (XmlNode type in SelectEdm(document.DocumentElement, "//edm:Schema/edm:" + kind, edmNamespace))
            {
                if (IsNameOf(type, qualifiedName))
                {
                    return type;
                }
            }

            return null;
        }

        static XmlNode GetAssociationEnd(XmlDocument document, string relationship, string role, string edmNamespace)
        {
            XmlNode association = FindType(document, "Association", relationship, edmNamespace);
            if (association == null)
            {
                return null;
            }

            foreach (XmlNode end in SelectEdm(association, "edm:End", edmNamespace))
            {
                if (GetAttributeValue(end, "Role") == role)
                {
                    return end;
                }
            }

            return null;
        }

        static string QualifiedNameOf(XmlNode type)
        {
            return GetAttributeValue(type.ParentNode, "Namespace") + "." + GetAttributeValue(type, "Name");
        }

        static string WriteSchema(Action<XmlWriter> writeElements)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                writer.WriteStartElement("xs", "schema", XS_NS);
                writer.WriteAttributeString("elementFormDefault", "qualified");
                writeElements(writer);
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        static void WriteDocumentation(XmlWriter writer, string text)
        {
            writer.WriteStartElement("xs", "annotation", XS_NS);
            writer.WriteElementString("xs", "documentation", XS_NS, text);
            writer.WriteEndElement();
        }

        static void WriteOccurs(XmlWriter writer, string minOccurs, string maxOccurs)
        {
            writer.WriteAttributeString("minOccurs", minOccurs);
            if (maxOccurs != null)
            {
                writer.WriteAttributeString("maxOccurs", maxOccurs);
            }
        }

        static void WriteFeedElement(XmlWriter writer, string entitySet, XmlNode entity, XmlDocument document)
        {
            writer.WriteStartElement("xs", "element", XS_NS);
            writer.WriteAttributeString("name", entitySet);
            writer.WriteStartElement("xs", "complexType", XS_NS);
            writer.WriteStartElement("xs", "sequence", XS_NS);
            WriteEntityElement(writer, entity, document, "0", "unbounded");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// The entry element: optional Links (link elements with rel, title and href), Category elements
        /// (term, scheme) and Properties, which carries the entity type's name as its documentation; the
        /// entry's id, title, summary, updated and etag as optional attributes.
        /// </summary>
        static void WriteEntityElement(XmlWriter writer, XmlNode entity, XmlDocument document, string minOccurs, string maxOccurs = null)
        {
            writer.WriteStartElement("xs", "element", XS_NS);
            writer.WriteAttributeString("name", GetAttributeValue(entity, "Name"));
            if (minOccurs != "1" || maxOccurs != null)
            {
                WriteOccurs(writer, minOccurs, maxOccurs);
            }

            writer.WriteStartElement("xs", "complexType", XS_NS);
            writer.WriteStartElement("xs", "sequence", XS_NS);

            writer.WriteStartElement("xs", "element", XS_NS);
            writer.WriteAttributeString("name", "Links");
            WriteOccurs(writer, "0", null);
            writer.WriteStartElement("xs", "complexType", XS_NS);
            writer.WriteStartElement("xs", "sequence", XS_NS);
            WriteAttributesOnlyElement(writer, "link", new string[] { "rel", "title", "href" });
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();

            WriteAttributesOnlyElement(writer, "Category", new string[] { "term", "scheme" });

            writer.WriteStartElement("xs", "element", XS_NS);
            writer.WriteAttributeString("name", "Properties");
            WriteDocumentation(writer, QualifiedNameOf(entity));
            WritePropertiesType(writer, entity, document);
            writer.WriteEndElement();

            writer.WriteEndElement();
            foreach (string attribute in new string[] { "id", "title", "summary", "updated", "etag" })
            {
                writer.WriteStartElement("xs", "attribute", XS_NS);
                writer.WriteAttributeString("name", attribute);
                writer.WriteAttributeString("type", "xs:string");
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        static void WriteAttributesOnlyElement(XmlWriter writer, string name, string[] attributes)
        {
            writer.WriteStartElement("xs", "element", XS_NS);
            writer.WriteAttributeString("name", name);
            WriteOccurs(writer, "0", "unbounded");
            writer.WriteStartElement("xs", "complexType", XS_NS);
            foreach (string attribute in attributes)
            {
                writer.WriteStartElement("xs", "attribute", XS_NS);
                writer.WriteAttributeString("name", attribute);
                writer.WriteAttributeString("type", "xs:string");
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>A sequence of the type's properties, each optional.</summary>
        static void WritePropertiesType(XmlWriter writer, XmlNode type, XmlDocument document)
        {
            writer.WriteStartElement("xs", "complexType", XS_NS);
            writer.WriteStartElement("xs", "sequence", XS_NS);
            foreach (XmlNode property in SelectEdm(type, "edm:Property", type.NamespaceURI))
            {
                WritePropertyElement(writer, property, document, "0");
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        static void WritePropertyElement(XmlWriter writer, XmlNode property, XmlDocument document, string minOccurs)
        {
            WriteTypedElement(writer, GetAttributeValue(property, "Name"), GetAttributeValue(property, "Type"), document, property.NamespaceURI, minOccurs, null);
        }

        static void WriteTypedElement(XmlWriter writer, string name, string edmType, XmlDocument document, string edmNamespace, string minOccurs, string maxOccurs)
        {
            writer.WriteStartElement("xs", "element", XS_NS);
            writer.WriteAttributeString("name", name);
            if (minOccurs != "1" || maxOccurs != null)
            {
                WriteOccurs(writer, minOccurs, maxOccurs);
            }

            WriteTypeOf(writer, edmType, document, edmNamespace);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The XML schema type of an EDM type: a built-in type for a primitive type, the nested
        /// properties (documented with the type's name) for a complex type, else a string.
        /// </summary>
        static void WriteTypeOf(XmlWriter writer, string edmType, XmlDocument document, string edmNamespace)
        {
            EdmTypeEnum primitive;
            if (_edmTypes.TryGetValue(edmType, out primitive))
            {
                writer.WriteAttributeString("type", "xs:" + XmlSchemaTypeOf(primitive));
                return;
            }

            XmlNode complexType = FindType(document, "ComplexType", edmType, edmNamespace);
            if (complexType != null)
            {
                WriteDocumentation(writer, edmType);
                WritePropertiesType(writer, complexType, document);
            }
            else
            {
                writer.WriteAttributeString("type", "xs:string");
            }
        }

        static string XmlSchemaTypeOf(EdmTypeEnum type)
        {
            switch (type)
            {
                case EdmTypeEnum.Binary:
                    return "base64Binary";
                case EdmTypeEnum.Boolean:
                    return "boolean";
                case EdmTypeEnum.Byte:
                    return "unsignedByte";
                case EdmTypeEnum.DateTime:
                    return "dateTime";
                case EdmTypeEnum.Decimal:
                    return "decimal";
                case EdmTypeEnum.Double:
                    return "double";
                case EdmTypeEnum.Single:
                    return "float";
                case EdmTypeEnum.Int16:
                    return "short";
                case EdmTypeEnum.Int32:
                    return "int";
                case EdmTypeEnum.Int64:
                    return "long";
                case EdmTypeEnum.SByte:
                    return "byte";
                case EdmTypeEnum.Time:
                    return "duration";
                default:
                    // Guid, String, DateTimeOffset and Null are written as text.
                    return "string";
            }
        }

        #endregion
    }
}
