/*
 * Builds the PUT operation that replaces one entity instance, addressed by its entity set and key,
 * with a request body schema built from the entity type.
 */
using Lanrinex;
using System.Xml;

namespace Tool.Parsers.ODATA
{
    internal class UpdateOperationParser : ODATAOperationParser
    {
        public UpdateOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService)
        {
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument xmlDocument)
        {
            var operation = PreCreateOperation();
            var entityName = GetEntityName(entity);
            var entitySetName = XmlHelper.GetEntitySetName(entity, xmlDocument);
            var keyPropertyName = XmlHelper.GetKeyProperty(entity);
            // The key parameter name is the entity name plus the key property name, so Product
            // with key ID gives ProductID and, for set Products, the path /Products({ProductID});
            // the input parameter added below uses the same name so the placeholder is filled from
            // it.
            var keyProperty = entityName + keyPropertyName;

            operation.Name = string.Format("Update{0}", entityName);
            operation.Request.Type = HttpOperation.HttpOperationType.PUT;
            operation.Request.UseWebServiceUrl = true;
            operation.Request.ResourcePath = string.Format("/{0}({1})", entitySetName, "{" + keyProperty + "}");
            operation.Request.InputSchema = XmlHelper.BuildSchemaForEntity(entity, xmlDocument);


            // Both headers use the Atom XML format, so request and response bodies are expected as
            // Atom entries.
            operation.AddRequestHeader("Content-Type", "application/atom+xml");
            operation.AddRequestHeader("Accept", "application/atom+xml");
            operation.AddInputParameter(keyProperty, string.Empty);
            
            return operation;
        }
    }
}
