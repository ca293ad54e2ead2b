using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lanrinex;
using Tool.Helpers;
using Tool.TestAuthentication;
using Tool.TestWebServiceConfiguration;
using Tool.Tests.Dialogs;
using Tool.Tests.Runtime;
using Xunit;

namespace Tool.Tests.Invoker
{
    /// <summary>
    /// The test dialogs, opened as the configuration editors open them (DialogSequences), calling the
    /// local services through the runtime invoker and the versioned core's operation wrappers.
    /// </summary>
    public class RuntimeInvokerTests
    {
        private static readonly string CustomerSample = "<Customer><Id>1</Id><Name>Ann</Name><City>Oslo</City></Customer>";

        private static HttpWebService Rest(RuntimeTestStore store, RuntimeTestStore.HttpOperationSettings settings)
        {
            settings.OutputSample = settings.OutputSample ?? CustomerSample;
            return store.AddHttpConfiguration("Rest", settings);
        }

        /// <summary>
        /// Opens the operation test dialog on the operation, enters the values given by row name, clicks
        /// Test (and answers a message box when one is expected) and returns what the dialog kept. The raw
        /// test is the one the HTTP operation editor opens.
        /// </summary>
        private static RuntimeInvokeResult TestDialog(WebService service, Operation operation, Dictionary<string, string> values, bool expectMessageBox, out string shown, bool raw = false)
        {
            string box = null;
            var script = new UserScript().On<TestWebServiceConfigurationForm>(f =>
            {
                var rows = (List<TestParameter>)f.parameterBindingSource.DataSource;
                foreach (var pair in values)
                {
                    rows.Single(r => r.Name == pair.Key).Value = pair.Value;
                }
                FormDriver.Click(f, "test");
                if (!expectMessageBox)
                {
                    box = f.resultsBox.Text;
                    f.Close();
                }
            });
            if (expectMessageBox)
            {
                script.OnMessageBox(DialogResult.OK).On<TestWebServiceConfigurationForm>(f =>
                {
                    box = f.resultsBox.Text;
                    f.Close();
                });
            }
            using (script)
            {
                RuntimeInvokeResult result = raw ? DialogSequences.OnTestRaw(service, operation) : DialogSequences.OnTest(service, operation);
                Assert.Null(script.Failure);
                Assert.True(script.Done, string.Join(", ", script.Seen));
                shown = box;
                return result;
            }
        }

        /// <summary>
        /// The authentication test calls the chosen operation with the service's credentials and shows the
        /// answer; with a wrong password it shows the service's refusal instead.
        /// </summary>
        [Fact]
        public void AuthenticationTestShowsTheAnswerOnlyWithTheRightCredentials()
        {
            using (var store = new RuntimeTestStore())
            {
                store.Services.Store.AddCustomer("Ann", "Oslo");
                HttpWebService service = Rest(store, new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomers",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers.xml"
                });
                service.Url.Value = store.Services.BaseUrl + "secure/rest/";
                service.AuthMode = HttpWebService.HttpAuthModeEnum.BasicDigestAuth;
                service.Authentication.Username.Value = store.Services.Auth.UserName;

                var shown = new List<string>();
                foreach (string password in new[] { store.Services.Auth.Password, "wrong" })
                {
                    service.Authentication.Password.Value = password;
                    using (var script = new UserScript().On<TestAuthenticationForm>(f =>
                    {
                        FormDriver.Click(f, "testButton");
                        shown.Add(f.resultsBox.Text);
                        f.Close();
                    }))
                    {
                        DialogSequences.OnTestAuthentication(service, service.Operations.Single());
                        Assert.Null(script.Failure);
                        Assert.True(script.Done, string.Join(", ", script.Seen));
                    }
                }

                Assert.Contains("<Name>Ann</Name>", shown[0]);
                Assert.DoesNotContain("Ann", shown[1]);
                Assert.Contains("401", shown[1]);
            }
        }

        /// <summary>Opens the authentication test on the service, tests the operation as many times as asked and returns what was shown.</summary>
        private static List<string> AuthenticationTest(WebService service, Operation operation, int times = 1)
        {
            var shown = new List<string>();
            using (var script = new UserScript().On<TestAuthenticationForm>(f =>
            {
                ComboBox operations = FormDriver.Find<ComboBox>(f, "operationList");
                operations.SelectedIndex = operations.Items.IndexOf(operation.Name);
                for (int i = 0; i < times; i++)
                {
                    FormDriver.Click(f, "testButton");
                    shown.Add(f.resultsBox.Text);
                }
                f.Close();
            }))
            {
                DialogSequences.OnTestAuthentication(service, operation);
                Assert.Null(script.Failure);
                Assert.True(script.Done, string.Join(", ", script.Seen));
            }
            return shown;
        }

        /// <summary>
        /// The authentication test of a SOAP configuration answers with no authentication, and behind basic
        /// authentication (the endpoint URL overridden to the secured one) with the right password; a wrong
        /// password shows the service's refusal.
        /// </summary>
        [Fact]
        public void SoapAuthenticationTestAnswersBehindBasicAuthenticationOnlyWithTheRightPassword()
        {
            using (var store = new RuntimeTestStore())
            {
                store.Services.Store.AddCustomer("Ann", "Oslo");
                WsdlWebService service = store.AddSoapConfiguration("Customers");
                WsdlOperation list = service.Operations.Single(o => o.Name == "ListCustomers");
                var shown = AuthenticationTest(service, list);
                service.OverrideWebServiceUrl = true;
                service.OverriddenWebServiceUrl.Value = store.Services.BaseUrl + "secure/soap/customers";
                service.AuthMode = WsdlWebService.WsdlAuthModeEnum.BasicDigest;
                service.BasicDigestAuthMode = BasicDigestAuthenticationMode.Basic;
                service.Authentication.Username.Value = store.Services.Auth.UserName;
                foreach (string password in new[] { store.Services.Auth.Password, "wrong" })
                {
                    service.Authentication.Password.Value = password;
                    shown.AddRange(AuthenticationTest(service, list));
                }

                Assert.Contains("<Name>Ann</Name>", shown[0]);
                Assert.Contains("<Name>Ann</Name>", shown[1]);
                Assert.DoesNotContain("Ann", shown[2]);
                Assert.Contains("401", shown[2]);
            }
        }

        /// <summary>
        /// Test after test, a SOAP call from the dialog gets its answer: under Mono the call used to wait, now
        /// and then, for an answer that had come, while the window's thread waited for it.
        /// </summary>
        [Fact]
        public void SoapAuthenticationTestAnswersEveryTime()
        {
            using (var store = new RuntimeTestStore())
            {
                store.Services.Store.AddCustomer("Ann", "Oslo");
                WsdlWebService service = store.AddSoapConfiguration("Customers");
                service.ExtendedLoggingEnabled = true;
                service.CustomSOAPHeaders = "<Session xmlns=\"urn:local-tests\"><Token>abc</Token></Session>";

                List<string> shown = AuthenticationTest(service, service.Operations.Single(o => o.Name == "ListCustomers"), 6);

                Assert.All(shown, text => Assert.Contains("<Name>Ann</Name>", text));
            }
        }

        /// <summary>A test call that fails before anything is sent shows why: here X.509 authentication with no certificate imported.</summary>
        [Fact]
        public void AuthenticationTestThatFailsBeforeTheCallShowsWhy()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = store.AddSoapConfiguration("Customers");
                service.OverrideWebServiceUrl = true;
                service.OverriddenWebServiceUrl.Value = "https://127.0.0.1:" + store.Services.Port + "/soap/customers";
                service.AuthMode = WsdlWebService.WsdlAuthModeEnum.X509Certificate;

                List<string> shown = AuthenticationTest(service, service.Operations[0]);

                Assert.Equal(Language.Text(LanguageConstants.IDS_WST_SHARED_NO_CLIENT_CERTIFICATE_IMPORTED), shown.Single());
            }
        }

        /// <summary>
        /// An HTTP GET with a URL parameter: the value entered in the grid goes into the URL, and the dialog
        /// shows and keeps the answer with its content type.
        /// </summary>
        [Fact]
        public void HttpGetSendsTheEnteredParameterAndKeepsTheAnswer()
        {
            using (var store = new RuntimeTestStore())
            {
                store.Services.Store.AddCustomer("Ann", "Oslo");
                int id = store.Services.Store.AddCustomer("Bob", "Bergen").Id;
                HttpWebService service = Rest(store, new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomer",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers/{id}.xml",
                    UrlParameters = new[] { "id" }
                });

                string shown;
                RuntimeInvokeResult result = TestDialog(service, service.Operations.Single(), new Dictionary<string, string> { { "id", id.ToString() } }, false, out shown);

                Assert.Contains("<Name>Bob</Name>", result.Content);
                Assert.DoesNotContain("Ann", result.Content);
                Assert.Contains(result.Content, shown);
                Assert.Contains("xml", result.ContentType);
            }
        }

        /// <summary>The raw test shows the response body as it came, with no output document built.</summary>
        [Fact]
        public void RawTestShowsTheResponseBodyAsItCame()
        {
            using (var store = new RuntimeTestStore())
            {
                store.Services.Store.AddCustomer("Ann", "Oslo");
                HttpWebService service = Rest(store, new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomers",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers.json"
                });

                string shown;
                RuntimeInvokeResult result = TestDialog(service, service.Operations.Single(), new Dictionary<string, string>(), false, out shown, true);

                Assert.Contains("\"Name\":\"Ann\"", result.RawContent.Replace(" ", ""));
                Assert.Equal("", result.Content);
                Assert.Equal(result.RawContent, shown);
            }
        }

        /// <summary>A required parameter left empty is named in a message box and no call is made.</summary>
        [Fact]
        public void RequiredParameterWithoutValueRefusesTheCall()
        {
            using (var store = new RuntimeTestStore())
            {
                HttpWebService service = Rest(store, new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "GetCustomer",
                    Method = HttpOperation.HttpOperationType.GET,
                    ResourcePath = "customers/{id}.xml",
                    UrlParameters = new[] { "id" }
                });

                string shown;
                RuntimeInvokeResult result = TestDialog(service, service.Operations.Single(), new Dictionary<string, string>(), true, out shown);

                Assert.Equal("", result.Content);
                Assert.Null(result.RawContent);
                Assert.Equal("", shown);
            }
        }

        /// <summary>
        /// An HTTP POST of an XML document: the grid's rows are the input schema's values, and the document
        /// built from them is what the service receives.
        /// </summary>
        [Fact]
        public void HttpPostSendsTheDocumentBuiltFromTheSchemaRows()
        {
            using (var store = new RuntimeTestStore())
            {
                HttpWebService service = Rest(store, new RuntimeTestStore.HttpOperationSettings
                {
                    Name = "AddCustomer",
                    Method = HttpOperation.HttpOperationType.POST,
                    ResourcePath = "customers",
                    InputSample = "<Customer><Name>Ann</Name><City>Oslo</City></Customer>"
                });

                string shown;
                RuntimeInvokeResult result = TestDialog(service, service.Operations.Single(),
                    new Dictionary<string, string> { { "Customer/Name", "Dan" }, { "Customer/City", "Bergen" } }, false, out shown);

                Assert.Equal("Dan Bergen", string.Join("|", store.Services.Store.Customers().Select(c => c.Name + " " + c.City)));
                Assert.Contains("<Name>Dan</Name>", result.Content);
            }
        }

        /// <summary>
        /// An operation chosen after one with an input document sends none of the document's values: the second
        /// operation has no input schema, and the service gets no customer to create.
        /// </summary>
        [Fact]
        public void OperationChosenAfterOneWithAnInputDocumentSendsNoneOfItsValues()
        {
            using (var store = new RuntimeTestStore())
            {
                HttpWebService service = store.AddHttpConfiguration("Rest",
                    new RuntimeTestStore.HttpOperationSettings
                    {
                        Name = "AddCustomer",
                        Method = HttpOperation.HttpOperationType.POST,
                        ResourcePath = "customers",
                        InputSample = "<Customer><Name>Ann</Name><City>Oslo</City></Customer>",
                        OutputSample = CustomerSample
                    },
                    new RuntimeTestStore.HttpOperationSettings
                    {
                        Name = "PostNothing",
                        Method = HttpOperation.HttpOperationType.POST,
                        ResourcePath = "customers",
                        OutputSample = CustomerSample
                    });
                var bodies = new List<string>();
                store.Services.Served += call => bodies.Add(call.Body);
                using (var script = new UserScript().On<TestWebServiceConfigurationForm>(f =>
                {
                    var rows = (List<TestParameter>)f.parameterBindingSource.DataSource;
                    rows.Single(r => r.Name == "Customer/Name").Value = "Dan";
                    rows.Single(r => r.Name == "Customer/City").Value = "Bergen";
                    FormDriver.Find<ComboBox>(f, "operationList").SelectedItem = "PostNothing";
                    FormDriver.Click(f, "test");
                    f.Close();
                }))
                {
                    DialogSequences.OnTest(service, service.Operations.Single(o => o.Name == "AddCustomer"));
                    Assert.Null(script.Failure);
                }

                Assert.Single(bodies);
                Assert.DoesNotContain("Dan", bodies[0]);
                Assert.Empty(store.Services.Store.Customers());
            }
        }

        /// <summary>
        /// SOAP operations tested one after the other: AddCustomer with two values gives the id the service
        /// made, and GetCustomer with that id gives back the customer.
        /// </summary>
        [Fact]
        public void SoapOperationIsCalledWithTheEnteredParameters()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = store.AddSoapConfiguration("Customers");

                string shown;
                RuntimeInvokeResult added = TestDialog(service, service.Operations.Single(o => o.Name == "AddCustomer"),
                    new Dictionary<string, string> { { "name", "Ann" }, { "city", "Oslo" } }, false, out shown);
                string id = System.Xml.Linq.XElement.Parse(added.Content).Descendants("AddCustomerResult").Single().Value;
                RuntimeInvokeResult result = TestDialog(service, service.Operations.Single(o => o.Name == "GetCustomer"),
                    new Dictionary<string, string> { { "id", id } }, false, out shown);

                Assert.Equal(store.Services.Store.Customers().Single().Id.ToString(), id);
                Assert.Contains("<Name>Ann</Name>", result.Content);
                Assert.Contains("<City>Oslo</City>", shown);
            }
        }

        /// <summary>A SOAP fault with its declared detail: the test dialog shows the service's reason and the detail.</summary>
        [Fact]
        public void SoapFaultShowsTheServicesReason()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = store.AddSoapConfiguration("Customers");

                string shown;
                TestDialog(service, service.Operations.Single(o => o.Name == "GetCustomer"), new Dictionary<string, string> { { "id", "99" } }, false, out shown);

                Assert.Contains("There is no customer 99.", shown);
                Assert.Contains("UnknownId", shown);
            }
        }

        /// <summary>With the cursor on the second parameter row, choosing another operation shows its parameters.</summary>
        [Fact]
        public void ChangingTheOperationShowsItsParameters()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = store.AddSoapConfiguration("Customers");
                var names = new List<string>();
                using (var script = new UserScript().On<TestWebServiceConfigurationForm>(f =>
                {
                    DataGridView grid = FormDriver.Find<DataGridView>(f, "parametersGrid");
                    grid.CurrentCell = grid.Rows[1].Cells[1];
                    FormDriver.Find<ComboBox>(f, "operationList").SelectedItem = "GetCustomer";
                    names.AddRange(((List<TestParameter>)f.parameterBindingSource.DataSource).Select(r => r.Name));
                    f.Close();
                }))
                {
                    DialogSequences.OnTest(service, service.Operations.Single(o => o.Name == "AddCustomer"));
                    Assert.Null(script.Failure);
                }

                Assert.Equal(new[] { "id" }, names.ToArray());
            }
        }
    }
}
