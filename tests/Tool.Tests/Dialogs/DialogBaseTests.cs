/*
 * Drives the configuration editors through UserScript, which acts on each window in queued order
 * while the controller's Process call runs its dialogs, and then checks what reached the store.
 * The first test leaves the name empty, expects a message box after OK and then cancels, so
 * nothing is stored. The second applies one description, changes it again, cancels and answers No,
 * and expects the applied text to remain. Each test asserts that Failure stayed null (an exception
 * or the 60-second wait running out) and that every queued step was used, with Seen naming the
 * windows met.
 */
using System.Linq;
using System.Windows.Forms;
using Host;
using Lanrinex;
using Tool.NewConfiguration;
using Tool.Tests.Runtime;
using Tool.WebServiceConfigurations;
using Tool.WSDLConfiguration;
using Xunit;

namespace Tool.Tests.Dialogs
{
    /// <summary>
    /// The rules of the dialog bases, through the editors that rest on them: OK refused with the
    /// validation errors shown, Apply keeping the changes, and Cancel after changes asking first.
    /// </summary>
    public class DialogBaseTests
    {
        [Fact]
        public void OkWithAValidationErrorShowsItAndKeepsTheDialogOpen()
        {
            // An in-memory entry stands in for the global store; its SaveEntry only counts calls.
            var store = new TreeStoreEntry();
            using (var script = new UserScript()
                .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "newButton"))
                .On<NewConfigurationForm>(f =>
                {
                    FormDriver.Find<RadioButton>(f, "wsdlRemote").Checked = true;
                    FormDriver.Type(f, "configurationName", "");
                    FormDriver.Click(f, "ok");
                })
                .OnMessageBox(DialogResult.OK)
                .On<NewConfigurationForm>(f => FormDriver.Click(f, "cancel"))
                .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")))
            {
                // If a window the script does not expect stays on top, the 60-second limit sets
                // Failure and closes the open forms, so Process still returns.
                new WebServiceConfigurationsController(new WebServiceConfigurationsBindingObject(store), new StepAccessor()).Process();
                Assert.Null(script.Failure);
                // Seen is the assertion message, so a failed run shows how far the script got.
                Assert.True(script.Done, string.Join(", ", script.Seen));
            }
            // A new binding object over the same entry reads back what was stored; the cancelled
            // new configuration must have left nothing.
            Assert.Empty(new WebServiceConfigurationsBindingObject(store).Configurations.Current);
        }

        [Fact]
        public void ApplyKeepsTheChangesAndCancelAfterMoreChangesAsksBeforeDroppingThem()
        {
            using (var test = new RuntimeTestStore())
            {
                test.AddSoapConfiguration("Customers");
                StoreEntry global = Runner.OpenGlobal(test.Folder);
                using (var script = new UserScript()
                    .EditFirstConfiguration()
                    .On<WSDLWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Type(f, "descriptionEdit", "applied");
                        // Apply leaves the same form open, so the next step matches it again once
                        // this action has ended.
                        FormDriver.Click(f, "apply");
                    })
                    .On<WSDLWebServiceConfigurationForm>(f =>
                    {
                        FormDriver.Type(f, "descriptionEdit", "dropped");
                        // Cancel after the second change brings up a message box; answering No
                        // must drop only "dropped" and keep "applied".
                        FormDriver.Click(f, "cancel");
                    })
                    .OnMessageBox(DialogResult.No)
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "ok")))
                {
                    new WebServiceConfigurationsController(new WebServiceConfigurationsBindingObject(global), new StepAccessor()).Process();
                    Assert.Null(script.Failure);
                    Assert.True(script.Done, string.Join(", ", script.Seen));
                }
                // Reading through a new binding object checks what the dialogs wrote to the global
                // entry, not what a form still holds.
                var project = new WebServiceConfigurationsBindingObject(global).Configurations.Current.Single().Project;
                Assert.Equal("applied", project.WebServices.Single().Description);
            }
        }
    }
}
