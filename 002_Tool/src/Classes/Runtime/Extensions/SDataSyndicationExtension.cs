#region Using Directives

using System;

using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.XPath;
using Argotic.Extensions;
using Tool.Interfaces.Runtime;
using System.Collections.Generic;
using Tool.Classes.Runtime.Extensions;

#endregion

namespace Tool.Classes.Runtime.Extensions
{
    /// <summary>
    /// Specifies an SData extension used to represent information about syndication content in an entry
    /// </summary>
    internal class SDataSyndicationExtension : ISyndicationExtension, IXmlOutput
    {
        /// <summary>
        /// Reads SData payloads from Atom entries into plain unqualified XML, and writes such XML
        /// back as an SData payload with optional httpMethod and ifMatch elements.
        /// </summary>
        private const string SCHEMA_INSTANCE = "http://www.w3.org/2001/XMLSchema-instance";
        private const string HTTP_SCHEMA_NS = "http://schemas.sage.com/sdata/http/2008/1";
        private const string HTTP_NS_PREFIX = "http";
        private const string PAYLOAD_XPATH = "sdata:payload/*";
        private const string ETAG_XPATH = "http:etag";
        private const string ELEMENT_NAMESPACE_ATTRIBUTE = "QualifiedNamespace";
        /// <summary>
        /// Counter for generated "p" prefixes; it increases on each call that needs a prefix, even
        /// when the namespace already has one, so numbers can skip.
        /// </summary>
        private int _lastUsedPrefix;
        private string _xmlOutput;

        public List<QualifiedName> Namespaces { get; set; }
        public string PluralResourceName { get; set; }
        public bool IsFeed { get; set; }
        public string OperationType { get; set; }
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

            var namespaces = (Dictionary<string, string>)navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);

            var ns = string.Empty;
            // The default namespace in scope is bound to "atom"; the relative XPath queries in
            // this class use only the sdata and http prefixes.
            if (namespaces.ContainsKey(ns))
            {
                string uri = namespaces[ns];
                nsmgr.AddNamespace("atom", uri);
            }

            nsmgr.AddNamespace(this.XmlPrefix, this.XmlNamespace);
            nsmgr.AddNamespace(HTTP_NS_PREFIX, HTTP_SCHEMA_NS);

            return nsmgr;
        }

        /// <summary>
        /// A description of syndication extension's purpose and semantics
        /// </summary>
        /// <value>A description of syndication extension's purpose and semantics</value>
        /// <remarks>If none is given, a value of <see langword="null"/> is returned</remarks>
        public string Description
        {
            get { return "SDATA Extension"; }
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

            // Unlike the OData counterpart, this overload passes on the result of the private
            // Load, which is always true.
            bool extensionLoaded = this.Load(navigator);

            this.OnExtensionLoaded(new SyndicationExtensionLoadedEventArgs(source, this));

            return extensionLoaded;
        }

        /// <summary>
        /// Loads the extension properties from the given XPath navigator.
        /// </summary>
        /// <param name="navigator"></param>
        /// <returns><see langword="true"/> if extension properties are loaded successfully; otherwise <see langword="false"/>.</returns>
        private bool Load(XPathNavigator navigator)
        {
            var etag = string.Empty;
            var payloadXml = string.Empty;
            var document = new XmlDocument();
            document.LoadXml(navigator.OuterXml);

            // Elements other than entries leave XmlOutput and PluralResourceName unchanged.
            if (document.DocumentElement.LocalName.ToLower() != "entry")
                return true;

            if (navigator.HasChildren)
            {
                var namespaceManager = this.CreateNamespaceManager(navigator);
                var etagElement = navigator.SelectSingleNode(ETAG_XPATH, namespaceManager);
                if (etagElement != null)
                    etag = etagElement.Value;
                // Only the first element under sdata:payload is read.
                var payloadElement = navigator.SelectSingleNode(PAYLOAD_XPATH, namespaceManager);
                if (payloadElement != null)
                {
                    var payload = new SDataPayload();
                    payload.Load(payloadElement, namespaceManager);

                    PluralResourceName = GetPluralResourceName(payload);

                    // Namespaces are stripped first so that RemoveEmpty can find the "nil"
                    // attribute by its local name.
                    payloadXml = ToLocalName(payload.XmlOutput);
                    payloadXml = RemoveEmpty(payloadXml);
                    // The etag comes from http:etag on the entry and is added as a root attribute
                    // only when present.
                    if (!string.IsNullOrEmpty(etag))
                        XmlOutput = AddAttribute(payloadXml, "etag", etag);
                    else
                        XmlOutput = payloadXml;
                }
            }
            return true;
        }

        private string GetPluralResourceName(SDataPayload payload)
        {
            var result = payload.PluralResourceName;
            if (string.IsNullOrEmpty(result))
                result = string.Format("{0}s", payload.ResourceName);
            return result;
        }

        private string AddAttribute(string xml, string name, string value)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            var etag = document.CreateAttribute(name);
            etag.Value = value;
            document.DocumentElement.Attributes.Append(etag);
            return document.OuterXml;
        }

        /// <summary>
        /// Removes every element whose nil attribute is true, at any depth; removal is deferred
        /// until after the walk because changing ChildNodes during enumeration would break the
        /// loop.
        /// </summary>
        private string RemoveEmpty(string xml)
        {
            var namespaceToRemove = new List<XmlNode>();
            var node = new XmlDocument();
            node.LoadXml(xml);
            foreach (XmlNode childNode in node.DocumentElement)
            {
                if (HasAttribute("nil", childNode))
                {
                    // The nil value may be "true", "false", "1" or "0".
                    if (IsNilValue(childNode.Attributes["nil"].Value))
                        namespaceToRemove.Add(childNode);
                }
                else if (childNode.HasChildNodes)
                {
                    foreach (XmlNode t in childNode.ChildNodes)
                    {
                        RemoveEmpty(t, namespaceToRemove);
                    }
                }
            }
            foreach (var n in namespaceToRemove)
            {
                n.ParentNode.RemoveChild(n);
            }
            return node.OuterXml;
        }
        private void RemoveEmpty(XmlNode node, List<XmlNode> nodesToRemove)
        {
            if (HasAttribute("nil", node))
            {
                if (IsNilValue(node.Attributes["nil"].Value))
                    nodesToRemove.Add(node);
            }
            else if (node.HasChildNodes)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    RemoveEmpty(n, nodesToRemove);
                }
            }
        }

        private string ToLocalName(string xml)
        {
            var node = new XmlDocument();
            node.LoadXml(xml);

            XmlDocument createdDocument = new XmlDocument();
            XmlElement root = createdDocument.CreateElement(node.DocumentElement.LocalName);

            foreach (XmlAttribute attr in node.DocumentElement.Attributes)
            {
                // Namespace declarations are dropped and prefixed attributes lose their prefix, so
                // same-named attributes from different namespaces can collide.
                if (!attr.Name.StartsWith("xmlns"))
                {
                    XmlAttribute attribute = createdDocument.CreateAttribute(attr.LocalName);
                    attribute.Value = attr.Value;
                    root.Attributes.Append(attribute);
                }
            }
            foreach (XmlNode childNode in node.DocumentElement.ChildNodes)
            {
                ToLocalName(childNode, root);
            }
            createdDocument.AppendChild(root);

            return createdDocument.OuterXml;

        }

        private void ToLocalName(XmlNode child, XmlNode mainElement)
        {
            var node = (XmlElement)mainElement.OwnerDocument.CreateElement(child.LocalName);

            foreach (XmlAttribute attr in child.Attributes)
            {
                if (!attr.Name.StartsWith("xmlns"))
                {
                    XmlAttribute attribute = mainElement.OwnerDocument.CreateAttribute(attr.LocalName);
                    attribute.Value = attr.Value;
                    node.Attributes.Append(attribute);
                }
            }
            if (!ExtensionHelper.ContainsOnlyText(child))
            {
                // The cast requires every child of a complex node to be an element; text mixed
                // with elements throws.
                foreach (XmlElement childNode in child.ChildNodes)
                {
                    ToLocalName(childNode, node);
                }
            }
            else
                node.InnerText = child.InnerText;
            mainElement.AppendChild(node);
        }

        /// <summary>
        /// Raises <see cref="SDataSyndicationExtension.Loaded"/> event.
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

        #region ISyndicationExtension Members

        /// <summary>
        /// Represents the delegate that is responsible for handling the actions that occur
        /// after an extension is loaded
        /// </summary>
        public event EventHandler<SyndicationExtensionLoadedEventArgs> Loaded;

        /// <summary>
        /// A name that uniquely identifies the extension type
        /// </summary>
        /// <value>A name that uniquely identifies the extension type</value>
        public string Name
        {
            get { return "SData Syndication Extension"; }
        }

        /// <summary>
        /// Schema version of the syndication extension
        /// </summary>
        /// <value>Schema version of the syndication extension</value>
        public Version Version
        {
            get { return new Version(1, 0, 0); }
        }

        public void WriteTo(XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }
            // Only feed mode emits httpMethod and writes the stored XML unchanged; otherwise it is
            // rebuilt under the slx prefix.
            if (IsFeed)
            {
                writer.WriteStartElement("httpMethod", HTTP_SCHEMA_NS);
                writer.WriteString(this.OperationType);
                writer.WriteEndElement();
            }

            // An entry that never loaded a payload is written without a payload element.
            if (this.XmlOutput != null)
            {
                writer.WriteStartElement("payload", this.XmlNamespace);
                if (IsFeed)
                    writer.WriteRaw(this.XmlOutput);
                else
                    WriteSdata(writer);
                writer.WriteEndElement();
            }

            if (IfMatchValue != null)
            {
                writer.WriteStartElement("ifMatch", HTTP_SCHEMA_NS);
                writer.WriteString(IfMatchValue);
                writer.WriteEndElement();
            }
        }

        private void WriteSdata(XmlWriter writer)
        {
            if (string.IsNullOrEmpty(XmlOutput))
                throw new ArgumentNullException("XmlOutput");
            var document = new XmlDocument();
            document.LoadXml(XmlOutput);

            // The root gets the Uri property as its namespace and a freshly generated uuid, so
            // each write produces a different uuid.
            writer.WriteRaw(string.Format("<slx:{0} xmlns:slx=\"{1}\" sdata:uuid=\"{2}\">", document.DocumentElement.Name, Uri, Guid.NewGuid().ToString()));
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                WriteXmlNode(writer, node);
            }
            writer.WriteRaw(string.Format("</slx:{0}>", document.DocumentElement.Name));
        }

        private bool HasAttribute(string localName, XmlNode node)
        {
            if (node.Attributes == null)
                return false;
            return node.Attributes[localName] != null;
        }

        private static bool IsNilValue(string value)
        {
            var trimmed = value.Trim();
            if (trimmed == "1")
                return true;
            if (trimmed == "0")
                return false;
            return Boolean.Parse(trimmed);
        }

        private void WriteXmlNode(XmlWriter writer, XmlNode node)
        {
            // Children marked nil="true" are left out of the output, in the same way as
            // RemoveEmpty drops them.
            if (HasAttribute("nil", node))
                if (IsNilValue(node.Attributes["nil"].Value))
                    return;
            if (ExtensionHelper.ContainsOnlyText(node))
            {
                writer.WriteElementString(GetPrefix(node), node.Name, GetUri(node), node.InnerText);
                return;
            }
            // Complex children are written raw with the slx prefix and a new uuid; the sdata
            // prefix depends on the declaration made by WriteXmlNamespaceDeclaration.
            writer.WriteRaw(string.Format("<slx:{0} xmlns:slx=\"{1}\" sdata:uuid=\"{2}\">", node.Name, GetUri(node), Guid.NewGuid().ToString()));
            foreach (XmlNode childNode in node.ChildNodes)
            {
                WriteXmlNode(writer, childNode);
            }
            writer.WriteRaw(string.Format("</slx:{0}>", node.Name));
        }

        private readonly Dictionary<string, string> _nsToPrefix = new Dictionary<string, string>();
        private string GetPrefix(XmlNode node)
        {
            var uri = GetUri(node);
            // Elements whose namespace equals the Uri property reuse "slx"; others get a "p"
            // prefix kept per namespace URI.
            if (uri == Uri)
                return "slx";

            _lastUsedPrefix++;

            var prefix = string.Format("p{0}",_lastUsedPrefix);

            if (!_nsToPrefix.ContainsKey(uri))
            {
                _nsToPrefix.Add(uri, prefix);
            }
            return _nsToPrefix[uri];
        }

        private string GetUri(XmlNode node)
        {
            // A QualifiedNamespace attribute overrides the default namespace for that element.
            var attr = node.Attributes[ELEMENT_NAMESPACE_ATTRIBUTE];
            if (attr != null)
                return attr.Value;
            return Uri;
        }

        /// <summary>
        /// Writes the namespace associated with SData assemblies to the specified Atom 1.0 <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The XML writer the SData namespace is written to.</param>
        public void WriteXmlNamespaceDeclaration(XmlWriter writer)
        {
            writer.WriteAttributeString("xmlns", this.XmlPrefix, null, this.XmlNamespace);
            writer.WriteAttributeString("xmlns", "xsi", null, SCHEMA_INSTANCE);
        }

        /// <summary>
        /// A URI that specifies the XML namespace (or <see cref="string.Empty"/>) used by the elements in the extension
        /// </summary>
        /// <value>A URI that specifies the XML namespace (or <see cref="string.Empty"/>) used by the elements in the extension</value>
        public string XmlNamespace
        {
            get { return "http://schemas.sage.com/sdata/2008/1"; }
        }

        /// <summary>
        /// A prefix alias mapped to <see cref="XmlNamespace"/> used to uniquely identify the extension (or <see cref="string.Empty"/>)
        /// </summary>
        /// <value>A prefix alias mapped to <see cref="XmlNamespace"/> used to uniquely identify the extension (or <see cref="string.Empty"/>)</value>
        public string XmlPrefix
        {
            get { return "sdata"; }
        }

        #endregion
        public string Uri { get; set; }
        public string IfMatchValue { get; set; }
        public string XmlOutput
        {
            get { return _xmlOutput; }
            set { _xmlOutput = value; }
        }
    }
}
