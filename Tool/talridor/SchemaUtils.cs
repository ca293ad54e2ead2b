using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using talridor.DataStructure;

namespace talridor
{
    /// <summary>
    /// Writes an example XML document for a schema set: the first non-abstract global element as
    /// root, each element of its content once, in schema order, and each attribute with an empty
    /// value. Leaf elements stay empty. Every element below the root also carries the settings of
    /// its declaration (ElementProperties): Required from minOccurs; on a group the NODE marker;
    /// on a leaf its built-in Type and, where its type restricts them, Length (maxLength) and
    /// Format (pattern). The data structure editor rebuilds its tree from these; the schema editor
    /// shows the document as its preview.
    /// </summary>
    internal class SchemaUtils
    {
        private const string NODE_DOCUMENTATION = "NODE";

        public string CreateExampleXML(XmlSchemaSet schemaSet)
        {
            if (!schemaSet.IsCompiled)
            {
                schemaSet.Compile();
            }

            XmlSchemaElement root = FindRootElement(schemaSet);
            if (root == null)
            {
                throw new XmlSchemaException("Root element not found. Schema cannot be used.");
            }

            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartDocument();
                WriteElement(writer, root, root, true, new List<XmlSchemaType>());
                writer.WriteEndDocument();
            }
            return xml.ToString();
        }

        /// <summary>
        /// Schemas are searched in the set's order and their items in document order, so the
        /// first element declared is the root.
        /// </summary>
        private static XmlSchemaElement FindRootElement(XmlSchemaSet schemaSet)
        {
            foreach (XmlSchema schema in schemaSet.Schemas())
            {
                foreach (XmlSchemaObject item in schema.Items)
                {
                    XmlSchemaElement element = item as XmlSchemaElement;
                    if (element != null && !element.IsAbstract)
                    {
                        XmlSchemaElement global = schemaSet.GlobalElements[element.QualifiedName] as XmlSchemaElement;
                        return global ?? element;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A type already being written further up is not expanded again, so recursive schemas
        /// end.
        /// </summary>
        private static void WriteElement(XmlWriter writer, XmlSchemaElement particle, XmlSchemaElement element, bool isRoot, List<XmlSchemaType> typesInProgress)
        {
            XmlSchemaType type = element.ElementSchemaType;
            XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
            bool hasElementContent = complexType != null && HasElementContent(complexType.ContentTypeParticle);

            writer.WriteStartElement(element.QualifiedName.Name, element.QualifiedName.Namespace);

            if (!isRoot)
            {
                writer.WriteAttributeString(ElementProperties.REQUIRED, XmlConvert.ToString(particle.MinOccurs > 0));
                if (hasElementContent || IsMarkedAsNode(element))
                {
                    writer.WriteAttributeString(ElementProperties.NODE, string.Empty);
                }
                else
                {
                    WriteLeafSettings(writer, type);
                }
            }

            if (complexType != null)
            {
                foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values)
                {
                    if (attribute.Use != XmlSchemaUse.Prohibited)
                    {
                        writer.WriteAttributeString(attribute.QualifiedName.Name, attribute.QualifiedName.Namespace, string.Empty);
                    }
                }

                if (hasElementContent && !typesInProgress.Contains(complexType))
                {
                    typesInProgress.Add(complexType);
                    WriteParticle(writer, complexType.ContentTypeParticle, typesInProgress);
                    typesInProgress.Remove(complexType);
                }
            }

            writer.WriteEndElement();
        }

        private static void WriteParticle(XmlWriter writer, XmlSchemaParticle particle, List<XmlSchemaType> typesInProgress)
        {
            XmlSchemaElement element = particle as XmlSchemaElement;
            if (element != null)
            {
                WriteElement(writer, element, element, false, typesInProgress);
                return;
            }

            XmlSchemaGroupBase group = particle as XmlSchemaGroupBase;
            if (group != null)
            {
                foreach (XmlSchemaObject item in group.Items)
                {
                    XmlSchemaParticle child = item as XmlSchemaParticle;
                    if (child != null)
                    {
                        WriteParticle(writer, child, typesInProgress);
                    }
                }
            }
        }

        private static bool HasElementContent(XmlSchemaParticle particle)
        {
            if (particle is XmlSchemaElement)
            {
                return true;
            }
            XmlSchemaGroupBase group = particle as XmlSchemaGroupBase;
            if (group != null)
            {
                foreach (XmlSchemaObject item in group.Items)
                {
                    if (HasElementContent(item as XmlSchemaParticle))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The data structure editor marks its groups with a documentation entry reading NODE.
        /// </summary>
        private static bool IsMarkedAsNode(XmlSchemaElement element)
        {
            if (element.Annotation == null)
            {
                return false;
            }
            foreach (XmlSchemaObject item in element.Annotation.Items)
            {
                XmlSchemaDocumentation documentation = item as XmlSchemaDocumentation;
                if (documentation != null && documentation.Markup != null)
                {
                    foreach (XmlNode node in documentation.Markup)
                    {
                        if (node.Value == NODE_DOCUMENTATION || node.InnerText == NODE_DOCUMENTATION)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The type is the built-in type the element's simple type derives from; the facets are
        /// collected along the way, the nearest restriction first.
        /// </summary>
        private static void WriteLeafSettings(XmlWriter writer, XmlSchemaType type)
        {
            string maxLength = null;
            string pattern = null;
            XmlSchemaType current = type;

            while (current != null && current.QualifiedName.Namespace != XmlSchema.Namespace)
            {
                XmlSchemaSimpleType simpleType = current as XmlSchemaSimpleType;
                XmlSchemaSimpleTypeRestriction restriction = simpleType == null ? null : simpleType.Content as XmlSchemaSimpleTypeRestriction;
                if (restriction != null)
                {
                    foreach (XmlSchemaObject facet in restriction.Facets)
                    {
                        if (facet is XmlSchemaMaxLengthFacet && maxLength == null)
                        {
                            maxLength = ((XmlSchemaFacet)facet).Value;
                        }
                        else if (facet is XmlSchemaPatternFacet && pattern == null)
                        {
                            pattern = ((XmlSchemaFacet)facet).Value;
                        }
                    }
                }
                current = current.BaseXmlSchemaType;
            }

            string typeName = current == null ? "string" : current.QualifiedName.Name;
            writer.WriteAttributeString(ElementProperties.TYPE, XmlDataTypeUtils.XmlDataTypeToString(XmlDataTypeUtils.StringToXmlDataType(typeName)));
            if (maxLength != null)
            {
                writer.WriteAttributeString(ElementProperties.LENGTH, maxLength);
            }
            if (pattern != null)
            {
                writer.WriteAttributeString(ElementProperties.FORMAT, pattern);
            }
        }
    }
}
