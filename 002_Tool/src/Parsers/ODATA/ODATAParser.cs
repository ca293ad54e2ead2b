/*
 * Reads the $metadata document of an OData service from a file or a URL and turns it into HTTP
 * operations for one web service. Parse loads the XML, then runs the get, get-by-key, create,
 * update and delete parsers over every entity type. It next builds link and unlink operations for
 * each navigation property, and finally one operation per service function. Results collect in
 * Operations, which starts empty for each parser instance.
 */
namespace Tool.Parsers.ODATA
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.XPath;

    using solvelio.Interfaces.Parsers;

    using Lanrinex;

    public class ODATAParser: Parser, IODATAParser
    {
        public const string ENTITY_TYPE_ATTR = "EntityType";
        public const string ENTITY_NAME_ATTR = "EntityName";

        public const string ODATA_POSTFIX = "$metadata";

        private HttpWebService _webService;
        public List<HttpOperation> Operations { get; set; }

        private XmlDocument _xml = new XmlDocument();

        /// <summary>
        /// Clearing happens in the constructor, so creating the parser empties the web service's
        /// operations even if Parse later finds nothing or fails.
        /// </summary>
        public ODATAParser(string source, bool isLocalSource, HttpWebService webService) : base(source, isLocalSource, webService.Project) 
        {
            if(webService.Operations.Count > 0)
            {
                webService.Operations.Clear();
            }
            _webService = webService;
            Operations = new List<HttpOperation>();
        }

        private void LoadXml()
        {
            string content;

            if (_isLocalSource)
            {
                // The metadata is read from the service path with "$metadata" appended directly,
                // with no separator added.
                content = GetSchemaFromFile(_servicePath + ODATA_POSTFIX);
            }
            else
            {
                content = GetSchemaFromUrl(_servicePath + ODATA_POSTFIX);
            }

            // A null or empty result throws here, and Parse catches this and treats it as nothing
            // to parse.
            if (string.IsNullOrEmpty(content))
            {
                throw new ArgumentNullException(content);
            }
            else
            {
                try
                {
                    _xml.LoadXml(content);
                }
                catch(XmlException)
                {
                    // Malformed XML resets the document and is rethrown, so Parse stops without
                    // adding any operations.
                    _xml = new XmlDocument();
                    throw;
                }
            }
        }

        private XmlNodeList GetEntities()
        {
            XmlNamespaceManager manager = XmlHelper.CreateNamespaceManager(_xml);

            // Selects only EntityType elements under Edmx/DataServices/Schema, using the edmx and
            // edm prefixes mapped by the namespace manager.
            return _xml.SelectNodes("/edmx:Edmx/edmx:DataServices/edm:Schema/edm:EntityType", manager);
        }

        public override void Parse()
        {
            // A missing or malformed document ends Parse quietly, with no operations added.
            try
            {
                LoadXml();
            } catch (ArgumentNullException)
            {
                return;
            } catch (XmlException)
            {
                return;
            }

            // Each parser receives every entity type, and every result is added without a name
            // check. Each entity therefore contributes five operations, in this order.
            var operationParsers = new ODATAOperationParser[] {
                new GetOperationParser(_lanrinex, _servicePath, _webService),
                new GetByKeyOperationParser(_lanrinex, _servicePath, _webService),
                new CreateOperationParser(_lanrinex, _servicePath, _webService),
                new UpdateOperationParser(_lanrinex, _servicePath, _webService),
                new DeleteOperationParser(_lanrinex, _servicePath, _webService)
            };

            var entities = GetEntities();

            foreach (XmlNode entity in entities)
            {
                foreach (var parser in operationParsers)
                {
                    var operation = parser.Parse(entity, _xml);

                    Operations.Add(operation);
                }
            }

            // A second pass binds a fresh pair of link parsers to each source entity. Each
            // navigation property then supplies the target entity passed to Parse.
            foreach (XmlNode entity in entities)
            {
                var linkParsers = new ODATAOperationParser[]
                {
                    new LinkOperationParser(entity, _lanrinex, _servicePath, _webService),
                    new UnlinkOperationParser(entity, _lanrinex, _servicePath, _webService)
                };

                var navigationProperties = XmlHelper.GetNavigationProperties(entity);

                foreach(XmlNode navigationProperty in navigationProperties)
                {
                    var linkedEntity = XmlHelper.GetLinkedEntity(navigationProperty);

                    foreach (var linkParser in linkParsers)
                    {
                        var operation = linkParser.Parse(linkedEntity, _xml);

                        // Link names depend only on the two entity names, so two navigation
                        // properties between the same pair give the same name, and only the first
                        // is kept. The check runs against everything already in Operations,
                        // including the entity operations.
                        if(IsUnique(operation))
                        {
                            Operations.Add(operation);
                        }
                    }
                }
            }

            var serviceParser = new ServiceOperationParser(_lanrinex, _servicePath, _webService);

            // Service functions are parsed last with one shared parser, and each successful result
            // is added without a name check.
            var serviceFunctions = XmlHelper.GetServiceOperationEntities(_xml);

            foreach(XmlNode serviceFunction in serviceFunctions)
            {
                try
                {
                    var operation = serviceParser.Parse(serviceFunction, _xml);
                    Operations.Add(operation);
                }
                catch (NotSupportedException)
                {
                    // A function with no HTTP method that a call can use is left out.
                }
            }
        }

        /// <summary>
        /// Linear scan by exact, case-sensitive name over every operation collected so far.
        /// </summary>
        private bool IsUnique(HttpOperation operation)
        {
            foreach(HttpOperation op in Operations)
            {
                if(op.Name == operation.Name)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
