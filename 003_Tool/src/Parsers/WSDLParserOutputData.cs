/*
 * Carries parser results as plain settable properties with no logic; nothing is initialised here,
 * so the dictionaries and lists stay null until a caller assigns them.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using solvelio.Interfaces.Parsers;
using Lanrinex;
using System.Net;

namespace Tool.Parsers
{
    public class WSDLParserOutputData : IWSDLParserOutputData
    {
        public bool IsOldStyleWrapper { get; set; }

        public Dictionary<string, List<WsdlOperation>> Operations { get; set; }

        public List<string> WSDLs { get; set; }

        public string Url { get; set; }

        public Dictionary<string, string> WebServiceUrls { get; set; }

        public List<string> XmlSchemas { get; set; }

        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        /// <value>
        /// The credentials.
        /// </value>
        public ICredentials Credentials { get; set; }
    }
}
