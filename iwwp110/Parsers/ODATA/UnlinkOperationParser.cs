/*
 * Builds a DELETE operation that removes a $links association between two OData entities. The
 * entity given to the constructor is the one the link starts from, and the entity passed to Parse
 * is the linked one. NavigationPropertyNode must be set before Parse because its name becomes the
 * last path segment and the prefix of the second key parameter.
 */
using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class UnlinkOperationParser : LinkAndUnlinkOperationParsers
    {
        /// <summary>
        /// Fixed for the parser's lifetime; it supplies the entity set, name and key for the path's
        /// first segment.
        /// </summary>
        private XmlNode _entityToLink;

        public UnlinkOperationParser(XmlNode entityToLink
                                         , Lanrinex.Lanrinex lanrinex
                                         , string serviceUrl
                                         , HttpWebService webService) : base(lanrinex
                                                                           , serviceUrl
                                                                           , webService)
        {
            _entityToLink = entityToLink;
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            string navigationPropEntityType = XmlHelper.GetAttributeValue(NavigationPropertyNode, "name");

            string targetEntityName = XmlHelper.GetAttributeValue(_entityToLink, "name");
            string fromEntityName = XmlHelper.GetAttributeValue(entity, "name");

            string targetEntitySetName = XmlHelper.GetEntitySetName(_entityToLink, document);

            string targetEntityKeyProperty = XmlHelper.GetKeyProperty(_entityToLink);
            string targetKeyPropertyType = XmlHelper.GetKeyPropertyType(_entityToLink, targetEntityKeyProperty);
            string navPropEntityKeyProperty = XmlHelper.GetKeyProperty(entity);
            string navPropKeyPropertyType = XmlHelper.GetKeyPropertyType(entity, navPropEntityKeyProperty);

            // Parameter names join a name and a key property. For entity Order with key OrderID
            // and navigation property Customer pointing to an entity keyed CustomerID, the
            // parameters are OrderOrderID and CustomerCustomerID, and the operation is named
            // UnlinkOrderFromCustomer.
            string targetEntityKeyParamName = targetEntityName + targetEntityKeyProperty;
            string navPropEntityKeyParamName = navigationPropEntityType + navPropEntityKeyProperty;

            HttpOperation httpOperation = PreCreateOperation();

            httpOperation.Name = String.Format("Unlink{0}From{1}", targetEntityName, fromEntityName);

            httpOperation.Request.UseWebServiceUrl = true;
            httpOperation.Request.ResourcePath = string.Format("/{0}({1})/$links/{2}({3})"
                                                                    , targetEntitySetName
                                                                    , QuotePropertyParam(targetEntityKeyParamName, targetKeyPropertyType)
                                                                    , navigationPropEntityType
                                                                    , QuotePropertyParam(navPropEntityKeyParamName, navPropKeyPropertyType));
            // Whether parameters are URL-encoded depends only on the first entity's key type; the
            // second key's type affects only how that key is quoted.
            httpOperation.Request.EncodeParametersInUrl = IsPropertyParamUrlEncodingRequired(targetKeyPropertyType);
            httpOperation.Request.Type = HttpOperation.HttpOperationType.DELETE;

            // Both keys become input parameters with empty defaults, under the same names used as
            // placeholders in the resource path.
            Extensions.AddRequestHeader(httpOperation, "Content-Type", "application/xml");
            Extensions.AddInputParameter(httpOperation, targetEntityKeyParamName, string.Empty);
            Extensions.AddInputParameter(httpOperation, navPropEntityKeyParamName, string.Empty);

            return httpOperation;
        }
    }
}
