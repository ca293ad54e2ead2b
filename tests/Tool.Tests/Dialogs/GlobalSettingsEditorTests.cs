/*
 * Drives the global settings editor through two scripted sessions on one in-memory store and step
 * accessor, against a local SOAP service started on a free port. The first session creates a
 * configuration from a WSDL URL, types a request header on the WSDL form and reads the list back
 * before OK. The second session tries Remove while a step refers to the configuration, then clears
 * the steps and removes it. Between and after the sessions, fresh binding objects over the same
 * store show what was actually saved.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Tool.NewConfiguration;
using Tool.WebServiceConfigurations;
using Tool.WSDLConfiguration;
using WebServices;
using Xunit;

namespace Tool.Tests.Dialogs
{
    /// <summary>
    /// The global settings editor, driven as the designer opens it (ToolGlobal.ShowGlobalSettingsEditor)
    /// and as the user clicks through it.
    /// </summary>
    public class GlobalSettingsEditorTests
    {
        /// <summary>
        /// New with the local SOAP service's WSDL URL goes through the wizard and the WSDL form, where
        /// a request header is typed into the grid's new row; OK saves them, and the new configuration
        /// is listed and selected. Opened again, the editor lists the configuration; Remove is refused
        /// while a step uses it and removes it otherwise.
        /// </summary>
        [Fact]
        public void NewFromWsdlUrlIsSavedListedAndRemovedOnlyWhenNoStepUsesIt()
        {
            // The store and the step accessor live across both editor sessions. The second session
            // edits what the first saved, and Remove sees the step added between them.
            var store = new TreeStoreEntry();
            var steps = new StepAccessor();
            using (LocalServices services = LocalServices.StartOnFreePort())
            {
                // If the list handler never runs, these keep their -1 or false values, so the
                // asserts after the session fail instead of passing on defaults.
                int listed = -1;
                int selected = -1;
                bool canEdit = false;
                bool saved;
                using (var script = new UserScript()
                    .On<WebServiceConfigurationsForm>(f => FormDriver.Click(f, "newButton"))
                    .On<NewConfigurationForm>(f =>
                    {
                        // The remote-WSDL choice, with a name and the SOAP service URL with ?wsdl
                        // appended as the WSDL address.
                        FormDriver.Find<RadioButton>(f, "wsdlRemote").Checked = true;
                        FormDriver.Type(f, "configurationName", "Customers");
                        FormDriver.Type(f, "wsdlUrlPath", services.Soap.Url + "?wsdl");
                        FormDriver.Click(f, "ok");
                    })
                    .On<WSDLWebServiceConfigurationForm>(f =>
                    {
                        // A request header typed into the grid's new row, as the user adds one.
                        DataGridView headers = FormDriver.Find<DataGridView>(f, "headerGrid");
                        // Selects every tab page enclosing the grid, walking up from its parent,
                        // so the header grid is on the shown tab before its cell is edited.
                        for (Control c = headers.Parent; c != null; c = c.Parent)
                        {
                            if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
                        }
                        // Editing the grid's new row and ending the edit commits a real row, which
                        // is how the one header X-Region gets into the service.
                        headers.CurrentCell = headers.Rows[headers.NewRowIndex].Cells[0];
                        headers.BeginEdit(true);
                        headers.EditingControl.Text = "X-Region";
                        headers.EndEdit();
                    })
                    .On<WSDLWebServiceConfigurationForm>(f => FormDriver.Click(f, "ok"))
                    .On<WebServiceConfigurationsForm>(f =>
                    {
                        // The condition after this handler ties it to a list that already has an
                        // entry, that is, after the new configuration was added. The handler reads
                        // the count, the selection and Edit's state before OK.
                        listed = FormDriver.Find<ListBox>(f, "configurations").Items.Count;
                        selected = FormDriver.Find<ListBox>(f, "configurations").SelectedIndex;
                        canEdit = FormDriver.Find<Button>(f, "editButton").Enabled;
                        FormDriver.Click(f, "ok");
                    }, f => FormDriver.Find<ListBox>(f, "configurations").Items.Count > 0))
                {
                    // Process reports whether the editor ended with a save. The script answers
                    // each form that opens while it runs.
                    saved = new WebServiceConfigurationsController(new WebServiceConfigurationsBindingObject(store), steps).Process();
                    Assert.Null(script.Failure);
                    // Seen, the forms met, is joined into the message, so a script that stops
                    // short shows where it stopped.
                    Assert.True(script.Done, string.Join(", ", script.Seen));
                }
                Assert.True(saved);
                Assert.Equal(1, listed);
                Assert.Equal(0, selected);
                Assert.True(canEdit);

                // A fresh binding object over the same store reads back what was saved, not the
                // editor's in-memory state.
                var bo = new WebServiceConfigurationsBindingObject(store);
                Assert.Equal(new[] { "Customers" }, bo.Configurations.Current.Select(c => c.Name).ToArray());
                Assert.IsType<Lanrinex.WsdlWebService>(bo.Configurations.Current[0].Project.WebServices[0]);
                Assert.NotEmpty(((Lanrinex.WsdlWebService)bo.Configurations.Current[0].Project.WebServices[0]).Operations);
                Assert.Equal(new[] { "X-Region" }, ((Lanrinex.WsdlWebService)bo.Configurations.Current[0].Project.WebServices[0]).GlobalHttpHeaders.Select(h => h.Name).ToArray());
                // A step whose configuration reference is this configuration's GUID makes the next
                // Remove be refused.
                steps.AddStep("Task using it", bo.Configurations.Current[0].GUID, Guid.NewGuid());

                int afterRefusal = -1;
                int afterRemove = -1;
                using (var script = new UserScript()
                    .On<WebServiceConfigurationsForm>(f =>
                    {
                        // Index 0 is the only configuration in the list.
                        FormDriver.Find<ListBox>(f, "configurations").SelectedIndex = 0;
                        FormDriver.Click(f, "removeButton");
                    })
                    .OnMessageBox(DialogResult.OK)
                    .On<WebServiceConfigurationsForm>(f =>
                    {
                        afterRefusal = FormDriver.Find<ListBox>(f, "configurations").Items.Count;
                        // Clearing the steps inside the same session lets the second Remove
                        // succeed without reopening the editor.
                        steps.Steps.Clear();
                        FormDriver.Click(f, "removeButton");
                        afterRemove = FormDriver.Find<ListBox>(f, "configurations").Items.Count;
                        FormDriver.Click(f, "ok");
                    }))
                {
                    saved = new WebServiceConfigurationsController(bo, steps).Process();
                    Assert.Null(script.Failure);
                    Assert.True(script.Done, string.Join(", ", script.Seen));
                }
                Assert.True(saved);
                Assert.Equal(1, afterRefusal);
                Assert.Equal(0, afterRemove);
                // The list is read from the store itself, so an empty result shows that the
                // removal was saved.
                Assert.Empty(new WebServiceConfigurationsBindingObject(store).Configurations.Current);
            }
        }
    }
}
