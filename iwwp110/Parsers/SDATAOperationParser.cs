/*
 * Base class for the per-resource operation parsers. The constructor stores the shared service
 * objects and the service URL with any trailing "$schema" removed. Subclasses implement Parse,
 * serialize output schemas with WriteSchema, and build batch URLs from the trimmed URL.
 */
using Lanrinex;
using System.IO;
using System.Text;
using System.Xml.Schema;

namespace Tool.Parsers
{
    /// <summary>
    /// Shared base for the per-resource operation parsers; holds the service base URL with any
    /// trailing "$schema" segment removed.
    /// </summary>
    internal abstract class SDATAOperationParser
    {
        protected const string PATH_ATTR = "path";
        protected const string PLURAL_NAME_ATTR = "pluralName";
        protected const string SDATA_SCHEMA = "$schema";
        protected const string BATCH = "$batch";

        protected Lanrinex.Lanrinex _lanrinex = null;
        protected string _url = null;
        protected HttpWebService _webService = null;

        #region Construction

        public SDATAOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
        {
            _lanrinex = lanrinex;
            _url = GetUrl(serviceUrl);
            _webService = webService;
        }

        #endregion

        #region SSDataParser Members

        public abstract HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet);

        #endregion

        protected string GetUrl(string originalUrl)
        {
            // The root URL as typed, or the schema's URL less "$schema".
            string url = originalUrl;

            if (originalUrl.ToLower().EndsWith(SDATA_SCHEMA))
            {
                url = originalUrl.Substring(0, originalUrl.Length - SDATA_SCHEMA.Length);
            }
            else if (originalUrl.ToLower().EndsWith($"{SDATA_SCHEMA}/"))
            {
                url = originalUrl.Substring(0, originalUrl.Length - (SDATA_SCHEMA.Length + 1));
            }

            return url;
        }

        protected string WriteSchema(XmlSchema schema)
        {
            StringBuilder schemaBuilder = new StringBuilder();
            StringWriter writer = new StringWriter(schemaBuilder);
            // The schema is written as text into the builder, so the result is the schema XML as a
            // string.
            schema.Write(writer);

            return schemaBuilder.ToString();
        }

        protected string GetBatchUrl( string path)
        {
            if (_url.EndsWith("/"))
            {
                return _url + path + "/" + BATCH;
            }
            else
            {
                return _url + "/" + path + "/" + BATCH;
            }
        }
    }
}
