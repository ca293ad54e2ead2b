#region Using directives

using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Serialization;

using Argotic.Common;
using Argotic.Extensions;
using Argotic.Syndication;
using Argotic.Extensions.Core;
using Tool.Interfaces.Runtime;

#endregion

namespace Tool.Classes.Runtime.Extensions
{
    /// <summary>
    /// Represents OData syndication extensions.
    /// </summary>
    [Serializable]
    internal class ODataSyndicationExtension : ISyndicationExtension, IXmlOutput
    {
        /// <summary>
        /// Load extension based on supplied a xml reader over the syndication extension state.
        /// </summary>
        /// <param name="reader">An <see cref="System.Xml.XmlReader"/> over the syndication extension state.</param>
        /// <returns>
        /// <b>true</b> if the extension state is loaded succesfully, false otherwise.
        /// </returns>
        /// <remarks>Specified only because so is the interface requirement.</remarks>
        public bool Load(XmlReader reader)
        {
            // Loading from a reader does nothing and always reports success; only the
            // IXPathNavigable overload fills XmlOutput.
            return true;
        }

        /// <summary>
        /// Load extension state based on supplied source.
        /// </summary>
        /// <param name="source">An <see cref="System.Xml.XPath.IXPathNavigable"/> over the syndication extension state.</param>
        /// <returns>
        ///   <b>true</b> if the extension state is loaded succesfully, <b>false</b> otherwise.
        /// </returns>
        public bool Load(IXPathNavigable source)
        {
            XPathNavigator navigator = source.CreateNavigator();
            // The Loaded event fires and true is returned only when the source was an entry.
            bool loaded = Load(navigator);

            if (loaded)
                OnExtensionLoaded(new SyndicationExtensionLoadedEventArgs(source, this));
            return loaded;
        }

        /// <summary>
        /// Occurs when the extension state is loaded.
        /// </summary>
        public event EventHandler<SyndicationExtensionLoadedEventArgs> Loaded;

        private string _odataContent;

        #region ISyndicationExtension Interface

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return "ODataSyndicationExtension"; } }

        /// <summary>
        /// Gets the Version.
        /// </summary>
        /// <value>The Version.</value>
        public Version Version { get { return new Version(1, 0, 0, 0); } }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get { return null; } }

        /// <summary>
        /// Gets the documentation.
        /// </summary>
        /// <value>The documentation.</value>
        public Uri Documentation { get { return null; } }

        /// <summary>
        /// Gets the namespace associated with this object.
        /// </summary>
        /// <value>The namespace associated with this object.</value>
        public string XmlNamespace { get { return @"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"; } }

        /// <summary>
        /// Gets the namespace prefix associated with this object.
        /// </summary>
        /// <value>The namespace prefix associated with this object.</value>
        public string XmlPrefix { get { return "m"; } }

       

        #endregion

        #region OData Implementation

        /// <summary>
        /// The OData namespace.
        /// </summary>
        public string OdataMetadataNamespace { get { return @"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"; } }

        /// <summary>
        /// The OData namespace prefix.
        /// </summary>
        public string OdataMetadataPrefix { get { return "m"; } }

        /// <summary>
        /// Gets the OData dataservices namespace.
        /// </summary>
        /// <value>The namespace.</value>
        public string OdataDataServicesNamespace { get { return @"http://schemas.microsoft.com/ado/2007/08/dataservices"; } }

        /// <summary>
        /// Gets the namespace prefix andssociated with this object.
        /// </summary>
        /// <value>The namespace prefix associated with this object.</value>
        public string OdataDataServicesPrefix { get { return "d"; } }

        /// <summary>
        /// Gets the default namespace.
        /// </summary>
        /// <value>The default namespace.</value>
        public string DefaultNamespace { get { return @"http://www.w3.org/2001/XMLSchema"; } }

        /// <summary>
        /// Gets the default namespace prefix.
        /// </summary>
        /// <value>The default namespace prefix.</value>
        public string DefaultNamespacePrefix { get { return "xs"; } }

        /// <summary>
        /// Gets or sets the Odata content.
        /// </summary>
        /// <value>The Odata content.</value>
        public string OdataContent { get { return _odataContent; } set { _odataContent = value; } }

        /// <summary>
        /// Gets the default scheme.
        /// </summary>
        /// <value>The default scheme.</value>
        public string DefaultScheme { get { return @"http://schemas.microsoft.com/ado/2007/08/dataservices/scheme"; } }

        #endregion

        #region IXmlOutput 

        /// <summary>
        /// Gets or sets the XML output.
        /// </summary>
        /// <value>The XML output.</value>
        public string XmlOutput { get; set; } 
          
        /// <summary>
        /// Creates extension namespace manager based on supplied navigator.
        /// </summary>
        /// <param name="navigator">An <see cref="System.Xml.XPath.XPathNavigator"/> to a syndication resource node.</param>
        /// <returns>A namespace manager supporting the OData syndication extension.</returns>
        public XmlNamespaceManager CreateNamespaceManager(XPathNavigator navigator)
        {
            XmlNamespaceManager manager = null;
            if (navigator == null)
                throw new ArgumentNullException("navigator");


            manager = new XmlNamespaceManager(navigator.NameTable);
            // This cast relies on GetNamespacesInScope returning a Dictionary instance; another
            // IDictionary implementation would make the cast throw.
            Dictionary<string, string> namespaces = (Dictionary<string, string>)navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);

            string prefix = string.Empty;
            // The default namespace in scope is bound to the "atom" prefix, because ODataPayload
            // queries use atom:entry; with no default namespace those queries cannot resolve that
            // prefix.
            if (namespaces.ContainsKey(prefix) == true)
            {
                string namespaceUri = namespaces[prefix];
                manager.AddNamespace("atom", namespaceUri);
            }

            manager.AddNamespace(OdataDataServicesPrefix, OdataDataServicesNamespace);
            manager.AddNamespace(OdataMetadataPrefix, OdataMetadataNamespace);
            // The arguments are in prefix, namespace order here, which is the reverse of the two
            // calls above, so "xs" ends up mapped to a namespace named by the XML Schema URI.
            manager.AddNamespace(DefaultNamespace, DefaultNamespacePrefix);


            return manager;
        }

        /// <summary>
        /// Determines whether this syndication extension exists in the source based on supplied navigator.
        /// </summary>
        /// <param name="source">An <see cref="System.Xml.XPath.XPathNavigator"/> over the syndication extension state.</param>
        /// <returns>
        /// <b>true</b> if the extension state exists in the source; otherwise, <b>false</b>.
        /// </returns>
        public bool ExistsInSource(XPathNavigator source)
        {
            bool exists = false;
            if (source == null)
                throw new ArgumentNullException("source");


            Dictionary<string, string> namespaces = (Dictionary<string, string>)source.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);
            // Either the metadata namespace URI or any namespace bound to the "m" prefix is taken
            // as evidence of the extension.
            if (namespaces.ContainsValue(this.XmlNamespace))
            {
                exists = true;
            }
            else if (namespaces.ContainsKey(this.XmlPrefix))
            {
                exists = true;
            }
            return exists;
        }
        /// <summary>
        /// Raises the <see cref="Loaded"/> event.
        /// </summary>
        /// <param name="e">A <see cref="SyndicationExtensionLoadedEventArgs"/> that contains the event data.</param>
        protected virtual void OnExtensionLoaded(SyndicationExtensionLoadedEventArgs e)
        {
            // Copying the handler first means that a handler removed on another thread between the
            // check and the call is never invoked as null.
            EventHandler<SyndicationExtensionLoadedEventArgs> temp = Loaded;
            if (temp != null)
            {
                temp(this, e);
            }
        }

        /// <summary>
        /// Load extension state based on supplied source.
        /// </summary>
        /// <param name="navigator">An <see cref="System.Xml.XPath.XPathNavigator"/> over the syndication extension state.</param>
        private bool Load(XPathNavigator navigator)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(navigator.OuterXml);

            // Non-entry sources return false and leave XmlOutput as it was.
            if (xmlDoc.DocumentElement.LocalName.ToLower() != "entry")
                return false;

            ODataPayload odataPayload = new ODataPayload();
            odataPayload.Load(navigator, CreateNamespaceManager(navigator));

            XmlOutput = odataPayload.XmlOutput;

            return true;
        }

        /// <summary>
        /// Generates an <see cref="System.Xml.XmlReader"/> for the syndication extension content and metadata.
        /// </summary>
        /// <param name="writer">An <see cref="System.Xml.XmlWriter"/> to write to.</param>
        public void WriteTo(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartElement(ExtensionHelper.CATEGORY);
            // The term comes from an ODataOriginalTypeName attribute on the root of XmlOutput;
            // WriteAttributes never adds one, so the term is empty unless it was set some other
            // way.
            writer.WriteAttributeString(ExtensionHelper.TERM, GetEntityQualifiedName());
            writer.WriteAttributeString(ExtensionHelper.SCHEME, DefaultScheme);
            writer.WriteEndElement(); // </category> 

            writer.WriteStartElement(ExtensionHelper.CONTENT);
            writer.WriteAttributeString(ExtensionHelper.TYPE, "application/xml");
            // Properties go under content with type application/xml, in the metadata namespace,
            // matching the first location ODataPayload reads.
            writer.WriteStartElement(ExtensionHelper.PROPERTIES, OdataMetadataNamespace);
            WriteOdataXml(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the odata XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private void WriteOdataXml(XmlWriter writer)
        {
            //Animal                            -> d:Animal
            //  May Kangaroo                    -> d:May
            //    Color Gray                    -> d:Color
            //    Weight 20                     -> d:Weight 
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XmlOutput);
            // Every root child is written, including the Links and Category elements produced on
            // load, not only the Properties wrapper.
            foreach(XmlNode node in doc.DocumentElement.ChildNodes)
            {
                WriteXmlNode(writer, node); 
            }
            
        }

        /// <summary>
        /// Gets the name of the entity qualified.
        /// </summary>
        /// <returns></returns>
        private string GetEntityQualifiedName()
        {
            string qualifiedName = string.Empty;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XmlOutput);

            foreach (XmlAttribute attr in doc.DocumentElement.Attributes)
            {
                if(attr.Name == "ODataOriginalTypeName")
                {
                    qualifiedName = attr.Value;
                    break;
                }
            }

            return qualifiedName;
        }
       

        /// <summary>
        /// Recursive method: Writes the xml node as odata element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="node">The node.</param>
        private void WriteXmlNode(XmlWriter writer, XmlNode node)
        {
            if (ContainsOnlyText(node))
            {
                // Leaf elements are written in the dataservices namespace under their local name,
                // with any attributes dropped.
                writer.WriteElementString(node.Name, this.OdataDataServicesNamespace, node.InnerText);
            }
            else
            {
                writer.WriteStartElement(node.Name, this.OdataDataServicesNamespace);

                // A non-leaf node without ODataOriginalTypeName stops the whole write; wrappers
                // built on load, such as Links or Properties, have no such attribute and reach
                // this check.
                if (node.Attributes[ExtensionHelper.ODATA_TYPE] == null)
                    throw new NullReferenceException(string.Format("\"{0}\" attribute is null although a complex type is passed", ExtensionHelper.ODATA_TYPE));

                // The stored type name is written back as the m:type attribute.
                writer.WriteAttributeString("type", this.OdataMetadataNamespace, node.Attributes[ExtensionHelper.ODATA_TYPE].Value);


                foreach (XmlNode child in node.ChildNodes)
                {
                    WriteXmlNode(writer, child);
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Contains the node only text of contains it nodes.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private bool ContainsOnlyText(XmlNode node)
        {
            // Same rule as ExtensionHelper.ContainsOnlyText: no children, or exactly one text
            // child, counts as a leaf; a CDATA or whitespace child does not.
            return node.ChildNodes.Count == 0 || (node.ChildNodes.Count == 1 && node.FirstChild.NodeType == XmlNodeType.Text);
        }

        /// <summary>
        /// Generates an <see cref="System.Xml.XmlReader"/> for the syndication extension XML namespace declaration.
        /// </summary>
        /// <param name="writer">An <see cref="System.Xml.XmlWriter"/> to write to.</param>
        public void WriteXmlNamespaceDeclaration(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Declares the m and d prefixes on the enclosing element so the properties written in
            // WriteTo can use them.
            writer.WriteAttributeString("xmlns", this.OdataMetadataPrefix, null, this.OdataMetadataNamespace);
            writer.WriteAttributeString("xmlns", this.OdataDataServicesPrefix, null, this.OdataDataServicesNamespace);
        }
       

        #endregion


    }
}
