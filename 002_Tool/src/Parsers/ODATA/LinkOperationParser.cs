/*
 * Builds a POST operation that links an instance of one entity type to an instance of another
 * through the source's $links address. The source entity is fixed at construction and the target
 * is the node passed to Parse, so one parser serves every navigation property of the same source.
 * The request body is an XML uri element in the dataservices namespace that points at the target
 * instance.
 */
namespace Tool.Parsers.ODATA
{
    using System;
    using System.Xml;
    using Lanrinex;

    class LinkOperationParser : ODATAOperationParser
    {
        private const string ODATA_DATASERVICES_NS = "http://schemas.microsoft.com/ado/2007/08/dataservices";

        /// <summary>
        /// Source side of the link. Its name, key and set fill the start of the operation name, the
        /// first parameter and the front of the path.
        /// </summary>
        private XmlNode _entityToLink;

        public LinkOperationParser(XmlNode entityToLink, Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService)
        {
            _entityToLink = entityToLink;
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            string linkTo = XmlHelper.GetAttributeValue(entity, "name");
            string entityName = XmlHelper.GetAttributeValue(_entityToLink, "name");
            string entitySetName = XmlHelper.GetEntitySetName(_entityToLink, document);
            string linkToEntitySetName = XmlHelper.GetEntitySetName(entity, document);

            string key = XmlHelper.GetKeyProperty(_entityToLink);
            string linkToKey = XmlHelper.GetKeyProperty(entity);

            // Parameter names join the entity name and the key property, so "Order" with "Id"
            // gives "OrderId". Each one appears in braces in the path or the body and is added
            // below as an input parameter of the same name.
            string param = entityName + key;
            string linkToParam = linkTo + linkToKey;

            HttpOperation operation = PreCreateOperation();

            operation.Name = string.Format("Link{0}To{1}", entityName, linkTo);

            operation.Request.UseWebServiceUrl = true;
            // Example: set "Orders", param "OrderId", target set "Customers" gives
            // "/Orders({OrderId})/$links/Customers".
            operation.Request.ResourcePath = string.Format("/{0}({1})/$links/{2}", entitySetName, "{" + param + "}", linkToEntitySetName);

            operation.Request.Type = HttpOperation.HttpOperationType.POST;
            operation.Request.WriteCustomMessageBody = true;
            operation.Request.Body = CreateLinkBody(linkToEntitySetName, linkToParam, document);

            operation.AddRequestHeader("Content-Type", "application/xml");

            operation.AddInputParameter(param, string.Empty);
            operation.AddInputParameter(linkToParam, string.Empty);

            return operation;
        }

        private string CreateLinkBody(string entitySetName, string propertyName, XmlDocument metadata)
        {
            XmlDataDocument document = new XmlDataDocument();

            XmlElement element = document.CreateElement("uri", ODATA_DATASERVICES_NS);
            // Example: set "Customers" and property "CustomerId" give
            // "{ThisService.URL}/Customers({CustomerId})".
            element.InnerText = string.Format("{0}/{1}({2})", "{ThisService.URL}", entitySetName, "{" + propertyName + "}"); 

            document.AppendChild(element);

            return XmlHelper.XmlToText(document);
        }
    }
}
