/*
 * Builds the GET operation that fetches one resource of a kind by its key. The resource name comes
 * from the pluralName attribute or else the element name, and the path comes from the path
 * attribute or else that name. The key name fills the operation name, a quoted placeholder in the
 * path and one input parameter of the same name. The response schema is a shallow one built from
 * the element.
 */
using System;
using System.Linq;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Parsers
{
    internal class ReadKeyOperationParser : SDATAOperationParser
    {
        public ReadKeyOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl, webService)
        {
        }

        public override HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet)
        {
            var schemaBuilder = new SchemaBuilder();

            var operation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);

            // Both attributes are optional and are found by local name among UnhandledAttributes;
            // a missing one yields null and the fallback applies.
            var pluralNameAttr = resourceKindElement.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName == PLURAL_NAME_ATTR);
            var pathAttr = resourceKindElement.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName == PATH_ATTR);
            
            string resourceName = string.Empty;
            string resourcePath = string.Empty;

            if (pluralNameAttr != null)
            {
                resourceName = pluralNameAttr.Value;
            }
            else
            {
                resourceName = resourceKindElement.Name;
            }


            if (pathAttr != null)
            {
                resourcePath = pathAttr.Value;
            }
            else
            {
                resourcePath = resourceName;
            }

            string uniqueKeyName = SchemaBuilder.GetUniqueKeyName(resourceKindElement);

            // Element Account with key ID gives ReadAccountByID, because the element name is used
            // here rather than the plural.
            operation.Name = string.Format("Read{0}By" + uniqueKeyName, resourceKindElement.Name);
            
            operation.Request.UseWebServiceUrl = true;
            // The braces stay literal in the path, as in Accounts('{ID}'), and match the parameter
            // added below by name.
            operation.Request.ResourcePath = string.Format("{0}('{1}')", resourcePath, "{" + uniqueKeyName + "}");



            operation.BatchUrl = GetBatchUrl(resourceName);

            var parameter = _lanrinex.CreateParameter(operation.Request.InputParameters.GUID);
            parameter.Name = uniqueKeyName;

            operation.Request.InputParameters.Add(parameter);

            operation.Request.Type = HttpOperation.HttpOperationType.GET;
            operation.Request.InputSchema = string.Empty;

            operation.Response.OutputSchema = schemaBuilder.BuildShallowSchemaForElement(resourceKindElement, schemaSet);
            operation.Response.IsDataExposed = true;

            return operation;
        }

      
    }
}
