using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.XPath;
using Argotic.Extensions;
using Tool.Interfaces.Runtime;

namespace Tool.Classes.Runtime.Extensions
{
    /// <summary>
    /// Specifies an OData extension used to represent information about syndication content in an entry
    /// </summary>
    [Serializable]
    internal class ODataSyndicationExtension : ISyndicationExtension, IXmlOutput
    {
        #region - ISyndicationExtension -
        /// <summary>
        /// Stored but never read by the loading or writing paths below.
        /// </summary>
        string _odataContent;

        /// <summary>
        /// A name that uniquely identifies the extension type
        /// </summary>
        /// <value>A name that uniquely identifies the extension type</value>
        public string Name
        {
            get { return "ODataSyndicationExtension"; }
        }
        /// <summary>
        /// Schema version of the syndication extension
        /// </summary>
        /// <value>Schema version of the syndication extension</value>
        public Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }
        /// <summary>
        /// A description of syndication extension's purpose and semantics
        /// </summary>
        /// <value>A description of syndication extension's purpose and semantics</value>
        /// <remarks>If none is given, a value of <see langword="null"/> is returned</remarks>
        public string Description
        {
            get { return null; }
        }
        /// <summary>
        /// A URL pointing to human readable documentation for the extension
        /// </summary>
        /// <value>A URL pointing to human readable documentation for the extension</value>
        /// <remarks>If none is given, a value of <see langword="null"/> is returned</remarks>
        public Uri Documentation
        {
            get { return null; }
        }
        /// <summary>
        /// A URI that specifies the XML namespace (or <see cref="string.Empty"/>) used by the elements in the extension
        /// </summary>
        /// <value>A URI that specifies the XML namespace (or <see cref="string.Empty"/>) used by the elements in the extension</value>
        public string XmlNamespace
        {
            get { return "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"; }
        }
        /// <summary>
        /// A prefix alias mapped to <see cref="XmlNamespace"/> used to uniquely identify the extension (or <see cref="string.Empty"/>)
        /// </summary>
        /// <value>A prefix alias mapped to <see cref="XmlNamespace"/> used to uniquely identify the extension (or <see cref="string.Empty"/>)</value>
        public string XmlPrefix
        {
            get { return "m"; }
        }
        #endregion


        #region - OdataNamespaces -
        /// <summary>
        /// Odata Metadata namespace
        /// </summary>
        public string OdataMetadataNamespace
        {
            get { return "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"; }
        }

        /// <summary>
        /// Odata Metadata prefix
        /// </summary>
        public string OdataMetadataPrefix
        {
            get { return "m"; }
        }

        /// <summary>
        /// Odata DataServices namespace
        /// </summary>
        public string OdataDataServicesNamespace
        {
            get { return "http://schemas.microsoft.com/ado/2007/08/dataservices"; }
        }

        /// <summary>
        /// Odata DataServices prefix
        /// </summary>
        public string OdataDataServicesPrefix
        {
            get { return "d"; }
        }

        /// <summary>
        /// XML Schema namespace
        /// </summary>
        public string DefaultNamespace
        {
            get { return "http://www.w3.org/2001/XMLSchema"; }
        }

        /// <summary>
        /// XML Schema prefix
        /// </summary>
        public string DefaultNamespacePrefix
        {
            get { return "xs"; }
        }

        /// <summary>
        /// The odata data stream
        /// </summary>
        public string OdataContent
        {
            get { return _odataContent; }
            set { _odataContent = value; }
        }

        /// <summary>
        /// The category scheme
        /// </summary>
        public string DefaultScheme
        {
            get { return "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme"; }
        }
        #endregion

        public string XmlOutput { get; set; }

        /// <summary>
        /// Creates the XmlNamespace manager to be used when parsing an entry.
        /// </summary>
        /// <param name="navigator">The XPathNavigator describing the current element context.</param>
        /// <returns>An XmlNamespaceManager to be used when parsing an entry.</returns>
        /// <remarks>This is made available so that extensions that use namespaces other than 'atom' for the default entry name can override it.</remarks>
        public XmlNamespaceManager CreateNamespaceManager(XPathNavigator navigator)
        {
            XmlNamespaceManager nsmgr = null;

            if (navigator == null) { throw new ArgumentNullException("navigator"); }

            nsmgr = new XmlNamespaceManager(navigator.NameTable);

            // The cast relies on GetNamespacesInScope returning a Dictionary; another IDictionary
            // type would make it throw.
            var namespaces = (Dictionary<string, string>)navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);

            var ns = string.Empty;
            // The default namespace in scope, normally the Atom one, is bound to "atom" so that
            // the XPath queries in ODataPayload can match unprefixed entry elements.
            if (namespaces.ContainsKey(ns))
            {
                string uri = namespaces[ns];
                // If no default namespace is in scope, "atom" stays unbound and the ODataPayload
                // queries that use it fail.
                nsmgr.AddNamespace("atom", uri);
            }
            nsmgr.AddNamespace(OdataDataServicesPrefix, OdataDataServicesNamespace);
            nsmgr.AddNamespace(OdataMetadataPrefix, OdataMetadataNamespace);
            // Arguments run URI first, prefix second, so the schema URI itself is used as the
            // prefix and "xs" as the namespace.
            nsmgr.AddNamespace(DefaultNamespace, DefaultNamespacePrefix);

            return nsmgr;
        }

        /// <summary>
        /// Determines whether the syndication extension is present within the specified syndication content source
        /// </summary>
        /// <param name="source">A <see cref="XPathNavigator"/> that specifies the syndication content source being examined</param>
        /// <returns><see langword="true"/> if syndication extension is present within the specified syndication content source; otherwise <see langword="false"/></returns>
        /// <exception cref="ArgumentNullException">
        ///     <para>
        ///         <paramref name="source"/> is <see langword="null"/>
        ///     </para>
        /// </exception>
        public bool ExistsInSource(XPathNavigator source)
        {
            bool exists = false;

            if (source == null) { throw new ArgumentNullException("source"); }

            var namespaces = (Dictionary<string, string>)source.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);
            // Detection succeeds either when the metadata URI is declared under any prefix or when
            // any namespace is bound to "m".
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
        /// Loads the extension properties from the given XML reader
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> to read extension from</param>
        /// <returns><see langword="true"/> if extension properties loaded successfully; otherwise <see langword="false"/></returns>
        public bool Load(XmlReader reader)
        {
            // Reader-based loading is not supported; it reports success and loads nothing.
            return true;
        }

        /// <summary>
        /// Loads the extension properties from the given XML object.
        /// </summary>
        /// <param name="source">An <see cref="IXPathNavigable"/> object that contains syndication content.</param>
        /// <returns><see langword="true"/> if extension properties are loaded successfully; otherwise <see langword="false"/>.</returns>
        /// <remarks>If the extension does not exist in <paramref name="source"/>, nothing is loaded.</remarks>
        public bool Load(IXPathNavigable source)
        {
            XPathNavigator navigator = source.CreateNavigator();

            // The Loaded event fires and true is returned only when the source was an entry.
            bool loaded = this.Load(navigator);

            if (loaded)
                this.OnExtensionLoaded(new SyndicationExtensionLoadedEventArgs(source, this));

            return loaded;
        }

        /// <summary>
        /// Represents the delegate that is responsible for handling the actions that occur
        /// after an extension is loaded
        /// </summary>
        public event EventHandler<SyndicationExtensionLoadedEventArgs> Loaded;

        /// <summary>
        /// Raises <see cref="ODataSyndicationExtension.Loaded"/> event.
        /// </summary>
        /// <param name="e">A <see cref="SyndicationExtensionLoadedEventArgs"/> that contains the event data.</param>
        protected virtual void OnExtensionLoaded(SyndicationExtensionLoadedEventArgs e)
        {
            EventHandler<SyndicationExtensionLoadedEventArgs> handler = this.Loaded;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Loads the extension properties from the given XPath navigator.
        /// </summary>
        /// <param name="navigator"></param>
        /// <returns><see langword="true"/> if extension properties are loaded successfully; otherwise <see langword="false"/>.</returns>
        private bool Load(XPathNavigator navigator)
        {
            //check if it is the wrong element type
            var document = new System.Xml.XmlDocument();
            document.LoadXml(navigator.OuterXml);

            // Repeats the check made in ODataPayload.Load, so a non-entry element skips creation
            // of the namespace manager and the payload, and reports that nothing was loaded.
            if (document.DocumentElement.LocalName.ToLower() != "entry")
                return false;

            var rowData = new ODataPayload();
            rowData.Load(navigator, this.CreateNamespaceManager(navigator));
            XmlOutput = rowData.XmlOutput;
            return true;
        }

        /// <summary>
        /// XmlOutput must hold the flattened document from a Load; LoadXml in the two helpers fails
        /// on null.
        /// </summary>
        public void WriteTo(XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            writer.WriteStartElement("category");
            // The term comes from the root's ODataOriginalTypeName attribute; ODataPayload.Load
            // never puts that attribute on the root, so for its output the term is empty.
            writer.WriteAttributeString("term", GetEntityQualifiedName());
            writer.WriteAttributeString("scheme", DefaultScheme);
            writer.WriteEndElement();

            writer.WriteStartElement("content");
            writer.WriteAttributeString("type", "application/xml");

            // Elements written without a namespace stay in whatever default namespace the
            // enclosing entry has in scope.
            writer.WriteStartElement("properties", OdataMetadataNamespace);
            WriteOdataXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        private void WriteOdataXml(XmlWriter writer)
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(XmlOutput);
            // Only child elements of the root are written, so the id, title, summary, updated and
            // etag attributes are not carried back.
            foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
            {
                WriteXmlNode(writer, node);
            }
        }

        private string GetEntityQualifiedName()
        {
            var name = string.Empty;

            var axml = new System.Xml.XmlDocument();
            axml.LoadXml(XmlOutput);
            foreach (System.Xml.XmlAttribute attr in axml.DocumentElement.Attributes)
            {
                if (attr.Name == "ODataOriginalTypeName")
                {
                    name = attr.Value;
                    break;
                }
            }
            return name;
        }

        private void WriteXmlNode(XmlWriter writer, System.Xml.XmlNode node)
        {
            if (ContainsOnlyText(node))
            {

                // Leaf properties go into the data services namespace and are written with their
                // text only.
                writer.WriteElementString(node.Name, OdataDataServicesNamespace, node.InnerText);
                return;


            }
            writer.WriteStartElement(node.Name, OdataDataServicesNamespace);

            // A complex property must keep the ODataOriginalTypeName added by ODataPayload, or
            // writing stops here.
            if (node.Attributes["ODataOriginalTypeName"] == null)
                throw new NullReferenceException(string.Format("\"{0}\" attribute is null although a complex type is passed", "ODataOriginalTypeName"));
            writer.WriteAttributeString("type", OdataMetadataNamespace, node.Attributes["ODataOriginalTypeName"].Value);
            foreach (System.Xml.XmlNode childNode in node.ChildNodes)
            {
                WriteXmlNode(writer, childNode);
            }
            writer.WriteEndElement();



        }

        private bool ContainsOnlyText(System.Xml.XmlNode node)
        {
            // An element with no children, or with a single text child, counts as a leaf;
            // whitespace or comment siblings make it complex.
            return ((node.ChildNodes.Count == 0) || ((node.ChildNodes.Count == 1) && (node.FirstChild.NodeType == System.Xml.XmlNodeType.Text)));
        }

        /// <summary>
        /// Writes the OData namespaces to the specified Atom 1.0 <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The XML writer the OData namespaces are written to.</param>
        public void WriteXmlNamespaceDeclaration(XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            // These declarations let the writer bind m and d when the properties are written
            // later.
            writer.WriteAttributeString("xmlns", this.OdataMetadataPrefix, null, this.OdataMetadataNamespace);
            writer.WriteAttributeString("xmlns", this.OdataDataServicesPrefix, null, this.OdataDataServicesNamespace);
        }
    }
}
