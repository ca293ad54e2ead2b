/*
 * Creates the DELETE operation that removes a $links association between an owning entity, fixed
 * at construction, and the entity reached through the navigation property last assigned to
 * NavigationPropertyNode. The path and the two key input parameters are built from entity set
 * names, entity names and key property names obtained from XmlHelper.
 */
using Lanrinex;
using System.Xml;

namespace Tool.Parsers.ODATA
{
    internal class UnlinkOperationParser: LinkAndUnlinkOperationParsers
    {
        private XmlNode _entityToLink;
        public UnlinkOperationParser(XmlNode entityToLink, Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService):base(lanrinex, serviceUrl, webService)
        {
            _entityToLink = entityToLink;
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {

            var entitySetName = XmlHelper.GetEntitySetName(entity, document);
            var navigationProperty = XmlHelper.GetAttributeValue(_entityToLink, "name");
            var entityName = XmlHelper.GetAttributeValue(entity, "name");
            var propertyToLinkNavigationPropertySetName = XmlHelper.GetEntitySetName(_entityToLink, document);
            var keyPropertyNameForEntitylink = XmlHelper.GetKeyProperty(_entityToLink);
            var keyPropertyEntityName = XmlHelper.GetKeyProperty(entity);

            // Each parameter name joins a name with a key property name: owning entity Order with
            // key Id gives OrderId, and linked set Customers with key Id gives CustomersId.
            var keyPropertyToLink = navigationProperty + keyPropertyNameForEntitylink;
            var keyProperty = entitySetName + keyPropertyEntityName;

            var operation = PreCreateOperation();
            operation.Name = string.Format("Unlink{0}From{1}", navigationProperty, entityName);
            operation.Request.UseWebServiceUrl = true;
            // With those names, owning set Orders and navigation property Customer, the path is
            // /Orders({OrderId})/$links/Customer({CustomersId}) and the operation name is
            // UnlinkOrderFromCustomer.
            operation.Request.ResourcePath = string.Format("/{0}({1})/$links/{2}({3})", propertyToLinkNavigationPropertySetName, "{" + keyPropertyToLink + "}", XmlHelper.GetAttributeValue(NavigationPropertyNode, "name"), "{" + keyProperty + "}");
            operation.Request.Type = HttpOperation.HttpOperationType.DELETE;

            operation.AddRequestHeader("Content-Type", "application/xml");
            operation.AddInputParameter(keyPropertyToLink, string.Empty);
            operation.AddInputParameter(keyProperty, string.Empty);

            return operation;
        }
    }
}
