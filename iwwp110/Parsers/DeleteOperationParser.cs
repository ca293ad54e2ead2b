/*
 * Builds an HttpOperation that deletes one SDATA resource-kind entry, addressed by its unique key.
 * The plural name and path come from the element's unhandled attributes, falling back to the
 * element name. The key name from SchemaBuilder.GetUniqueKeyName fills both the path placeholder
 * and the only input parameter, and an If-match header is added for the caller to map.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;

using Lanrinex;

namespace Tool.Parsers
{
    /// <summary>
    /// This parser creates a new instance of HttpOperation that is setup to delete a SDATA resource kind.
    /// </summary>
    class DeleteOperationParser : SDATAOperationParser
    {
        public DeleteOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService) { }

        public override HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet)
        {
            HttpOperation retVal = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
            XmlAttribute pluralNameAttribute = (resourceKindElement.UnhandledAttributes ?? new XmlAttribute[0]).FirstOrDefault(a1 => a1.LocalName == PLURAL_NAME_ATTR);
            XmlAttribute pathAttribute = (resourceKindElement.UnhandledAttributes ?? new XmlAttribute[0]).FirstOrDefault(a1 => a1.LocalName == PATH_ATTR);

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

            // Without a path attribute the path equals the plural name, so an element Account with
            // pluralName accounts resolves to accounts.
            if (pathAttribute != null)
            {
                path = pathAttribute.Value;
            }
            else
            {
                path = pluralName;
            }

            string keyName = SchemaBuilder.GetUniqueKeyName(resourceKindElement);
            retVal.Name = string.Format("Delete{0}", resourceKindElement.Name);
            retVal.Request.UseWebServiceUrl = true;
            // With path accounts and key id this yields accounts('{id}'); the braced name matches
            // the input parameter added below.
            retVal.Request.ResourcePath = string.Format("{0}('{1}')", path, "{" + keyName + "}");
            retVal.Request.Type = HttpOperation.HttpOperationType.DELETE;
            // The batch URL comes from the plural name, not the path, so a custom path attribute
            // does not change it.
            retVal.BatchUrl = GetBatchUrl(pluralName);

            /* Setup the request input parameter */
            Parameter inputParameter = _lanrinex.CreateParameter(retVal.Request.InputParameters.GUID);
            inputParameter.Name = keyName;
            retVal.Request.InputParameters.Add(inputParameter);

            /* Setup the request http headers */
            Lanrinex.Header ifMatchHeader = _lanrinex.CreateHeader(retVal.Request.InputHttpHeaders.GUID);
            // If-match gets no value here; AllowMapping leaves its value to be mapped by the
            // caller.
            ifMatchHeader.Name = "If-match";
            ifMatchHeader.AllowMapping = true;
            retVal.Request.InputHttpHeaders.Add(ifMatchHeader);

            return retVal;
        }
    }
}
