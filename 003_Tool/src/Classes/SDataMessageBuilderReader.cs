/*
 * Specializes the Atom builder for SData. One SDataSyndicationExtension, created in the
 * constructor, is reused by every call on the instance and carries the XML, namespaces, namespace
 * URI and If-Match value. When a schema is supplied, preprocessing validates the input and stamps
 * a QualifiedNamespace attribute on elements whose schema type documents a namespace, and
 * SetupExtension reads that attribute back from the root. Inbound feeds are wrapped in an element
 * named after their plural resource name.
 */
using Argotic.Syndication;
using Tool.Classes.Runtime.Extensions;
using Tool.Interfaces.Runtime;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Tool.Classes
{
    public class SDataMessageBuilderReader : AtomMessageBuilder
    {
        /// <summary>
        /// The attribute that preprocessing writes and GetNamepsaceUri reads back.
        /// </summary>
        private const string ELEMENT_NAMESPACE_ATTRIBUTE = "QualifiedNamespace";
        /// <summary>
        /// Set only by the five-argument InputXmlToAtom and kept for later calls, so one call with
        /// a schema turns preprocessing on for the instance until a null schema is passed.
        /// </summary>
        private string _schema;

        private SDataSyndicationExtension Extension
        {
            get
            {
                return _extension as SDataSyndicationExtension;
            }
        }

        /// <summary>
        /// The same instance is registered by the base class for every parse and exposed through
        /// the Extension cast.
        /// </summary>
        public SDataMessageBuilderReader()
        {
            _extension = new SDataSyndicationExtension();
        }

        // Create a new blank Atom XML document
        public string CreateNewAtom(string operationType, string url)
        {
            // The url must be absolute; the operation type is written onto the shared extension,
            // so it persists into later entries built with it.
            AtomEntry ret = new AtomEntry();
            ret.AddExtension(_extension);
            ret.Id = new AtomId(new System.Uri(url));

            if (_extension is SDataSyndicationExtension)
            {
                (_extension as SDataSyndicationExtension).OperationType = operationType;
            }
            return EntryAsText(ret);
        }

        public string InputXmlToAtom(string httpMethod, string receivedAtom, string schema, Dictionary<string, string> responseHeaders, string url)
        {
            _schema = schema;
            return InputXmlToAtom(httpMethod, receivedAtom, responseHeaders, url);
        }



        /// <summary>
        /// httpMethod must not be null here because it is uppercased, so any casing of DELETE
        /// matches.
        /// </summary>
        protected override void SetupExtension(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url)
        {
            List<QualifiedName> qualifiedNames = GetQualifiedNames(inputXml);

            Extension.Namespaces = qualifiedNames;
            Extension.Uri = GetNamepsaceUri(inputXml);
            Extension.XmlOutput = inputXml;

            // If-Match is only copied for DELETE and cleared otherwise; the header name match ignores case.
            Extension.IfMatchValue = null;
            if (httpMethod.ToUpper() == "DELETE")
            {
                KeyValuePair<string, string>? ifMatchHeader = requestHeaders.FirstOrDefault(c => c.Key.ToLower() == "if-match");
                if (ifMatchHeader.HasValue)
                {
                    Extension.IfMatchValue = ifMatchHeader.Value.Value;
                }
            }
        }

        /// <summary>
        /// Reads the attribute from the root element only and returns empty when it is absent;
        /// unlike GetQualifiedNames, malformed XML throws here.
        /// </summary>
        private string GetNamepsaceUri(string inputXml)
        {
            if (string.IsNullOrEmpty(inputXml))
            {
                return string.Empty;
            }
            string ret = string.Empty;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(inputXml);

            XmlAttribute attribute = doc.DocumentElement.Attributes[ELEMENT_NAMESPACE_ATTRIBUTE];
            if (attribute != null)
            {
                ret = attribute.Value;
            }

            return ret;
        }


        /// <summary>
        ///     Gets the Namespaces associated with the QName's in an XML document.
        /// </summary>
        /// <param name="xml">Xml instance to be parsed.</param>
        /// <returns>A list of qualified names.</returns>
        private List<QualifiedName> GetQualifiedNames(string xml)
        {
            List<QualifiedName> ret = new List<QualifiedName>();

            if (string.IsNullOrEmpty(xml))
            {
                return ret;
            }

            XmlElement root = null;

            // Only worry about namespaces when we can read the xml; otherwise don't bother parsing
            try
            {
                // The instance XML's root element holds the namespace declarations collected here;
                // any failure leaves the list empty.
                XmlDocument doc = new XmlDocument();
                // DTDs are prohibited and no resolver is set, so parsing fetches no external
                // resource.
                doc.Load(XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                root = doc.DocumentElement;
            }
            catch
            {
                // Don't do anything with the exception, It will be deal with downstream
            }

            if (root != null)
            {
                // Local scope lists only declarations written on the root itself; a root declaring
                // default namespace urn:a and prefix b for urn:b gives the pairs (empty, urn:a)
                // and (b, urn:b).
                foreach (KeyValuePair<string, string> ns in root.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.Local))
                {
                    ret.Add(new QualifiedName(ns.Key, ns.Value));
                }
            }
            return ret;
        }

        /// <summary>
        /// The entry gets the shared extension just filled by SetupExtension.
        /// </summary>
        protected override AtomEntry SetupAtomEntry()
        {
            AtomEntry ret = new AtomEntry();
            ret.AddExtension(_extension);

            return ret;
        }


        /// <summary>
        /// The wrapper takes the plural resource name of the last entry; when no entry contributes
        /// XML, the result is an empty string rather than an empty wrapper.
        /// </summary>
        protected override string FeedToText(AtomFeed feed)
        {
            StringBuilder sb = new StringBuilder();
            string pluralName = string.Empty;
            foreach (AtomEntry entry in feed.Entries)
            {
                SDataSyndicationExtension entryXml = entry.Extensions.First() as SDataSyndicationExtension;
                pluralName = entryXml.PluralResourceName;
                if (entryXml != null)
                {
                    sb.Append(entryXml.XmlOutput);
                }
            }
            string temp = sb.ToString();

            if (string.IsNullOrEmpty(temp))
            {
                return string.Empty;
            }

            sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(new StringWriter(sb));
            writer.WriteStartElement(pluralName);

            writer.WriteRaw(temp);
            writer.WriteEndElement();
            writer.Flush();

            return sb.ToString();
        }

        /// <summary>
        /// Without a schema, the input passes through unchanged.
        /// </summary>
        protected override string PreprocessXml(string xml)
        {
            if (_schema != null)
            {
                return GetQualifiedNamespaceFromSchemaAnnotation(xml);
            }
            return xml;
        }

        private string GetQualifiedNamespaceFromSchemaAnnotation(string xml)
        {
            ValidationEventHandler handler = new ValidationEventHandler(XSDValidationEventHandler);
            XmlSchema schema = new XmlSchema();

            // Problems while reading the schema go to the empty handler and are ignored.
            schema = XmlSchema.Read(XmlReader.Create(new StringReader(_schema), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }), handler);

            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);


            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            doc.Schemas = schemaSet;


            // Validation fills each node's SchemaInfo, which ParseDocumentFromNode reads; with a
            // null handler, the first validation error throws.
            doc.Validate(null);

            return ParseDocumentFromNode(doc.DocumentElement, xml);
        }

        /// <summary>
        /// Walks the validated tree depth first; where an element's schema type has documentation
        /// text, the last text node found supplies the namespace. Each stamp goes onto a fresh
        /// parse of the current xml string and is serialized back, so the returned string gathers
        /// attributes while the recursion keeps walking the unchanged validated document.
        /// </summary>
        private string ParseDocumentFromNode(XmlNode xmlElement, string xml)
        {
            string nameSpace = string.Empty;
            string xPath = string.Empty;
            if (xmlElement.SchemaInfo.SchemaType != null && xmlElement.SchemaInfo.SchemaType.Annotation != null)
            {
                foreach (XmlSchemaObject item in xmlElement.SchemaInfo.SchemaType.Annotation.Items)
                {
                    if (item is XmlSchemaDocumentation)
                    {
                        foreach (XmlNode node in (item as XmlSchemaDocumentation).Markup)
                        {
                            if (node is XmlText)
                            {
                                nameSpace = node.InnerText;
                                xPath = CreateXPathForElement(xmlElement);
                            }
                        }
                    }
                }
                if (xPath != "" && nameSpace != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);

                    // The path is built from local names and namespaces with no positions, so among
                    // same-named siblings only the first is stamped.
                    XmlNode node = doc.SelectSingleNode(xPath);

                    if (node != null && node is XmlElement)
                    {
                        (node as XmlElement).SetAttribute(ELEMENT_NAMESPACE_ATTRIBUTE, nameSpace);
                        xml = doc.OuterXml;
                    }
                }
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                xml = ParseDocumentFromNode(childNode, xml);
            }

            return xml;
        }

        /// <summary>
        /// Builds an absolute path from local names and namespace URIs, one step per element; the
        /// document node is excluded.
        /// </summary>
        private string CreateXPathForElement(XmlNode xmlNode)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("/");
            List<string> nodes = new List<string>();
            while (xmlNode.ParentNode != null)
            {
                nodes.Add("*[local-name()='" + xmlNode.LocalName + "' and namespace-uri()='" + xmlNode.NamespaceURI + "']");
                xmlNode = xmlNode.ParentNode;
            }

            nodes.Reverse();

            foreach (var node in nodes)
            {
                sb.Append(node);
                sb.Append("/");
            }

            // Drops the slash added after the last step.
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        private void XSDValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }

    }
}
