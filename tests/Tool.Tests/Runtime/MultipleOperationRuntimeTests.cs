/*
 * Tests of steps on multiple operations: one SOAP sequence built by OperationDesignerTests.Design,
 * plus OData and SData batches assembled from BatchDesign, ChangeSetDesign and per-message
 * OperationDesign objects. Shop builds an HTTP configuration named "Shop" by parsing the local
 * service's metadata. Message gives each message a default mapping whose destination is that
 * message's input schema. AddStep sets the input, output and error data, saves the project and
 * adds a step named "multi". Each test then runs records through the step, checks the printed
 * counts and the OutputXML and ErrorXML sections, and checks which customers and orders the local
 * store kept. Elements flattens a compiled schema element to check what a message's mapping
 * offers.
 */
using System.Collections.Generic;
using System.Linq;
using Lanrinex;
using TIAPI.StrongTypes;
using Tool.Tests.Talridor;
using Xunit;

namespace Tool.Tests.Runtime
{
    /// <summary>
    /// Steps on multiple operations made in the designer, run as "Host.exe run" runs them.
    /// </summary>
    public class MultipleOperationRuntimeTests
    {
        [Fact]
        public void SoapOperationsRunInSequenceForEachRecordAndAFailingCallGoesToErrorXml()
        {
            using (var store = new RuntimeTestStore())
            {
                // Only the project of the SOAP configuration is kept; the multiple operation is
                // created under it with the project's GUID as its parent.
                global::Lanrinex.Lanrinex project = store.AddSoapConfiguration("Customers").Project;
                MultipleOperation multiple = project.CreateMultipleOperation(project.GUID);
                project.MultipleOperations.Add(multiple);
                // Designs the operation on AddCustomer and ListCustomers with the fields name and
                // city.
                OperationDesignerTests.Design(multiple, "AddCustomer", "ListCustomers", "name", "city");
                // Saving before AddStep keeps the newly added multiple operation in the saved
                // project.
                store.Save(project);
                store.AddStep("multi", "Customers", multiple, "customers", multiple.InputSchema.Value,
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);

                // The run is the host's, as "Host.exe run" makes it, without the designer's UI context.
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                string printed;
                // The second record has an empty name, so one record should succeed and one should
                // fail.
                int exitCode = store.Run("multi", store.Input("two", "<Customers><InputData><name>Ann</name><city>Oslo</city></InputData>"
                    + "<InputData><name></name><city>Bergen</city></InputData></Customers>"), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.True(printed.Contains("SuccessCount: 1"), printed);
                Assert.Contains("FailCount: 1", printed);
                // The slice runs from "OutputXML:" up to "ErrorXML:", which keeps errors text out
                // of the output checks.
                string outputXml = printed.Substring(printed.IndexOf("OutputXML:"), printed.IndexOf("ErrorXML:") - printed.IndexOf("OutputXML:"));
                Assert.Contains("<AddCustomerResult xmlns=\"\">1</AddCustomerResult>", outputXml);
                Assert.Contains("<Customer><Id>1</Id><Name>Ann</Name><City>Oslo</City></Customer>", outputXml);
                Assert.Contains("A customer needs a name.", printed.Substring(printed.IndexOf("ErrorXML:")));
                // Only Ann is stored, so the failing record added nothing.
                Assert.Equal(new[] { "Ann" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }

        /// <summary>The element and every element below it, as the mapping dialog shows them.</summary>
        private static IEnumerable<System.Xml.Schema.XmlSchemaElement> Elements(System.Xml.Schema.XmlSchemaElement element)
        {
            // Descent happens only when the element's type is complex with a group particle, and
            // only through element items directly in that group; simple types give the element
            // alone. The schema must already be compiled for ElementSchemaType to be set.
            var group = (element.ElementSchemaType as System.Xml.Schema.XmlSchemaComplexType)?.ContentTypeParticle as System.Xml.Schema.XmlSchemaGroupBase;
            return new[] { element }.Concat(group == null ? Enumerable.Empty<System.Xml.Schema.XmlSchemaElement>()
                : group.Items.OfType<System.Xml.Schema.XmlSchemaElement>().SelectMany(Elements));
        }

        /// <summary>The mapping of one message as the mapping dialog saves it: the message's input schema as destination.</summary>
        private static OperationDesign Message(global::Lanrinex.Lanrinex project, HttpOperation operation)
        {
            OperationDesign design = project.CreateOperationDesign(project.GUID);
            design.Operation = operation;
            Dtl.Shared.DataObjects.Transformation mapping = Dtl.Shared.DataObjects.Transformation.CreateDefault();
            // The destination schema set comes from the message's own input, as BuildMessageInput
            // builds it for the operation; no source is set.
            mapping.DestinationElement.SchemaSet = MessageMappingHelper.BuildMessageInput(operation);
            // The mapping is serialised into the design's MappingXML, which is what a run reads.
            Tool.Helpers.DtlHelper.WriteTransformation(mapping, design.MappingXML);
            return design;
        }

        [Fact]
        public void ODataChangesetRunsInABatchForEachRecordAndKeepsNothingOfAFailedOne()
        {
            using (var store = new RuntimeTestStore())
            {
                HttpWebService service;
                global::Lanrinex.Lanrinex project = Shop(store, WebServiceType.ODATA, out service);

                // A batch holding a changeset that creates a customer and an order, as the designer saves it.
                MultipleOperation multiple = project.CreateMultipleOperation(project.GUID);
                multiple.Name = "CustomerAndOrder";
                // Each design is created under its parent's GUID: the batch under the design root
                // and the changeset under the batch.
                BatchDesign batch = project.CreateBatchDesign(multiple.DesignRoot.GUID);
                ChangeSetDesign changeset = project.CreateChangeSetDesign(batch.GUID);
                // The created customer's Location header, a URL, is asked for in the output.
                HttpOperation createCustomer = service.Operations.Cast<HttpOperation>().Single(o => o.Name == "CreateCustomer");
                // Making the response headers available and asking for Location puts the created
                // customer's URL into the output.
                createCustomer.Response.AreResponseHttpHeadersAvailable = true;
                createCustomer.Response.OutputHttpHeaders.Add("Location");
                // Within the changeset the customer is created first and the order second.
                changeset.Sequence.Add(Message(project, createCustomer));
                changeset.Sequence.Add(Message(project, service.Operations.Cast<HttpOperation>().Single(o => o.Name == "CreateOrder")));
                batch.Sequence.Add(changeset);
                multiple.DesignRoot.Sequence.Add(batch);
                // {0} is the name, {1} the city and {2} the product, while Quantity is fixed at 2.
                string record = "<InputData><InputSchema><Customer><Properties><Name>{0}</Name><City>{1}</City></Properties></Customer>"
                    + "<Order><Properties><Product>{2}</Product><Quantity>2</Quantity></Properties></Order></InputSchema></InputData>";
                string input = RuntimeTestStore.SchemaOf(string.Format(record, "Ann", "Oslo", "Pen"));
                AddStep(store, project, multiple, input);

                string printed;
                // Bob's record has an empty product, so its order is refused; the asserts below
                // show his customer from the same changeset is not kept either.
                int exitCode = store.Run("multi", store.Input("two", "<Customers>" + string.Format(record, "Ann", "Oslo", "Pen")
                    + string.Format(record, "Bob", "Bergen", "") + "</Customers>"), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.True(printed.Contains("SuccessCount: 1"), printed);
                Assert.Contains("FailCount: 1", printed);
                string outputXml = printed.Substring(printed.IndexOf("OutputXML:"), printed.IndexOf("ErrorXML:") - printed.IndexOf("OutputXML:"));
                Assert.Contains("<Properties><Id>1</Id><Name>Ann</Name><City>Oslo</City></Properties>", outputXml);
                // The Location header is the OData URL of the customer created with Id 1.
                Assert.Contains("<Headers><Location>" + store.Services.BaseUrl + "odata/Customers(1)</Location></Headers>", outputXml);
                Assert.Contains("<Properties><Id>1</Id><Product>Pen</Product><Quantity>2</Quantity>", outputXml);
                Assert.Contains("An order needs a product.", printed.Substring(printed.IndexOf("ErrorXML:")));
                Assert.Equal(new[] { "Ann" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
                Assert.Equal(new[] { "Pen" }, store.Services.Store.Orders().Select(o => o.Product).ToArray());
            }
        }

        [Fact]
        public void ODataBatchThatGetsNoReplyGivesItsChangesetACommunicationError()
        {
            using (var store = new RuntimeTestStore())
            {
                HttpWebService service;
                global::Lanrinex.Lanrinex project = Shop(store, WebServiceType.ODATA, out service);
                MultipleOperation multiple = project.CreateMultipleOperation(project.GUID);
                multiple.Name = "CreateCustomers";
                BatchDesign batch = project.CreateBatchDesign(multiple.DesignRoot.GUID);
                ChangeSetDesign changeset = project.CreateChangeSetDesign(batch.GUID);
                changeset.Sequence.Add(Message(project, service.Operations.Cast<HttpOperation>().Single(o => o.Name == "CreateCustomer")));
                batch.Sequence.Add(changeset);
                multiple.DesignRoot.Sequence.Add(batch);
                string record = "<InputData><InputSchema><Customer><Properties><Name>Ann</Name><City>Oslo</City></Properties></Customer></InputSchema></InputData>";
                AddStep(store, project, multiple, RuntimeTestStore.SchemaOf(record));
                // With the services stopped, the batch gets no reply, yet the run still exits with
                // 0 and reports the record as failed.
                store.Services.Stop();

                string printed;
                int exitCode = store.Run("multi", store.Input("one", "<Customers>" + record + "</Customers>"), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.True(printed.Contains("FailCount: 1"), printed);
                // The missing reply is reported in the HTTPCode element as CommunicationError
                // rather than as a numeric status.
                Assert.Contains("<ErrorInformation><HTTPCode>CommunicationError</HTTPCode>", printed.Substring(printed.IndexOf("ErrorXML:")));
            }
        }

        /// <summary>A configuration of the local OData or SData service, read from its metadata or schema as the wizard does.</summary>
        private static global::Lanrinex.Lanrinex Shop(RuntimeTestStore store, WebServiceType type, out HttpWebService service)
        {
            // The project is named "Shop" because AddStep adds its step on a configuration of that
            // name.
            var project = new global::Lanrinex.Lanrinex { Name = "Shop" };
            service = project.CreateHttpWebService(project.GUID);
            service.Name = "Shop";
            // The URL ends in "odata/" or "sdata/", and the parser reads the metadata from there.
            service.Url.Value = store.Services.BaseUrl + (type == WebServiceType.ODATA ? "odata/" : "sdata/");
            // The folder is the one holding the assembly that defines VersionedCore, and it is
            // handed to the core together with the current core version.
            string folder = System.IO.Path.GetDirectoryName(new System.Uri(typeof(solvelio.VersionedCore).Assembly.CodeBase).LocalPath);
            var core = new solvelio.VersionedCore(folder, global::Lanrinex.Lanrinex.CurrentCoreVersion);
            List<HttpOperation> operations;
            if (type == WebServiceType.ODATA)
            {
                var parser = core.CreateODATAParser(service.Url.Value, false, service);
                parser.Parse();
                operations = parser.Operations;
            }
            else
            {
                var parser = core.CreateSDATAParser(service.Url.Value, false, service);
                parser.Parse();
                operations = parser.Operations;
            }
            // The type and the parsed operations are set only after parsing, and only then is the
            // service added to the project.
            service.Type = type;
            service.Operations.AddRange(operations);
            project.WebServices.Add(service);
            return project;
        }

        /// <summary>Input, output and error data of the multiple operation as its dialogs save them, and a step on it.</summary>
        private static void AddStep(RuntimeTestStore store, global::Lanrinex.Lanrinex project, MultipleOperation multiple, string input)
        {
            // The same sample serves as both the input schema and the input data structure.
            multiple.InputSchema.Value = input;
            multiple.InputData.DataStructureXML = input;
            // Each tuple holds a schema field, its mapping XML and the root name: OutputData for
            // the output and ErrorData for the error.
            foreach (var pair in new[] { System.Tuple.Create(multiple.OutputSchema, multiple.OutputMappingXML, "OutputData"), System.Tuple.Create(multiple.ErrorSchema, multiple.ErrorMappingXML, "ErrorData") })
            {
                // For example Item3 "OutputData" gives the schema of
                // <OutputData><Data/></OutputData>, which then becomes the mapping's destination.
                pair.Item1.Value = RuntimeTestStore.SchemaOf("<" + pair.Item3 + "><Data/></" + pair.Item3 + ">");
                Dtl.Shared.DataObjects.Transformation mapping = Dtl.Shared.DataObjects.Transformation.CreateDefault();
                var set = new System.Xml.Schema.XmlSchemaSet();
                set.Add(System.Xml.Schema.XmlSchema.Read(new System.IO.StringReader(pair.Item1.Value), null));
                mapping.DestinationElement.SchemaSet = set;
                Tool.Helpers.DtlHelper.WriteTransformation(mapping, pair.Item2);
            }
            // The multiple operation is added to the project only here, so the save that follows
            // includes it.
            project.MultipleOperations.Add(multiple);
            store.Save(project);
            store.AddStep("multi", "Shop", multiple, "customers", input, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
        }

        [Fact]
        public void SDataOperationsInterrogatedFromTheRootUrlAreBatchedAtTheServicesBatchUrl()
        {
            using (var store = new RuntimeTestStore())
            {
                var project = new global::Lanrinex.Lanrinex();
                HttpWebService service = project.CreateHttpWebService(project.GUID);
                string folder = System.IO.Path.GetDirectoryName(new System.Uri(typeof(solvelio.VersionedCore).Assembly.CodeBase).LocalPath);
                // The parser is given the root "sdata/" URL, not a resource's URL.
                var parser = new solvelio.VersionedCore(folder, global::Lanrinex.Lanrinex.CurrentCoreVersion).CreateSDATAParser(store.Services.BaseUrl + "sdata/", false, service);
                parser.Parse();

                // Createcustomer's BatchUrl is the customers resource's $batch URL, not one under
                // the root.
                Assert.Equal(store.Services.BaseUrl + "sdata/customers/$batch", parser.Operations.Single(o => o.Name == "Createcustomer").BatchUrl);
            }
        }

        [Fact]
        public void SDataBatchCreatesTheCustomerOfEachRecordAndOutputsTheServicesAnswer()
        {
            using (var store = new RuntimeTestStore())
            {
                HttpWebService service;
                global::Lanrinex.Lanrinex project = Shop(store, WebServiceType.SDATA, out service);
                MultipleOperation multiple = project.CreateMultipleOperation(project.GUID);
                multiple.Name = "CreateCustomers";
                BatchDesign batch = project.CreateBatchDesign(multiple.DesignRoot.GUID);
                // The batch holds a single message without a changeset.
                batch.Sequence.Add(Message(project, service.Operations.Cast<HttpOperation>().Single(o => o.Name == "Createcustomer")));
                multiple.DesignRoot.Sequence.Add(batch);
                string record = "<InputData><InputSchema><customer><name>{0}</name><city>{1}</city></customer></InputSchema></InputData>";
                AddStep(store, project, multiple, RuntimeTestStore.SchemaOf(string.Format(record, "Ann", "Oslo")));

                string printed;
                int exitCode = store.Run("multi", store.Input("two", "<Customers>" + string.Format(record, "Ann", "Oslo")
                    + string.Format(record, "Bob", "Bergen") + "</Customers>"), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.True(printed.Contains("SuccessCount: 2"), printed);
                string outputXml = printed.Substring(printed.IndexOf("OutputXML:"), printed.IndexOf("ErrorXML:") - printed.IndexOf("OutputXML:"));
                // The output carries the service's answer for Bob: his payload and an httpStatus
                // of 201.
                Assert.Contains("<name>Bob</name><city>Bergen</city></customer></payload><httpStatus xmlns=\"http://schemas.sage.com/sdata/http/2008/1\">201</httpStatus>", outputXml);
                // Both records succeed, so both customers are stored, in record order.
                Assert.Equal(new[] { "Ann", "Bob" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }

        [Fact]
        public void ODataBatchDeletesTheCustomerOfEachRecordAnsweredWithNoBody()
        {
            using (var store = new RuntimeTestStore())
            {
                // Ann and Bob are stored first, so Ann gets Id 1, which the first record deletes.
                store.Services.Store.AddCustomer("Ann", "Oslo");
                store.Services.Store.AddCustomer("Bob", "Bergen");
                HttpWebService service;
                global::Lanrinex.Lanrinex project = Shop(store, WebServiceType.ODATA, out service);
                MultipleOperation multiple = project.CreateMultipleOperation(project.GUID);
                multiple.Name = "DeleteCustomers";
                BatchDesign batch = project.CreateBatchDesign(multiple.DesignRoot.GUID);
                batch.Sequence.Add(Message(project, service.Operations.Cast<HttpOperation>().Single(o => o.Name == "DeleteCustomer")));
                multiple.DesignRoot.Sequence.Add(batch);
                string record = "<InputData><Parameters><CustomerId>{0}</CustomerId></Parameters></InputData>";
                AddStep(store, project, multiple, RuntimeTestStore.SchemaOf(string.Format(record, 1)));
                // The message's mapping offers the key parameter under Parameters.
                System.Xml.Schema.XmlSchemaSet message = MessageMappingHelper.BuildMessageInput(service.Operations.Single(o => o.Name == "DeleteCustomer"));
                message.Compile();
                var parameters = message.GlobalElements.Values.Cast<System.Xml.Schema.XmlSchemaElement>().SelectMany(Elements).Single(e => e.Name == "Parameters");
                // Skip(1) drops Parameters itself, so CustomerId must be its only descendant.
                Assert.Equal(new[] { "CustomerId" }, Elements(parameters).Skip(1).Select(e => e.Name));

                string printed;
                // Id 9 matches no stored customer, so that record fails while Id 1 deletes Ann and
                // Bob remains.
                int exitCode = store.Run("multi", store.Input("two", "<Customers>" + string.Format(record, 1) + string.Format(record, 9) + "</Customers>"), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.True(printed.Contains("SuccessCount: 1"), printed);
                Assert.Contains("FailCount: 1", printed);
                Assert.Equal(new[] { "Bob" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }
    }
}
