using Lanrinex;
using iww.TimeSeries;
using TIAPI.StrongTypes;
using Tool.Helpers;
using Tool.HTTPConfiguration;
using Tool.WSDLConfiguration;
using HelpMapping = Tool.Resources.HelpMapping;
using System.Windows.Forms;
using System.Web;
using Resources = Tool.Resources.Constants;



namespace Tool.MultipleWebServiceConfiguration
{
    using Language = Tool.Resources.Constants._Strings;
    /// <summary>
    /// Controller for the dialog that edits a multiple web-service Lanrinex; unlike other dialogs it
    /// saves the Lanrinex to the store itself on OK, Apply or a confirmed Cancel.
    /// </summary>
    public class MultipleWebServiceConfigurationController : Controller
    {
        MultipleWebServiceConfigurationBindingObject _bo;
        MultipleWebServiceConfigurationForm _form;
        IStepEntryAccessor _stepEntryAccessor;
        string _orginalLanrinexMd5;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bo">The binding object that contains the LANRINEX that the dialog will modify</param>
        /// <param name="stepEntryAccessor">Used to check uses of web services and to add and edit them</param>
        public MultipleWebServiceConfigurationController(MultipleWebServiceConfigurationBindingObject bo, IStepEntryAccessor stepEntryAccessor)
            : base(bo)
        {
            this._bo = bo;
            // The hash of the XML dump taken at the start is the baseline used to tell whether
            // anything changed before saving or cancelling.
            this._orginalLanrinexMd5 = DataHelper.Md5Hash(_bo.Lanrinex.XMLDump);
            // Set after the hash is taken, so the baseline covers the Lanrinex as it was passed in.
            this._bo.Lanrinex.IsMultiple = true;

            // the stepentry accessor is used to check uses, and to add, edit web services
            this._stepEntryAccessor = stepEntryAccessor;            
        }

        /// <summary>
        /// Displays dynamic help for the dialog depending on which tab is currently selected
        /// </summary>
        public override void OnHelp()
        {
            // The help topic follows the selected tab's Name; a tab with any other name shows no
            // help.
            switch (_form.tabs.SelectedTab.Name)
            {
                case "generalTab":
                    LaunchHelp(HelpMapping.MultipleWebServiceConfigurationGeneralTab);
                    break;
                case "webServices":
                    LaunchHelp(HelpMapping.MultipleWebServiceConfigurationWebServicesTab);
                    break;
                case "constants":
                    LaunchHelp(HelpMapping.MultipleWebServiceConfigurationConstantsTab);
                    break;
            }
        }

        /// <summary>
        /// Creates the form and ShowDialog
        /// </summary>
        /// <returns>True if dialog was OK'd</returns>
        public override bool Process()
        {
            _form = new MultipleWebServiceConfigurationForm(this, _bo);
            return Process(_form, _bo);
        }

        public void SelectedWebServiceChanged()
        {
            // Edit and Remove are enabled only while a list row is selected (index -1 means none).
            var selected = _form.SelectedIndex > -1;
            _form.edit.Enabled = selected;
            _form.remove.Enabled = selected;
        }

        public void OnAdd()
        {
            var lanrinex = _bo.Lanrinex;
            WebService ws;

            // Passed by ref because the sequence may replace the Lanrinex instance, which is why the
            // UI is refreshed afterwards.
            DialogSequences.NewWebServiceConfiguration(false, ref lanrinex, out ws, this._stepEntryAccessor, null);

            _form.RefreshUI();
            SelectedWebServiceChanged();
        }

        public void OnRemove()
        {
            if (_form.SelectedIndex >= 0)
            {
                var ws = _bo.Lanrinex.WebServices[_form.SelectedIndex];
                if (System.Windows.Forms.MessageBox.Show(string.Format(Language.WebServicesTab_Remove_Message, ws.Name), _form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // When the service is still in use, the checker reports it and nothing is
                    // removed.
                    if (new ResourceUsageChecker(_form.Text, this._stepEntryAccessor).IsWebServiceUsedWithErrorMessage(_bo.Lanrinex, ws.GUID))
                    {                        
                        return;
                    }

                    _bo.Lanrinex.WebServices.RemoveAt(_form.SelectedIndex);
                    _form.RefreshUI();
                    SelectedWebServiceChanged();
                }
            }
        }


        public void OnEdit()
        {
            if (_form.SelectedIndex >= 0)
            {
                var ws = _bo.Lanrinex.WebServices[_form.SelectedIndex];
                if (ws is HttpWebService)
                {
                    // The dialog edits a clone, so the web service stays unchanged if the dialog
                    // is cancelled.
                    var bo = (HTTPWebServiceConfigurationBindingObject)new HTTPWebServiceConfigurationBindingObject((HttpWebService)ws, _bo.Lanrinex.CoreVersion).Clone();

                    if (new HTTPWebServiceConfigurationController(bo, _bo, null, this._stepEntryAccessor).Process())
                    {
                        // On OK the Lanrinex is taken from the edited service's Project, which may be
                        // a different instance from the one held before.
                        _bo.Lanrinex = bo.WebService.Project;
                    }
                    // we store this back into the lanrinex, in case the user edited it
                    if(bo.WsdlParserData != null)
                    {
                        var lanrinex = _bo.Lanrinex;
                        WebService ws2;

                        DialogSequences.NewWebServiceConfiguration(false, ref lanrinex, out ws2, bo.URL, bo.Name, bo.WsdlParserData, this._stepEntryAccessor, null);

                        if (ws2 != null)
                        {
                            _form.RefreshUI();
                        }
                    }
                }
                else
                {
                    var bo = (WSDLWebServiceConfigurationBindingObject)new WSDLWebServiceConfigurationBindingObject((WsdlWebService)ws).Clone();
                    if (new WSDLWebServiceConfigurationController(bo, _bo, null, this._stepEntryAccessor).Process())
                    {
                        _bo.Lanrinex = bo.DataModel.Project;
                    }
                }

                _form.RefreshUI();
                SelectedWebServiceChanged();
            }
        }

        /// <summary>
        /// Handler for the OnLoad event of the MultipleWebServiceConfigurationForm
        /// </summary>
        public void OnLoad()
        {
            SelectedWebServiceChanged();            
            _form.RefreshUI();
        }

        /// <summary>
        /// Base class is called first to set BindingObject.SharedData.LastEditedItem from the current Lanrinex.GUID
        /// </summary>
        /// <returns></returns>
        public override bool OnCancel()
        {
            // The base handling runs first; a false result from it stops the cancel altogether.
            if (base.OnCancel())
            {                
                // Validating the child controls pushes any pending edits into the Lanrinex before its
                // hash is compared with the baseline.
                _form.ValidateChildren();

                //Special behavior for this dialog is that the lanrinex is saved to the lanrinex store
                //immediately after processing the dialog without an OK. Display a warning to the user
                //if this is the case                
                return DialogHelper.HandleCancel(_bo.Lanrinex, _orginalLanrinexMd5, _form, delegate()
                {
                    // When the user chooses to keep the changes, they are validated and saved; if
                    // validation fails the cancel is refused.
                    return ValidateWithDialog() ? saveLanrinexToToStore() : false;
                });
            }

            return false;
        }        

        /// <summary>
        /// General handling for the OK button. Note that this dialog immediately stores its lanrinex into the Lanrinex store rather
        /// than allow the main Design dialog to save the lanrinex and create the StepEntry
        /// </summary>
        /// <returns>True if OK should be processed</returns>
        public override bool OnOkJob()
        {
            // The short-circuit means the store save runs only after the base OK checks pass.
            return base.OnOkJob() && saveLanrinexToToStore();
        }

        /// <summary>
        /// General handling for the apply button. Note that this dialog immediately stores its lanrinex into the Lanrinex store rather
        /// than allow the main Design dialog to save the lanrinex and create the StepEntry
        /// </summary>
        /// <returns>True if OK should be processed</returns>
        public override bool OnApply()
        {
            return base.OnApply() && saveLanrinexToToStore();
        }

        /// <summary>
        /// save the current version of the Lanrinex is it has been edited
        /// </summary>
        /// <returns></returns>
        private bool saveLanrinexToToStore()
        {
            // These flags are set before hashing, so they are part of the hash compared with the
            // baseline.
            _bo.Lanrinex.ConfigFromOldVersionDisplayed = true;
            _bo.Lanrinex.LastEditedVersion = Lanrinex.Lanrinex.CurrentCoreVersion;
            var orginalMd5 = DataHelper.Md5Hash(_bo.Lanrinex.XMLDump);
            // Nothing is written when the hash is unchanged, and that counts as success.
            if (_orginalLanrinexMd5 != orginalMd5)
            {
                _bo.Lanrinex.IsMultiple = true;
                var result = ConfigurationCollection.SaveLanrinexToStoreOrErrorMessage(_bo.Lanrinex);
                if (result)
                {
                    // The baseline moves forward only after a successful save, so a failed save is
                    // tried again next time.
                    _orginalLanrinexMd5 = orginalMd5;
                }
                return result;
            }

            return true;
        }
    }
}
