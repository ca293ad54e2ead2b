using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class DeleteOperationParser : ODATAOperationParser
    {
        public DeleteOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl, webService)
        {
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument xmlDocument)
        {
            HttpOperation httpOperation = PreCreateOperation();
            string entityName = GetEntityName(entity);
            string entitySet = XmlHelper.GetEntitySetName(entity, xmlDocument);
            string keyProperty = XmlHelper.GetKeyProperty(entity);
            // Example: entity Customer with key ID gives parameter CustomerID and path
            // /Customers({CustomerID}).
            string inputParameterName = entityName + keyProperty;

            httpOperation.Name = String.Format("Delete{0}", entityName);
            httpOperation.Request.Type = HttpOperation.HttpOperationType.DELETE;
            httpOperation.Request.UseWebServiceUrl = true;
            // The key goes in unquoted, which fits numeric keys. LinkOperationParser quotes
            // non-integer keys.
            httpOperation.Request.ResourcePath = "/" + entitySet + "({" + inputParameterName + "})";
            httpOperation.AddInputParameter(inputParameterName, String.Empty);
            return httpOperation;
        }
    }
}
