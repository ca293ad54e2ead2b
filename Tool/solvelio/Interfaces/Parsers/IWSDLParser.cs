/*
 * Extends IParser for WSDL, keeping operations as WsdlOperation lists under string keys, and WSDL
 * and schema texts as string lists.
 */
using System;
using System.Collections.Generic;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace solvelio.Interfaces.Parsers
{
    public interface IWSDLParser : IParser
    {
        List<string> AllWsdls { get; }
        /// <summary>
        /// Returns IWSDLParserOutputData, whose settable members match Operations, Url,
        /// WebServiceUrls, XmlSchemas and IsOldStyleWrapper here.
        /// </summary>
        IWSDLParserOutputData GetData();
        List<MessagePart> GetMessageParts(ServiceDescription serviceDescription, string messageName);
        List<string> ImportedSchemas { get; }
        bool IsOldStyleWrapper { get; }
        bool IsTheSame(XmlSchemaChoice first, XmlSchemaChoice second);
        Exception LastException { get; set; }
        Dictionary<string, List<WsdlOperation>> Operations { get; set; }

        void Parse();

        /// <summary>
        /// oldStyleWrapper is passed by ref, so the method can assign the flag back to the caller.
        /// </summary>
        String ReadWsdlData(String url, bool isLocal, ref bool oldStyleWrapper);
        void RemoveConstaints(XmlSchemaType type, List<XmlQualifiedName> alreadyVisited);

        String Url { get; set; }
        Dictionary<String, String> WebServiceUrls { get; }
        String WSDLUrl { get; }
        List<String> XmlSchemas { get; set; }
    }
}
