// Stand-in for the host maker's DTL library, schema part (Dtl.Shared.Xml): turns a compiled schema set into
// the tree of its first global element (element names, children, attributes, whether each is required and
// whether an element carries text), as the tool's test dialog lists the values to enter.
using System.Collections.Generic;
using System.Xml.Schema;

namespace Dtl.Shared.Xml
{
    public class SchemaHelper
    {
        /// <summary>
        /// The tree of the first global element of the set's schemas, or null when there is none. The set is
        /// compiled first if it is not. A type met again below itself is not walked again.
        /// </summary>
        public SchemaNodeElementInfo ProcessSchemaSet(XmlSchemaSet schemaSet)
        {
            if (!schemaSet.IsCompiled)
            {
                schemaSet.Compile();
            }
            foreach (XmlSchema schema in schemaSet.Schemas())
            {
                foreach (XmlSchemaObject item in schema.Items)
                {
                    var element = item as XmlSchemaElement;
                    if (element != null)
                    {
                        return Walk(schemaSet, element, true, new HashSet<XmlSchemaType>());
                    }
                }
            }
            return null;
        }

        private static SchemaNodeElementInfo Walk(XmlSchemaSet schemaSet, XmlSchemaElement element, bool required, HashSet<XmlSchemaType> typesAbove)
        {
            if (!element.RefName.IsEmpty && schemaSet.GlobalElements.Contains(element.RefName))
            {
                element = (XmlSchemaElement)schemaSet.GlobalElements[element.RefName];
            }
            var info = new SchemaNodeElementInfo { Name = element.QualifiedName.Name, IsRequired = required };
            var complexType = element.ElementSchemaType as XmlSchemaComplexType;
            if (complexType == null)
            {
                info.HasText = true;
                return info;
            }
            info.HasText = complexType.ContentType == XmlSchemaContentType.TextOnly || complexType.ContentType == XmlSchemaContentType.Mixed;
            foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values)
            {
                info.Attributes.Add(new SchemaNodeElementInfo { Name = attribute.QualifiedName.Name, IsRequired = attribute.Use == XmlSchemaUse.Required, HasText = true });
            }
            if (typesAbove.Add(complexType))
            {
                AddChildren(schemaSet, complexType.ContentTypeParticle, true, info, typesAbove);
                typesAbove.Remove(complexType);
            }
            return info;
        }

        /// <summary>An element is required when it and every group around it must occur, and no choice is around it.</summary>
        private static void AddChildren(XmlSchemaSet schemaSet, XmlSchemaParticle particle, bool required, SchemaNodeElementInfo parent, HashSet<XmlSchemaType> typesAbove)
        {
            var element = particle as XmlSchemaElement;
            if (element != null)
            {
                parent.Nodes.Add(Walk(schemaSet, element, required && element.MinOccurs > 0, typesAbove));
                return;
            }
            var group = particle as XmlSchemaGroupBase;
            if (group != null)
            {
                bool groupRequired = required && group.MinOccurs > 0 && !(group is XmlSchemaChoice);
                foreach (XmlSchemaObject item in group.Items)
                {
                    var child = item as XmlSchemaParticle;
                    if (child != null)
                    {
                        AddChildren(schemaSet, child, groupRequired, parent, typesAbove);
                    }
                }
            }
        }
    }

    /// <summary>An element of a schema tree; its attributes are listed as nodes of the same kind.</summary>
    public class SchemaNodeElementInfo
    {
        public string Name { get; set; }
        public bool HasText { get; set; }
        public bool IsRequired { get; set; }
        public List<SchemaNodeElementInfo> Nodes { get; } = new List<SchemaNodeElementInfo>();
        public List<SchemaNodeElementInfo> Attributes { get; } = new List<SchemaNodeElementInfo>();
    }
}
