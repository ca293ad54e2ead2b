using System.Windows.Forms;
using Lanrinex;
using TIAPI.StrongTypes;
using Tool.ExportWebServiceConfiguration;
using Tool.Helpers;
using Tool.HTTPConfiguration;
using Tool.MultipleWebServiceConfiguration;
using Tool.Resources;
using Tool.WSDLConfiguration;

namespace Tool.WebServiceConfigurations
{
    /// <summary>
    /// The global settings editor: the list of web-service configurations, with New (the
    /// new-configuration wizard), Edit (the WSDL, HTTP or multi-service editor), Remove (refused
    /// while a step uses the configuration) and Export (to a .lanrinex file). The editors write
    /// what they change to the global store entry; OK has the host save that entry.
    /// </summary>
    public class WebServiceConfigurationsController : Controller
    {
        private WebServiceConfigurationsBindingObject _bo;
        private WebServiceConfigurationsForm _form;
        private IStepEntryAccessor _stepEntryAccessor;
        // Set when a configuration was added, changed or removed while the editor was open.
        private bool _changed;

        public WebServiceConfigurationsController(WebServiceConfigurationsBindingObject bo, IStepEntryAccessor stepEntryAccessor)
            : base(bo)
        {
            _bo = bo;
            _stepEntryAccessor = stepEntryAccessor;
        }

        public override bool Process()
        {
            _form = new WebServiceConfigurationsForm(this, _bo);
            return Process(_form, _bo);
        }

        public override void OnHelp()
        {
            LaunchHelp(HelpMapping.WebServiceConfigurations);
        }

        /// <summary>
        /// Cancel after changes asks whether to keep them: Yes closes as OK, so the host saves the
        /// store entry; No closes without saving it.
        /// </summary>
        public override bool OnCancel()
        {
            if (base.OnCancel())
            {
                if (_changed)
                {
                    return DialogHelper.SetCancelResult(_form, () => true);
                }
                return true;
            }
            return false;
        }

        public void OnSelectionChanged(int index)
        {
            _bo.SelectedConfigurationIndex = index;
            _form.EnableButtons(_bo.SelectedConfiguration != null);
        }

        /// <summary>
        /// The new-configuration wizard, then the editor of the kind chosen; the configuration is
        /// saved to the store by that editor.
        /// </summary>
        public void OnNew()
        {
            Lanrinex.Lanrinex lanrinex = null;
            WebService webService;
            int count = _bo.Configurations.Current.Count;
            DialogSequences.NewWebServiceConfiguration(true, ref lanrinex, out webService, _stepEntryAccessor, _bo.Configurations);
            if (_bo.Configurations.Current.Count != count)
            {
                // The new configuration is the last one listed: it is selected.
                _changed = true;
                _bo.SelectedConfigurationIndex = count;
            }
            refresh();
        }

        /// <summary>
        /// Edits a copy of the selected configuration, in the editor of its kind.
        /// </summary>
        public void OnEdit()
        {
            LanrinexDeferrableLoadWrapper selected = _bo.SelectedConfiguration;
            if (selected == null)
            {
                return;
            }
            Lanrinex.Lanrinex project = BindingObject.CloneLanrinex(selected.Project);
            Controller editor;
            if (project.IsMultiple || project.WebServices.Count != 1)
            {
                editor = new MultipleWebServiceConfigurationController(new MultipleWebServiceConfigurationBindingObject(project), _stepEntryAccessor);
            }
            else if (project.WebServices[0] is WsdlWebService)
            {
                editor = new WSDLWebServiceConfigurationController(new WSDLWebServiceConfigurationBindingObject((WsdlWebService)project.WebServices[0]), _bo, null, _stepEntryAccessor);
            }
            else
            {
                editor = new HTTPWebServiceConfigurationController(new HTTPWebServiceConfigurationBindingObject((HttpWebService)project.WebServices[0], project.CoreVersion), _bo, null, _stepEntryAccessor);
            }
            if (editor.Process() || editor.ChangesApplied)
            {
                _changed = true;
            }
            refresh();
        }

        /// <summary>
        /// Removes the selected configuration, unless a step uses it.
        /// </summary>
        public void OnRemove()
        {
            LanrinexDeferrableLoadWrapper selected = _bo.SelectedConfiguration;
            if (selected == null)
            {
                return;
            }
            if (new ResourceUsageChecker(_form.Text, _stepEntryAccessor).IsConfigurationUsedWithErrorMessage(selected.GUID))
            {
                return;
            }
            _bo.Configurations.Remove(selected);
            _changed = true;
            refresh();
        }

        /// <summary>
        /// Exports a copy of the selected configuration to a .lanrinex file.
        /// </summary>
        public void OnExport()
        {
            LanrinexDeferrableLoadWrapper selected = _bo.SelectedConfiguration;
            if (selected != null)
            {
                new ExportWebServiceConfigurationController(new ExportWebServiceConfigurationBindingObject(BindingObject.CloneLanrinex(selected.Project))).Process();
            }
        }

        private void refresh()
        {
            _form.RefreshUI();
            OnSelectionChanged(_form.SelectedIndex);
        }
    }
}
