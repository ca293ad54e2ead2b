/*
 * Builds a GET operation that reads a whole entity set, with the response schema built as a feed
 * of that entity.
 */
namespace Tool.Parsers.ODATA
{
    using System.Xml;
    using Lanrinex;

    class GetOperationParser : ODATAOperationParser
    {
        public GetOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService) { }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            HttpOperation operation = PreCreateOperation();

            string entitySetName = XmlHelper.GetEntitySetName(entity, document);

            // When no set name is found, the operation is returned with only what
            // PreCreateOperation set. ODATAParser still adds it to its list, because it adds every
            // result from this parser.
            if(entitySetName != string.Empty)
            {
                operation.Name = string.Format("Get{0}", entitySetName);

                operation.Request.Type = HttpOperation.HttpOperationType.GET;

                operation.Request.UseWebServiceUrl = true;
                operation.Request.ResourcePath = "/" + entitySetName;

                operation.Response.OutputSchema = XmlHelper.BuildSchemaForFeed(entitySetName, entity, document);
                operation.Response.IsDataExposed = true;
            }

            return operation;
        }
    }
}
