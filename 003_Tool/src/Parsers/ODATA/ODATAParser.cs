/*
 * Reads an OData $metadata document, from a file or a URL depending on the base class flag, and
 * turns it into HttpOperation objects collected in Operations. Parse makes three passes over the
 * loaded XML: five CRUD-style parsers for every EntityType, link and unlink parsers for every
 * navigation property, then one parser for each service function. If the metadata is empty or is
 * not well-formed XML, Parse returns without adding any operations. The constructor empties the
 * web service's own operation list, and Operations starts as a separate new list.
 */
using solvelio.Interfaces.Parsers;
using Lanrinex;
using System.Collections.Generic;
using System.Xml;

namespace Tool.Parsers.ODATA
{
    public class ODATAParser:Parser, IODATAParser
    {
        public const string ENTITY_TYPE_ATTR = "EntityType";
        public const string ENTITY_NAME_ATTR = "EntityName";
        /// <summary>
        /// The suffix is appended straight onto the service path with no separator, so a path
        /// ending in a slash gets $metadata right after it, and a path without one gets no slash
        /// added.
        /// </summary>
        public const string ODATA_POSTFIX = "$metadata";
        private HttpWebService _webService;
        #region Methods

        /// <summary>
        /// Created once per parser and filled by LoadXml; it is set to null when the metadata text
        /// cannot be parsed, and Parse checks for that before doing any work.
        /// </summary>
        private XmlDocument _xml = new XmlDocument();

        public List<HttpOperation> Operations { get; set; } 

        public ODATAParser(string source, bool isLocalSource, HttpWebService webService):base(source,isLocalSource,webService.Project)
        {
            // Clears the web service's existing operations; the parsed operations are gathered in
            // Operations rather than added back to the web service here.
            if (webService.Operations.Count>0)
            {
                webService.Operations.Clear();
            }
            _webService = webService;
            Operations = new List<HttpOperation>();
        }
        private void LoadXml()
        {
            var schema=string.Empty;
            if (_isLocalSource)
            {
                schema=GetSchemaFromFile(_servicePath+ODATA_POSTFIX);
            }
            else
            {
                schema=GetSchemaFromUrl(_servicePath+ODATA_POSTFIX);
            }
            // Empty or null metadata is signalled by throwing, which Parse catches so that it
            // returns early with Operations left empty.
            if (string.IsNullOrEmpty(schema))
            {
                throw new System.ArgumentNullException(schema);
            }
            if (!string.IsNullOrEmpty(schema))
            {
                try
                {
                    _xml.LoadXml(schema);    
                }
                catch (XmlException)
                {
                    // Malformed metadata is not rethrown; the null document tells Parse to stop.
                    _xml = null;
                }

            }

            
        }

        private XmlNodeList GetEntities()
        {
            var namespaces = XmlHelper.CreateNamespaceManager(_xml);
            // The edmx and edm prefixes resolve through the manager from XmlHelper; if no elements
            // match, the list is empty and the first two passes add nothing.
            return  _xml.SelectNodes("/edmx:Edmx/edmx:DataServices/edm:Schema/edm:EntityType", namespaces);
            
            
        }

        public override void Parse()
        {
            try
            {
                LoadXml();
            }
            catch (System.ArgumentNullException)
            {
                return;
            }
            if (_xml == null)
            {
                return;
            }
            // The same five parser instances are reused for every entity, each giving one
            // operation per entity, so N entity types give 5N operations before links are
            // considered.
            var operationParsers = new ODATAOperationParser[]
            {
                new GetOperationParser(_lanrinex, _servicePath, _webService),
                new GetByKeyOperationParser(_lanrinex, _servicePath, _webService),
                new CreateOperationParser(_lanrinex, _servicePath, _webService),
                new UpdateOperationParser(_lanrinex, _servicePath, _webService),
                new DeleteOperationParser(_lanrinex,_servicePath, _webService)
            };

            

            var entities = GetEntities();
            ServiceOperationParser serviceOperationParser;
            foreach (XmlNode entity in entities)
            {
                foreach (var odataOperationParser in operationParsers)
                {
                    var operation = odataOperationParser.Parse(entity, _xml);
                    Operations.Add(operation);
                }
            }
            //links/unlinks
            foreach (XmlNode entity in entities)
            {
                // Link and unlink parsers are rebuilt for each entity because the owning entity is
                // fixed in their constructors.
                var linkParsers = new LinkAndUnlinkOperationParsers[]
                {
                    new LinkOperationParser(entity,_lanrinex,_servicePath, _webService ), 
                    new UnlinkOperationParser(entity,_lanrinex,_servicePath, _webService )
                };
                var navigationProperties = XmlHelper.GetNavigationProperties(entity);
                foreach (XmlNode navigationProperty in navigationProperties)
                {
                    var navigationEntity = XmlHelper.GetLinkedEntity(navigationProperty);
                    foreach (var linkAndUnlinkOperationParsers in linkParsers)
                    {
                        // NavigationPropertyNode must be set before Parse, because the resource
                        // path reads its name and the same parser instance is reused across
                        // navigation properties.
                        linkAndUnlinkOperationParsers.NavigationPropertyNode = navigationProperty;
                        var linkOperation = linkAndUnlinkOperationParsers.Parse(navigationEntity, _xml);
                        // Only link operations are checked for name clashes, against everything
                        // added so far including the CRUD operations, so the first operation with
                        // a given name wins and later ones are dropped.
                        if (IsUnique(linkOperation))
                        {
                           Operations.Add(linkOperation);
                        }
                    }
                    
                }
            }

            // Service functions are added last and are not checked for uniqueness.
            serviceOperationParser = new ServiceOperationParser(_lanrinex, _servicePath, _webService);
            var functionOperations = XmlHelper.GetServiceOperationEntities(_xml);

            foreach (XmlNode functionOperation in functionOperations)
            {
                try
                {
                    var operation = serviceOperationParser.Parse(functionOperation, _xml);
                    Operations.Add(operation);
                }
                catch (System.NotSupportedException)
                {
                    // A function with no HTTP method that a call can use is left out.
                }
            }
        }

        /// <summary>
        /// Scans Operations linearly for an exact, case-sensitive name match; an empty list gives
        /// true.
        /// </summary>
        private bool IsUnique(HttpOperation operation)
        {
            foreach (var httpOperation in Operations)
            {
                if (httpOperation.Name==operation.Name)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
