/*
 * Reads an OData service's metadata document and turns it into a list of HTTP operations. Parse
 * loads the metadata from a file or a URL. It then runs five CRUD operation parsers over every
 * EntityType, adds link and unlink operations for each navigation property while skipping names
 * already collected, and finally adds one operation per service function whose HTTP method is
 * recognized. The constructor empties the web service's existing operations. Results collect in
 * Operations, which starts empty for each instance and stays empty if loading fails.
 */
using solvelio.Interfaces.Parsers;
using System;
using System.Xml;
using Lanrinex;
using System.Collections.Generic;

namespace Tool.Parsers.ODATA
{
    public class ODATAParser : Tool.Parsers.Parser, IODATAParser
    {
        /// <summary>
        /// Replaced by null when the metadata is malformed, and Parse checks for that before any
        /// XPath query runs against it.
        /// </summary>
        private XmlDocument _xml = new XmlDocument();

        private HttpWebService _webService;

        public const string ENTITY_TYPE_ATTR = "EntityType";

        public const string ENTITY_NAME_ATTR = "EntityName";

        public const string ODATA_POSTFIX = "$metadata";

        public List<HttpOperation> Operations { get; set; }

        /// <summary>
        /// The web service's existing operations are cleared here, before any parsing, so they are
        /// gone even if Parse later fails to load the metadata.
        /// </summary>
        public ODATAParser(string source, bool isLocalSource, HttpWebService webService) : base(source, isLocalSource, webService.Project)
        {
            if (webService.Operations.Count > 0)
            {
                webService.Operations.Clear();
            }

            _webService = webService;
            Operations = new List<HttpOperation>();
        }

        private void LoadXml()
        {
            string schemaInXml;

            // The metadata location is the service path with "$metadata" appended directly and no
            // separator added, so the service path must already end where that segment belongs,
            // for example with a '/'.
            if (_isLocalSource)
            {
                schemaInXml = GetSchemaFromFile(_servicePath + ODATA_POSTFIX);
            }
            else
            {
                schemaInXml = GetSchemaFromUrl(_servicePath + ODATA_POSTFIX);
            }

            // A null or empty schema is reported as ArgumentNullException, which Parse catches so
            // that it ends with no operations.
            if (string.IsNullOrEmpty(schemaInXml))
            {
                throw new ArgumentNullException(schemaInXml);
            }

            if (!string.IsNullOrEmpty(schemaInXml))
            {
                try
                {
                    _xml.LoadXml(schemaInXml);
                }
                catch (XmlException)
                {
                    // On malformed XML the document is set to null and the exception is swallowed;
                    // Parse then stops with no operations.
                    _xml = null;
                }
            }
        }

        private XmlNodeList GetEntities()
        {
            // The edmx and edm prefixes in the XPath are resolved through the namespace manager
            // built for this document; only EntityType elements under a Schema inside DataServices
            // are matched.
            XmlNamespaceManager nsmgr = XmlHelper.CreateNamespaceManager(_xml);
            return _xml.SelectNodes("/edmx:Edmx/edmx:DataServices/edm:Schema/edm:EntityType", nsmgr);
        }

        public override void Parse()
        {
            // Loading must come first because every later step reads _xml, and both failure paths,
            // an empty schema or malformed XML, return here with Operations still empty.
            try
            {
                LoadXml();
            }
            catch (ArgumentNullException)
            {
                return;
            }
            if (_xml == null)
            {
                return;
            }

            // The five CRUD parsers are built once and reused for every entity. Each Parse call
            // yields one operation, so N entities add 5×N operations (3 entities give 15), and
            // none of these is checked by name.
            var operationParsers = new ODATAOperationParser[]
            {
                new GetOperationParser(_lanrinex, _servicePath, _webService),
                new GetByKeyOperationParser(_lanrinex, _servicePath, _webService),
                new CreateOperationParser(_lanrinex, _servicePath, _webService),
                new UpdateOperationParser(_lanrinex, _servicePath, _webService),
                new DeleteOperationParser(_lanrinex, _servicePath, _webService)
            };

            XmlNodeList entities = GetEntities();
            foreach (XmlNode entity in entities)
            {
                foreach (ODATAOperationParser parser in operationParsers)
                {
                    HttpOperation httpOperation = parser.Parse(entity, _xml);
                    Operations.Add(httpOperation);
                }
            }

            // Link and unlink parsers are built per entity because they keep that entity as the
            // side the link starts from. The entity reached through each navigation property is
            // what Parse receives.
            foreach (XmlNode entity in entities)
            {
                LinkAndUnlinkOperationParsers[] reflectionOperationParsers = new LinkAndUnlinkOperationParsers[]
                {
                    new LinkOperationParser(entity, _lanrinex, _servicePath, _webService),
                    new UnlinkOperationParser(entity, _lanrinex, _servicePath, _webService)
                };

                XmlNodeList navigationProperties = XmlHelper.GetNavigationProperties(entity);

                foreach (XmlNode navigationProperty in navigationProperties)
                {
                    XmlNode entityToLinkWith = XmlHelper.GetLinkedEntity(navigationProperty);
                    foreach (var parser in reflectionOperationParsers)
                    {
                        // Must be set before each Parse, since the same two parser objects are
                        // reused for every navigation property of this entity.
                        parser.NavigationPropertyNode = navigationProperty;
                        HttpOperation httpOperation = parser.Parse(entityToLinkWith, _xml);

                        // Only link and unlink operations are checked by name against everything
                        // collected so far, so one whose name repeats an earlier operation is
                        // dropped rather than added twice.
                        if (IsUnique(httpOperation))
                        {
                            Operations.Add(httpOperation);
                        }
                    }
                }
            }

            // Service functions are handled last, after all entity operations, and a single parser
            // serves every function.
            ServiceOperationParser serviceOperationParser = new ServiceOperationParser(_lanrinex, _servicePath, _webService);
            XmlNodeList serviceOperationEntities = XmlHelper.GetServiceOperationEntities(_xml);

            foreach (XmlNode serviceOperationEntity in serviceOperationEntities)
            {
                try
                {
                    HttpOperation httpOperation = serviceOperationParser.Parse(serviceOperationEntity, _xml);
                    Operations.Add(httpOperation);
                }
                catch (NotSupportedException)
                {
                    // A function with no HTTP method that a call can use is left out.
                }
            }
        }

        /// <summary>
        /// Linear scan using ordinal, case-sensitive string equality on names; the cost grows with
        /// the number of operations already collected.
        /// </summary>
        private bool IsUnique(HttpOperation operation)
        {
            foreach (HttpOperation httpOperation in Operations)
            {
                if (httpOperation.Name == operation.Name)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
