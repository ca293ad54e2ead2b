using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Windows.Forms;
using Host;
using Lanrinex;
using solvelio;
using TIAPI.StrongTypes;
using Tool.Controls;
using Tool.Tests.Runtime;
using Tool.Tests.Solvelio;
using Tool.WebServiceConfigurations;
using Tool.WSDLConfiguration;
using Tool.WSDLOperationConfiguration;
using OperationForm = Tool.WSDLOperationConfiguration.WSDLOperationConfiguration;
using Xunit;

namespace Tool.Tests.Dialogs
{
    /// <summary>A WSDL configuration edited from the global settings editor, as the user does it.</summary>
    public class WsdlConfigurationTests
    {
        /// <summary>Types a header's name and value into a row of the operation's grid (-1: the new row), as the user does.</summary>
        private static void TypeHeader(OperationForm form, int row, string name, string value)
        {
            DataGridView grid = FormDriver.Find<DataGridView>(form, "requestHTTPHeaders");
            for (Control c = grid.Parent; c != null; c = c.Parent)
            {
                if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            }
            int index = row < 0 ? grid.NewRowIndex : row;
            foreach (var cell in new[] { Tuple.Create(0, name), Tuple.Create(2, value) }.Where(c => c.Item2 != null))
            {
                grid.CurrentCell = grid.Rows[index].Cells[cell.Item1];
                grid.BeginEdit(true);
                grid.EditingControl.Text = cell.Item2;
                grid.EndEdit();
            }
        }

        /// <summary>
        /// A WSDL operation's request HTTP headers: a header without a name is refused on OK; two headers
        /// are saved with the configuration and sent with each call of a step.
        /// </summary>
        [Fact]
        public void OperationHttpHeadersAreSavedAndSentAtRunTime()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = store.AddSoapConfiguration("Customers");
                WsdlOperation add = service.Operations.Single(o => o.Name == "AddCustomer");
                store.AddStep("add", "Customers", add, "customers", add.InputMessageSchema.Value,
                    StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
                StoreEntry global = Runner.OpenGlobal(store.Folder);
                using (var script = new UserScript()
                    .EditFirstConfiguration()
                    .On<WSDLWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Find<TabControl>(f, "WSDLConfigtabctrl").SelectedIndex = 2;
                        DataGridView operations = FormDriver.Find<DataGridView>(f, "singleOperations");
                        operations.CurrentCell = operations.Rows[service.Operations.IndexOf(add)].Cells[0];
                        FormDriver.Click(f, "editSingle");
                    })
                    .On<OperationForm>(f =>
                    {
                        TypeHeader(f, -1, null, "nameless");
                        FormDriver.Click(f, "ok");
                    })
                    .OnMessageBox(DialogResult.OK)
                    .On<OperationForm>(f =>
                    {
                        TypeHeader(f, 0, "X-Trace", null);
                        TypeHeader(f, -1, "X-Client", "tests");
                        FormDriver.Click(f, "ok");
                    })
                    .On<WSDLWebServiceConfigurationForm>(f =>
                    {
                        // Only looked at, the endpoint keeps the operations (and their headers) as they are.
                        FormDriver.Find<TabControl>(f, "WSDLConfigtabctrl").SelectedIndex = 1;
                        FormDriver.Click(f, "ok");
                    })
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")))
                {
                    // On OK the host saves the global entry; the step below reads the configuration from it.
                    Assert.True(new WebServiceConfigurationsController(new WebServiceConfigurationsBindingObject(global), new StepAccessor()).Process());
                    global.SaveEntry();
                    Assert.Null(script.Failure);
                    Assert.True(script.Done, string.Join(", ", script.Seen));
                }

                var received = new List<string>();
                store.Services.Served += call => received.Add(call.Header("X-Trace") + " " + call.Header("X-Client"));
                string printed;
                int exitCode = store.Run("add", store.Input("one",
                    "<Customers xmlns=\"http://www.allador-software.com/WebSvcCon\"><AddCustomer><name>Ann</name><city>Oslo</city></AddCustomer></Customers>"), out printed);

                Assert.True(exitCode == 0, printed);
                Assert.Equal(new[] { "nameless tests" }, received.ToArray());
            }
        }

        /// <summary>
        /// Edits the configuration from the global settings editor: imports the PFX on the authentication tab
        /// with the passwords given, each but the last refused with a message, then a message when storing is
        /// refused; the control shows whether the certificate is kept and can be left (validated), and OK.
        /// </summary>
        private static void ImportCertificate(string folder, string pfx, bool refused, params string[] passwords)
        {
            StoreEntry global = Runner.OpenGlobal(folder);
            var script = new UserScript()
                .EditFirstConfiguration()
                .On<WSDLWebServiceConfigurationForm>(f =>
                {
                    FormDriver.Find<TabControl>(f, "WSDLConfigtabctrl").SelectedIndex = 5;
                    RadioButton x509 = FormDriver.Find<RadioButton>(f, "x509AuthenticationBox");
                    Assert.True(x509.Enabled);
                    x509.Checked = true;
                    FormDriver.Click(f, "btnImportCertificate");
                })
                .On<CertificateLocationForm>(f =>
                {
                    FormDriver.Type(f, "certificateFile", pfx);
                    FormDriver.Click(f, "okButton");
                });
            foreach (string password in passwords)
            {
                script.On<CertificateCredentialsForm>(f =>
                {
                    FormDriver.Type(f, "passwordTextBox", password);
                    FormDriver.Click(f, "okButton");
                });
                if (password != passwords.Last() || refused)
                {
                    script.OnMessageBox(DialogResult.OK);
                }
            }
            string shown = null;
            bool left = false;
            using (script.On<WSDLWebServiceConfigurationForm>(f =>
                {
                    shown = FormDriver.Find<Label>(f, "lblCertificateDetails").Text;
                    left = f.ValidateChildren(ValidationConstraints.None);
                    FormDriver.Click(f, "ok");
                })
                .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")))
            {
                Assert.True(new WebServiceConfigurationsController(new WebServiceConfigurationsBindingObject(global), new StepAccessor()).Process());
                global.SaveEntry();
                Assert.Null(script.Failure);
                Assert.True(script.Done, string.Join(", ", script.Seen));
            }
            Assert.Equal(Language.Text(refused ? LanguageConstants.NO_CERTIFICATE_IMPORTED : LanguageConstants.CERTIFICATE_IMPORTED), shown);
            Assert.True(left);
        }

        /// <summary>
        /// A client certificate for an https address: a PFX is imported through the location and password
        /// forms, a wrong password refused with a message. Without the CertificateEncryptionKey setting it
        /// is refused with a message and not kept; with it, it is kept encrypted in the configuration.
        /// </summary>
        [Fact]
        public void ClientCertificateIsKeptEncryptedOnlyWithTheKeySetting()
        {
            using (var store = new RuntimeTestStore())
            {
                WsdlWebService service = store.AddSoapConfiguration("Customers");
                service.OverrideWebServiceUrl = true;
                service.OverriddenWebServiceUrl.Value = "https://127.0.0.1:" + store.Services.Port + "/soap/customers";
                store.Save(service.Project);
                string pfx = Path.Combine(Path.GetDirectoryName(new Uri(typeof(WsdlConfigurationTests).Assembly.CodeBase).LocalPath), "Solvelio", "Data", "valid.pfx");

                TestRegistry.SetParameter("CertificateEncryptionKey", null);
                ImportCertificate(store.Folder, pfx, true, "wrong", "test");
                Func<WsdlWebService> kept = () => (WsdlWebService)new WebServiceConfigurationsBindingObject(Runner.OpenGlobal(store.Folder)).Configurations.Current.Single().Project.WebServices.Single();
                Assert.True(string.IsNullOrEmpty(kept().X509Certificate.Value));

                TestRegistry.SetParameter("CertificateEncryptionKey", Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 }));
                ImportCertificate(store.Folder, pfx, false, "test");
                Assert.Equal(WsdlWebService.WsdlAuthModeEnum.X509Certificate, kept().AuthMode);
                Assert.Equal(new X509Certificate2(pfx, "test").Thumbprint, CertificateHelper.DeserializeCertificate(kept().X509Certificate.Value).Thumbprint);

                // Only looked at, the configuration is left with Cancel without a question.
                using (var script = new UserScript()
                    .EditFirstConfiguration()
                    .On<WSDLWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Find<TabControl>(f, "WSDLConfigtabctrl").SelectedIndex = 5;
                        FormDriver.Click(f, "cancel");
                    })
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "cancel")))
                {
                    new WebServiceConfigurationsController(new WebServiceConfigurationsBindingObject(Runner.OpenGlobal(store.Folder)), new StepAccessor()).Process();
                    Assert.Null(script.Failure);
                    Assert.True(script.Done, string.Join(", ", script.Seen));
                }
            }
        }
    }
}
