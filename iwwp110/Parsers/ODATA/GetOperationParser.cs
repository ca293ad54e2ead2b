/*
 * Builds the GET operation that reads a whole entity set as a feed. The operation is named after
 * the set rather than the entity, and its response is described by a feed schema.
 */
using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class GetOperationParser : ODATAOperationParser
    {
        public GetOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService)
        {
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            HttpOperation httpOperation = PreCreateOperation();
            string entitySet = XmlHelper.GetEntitySetName(entity, document);
            // When the entity has no entity set, the operation is returned with only the batch
            // URLs from PreCreateOperation set, and with no name, method or path.
            if (entitySet != String.Empty)
            {
                httpOperation.Name = String.Format("Get{0}", entitySet);
                httpOperation.Request.Type = HttpOperation.HttpOperationType.GET;
                httpOperation.Request.UseWebServiceUrl = true;
                httpOperation.Request.ResourcePath = "/" + entitySet;
                httpOperation.Response.OutputSchema = XmlHelper.BuildSchemaForFeed(entitySet, entity, document);
                httpOperation.Response.IsDataExposed = true;
            }
            return httpOperation;
        }
    }
}
