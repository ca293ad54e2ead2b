/*
 * Shared base for the parsers that turn one schema element into an HTTP operation. It holds the
 * model factory, the owning web service and the service base URL, and it offers the URL and
 * schema-to-text helpers that each subclass's Parse uses.
 */
using System;
using System.Xml.Schema;
using Lanrinex;
using System.Text;
using System.IO;

namespace Tool.Parsers
{
    internal abstract class SDATAOperationParser
    {
        protected const string PATH_ATTR = "path";
        protected const string PLURAL_NAME_ATTR = "pluralName";
        protected const string SDATA_SCHEMA = "$schema";
        protected const string BATCH = "$batch";

        protected Lanrinex.Lanrinex _lanrinex;
        protected string _url;
        protected HttpWebService _webService;

        public SDATAOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
        {
            _lanrinex = lanrinex;
            // The base URL is stored with any trailing $schema removed, so batch URLs are built on
            // the service rather than on its schema.
            _url = GetUrl(serviceUrl);
            _webService = webService;
        }

        protected string GetUrl(string originalUrl)
        {
            string url = originalUrl;

            if (originalUrl.ToLower().EndsWith(SDATA_SCHEMA))
            {
                // Both base/$schema and base/$schema/ become base/; the suffix match ignores case
                // and the cut uses the fixed suffix length.
                url = originalUrl.Substring(0, originalUrl.Length - SDATA_SCHEMA.Length);
            }
            else if (originalUrl.ToLower().EndsWith("$schema/"))
            {
                url = originalUrl.Substring(0, originalUrl.Length - (SDATA_SCHEMA.Length + 1));
            }

            return url;
        }


        protected string WriteSchema(XmlSchema schema)
        {
            StringBuilder sb = new StringBuilder();
            schema.Write(new StringWriter(sb));

            return sb.ToString();
        }

        protected string GetBatchUrl(string path)
        {
            if (_url.EndsWith("/"))
            {
                // This branch keeps the slash from doubling: base/ or base with Accounts both give
                // base/Accounts/$batch.
                return _url + path + "/" + BATCH;
            }

            return _url + "/"+path + "/" + BATCH;
        }

        public abstract HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet);
    }
}
