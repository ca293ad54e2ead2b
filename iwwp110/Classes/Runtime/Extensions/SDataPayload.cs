#region Using directives

using System;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using System.Text;
using Tool.Interfaces.Runtime;
using System.Globalization;

#endregion

namespace Tool.Classes.Runtime.Extensions
{
    /// <summary>
    /// Represents an SData payload.
    /// </summary>
    public class SDataPayload : IXmlOutput
    {
        #region Private Content

        #region Constants

        private const string SDATA_SCHEMA = @"http://schemas.sage.com/sdata/2008/1";

        #endregion Constants

        #endregion Private Content 

        /// <summary>
        /// Gets or sets the resource name.
        /// </summary>
        /// <value>The resource name.</value>
        public string ResourceName { get; set; }

        /// <summary>
        /// Gets or sets the namespace of element.
        /// </summary>
        /// <value>The namespace.</value>
        public string Namespace { get; set; }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        /// <value>The URI.</value>
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets or sets the UUID.
        /// </summary>
        /// <value>The UUID.</value>
        public Guid? Uuid { get; set; }

        /// <summary>
        /// Gets or sets the descriptor.
        /// </summary>
        /// <value>The descriptor.</value>
        public string Descriptor { get; set; }

        /// <summary>
        /// Gets or sets the lookup.
        /// </summary>
        /// <value>The lookup.</value>
        public string Lookup { get; set; }

        /// <summary>
        /// Gets or sets the deleted flag.
        /// </summary>
        /// <value>The deleted flag.</value>
        public bool? IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the name of the plural resource.
        /// </summary>
        /// <value>The name of the plural resource.</value>
        public string PluralResourceName { get; set; }

        /// <summary>
        /// Gets or sets the ETag for concurrency checking.
        /// </summary>
        /// <value>The ETag for concurrency checking.</value>
        public string ETag { get; set; }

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
            if (navigator == null)
                throw new ArgumentNullException("navigator");

            if (manager == null)
                throw new ArgumentNullException("manager");

           

            ResourceName = navigator.LocalName;
            Namespace = navigator.NamespaceURI;

            string value = string.Empty;

            // Each SData attribute that is missing becomes null, so the output attribute added for
            // it is empty.
            Key = navigator.TryGetAttribute("key", SDATA_SCHEMA, out value) ? value : null;
            // A uri that is not absolute makes the Uri constructor throw, and a badly formed uuid
            // makes the Guid constructor throw, so the whole load fails.
            Uri = navigator.TryGetAttribute("uri", SDATA_SCHEMA, out value) ? new Uri(value) : null;
            Uuid = navigator.TryGetAttribute("uuid", SDATA_SCHEMA, out value) ? new Guid(value) : (Guid?)null;
            Descriptor = navigator.TryGetAttribute("descriptor", SDATA_SCHEMA, out value) ? value : null;
            Lookup = navigator.TryGetAttribute("lookup", SDATA_SCHEMA, out value) ? value : null;
            // A present but empty isDeleted gives null; any other value must be an XML boolean
            // ("true", "false", "1", "0") or XmlConvert throws.
            IsDeleted = navigator.TryGetAttribute("isDeleted", SDATA_SCHEMA, out value) ? !string.IsNullOrEmpty(value) ? XmlConvert.ToBoolean(value) : (bool?)null : (bool?)null;
            // This runs after Lookup is set because the plural name is taken from it.
            PluralResourceName = TryGetPluralName();

            //Xml output

            XmlDocument entity = new XmlDocument();
            // The entity is copied so the unprefixed attributes below are added to the copy and
            // not to the source document.
            entity.LoadXml(navigator.OuterXml);


            ////add sdata attributes
            XmlAttribute keyAtt = entity.CreateAttribute("key");
            keyAtt.Value = Key;
            entity.DocumentElement.Attributes.Append(keyAtt);

            XmlAttribute uriAtt = entity.CreateAttribute("uri");
            if (Uri != null)
            {
                uriAtt.Value = Uri.PathAndQuery;
            }
            entity.DocumentElement.Attributes.Append(uriAtt);

            XmlAttribute uuidAtt = entity.CreateAttribute("uuid");
            uuidAtt.Value = Uuid == null ? string.Empty : Uuid.Value.ToString(); 
            entity.DocumentElement.Attributes.Append(uuidAtt);

            XmlAttribute descriptorAtt = entity.CreateAttribute("descriptor");
            descriptorAtt.Value = Descriptor;
            entity.DocumentElement.Attributes.Append(descriptorAtt); 


            XmlAttribute lookupAtt = entity.CreateAttribute("lookup");
            lookupAtt.Value = Lookup;
            entity.DocumentElement.Attributes.Append(lookupAtt);


            XmlAttribute isDeletedAtt = entity.CreateAttribute("isDeleted");
            // Written as "true" or "false"; ToString alone would give "True" or "False".
            isDeletedAtt.Value = IsDeleted == null ? string.Empty : IsDeleted.ToString().ToLower();
            entity.DocumentElement.Attributes.Append(isDeletedAtt);

            StringBuilder sb = new StringBuilder();
            XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true });
            // WriteRaw passes the markup through unchanged, so the Indent setting does not
            // reformat it.
            xw.WriteRaw(entity.DocumentElement.OuterXml);
            xw.Flush();

            XmlOutput = sb.ToString();

            return true;
        }

        /// <summary>
        /// Tries to derive the name of the plural resource.
        /// </summary>
        /// <returns></returns>
        private string TryGetPluralName()
        {
            string pluralName = string.Empty;
            if (!string.IsNullOrEmpty(Lookup))
            {
                string[] lookups = Lookup.Split('/');
                int length = lookups.Length;
                // A trailing slash leaves an empty last segment, so the one before it is used, for
                // example "/app/contacts/" gives "contacts"; a Lookup that is just "/" makes index
                // length - 2 point at an empty first segment.
                if (lookups[length-1].Trim() != string.Empty)
                {
                    pluralName = lookups[length - 1];
                }
                else
                {
                    pluralName = lookups[length - 2];
                }
            }

            // Title case in the invariant culture, so "contacts" becomes "Contacts"; with no
            // Lookup the result is an empty string.
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(pluralName);
        }

        #endregion
    }
}
