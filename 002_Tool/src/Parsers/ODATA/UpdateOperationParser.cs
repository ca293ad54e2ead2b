/*
 * Builds a PUT operation that updates one entity addressed by its key. The entity's schema serves
 * as the request input schema, and Atom XML is declared for both the request and the response.
 */
namespace Tool.Parsers.ODATA
{
    using System;
    using System.Xml;
    using Lanrinex;

    class UpdateOperationParser : ODATAOperationParser
    {
        public UpdateOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService) { }

        public override HttpOperation Parse(XmlNode entity, XmlDocument xmlDocument)
        {
            HttpOperation operation = PreCreateOperation();

            string entityName = GetEntityName(entity);

            string entitySetName = XmlHelper.GetEntitySetName(entity, xmlDocument);

            string key = XmlHelper.GetKeyProperty(entity);

            // Example: entity "Product" with key property "ID" gives parameter "ProductID". With
            // set "Products", the path is "/Products({ProductID})".
            string param = entityName + key;

            operation.Name = string.Format("Update{0}", entityName);

            operation.Request.Type = HttpOperation.HttpOperationType.PUT;

            operation.Request.UseWebServiceUrl = true;
            operation.Request.ResourcePath = string.Format("/{0}({1})", entitySetName, "{" + param + "}");

            operation.Request.InputSchema = XmlHelper.BuildSchemaForEntity(entity, xmlDocument);

            // Content-Type describes the Atom entry sent with the PUT, and Accept asks for Atom in
            // the reply.
            operation.AddRequestHeader("Content-Type", "application/atom+xml");
            operation.AddRequestHeader("Accept", "application/atom+xml");

            operation.AddInputParameter(param, string.Empty);

            return operation;
        }
    }
}
