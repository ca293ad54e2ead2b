/*
 * Runs single steps end to end against local SOAP services and checks both what reaches the
 * services and what the run prints. Each test creates a RuntimeTestStore and adds one Customers
 * configuration with an AddCustomer step through SoapStep. Some tests then change the
 * configuration and save its project. Each test then runs the step on an input document built by
 * Customers. The store's local services raise Served for each request they handle and keep the
 * customers they accept. The tests compare the number and shape of the calls, the printed counts
 * and the stored names. The one test that sets a registry value deletes it again after its store
 * is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lanrinex;
using TIAPI.StrongTypes;
using Xunit;

namespace Tool.Tests.Runtime
{
    /// <summary>
    /// Steps run as "Host.exe run" runs them: the host's runner calls ToolRuntime, which calls the local services.
    /// </summary>
    public class ToolRuntimeTests
    {
        /// <summary>
        /// XML namespace given to the root Customers element of every input document built below.
        /// </summary>
        private const string Ns = "http://www.allador-software.com/WebSvcCon";

        /// <summary>
        /// Builds one input document with an AddCustomer record per name, in the order given, each
        /// with the same city; for example, Customers("Ann", "Bob") yields two AddCustomer elements
        /// under one root. Names are concatenated as raw text, so an empty string still produces a
        /// record with an empty name element, which is how the rejection tests make a bad record.
        /// </summary>
        private static string Customers(params string[] names)
        {
            return "<Customers xmlns=\"" + Ns + "\">"
                + string.Concat(names.Select(n => "<AddCustomer><name>" + n + "</name><city>Oslo</city></AddCustomer>"))
                + "</Customers>";
        }

        /// <summary>
        /// Registers a configuration named Customers, optionally from a given WSDL file and port
        /// name, and adds a step "add" over its AddCustomer operation with the given failure
        /// options. The operation's input message schema is used as the step's schema. The
        /// operation is returned so callers can reach its ParentWebService and edit it before
        /// saving.
        /// </summary>
        private static WsdlOperation SoapStep(RuntimeTestStore store, StepFailOptions stepFail, TaskFailOptions taskFail,
            string wsdlFile = null, string endpoint = null)
        {
            WsdlWebService service = store.AddSoapConfiguration("Customers", wsdlFile, endpoint);
            // Single throws unless exactly one operation is named AddCustomer, so a WSDL edited by
            // a test must keep that name unique among the operations.
            WsdlOperation add = service.Operations.Single(o => o.Name == "AddCustomer");
            store.AddStep("add", "Customers", add, "customers", add.InputMessageSchema.Value, stepFail, taskFail);
            return add;
        }

        [Fact]
        public void SoapStepMakesOneCallPerRecord()
        {
            using (var store = new RuntimeTestStore())
            {
                SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                var actions = new List<string>();
                // Collects the SOAPAction header of each served request in order, so the list
                // length equals the number of calls.
                store.Services.Served += call => actions.Add(call.Header("SOAPAction"));
                string printed;
                // Three records in one input are expected to become three separate calls.
                int exitCode = store.Run("add", store.Input("three", Customers("Ann", "Bob", "Cy")), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Equal(Enumerable.Repeat("\"urn:local-services:customers/AddCustomer\"", 3), actions);
                // One numeric AddCustomerResult per record in the printed output shows that every
                // response was read back.
                Assert.True(3 == Regex.Matches(printed, "<AddCustomerResult>\\d+</AddCustomerResult>").Count, printed);
                Assert.Contains("SuccessCount: 3", printed);
                // The names are compared as an ordered array, so the records must reach the store
                // in input order.
                Assert.Equal(new[] { "Ann", "Bob", "Cy" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }

        [Fact]
        public void RejectedRecordGoesToErrorXmlAndTheOthersStillRun()
        {
            using (var store = new RuntimeTestStore())
            {
                SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                string printed;
                // The middle record has an empty name and is the one expected to be rejected,
                // while Ann and Cy around it are valid.
                int exitCode = store.Run("add", store.Input("bad", Customers("Ann", "", "Cy")), out printed);

                // Because both the step and the task continue on error, one rejected record still
                // leaves the exit code at 0.
                Assert.True(exitCode == 0, printed);
                Assert.Contains("SuccessCount: 2", printed);
                Assert.Contains("FailCount: 1", printed);
                // Takes the printed text from the ErrorXML label up to the Constants label, so the
                // check for "name" sees only the error section and not the rest of the output.
                // This relies on Constants being printed after ErrorXML.
                string errorXml = printed.Substring(printed.IndexOf("ErrorXML:"));
                Assert.Contains("name", errorXml.Substring(0, errorXml.IndexOf("Constants:")));
                Assert.Equal(2, store.Services.Store.Customers().Count);
            }
        }

        [Fact]
        public void RejectedRecordStopsAStepSetToStopTheTask()
        {
            using (var store = new RuntimeTestStore())
            {
                // In this test the step stops the task when a record fails, and the task is set to
                // fail.
                SoapStep(store, StepFailOptions.StopTaskIfFailed, TaskFailOptions.FailTask);
                string printed;
                int exitCode = store.Run("add", store.Input("bad", Customers("Ann", "", "Cy")), out printed);

                Assert.True(exitCode == 1, printed);
                Assert.True(printed.Contains("SS_ERROR"), printed);
                // Only Ann is stored: the run stops at the rejected second record, so Cy is never
                // sent.
                Assert.Equal(new[] { "Ann" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }

        [Fact]
        public void StepExposesTheConfigurationsConstants()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlOperation add = SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                WsdlWebService service = add.ParentWebService;
                // Creates a constant for the service's GUID, adds it to the configuration's
                // Constants and saves the project before Run, as every test that edits the
                // configuration does.
                ExportParameter region = service.Project.CreateExportParameter(service.GUID);
                region.Name = "Region";
                region.Value = "north";
                service.Constants.Add(region);
                store.Save(service.Project);
                string printed;
                int exitCode = store.Run("add", store.Input("one", Customers("Ann")), out printed);

                Assert.True(exitCode == 0, printed);
                // The printed constant joins the configuration name and the constant name with an
                // underscore: Customers and Region give Customers_Region.
                Assert.Contains("Customers_Region = north", printed);
            }
        }

        /// <summary>A step behind basic authentication signs in with a password that holds a brace.</summary>
        [Fact]
        public void StepSignsInWithAPasswordHoldingABrace()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError).ParentWebService;
                // The services' password contains a brace, and the same value is copied into the
                // configuration below so that the credentials match.
                store.Services.Auth.Password = "pass{word";
                service.OverrideWebServiceUrl = true;
                // Sends the calls to the secure path under the services' base URL instead of the
                // WSDL's address, so each call has to pass basic authentication.
                service.OverriddenWebServiceUrl.Value = store.Services.BaseUrl + "secure/soap/customers";
                service.AuthMode = WsdlWebService.WsdlAuthModeEnum.BasicDigest;
                service.BasicDigestAuthMode = BasicDigestAuthenticationMode.Basic;
                service.Authentication.Username.Value = store.Services.Auth.UserName;
                service.Authentication.Password.Value = store.Services.Auth.Password;
                store.Save(service.Project);
                string printed;
                int exitCode = store.Run("add", store.Input("one", Customers("Ann")), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Equal("Ann", store.Services.Store.Customers().Single().Name);
            }
        }

        /// <summary>A step on the second port of a WSDL with two ports calls that port's address.</summary>
        [Fact]
        public void StepOnTheSecondEndpointCallsIt()
        {
            using (var store = new RuntimeTestStore())
            {
                string soap = store.Services.Soap.Wsdl();
                // The end index points just past the first closing binding tag, so the range from
                // start to end spans exactly the first binding.
                int start = soap.IndexOf("<wsdl:binding"), end = soap.IndexOf("</wsdl:binding>") + "</wsdl:binding>".Length;
                // The pattern includes the trailing type attribute, so only the binding's own name
                // attribute is renamed to CustomersSoapB and its type reference stays as it was.
                string second = soap.Substring(start, end - start).Replace("name=\"CustomersSoap\" type", "name=\"CustomersSoapB\" type");
                string wsdl = System.IO.Path.Combine(store.Folder, "two-ports.wsdl");
                // Inserts the copied binding right after the original. After every closing port
                // tag it adds a CustomersSoapB port on that binding, whose address is the SOAP URL
                // with ?port=B.
                System.IO.File.WriteAllText(wsdl, soap.Insert(end, second).Replace("</wsdl:port>", "</wsdl:port><wsdl:port name=\"CustomersSoapB\" binding=\"tns:CustomersSoapB\">"
                    + "<soap:address location=\"" + store.Services.Soap.Url + "?port=B\"/></wsdl:port>"));
                SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError, wsdl, "CustomersSoapB");
                var queries = new List<string>();
                // Collects each request's query string; only the added port's address carries
                // ?port=B.
                store.Services.Served += call => queries.Add(call.Url.Query);
                string printed;
                int exitCode = store.Run("add", store.Input("two", Customers("Ann", "Bob")), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Equal(new[] { "?port=B", "?port=B" }, queries);
                Assert.Equal(2, store.Services.Store.Customers().Count);
            }
        }

        /// <summary>
        /// With the URL overridden, a stored WSDL with two bindings and no service element gets one port per
        /// binding at that URL, and the step on the first port calls it.
        /// </summary>
        [Fact]
        public void OverriddenUrlServesAStoredWsdlWithTwoBindingsAndNoService()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError).ParentWebService;
                // Edits the WSDL text stored in the configuration, not a file: the first binding
                // is duplicated as CustomersSoapB and every service element is removed.
                string soap = service.EmbeddedWsdls[0];
                int start = soap.IndexOf("<wsdl:binding"), end = soap.IndexOf("</wsdl:binding>") + "</wsdl:binding>".Length;
                string second = soap.Substring(start, end - start).Replace("name=\"CustomersSoap\" type", "name=\"CustomersSoapB\" type");
                // Singleline lets .* cross line breaks, and the greedy match runs to the last
                // closing service tag, so every port address is gone.
                service.EmbeddedWsdls[0] = Regex.Replace(soap.Insert(end, second), "<wsdl:service .*</wsdl:service>", "", RegexOptions.Singleline);
                service.SelectedEndPoint = "CustomersSoapService";
                service.OverrideWebServiceUrl = true;
                // With no service element left, the only address available is this overridden URL,
                // set to the plain SOAP URL.
                service.OverriddenWebServiceUrl.Value = store.Services.Soap.Url;
                store.Save(service.Project);
                string printed;
                int exitCode = store.Run("add", store.Input("one", Customers("Ann")), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Contains("SuccessCount: 1", printed);
                Assert.Equal(new[] { "Ann" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }

        /// <summary>
        /// A step on a WSDL split in two files, the service in one and the port types and bindings in the one it
        /// imports, run with the old-style wrappers.
        /// </summary>
        [Fact]
        public void OldStyleStepOnAWsdlThatImportsItsBindingsCallsTheService()
        {
            using (var store = new RuntimeTestStore())
            {
                string soap = store.Services.Soap.Wsdl();
                // The index range covers the whole first service element, from its opening tag
                // through its closing tag.
                int start = soap.IndexOf("<wsdl:service"), end = soap.IndexOf("</wsdl:service>") + "</wsdl:service>".Length;
                // bindings.wsdl is the full served WSDL with the service element cut out, so it
                // keeps the types, messages, port types and bindings.
                System.IO.File.WriteAllText(System.IO.Path.Combine(store.Folder, "bindings.wsdl"), soap.Remove(start, end - start));
                string wsdl = System.IO.Path.Combine(store.Folder, "service.wsdl");
                // service.wsdl keeps the text before wsdl:types, then an import of bindings.wsdl
                // under the SOAP namespace, then the service element, and closes the definitions
                // element by hand.
                System.IO.File.WriteAllText(wsdl, soap.Substring(0, soap.IndexOf("<wsdl:types>"))
                    + "<wsdl:import namespace=\"" + WebServices.SoapService.Namespace + "\" location=\"bindings.wsdl\"/>"
                    + soap.Substring(start, end - start) + "</wsdl:definitions>");
                WsdlWebService service = SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError, wsdl).ParentWebService;
                service.UseOldStyleWrappers = true;
                store.Save(service.Project);
                string printed;
                int exitCode = store.Run("add", store.Input("two", Customers("Ann", "Bob")), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.True(printed.Contains("SuccessCount: 2"), printed);
                Assert.Equal(new[] { "Ann", "Bob" }, store.Services.Store.Customers().Select(c => c.Name).ToArray());
            }
        }

        /// <summary>A custom SOAP header of the configuration goes into the request of each record.</summary>
        [Fact]
        public void CustomSoapHeaderIsSentWithEachCall()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError).ParentWebService;
                service.CustomSOAPHeaders = "<Trace xmlns=\"urn:try\"><Id>v1</Id></Trace>";
                store.Save(service.Project);
                int withHeader = 0;
                // Counts requests whose body holds the header namespace and v1 between Header and
                // a closing Header tag with any prefix. Without Singleline, . stops at line
                // breaks, so that stretch of the body must be on one line.
                store.Services.Served += call => withHeader += Regex.IsMatch(call.Body, "Header>.*urn:try.*v1.*</[^>]*Header>") ? 1 : 0;
                string printed;
                int exitCode = store.Run("add", store.Input("two", Customers("Ann", "Bob")), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Equal(2, withHeader);
            }
        }

        /// <summary>A task's DynamicURL and dynamic properties, given as "Host.exe run" takes them.</summary>
        [Fact]
        public void DynamicUrlIsCalledAndADynamicPropertyIsReadBack()
        {
            // Registry key under LocalMachine whose DynamicURL value is set to 1 for this test and
            // deleted after the store is disposed; writing it needs rights to that key.
            const string parameters = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(parameters)) key.SetValue("DynamicURL", 1);
            using (var store = new RuntimeTestStore())
            using (var other = WebServices.LocalServices.StartOnFreePort())
            {
                SoapStep(store, StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                var printed = new System.IO.StringWriter();
                // Calls the host's runner directly, passing name=value arguments and writing the
                // output to a StringWriter instead of returning an exit code.
                Host.Runner.RunStep(store.Folder, "add", store.Input("one", Customers("Ann")), printed,
                    "DynamicURL=" + other.Soap.Url, "Region=north");

                Assert.True(printed.ToString().Contains("SuccessCount: 1"), printed.ToString());
                Assert.Equal("Ann", other.Store.Customers().Single().Name);
                // The record lands only at the dynamic URL; the WSDL's own address receives
                // nothing.
                Assert.Empty(store.Services.Store.Customers());
                Assert.Contains("property Region = north", printed.ToString());
            }
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(parameters)) key.DeleteValue("DynamicURL");
        }
    }
}
