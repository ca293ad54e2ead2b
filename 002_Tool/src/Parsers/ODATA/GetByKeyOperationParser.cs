/*
 * Builds a GET operation that reads one entity by its key. The key value is an input parameter,
 * and its name also appears in braces in the resource path.
 */
namespace Tool.Parsers.ODATA
{
    using System;
    using System.Xml;
    using Lanrinex;

    class GetByKeyOperationParser : ODATAOperationParser
    {
        public GetByKeyOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService) { }

        public override HttpOperation Parse(XmlNode entity, XmlDocument xmlDocument)
        {
            HttpOperation operation = PreCreateOperation();

            string entityName = GetEntityName(entity);

            string entitySetName = XmlHelper.GetEntitySetName(entity, xmlDocument);

            string key = XmlHelper.GetKeyProperty(entity);

            // The parameter name joins the entity name and the key property. For example,
            // "Product" and "ID" give "ProductID", so the path becomes "/Products({ProductID})"
            // when the set is "Products".
            string parameterName = entityName + key;
            // With an empty entity name the operation is still returned, carrying only what
            // PreCreateOperation set, and the caller adds it like any other.
            if (entityName != string.Empty)
            {
                operation.Name = string.Format("Get{0}By{1}", entityName, key);

                operation.Request.Type = HttpOperation.HttpOperationType.GET;

                operation.Request.UseWebServiceUrl = true;
                operation.Request.ResourcePath = "/" + entitySetName + "({" + parameterName + "})";

                operation.Response.OutputSchema = XmlHelper.BuildSchemaForEntity(entity, xmlDocument);
                operation.Response.IsDataExposed = true;

                operation.AddInputParameter(parameterName, string.Empty);
            }

            return operation;
        }
    }
}
