/*
 * Builds an HttpOperation that reads one SDATA resource-kind entry by its unique key with a GET.
 * The plural name and path are taken from the element's unhandled attributes, with the element
 * name as fallback. The key name fills both the path placeholder and the single input parameter.
 * The response schema is the serialized text returned by
 * SchemaBuilder.BuildShallowSchemaForElement.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;

using Lanrinex;

namespace Tool.Parsers
{
    /// <summary>
    /// This parser creates a new instance of HttpOperation that is setup to do a read by key SDATA resource kind.
    /// </summary>
    class ReadKeyOperationParser : SDATAOperationParser
    {
        public ReadKeyOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService) { }

        public override HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder();
            HttpOperation retVal = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
            XmlAttribute pluralNameAttribute = resourceKindElement.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName == PLURAL_NAME_ATTR);
            XmlAttribute pathAttribute = resourceKindElement.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName == PATH_ATTR);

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

            string keyName = SchemaBuilder.GetUniqueKeyName(resourceKindElement);
            // The key name is concatenated into the format string, so element Account with key id
            // gives ReadAccountByid.
            retVal.Name = string.Format("Read{0}By" + keyName, resourceKindElement.Name);
            retVal.Request.UseWebServiceUrl = true;
            // Same key addressing as the delete operation: path accounts with key id gives
            // accounts('{id}').
            retVal.Request.ResourcePath = string.Format("{0}('{1}')", path, "{" + keyName + "}");
            // As with delete, the batch URL uses the plural name rather than the path.
            retVal.BatchUrl = GetBatchUrl(pluralName);

            /* Setup the request body input parameter */
            Parameter inputParameter = _lanrinex.CreateParameter(retVal.Request.InputParameters.GUID);
            inputParameter.Name = keyName;
            retVal.Request.InputParameters.Add(inputParameter);

            retVal.Request.Type = HttpOperation.HttpOperationType.GET;
            // A GET sends no body, so no input schema is given.
            retVal.Request.InputSchema = string.Empty;

            /* Setup the response body schema */
            retVal.Response.OutputSchema = schemaBuilder.BuildShallowSchemaForElement(resourceKindElement, schemaSet);
            // The response carries the entry's data, so it is exposed alongside the output schema
            // set above.
            retVal.Response.IsDataExposed = true;

            return retVal;
        }
    }
}
