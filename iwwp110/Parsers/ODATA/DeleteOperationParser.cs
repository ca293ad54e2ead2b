/*
 * Builds a DELETE operation for one entity type that targets a single entry of its entity set. The
 * entry is addressed by its key, which the caller supplies through one input parameter whose name
 * also appears as the placeholder in the resource path.
 */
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
            // A string key is quoted, as in the update path.
            string keyQuote = XmlHelper.GetKeyPropertyType(entity, keyProperty) == "Edm.String" ? "'" : string.Empty;
            // With an Edm.String key the path becomes /Customers('{CustomerID}'); any other key
            // type leaves the placeholder unquoted.
            httpOperation.Request.ResourcePath = "/" + entitySet + "(" + keyQuote + "{" + inputParameterName + "}" + keyQuote + ")";
            // This name must equal the text inside the braces of ResourcePath.
            httpOperation.AddInputParameter(inputParameterName, String.Empty);
            return httpOperation;
        }
    }
}
