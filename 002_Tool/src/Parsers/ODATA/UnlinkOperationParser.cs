/*
 * Builds a DELETE operation that removes the link between an instance of the source entity, fixed
 * at construction, and an instance of the target entity passed to Parse. Both key values are input
 * parameters named as entity name plus key property. Both also appear in braces in the path.
 */
namespace Tool.Parsers.ODATA
{
    using System.Xml;
    using Lanrinex;

    class UnlinkOperationParser : ODATAOperationParser
    {
        /// <summary>
        /// Source side of the link, giving the first name and key in the operation name and the
        /// path.
        /// </summary>
        private XmlNode _entityToLink;

        public UnlinkOperationParser(XmlNode entityToLink, Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService)
        {
            _entityToLink = entityToLink;
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            string linkTo = XmlHelper.GetAttributeValue(entity, "name");
            string entityName = XmlHelper.GetAttributeValue(_entityToLink, "name");

            string key = XmlHelper.GetKeyProperty(_entityToLink);
            string linkToKey = XmlHelper.GetKeyProperty(entity);

            string param = entityName + key;
            string linkToParam = linkTo + linkToKey;

            HttpOperation operation = PreCreateOperation();

            operation.Name = string.Format("Unlink{0}From{1}", entityName, linkTo);

            operation.Request.UseWebServiceUrl = true;
            // Example: "Order", "OrderId", "Customer", "CustomerId" gives
            // "/Order({OrderId})/$links/Customer({CustomerId})", using entity names rather than set
            // names.
            operation.Request.ResourcePath = string.Format("/{0}({1})/$links/{2}({3})", entityName, "{" + param + "}", linkTo, "{" + linkToParam + "}");

            operation.Request.Type = HttpOperation.HttpOperationType.DELETE;

            // No request body is built here, unlike the link operation, but the Content-Type
            // header is still added.
            operation.AddRequestHeader("Content-Type", "application/xml");

            operation.AddInputParameter(param, string.Empty);
            operation.AddInputParameter(linkToParam, string.Empty);

            return operation;
        }
    }
}
