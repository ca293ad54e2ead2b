#region Using directives

using System;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using System.Text;
using Tool.Interfaces.Runtime;

#endregion

namespace Tool.Classes.Runtime.Extensions
{
    /// <summary>
    /// Represents an ODataPayload.
    /// </summary>
    public class ODataPayload : IXmlOutput
    {
        #region Private Content

        #region Constants

        /// <summary>
        /// ATOM Pub namespace.
        /// </summary>
        private const string ATOM_NS = @"http://www.w3.org/2005/Atom";

        /// <summary>
        /// OData namespace.
        /// </summary>
        private const string ODATA_NS = @"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        #endregion Constants

        #endregion Private Content 

         /// <summary>
        /// Gets or sets the Id associated with this <see cref="ODataPayload"/>.
        /// </summary>
        /// <value>The Id associated with this <see cref="ODataPayload"/>.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the title of this <see cref="ODataPayload"/>.
        /// </summary>
        /// <value>The title of this <see cref="ODataPayload"/>.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description of this <see cref="ODataPayload"/>.
        /// </summary>
        /// <value>The description of this <see cref="ODataPayload"/>.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the updated date of this <see cref="ODataPayload"/>.
        /// </summary>
        /// <value>The updated date of this <see cref="ODataPayload"/>.</value>
        public string Updated { get; set; }

        /// <summary>
        /// Gets or sets the Etag for concurrency checking.
        /// </summary>
        /// <value>The Etag for concurrency checking.</value>
        public string Etag { get; set; }

        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>The output.</value>
        public string XmlOutput { get; set; }
       

        #region IXmlOutput Interface

        /// <summary>
        /// Loads the object from XmlNavigator input.
        /// </summary>
        /// <param name="navigator">Navigator pointing to the XML</param>
        /// <param name="manager">The manager.</param>
        /// <returns>
        ///    <c>true</c> if data was successfully loaded; otherwise, <c>false</c>.
        /// </returns>
        public bool Load(XPathNavigator navigator, XmlNamespaceManager manager)
        {
            // The navigator's node is copied into a private document so XPath with the caller's
            // namespace manager can run without moving the navigator; the Atom fields are read
            // through the navigator itself.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(navigator.OuterXml);

            // Anything that is not an entry, such as a feed, is accepted but leaves every property
            // and XmlOutput unchanged.
            if (xmlDoc.DocumentElement.LocalName.ToLower() != "entry")
                return true;

             // GetNodeValue returns the navigator to the entry after each read, so these five
             // reads all start from the same node; a missing child yields an empty string.
             Id = GetNodeValue("id", navigator);
             Title = GetNodeValue("title", navigator);
             Description = GetNodeValue("summary", navigator);
             Updated = GetNodeValue("updated", navigator);
             Etag = navigator.GetAttribute("etag", ODATA_NS);

            // The "atom" prefix must already be registered in the manager; without it this query
            // throws an XPath exception.
            XmlNodeList nodes = xmlDoc.SelectNodes("//atom:entry/atom:category", manager);
             
            string entityType = string.Empty;
            // Only the first category names the root element; any further categories are still
            // copied by WriteCategory.
            if (nodes.Count > 0)
                entityType = ExtensionHelper.GetAttrbiuteValue(nodes[0],"term");

            if (entityType == string.Empty)
            {
                // With no category, or an empty term, the root element is named "entry".
                entityType = "entry";
            }
            else
            {
                // The term is reduced to its last dotted segment, for example "Model.Animal"
                // becomes root element "Animal"; a term with no dot is used as it is.
                string[] categories = entityType.Split(new char[] { '.' });
                entityType = categories[categories.Length - 1];
            }

            XmlDocument createdDocument = new XmlDocument();
            // The term segment becomes an element name, so a segment that is not a valid XML name
            // makes CreateElement throw.
            var parent = createdDocument.CreateElement(entityType);
            createdDocument.AppendChild(parent);

            // Attributes go first, then Links, the Category elements and Properties; WriteXmlNode
            // writes back every root child in this order.
            WriteAttributes(parent);

            WriteLinks(parent, xmlDoc, manager);
            WriteCategory(parent, xmlDoc, manager);
            WriteProperties(parent, xmlDoc, manager);

            // The parent is already the document element, so appending it again only moves it to
            // the same place.
            createdDocument.AppendChild(parent);

            XmlOutput = XmlToText(createdDocument);
            return true;
        }

        

        

        /// <summary>
        /// Writes the entity properties in ODataPayload.Properties.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="entry">The entity/entry.</param>
        /// <param name="manager">The manager.</param>
        private void WriteProperties(XmlNode parent, XmlDocument entry, XmlNamespaceManager manager)
        {
            // Properties are taken from content/m:properties first, and otherwise from an
            // m:properties element placed directly under the entry.
            XmlNode propertiesElement = null;
            XmlNodeList propertiesList = entry.SelectNodes("//atom:entry/atom:content/m:properties", manager);
            
            if (propertiesList.Count > 0)
            {
                propertiesElement = propertiesList[0];    
            }
            else
            {
                propertiesList = entry.SelectNodes("//atom:entry/m:properties", manager);
                if (propertiesList.Count > 0)
                    propertiesElement = propertiesList[0];
            }
                

            // An entry with neither properties location fails the whole load instead of producing
            // output without Properties.
            if (propertiesElement == null)
                throw new ArgumentNullException("propertiesElement");

            //the wrapper properties element
            XmlNode properties = parent.OwnerDocument.CreateElement("Properties");
            foreach (XmlNode child in propertiesElement.ChildNodes)
            {
                // A leaf property keeps only its local name and text; the namespace prefix and any
                // m:type or m:null attribute are lost.
                if (ExtensionHelper.ContainsOnlyText(child))
                {
                    XmlNode group = parent.OwnerDocument.CreateElement(child.LocalName);
                    group.InnerText = child.InnerText;
                    properties.AppendChild(group);
                }
                else
                {
                    // A complex property keeps its m:type as an ODataOriginalTypeName attribute,
                    // which WriteXmlNode needs when writing back.
                    XmlNode group = parent.OwnerDocument.CreateElement(child.LocalName);

                    // The lookup uses the qualified name "m:type", so it only matches when the
                    // source actually uses the "m" prefix.
                    XmlAttribute type = child.Attributes[ExtensionHelper.M_TYPE];
                    if(type!=null)
                    {
                        XmlAttribute originalType = parent.OwnerDocument.CreateAttribute(ExtensionHelper.ODATA_TYPE);
                        originalType.Value = type.Value;
                        group.Attributes.Append(originalType);    
                    }

                    //process the child: recursive
                    WriteXml(child, group);

                    properties.AppendChild(group);
                }
            }

            parent.AppendChild(properties);
        }


        /// <summary>
        /// Writes the category element.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="entry">The entity/entry.</param>
        /// <param name="manager">The manager.</param>
        private void WriteCategory(XmlNode parent, XmlDocument entry, XmlNamespaceManager manager)
        {
            string[] attributes = new string[] { ExtensionHelper.TERM, ExtensionHelper.SCHEME };
            XmlNodeList categories = entry.SelectNodes("//atom:entry/atom:category", manager);
            // Every category is copied, not just the first one that named the root element.
            foreach (XmlNode c in categories)
            {
                XmlNode category = parent.OwnerDocument.CreateElement("Category");
                foreach (string att in attributes)
                {
                    XmlAttribute a = parent.OwnerDocument.CreateAttribute(att);
                    // A category without a term or a scheme attribute makes this lookup null and
                    // throws a NullReferenceException.
                    a.Value = c.Attributes[att].Value;
                    category.Attributes.Append(a);
                }

                parent.AppendChild(category);
            }
        }

        /// <summary>
        /// Writes the found links.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="entry">The entity/entry.</param>
        /// <param name="manager">The manager.</param>
        private void WriteLinks(XmlNode parent, XmlDocument entry, XmlNamespaceManager manager)
        {
            string[] attributes = new string[] {
                "rel",
                "title",
                "href"
            };

            // The Links wrapper is always added, even when the entry has no links.
            XmlNode links = parent.OwnerDocument.CreateElement("Links");
            XmlNodeList linksList = entry.SelectNodes("//atom:entry/atom:link", manager);
            foreach (XmlNode l in linksList)
            {                
                XmlNode link = parent.OwnerDocument.CreateElement("link");
                foreach (string att in attributes)
                {
                    XmlAttribute a = parent.OwnerDocument.CreateAttribute(att);
                    // Each link must have rel, title and href; a missing one throws a
                    // NullReferenceException.
                    a.Value = l.Attributes[att].Value;
                    link.Attributes.Append(a); 
                }

                links.AppendChild(link);
            }

            parent.AppendChild(links);
        }

        /// <summary>
        /// Gets value of the node with the specified name.
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="navigator">The navigator.</param>
        /// <returns></returns>
        private string GetNodeValue(string nodeName, XPathNavigator navigator)
        {
            string NodeValue = string.Empty;
            // The navigator must be positioned on the entry; after a match it moves back to the
            // parent, so the caller's position is preserved.
            if (navigator.MoveToChild(nodeName, ATOM_NS))
            {
                NodeValue = navigator.Value;
                navigator.MoveToParent();
            }
            return NodeValue;
        }

        /// <summary>
        /// Writes all attributes of the element.
        /// </summary>
        /// <param name="parent">The parent.</param>
        private void WriteAttributes(XmlNode parent)
        {
            // All five attributes are always written; a null property gives an empty attribute
            // value.
            XmlAttribute idAttr = parent.OwnerDocument.CreateAttribute("id");
            idAttr.Value = Id;
            parent.Attributes.Append(idAttr);

            XmlAttribute titleAttr = parent.OwnerDocument.CreateAttribute("title");
            titleAttr.Value = Title;
            parent.Attributes.Append(titleAttr);

            XmlAttribute summaryAttr = parent.OwnerDocument.CreateAttribute("summary");
            summaryAttr.Value = Description;
            parent.Attributes.Append(summaryAttr);

            XmlAttribute updatedAttr = parent.OwnerDocument.CreateAttribute("updated");
            updatedAttr.Value = Updated;
            parent.Attributes.Append(updatedAttr);

            XmlAttribute etagAttr = parent.OwnerDocument.CreateAttribute("etag");
            etagAttr.Value = Etag;
            parent.Attributes.Append(etagAttr);
        }

        /// <summary>
        /// Returns the Xml string of the given document.
        /// </summary>
        /// <param name="createdDocument">The created document.</param>
        /// <returns>Returns the Xml string of the given document..</returns>
        private string XmlToText(XmlDocument createdDocument)
        {
            StringBuilder sb = new StringBuilder();
            // The XML declaration is left out so the text can be loaded again by
            // XmlDocument.LoadXml or placed inside other markup.
            XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true });
            createdDocument.WriteTo(xw);
            xw.Flush();

            return sb.ToString();
        }

        #endregion
        
        #region Private Method

      

        /// <summary>
        /// Process the properties node: whether to create a new wrapper nodeor it contains only a primitive text.
        /// </summary>
        /// <param name="propertiesElement">The Properties element containing the resource properties.</param>
        /// <param name="parent">The parent.</param>
        private void WriteXml(XmlNode propertiesElement, XmlNode parent)
        {
            if (propertiesElement == null)
                throw new ArgumentNullException("propertiesElement");

            foreach (XmlNode child in propertiesElement.ChildNodes)
            {
                // Text, whitespace and comment children of a complex property are skipped; only
                // elements are copied.
                if (child is XmlElement)
                {
                    // An element with no children counts as a leaf and produces an empty element
                    // with no type attribute.
                    if (ExtensionHelper.ContainsOnlyText(child)) 
                    {
                        XmlNode group = parent.OwnerDocument.CreateElement(child.LocalName);
                        group.InnerText = child.InnerText;
                        parent.AppendChild(group);
                    }
                    else
                    {
                        XmlNode group = parent.OwnerDocument.CreateElement(child.LocalName);

                        XmlAttribute type = child.Attributes[ExtensionHelper.M_TYPE];
                        if (type != null)
                        {
                            XmlAttribute originalType = parent.OwnerDocument.CreateAttribute(ExtensionHelper.ODATA_TYPE);
                            originalType.Value = type.Value;
                            group.Attributes.Append(originalType);
                        }

                        //process the child: recursive
                        WriteXml(child, group);

                        parent.AppendChild(group);
                    }
                }
            }
        }

        
        #endregion
    }
}
