using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class GetByKeyOperationParser : ODATAOperationParser
    {
        public GetByKeyOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl, webService)
        {
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument xmlDocument)
        {
            HttpOperation httpOperation = PreCreateOperation();
            string entityName = GetEntityName(entity);
            string entitySet = XmlHelper.GetEntitySetName(entity, xmlDocument);
            string keyProperty = XmlHelper.GetKeyProperty(entity);
            string inputParameterName = entityName + keyProperty;
            // An entity without a name returns the bare pre-created operation with no name, path
            // or schema.
            if (entityName != String.Empty)
            {
                // Example: Customer with key ID gives the name GetCustomerByID.
                httpOperation.Name = String.Format("Get{0}By{1}", entityName, keyProperty);
                httpOperation.Request.Type = HttpOperation.HttpOperationType.GET;
                httpOperation.Request.UseWebServiceUrl = true;
                httpOperation.Request.ResourcePath = "/" + entitySet + "({" + inputParameterName + "})";
                httpOperation.Response.OutputSchema = XmlHelper.BuildSchemaForEntity(entity, xmlDocument);
                httpOperation.Response.IsDataExposed = true;
                httpOperation.AddInputParameter(inputParameterName, String.Empty);
            }
            return httpOperation;

        }
    }
}
