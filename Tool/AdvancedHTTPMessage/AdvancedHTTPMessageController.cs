/*
 * Runs the Advanced HTTP Message dialog over one binding object. The constructor hashes the
 * project's XML dump, Process creates the form and shows it, and OnCancel hashes the dump again to
 * tell whether anything changed. Output header edits reach the operation when the headers grid
 * loses focus. Process must run before OnLoad, OnHelp or OnCancel, because those use _form, which
 * Process creates.
 */
using System.IO;
using Tool.Helpers;

namespace Tool.AdvancedHTTPMessage
{
    /// <summary>
    /// The controller.
    /// </summary>
    public class AdvancedHTTPMessageController : Controller
    {

        #region Fields
        private AdvancedHTTPMessageBindingObject _bo;
        private AdvancedHTTPMessageForm _form;
        /// <summary>
        /// MD5 of the project's XML dump, taken once at construction and used by OnCancel as the
        /// unchanged baseline.
        /// </summary>
        private string _orginalLanrinexMd5;
        #endregion // Fields

        /// <summary>
        /// A controller for the Advanced HTTP Message form
        /// </summary>
        public AdvancedHTTPMessageController(AdvancedHTTPMessageBindingObject bo)
            : base(bo)
        {
            _bo = bo;
            using (Stream lanrinex = _bo.Operation.Project.XMLDumpStream)
            {
                _orginalLanrinexMd5 = DataHelper.Md5Hash(lanrinex);
            }
        }

        /// <summary>
        /// Start Event
        /// </summary>
        public void OnLoad()
        {
            _form.RefreshUI();
        }

        /// <summary>
        /// The leave event of the output headers grid
        /// </summary>
        public void OnOutputHeadersGridLeave()
        {
            // Writes the grid's header wrappers back into the operation, so the hash check in
            // OnCancel also sees header edits.
            _bo.UpdateLanrinexObjects();
        }

        /// <summary>
        /// onHelp Event
        /// </summary>
        public override void OnHelp()
        {
            // The help topic follows the selected tab's name; a tab not listed here launches no
            // help.
            switch (_form.tabs.SelectedTab.Name)
            {
                case ("inputHeadersTab"):
                    LaunchHelp(Tool.Resources.HelpMapping.AdvancedHTTPMessageSettingsRequestHeadersInputTab);
                    break;
                case ("messageBodyTab"):
                    LaunchHelp(Tool.Resources.HelpMapping.AdvancedHTTPMessageSettingsMessageBodyTab);
                    break;
                case ("messageTypeTab"):
                    LaunchHelp(Tool.Resources.HelpMapping.AdvancedHTTPMessageSettingsMessageTypeTab);
                    break;
                case ("outputHeadersTab"):
                    LaunchHelp(Tool.Resources.HelpMapping.AdvancedHTTPMessageSettingsResponseHeadersOutputTab);
                    break;
                case ("batchSettingsTab"):
                    LaunchHelp(Tool.Resources.HelpMapping.AdvancedHTTPMessageSettingsBatchSettingsTab);
                    break;
            }
        }

        /// <summary>
        /// onCancel Event
        /// </summary>
        public override bool OnCancel()
        {
            if (base.OnCancel())
            {
                _form.ValidateChildren();

                using (Stream lanrinex = _bo.Operation.Project.XMLDumpStream)
                {
                    // A dump that differs from the baseline sends the cancel through
                    // DialogHelper.SetCancelResult; an unchanged project cancels at once.
                    if (!DataHelper.VerifyMd5Hash(lanrinex, _orginalLanrinexMd5))
                    {
                        return DialogHelper.SetCancelResult(_form, () =>
                        {
                            return true;
                        });
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Show the view.
        /// </summary>
        public override bool Process()
        {
            // The form is created here, not in the constructor, so each Process call gets a new
            // form bound to the same binding object.
            _form = new AdvancedHTTPMessageForm(this, _bo);
            return Process(_form, _bo);
        }
    }
}
