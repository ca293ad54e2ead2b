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
    }
}
