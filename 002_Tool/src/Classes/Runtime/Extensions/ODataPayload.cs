/*
 * Turns one Atom entry carrying OData content into a flat XML string in XmlOutput, along with the
 * entry's id, title, summary, updated and etag. Load copies the entry into an XmlDocument and
 * names the output root after the first category term. It then writes the header attributes, a
 * Links element, one Category element per category and a Properties element, whose nested values
 * WriteXml copies recursively. The namespace manager passed in must map the atom and m prefixes
 * that every XPath query here uses. ODataSyndicationExtension.Load creates one of these per entry
 * and later reads the ODataOriginalTypeName attributes written here.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Tool.Classes.Resources;
using Tool.Interfaces.Runtime;
using System.Xml.XPath;
using Tool.Classes.Runtime.Extensions;

namespace Tool.Classes.Runtime.Extensions
{
    public class ODataPayload : IXmlOutput
    {
        private const string ATOM_NS = "http://www.w3.org/2005/Atom";
        /// <summary>
        /// Namespace of the etag attribute read from the entry element itself; the XPath queries
        /// rely on the manager's m prefix instead.
        /// </summary>
        private const string ODATA_NS = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Kept as the element's text, not parsed as a date.
        /// </summary>
        public string Updated { get; set; }
        public string Etag { get; set; }
        /// <summary>
        /// Serialized result of Load without an XML declaration; left unchanged when the element is
        /// not an entry.
        /// </summary>
        public string XmlOutput { get; set; }

        public bool Load(XPathNavigator navigator, XmlNamespaceManager manager)
        {
            var entryDocumentElement = new XmlDocument();
            // The XmlDocument copy serves the XPath queries, while the navigator, still on the
            // entry element, serves GetNodeValue and the etag lookup.
            entryDocumentElement.LoadXml(navigator.OuterXml);

            // Any other element also returns true, without setting any property, so the caller
            // sees success either way.
            if (entryDocumentElement.DocumentElement.LocalName.ToLower() != "entry")
                return true;

            // GetNodeValue moves back to the parent after each read, which keeps the navigator on
            // the entry for the next call and for the etag lookup below.
            Id = GetNodeValue("id", navigator);
            Title = GetNodeValue("title", navigator);
            Description = GetNodeValue("summary", navigator);
            Updated = GetNodeValue("updated", navigator);
            Etag = navigator.GetAttribute("etag", ODATA_NS);

            // Only the first category's term names the output root; WriteCategory still copies
            // every category.
            var categoryNodes = entryDocumentElement.SelectNodes("//atom:entry/atom:category", manager);
            string contractOperationName = string.Empty;
            if (categoryNodes.Count > 0)
                contractOperationName = ExtensionHelper.GetAttrbiuteValue(categoryNodes[0], "term");
            if (contractOperationName == string.Empty)
                contractOperationName = "entry";
            else
            {
                // Keeps the text after the last dot, so a term of Model.Sales.Customer gives
                // Customer, and a term without dots is kept whole.
                var dotSplit = contractOperationName.Split('.');
                contractOperationName = dotSplit[dotSplit.Length - 1];
            }

            var createdDocument = new XmlDocument();
            var entryElement = createdDocument.CreateElement(contractOperationName);
            createdDocument.AppendChild(entryElement);

            // Attributes come first, then the Links, Category and Properties children in that
            // order, which fixes the layout of XmlOutput.
            WriteAttributes(entryElement);

            WriteLinks(entryElement, entryDocumentElement, manager);
            WriteCategory(entryElement, entryDocumentElement, manager);
            WriteProperties(entryElement, entryDocumentElement, manager);
            createdDocument.AppendChild(entryElement);

            XmlOutput = XmlToText(createdDocument);

            return true;
        }

        private void WriteProperties(XmlNode parent, XmlDocument entry, XmlNamespaceManager manager)
        {
            XmlNode propertiesElement = null;
            // Properties are looked for under atom:content first and directly under the entry
            // second.
            var propertyNodes = entry.SelectNodes("//atom:entry/atom:content/m:properties", manager);
            if (propertyNodes.Count > 0)
                propertiesElement = propertyNodes[0];
            else
            {
                propertyNodes = entry.SelectNodes("//atom:entry/m:properties", manager);
                if (propertyNodes.Count > 0)
                    propertiesElement = propertyNodes[0];
            }


            // An entry with neither layout ends Load with this exception, before Properties is
            // appended.
            if (propertiesElement == null)
                throw new ArgumentNullException("propertiesElement");
            XmlNode propertiesNode = parent.OwnerDocument.CreateElement("Properties");
            foreach (XmlNode node in propertiesElement.ChildNodes)
            {
                // Children that ExtensionHelper.ContainsOnlyText accepts become plain elements
                // holding their text, under their local name only.
                if (ExtensionHelper.ContainsOnlyText(node))
                {
                    XmlNode element = parent.OwnerDocument.CreateElement(node.LocalName);
                    element.InnerText = node.InnerText;
                    propertiesNode.AppendChild(element);
                }
                else
                {
                    XmlNode element = parent.OwnerDocument.CreateElement(node.LocalName);
                    // Looked up by qualified name, so the type is found only when the source
                    // writes it with the m prefix.
                    XmlAttribute type = (XmlAttribute)node.Attributes["m:type"];
                    if (type != null)
                    {
                        // ODataSyndicationExtension.WriteXmlNode writes this back as m:type and
                        // throws when a complex node lacks it.
                        XmlAttribute original = parent.OwnerDocument.CreateAttribute("ODataOriginalTypeName");
                        original.Value = type.Value;
                        element.Attributes.Append(original);
                    }

                    WriteXml(node, element);

                    propertiesNode.AppendChild(element);
                }
            }
            parent.AppendChild(propertiesNode);
        }

        private void WriteCategory(XmlNode parent, XmlDocument entry, XmlNamespaceManager manager)
        {
            // Each atom:category becomes a Category element directly under the root, not wrapped
            // like the links; the source needs both term and scheme.
            var attrs = new string[] { "term", "scheme" };
            var categoryNodeList = entry.SelectNodes("//atom:entry/atom:category", manager);
            foreach (XmlNode attr in categoryNodeList)
            {
                var content = parent.OwnerDocument.CreateElement("Category");

                foreach (var attribute in attrs)
                {
                    var n = parent.OwnerDocument.CreateAttribute(attribute);
                    n.Value = attr.Attributes[attribute].Value;
                    content.Attributes.Append(n);
                }
                parent.AppendChild(content);
            }
        }

        private void WriteLinks(XmlNode parent, XmlDocument entry, XmlNamespaceManager manager)
        {
            // Each link keeps only rel, title and href, all three of which the source link must
            // carry; an entry with no links still gets an empty Links element.
            var attrs = new string[] { "rel", "title", "href" };
            var links = parent.OwnerDocument.CreateElement("Links");
            var linkNodeList = entry.SelectNodes("//atom:entry/atom:link", manager);
            foreach (XmlNode node in linkNodeList)
            {
                var link = parent.OwnerDocument.CreateElement("link");
                foreach (var attr in attrs)
                {
                    var n = parent.OwnerDocument.CreateAttribute(attr);
                    n.Value = node.Attributes[attr].Value;
                    link.Attributes.Append(n);
                }
                links.AppendChild(link);
            }
            parent.AppendChild(links);
        }

        private string GetNodeValue(string nodeName, XPathNavigator navigator)
        {
            string value = string.Empty;
            // Only a direct child in the Atom namespace is read; a missing one yields an empty
            // string.
            if (navigator.MoveToChild(nodeName, ATOM_NS))
            {
                value = navigator.Value;
                navigator.MoveToParent();
            }
            return value;
        }

        private void WriteAttributes(XmlNode parent)
        {
            // Values left empty because the source lacked them still produce attributes, with
            // empty values.
            XmlAttribute id = parent.OwnerDocument.CreateAttribute("id");
            id.Value = Id;
            parent.Attributes.Append(id);

            id = parent.OwnerDocument.CreateAttribute("title");
            id.Value = Title;
            parent.Attributes.Append(id);

            id = parent.OwnerDocument.CreateAttribute("summary");
            id.Value = Description;
            parent.Attributes.Append(id);

            id = parent.OwnerDocument.CreateAttribute("updated");
            id.Value = Updated;
            parent.Attributes.Append(id);

            id = parent.OwnerDocument.CreateAttribute("etag");
            id.Value = Etag;
            parent.Attributes.Append(id);
        }

        private string XmlToText(XmlDocument createdDocument)
        {
            StringBuilder output = new StringBuilder();
            // The declaration is left out so the text can be reloaded with LoadXml, as
            // ODataSyndicationExtension.WriteOdataXml does.
            var writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true });
            createdDocument.WriteTo(writer);
            // Flush pushes the buffered output into the StringBuilder before it is read.
            writer.Flush();

            return output.ToString();
        }

        /// <summary>
        /// Repeats the loop in WriteProperties one level down, recursing until a node passes the
        /// text-only check, so nested complex values keep their shape.
        /// </summary>
        private void WriteXml(XmlNode propertiesElement, XmlNode parent)
        {
            if (propertiesElement == null)
                throw new ArgumentNullException("propertiesElement");
            foreach (XmlNode node in propertiesElement.ChildNodes)
            {
                if (ExtensionHelper.ContainsOnlyText(node))
                {
                    XmlNode element = parent.OwnerDocument.CreateElement(node.LocalName);
                    element.InnerText = node.InnerText;
                    parent.AppendChild(element);
                }
                else
                {
                    XmlNode element = parent.OwnerDocument.CreateElement(node.LocalName);
                    XmlAttribute type = (XmlAttribute)node.Attributes["m:type"];
                    if (type != null)
                    {
                        XmlAttribute original = parent.OwnerDocument.CreateAttribute("ODataOriginalTypeName");
                        original.Value = type.Value;
                        element.Attributes.Append(original);
                    }
                    WriteXml(node, element);

                    parent.AppendChild(element);
                }
            }
        }
    }
}
