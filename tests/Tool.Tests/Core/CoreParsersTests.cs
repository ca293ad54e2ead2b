/*
 * Runs the web-service core as the tool does: a VersionedCore is built from the folder the
 * solvelio classes were loaded from, and its readers and parsers are run on the description files
 * under Core/Data. The WSDL tests parse into a new Lanrinex project through
 * Runtime.RuntimeTestStore.ParseWsdl, flatten the per-endpoint operation lists and check element
 * names in the generated schemas with SchemaLeaves. The OData and SData tests create an
 * HttpWebService on a new project, call Parse, key the operations by name and check each one's
 * method, resource path and schemas. Some tests first write an altered copy of a data file to a
 * temporary place and delete it afterwards, and one starts the local services on a free port to
 * fetch a live Atom feed. The JSON tests convert to XML and back and compare the result with the
 * input.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;
using Newtonsoft.Json.Linq;
using solvelio;
using solvelio.Interfaces.Parsers;
using Xunit;

namespace Tool.Tests.Core
{
    /// <summary>
    /// The web-service core (iwwp110.dll), loaded and called through VersionedCore as the tool does, on the
    /// service descriptions in Core/Data.
    /// </summary>
    public class CoreParsersTests
    {
        // The folder that the solvelio classes were loaded from (CodeBase, not a shadow copy), where the
        // build puts iwwp110.dll.
        private static string ToolFolder
        {
            // CodeBase is a file URI, not a path, so Uri.LocalPath turns it into a path for this
            // platform before the folder is taken.
            get { return Path.GetDirectoryName(new System.Uri(typeof(VersionedCore).Assembly.CodeBase).LocalPath); }
        }

        private static string DataPath(string name)
        {
            // For example, DataPath("orders.wsdl") gives <ToolFolder>/Core/Data/orders.wsdl, so
            // the data files must sit beside the build output.
            return Path.Combine(ToolFolder, "Core", "Data", name);
        }

        private static XmlDocument LoadSchema(string schema)
        {
            XmlDocument document = new XmlDocument();
            // LoadXml throws on text that is not well-formed, so a broken generated schema fails
            // the test here rather than in a later assertion.
            document.LoadXml(schema);
            return document;
        }

        /// <summary>Names of the elements declared under the schema's global element of the given name, in order.</summary>
        private static string[] SchemaLeaves(string schema, string rootElement)
        {
            XmlDocument document = LoadSchema(schema);
            // XPath matches by namespace URI, so "xs" only has to be bound here and works whatever
            // prefix the schema itself uses.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(document.NameTable);
            nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            // "//" collects the name of every element nested below the root element, in document
            // order, but not the root's own name; an xs:element with ref and no name adds nothing.
            // rootElement is placed inside a quoted XPath literal, so it must not contain an
            // apostrophe.
            return document.SelectNodes("/xs:schema/xs:element[@name='" + rootElement + "']//xs:element/@name", nsmgr)
                .Cast<XmlNode>().Select(n => n.Value).ToArray();
        }

        private static VersionedCore Core()
        {
            // A new VersionedCore is built on each call, so no core object is shared between
            // tests.
            return new VersionedCore(ToolFolder, "110");
        }

        private static Dictionary<string, HttpOperation> ParseOData(out HttpWebService webService)
        {
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            webService = project.CreateHttpWebService(project.GUID);
            // The trailing separator makes the argument a folder prefix; the OData test that
            // builds its own folder writes a $metadata file into it, so that is the file this
            // folder has to hold.
            IODATAParser parser = Core().CreateODATAParser(DataPath("odata") + Path.DirectorySeparatorChar, true, webService);
            parser.Parse();
            // ToDictionary throws when two operations share a name, so a duplicate fails the test
            // here.
            return parser.Operations.ToDictionary(o => o.Name);
        }

        [Fact]
        public void Wsdl_is_parsed_into_operations_with_input_output_and_fault_schemas()
        {
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            IWSDLReader reader = Core().CreateWSDLReader(DataPath("orders.wsdl"), true, false, null);
            // Parsing goes through the runtime test store with this project, so the parsed data is
            // read back from the parser below.
            IWSDLParser parser = Runtime.RuntimeTestStore.ParseWsdl(reader, project);

            // LastException is checked first so that a parse failure is reported as such and not
            // as a missing operation further down.
            Assert.Null(parser.LastException);
            // WebServiceUrls is keyed by the port name from the WSDL.
            Assert.Equal("http://127.0.0.1:8080/orders", parser.GetData().WebServiceUrls["OrdersSoap"]);
            // Operations maps each endpoint to a list that may be null, so null lists are dropped
            // before the lists are flattened and keyed by operation name.
            Dictionary<string, WsdlOperation> operations = parser.GetData().Operations.Values
                .Where(list => list != null).SelectMany(list => list).ToDictionary(o => o.Name);
            // Sorting makes the check independent of the order in which the endpoints and
            // operations were read.
            Assert.Equal(new[] { "GetOrder", "PlaceOrder" }, operations.Keys.OrderBy(n => n));

            WsdlOperation placeOrder = operations["PlaceOrder"];
            Assert.Equal("PlaceOrder", placeOrder.MethodName);
            Assert.Equal(new[] { "Customer", "Quantity" }, SchemaLeaves(placeOrder.InputMessageSchema.Value, "PlaceOrder"));
            // The output message's root element also carries the operation's name, so it is looked
            // up under "PlaceOrder" like the input.
            Assert.Equal(new[] { "OrderId" }, SchemaLeaves(placeOrder.OutputMessageSchema.Value, "PlaceOrder"));
            // The fault schema's leaves are listed under Detail: OrderRejected, then Reason nested
            // inside it, since SchemaLeaves takes nested names too.
            Assert.Equal(new[] { "OrderRejected", "Reason" }, SchemaLeaves(placeOrder.FaultMessageSchema.Value, "Detail"));
            Assert.Equal(new[] { "OrderId" }, SchemaLeaves(operations["GetOrder"].InputMessageSchema.Value, "GetOrder"));
            Assert.Equal(new[] { "Customer", "Total" }, SchemaLeaves(operations["GetOrder"].OutputMessageSchema.Value, "GetOrder"));
            // Empty either when there is no Detail element or when Detail declares no elements;
            // GetOrder has no fault.
            Assert.Empty(SchemaLeaves(operations["GetOrder"].FaultMessageSchema.Value, "Detail"));
            // Input, output and fault XML are all in the tool's own namespace.
            foreach (string schema in new[] { placeOrder.InputMessageSchema.Value, placeOrder.OutputMessageSchema.Value, placeOrder.FaultMessageSchema.Value })
            {
                Assert.Equal(CodeConstants.NSORBISWSTCFG, LoadSchema(schema).DocumentElement.GetAttribute("targetNamespace"));
            }
        }

        [Fact]
        public void Wsdl_fault_detail_is_typed_in_the_operation_error_schema()
        {
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            IWSDLReader reader = Core().CreateWSDLReader(DataPath("orders.wsdl"), true, false, null);
            IWSDLParser parser = Runtime.RuntimeTestStore.ParseWsdl(reader, project);
            // Single throws unless exactly one operation in all endpoint lists is named
            // PlaceOrder.
            WsdlOperation placeOrder = parser.GetData().Operations.Values.Where(list => list != null).SelectMany(list => list).Single(o => o.Name == "PlaceOrder");
            XmlSchemaSet input = new XmlSchemaSet();
            // The operation's input schema, compiled into a set, is what GetErrorSchemaSet builds
            // the error schema from.
            input.Add(XmlSchema.Read(new StringReader(placeOrder.InputMessageSchema.Value), null));

            // The operation reaches OperationDetails wrapped in an OpeartionHeaderCache.
            XmlSchemaSet errors = new Tool.Classes.OperationDetails(new Tool.LanrinexCache.OpeartionHeaderCache(placeOrder)).GetErrorSchemaSet(input);

            StringWriter writer = new StringWriter();
            // Single requires the returned set to hold exactly one schema, which is written out as
            // text for SchemaLeaves.
            errors.Schemas().Cast<XmlSchema>().Single().Write(writer);
            // The fault's content is the Detail element's type.
            Assert.Contains("Reason", SchemaLeaves(writer.ToString(), "WebService").SkipWhile(n => n != "Detail").ToArray());
        }

        [Fact]
        public void Wsdl_schema_imports_are_read_relative_to_the_schema_that_imports_them()
        {
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            // stock.wsdl imports xsd/stock.xsd, which imports common.xsd from its own folder.
            IWSDLReader reader = Core().CreateWSDLReader(DataPath("stock.wsdl"), true, false, null);
            // The reader is given only the top file; the nested imports are resolved from there.
            IWSDLParser parser = Runtime.RuntimeTestStore.ParseWsdl(reader, project);

            Assert.Null(parser.LastException);
            WsdlOperation getStock = parser.GetData().Operations.Values
                .Where(list => list != null).SelectMany(list => list).Single();
            // The imported type adds no element of its own under GetStock beyond Item.
            Assert.Equal(new[] { "Item" }, SchemaLeaves(getStock.InputMessageSchema.Value, "GetStock"));
            // Item's type comes from common.xsd.
            Assert.Contains("name=\"Code\"", getStock.InputMessageSchema.Value);
        }

        [Fact]
        public void Wsdl_types_of_an_imported_wsdl_and_of_the_wsdl_itself_are_both_found()
        {
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            // notes.wsdl holds Add and its types, and imports notes-admin.wsdl, which holds Purge and its own types.
            IWSDLReader reader = Core().CreateWSDLReader(DataPath("notes.wsdl"), true, false, null);
            IWSDLParser parser = Runtime.RuntimeTestStore.ParseWsdl(reader, project);

            Assert.Null(parser.LastException);
            // Operations is keyed by endpoint, so each file's operations can be looked up under
            // their own endpoint name.
            Dictionary<string, List<WsdlOperation>> endpoints = parser.GetData().Operations;
            // AdminSoap is an endpoint of the imported file; Single asserts that it holds only
            // Purge.
            Assert.Equal(new[] { "Before" }, SchemaLeaves(endpoints["AdminSoap"].Single().InputMessageSchema.Value, "Purge"));
            Assert.Equal(new[] { "Text" }, SchemaLeaves(endpoints["NotesSoap"].Single().InputMessageSchema.Value, "Add"));
        }

        [Fact]
        public void Wsdl_attribute_groups_are_kept_in_the_operation_schema()
        {
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            // Note's type takes its attributes from the group Audit, which nests the group Stamp (At, and Kind of a
            // simple type of the schema).
            IWSDLReader reader = Core().CreateWSDLReader(DataPath("audit.wsdl"), true, false, null);
            IWSDLParser parser = Runtime.RuntimeTestStore.ParseWsdl(reader, project);

            Assert.Null(parser.LastException);
            string input = parser.GetData().Operations.Values.Where(list => list != null).SelectMany(list => list).Single().InputMessageSchema.Value;
            // A separate NameTable works here because the prefix is resolved by namespace URI when
            // the query runs against the loaded schema.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            // Attributes are collected in document order under Note: By first, then At and Kind
            // from the nested group Stamp, so group references must be expanded in place.
            Assert.Equal(new[] { "By", "At", "Kind" }, LoadSchema(input).SelectNodes("//xs:element[@name='Note']//xs:attribute/@name", nsmgr)
                .Cast<XmlNode>().Select(n => n.Value).ToArray());
            // A built-in type is kept by name, a type of the WSDL's own schema is copied inline.
            Assert.Equal("xs:dateTime", LoadSchema(input).SelectSingleNode("//xs:attribute[@name='At']/@type", nsmgr).Value);
            // Kind's simple type is checked by its restriction on xs:string appearing inline under
            // the attribute, not by a type name.
            Assert.NotNull(LoadSchema(input).SelectSingleNode("//xs:attribute[@name='Kind']/xs:simpleType/xs:restriction[@base='xs:string']", nsmgr));
            // Note's Where, of a type that Room extends, sits in a second anonymous type: Room is offered as well.
            Assert.NotNull(LoadSchema(input).SelectSingleNode("//xs:complexType[@name='Room']//xs:extension[@base='orbWSC:Area']", nsmgr));
        }

        [Fact]
        public void OData_metadata_is_parsed_into_the_entity_set_operations()
        {
            HttpWebService webService;
            Dictionary<string, HttpOperation> operations = ParseOData(out webService);

            Assert.Equal(new[]
            {
                "CreateCustomer", "CreateOrder", "DeleteCustomer", "DeleteOrder",
                "GetCustomerByCustomerID", "GetCustomers", "GetOrderByCode", "GetOrders",
                "LinkCustomerToOrder", "LinkOrderToCustomer", "Recalculate", "TopCustomers",
                "UnlinkCustomerFromOrder", "UnlinkOrderFromCustomer", "UpdateCustomer", "UpdateOrder"
            }, operations.Keys.OrderBy(n => n));

            HttpOperation getCustomers = operations["GetCustomers"];
            // GET, POST, PUT and DELETE are checked on the list, create, update and delete
            // operations of the two entity sets.
            Assert.Equal(HttpOperation.HttpOperationType.GET, getCustomers.Request.Type);
            Assert.Equal("/Customers", getCustomers.Request.ResourcePath);
            // Every operation carries the service's $batch URL for calls made as part of a batch.
            Assert.EndsWith("$batch", getCustomers.BatchUrl);
            // A braced placeholder such as {CustomerCustomerID} stands for a parameter filled in
            // when the call is made.
            Assert.Equal("/Customers({CustomerCustomerID})", operations["GetCustomerByCustomerID"].Request.ResourcePath);
            Assert.Equal(HttpOperation.HttpOperationType.POST, operations["CreateCustomer"].Request.Type);
            Assert.Equal(HttpOperation.HttpOperationType.PUT, operations["UpdateOrder"].Request.Type);
            Assert.Equal(HttpOperation.HttpOperationType.DELETE, operations["DeleteOrder"].Request.Type);
            // A function import's parameter goes into the query string rather than the path.
            Assert.Equal("TopCustomers?count={count}", operations["TopCustomers"].Request.ResourcePath);
        }

        [Fact]
        public void OData_function_method_is_read_in_any_case_and_a_function_without_one_is_left_out()
        {
            // The "N" format gives 32 hex digits without dashes, so each run gets a folder of its
            // own.
            string folder = Path.Combine(Path.GetTempPath(), "odata-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Replace changes every occurrence of the POST method text to lower case and puts
                // a FunctionImport Ping, which has no HttpMethod, right after it.
                File.WriteAllText(Path.Combine(folder, "$metadata"), File.ReadAllText(Path.Combine(DataPath("odata"), "$metadata"))
                    .Replace("m:HttpMethod=\"POST\"/>", "m:HttpMethod=\"post\"/><FunctionImport Name=\"Ping\" ReturnType=\"Edm.String\"/>"));
                Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
                IODATAParser parser = Core().CreateODATAParser(folder + Path.DirectorySeparatorChar, true, project.CreateHttpWebService(project.GUID));

                parser.Parse();

                Dictionary<string, HttpOperation> operations = parser.Operations.ToDictionary(o => o.Name);
                // Recalculate must still come out as POST after its method text was lower-cased.
                Assert.Equal(HttpOperation.HttpOperationType.POST, operations["Recalculate"].Request.Type);
                Assert.Contains("GetCustomers", operations.Keys);
                Assert.DoesNotContain("Ping", operations.Keys);
            }
            finally
            {
                // Deletion is in finally, so the folder is removed even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OData_feed_whose_title_is_no_xml_name_is_turned_into_output_xml()
        {
            // The using block disposes the services once the test ends, whether it passes or not.
            using (var services = WebServices.LocalServices.StartOnFreePort())
            {
                services.Store.AddCustomer("Ann", "Oslo");
                string url = services.BaseUrl + "odata/Customers";
                // The feed's title is changed to a name with a space, which is not a valid XML
                // element name.
                string feed = new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(url)
                    .Replace(">Customers</title>", ">Our Customers</title>");

                // The arguments are the method, the feed text, an empty header dictionary and the
                // URL the feed came from.
                string output = new Tool.Classes.Runtime.ODataMessageBuilderReader().AtomToOutputXml("GET", feed, new Dictionary<string, string>(), url);

                XmlDocument document = new XmlDocument();
                document.LoadXml(output);
                // The space is written escaped in the element name; XmlConvert.DecodeName turns
                // "Our_x0020_Customers" back into "Our Customers".
                Assert.Equal("Our Customers", XmlConvert.DecodeName(document.DocumentElement.Name));
                Assert.Contains("Ann", document.DocumentElement.InnerText);
            }
        }

        [Fact]
        public void OData_schemas_describe_the_feed_and_entry_xml_with_type_names()
        {
            HttpWebService webService;
            Dictionary<string, HttpOperation> operations = ParseOData(out webService);

            XmlDocument feed = new XmlDocument();
            feed.LoadXml(operations["GetCustomers"].Response.OutputSchema);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(feed.NameTable);
            nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            // The path follows feed, entry and properties: Customers holds Customer, which holds
            // Properties.
            XmlNode properties = feed.SelectSingleNode("/xs:schema/xs:element[@name='Customers']//xs:element[@name='Customer']//xs:element[@name='Properties']", nsmgr);
            Assert.NotNull(properties);
            // The entity type's and the complex property's type names are what the runtime writes back
            // as the Atom category term and m:type.
            Assert.Equal("Shop.Customer", properties.SelectSingleNode("xs:annotation/xs:documentation", nsmgr).InnerText);
            // The complex property Address carries its own type name in its documentation,
            // separate from the entity's.
            Assert.Equal("Shop.Address", properties.SelectSingleNode(".//xs:element[@name='Address']/xs:annotation/xs:documentation", nsmgr).InnerText);
            // A key property gets a built-in XML Schema type by name rather than a type copied
            // inline.
            Assert.Equal("xs:int", properties.SelectSingleNode(".//xs:element[@name='CustomerID']/@type", nsmgr).Value);

            // A create takes and returns one entry.
            HttpOperation create = operations["CreateOrder"];
            // The same schema text serves as input and output, so a create sends and receives one
            // Order entry.
            Assert.Equal(create.Request.InputSchema, create.Response.OutputSchema);
            Assert.Contains("name=\"Order\"", create.Request.InputSchema);
        }

        [Fact]
        public void OData_links_follow_the_target_multiplicity_and_key_type()
        {
            HttpWebService webService;
            Dictionary<string, HttpOperation> operations = ParseOData(out webService);

            // Customer -> Orders is many: a link is added with POST, the integer key goes in bare.
            HttpOperation linkOrders = operations["LinkCustomerToOrder"];
            Assert.Equal(HttpOperation.HttpOperationType.POST, linkOrders.Request.Type);
            // The integer key is placed bare in the parentheses, with no quotes.
            Assert.Equal("/Customers({CustomerCustomerID})/$links/Orders", linkOrders.Request.ResourcePath);
            // The link body names the target entry with its string key quoted.
            Assert.Contains("Orders('{OrderCode}')", linkOrders.Request.Body);

            // Order -> Customer is 0..1: the link is replaced with PUT, the string key is quoted.
            HttpOperation linkCustomer = operations["LinkOrderToCustomer"];
            Assert.Equal(HttpOperation.HttpOperationType.PUT, linkCustomer.Request.Type);
            // The string key of Order is quoted in the path, while Customer's integer key further
            // along is not.
            Assert.Equal("/Orders('{OrderCode}')/$links/Customer", linkCustomer.Request.ResourcePath);

            // An unlink quotes and URL-encodes a string key only.
            HttpOperation unlinkFromCustomer = operations["UnlinkOrderFromCustomer"];
            Assert.Equal(HttpOperation.HttpOperationType.DELETE, unlinkFromCustomer.Request.Type);
            Assert.Equal("/Orders('{OrderCode}')/$links/Customer({CustomerCustomerID})", unlinkFromCustomer.Request.ResourcePath);
            // Only the unlink whose path holds a quoted string key encodes its parameters in the
            // URL; the one with only integer keys does not.
            Assert.True(unlinkFromCustomer.Request.EncodeParametersInUrl);
            Assert.False(operations["UnlinkCustomerFromOrder"].Request.EncodeParametersInUrl);
        }

        [Fact]
        public void OData_key_paths_quote_a_string_key_only()
        {
            HttpWebService webService;
            Dictionary<string, HttpOperation> operations = ParseOData(out webService);

            // Update, get and delete all use the same quoted string-key path on Orders.
            Assert.Equal("/Orders('{OrderCode}')", operations["UpdateOrder"].Request.ResourcePath);
            Assert.Equal("/Orders('{OrderCode}')", operations["GetOrderByCode"].Request.ResourcePath);
            Assert.Equal("/Orders('{OrderCode}')", operations["DeleteOrder"].Request.ResourcePath);
            Assert.Equal("/Customers({CustomerCustomerID})", operations["UpdateCustomer"].Request.ResourcePath);
        }

        [Fact]
        public void SData_schema_is_parsed_into_its_operations()
        {
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            HttpWebService webService = project.CreateHttpWebService(project.GUID);
            // Unlike the OData parser, which is given a folder prefix, the SData parser is given
            // the $schema file itself.
            ISDATAParser parser = Core().CreateSDATAParser(DataPath(Path.Combine("sdata", "$schema")), true, webService);

            parser.Parse();

            Dictionary<string, HttpOperation> operations = parser.Operations.ToDictionary(o => o.Name);
            Assert.Contains("Readaccounts", operations.Keys);
            Assert.Contains("computePrice", operations.Keys);
            // Six operations in total, both names above among them.
            Assert.Equal(6, operations.Count);
            Assert.Equal(HttpOperation.HttpOperationType.GET, operations["Readaccounts"].Request.Type);
            // A resource kind's read goes to its plural name with no leading slash.
            Assert.Equal("accounts", operations["Readaccounts"].Request.ResourcePath);
            Assert.Equal(HttpOperation.HttpOperationType.POST, operations["computePrice"].Request.Type);
            // A service operation is reached under $service.
            Assert.Equal("$service/computePrice", operations["computePrice"].Request.ResourcePath);
        }

        [Fact]
        public void SData_element_references_are_kept_in_the_read_schema()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sdata-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "$schema");
                // contact has one named element and two references: address, whose content is an
                // anonymous type, and code, whose type is a restricted simple type.
                File.WriteAllText(file,
                    "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:sme='http://schemas.sage.com/sdata/sme/2007'" +
                    " xmlns='urn:crm' targetNamespace='urn:crm' elementFormDefault='qualified'>" +
                    "<xs:element name='contact' type='contact--type' sme:role='resourceKind' sme:pluralName='contacts'/>" +
                    "<xs:complexType name='contact--type'><xs:sequence><xs:element name='name' type='xs:string'/>" +
                    "<xs:element ref='address'/><xs:element ref='code'/></xs:sequence></xs:complexType>" +
                    "<xs:element name='address'><xs:complexType><xs:sequence><xs:element name='city' type='xs:string'/></xs:sequence></xs:complexType></xs:element>" +
                    "<xs:element name='code' type='codeType'/>" +
                    "<xs:simpleType name='codeType'><xs:restriction base='xs:string'><xs:maxLength value='5'/></xs:restriction></xs:simpleType>" +
                    "</xs:schema>");
                Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
                ISDATAParser parser = Core().CreateSDATAParser(file, true, project.CreateHttpWebService(project.GUID));

                parser.Parse();

                // The read operation's name is "Read" followed by the sme:pluralName, here
                // "contacts".
                HttpOperation read = parser.Operations.Single(o => o.Name == "Readcontacts");
                // A referenced element keeps its place and its content.
                Assert.Equal(new[] { "contact", "name", "address", "city", "code" }, SchemaLeaves(read.Response.OutputSchema, "Contacts"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SData_schema_with_a_plain_global_element_is_parsed()
        {
            // A global element with no sme attributes beside the resource kinds.
            string path = Path.GetTempFileName();
            // GetTempFileName creates an empty file, which is overwritten with the sample schema
            // plus one plain global element before the closing tag.
            File.WriteAllText(path, File.ReadAllText(DataPath(Path.Combine("sdata", "$schema")))
                .Replace("</xs:schema>", "<xs:element name=\"note\" type=\"xs:string\"/></xs:schema>"));
            Lanrinex.Lanrinex project = new Lanrinex.Lanrinex();
            ISDATAParser parser = Core().CreateSDATAParser(path, true, project.CreateHttpWebService(project.GUID));

            parser.Parse();

            // The file is removed before the assertion, so a wrong count still cleans up.
            File.Delete(path);
            // The count is the same six as without the extra element, so a plain global element
            // adds no operation.
            Assert.Equal(6, parser.Operations.Count);
        }

        [Fact]
        public void Json_is_turned_into_xml_and_back()
        {
            IJsonParser parser = Core().CreateJSONParser();
            const string json = "{\"order\":{\"first name\":\"Ann\",\"lines\":[\"a\",\"b\"]}}";

            // The result has a root element around the JSON's object, and the space in "first
            // name" becomes x20 in the element name.
            JsonParserData xml = parser.ToXml(new JsonParserData { Json = json });
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml.Xml);
            // A name that XML does not allow is escaped on the way in and restored on the way out.
            Assert.Equal("Ann", document.SelectSingleNode("/root/order/firstx20name").InnerText);

            JsonParserData back = parser.ToJson(new JsonParserData { Xml = xml.Xml });
            // DeepEquals compares structure and values, not formatting; the returned JSON is the
            // failure message.
            Assert.True(JToken.DeepEquals(JObject.Parse(json), JObject.Parse(back.Json)), back.Json);
        }

        [Fact]
        public void Json_arrays_and_bad_json_are_reported_by_the_parser()
        {
            IJsonParser parser = Core().CreateJSONParser();

            // The cast gives access to IsPlainArray and the error flags, which the base data type
            // does not expose.
            JsonParserDataExtended array = (JsonParserDataExtended)parser.ToXml(new JsonParserData { Json = "[{\"id\":1},{\"id\":2}]" });
            Assert.True(array.IsPlainArray);
            Assert.False(array.ErrorWhileParsing);
            // IsPlainArray must be passed back in so that ToJson writes a top-level array; the
            // numeric ids come back as strings.
            JsonParserData back = parser.ToJson(new JsonParserData { Xml = array.Xml, IsPlainArray = true });
            Assert.True(JToken.DeepEquals(JArray.Parse("[{\"id\":\"1\"},{\"id\":\"2\"}]"), JArray.Parse(back.Json)), back.Json);

            // The JSON ends after a colon, so it cannot be parsed.
            JsonParserDataExtended bad = (JsonParserDataExtended)parser.ToXml(new JsonParserData { Json = "{\"id\":" });
            Assert.True(bad.ErrorWhileParsing);
            Assert.False(string.IsNullOrEmpty(bad.ErrorMessage));
            // On a parse error the JSON text is kept, unchanged, as the root element's content.
            Assert.Equal("<root>{\"id\":</root>", bad.Xml);
        }
    }
}
