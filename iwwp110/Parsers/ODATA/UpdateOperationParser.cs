/*
 * Builds a PUT operation that replaces one OData entity, addressed by its key within the entity
 * set path, with an Atom XML body described by the entity's schema.
 */
using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class UpdateOperationParser : ODATAOperationParser
    {
        public UpdateOperationParser(Lanrinex.Lanrinex lanrinex
                                     , string serviceUrl
                                     , HttpWebService webService) : base(lanrinex
                                                                        , serviceUrl
                                                                        , webService)
        {
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument xmlDocument)
        {
            HttpOperation httpOperation = PreCreateOperation();

            string entityName = GetEntityName(entity);
            string entitySetName = XmlHelper.GetEntitySetName(entity, xmlDocument);
            string keyProperty = XmlHelper.GetKeyProperty(entity);
            // The key placeholder and the single input parameter share one name, the entity name
            // followed by the key property. If the entity name is Order and the key is OrderID,
            // the parameter is OrderOrderID and the operation is UpdateOrder.
            string paramEntityKey = entityName + keyProperty;

            httpOperation.Name = string.Format("Update{0}", entityName);
            httpOperation.Request.Type = HttpOperation.HttpOperationType.PUT;

            httpOperation.Request.UseWebServiceUrl = true;
            // The key placeholder is quoted by type, like the unlink path, so string keys
            // arrive quoted, e.g. "/Orders('{OrderID}')".
            string keyQuote = XmlHelper.GetKeyPropertyType(entity, keyProperty) == "Edm.String" ? "'" : string.Empty;
            httpOperation.Request.ResourcePath = String.Format("/{0}({1})", entitySetName, keyQuote + "{" + paramEntityKey + "}" + keyQuote);

            // The body schema is built from the entity definition with the whole document
            // available, while the key travels only in the URL.
            httpOperation.Request.InputSchema = XmlHelper.BuildSchemaForEntity(entity, xmlDocument);

            Extensions.AddRequestHeader(httpOperation, "Content-Type", "application/atom+xml");
            Extensions.AddRequestHeader(httpOperation, "Accept", "application/atom+xml");

            Extensions.AddInputParameter(httpOperation, paramEntityKey, string.Empty);

            return httpOperation;
        }
    }
}
