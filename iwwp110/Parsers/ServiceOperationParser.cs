/*
 * Turns one service-operation element into a POST operation whose request and response schemas
 * come from its child elements named request and response. Parse needs the element's path
 * attribute and returns null without it. GetElement finds the two children in the element's
 * compiled complex type.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Parsers
{
    internal class ServiceOperationParser : SDATAOperationParser
    {
        private const string REQUEST = "request";
        private const string RESPONSE = "response";

        #region Construction

        public ServiceOperationParser(Lanrinex.Lanrinex lanrinex, string url, HttpWebService webSerivice)
            : base(lanrinex, url, webSerivice)
        {
        }

        #endregion

        #region SSDataParser Members

        public override HttpOperation Parse(XmlSchemaElement serviceOperationElement, XmlSchemaSet schemaSet)
        {
            SchemaBuilder builder = new SchemaBuilder();
            HttpOperation operation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
            XmlAttribute pathAttribute = serviceOperationElement.UnhandledAttributes.FirstOrDefault(a => a.LocalName == PATH_ATTR);
            if (pathAttribute == null)
            {
                return null;
            }

            string path = pathAttribute.Value;

            // Unlike resource-kind operations, the name is the element name as is, with no verb
            // prefix.
            operation.Name = serviceOperationElement.Name;
            operation.Request.UseWebServiceUrl = true;
            operation.Request.ResourcePath = path;
            operation.Request.Type = HttpOperation.HttpOperationType.POST;

            // Either child may be missing; the operation then has no input or output schema for
            // that side.
            XmlSchemaElement element = GetElement(serviceOperationElement, REQUEST);
            if (element != null)
            {
                XmlSchema requestSchema = builder.BuildSchemaForElement(element, schemaSet);
                operation.Request.InputSchemaSet.Add(WriteSchema(requestSchema));
            }

            element = GetElement(serviceOperationElement, RESPONSE);
            if (element != null)
            {
                XmlSchema responseSchema = builder.BuildSchemaForElement(element, schemaSet);
                operation.Response.OutputSchema = WriteSchema(responseSchema);
            }

            // Every returned service operation gets this Atom entry content type header, including
            // one with no request element.
            Header header = _lanrinex.CreateHeader(operation.Request.InputHttpHeaders.GUID);
            header.Name = "Content-Type";
            header.Value = "application/atom+xml; type=entry";
            operation.Request.InputHttpHeaders.Add(header);

            return operation;
        }

        /// <summary>
        /// This reads ElementSchemaType, which is only set once the schema set is compiled. Only
        /// direct items of the top sequence, choice or all group are searched, and with duplicate
        /// names the last match wins. It returns null when nothing matches.
        /// </summary>
        private XmlSchemaElement GetElement(XmlSchemaElement serviceOperationElement,  string elementName)
        {
            XmlSchemaElement result = null;
            if (serviceOperationElement.ElementSchemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = serviceOperationElement.ElementSchemaType as XmlSchemaComplexType;
                if (complexType != null && complexType.Particle as XmlSchemaGroupBase != null)
                {
                    foreach (XmlSchemaObject obj in ((XmlSchemaGroupBase)complexType.Particle).Items)
                    {
                        if (obj is XmlSchemaElement && (obj as XmlSchemaElement).Name == elementName)
                        {
                            result = obj as XmlSchemaElement;
                        }
                    }
                    
                }
            }
            return result;
        }
        #endregion
        
    }
}
