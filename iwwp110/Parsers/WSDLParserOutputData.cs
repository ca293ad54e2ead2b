/*
 * Carries the WSDL parser's results as settable properties: operations keyed by string, raw WSDL
 * and schema texts, service URLs and the credentials used to reach them.
 */
using System.Net;
using System.Collections.Generic;

namespace Tool.Parsers
{
    public class WSDLParserOutputData : solvelio.Interfaces.Parsers.IWSDLParserOutputData
    {
        public WSDLParserOutputData()
        {
        }

        public bool IsOldStyleWrapper { get; set; }
        public Dictionary<string, List<Lanrinex.WsdlOperation>> Operations { get; set; }
        public List<string> WSDLs { get; set; }
        public string Url { get; set; }
        public Dictionary<string, string> WebServiceUrls { get; set; }
        public List<string> XmlSchemas { get; set; }
        public ICredentials Credentials { get; set; }
    }
}
