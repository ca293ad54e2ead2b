/*
 * Drives a step's editor end to end against a global store entry holding one project, Shop. Shop
 * has a REST service whose GET operation ListOrders takes a customer parameter and returns Orders.
 * The constructor builds that project and saves it to the global entry. Each test then either
 * opens the editor through the tool's ToolConfig, made by reflection, or drives the Controller
 * directly. The step entry is then read back through StepConfiguration, as the runtime reads it.
 * The tests cover a complete save, refusals on an incomplete step, the order of CheckValid's
 * refusals, and the error schema after the operation changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Allador.Utils;
using Lanrinex;
using TIAPI.StrongTypes;
using Tool.Classes;
using Tool.Enums;
using Xunit;
using Project = Lanrinex.Lanrinex;

namespace Tool.Tests.StepEditor
{
    /// <summary>
    /// The step editor, driven as the designer drives it: ToolConfig.ShowStepEditor, the
    /// form's controls, OK, then the host saves the entry and calls NotifyEntrySaved.
    /// </summary>
    public class StepEditorTests
    {
        /// <summary>
        /// The output schema of ListOrders, in namespace urn:shop; the first test looks for this
        /// namespace among the saved output schemas.
        /// </summary>
        private const string OrdersSchema =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:shop' elementFormDefault='qualified'>" +
            "<xs:element name='Orders'><xs:complexType><xs:sequence>" +
            "<xs:element name='Order' type='xs:string' maxOccurs='unbounded'/>" +
            "</xs:sequence></xs:complexType></xs:element></xs:schema>";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own global and step
        /// entries.
        /// </summary>
        private readonly Dialogs.TreeStoreEntry _global = new Dialogs.TreeStoreEntry();
        private readonly Dialogs.TreeStoreEntry _step = new Dialogs.TreeStoreEntry();
        private readonly Project _project;
        private readonly HttpOperation _listOrders;
        /// <summary>
        /// The recordset the host offers as input, with two typed columns, Id and City.
        /// </summary>
        private readonly RecordsetInput _customers = new RecordsetInput("Customers",
            new ColumnDescriptor { ColumnName = "Id", DataType = ColumnDataType.Int },
            new ColumnDescriptor { ColumnName = "City", DataType = ColumnDataType.Text });

        /// <summary>The global entry holds one configuration: an HTTP service with a GET operation.</summary>
        public StepEditorTests()
        {
            _project = new Project { Name = "Shop" };
            // Objects are created through the project with their parent's GUID, then added to
            // their collections by hand.
            HttpWebService http = _project.CreateHttpWebService(_project.GUID);
            http.Name = "Rest";
            _project.WebServices.Add(http);
            _listOrders = _project.CreateHttpOperation(http, http.GUID);
            _listOrders.Name = "ListOrders";
            // The {customer} placeholder in the path has the same name as the input parameter
            // added below.
            _listOrders.Request.ResourcePath = "/orders?customer={customer}";
            Parameter customer = _project.CreateParameter(Guid.Empty);
            customer.Name = "customer";
            _listOrders.Request.InputParameters.Add(customer);
            _listOrders.Request.Type = HttpOperation.HttpOperationType.GET;
            // The output and error schemas set here are the ones the first test finds in the saved
            // step.
            _listOrders.Response.IsDataExposed = true;
            _listOrders.Response.OutputSchemaSet.Add(OrdersSchema);
            _listOrders.Response.ErrorSchema = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Fault' type='xs:string'/></xs:schema>";
            http.Operations.Add(_listOrders);

            // The save must succeed, or no test in the class can run.
            new ConfigurationCollection(_global).LoadConfigFromStore();
            Assert.True(ConfigurationCollection.SaveLanrinexToStoreOrErrorMessage(_project));
        }

        private IToolConfig CreateToolConfig()
        {
            // ToolConfig is looked up by its full name, and passing true to Activator lets it use
            // a non-public constructor.
            Type type = typeof(Classes.Controller).Assembly.GetType("Tool.ToolConfig");
            var config = (IToolConfig)Activator.CreateInstance(type, true);
            // Gives the config the step and global entries it reads and writes.
            config.SetStoreEntries(_step, _global);
            return config;
        }

        private Tool.Interfaces.IGlobalConfiguration LoadGlobal()
        {
            Type type = typeof(Classes.Controller).Assembly.GetType("Tool.Classes.GlobalConfiguration");
            // Built by reflection on the global entry, which holds the saved configurations.
            return (Tool.Interfaces.IGlobalConfiguration)Activator.CreateInstance(type, _global);
        }

        private Form ShowEditor(IToolConfig config, bool newStep)
        {
            // The form comes back as a window handle through the ref parameter. The call returns
            // while the editor is open, so the form is driven afterwards.
            IntPtr handle = IntPtr.Zero;
            config.ShowStepEditor(null, newStep, new ToolUtilities(), new Mappables(_customers), new ToolMemoryConfig(), ref handle);
            return (Form)Control.FromHandle(handle);
        }

        [Fact]
        public void OkSavesTheStepFieldsTheRuntimeReads()
        {
            IToolConfig config = CreateToolConfig();
            Form form = ShowEditor(config, true);
            try
            {
                Dialogs.FormDriver.Find<TextBox>(form, "stepName").Text = "Orders per customer";
                EditorDriver.Choose(form, "configuration", "Shop");
                EditorDriver.Choose(form, "operation", "ListOrders");
                EditorDriver.Choose(form, "stepInput", "Customers");
                // Each fail option is offered once.
                Assert.Equal(2, Dialogs.FormDriver.Find<ComboBox>(form, "stepFailOption").Items.Count);
                Assert.Equal(2, Dialogs.FormDriver.Find<ComboBox>(form, "taskFailOption").Items.Count);
                // Options are matched by the enum value's name, as the combo lists them.
                EditorDriver.Choose(form, "stepFailOption", StepFailOptions.StepContinueOnError.ToString());
                EditorDriver.Choose(form, "taskFailOption", TaskFailOptions.TaskContinueOnError.ToString());

                // A complete step closes with OK, shows no message box and leaves the form
                // disposed.
                Assert.Empty(EditorDriver.ClickAnsweringMessageBoxes(form, "ok", DialogResult.OK));
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.True(form.IsDisposed);
            }
            finally
            {
                // Disposing an already disposed form does nothing more. If an assertion failed
                // first, this still removes the form.
                form.Dispose();
            }
            // The host saves the entry when the editor closed with OK, then tells the tool.
            _step.SaveEntry();
            config.NotifyEntrySaved(_step);

            // StepConfiguration reads the step entry as the runtime reads it.
            var saved = new StepConfiguration(_step, new LanguageProvider());
            Assert.Equal("Orders per customer", _step.Name);
            // The configuration is stored by the project's GUID, and the operation by its own
            // GUID.
            Assert.Equal(_project.GUID, saved.WebServiceID);
            Assert.Equal(_listOrders.GUID, saved.OperationID);
            Assert.Equal(InputSourceType.Recordset, saved.InputType);
            // The input is the very object that Mappables offered, not a copy.
            Assert.Same(_customers, saved.InputData);
            Assert.Equal(StepFailOptions.StepContinueOnError, saved.StepFailOption);
            Assert.Equal(TaskFailOptions.TaskContinueOnError, saved.TaskFailOption);
            // The mapping goes from the recordset's rows to the operation's input.
            string dtl = saved.DtlConfig.Value;
            Assert.Contains("name=\"RecordSource\"", dtl);
            Assert.Contains("name=\"WebService\"", dtl);
            // The editor's mapping control compiled the destination set to show it; the saved mapping
            // reads back as the runtime reads it (each parameter's id once).
            Assert.NotEmpty(Tool.Helpers.DtlHelper.ReadTransformation(saved.DtlConfig).DestinationElement.SchemaSet.Schemas());
            Assert.Contains(saved.OutputSchemaSet.Schemas().Cast<System.Xml.Schema.XmlSchema>(), s => s.TargetNamespace == "urn:shop");
            Assert.NotEqual(0, saved.ErrorSchemaSet.Count);

            // Opened again and saved with OK unchanged, the step still reads back as the runtime reads it.
            form = ShowEditor(config, false);
            // Any question that comes up is answered Yes, and the captions seen are not checked.
            EditorDriver.ClickAnsweringMessageBoxes(form, "ok", DialogResult.Yes);
            form.Dispose();
            _step.SaveEntry();
            config.NotifyEntrySaved(_step);
            // Compile throws if the destination schemas read back are not valid together, which
            // fails the test.
            Tool.Helpers.DtlHelper.ReadTransformation(new StepConfiguration(_step, new LanguageProvider()).DtlConfig).DestinationElement.SchemaSet.Compile();
        }

        [Fact]
        public void OkOnAnIncompleteStepShowsTheReasonAndSavesNothing()
        {
            IToolConfig config = CreateToolConfig();
            Form form = ShowEditor(config, true);
            try
            {
                Dialogs.FormDriver.Find<TextBox>(form, "stepName").Text = "Orders per customer";
                EditorDriver.Choose(form, "configuration", "Shop");

                // No operation chosen: refused, and the editor stays open.
                Assert.Single(EditorDriver.ClickAnsweringMessageBoxes(form, "ok", DialogResult.OK));
                Assert.False(form.IsDisposed);
                Assert.NotEqual(DialogResult.OK, form.DialogResult);

                // With the operation but no input, nothing feeds the operation's input: the
                // warning is answered No, and nothing is saved.
                EditorDriver.Choose(form, "operation", "ListOrders");
                Assert.Single(EditorDriver.ClickAnsweringMessageBoxes(form, "ok", DialogResult.No));
                Assert.False(form.IsDisposed);
            }
            finally
            {
                form.Dispose();
            }
            // Neither operation field reached the step entry, as no save happened.
            Assert.False(_step.HasField("WebServiceID"));
            Assert.False(_step.HasField("Operation"));
        }

        /// <summary>
        /// CheckValid's order of refusals, for a step loaded from the store as the editor loads it.
        /// </summary>
        [Fact]
        public void CheckValidRefusesUntilTheStepIsComplete()
        {
            // The controller works on this state without a form, and a DtlControl is given to the
            // state before Load.
            var state = new StepConfigurationData();
            state.DtlConfiguration = new Dtl.Config.Ui.Controls.DtlControl();
            var lang = new LanguageProvider();
            var controller = new Classes.Controller(state, lang, null);
            // Loads the empty step entry, the saved global configuration and the recordset the
            // host offers.
            controller.Load(new StepConfiguration(_step, lang), LoadGlobal(), new Mappables(_customers));

            // Refusals come one at a time in a fixed order: step name, configuration, operation,
            // then mapping. Fixing each one moves the check on to the next.
            Assert.Equal("<Invalid step name>", controller.CheckValid().FailReason);

            controller.Name = "Orders per customer";
            Assert.Equal("<Invalid configuration>", controller.CheckValid().FailReason);

            controller.ConfigurationName = "Shop";
            Assert.Equal("<Invalid operation>", controller.CheckValid().FailReason);

            // With the operation chosen but no input, the check only warns and asks to proceed.
            controller.SetOperationID(_listOrders.GUID, true);
            Classes.ValidationResult unfed = controller.CheckValid();
            Assert.True(unfed.IsWarning);
            Assert.Equal("<Not all required nodes are mapped. Proceed?>", unfed.FailReason);

            // Once the input is set, the step passes with no warning.
            controller.SetInputData(_customers, true);
            Classes.ValidationResult complete = controller.CheckValid();
            Assert.True(complete.IsValid);
            Assert.False(complete.IsWarning);
        }

        /// <summary>Saved, then saved again on another operation, the step keeps that operation's error schema.</summary>
        [Fact]
        public void SavingOnAnotherOperationSavesItsErrorSchema()
        {
            // A second operation on the same service, with no schemas set here. It is saved to the
            // global entry before the controller loads it.
            HttpOperation listInvoices = _project.CreateHttpOperation(_listOrders.ParentWebService, _listOrders.ParentWebService.GUID);
            listInvoices.Name = "ListInvoices";
            listInvoices.Request.Type = HttpOperation.HttpOperationType.GET;
            _listOrders.ParentWebService.Operations.Add(listInvoices);
            Assert.True(ConfigurationCollection.SaveLanrinexToStoreOrErrorMessage(_project));
            var state = new StepConfigurationData();
            state.DtlConfiguration = new Dtl.Config.Ui.Controls.DtlControl();
            var lang = new LanguageProvider();
            var controller = new Classes.Controller(state, lang, null);
            controller.Load(new StepConfiguration(_step, lang), LoadGlobal(), new Mappables(_customers));
            controller.Name = "Orders per customer";
            controller.ConfigurationName = "Shop";
            controller.SetOperationID(_listOrders.GUID, true);
            controller.SetInputData(_customers, true);
            // The first save uses ListOrders.
            controller.Save();

            // Changing the operation and saving again must replace the saved error schema with the
            // one for ListInvoices.
            controller.SetOperationID(listInvoices.GUID, true);
            controller.Save();

            var schema = new System.Text.StringBuilder();
            // Writes each saved error schema into one text, where the operation's name is then
            // looked for.
            foreach (System.Xml.Schema.XmlSchema saved in new StepConfiguration(_step, lang).ErrorSchemaSet.Schemas())
            {
                saved.Write(new System.IO.StringWriter(schema));
            }
            Assert.Contains("\"ListInvoices\"", schema.ToString());
        }
    }
}
