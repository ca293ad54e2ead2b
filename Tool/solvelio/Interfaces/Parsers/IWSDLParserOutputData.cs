/*
 * Settable bundle of parse results matching IWSDLParser's Operations, Url, WebServiceUrls,
 * XmlSchemas and IsOldStyleWrapper, with WSDLs and Credentials alongside.
 */
using System.Collections.Generic;
using System.Net;
using Lanrinex;

namespace solvelio.Interfaces.Parsers
{
    public interface IWSDLParserOutputData
    {
        ICredentials Credentials { get; set; }
        bool IsOldStyleWrapper { get; set; }
        Dictionary<string, List<WsdlOperation>> Operations { get; set; }
        string Url { get; set; }
        Dictionary<string, string> WebServiceUrls { get; set; }
        List<string> WSDLs { get; set; }
        List<string> XmlSchemas { get; set; }
    }
}
