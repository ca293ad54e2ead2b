/*
 * Builds the GET operation that lists every resource of a kind, addressed by its collection path
 * with no key. Name and path resolve as in the keyed read: pluralName or else the element name,
 * then path or else that name. The response schema is built from the element under that same name
 * and turned into text by the base class.
 */
using System;
using System.Xml.Schema;
using Lanrinex;
using System.Linq;

namespace Tool.Parsers
{
    internal class ReadOperationParser : SDATAOperationParser
    {
      
        private const string NAME_ATTR = "name";

        public ReadOperationParser(Lanrinex.Lanrinex lanrinex,string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl, webService)
        {
        }

        #region SdataOperationParser Members

        public override HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet)
        {
            var schemaBuilder = new SchemaBuilder();
            var operation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);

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


            // Unlike the keyed read, the name uses the plural, so element Account with pluralName
            // Accounts gives ReadAccounts.
            operation.Name = string.Format("Read{0}", resourceName);
            operation.Request.UseWebServiceUrl = true;
            operation.Request.ResourcePath = resourcePath;
            operation.Request.Type = HttpOperation.HttpOperationType.GET;
            operation.Request.InputSchema = string.Empty;
            // The batch URL is built from the resource name, not the path, so a differing path
            // attribute does not change it.
            operation.BatchUrl = GetBatchUrl(resourceName);

            operation.Response.IsDataExposed = true;


            var schema = default(XmlSchema);

            // Both branches pass the value resourceName already holds as the third argument.
            if (pluralNameAttr == null)
            {
                schema = schemaBuilder.BuildSchemaForElement(resourceKindElement, schemaSet, resourceKindElement.Name);
            }
            else
            {
                schema = schemaBuilder.BuildSchemaForElement(resourceKindElement, schemaSet, pluralNameAttr.Value);
            }


            operation.Response.OutputSchema = WriteSchema(schema);
            
            return operation;
        }



        #endregion
    }
}
