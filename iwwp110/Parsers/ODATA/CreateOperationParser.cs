/*
 * Builds the POST operation that creates one entity of an OData entity type. It starts from the
 * base class's prepared operation, names the operation after the entity, posts to the entity set's
 * path, and sends and accepts Atom XML.
 */
using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class CreateOperationParser : ODATAOperationParser
    {
        public CreateOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
            : base(lanrinex, serviceUrl, webService)
        {
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument xmlDocument)
        {
            HttpOperation httpOperation = PreCreateOperation();
            string entityName = GetEntityName(entity);
            string entitySet = XmlHelper.GetEntitySetName(entity, xmlDocument);

            // For an entity named Product in the set Products, this gives the name CreateProduct
            // and the path /Products.
            httpOperation.Name = String.Format("Create{0}", entityName);
            httpOperation.Request.Type = HttpOperation.HttpOperationType.POST;
            httpOperation.Request.UseWebServiceUrl = true;
            httpOperation.Request.ResourcePath = "/" + entitySet;
            httpOperation.Request.InputSchema = XmlHelper.BuildSchemaForEntity(entity, xmlDocument);
            // The response is described by the very schema object built for the request body, so
            // the created entity is read back in the shape it was sent.
            httpOperation.Response.OutputSchema = httpOperation.Request.InputSchema;
            httpOperation.Response.IsDataExposed = true;
            httpOperation.AddRequestHeader("Content-Type", "application/atom+xml");
            httpOperation.AddRequestHeader("Accept", "application/atom+xml");
            return httpOperation;
        }
    }
}
