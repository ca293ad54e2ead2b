using System.Xml;

namespace Tool.Parsers.ODATA
{
    abstract class LinkAndUnlinkOperationParsers : ODATAOperationParser
    {
        /// <summary>
        /// Must be set before Parse; it supplies the name, relationship and torole attributes.
        /// </summary>
        public XmlNode NavigationPropertyNode { get; set; }
        public LinkAndUnlinkOperationParsers(Lanrinex.Lanrinex lanrinex, string serviceUrl, Lanrinex.HttpWebService webService) : base(lanrinex, serviceUrl, webService)
        {
        }

        /// <summary>
        /// The key parameter's placeholder in a path: bare for integer key types (e.g. Edm.Int32),
        /// single-quoted for all others, as LinkOperationParser writes it.
        /// </summary>
        protected string QuotePropertyParam(string paramName, string keyType)
        {
            if (keyType.ToLower().Contains("int"))
            {
                return "{" + paramName + "}";
            }
            return "'{" + paramName + "}'";
        }

        /// <summary>
        /// A quoted (non-integer) key can hold any text, so it is URL-encoded.
        /// </summary>
        protected bool IsPropertyParamUrlEncodingRequired(string keyType)
        {
            return !keyType.ToLower().Contains("int");
        }
    }
}
