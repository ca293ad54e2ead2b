/*
 * Drives the HTTP configuration editor and the dialogs it opens, against local services in a
 * RuntimeTestStore. Each test is a UserScript whose handlers run in order on the forms that
 * appear. Edit runs the global settings editor over the store's global entry and saves it only
 * when the editor reports a save. It then returns a binding object reopened from disk, so
 * assertions read stored state. Helpers build common script openings (a new configuration with an
 * interrogated root, an import under imported1) and give user-like input: typing key by key,
 * clicking on tabs, editing grid cells. Several tests then run a step on the saved operation and
 * check the run's output.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Host;
using Lanrinex;
using Tool.Credentials;
using Tool.Controls;
using Tool.HTTPConfiguration;
using Tool.HTTPOperation;
using Tool.TestWebServiceConfiguration;
using talridor.SchemaEditor;
using Tool.ImportWebServiceConfiguration;
using Tool.MultipleWebServiceConfiguration;
using Tool.NewConfiguration;
using Tool.NewHTTPOperation;
using Tool.Tests.Runtime;
using Tool.Tests.Solvelio;
using solvelio;
using Tool.VBFunction;
using Tool.WebServiceConfigurations;
using Tool.WSDLConfiguration;
using TIAPI.StrongTypes;
using Xunit;

namespace Tool.Tests.Dialogs
{
    /// <summary>
    /// The HTTP configuration editor and the flows around it, driven from the global settings editor
    /// as the user clicks through them.
    /// </summary>
    public class HttpConfigurationTests
    {
        /// <summary>Types into a bound box one key at a time, as the user does.</summary>
        private static void TypeKeys(Control form, string name, string text)
        {
            // The box is found by name anywhere under the given control.
            TextBox box = FormDriver.Find<TextBox>(form, name);
            // Each prefix is assigned in turn, so the text changes once per character as with
            // keystrokes; for "Get" the text goes G, Ge, Get. An empty text assigns nothing and
            // leaves the box as it was.
            for (int i = 1; i <= text.Length; i++)
            {
                box.Text = text.Substring(0, i);
            }
        }

        /// <summary>Clicks a button on a tab of the HTTP form, after showing the tab as the user does.</summary>
        private static void ClickOnTab(Form form, string tab, string button)
        {
            // The tab is made the selected page of the form's tab control named tabs before the
            // button is clicked.
            TabControl tabs = FormDriver.Find<TabControl>(form, "tabs");
            tabs.SelectedTab = FormDriver.Find<TabPage>(form, tab);
            FormDriver.Click(form, button);
        }

        /// <summary>The global settings editor on the store's global entry, which is saved on OK as ToolGlobal does.</summary>
        private static WebServiceConfigurationsBindingObject Edit(RuntimeTestStore test, UserScript script)
        {
            // A fresh global entry is read from the test folder on each call, and its OAuth 2.0
            // settings are initialised before the editor is built on it.
            StoreEntry global = Runner.OpenGlobal(test.Folder);
            Tool.Controls.OAuth2.OAUTH2TokenManager.InitGlobalSettings(global);
            // The script is disposed when the session ends, whether or not the asserts inside
            // pass.
            using (script)
            {
                // An empty StepAccessor means no step refers to any configuration in this session.
                // When Process returns false, as after the list's Cancel, nothing is saved.
                if (new WebServiceConfigurationsController(new WebServiceConfigurationsBindingObject(global), new StepAccessor()).Process())
                {
                    global.SaveEntry();
                }
                Assert.Null(script.Failure);
                Assert.True(script.Done, string.Join(", ", script.Seen));
            }
            // Reopened from disk, so callers see only what SaveEntry wrote.
            return new WebServiceConfigurationsBindingObject(Runner.OpenGlobal(test.Folder));
        }

        private static string[] Names(WebServiceConfigurationsBindingObject stored)
        {
            // Sorted so that assertions don't depend on the store's order, for example imported1
            // before Rest in the import tests.
            return stored.Configurations.Current.Select(c => c.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// One GET operation on customers with a one-customer output sample. Each call returns a
        /// new object, so a test can change it, as one does with ResourcePath, without touching the
        /// others.
        /// </summary>
        private static RuntimeTestStore.HttpOperationSettings GetCustomers()
        {
            return new RuntimeTestStore.HttpOperationSettings
            {
                Name = "GetCustomers",
                Method = HttpOperation.HttpOperationType.GET,
                ResourcePath = "customers",
                OutputSample = "<Customers><Customer><Id>1</Id></Customer></Customers>"
            };
        }

        /// <summary>
        /// New → no definition: the HTTP form refuses an empty name; its description, root URL, logging,
        /// TLS 1.2 choice, type, two constants and a global header are saved on OK and shown again when
        /// the configuration is opened.
        /// </summary>
        [Fact]
        public void HttpConfigurationIsSavedAndShownAgain()
        {
            using (var test = new RuntimeTestStore())
            {
                // The root typed on the HTTP form and expected back in the shown string.
                string url = test.Services.BaseUrl + "rest/";
                Edit(test, new UserScript()
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "newButton"))
                    .On<NewConfigurationForm>(f =>
                    {
                        FormDriver.Find<RadioButton>(f, "noDefinition").Checked = true;
                        FormDriver.Type(f, "configurationName", "Orders");
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPWebServiceConfigurationForm>(f =>
                    {
                        // The name is emptied and validated before OK, so the form refuses and a
                        // message box appears, answered OK. The same form is then handled again by
                        // the next handler.
                        FormDriver.Type(f, "nameValue", "");
                        f.ValidateChildren();
                        FormDriver.Click(f, "ok");
                    })
                    .OnMessageBox(DialogResult.OK)
                    .On<HTTPWebServiceConfigurationForm>(f =>
                    {
                        // Each pass clicks Add on the constants tab and types into the grid's last
                        // row, the one Add produced, giving Region=region and then
                        // Channel=channel.
                        DataGridView constants = FormDriver.Find<DataGridView>(f, "constantsGrid");
                        foreach (string name in new[] { "Region", "Channel" })
                        {
                            ClickOnTab(f, "constantsTab", "addButton");
                            TypeCell(constants, constants.Rows.Count - 1, 0, name);
                            TypeCell(constants, constants.Rows.Count - 1, 1, name.ToLower());
                        }
                        // Row -1 types into the header grid's new row, adding the header X-Trace.
                        TypeCell(FormDriver.Find<DataGridView>(f, "headerGrid"), -1, 0, "X-Trace");
                        // The name emptied earlier is set back before OK, after the grids are
                        // filled.
                        FormDriver.Type(f, "nameValue", "Orders");
                        FormDriver.Type(f, "descriptionValue", "Orders service");
                        FormDriver.Find<CheckBox>(f, "ckEnableLogging").Checked = true;
                        FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "webServiceRootTab");
                        FormDriver.Type(f, "urlValue", url);
                        FormDriver.Find<RadioButton>(f, "sdataRadio").Checked = true;
                        // ValidateChildren runs validation on the typed values before OK is
                        // clicked.
                        f.ValidateChildren();
                        FormDriver.Click(f, "ok");
                    })
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));

                string shown = null;
                // EditFirstConfiguration opens the saved configuration. Every value is read into
                // one string, and Cancel on both forms leaves the stored configuration as it was.
                Edit(test, new UserScript().EditFirstConfiguration()
                    .On<HTTPWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "webServiceRootTab");
                        // Field order: name, description, root, logging, TLS 1.2, sdata, constants
                        // as name=value joined by commas, then the first header.
                        shown = FormDriver.Find<TextBox>(f, "nameValue").Text + "|" + FormDriver.Find<TextBox>(f, "descriptionValue").Text + "|"
                            + FormDriver.Find<TextBox>(f, "urlValue").Text + "|" + FormDriver.Find<CheckBox>(f, "ckEnableLogging").Checked
                            + "|" + FormDriver.Find<CheckBox>(f, "chkUseTLS12").Checked + "|" + FormDriver.Find<RadioButton>(f, "sdataRadio").Checked
                            + "|" + string.Join(",", FormDriver.Find<DataGridView>(f, "constantsGrid").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value))
                            + "|" + FormDriver.Find<DataGridView>(f, "headerGrid").Rows[0].Cells[0].Value;
                        FormDriver.Click(f, "cancel");
                    })
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "cancel")));
                // With the url typed above, the two constants and the one header, the shown string
                // must match this field for field in the order built above.
                Assert.Equal("Orders|Orders service|" + url + "|True|True|True|Region=region,Channel=channel|X-Trace", shown);
            }
        }

        /// <summary>New → no definition → the HTTP form: the root URL under the local services typed and interrogated.</summary>
        private static UserScript InterrogateNewRoot(RuntimeTestStore test, string name, string path)
        {
            // A script opening that ends with Interrogate on the HTTP form; callers append
            // handlers for whatever Interrogate opens.
            return new UserScript()
                .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "newButton"))
                .On<NewConfigurationForm>(f =>
                {
                    FormDriver.Find<RadioButton>(f, "noDefinition").Checked = true;
                    FormDriver.Type(f, "configurationName", name);
                    FormDriver.Click(f, "ok");
                })
                .On<HTTPWebServiceConfigurationForm>(f =>
                {
                    FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "webServiceRootTab");
                    // path is relative to the local services' base URL, for example
                    // soap/customers?wsdl or secure/odata/.
                    FormDriver.Type(f, "urlValue", test.Services.BaseUrl + path);
                    f.ValidateChildren();
                    FormDriver.Click(f, "interrogate");
                });
        }

        /// <summary>
        /// A WSDL URL given as the HTTP root: Interrogate proposes WSDL mode, and on Yes the HTTP form
        /// closes and the WSDL form takes the service, which OK saves as a WSDL configuration.
        /// </summary>
        [Fact]
        public void WsdlUrlAsTheHttpRootSwitchesToWsdlMode()
        {
            using (var test = new RuntimeTestStore())
            {
                // The message box proposing WSDL mode is answered Yes, so the next form expected
                // is the WSDL form rather than the HTTP form.
                var stored = Edit(test, InterrogateNewRoot(test, "Customers", "soap/customers?wsdl")
                    .OnMessageBox(DialogResult.Yes)
                    .On<WSDLWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                // Single on both levels requires exactly one configuration holding exactly one
                // service, and that service is of the WSDL type.
                Assert.IsType<WsdlWebService>(stored.Configurations.Current.Single().Project.WebServices.Single());
            }
        }

        /// <summary>
        /// Interrogation's processing window, suspended for a question before it shows, is stopped
        /// without a Resume: Stop returns.
        /// </summary>
        [Fact]
        public void ProcessingWindowSuspendedForAQuestionStops()
        {
            // Run, Suspend, then Stop, with no Resume between them.
            Tool.Parsers.LongParsingWrapper.Run();
            Tool.Parsers.LongParsingWrapper.Suspend();
            // Stop runs on a background thread, so a Stop that never returns does not keep the
            // test process alive; Join waits at most ten seconds and reports whether it returned.
            var stop = new System.Threading.Thread(Tool.Parsers.LongParsingWrapper.Stop) { IsBackground = true };
            stop.Start();
            Assert.True(stop.Join(10000), "Stop did not return");
        }

        /// <summary>
        /// A root under secure/: interrogation is refused without credentials, so the credentials form
        /// asks (the user chosen with the picker), and with them the OData operations come back.
        /// </summary>
        [Fact]
        public void SecureRootAsksForCredentialsAndFindsTheOperations()
        {
            using (var test = new RuntimeTestStore())
            {
                var stored = Edit(test, InterrogateNewRoot(test, "Secure", "secure/odata/")
                    .On<CredentialsForm>(f => FormDriver.Find<Control>(f, "userEdit").Controls.OfType<Button>().Single().PerformClick())
                    .On<Form>(f =>
                    {
                        // The picker opens a plain Form, matched by the condition that its type is
                        // exactly Form. Its single TextBox gets the local services' user name, and
                        // its accept button is clicked.
                        f.Controls.OfType<TextBox>().Single().Text = test.Services.Auth.UserName;
                        ((Button)f.AcceptButton).PerformClick();
                    }, f => f.GetType() == typeof(Form))
                    .On<CredentialsForm>(f =>
                    {
                        // Back on the credentials form, the domain is emptied, the password typed
                        // and OK clicked before interrogation goes on.
                        FormDriver.Type(f, "domainEdit", "");
                        FormDriver.Type(f, "passwordEdit", test.Services.Auth.Password);
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                // The saved service holds the operations found behind the credentials and the user
                // name chosen with the picker.
                var service = (HttpWebService)stored.Configurations.Current.Single().Project.WebServices.Single();
                Assert.NotEmpty(service.Operations);
                Assert.Equal(test.Services.Auth.UserName, service.Authentication.Username.Value);
            }
        }

        /// <summary>
        /// Operations → Add with a name in use: the new-operation dialog refuses it with the model's
        /// message, and no operation is added under a shortened name.
        /// </summary>
        [Fact]
        public void NewOperationWithANameInUseIsRefused()
        {
            using (var test = new RuntimeTestStore())
            {
                // The configuration already has GetCustomers, so typing that name again meets the
                // name-in-use check.
                test.AddHttpConfiguration("Rest", GetCustomers());
                var stored = Edit(test, new UserScript().EditFirstConfiguration()
                    .On<HTTPWebServiceConfigurationForm>(f => ClickOnTab(f, "operationsTab", "addSingle"))
                    .On<NewHTTPOperationForm>(f =>
                    {
                        // Typed key by key, so every partial name from G up to GetCustomers passes
                        // through the box.
                        TypeKeys(f, "operationName", "GetCustomers");
                        FormDriver.Click(f, "ok");
                    })
                    .On<Form>(f => { f.DialogResult = DialogResult.OK; f.Close(); }, f => f.Text == Language.Text(LanguageConstants.NameInUseErrorTitle))
                    .On<NewHTTPOperationForm>(f => FormDriver.Click(f, "cancel"))
                    .On<HTTPWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                var project = stored.Configurations.Current.Single().Project;
                // Only the original GetCustomers remains, so no second operation was added under
                // that name or a shortened one.
                Assert.Equal(new[] { "GetCustomers" }, ((HttpWebService)project.WebServices[0]).Operations.Select(o => o.Name).ToArray());
            }
        }

        /// <summary>
        /// Operations → Add: a GET with the resource path customers/{id} and the URL parameter id, typed
        /// into the HTTP operation form, is saved with the configuration and a step on it runs for an id.
        /// </summary>
        [Fact]
        public void GetOperationWithAUrlParameterIsSavedAndRuns()
        {
            using (var test = new RuntimeTestStore())
            {
                // One stored customer, so the step for id 1 has a record to fetch.
                test.Services.Store.AddCustomer("Ann", "Oslo");
                test.AddHttpConfiguration("Rest", GetCustomers());
                var stored = Edit(test, new UserScript().EditFirstConfiguration()
                    .On<HTTPWebServiceConfigurationForm>(f => ClickOnTab(f, "operationsTab", "addSingle"))
                    .On<NewHTTPOperationForm>(f =>
                    {
                        TypeKeys(f, "operationName", "GetCustomer");
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPOperationForm>(f =>
                    {
                        FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "urlTab");
                        // On the URL tab, the parameter id is typed into the new row of the input
                        // parameter grid.
                        DataGridView grid = FormDriver.Find<DataGridView>(f, "inputParameters");
                        grid.CurrentCell = grid.Rows[grid.NewRowIndex].Cells[0];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = "id";
                        grid.EndEdit();
                        // With the connection URL box ticked, customers/{id} is appended to the
                        // URL text instead of replacing it.
                        FormDriver.Find<CheckBox>(f, "useConnectionUrlCheck").Checked = true;
                        FormDriver.Find<RichTextBox>(f, "urlText").Text += "customers/{id}";
                        // After this OK, the next handler applies only once the HTTP form's
                        // service holds two operations, GetCustomers and the new one.
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"),
                        f => ((HTTPWebServiceConfigurationBindingObject)f.BindingObject.DataSource).WebService.Operations.Count == 2)
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                HttpOperation operation = ((HttpWebService)stored.Configurations.Current.Single().Project.WebServices[0]).Operations.Single(o => o.Name == "GetCustomer");
                // Resource path and parameter names are checked as one string: customers/{id}|id.
                Assert.Equal("customers/{id}|id", operation.Request.ResourcePath + "|" + string.Join(",", operation.Request.InputParameters.Select(p => p.Name)));

                // One call of GetCustomer with id 1, in the same calls envelope the GetCustomers
                // tests use.
                const string input = "<Calls xmlns=\"http://www.allador-software.com/WebSvcCon\"><GetCustomer><Parameters><id>1</id></Parameters></GetCustomer></Calls>";
                test.AddStep("step", "Rest", operation, "calls", RuntimeTestStore.SchemaOf(input), StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                string printed;
                Assert.True(test.Run("step", test.Input("calls", input), out printed) == 0, printed);
                // The output must report a success count of 1 for the single call in the input.
                Assert.Contains("SuccessCount: 1", printed);
            }
        }

        /// <summary>
        /// Operations → Add: the method chosen in the new-operation dialog's list is the operation's, so a
        /// POST gets the input document tab.
        /// </summary>
        [Fact]
        public void NewOperationKeepsTheMethodChosen()
        {
            using (var test = new RuntimeTestStore())
            {
                test.AddHttpConfiguration("Rest", GetCustomers());
                string[] tabs = null;
                Edit(test, new UserScript().EditFirstConfiguration()
                    .On<HTTPWebServiceConfigurationForm>(f => ClickOnTab(f, "operationsTab", "addSingle"))
                    .On<NewHTTPOperationForm>(f =>
                    {
                        TypeKeys(f, "operationName", "AddCustomer");
                        // The method list holds HttpOperationType values, so POST is chosen by
                        // value.
                        FormDriver.Find<ComboBox>(f, "method").SelectedItem = HttpOperation.HttpOperationType.POST;
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPOperationForm>(f =>
                    {
                        // The names of all tabs on the operation form are kept; the form is then
                        // cancelled, so only its tabs are checked.
                        tabs = FormDriver.Find<TabControl>(f, "tabs").TabPages.Cast<TabPage>().Select(t => t.Name).ToArray();
                        FormDriver.Click(f, "cancel");
                    })
                    .On<HTTPWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                Assert.Contains("inputDocumentTab", tabs);
            }
        }

        /// <summary>
        /// Advanced → Add function: an empty name is refused; two named functions are saved with the
        /// configuration.
        /// </summary>
        [Fact]
        public void FunctionsWithoutANameAreRefusedAndNamedOnesSaved()
        {
            using (var test = new RuntimeTestStore())
            {
                test.AddHttpConfiguration("Rest", GetCustomers());
                bool refused = false;
                var stored = Edit(test, new UserScript().EditFirstConfiguration()
                    .On<HTTPWebServiceConfigurationForm>(f => ClickOnTab(f, "advancedTab", "addFunction"))
                    .On<VBFunctionForm>(f =>
                    {
                        // An empty function name with OK. The attempt counts as refused when the
                        // form's result is not OK afterwards, and a message box follows, answered
                        // OK.
                        f.vbScriptEditor.InternalFunctionName = "";
                        FormDriver.Click(f, "ok");
                        refused = f.DialogResult != DialogResult.OK;
                    })
                    .OnMessageBox(DialogResult.OK)
                    .On<VBFunctionForm>(f =>
                    {
                        // The same form shown again gets a named function with its script body.
                        f.vbScriptEditor.InternalFunctionName = "Region";
                        f.vbScriptEditor.VbScript = "Function Region()\nRegion = \"North\"\nEnd Function";
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPWebServiceConfigurationForm>(f => ClickOnTab(f, "advancedTab", "addFunction"))
                    .On<VBFunctionForm>(f =>
                    {
                        f.vbScriptEditor.InternalFunctionName = "Twice";
                        f.vbScriptEditor.VbScript = "Function Twice(x)\nTwice = x & x\nEnd Function";
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                Assert.True(refused);
                var project = stored.Configurations.Current.Single().Project;
                // Both functions are saved, in the order added.
                Assert.Equal(new[] { "Region", "Twice" }, ((HttpWebService)project.WebServices[0]).Functions.Select(f => f.Name).ToArray());

                // At run time the functions are given to the script engine before the call.
                const string input = "<Calls xmlns=\"http://www.allador-software.com/WebSvcCon\"><GetCustomers><Parameters /></GetCustomers></Calls>";
                // The step on the configuration's single operation must still succeed with the two
                // functions present.
                test.AddStep("step", "Rest", ((HttpWebService)project.WebServices[0]).Operations.Single(), "calls", RuntimeTestStore.SchemaOf(input),
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                string printed;
                Assert.True(test.Run("step", test.Input("calls", input), out printed) == 0, printed);
                Assert.Contains("SuccessCount: 1", printed);
            }
        }

        /// <summary>
        /// The HTTP operation's output schema editor: "send test message" calls the local REST service
        /// through the raw test dialog, and the answer becomes the editor's sample.
        /// </summary>
        [Fact]
        public void SendTestMessageCapturesASampleFromTheService()
        {
            using (var test = new RuntimeTestStore())
            {
                test.Services.Store.AddCustomer("Ann", "Oslo");
                RuntimeTestStore.HttpOperationSettings settings = GetCustomers();
                // A copy of the settings with the resource path customers.xml. The operation form
                // is opened straight from its controller, without the settings editor.
                settings.ResourcePath = "customers.xml";
                HttpOperation operation = test.AddHttpConfiguration("Rest", settings).Operations.Single();
                string sample = null;
                using (var script = new UserScript()
                    .On<HTTPOperationForm>(f =>
                    {
                        FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "outputDataTab");
                        // Opens the raw test dialog from the output schema editor's
                        // send-test-message control, with the output tab shown first.
                        FormDriver.Find<SchemaEditor>(f, "OutputSchemaEditor").sendTestMessage.PerformClick();
                    })
                    .On<TestWebServiceConfigurationForm>(f =>
                    {
                        // test calls the service; closing the dialog returns to the operation
                        // form.
                        FormDriver.Click(f, "test");
                        f.Close();
                    })
                    .On<HTTPOperationForm>(f =>
                    {
                        // This handler's condition ties it to an output schema text without
                        // xs:schema, that is, once the sample has replaced the schema. It reads
                        // that text and cancels.
                        sample = FormDriver.Find<SchemaEditor>(f, "OutputSchemaEditor").XmlSchema;
                        FormDriver.Click(f, "cancel");
                    }, f => !FormDriver.Find<SchemaEditor>(f, "OutputSchemaEditor").XmlSchema.Contains("xs:schema")))
                {
                    new HTTPOperationController(new HTTPOperationBindingObject(operation), global::Lanrinex.Lanrinex.CurrentCoreVersion).Process();
                    Assert.Null(script.Failure);
                    Assert.True(script.Done, string.Join(", ", script.Seen));
                }
                // The captured sample is the service's answer, so it holds the stored customer.
                Assert.Contains("<Name>Ann</Name>", sample);
            }
        }

        /// <summary>New → import a configuration file under the name "imported1" → the import form's OK.</summary>
        private static UserScript ImportAsImported1(string file)
        {
            // A script opening: New, the lanrinex choice with the name imported1 and the file
            // path, then the import form's OK. Callers append whatever follows the import.
            return new UserScript()
                .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "newButton"))
                .On<NewConfigurationForm>(f =>
                {
                    FormDriver.Find<RadioButton>(f, "lanrinex").Checked = true;
                    FormDriver.Find<TextBox>(f, "configurationName").Text = "imported1";
                    FormDriver.Find<TextBox>(f, "lanrinexLocalFilePath").Text = file;
                    FormDriver.Click(f, "ok");
                })
                .On<ImportWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"));
        }

        /// <summary>
        /// New → ".lanrinex file" under a new name, then OK in the HTTP editor: the configuration keeps
        /// the name chosen on import, beside the one it was exported from.
        /// </summary>
        [Fact]
        public void ImportedConfigurationKeepsTheNameChosen()
        {
            using (var test = new RuntimeTestStore())
            {
                // The exported project is in the store as Rest and is also saved to rest.lanrinex
                // for the import.
                HttpWebService exported = test.AddHttpConfiguration("Rest", GetCustomers());
                string file = Path.Combine(test.Folder, "rest.lanrinex");
                exported.Project.Save(file);
                var stored = Edit(test, ImportAsImported1(file)
                    .On<HTTPWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Type(f, "descriptionValue", "imported");
                        FormDriver.Click(f, "ok");
                    })
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                // Both configurations are present: the imported one under imported1 and the
                // original Rest, unchanged.
                Assert.Equal(new[] { "imported1", "Rest" }, Names(stored));
            }
        }

        /// <summary>
        /// A service added to a multi-service configuration leaves the configuration's name alone.
        /// </summary>
        [Fact]
        public void MultiServiceConfigurationKeepsItsNameWhenAServiceIsAdded()
        {
            using (var test = new RuntimeTestStore())
            {
                HttpWebService rest = test.AddHttpConfiguration("Rest", GetCustomers());
                string file = Path.Combine(test.Folder, "rest.lanrinex");
                rest.Project.Save(file);
                // The saved Rest project is loaded into a new object, renamed Multi, marked
                // multiple and saved, so the store holds Rest and Multi.
                var multi = new Lanrinex.Lanrinex();
                multi.Load(file, true);
                multi.Name = "Multi";
                multi.IsMultiple = true;
                test.Save(multi);
                var stored = Edit(test, new UserScript()
                    .On<WebServiceConfigurationsForm>(f =>
                    {
                        ListBox list = FormDriver.Find<ListBox>(f, "configurations");
                        // Multi is selected by the list's display text rather than by position.
                        list.SelectedIndex = list.Items.Cast<object>().Select(list.GetItemText).ToList().IndexOf("Multi");
                        FormDriver.Click(f, "editButton");
                    })
                    .On<MultipleWebServiceConfigurationForm>(f => ClickOnTab(f, "webServices", "add"))
                    .On<NewConfigurationForm>(f =>
                    {
                        // Add on the multi form's webServices tab opens the new-configuration
                        // form; a no-definition service named Orders with a root under the local
                        // services is added.
                        FormDriver.Find<RadioButton>(f, "noDefinition").Checked = true;
                        FormDriver.Type(f, "configurationName", "Orders");
                        FormDriver.Click(f, "ok");
                    })
                    .On<HTTPWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "webServiceRootTab");
                        FormDriver.Type(f, "urlValue", test.Services.BaseUrl + "rest/");
                        f.ValidateChildren();
                        FormDriver.Click(f, "ok");
                    })
                    .On<MultipleWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                // Only Multi and Rest are listed: the added Orders neither renames Multi nor
                // becomes a configuration of its own.
                Assert.Equal(new[] { "Multi", "Rest" }, Names(stored));
            }
        }

        /// <summary>
        /// New → ".lanrinex file" of a service on OAuth 2.0: the authorisation panel gets a token from
        /// the local provider with the client-credentials grant and keeps it as a global, and OK in the
        /// HTTP editor saves the configuration.
        /// </summary>
        [Fact]
        public void ImportedOAuth2ServiceIsAuthorisedAndSaved()
        {
            using (var test = new RuntimeTestStore())
            {
                HttpWebService exported = test.AddHttpConfiguration("Rest", GetCustomers());
                exported.Url.Value = test.Services.BaseUrl + "bearer/rest/";
                // The exported service uses OAuth 2.0 with client, client-secret in ConsumerKey
                // and the token endpoint. RestAccessToken and RestRefreshToken name where the
                // tokens are kept.
                exported.AuthMode = HttpWebService.HttpAuthModeEnum.OAuth2;
                exported.Authentication.Username.Value = "client";
                exported.Authentication.ConsumerKey.Value = "client-secret";
                exported.Authentication.ExchangeEndpointURL.Value = test.Services.BaseUrl + "oauth2/token";
                exported.Authentication.AccessToken.Value = "RestAccessToken";
                exported.Authentication.TokenSecret.Value = "RestRefreshToken";
                string file = Path.Combine(test.Folder, "rest.lanrinex");
                exported.Project.Save(file);
                var stored = Edit(test, ImportAsImported1(file)
                    .On<Tool.Controls.OAuth2.OAuth2Container>(f =>
                    {
                        // The third entry of each list is chosen before Authorise, and the message
                        // box that follows is answered OK.
                        FormDriver.Find<ComboBox>(f, "cmbRedirectionMethod").SelectedIndex = 2;
                        FormDriver.Find<ComboBox>(f, "cmbGrantType").SelectedIndex = 2;
                        FormDriver.Click(f, "btnAuthorise");
                    })
                    .OnMessageBox(DialogResult.OK)
                    .On<HTTPWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                Assert.Equal(new[] { "imported1", "Rest" }, Names(stored));
                // The token is read from the global entry reopened from the folder, under the name
                // the service holds.
                Assert.False(string.IsNullOrEmpty((string)Runner.OpenGlobal(test.Folder).GetField("RestAccessToken")));
            }
        }
    
        /// <summary>Types into a cell of a grid (-1: the new row), after showing its tab as the user does.</summary>
        private static void TypeCell(DataGridView grid, int row, int column, string text)
        {
            // Selects every tab page enclosing the grid, from the innermost outwards, before the
            // cell is touched.
            for (Control c = grid.Parent; c != null; c = c.Parent)
            {
                if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            }
            // A negative row means the new row. Editing it and ending the edit commits a new row,
            // while a row index edits that existing row.
            grid.CurrentCell = grid.Rows[row < 0 ? grid.NewRowIndex : row].Cells[column];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }

        /// <summary>What the authentication tab shows: the chosen mode, the filled boxes and the certificate.</summary>
        private static IEnumerable<string> ShownAuthentication(Control control)
        {
            // Only visible controls are looked at, and children are reached through visible
            // parents only. A control's own entry comes before its children's entries, depth first
            // in Controls order.
            foreach (Control c in control.Controls.Cast<Control>().Where(c => c.Visible))
            {
                // && binds tighter than ||, so this matches either a checked radio button whose
                // parent is authenticationDetails, or a text box or combo box with text.
                if ((c is RadioButton && ((RadioButton)c).Checked && c.Parent.Name == "authenticationDetails") || (c is TextBox || c is ComboBox) && c.Text.Length > 0)
                {
                    // Radio buttons give only their name, and boxes give name=text, for example
                    // usernameValue=ann.
                    yield return c.Name + (c is RadioButton ? "" : "=" + c.Text);
                }
                else if (c.Name == "lblCertificateDetails")
                {
                    // The certificate label gives only its text.
                    yield return c.Text;
                }
                foreach (string shown in ShownAuthentication(c))
                {
                    yield return shown;
                }
            }
        }

        /// <summary>
        /// Authentication on an https root: basic, Windows with logon credentials, OAuth 1.0 and a client
        /// certificate (imported, then removed) are each chosen in one edit, saved on OK and shown again in the next.
        /// </summary>
        [Fact]
        public void EachAuthenticationModeIsSavedAndShownAgain()
        {
            using (var test = new RuntimeTestStore())
            {
                HttpWebService service = test.AddHttpConfiguration("Rest", GetCustomers());
                // https on the loopback address at the services' port, saved before the first
                // edit.
                service.Url.Value = "https://127.0.0.1:" + test.Services.Port + "/rest/";
                test.Save(service.Project);
                // A 24-byte key, Base64-encoded, is put in the test registry under
                // CertificateEncryptionKey before any certificate is imported.
                TestRegistry.SetParameter("CertificateEncryptionKey", System.Convert.ToBase64String(Enumerable.Range(1, 24).Select(i => (byte)i).ToArray()));
                // valid.pfx is found under Solvelio/Data beside the test assembly, whose CodeBase
                // is turned into a local path.
                string pfx = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(HttpConfigurationTests).Assembly.CodeBase).LocalPath), "Solvelio", "Data", "valid.pfx");
                // Filled by each edit before it acts, so entry n shows the state that edit n-1
                // saved.
                var shown = new List<string>();
                // One edit: what the tab shows is kept, then what is done on it, the dialogs that opens, and OK.
                void EditAuthentication(System.Action<HTTPWebServiceConfigurationForm> act, System.Func<UserScript, UserScript> then)
                {
                    // The handlers that then adds, for the dialogs act opens, come after this
                    // first handler and before the HTTP form's OK and the list's OK.
                    Edit(test, then(new UserScript().EditFirstConfiguration().On<HTTPWebServiceConfigurationForm>(f =>
                        {
                            FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "authenticationTab");
                            shown.Add(string.Join(";", ShownAuthentication(FormDriver.Find<TabPage>(f, "authenticationTab"))));
                            act(f);
                        }))
                        .On<HTTPWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                        .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")));
                }
                EditAuthentication(f =>
                {
                    // Basic authentication with user ann and password pw.
                    FormDriver.Find<RadioButton>(f, "basicDigestAuthenticationRadio").Checked = true;
                    FormDriver.Type(f, "usernameValue", "ann");
                    FormDriver.Type(f, "passwordValue", "pw");
                }, then => then);
                EditAuthentication(f =>
                {
                    // Windows authentication with logon specified; user and domain are typed in
                    // the details control, found by its own name.
                    FormDriver.Find<RadioButton>(f, "windowsAuthenticationRadio").Checked = true;
                    FormDriver.Find<RadioButton>(f, "specifyLogon").Checked = true;
                    Control details = FormDriver.Find<WindowsAuthenticationDetails>(f, "windowsAuthenticationDetails1");
                    FormDriver.Type(details, "usernameValue", "bob");
                    FormDriver.Type(details, "domainValue", "corp");
                }, then => then);
                EditAuthentication(f =>
                {
                    // OAuth 1.0 with consumer key, shared secret and the HMAC-SHA1 signature
                    // method.
                    FormDriver.Find<RadioButton>(f, "openAuthenticationRadio").Checked = true;
                    FormDriver.Type(f, "consumerKeyValue", "key");
                    FormDriver.Type(f, "sharedSecretValue", "secret");
                    FormDriver.Find<ComboBox>(f, "signatureMethodValue").SelectedItem = "HMAC-SHA1";
                }, then => then);
                EditAuthentication(f =>
                {
                    // Import opens the location form, which takes the pfx path, and then the
                    // credentials form, which takes its password.
                    FormDriver.Find<RadioButton>(f, "x509AuthenticationRadioButton").Checked = true;
                    FormDriver.Click(f, "btnImportCertificate");
                }, then => then
                    .On<CertificateLocationForm>(l =>
                    {
                        FormDriver.Type(l, "certificateFile", pfx);
                        FormDriver.Click(l, "okButton");
                    })
                    .On<CertificateCredentialsForm>(c =>
                    {
                        FormDriver.Type(c, "passwordTextBox", "test");
                        FormDriver.Click(c, "okButton");
                    }));
                // Only looked at, the configuration with its certificate is left with Cancel without a question.
                Edit(test, new UserScript().EditFirstConfiguration().On<HTTPWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Find<TabControl>(f, "tabs").SelectedTab = FormDriver.Find<TabPage>(f, "authenticationTab");
                        FormDriver.Click(f, "cancel");
                    })
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "cancel")));
                // Removing the certificate asks a question, answered Yes.
                EditAuthentication(f => FormDriver.Click(f, "btnRemoveCertificate"), then => then.OnMessageBox(DialogResult.Yes));
                // Changes nothing and only records the state the removal left.
                EditAuthentication(f => { }, then => then);

                // Six entries for the six edits. The first shows the initial not-required choice,
                // and the Windows entry still shows passwordValue=pw from the basic edit. The
                // OAuth entry lists the secret before the key, the order the walk meets them, and
                // the last two show the certificate label after import and after removal.
                Assert.Equal(new[]
                {
                    "notRequiredRadio",
                    "basicDigestAuthenticationRadio;usernameValue=ann;passwordValue=pw",
                    "windowsAuthenticationRadio;usernameValue=bob;passwordValue=pw;domainValue=corp",
                    "openAuthenticationRadio;sharedSecretValue=secret;consumerKeyValue=key;signatureMethodValue=HMAC-SHA1",
                    "x509AuthenticationRadioButton;" + Language.Text(LanguageConstants.CERTIFICATE_IMPORTED),
                    "x509AuthenticationRadioButton;" + Language.Text(LanguageConstants.NO_CERTIFICATE_IMPORTED)
                }, shown.ToArray());
            }
        }
    }
}
