/*
 * Turns one resource-kind element into a PUT operation that updates a single entry addressed by
 * its key. Parse derives the plural name and path the same way the read parser does, then appends
 * a key placeholder built from SchemaBuilder's unique key name. It also adds the request schema,
 * two request headers, the key parameter, the response schema and the expected response headers.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Parsers
{
    internal class UpdateOperationParser : SDATAOperationParser
    {
        #region Construction

        public UpdateOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl, webService)
        {
        }

        #endregion

        #region SSDataParser Members

        public override HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet)
        {
            SchemaBuilder builder = new SchemaBuilder();
            HttpOperation operation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
            XmlAttribute pluralNameAttribute = resourceKindElement.UnhandledAttributes.FirstOrDefault(a => a.LocalName == PLURAL_NAME_ATTR);
            XmlAttribute pathAttribute = resourceKindElement.UnhandledAttributes.FirstOrDefault(a => a.LocalName == PATH_ATTR);

            string pluralName = string.Empty;
            string path = string.Empty;

            if (pluralNameAttribute != null)
            {
                pluralName = pluralNameAttribute.Value;
            }
            else
            {
                pluralName = resourceKindElement.Name;
            }

            if (pathAttribute != null)
            {
                path = pathAttribute.Value;
            }
            else
            {
                path = pluralName;
            }
            
            // The key name is used twice: in the path placeholder and as the name of the input
            // parameter added below.
            string keyName = SchemaBuilder.GetUniqueKeyName(resourceKindElement);

            // The name uses the element name, not the plural name, so an element Account gives
            // UpdateAccount even when the path is Accounts.
            operation.Name = string.Format("Update{0}", resourceKindElement.Name);
            operation.Request.UseWebServiceUrl = true;
            // For example, path Accounts and key name id give Accounts('{id}').
            operation.Request.ResourcePath = string.Format("{0}('{1}')", path, "{" + keyName + "}");
            operation.Request.Type = HttpOperation.HttpOperationType.PUT;
            operation.BatchUrl = GetBatchUrl(pluralName);
            XmlSchema schema = builder.BuildSchemaForElement(resourceKindElement, schemaSet);
            operation.Request.InputSchemaSet.Add(WriteSchema(schema));

            Header header = _lanrinex.CreateHeader(operation.Request.InputHttpHeaders.GUID);
            header.Name = "Content-Type";
            header.Value = "application/atom+xml; type=entry";
            operation.Request.InputHttpHeaders.Add(header);
            // The header variable is reused for a second header, If-match, which has no value set
            // here and has AllowMapping switched on.
            header = _lanrinex.CreateHeader(operation.Request.InputHttpHeaders.GUID);
            header.Name = "If-match";
            header.AllowMapping = true;
            operation.Request.InputHttpHeaders.Add(header);
            Parameter parameter = _lanrinex.CreateParameter(operation.Request.InputParameters.GUID);
            parameter.Name = keyName;
            operation.Request.InputParameters.Add(parameter);

            operation.Response.IsDataExposed = true;
            // The response schema is built with an extra true argument, unlike the request schema
            // above.
            schema = builder.BuildSchemaForElement(resourceKindElement, schemaSet,true);
            operation.Response.OutputSchema = WriteSchema(schema);
            // Content-Type and ETag are listed as output headers, and the response is marked as
            // having headers available.
            operation.Response.OutputHttpHeaders.Add("Content-Type");
            operation.Response.OutputHttpHeaders.Add("ETag");
            operation.Response.AreResponseHttpHeadersAvailable = true;

            return operation;
        }

        #endregion
    }
}
