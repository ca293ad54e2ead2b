/*
 * Reads an SData schema, from a file or from the service, and turns it into the list of HTTP
 * operations for a web service. Parse loads and compiles the schema and picks global elements by
 * their role attribute. It runs five operation parsers over each resource kind and one
 * service-operation parser over each service operation, collecting every result in Operations. The
 * web service's existing operations are cleared when the parser is built.
 */
using System;
using System.Collections.Generic;
using solvelio.Interfaces.Parsers;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;
using System.Linq;

namespace Tool.Parsers
{
    public class SDATAParser : Parser, ISDATAParser
    {
        private const string SDATA_POSTFIX = "$schema";
        private const string ROLE_ATTR = "role";
        private const string RESOURCE_KIND = "resourceKind";
        private const string SERVICE_OPERATION = "serviceOperation";

        public List<HttpOperation> Operations { get; set; }
        protected HttpWebService _webService;
        /// <summary>
        /// LoadSchemaSet replaces this on each Parse, and GetElementsWithRole reads it, so the set
        /// must be loaded before elements are looked up.
        /// </summary>
        private XmlSchemaSet _sdataSchemaSet = new XmlSchemaSet();


        public SDATAParser(string path, bool isLocal, HttpWebService webService)
            : base(path,isLocal, webService.Project)
        {

            Operations = new List<HttpOperation>();

            // Any operations already on the service are dropped up front; the shown Parse only
            // fills Operations and does not add them to the service.
            if(webService.Operations.Count > 0)
            {
                webService.Operations.Clear();
            }
            _webService = webService;
        }

        #region ISDATAParser Members


        /// <summary>
        /// When no schema text is found, Operations keeps its previous contents, because the early
        /// return comes before the list is reset.
        /// </summary>
        public override void Parse()
        {
            //get all schema
            _sdataSchemaSet = LoadSchemaSet();

            //There is no schemaset, return
            if (_sdataSchemaSet == null) return;

           //get all resourceKinds
            List<XmlSchemaElement> resourceKinds = GetResourceKinds();

            //get all serviceOperations
            List<XmlSchemaElement> serviceOperations = GetServiceOperations();

            //resourceKind operation parsers
            SDATAOperationParser[] parsers = new SDATAOperationParser[]{
            new ReadOperationParser(_lanrinex,_servicePath,_webService), 
            new ReadKeyOperationParser(_lanrinex,_servicePath,_webService), 
            new CreateOperationParser(_lanrinex,_servicePath,_webService), 
            new UpdateOperationParser(_lanrinex,_servicePath,_webService), 
            new DeleteOperationParser(_lanrinex,_servicePath,_webService) };

            // The list is reset here so a second Parse does not append to the last run. Two
            // resource kinds and one service operation give 2 × 5 + 1 = 11 operations, in parser
            // order for each kind.
            Operations = new List<HttpOperation>();


            //for each resource kind, parse all operations
            foreach (var e in resourceKinds)
            {
                foreach (var parser in parsers)
                {
                    var operation = parser.Parse(e, _sdataSchemaSet);
                    Operations.Add(operation);                   
                }
            }

            //for each serviceOperation, parse its operation
            ServiceOperationParser serviceOperationParser = new ServiceOperationParser(_lanrinex, _servicePath, _webService);

            foreach (var s in serviceOperations)
            {
                var serviceOpeation = serviceOperationParser.Parse(s, _sdataSchemaSet);
                Operations.Add(serviceOpeation);
            }


        }

        /// <summary>
        /// A local source is read as a file. Otherwise a URL not already ending in $schema
        /// (trailing slashes ignored) gets it appended, so base/ is fetched as base/$schema. Empty
        /// text means no schema and yields null.
        /// </summary>
        private XmlSchemaSet LoadSchemaSet()
        {
            string schemaStr = string.Empty;

            if (_isLocalSource == true)
            {
                schemaStr = GetSchemaFromFile(_servicePath);


            }
            else if (_servicePath.ToLower().TrimEnd('/').EndsWith(SDATA_POSTFIX) == false)
            {
                schemaStr = GetSchemaFromUrl(_servicePath+SDATA_POSTFIX);
            }
            else
            {
                schemaStr = GetSchemaFromUrl(_servicePath);
            }

            if (schemaStr == string.Empty) return null;

            // DTDs are ignored and no resolver is set, so external references in the text are not
            // fetched while reading.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XmlSchema schema;

            using (var reader = XmlReader.Create(new StringReader(schemaStr), readerSettings))
            {
                schema = XmlSchema.Read(reader, null);
            }

            // This runs before Compile, so the compiled set sees these types without their pattern
            // facets.
            FixUnknownPatternFacets(schema);

            var schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);
            // Compiling fills GlobalElements and each element's ElementSchemaType, which the role
            // lookup and the service-operation parser depend on.
            schemaSet.Compile();

            return schemaSet;
        }


		/// <summary>
		/// Strips every pattern facet from top-level simple types whose content is a restriction.
		/// Complex types, nested anonymous types and all other facets are left untouched.
		/// </summary>
		private void FixUnknownPatternFacets(XmlSchema schema)
        {
            foreach(var o in schema.Items)
            {
			    if(o is XmlSchemaType)
                {
                    var st = o as XmlSchemaSimpleType;

                    if(st != null && st.Content != null && st.Content is XmlSchemaSimpleTypeRestriction)
                    {
                        var str = st.Content as XmlSchemaSimpleTypeRestriction;

                        if(str.Facets != null)
                        {
                            var facetsToRemove = new System.Collections.Generic.List<XmlSchemaObject>();

                            foreach(var f in str.Facets)
                            {
                                if(f is XmlSchemaPatternFacet)
                                {
                                    facetsToRemove.Add(f);
                                }
                            }

                            // Removal runs in a second loop so Facets is not changed while it is
                            // being enumerated.
                            foreach(var f in facetsToRemove)
                            {
                                str.Facets.Remove(f);
                            }
                        }
                    }
                }
            }
        }

        private List<XmlSchemaElement> GetResourceKinds()
        {

            return GetElementsWithRole(RESOURCE_KIND);

        }

        private List<XmlSchemaElement> GetServiceOperations()
        {
            return GetElementsWithRole(SERVICE_OPERATION);
        }


        /// <summary>
        /// The role attribute must match exactly, including case. Global elements with no role or
        /// with another role are skipped, and an empty list comes back when none match.
        /// </summary>
        private List<XmlSchemaElement> GetElementsWithRole(string role)
        {

            List<XmlSchemaElement> roleSchemas = new List<XmlSchemaElement>();


            foreach (System.Collections.DictionaryEntry globalElement in _sdataSchemaSet.GlobalElements)
            {
                XmlSchemaElement element = globalElement.Value as XmlSchemaElement;

                if (element != null && element.UnhandledAttributes != null)
                {
                    var roleAttr = element.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName == ROLE_ATTR);

                    if (roleAttr != null && roleAttr.Value == role)
                    {
                        roleSchemas.Add(element);
                    }
                }



            }

            return roleSchemas;
        }




        #endregion
    }
}
