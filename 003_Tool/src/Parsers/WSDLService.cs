/*
 * Pairs a parsed WSDL description with the patched text it came from.
 */
using System.Web.Services.Description;

namespace Tool.Parsers
{
    internal class WSDLService
    {
        public ServiceDescription ServiceDescription { get; set; }
        public string WSDLData { get; set; }
    }
}
