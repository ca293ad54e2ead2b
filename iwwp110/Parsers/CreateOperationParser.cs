using System.Linq;
using System.Xml;
using System.Xml.Schema;

using Lanrinex;

namespace Tool.Parsers
{
    /// <summary>
    /// This parser creates a new instance of HttpOperation that is setup to create a new SDATA resource kind 
    /// by doing a post to the SDATA endpoint
    /// </summary>
    class CreateOperationParser : SDATAOperationParser 
    {
        public CreateOperationParser (Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService) { }

        public override HttpOperation Parse(XmlSchemaElement resourceKindElement, XmlSchemaSet schemaSet)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder();
            HttpOperation retVal = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
            // UnhandledAttributes is null when the element has no extra attributes, and then it is
            // treated as empty.
            XmlAttribute pluralNameAttribute = (resourceKindElement.UnhandledAttributes ?? new XmlAttribute[0]).FirstOrDefault(a1 => a1.LocalName == PLURAL_NAME_ATTR);
            XmlAttribute pathAttribute = (resourceKindElement.UnhandledAttributes ?? new XmlAttribute[0]).FirstOrDefault(a1 => a1.LocalName == PATH_ATTR);

            retVal.Name = string.Format("Create{0}", resourceKindElement.Name);
            retVal.Request.UseWebServiceUrl = true;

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
                // The resource path falls back to the plural name, and that falls back to the
                // element name.
                path = pluralName;
            }

            retVal.BatchUrl = GetBatchUrl(pluralName);
            retVal.Request.ResourcePath = path;
            retVal.Request.Type = HttpOperation.HttpOperationType.POST;
            
            /* Setup the request input http headers */

            Lanrinex.Header contentHeader = _lanrinex.CreateHeader(retVal.Request.InputHttpHeaders.GUID);
            contentHeader.Name = "Content-Type";
            contentHeader.Value = "application/atom+xml; type=entry";
            retVal.Request.InputHttpHeaders.Add(contentHeader);

            /* Setup the request body input schema */
            System.Xml.Schema.XmlSchema schema = schemaBuilder.BuildSchemaForElement(resourceKindElement, schemaSet);
            // The request body schema omits standard attributes on child complex elements, because
            // addAttrbiutes is false.
            retVal.Request.InputSchemaSet.Add(WriteSchema(schema));
            
            /* Setup the response body schema */
            retVal.Response.IsDataExposed = true;
            SchemaBuilder outputSchemaBuilder = new SchemaBuilder();
            // This is a new builder instance. With true, every nested complex type carries the
            // standard attributes, because a returned entry includes them.
            schema = outputSchemaBuilder.BuildSchemaForElement(resourceKindElement, schemaSet, true);
            retVal.Response.OutputSchema = WriteSchema(schema);

            /* Setup the response output http headers*/
            retVal.Response.OutputHttpHeaders.Add("Content-Type");
            // These headers are exposed so callers can read the new resource's location and
            // concurrency tag.
            retVal.Response.OutputHttpHeaders.Add("ETag");
            retVal.Response.OutputHttpHeaders.Add("Location");
            retVal.Response.AreResponseHttpHeadersAvailable = true;

            return retVal;
        }
    }
}
