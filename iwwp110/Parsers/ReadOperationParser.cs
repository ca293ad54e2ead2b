/*
 * Turns one resource-kind element of a compiled schema set into a GET operation that reads the
 * whole collection of that resource. Parse takes a plural name and a resource path from the
 * element's extra attributes, falling back to the element name. It then fills in the request and
 * builds the response schema through SchemaBuilder.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Parsers
{
    internal class ReadOperationParser : SDATAOperationParser
    {
        private const string NAME_ATTR = "name";

        #region Construction

        public ReadOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl, webService)
        {
        }

        #endregion

        #region SSDataParser Members

        public override HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet)
        {
            SchemaBuilder builder = new SchemaBuilder();
            HttpOperation operation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
            // The plural-name and path attributes are not part of the schema model, so they are
            // found by local name among UnhandledAttributes.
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

            // The path falls back to the plural name, which itself falls back to the element name.
            // For example, an element Account with neither attribute gives path Account and
            // operation name ReadAccount.
            if (pathAttribute != null)
            {
                path = pathAttribute.Value;
            }
            else
            {
                path = pluralName;
            }

            operation.Name = string.Format("Read{0}", pluralName);
            operation.Request.UseWebServiceUrl = true;
            operation.Request.ResourcePath = path;
            operation.Request.Type = HttpOperation.HttpOperationType.GET;
            operation.Request.InputSchema = string.Empty;
            // The batch URL is keyed on the plural name, not the path, so a custom path attribute
            // does not change it.
            operation.BatchUrl = GetBatchUrl(pluralName);
            operation.Response.IsDataExposed = true;
            XmlSchema schema = null;

            // Both branches pass the same plural name chosen above: the attribute value when
            // present, otherwise the element name.
            if (pluralNameAttribute == null)
            {
                schema = builder.BuildSchemaForElement(resourceKindElement, schemaSet, resourceKindElement.Name);
            }
            else
            {
                schema = builder.BuildSchemaForElement(resourceKindElement, schemaSet, pluralNameAttribute.Value);
            }

            operation.Response.OutputSchema = WriteSchema(schema);

            return operation;
        }

        #endregion
    }
}
