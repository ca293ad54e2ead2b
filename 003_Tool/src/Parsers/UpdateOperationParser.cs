/*
 * Builds the PUT operation that replaces one resource of a kind by its key. Name and path resolve
 * as in the read parsers, and the key becomes a quoted placeholder in the path and an input
 * parameter. The body schema is built from the element. The request carries an Atom entry
 * Content-Type and a mappable If-match header, while the response exposes its Content-Type and
 * ETag headers.
 */
using System;
using System.Linq;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Parsers
{
    internal class UpdateOperationParser : SDATAOperationParser
    {
        public UpdateOperationParser(Lanrinex.Lanrinex lanrinex,string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl,webService)
        {
        }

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


            string uniqueKeyName = SchemaBuilder.GetUniqueKeyName(resourceKindElement);

            // The element name is used, not the plural, so element Account gives UpdateAccount.
            operation.Name = string.Format("Update{0}", resourceKindElement.Name);

            operation.Request.UseWebServiceUrl = true;
            // Path accounts with key id gives accounts('{id}'); the placeholder matches the
            // parameter added below.
            operation.Request.ResourcePath = string.Format("{0}('{1}')", resourcePath, "{" + uniqueKeyName + "}");
            operation.Request.Type = HttpOperation.HttpOperationType.PUT;
            operation.BatchUrl = GetBatchUrl(resourceName);
           
            var schema = schemaBuilder.BuildSchemaForElement(resourceKindElement, schemaSet);
            operation.Request.InputSchema = WriteSchema(schema);

            var header = _lanrinex.CreateHeader(operation.Request.InputHttpHeaders.GUID);
            header.Name = "Content-Type";
            header.Value = "application/atom+xml; type=entry";

            operation.Request.InputHttpHeaders.Add(header);


            // This header gets no value and is marked with AllowMapping, unlike the fixed
            // Content-Type header above.
            header = _lanrinex.CreateHeader(operation.Request.InputHttpHeaders.GUID);
            header.Name = "If-match";
            header.AllowMapping = true;

            operation.Request.InputHttpHeaders.Add(header);

            var parameter = _lanrinex.CreateParameter(operation.Request.InputParameters.GUID);
            parameter.Name = uniqueKeyName;

            operation.Request.InputParameters.Add(parameter);

            operation.Response.IsDataExposed = true;
            // The same element is built again for the response, this time with a third argument of
            // true, unlike the two-argument build for the request.
            schema = schemaBuilder.BuildSchemaForElement(resourceKindElement, schemaSet, true);

            operation.Response.OutputSchema = WriteSchema(schema);
            // Names the two response headers the operation exposes and flags that response headers
            // are available.
            operation.Response.OutputHttpHeaders.Add("Content-Type");
            operation.Response.OutputHttpHeaders.Add("ETag");
            operation.Response.AreResponseHttpHeadersAvailable = true;


            return operation;
        }
    }
}
