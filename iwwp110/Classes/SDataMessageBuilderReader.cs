/*
 * Converts between XML payloads and Atom entries that carry an SData syndication extension. The
 * five-argument InputXmlToAtom stores a schema set and hands off to the inherited overload. The
 * overrides then supply the steps: PreprocessXml tags elements with a QualifiedNamespace attribute
 * taken from schema documentation, and SetupExtension copies root namespace declarations, that
 * attribute, the payload and any DELETE If-Match header onto the extension. SetupAtomEntry
 * attaches the extension to new entries, and FeedToText joins the entries' XML under one element.
 * The extension and the schema set are instance state that persists across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Tool.Classes
{
    public class SDataMessageBuilderReader : AtomMessageBuilder
    {
        /// <summary>
        /// Attribute name that ParseDocumentFromNode writes onto annotated elements and
        /// GetNamepsaceUri reads back from the root element.
        /// </summary>
        const string ELEMENT_NAMESPACE_ATTRIBUTE = "QualifiedNamespace";

        /// <summary>
        /// Set only by the five-argument InputXmlToAtom and kept afterwards, so later calls on the
        /// same instance still preprocess against it. PreprocessXml skips the schema step while it
        /// is null or holds no schemas.
        /// </summary>
        XmlSchemaSet _schemaSet;

        /// <summary>
        /// Typed view of the inherited _extension. It yields null if _extension holds any other
        /// type, and the setters in SetupExtension would then throw.
        /// </summary>
        Tool.Classes.Runtime.Extensions.SDataSyndicationExtension Extension
        {
            get
            {
                return _extension as Tool.Classes.Runtime.Extensions.SDataSyndicationExtension;
            }
        }

        public SDataMessageBuilderReader()
        {
            // One extension object is created per builder and passed to every entry built by
            // CreateNewAtom and SetupAtomEntry, so values set on it reach all of those entries.
            _extension = new Tool.Classes.Runtime.Extensions.SDataSyndicationExtension();
        }

        /// <summary>
        /// Builds an entry whose id is the given URL and records operationType on the extension
        /// before serialising it through EntryAsText. new Uri(url) throws for a relative or
        /// malformed URL.
        /// </summary>
        public string CreateNewAtom(string operationType, string url)
        {
            Argotic.Syndication.AtomEntry entry = new Argotic.Syndication.AtomEntry();
            entry.AddExtension(_extension);
            entry.Id = new Argotic.Syndication.AtomId(new Uri(url));
            if (_extension is Tool.Classes.Runtime.Extensions.SDataSyndicationExtension)
            {
                (_extension as Tool.Classes.Runtime.Extensions.SDataSyndicationExtension).OperationType = operationType;
            }
            return EntryAsText(entry);
        }

        public string InputXmlToAtom(string httpMethod,
                                     string receivedAtom,
                                     XmlSchemaSet schemaSet,
                                     Dictionary<string, string> responseHeaders,
                                     string url)
        {
            _schemaSet = schemaSet;

            return InputXmlToAtom(httpMethod, receivedAtom, responseHeaders, url);
        }
        protected override void SetupExtension(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url)
        {
            // Namespaces come from the declarations on the payload's root, and Uri comes from the
            // QualifiedNamespace attribute that PreprocessXml may have added to that root.
            var x = GetQualifiedNames(inputXml);

            Extension.Namespaces = x;
            Extension.Uri = GetNamepsaceUri(inputXml);
            Extension.XmlOutput = inputXml;
            // Reset first because the extension is shared. Without this, an If-Match value from an
            // earlier DELETE would stay on later requests.
            Extension.IfMatchValue = null;
            if(httpMethod.ToUpper() == "DELETE") 
            {
                // Header names match case-insensitively. When none is "if-match", FirstOrDefault
                // returns a default pair whose Value is null, so IfMatchValue stays null.
                var keyValuePair = requestHeaders.FirstOrDefault(c1 => c1.Key.ToLower() == "if-match");
                Extension.IfMatchValue = keyValuePair.Value;
            }
        }

        private string GetNamepsaceUri(string inputXml)
        {
            if (string.IsNullOrEmpty(inputXml))
            {
                return string.Empty;
            }
            var returnValue = string.Empty;

            var doc = new XmlDocument();
            // Unlike GetQualifiedNames, a malformed payload here makes LoadXml throw instead of
            // yielding an empty result.
            doc.LoadXml(inputXml);
            var nsAttribute = doc.DocumentElement.Attributes[ELEMENT_NAMESPACE_ATTRIBUTE];
            if (nsAttribute != null)
            {
                returnValue = nsAttribute.Value;
            }

            return returnValue;
        }

        List<QualifiedName> GetQualifiedNames(string xml)
        {
            var returnValue = new List<QualifiedName>();

            if (string.IsNullOrEmpty(xml))
            {
                return returnValue;
            }

            XmlElement root = null;

            try
            {
                // The namespaces are those declared on the payload's root element.
                var document = new XmlDocument();
                document.LoadXml(xml);
                root = document.DocumentElement;
            }
            catch
            {
                //If errors accouring, then just return no particular namespace required.
            }

            if (root != null)
            {
                // Local scope lists only the declarations written on the root element itself. Each
                // becomes a QualifiedName of prefix and URI, e.g. xmlns:a="urn:x" gives ("a",
                // "urn:x").
                foreach (var item in root.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.Local))
                {
                    returnValue.Add(new QualifiedName(item.Key, item.Value));
                }
            }

            return returnValue;
        }

        protected override Argotic.Syndication.AtomEntry SetupAtomEntry()
        {
            Argotic.Syndication.AtomEntry entry = new Argotic.Syndication.AtomEntry();
            entry.AddExtension(_extension);
            return entry;
        }

        protected override string FeedToText(Argotic.Syndication.AtomFeed feed)
        {
            var sb = new System.Text.StringBuilder();
            var pluralResourceName = string.Empty;
            // Entries without extensions are skipped, and each XmlOutput fragment is appended in
            // feed order. pluralResourceName ends up as that of the last entry that has an
            // extension.
            foreach (Argotic.Syndication.AtomEntry item in feed.Entries)
            {
                if(item.Extensions.Any())
                {
                    var f = item.Extensions.First() as Tool.Classes.Runtime.Extensions.SDataSyndicationExtension;
                    pluralResourceName = f.PluralResourceName;
                    var t = f as Tool.Interfaces.Runtime.IXmlOutput;
                    if (t != null)
                    {
                        sb.Append(t.XmlOutput);
                    }
                }
            }
            var tmp = sb.ToString();
            // An empty body means no entry contributed output, so no wrapper element is written.
            if (string.IsNullOrEmpty(tmp))
            {
                return string.Empty;
            }
            else
            {
                sb = new System.Text.StringBuilder();
                var xmlWriter = XmlWriter.Create(new StringWriter(sb));
                xmlWriter.WriteStartElement(pluralResourceName);
                // WriteRaw inserts the fragments unescaped. For example, outputs "<a/>" and "<b/>"
                // with plural name "items" give a body of <items><a/><b/></items>.
                xmlWriter.WriteRaw(tmp);
                xmlWriter.WriteEndElement();
                // The writer is never disposed, so Flush is what pushes its buffered output into
                // sb before sb is read.
                xmlWriter.Flush();
                return sb.ToString();
            }
        }

        protected override string PreprocessXml(string xml)
        {
            // Annotation happens only when at least one schema is present; otherwise the payload
            // passes through unchanged.
            if (_schemaSet != null && _schemaSet.Schemas().Count > 0)
            {
                return GetQualifiedNamespaceFromSchemaAnnotation(xml);
            }
            else
            {
                return xml;
            }
        }

        string GetQualifiedNamespaceFromSchemaAnnotation(string xml)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);

            xmlDoc.Schemas = _schemaSet;
            // With a null handler, Validate throws on the first validation error. On success it
            // fills SchemaInfo on each node, which ParseDocumentFromNode reads.
            xmlDoc.Validate(null);

            // The validated document is walked, but edits go into the original text, so the
            // post-validation document itself is never serialised.
            return ParseDocumentFromNode(xmlDoc.DocumentElement, xml);
        }

        /// <summary>
        /// Walks the validated tree depth-first. For each node whose schema type carries
        /// documentation text, it reparses the current xml string, finds the same element by path
        /// and sets QualifiedNamespace to that text. The updated string is threaded through the
        /// recursion.
        /// </summary>
        private string ParseDocumentFromNode(XmlNode xmlElement, string xml)
        {
            var ns = string.Empty;
            var elementxpath = string.Empty;
            var schemaInfo = xmlElement.SchemaInfo;
            if (schemaInfo.SchemaType != null)
            {
                var schemaType = schemaInfo.SchemaType;
                if (schemaType.Annotation != null)
                {
                    foreach (var item in schemaType.Annotation.Items)
                    {
                        XmlSchemaDocumentation document = item as XmlSchemaDocumentation;
                        if (document != null)
                        {
                            foreach (XmlNode node in document.Markup)
                            {
                                XmlText text = node as XmlText;
                                if (text != null)
                                {
                                    // When several documentation text nodes are present, the last
                                    // one read wins.
                                    ns = node.InnerText;
                                    elementxpath = CreateXPathForElement(xmlElement);
                                }
                            }
                        }
                    }
                    if ((string.IsNullOrEmpty(elementxpath) == false) && (string.IsNullOrEmpty(ns) == false))
                    {
                        var newXmlDoc = new XmlDocument();
                        newXmlDoc.LoadXml(xml);
                        // The path is built from the validated node but evaluated on a fresh parse
                        // of the current string, whose element structure is the same.
                        var newXmlElement = newXmlDoc.SelectSingleNode(elementxpath);
                        if ((newXmlElement != null) && (newXmlElement is XmlElement))
                        {
                            (newXmlElement as XmlElement).SetAttribute(ELEMENT_NAMESPACE_ATTRIBUTE, ns);
                            xml = newXmlDoc.OuterXml;
                        }
                    }
                }
            }

            // Recursion covers every child node, not only elements. A node without a schema type
            // leaves xml as it was and only passes it on to its children.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                xml = ParseDocumentFromNode(childNode, xml);
            }

            return xml;
        }

        /// <summary>
        /// Builds an absolute path from element local names and namespace URIs, e.g. root "order"
        /// with child "line" gives "/*[local-name()='order' and namespace-uri()='']/*[...]"; the
        /// loop stops at the document node, which has no parent.
        /// </summary>
        private string CreateXPathForElement(XmlNode xmlNode)
        {
            var xpath = new System.Text.StringBuilder();
            xpath.Append(@"/");
            var nodeList = new List<string>();
            while (xmlNode.ParentNode != null)
            {
                nodeList.Add("*[local-name()='" + xmlNode.LocalName + "' and namespace-uri()='" + xmlNode.NamespaceURI + "']");
                xmlNode = xmlNode.ParentNode;
            } 
            nodeList.Reverse();
            foreach (var item in nodeList)
            {
                xpath.Append(item);
                xpath.Append(@"/");
            }
            // Drops the trailing slash added after the last step, so a root element gives "/"
            // followed by its single step.
            xpath.Remove(xpath.Length - 1, 1);
            return xpath.ToString();
        }

        private void XSDValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }
    }
}
