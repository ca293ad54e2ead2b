/*
 * Loads a service's schema, from a file or from a URL ending in the schema suffix, and compiles it
 * together with every schema it imports. It then turns the schema's global elements into HTTP
 * operations. Parse builds the schema set first, then selects global elements by the value of
 * their role attribute. Each resource-kind element yields five operations and each
 * service-operation element yields at most one. The schema set field is shared state: the element
 * lookups read it, so they only work after Parse has replaced it with the loaded set.
 */
using Lanrinex;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using solvelio.Interfaces.Parsers;
using System.Xml.Schema;

namespace Tool.Parsers
{
    public class SDATAParser : Parser, ISDATAParser
    {
        /// <summary>
        /// This suffix turns a service URL into its schema URL. LoadSchemaSet checks for it against
        /// the lower-cased path with trailing slashes trimmed.
        /// </summary>
        private const string SDATA_POSTFIX = "$schema";
        private const string ROLE_ATTR = "role";
        private const string RESOURCE_KIND = "resourceKind";
        private const string SERVICE_OPERATION = "serviceOperation";

        private XmlSchemaSet _sdataSchemaSet = new XmlSchemaSet();
        protected HttpWebService _webService = null;

        /// <summary>
        /// Parse replaces this with a fresh list after a schema is loaded, so operations from an
        /// earlier successful parse are not kept.
        /// </summary>
        public List<Lanrinex.HttpOperation> Operations { get; set; }

        #region Construction

        public SDATAParser(string path, bool isLocal, HttpWebService webService)
            : base(path, isLocal, webService.Project)
        {
            Operations = new List<HttpOperation>();
            // Operations already attached to the web service are dropped at construction, before
            // any parsing happens.
            if (webService.Operations.Count > 0)
            {
                webService.Operations.Clear();
            }
            _webService = webService;
        }

        #endregion

        #region SDATAParser Members

        public override void Parse()
        {
            _sdataSchemaSet = LoadSchemaSet();
            // A null set means no schema text was obtained. Parse then returns and leaves
            // Operations as it was, without raising an error.
            if (_sdataSchemaSet == null)
            {
                return;
            }


            List<XmlSchemaElement> resourceKinds = GetResourceKinds();
            List<XmlSchemaElement> serviceOperations = GetServiceOperations();

            // The array order sets the result order: for each resource kind come read, read by
            // key, create, update and delete in turn. For example, two resource kinds give ten
            // operations, grouped per resource.
            SDATAOperationParser[] parsers = new SDATAOperationParser[] { new ReadOperationParser(_lanrinex, _servicePath,_webService),
                                                                          new ReadKeyOperationParser(_lanrinex, _servicePath,_webService), 
                                                                          new CreateOperationParser(_lanrinex, _servicePath, _webService),  
                                                                          new UpdateOperationParser(_lanrinex, _servicePath, _webService),  
                                                                          new DeleteOperationParser(_lanrinex, _servicePath, _webService)};
            Operations = new List<HttpOperation>();
            foreach (XmlSchemaElement element in resourceKinds)
            {
                foreach (SDATAOperationParser parser in parsers)
                {
                    HttpOperation operation = parser.Parse(element, _sdataSchemaSet);
                    Operations.Add(operation);
                }
            }

            ServiceOperationParser opParser = new ServiceOperationParser(_lanrinex, _servicePath, _webService);
            foreach (XmlSchemaElement serviceOpElem in serviceOperations)
            {
                HttpOperation operation = opParser.Parse(serviceOpElem, _sdataSchemaSet);
                // The service-operation parser returns null for an element without a path
                // attribute, so such elements are skipped.
                if (operation != null)
                {
                    Operations.Add(operation);
                }
            }
        }

        #endregion

        #region Utility Members

        #region Core Parse Methods

        #region Schema

        /// <summary>
        /// Fetches the main schema text, collects its imports recursively, strips some facets and
        /// compiles everything into one set. It returns null when no text was fetched.
        /// </summary>
        private XmlSchemaSet LoadSchemaSet()
        {
           string schema = string.Empty;
           if (_isLocalSource)
            {
                schema = GetSchemaFromFile(_servicePath);
            }
            else
            {
                // The suffix test ignores case and trailing slashes, but the untouched path is
                // what gets fetched. For example, services/app/ is fetched as
                // services/app/$schema, while services/app/$schema/ is fetched as is.
                if (!_servicePath.ToLower().TrimEnd('/').EndsWith(SDATA_POSTFIX))
                {
                    schema = GetSchemaFromUrl(_servicePath + SDATA_POSTFIX);
                }
                else
                {
                    schema = GetSchemaFromUrl(_servicePath);
                }
            }

            if (schema == string.Empty)
            {
                // failed, just ignore it.
                return null;
            }

            XmlSchema mainSchema = XmlSchema.Read(new StringReader(schema), null);
           // Imports are read from the raw text and always fetched by URL, even when the main
           // schema came from a file.
           List<XmlSchema> importedSchemas = GetImportedSchemas(schema, _servicePath, _isLocalSource, new List<string>());
            // Facets are stripped before the schema joins the set, so compilation only sees the
            // reduced restrictions.
            FixUnknownPatternFacets(mainSchema);

            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // Unique particle attribution checking is off, so content models that break that rule
            // still compile.
            schemaSet.CompilationSettings.EnableUpaCheck = false;
            schemaSet.Add(mainSchema);

            foreach (XmlSchema importedSchema in importedSchemas)
            {
                schemaSet.Add(importedSchema);
            }
            try
            {
                schemaSet.Compile();
            }
            catch (XmlSchemaException)
            {
                //the xmlschemaset cannot compile the service schemas because they dont have a targetnamespace and the imported schemas dont have the same target namespace
                //the eventual solution right now is to add a targetnamespace to the service schema and re-try the compilation 
                string targetNamespace = "http://schemas.sage.com/scrm";
              
                //if the schema is lacking a targetnamespace, set it as well as the default namespace
                //otherwise the namespaces will point to the wrong places and those namespaces are used to reference the global types
                if (string.IsNullOrEmpty( mainSchema.TargetNamespace))
                {
                    bool setDefaultNamespace = true;
                    mainSchema.TargetNamespace = targetNamespace;
                    //check if there is a namespace with a value and an empty key 
                    //in that case do not add the default namespace
                    foreach(var ns in mainSchema.Namespaces.ToArray())
                    {
                        if (ns.Name == string.Empty)
                        {
                            setDefaultNamespace = false;
                        }
                    }

                    if (setDefaultNamespace)
                    {
                        mainSchema.Namespaces.Add(string.Empty, targetNamespace);
                    }                    
                }

                // Reprocess makes the set pick up the main schema's new target namespace before
                // the second Compile. An exception from this second attempt is not caught and
                // propagates out of LoadSchemaSet.
                schemaSet.Reprocess(mainSchema);
                schemaSet.Compile();
            }

            return schemaSet;
        }

        /// <summary>
        /// Walks import elements depth-first: each new location is fetched, parsed and followed
        /// directly by its own imports in the result. The shared location list stops both repeat
        /// fetches and cycles. For example, if main schema A imports B and B imports A, the result
        /// is B then A, and A's second import of B is skipped.
        /// </summary>
        public  List<XmlSchema> GetImportedSchemas(string schemadata, string path, bool local, List<string> alreadyImportedSchemaLocations)
        {
            List<XmlSchema> importedSchemas = new List<XmlSchema>();
            foreach (string importedSchemaPath in GetImportedSchemaPaths(schemadata))
            {
                if (!alreadyImportedSchemaLocations.Contains(importedSchemaPath))
                {
                    string importedSchema = GetSchemaFromUrl(importedSchemaPath);
                    // The location is recorded even when the fetch returns nothing, so a failing
                    // location is not requested again.
                    alreadyImportedSchemaLocations.Add(importedSchemaPath);

                    if (!string.IsNullOrEmpty(importedSchema))
                    {
                        importedSchemas.Add(XmlSchema.Read(new StringReader(importedSchema), null));
                        List<XmlSchema> subImportedSchemas = GetImportedSchemas(importedSchema, path, local, alreadyImportedSchemaLocations);
                        if (subImportedSchemas.Count > 0)
                            importedSchemas.AddRange(subImportedSchemas);
                    }
                }
            }
            return importedSchemas;
        }

        /// <summary>
        /// The XPath matches import elements in any namespace by local name, so the namespace
        /// manager needs no prefixes. Imports without schemaLocation are ignored, and locations are
        /// returned exactly as written.
        /// </summary>
        private  List<string> GetImportedSchemaPaths(string schema)
        {
            List<string> importPaths = new List<string>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schema);

            XmlNodeList importNodes = doc.SelectNodes("//*[local-name()='import']", new XmlNamespaceManager(doc.NameTable));

            if (importNodes != null)
            {
                foreach (XmlNode node in importNodes)
                {
                    if (node.Attributes["schemaLocation"] != null)
                    {
                        string location = node.Attributes["schemaLocation"].Value;

                        importPaths.Add(location);
                    }
                }

            }
            return importPaths;
        }

        /// <summary>
        /// Only top-level simple types with a restriction are changed: every pattern facet and
        /// every enumeration facet with an empty value is removed. Nested and complex types are not
        /// visited. Removals are collected first because changing the facet collection while
        /// enumerating it would throw.
        /// </summary>
        private void FixUnknownPatternFacets(XmlSchema schema)
        {
            foreach (var item in schema.Items)
            {
                if (item is XmlSchemaType)
                {
                    var st = item as XmlSchemaSimpleType;

                    if (st != null && st.Content != null && st.Content is XmlSchemaSimpleTypeRestriction)
                    {
                        XmlSchemaSimpleTypeRestriction restriction = st.Content as XmlSchemaSimpleTypeRestriction;
                        if (restriction.Facets != null)
                        {
                            List<XmlSchemaObject> toRemove = new List<XmlSchemaObject>();
                            foreach (var facet in restriction.Facets)
                            {
                                if (facet is XmlSchemaPatternFacet)
                                {
                                    toRemove.Add(facet);
                                }
                                else if (facet is XmlSchemaEnumerationFacet && string.IsNullOrEmpty((facet as XmlSchemaEnumerationFacet).Value))
                                {
                                    toRemove.Add(facet);
                                }
                            }

                            foreach (var remove in toRemove)
                            {
                                restriction.Facets.Remove(remove);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Elements

        /// <summary>Gets a list of all resource kind elements</summary>
        private List<XmlSchemaElement> GetResourceKinds()
        {
            return GetElementsWithRole(RESOURCE_KIND);
        }

        /// <summary>Gets a list of all service operation elements</summary>
        private List<XmlSchemaElement> GetServiceOperations()
        {
            return GetElementsWithRole(SERVICE_OPERATION);
        }

        /// <summary>Gets a list of all element with a specified role value</summary>
        private List<XmlSchemaElement> GetElementsWithRole(string role)
        {
            List<XmlSchemaElement> result = new List<XmlSchemaElement>();

            // GlobalElements is filled only by compilation, so this relies on Parse having loaded
            // the compiled set.
            foreach (System.Collections.DictionaryEntry item in _sdataSchemaSet.GlobalElements)
            {
                XmlSchemaElement element = item.Value as XmlSchemaElement;
                if (element != null)
                {
                    // UnhandledAttributes is null on an element with no extra attributes. The role
                    // value must match exactly, including case.
                    XmlAttribute roleAttribute = element.UnhandledAttributes == null ? null : element.UnhandledAttributes.FirstOrDefault(a => a.LocalName == ROLE_ATTR);
                    if (roleAttribute != null && roleAttribute.Value == role)
                    {
                        result.Add(element);
                    }
                }
            }

            return result;
        }

        #endregion

        #endregion

        #endregion
    }
}
