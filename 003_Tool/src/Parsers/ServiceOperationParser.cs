/*
 * Builds a POST operation for an SData service operation element. The path comes from the
 * element's path attribute. The request and response schemas come from its child elements named
 * request and response, each found in the group of the element's compiled complex type and written
 * out as text. The request is sent with an Atom entry content type.
 */
using System;
using Lanrinex;
using System.Xml.Schema;
using System.Linq;


namespace Tool.Parsers
{
    internal class ServiceOperationParser : SDATAOperationParser
    {
        private const string REQUEST = "request";
        private const string RESPONSE = "response";

        public ServiceOperationParser(Lanrinex.Lanrinex lanrinex, string url, HttpWebService webSerivice)
            : base(lanrinex, url, webSerivice)
        {


        }


        public override HttpOperation Parse(System.Xml.Schema.XmlSchemaElement serviceOperationElement, XmlSchemaSet schemaSet)
        {
            var schemaBuilder = new SchemaBuilder();


            var operation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);

            // The path attribute is required: when it is absent, FirstOrDefault returns null and
            // reading Value throws.
            var sdataPath = serviceOperationElement.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName == PATH_ATTR).Value;

            // The element name is used as it stands, with no prefix, unlike the resource kind
            // operations.
            operation.Name = serviceOperationElement.Name;


            operation.Request.UseWebServiceUrl = true;
            operation.Request.ResourcePath = sdataPath;
            operation.Request.Type = HttpOperation.HttpOperationType.POST;

            var requestElement = GetElement(serviceOperationElement, REQUEST);

            var schema = schemaBuilder.BuildSchemaForElement(requestElement, schemaSet);
            operation.Request.InputSchema = WriteSchema(schema);

            var responseElement = GetElement(serviceOperationElement, RESPONSE);

            schema = schemaBuilder.BuildSchemaForElement(responseElement, schemaSet);
            operation.Response.OutputSchema = WriteSchema(schema);



            var header = _lanrinex.CreateHeader(operation.Request.InputHttpHeaders.GUID);
            header.Name = "Content-Type";
            header.Value = "application/atom+xml; type=entry";


            operation.Request.InputHttpHeaders.Add(header);

            

            return operation;

        }

        /// <summary>
        /// Returns the last direct child with the given name in the type's sequence, choice or all
        /// group. It returns null when the type is not complex, has no group particle or has no
        /// such child. ElementSchemaType is only set once the schema set is compiled.
        /// </summary>
        private XmlSchemaElement GetElement(XmlSchemaElement serviceOperationElement, string elementName)
        {
            XmlSchemaElement element= null;

            if (serviceOperationElement.ElementSchemaType is XmlSchemaComplexType)
            {

                var type = serviceOperationElement.ElementSchemaType as XmlSchemaComplexType;

                if (type != null)
                {

                    var group = type.Particle as XmlSchemaGroupBase;

                    if (group != null)
                    {
                        foreach (var item in group.Items)
                        {

                            if ((item is XmlSchemaElement) && (item as XmlSchemaElement).Name == elementName)
                            {
                                element = item as XmlSchemaElement;
                            }
                        }
                    }
                }
            }

            return element;
        }


    }
}
