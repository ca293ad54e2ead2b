/*
 * Reads the metadata attributes of one payload element into properties and builds XmlOutput, a
 * copy of the element with the same values added again as unprefixed attributes. Load expects the
 * navigator to be on the payload element. SDataSyndicationExtension then strips prefixes from
 * XmlOutput and uses PluralResourceName, falling back to the resource name plus s when it is
 * empty.
 */
using System;
using System.Globalization;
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
    public class SDataPayload : IXmlOutput
    {
        /// <summary>
        /// Namespace of the metadata attributes, such as key, uri and uuid, that Load reads.
        /// </summary>
        private const string SDATA_SCHEMA = "http://schemas.sage.com/sdata/2008/1";

        public string ResourceName { get; set; }
        public string Namespace { get; set; }
        public string Key { get; set; }
        public Uri Uri { get; set; }
        public Guid? Uuid { get; set; }
        public string Descriptor { get; set; }
        public string Lookup { get; set; }
        public bool? IsDeleted { get; set; }
        public string PluralResourceName { get; set; }
        public string ETag { get; set; }
        public string XmlOutput { get; set; }

        public bool Load(XPathNavigator navigator, XmlNamespaceManager manager)
        {
            if (navigator == null)
                throw new ArgumentNullException("navigator");

            if (manager == null)
                throw new ArgumentNullException("manager");

            ResourceName = navigator.LocalName;
            Namespace = navigator.NamespaceURI;
            string temp;
            // Each value becomes null when TryGetAttribute reports no attribute.
            Key = navigator.TryGetAttribute("key", SDATA_SCHEMA, out temp) ? temp : null;
            // The uri must be absolute and the uuid a valid Guid, or these constructors throw.
            Uri = navigator.TryGetAttribute("uri", SDATA_SCHEMA, out temp) ? new Uri(temp) : null;
            Uuid = navigator.TryGetAttribute("uuid", SDATA_SCHEMA, out temp) ? new Guid(temp) : (Guid?)null;
            Descriptor = navigator.TryGetAttribute("descriptor", SDATA_SCHEMA, out temp) ? temp : null;
            Lookup = navigator.TryGetAttribute("lookup", SDATA_SCHEMA, out temp) ? temp : null;
            // An empty isDeleted counts as missing; XmlConvert accepts true, false, 1 and 0.
            IsDeleted = navigator.TryGetAttribute("isDeleted", SDATA_SCHEMA, out temp) && !string.IsNullOrEmpty(temp) ? XmlConvert.ToBoolean(temp) : (bool?)null;
            // Runs after Lookup is set, because the plural name is derived from it.
            PluralResourceName = TryGetPluralName();

            var createdDocument = new XmlDocument();
            createdDocument.LoadXml(navigator.OuterXml);

            var attr = createdDocument.CreateAttribute("key");
            attr.Value = this.Key;
            createdDocument.DocumentElement.Attributes.Append(attr);

            attr = createdDocument.CreateAttribute("uri");
            // Only the path and query are kept, so scheme, host and port are dropped; a missing
            // uri leaves an empty attribute.
            if (Uri != null)
                attr.Value = Uri.PathAndQuery;
            createdDocument.DocumentElement.Attributes.Append(attr);

            attr = createdDocument.CreateAttribute("uuid");
            attr.Value = Uuid != null ? Uuid.Value.ToString() : string.Empty;
            createdDocument.DocumentElement.Attributes.Append(attr);

            attr = createdDocument.CreateAttribute("descriptor");
            attr.Value = Descriptor;
            createdDocument.DocumentElement.Attributes.Append(attr);

            attr = createdDocument.CreateAttribute("lookup");
            attr.Value = Lookup;
            createdDocument.DocumentElement.Attributes.Append(attr);

            attr = createdDocument.CreateAttribute("isDeleted");
            // bool.ToString gives True or False, lowered here to the XML spelling.
            attr.Value = IsDeleted != null ? IsDeleted.ToString().ToLower() : string.Empty;
            createdDocument.DocumentElement.Attributes.Append(attr);

            var output = new StringBuilder();
            var writer = XmlWriter.Create(output, new XmlWriterSettings { Indent = true });
            writer.WriteRaw(createdDocument.DocumentElement.OuterXml);
            writer.Flush();

            XmlOutput = output.ToString();

            return true;
        }

        private string TryGetPluralName()
        {
            var result = string.Empty;

            // Takes the last segment of the lookup path, or the one before it when the last is
            // blank: a/accounts/ splits into a, accounts and an empty segment, giving accounts.
            if (!string.IsNullOrEmpty(Lookup))
            {
                var splitValues = Lookup.Split('/');
                var lastElement = splitValues.Length;
                if (splitValues[lastElement - 1].Trim() != string.Empty)
                    result = splitValues[lastElement - 1];
                else
                    result = splitValues[lastElement - 2];
            }

            // ToTitleCase lowers the rest of a mixed-case word, so salesOrders becomes
            // Salesorders, while an all-capital word is left as is; an empty result stays empty.
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(result);
        }

    }
}
