/*
 * Builds an operation that links a child entity to a parent through a navigation property, using
 * the OData $links convention. Parse reads names, keys, key types and the target role's
 * multiplicity from the metadata. It writes a path to the parent's link for that property, and a
 * request body whose uri element points to the child entry. NavigationPropertyNode must be set
 * before Parse is called. The parent and child key placeholders are both registered as input
 * parameters.
 */
using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class LinkOperationParser : LinkAndUnlinkOperationParsers
    {
        /// <summary>
        /// This is the namespace of the uri element written into the link body.
        /// </summary>
        const string ODATA_DATASERVICES_NS = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        /// <summary>
        /// This field holds the parent side of the link; the entity passed to Parse is the child.
        /// </summary>
        readonly XmlNode _entityToLink;

        public LinkOperationParser(XmlNode entityToLink, Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService)
        {
            _entityToLink = entityToLink;
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            string navigationPropertyName = XmlHelper.GetAttributeValue(NavigationPropertyNode, "name");
            string parentEntityToLinkName = XmlHelper.GetAttributeValue(_entityToLink, "name");
            string childEntityToLinkName = XmlHelper.GetAttributeValue(entity, "name");
            string relationshipName = XmlHelper.GetAttributeValue(NavigationPropertyNode, "relationship");
            string toRole = XmlHelper.GetAttributeValue(NavigationPropertyNode, "torole");
            // The multiplicity of the navigation property's target role decides between PUT and
            // POST below.
            string multiplicity = XmlHelper.GetRelationshipMultiplicity(document, relationshipName, toRole);
            // The parent's entity set forms the request path, and the child's entity set forms the
            // URL in the body.
            string linkEntitySet = XmlHelper.GetEntitySetName(_entityToLink, document);
            string childEntitySet = XmlHelper.GetEntitySetName(entity, document);
            string parentKeyProperty = XmlHelper.GetKeyProperty(_entityToLink);
            string parentKeyType = XmlHelper.GetKeyPropertyType(_entityToLink, parentKeyProperty);
            string childKeyProperty = XmlHelper.GetKeyProperty(entity);
            string childKeyType = XmlHelper.GetKeyPropertyType(entity, childKeyProperty);

            // Example: Order with key OrderID gives the placeholder OrderOrderID.
            string parentInputParameterName = parentEntityToLinkName + parentKeyProperty;
            string childInputParameterName = childEntityToLinkName + childKeyProperty;

            HttpOperation httpOperation = PreCreateOperation();
            // Example: a parent Customer and a child Order give the name LinkCustomerToOrder.
            httpOperation.Name = String.Format("Link{0}To{1}", parentEntityToLinkName, childEntityToLinkName);
            httpOperation.Request.UseWebServiceUrl = true;
            // Key types whose names contain "int", for example Edm.Int32, go into the URL
            // unquoted; all others are single-quoted.
            if (parentKeyType.ToLower().Contains("int"))
            {
                httpOperation.Request.ResourcePath = String.Format("/{0}({1})/$links/{2}", linkEntitySet,
                    "{" + parentInputParameterName + "}", navigationPropertyName);
            }
            else
            {
                httpOperation.Request.ResourcePath = String.Format("/{0}('{1}')/$links/{2}", linkEntitySet,
                    "{" + parentInputParameterName + "}", navigationPropertyName);
            }
            // A single-valued target ("0..1" or "1") replaces the link with PUT; collection-valued
            // navigation adds one with POST.
            if (multiplicity == "0..1" || multiplicity == "1")
            {
                httpOperation.Request.Type = HttpOperation.HttpOperationType.PUT;
            }
            else
            {
                httpOperation.Request.Type = HttpOperation.HttpOperationType.POST;
            }

            // The body is built by hand below instead of being left empty.
            httpOperation.Request.WriteCustomMessageBody = true;
            // The child placeholder appears only in this body, not in the path.
            httpOperation.Request.Body = CreateLinkBody(childEntitySet, childInputParameterName, document, childKeyType);
            // The link body is XML, so the content type is declared as application/xml.
            httpOperation.AddRequestHeader("Content-Type", "application/xml");
            // Both placeholders are registered as inputs: the parent's from the path and the
            // child's from the body.
            httpOperation.AddInputParameter(parentInputParameterName, String.Empty);
            httpOperation.AddInputParameter(childInputParameterName, String.Empty);
            return httpOperation;
        }

        /// <summary>
        /// The body is a single uri element in the dataservices namespace that points to the child
        /// entry. {=ThisService.URL} is left as a literal token in the text.
        /// </summary>
        private string CreateLinkBody(string entitySetName, string propertyName, XmlDocument metadata, string keyType)
        {
            XmlDataDocument doc = new XmlDataDocument();
            XmlElement element = doc.CreateElement("uri", ODATA_DATASERVICES_NS);
            // This is the same test on "int" as for the path, applied here to the child's key
            // type. Example: entity set Orders with a string key gives
            // {=ThisService.URL}/Orders('{OrderOrderID}').
            if (keyType.ToLower().Contains("int"))
            {
                element.InnerText = string.Format("{0}/{1}({2})", "{=ThisService.URL}", entitySetName, "{" + propertyName + "}");
            }
            else
            {
                element.InnerText = string.Format("{0}/{1}('{2}')", "{=ThisService.URL}", entitySetName, "{" + propertyName + "}");
            }
            // The uri element is the document's root, so the body holds only this element.
            doc.AppendChild(element);
            // The document is turned into the text that becomes the request body.
            return XmlHelper.XmlToText(doc);
        }
    }
}
