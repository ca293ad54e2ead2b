/*
 * Builds a GET operation that reads one entity by its key, using the OData metadata. XmlHelper
 * supplies the entity set, the key property and the key's type. The key becomes a placeholder in
 * the resource path, and the same name is registered as an input parameter. The response schema is
 * built for that entity.
 */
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
            // The placeholder name is the entity name followed by the key property. It is used in
            // the resource path and as the input parameter name, so the two must stay identical.
            string inputParameterName = entityName + keyProperty;
            // An entity without a name returns the bare pre-created operation with no name, path
            // or schema.
            if (entityName != String.Empty)
            {
                // Example: Customer with key ID gives the name GetCustomerByID.
                httpOperation.Name = String.Format("Get{0}By{1}", entityName, keyProperty);
                httpOperation.Request.Type = HttpOperation.HttpOperationType.GET;
                httpOperation.Request.UseWebServiceUrl = true;
                // A string key is quoted, e.g. "/Orders('{OrderOrderID}')".
                string keyQuote = XmlHelper.GetKeyPropertyType(entity, keyProperty) == "Edm.String" ? "'" : string.Empty;
                httpOperation.Request.ResourcePath = "/" + entitySet + "(" + keyQuote + "{" + inputParameterName + "}" + keyQuote + ")";
                // The schema describes a single entry, while the list operation builds a feed
                // schema.
                httpOperation.Response.OutputSchema = XmlHelper.BuildSchemaForEntity(entity, xmlDocument);
                httpOperation.Response.IsDataExposed = true;
                // This name must match the placeholder in the path. It is registered with an empty
                // value.
                httpOperation.AddInputParameter(inputParameterName, String.Empty);
            }
            return httpOperation;

        }
    }
}
