using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using Tool.Classes.Runtime.Extensions;
using System.Collections.Generic;
using Argotic.Syndication;

namespace Tool.Classes.Runtime
{
    public class ODataMessageBuilderReader : AtomMessageBuilder
    {
        private Uri _uri;
        private string _schema;

        public ODataMessageBuilderReader ()
        {
            _extension = new ODataSyndicationExtension ();
        }

        protected override void SetupExtension (string httpMethod, string xml, Dictionary<string, string> requestHeaders, string url)
        {
            ((_extension as ODataSyndicationExtension)).XmlOutput = xml;
            _uri = new Uri (url);
        }

        public string InputXmlToAtom (string httpMethod, string receivedAtom, string schema, Dictionary<string, string> responseHeaders, string url)
        {
            _schema = schema;
            return InputXmlToAtom (httpMethod, receivedAtom, responseHeaders, url);
        }

        protected override AtomEntry SetupAtomEntry ()
        {
            // Local time, not UTC, is stamped on the entry.
            AtomEntry entry = new AtomEntry { UpdatedOn = DateTime.Now, BaseUri = _uri };
            entry.AddExtension (_extension);
            return entry;
        }


        /// <summary>
        /// Validate xml against the expected local schema. Add attributes for any ODataOriginalTypeName
        /// annotations in the xml.
        /// </summary>
        protected override string PreprocessXml (string xml)
        {
            ValidationEventHandler veh = new ValidationEventHandler (XSDValidationEventHandler);
            XmlSchema schema = new XmlSchema ();
            // Must be set via the schema overload of InputXmlToAtom before this runs, or
            // StringReader gets null and throws.
            schema = XmlSchema.Read (new StringReader (_schema), veh);
            XmlSchemaSet schSet = new XmlSchemaSet ();
            schSet.Add (schema);

            XmlDocument doc = new XmlDocument ();
            doc.LoadXml (xml);
            doc.Schemas = schSet;
            // Validation fills each node's SchemaInfo, which the annotation walk below reads; with
            // no handler passed, errors on the document throw.
            doc.Validate (null);

            AddTypeAttributesFromSchemaAnnotations (doc.DocumentElement);

            // Only the first Properties element under the root is returned; if none exists this
            // throws a NullReferenceException.
            return doc.SelectSingleNode ("*/Properties").OuterXml;
        }


        /// <summary>
        /// Recurses through all nodes in the xml tree and appends a new attribute to nodes which
        /// have associated annotations.
        /// The new attribute is used by the syndication extension to output the xml. Not all Odata
        /// types are atomic types natively supported by Xml, so the annotation contains the original
        /// TC type name which is appended as an attribute. i.e. guid == bytea.
        /// </summary>
        private void AddTypeAttributesFromSchemaAnnotations (XmlNode node)
        {
            if (node.HasChildNodes)
            {
                // Children are visited before the node itself, and only attributes are added, so
                // the child list does not change during the loop.
                foreach (XmlNode child in node.ChildNodes)
                {
                    AddTypeAttributesFromSchemaAnnotations (child);
                }
            }
            if (node.SchemaInfo != null && node.SchemaInfo.SchemaElement != null && node.SchemaInfo.SchemaElement.Annotation != null)
            {
                foreach (XmlSchemaObject annotation in node.SchemaInfo.SchemaElement.Annotation.Items)
                {
                    if (annotation is XmlSchemaDocumentation)
                    {
                        // Every text node in every documentation entry appends an attribute, so a
                        // second one with the same name is not added again.
                        foreach (XmlNode doc in (annotation as XmlSchemaDocumentation).Markup)
                        {
                            if (doc is XmlText)
                            {
                                XmlAttribute att = node.OwnerDocument.CreateAttribute ("ODataOriginalTypeName");
                                att.Value = doc.Value;
                                node.Attributes.Append (att);
                            }
                        }
                    }
                }
            }
        }

        private void XSDValidationEventHandler (object sender, ValidationEventArgs e)
        {
            // Validation errors are suppressed; the entry or links nodes have no schema
            // and are not validated.
        }
    }
}
