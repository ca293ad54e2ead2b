/*
 * Turns received XML into Atom entries that carry an OData syndication extension. The
 * five-argument InputXmlToAtom stores an XSD for PreprocessXml to use. PreprocessXml validates the
 * XML against that XSD and tags each element whose schema declaration has documentation text with
 * an ODataOriginalTypeName attribute. It then keeps only the Properties element. SetupExtension
 * stores the XML on the extension and the URL in _uri, which SetupAtomEntry uses as the entry's
 * base URI, so _uri is null until SetupExtension has run.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Argotic.Syndication;
using Tool.Classes.Runtime.Extensions;

namespace Tool.Classes.Runtime
{
    using System;

    public class ODataMessageBuilderReader : AtomMessageBuilder
    {
        private Uri _uri;
        private string _schema;

        public ODataMessageBuilderReader()
        {
            // The base class field holds an ODataSyndicationExtension from construction on, and
            // the cast in SetupExtension depends on this assignment.
            this._extension = new ODataSyndicationExtension();
        }

        protected override void SetupExtension(string httpMethod, string xml, Dictionary<string, string> requestHeaders, string url)
        {
            ((ODataSyndicationExtension)this._extension).XmlOutput = xml;

            this._uri = new Uri(url);
        }

        public string InputXmlToAtom(string httpMethod, string receivedAtom, string schema, Dictionary<string, string> responseHeaders, string url)
        {
            // The schema is kept in a field because the four-argument overload has no schema
            // parameter; PreprocessXml reads it, and a null schema there makes the StringReader
            // constructor throw.
            _schema = schema;
            return this.InputXmlToAtom(httpMethod, receivedAtom, responseHeaders, url);
        }

        protected override AtomEntry SetupAtomEntry()
        {
            AtomEntry e = new AtomEntry { UpdatedOn = DateTime.Now, BaseUri = this._uri };
            e.AddExtension(_extension);
            return e;
        }

        protected override string PreprocessXml(string xml)
        {
            // Build schema collection.
            ValidationEventHandler eventHandler = new ValidationEventHandler(this.XSDValidationEventHandler);
            XmlSchema schemaComment =  new XmlSchema();
            // Problems found while reading the schema text go to the handler, which ignores them.
            schemaComment = XmlSchema.Read(new StringReader(_schema), eventHandler);
            XmlSchemaSet schemaColl = new XmlSchemaSet();
            schemaColl.Add(schemaComment);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            xmlDoc.Schemas = schemaColl;
            // With a null handler, validation errors are thrown as exceptions; a successful pass
            // also fills each node's SchemaInfo, which the annotation step reads.
            xmlDoc.Validate(null);
            AddTypeAttributesFromSchemaAnnotations(xmlDoc.DocumentElement);
            return xmlDoc.SelectSingleNode("*/Properties").OuterXml;
        }

        /// <summary>
        /// Walks the tree children first. For every node whose schema element has documentation,
        /// each text part of that documentation is appended as ODataOriginalTypeName. Appending a
        /// name that already exists replaces it, so the last text part wins.
        /// </summary>
        private void AddTypeAttributesFromSchemaAnnotations(XmlNode node)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    AddTypeAttributesFromSchemaAnnotations(childNode);
                }
            }
            if (node.SchemaInfo != null && 
                node.SchemaInfo.SchemaElement != null &&
                node.SchemaInfo.SchemaElement.Annotation != null)
            {
                foreach (XmlSchemaObject xmlSchemaObject in node.SchemaInfo.SchemaElement.Annotation.Items)
                {
                    if (xmlSchemaObject is XmlSchemaDocumentation)
                    {
                        foreach (XmlNode markup in ((XmlSchemaDocumentation)xmlSchemaObject).Markup)
                        {
                            if (markup is XmlText)
                            {
                                XmlAttribute newAttribute = node.OwnerDocument.CreateAttribute("ODataOriginalTypeName");
                                newAttribute.Value = markup.Value;
                                node.Attributes.Append(newAttribute);
                            }
                        }
                    }
                }
            }
        }

        private void XSDValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // do nothing
        }
    }
}
