/*
 * Runs the WSDL web service configuration dialog over a binding object and keeps the project store
 * in step with it. An MD5 hash of the project's XML dump taken at construction serves as the
 * change baseline: saving happens only when the current hash differs, and the baseline moves
 * forward after each successful save. OK first copies the chosen authentication radio button into
 * the model, asks before dropping certificate authentication, then saves. Apply pushes the project
 * into the parent dialog's data according to the parent's type. Single operations are edited on a
 * cloned binding object that replaces the current model only when that editor is confirmed.
 */
using System.Windows.Forms;
using Lanrinex.Interfaces;
using TIAPI.StrongTypes;
using System.Security.Cryptography.X509Certificates;
using Tool.Helpers;
using Lanrinex;

namespace Tool.WSDLConfiguration
{
    /// <summary>
    /// Kontroler dla okienka konfiguracji WSDLWebService.
    /// </summary>
    public class WSDLWebServiceConfigurationController : Controller
    {
        /// <summary>
        /// Binding object
        /// </summary>
        private WSDLWebServiceConfigurationBindingObject _bo;

        /// <summary>
        /// Form
        /// </summary>
        private WSDLWebServiceConfigurationForm _form;

        /// <summary>
        /// The dialog that opened this one; its type decides where Apply copies the project and
        /// whether Cancel offers to save.
        /// </summary>
        private BindingObject _boParent;
        private Lanrinex.Lanrinex _lanrinexParent;

        /// <summary>
        /// Hash of the project dump at construction, updated after each successful save; compared
        /// with a fresh hash to detect unsaved changes.
        /// </summary>
        private string _orginalLanrinexMd5;
        private IStepEntryAccessor _stepEntryAccessor;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="bo">BO używane w oknie konfiguracji.</param>
        public WSDLWebServiceConfigurationController(WSDLWebServiceConfigurationBindingObject bo, BindingObject boParent, Lanrinex.Lanrinex lanrinexParent, IStepEntryAccessor stepEntryAccessor)
            : base(bo)
        {
            _bo = bo;
            _lanrinexParent = lanrinexParent;
            _boParent = boParent;
            // The stream is disposed as soon as the hash is computed.
            using (var lanrinexStream = _bo.DataModel.Project.XMLDumpStream)
                _orginalLanrinexMd5 = DataHelper.Md5Hash(lanrinexStream);
            _stepEntryAccessor = stepEntryAccessor;
        }

        /// <summary>
        /// Picks a help topic from the selected tab's control name; a tab whose name is not listed
        /// opens no help.
        /// </summary>
        public override void OnHelp()
        {
            var tab = _form.WSDLConfigtabctrl.SelectedTab.Name;
            if (tab == "generaltabPage")
            {
                LaunchHelp(Resources.HelpMapping.WSDLWebServiceConfigurationGeneralTab);
            }
            else if (tab == "endpointstabPage")
            {
                LaunchHelp(Resources.HelpMapping.WSDLWebServiceConfigurationEndpointsTab);
            }
            else if (tab == "constantstabPage")
            {
                LaunchHelp(Resources.HelpMapping.WSDLWebServiceConfigurationConstantsTab);
            }
            else if (tab == "authenticationtabPage")
            {
                LaunchHelp(Resources.HelpMapping.WSDLWebServiceConfigurationAuthenticationTab);
            }
            else if (tab == "operationstabPage")
            {
                LaunchHelp(Resources.HelpMapping.WSDLWebServiceConfigurationOperationsTab);
            }
            else if (tab == "requestHeadersTabPage")
            {
                LaunchHelp(Resources.HelpMapping.WSDLWebServiceConfigurationRequestHeadersTab);
            }
        }

        /// <summary>
        /// Wyświetla okno.
        /// </summary>
        /// <returns>Czy użytkownik kliknął OK.</returns>
        public override bool Process()
        {
            // The form exists only from here on; handlers that use _form expect Process to have
            // run first, and OnAuthenticationModeChanged returns early before it.
            _form = new WSDLWebServiceConfigurationForm(this, _bo);
            return Process(_form, _bo);
        }

        public override bool OnOkJob()
        {
            // Syncing the radio button choice first lets the certificate check and the save see
            // the mode the user picked; declining the warning or a failed save keeps the dialog
            // open.
            OnAuthenticationModeChanged();
            if (ValidationHelper.UserResignedFromCertificateBasedAuthorization(_bo))
            {
                if (MessageBox.Show(Language.Text(LanguageConstants.clear_certificate_warning), Language.Text(LanguageConstants.warning), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                    return false;
            }
            if (!saveLanrinexToToStore())
                return false;
            return base.OnOkJob();
        }

        /// <summary>
        /// Changes Authentication Mode each time the user changes radio button if form is already created. 
        /// </summary>
        public void OnAuthenticationModeChanged()
        {
            if (_form == null)
            {
                return;
            }

            // The first checked box wins, in the order basic, Windows, certificate; none checked
            // means no authentication.
            if (_form.basicAuthenticationBox.Checked)
            {
                _bo.AuthMode = WsdlWebService.WsdlAuthModeEnum.BasicDigest;
                _bo.AuthenticationParameters.Password.Value = _form.basicDigestAuthenticationDetails.Password;
                _bo.AuthenticationParameters.Username.Value = _form.basicDigestAuthenticationDetails.Username;
                _bo.BasicDigestAuthMode = _form.basicDigestAuthenticationDetails.Mode;
            }
            else if (_form.windowsAuthenticationBox.Checked)
            {
                _bo.AuthMode = WsdlWebService.WsdlAuthModeEnum.Windows;
                // Explicit credentials are copied from the form; otherwise they are cleared to
                // null and AuthWinTransparent is set, which lets Validate accept an empty Windows
                // user name.
                if (_form.windowsAuthenticationDetails.SpecifyLogonCredentails)
                {
                    _bo.AuthWinTransparent = false; // means that the user has chosen username and password
                    _bo.AuthenticationParameters.Password.Value = _form.windowsAuthenticationDetails.Password;
                    _bo.AuthenticationParameters.Username.Value = _form.windowsAuthenticationDetails.Username;
                    _bo.AuthenticationParameters.Domain.Value = _form.windowsAuthenticationDetails.Domain;
                }
                else
                {
                    _bo.AuthWinTransparent = true; // windows authentication - current logon credentials are used to log on to web service
                    _bo.AuthenticationParameters.Password.Value = null;
                    _bo.AuthenticationParameters.Username.Value = null;
                    _bo.AuthenticationParameters.Domain.Value = null;
                }
            }
            else if (_form.x509AuthenticationBox.Checked)
            {
                _bo.AuthMode = WsdlWebService.WsdlAuthModeEnum.X509Certificate;
            }
            else
            {
                _bo.AuthMode = WsdlWebService.WsdlAuthModeEnum.None;
            }

            // Redraws the form so controls that depend on the mode show the new choice.
            _form.RefreshUI();
        }

        /// <summary>
        /// Na wcisniecie okay.
        /// </summary>
        public override void OnOk()
        {
            base.OnOk();
        }

        /// <summary>
        /// Returns false, blocking removal, when the checker finds the operation in use among the
        /// model's operations.
        /// </summary>
        public bool OnMultiPreRemove(System.Guid operationId)
        {
            ResourceUsageChecker checker = new ResourceUsageChecker(_form.Text, _stepEntryAccessor);
            if (checker.IsOperationUsedWithErrorMessage(operationId, _bo.DataModel.Operations))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only turning an operation off is checked; turning it on is always allowed.
        /// </summary>
        public bool OnSinglePreAvailableChange(System.Guid operationId, bool newState)
        {
            ResourceUsageChecker checker = new ResourceUsageChecker(_form.Text, _stepEntryAccessor);
            if (!newState)
            {
                if (checker.IsOperationUsedWithErrorMessage(operationId, _bo.DataModel.Operations))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as the single-operation check: disabling an operation that is in use is
        /// refused.
        /// </summary>
        public bool OnMultiplePreAvailableChange(System.Guid operationId, bool newState)
        {
            ResourceUsageChecker checker = new ResourceUsageChecker(_form.Text, _stepEntryAccessor);
            if (!newState)
            {
                if (checker.IsOperationUsedWithErrorMessage(operationId, _bo.DataModel.Operations))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool OnCancel()
        {
            if (base.OnCancel())
            {
                // Validates the form's controls so edits they hold are processed before the
                // project is hashed.
                _form.ValidateChildren();
                using (var lanrinexStream = _bo.DataModel.Project.XMLDumpStream)
                {
                    if (!DataHelper.VerifyMd5Hash(lanrinexStream, _orginalLanrinexMd5))
                    {
                        // Only these parent kinds get the save-or-discard handling; for other
                        // parents, or an unchanged project, cancel simply succeeds. The callback
                        // saves only when validation with a dialog passes.
                        if (_boParent is WebServiceConfigurations.WebServiceConfigurationsBindingObject || (_boParent is NewConfiguration.NewConfigurationBindingObject && _lanrinexParent != null))
                        {
                            return DialogHelper.SetCancelResult(_form, () => ValidateWithDialog() ? saveLanrinexToToStore() : false);
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool OnApply()
        {
            // The parent is updated only after the base apply succeeds. For a configurations list
            // the selected configuration's project is overwritten and marked changed before
            // saving; for a new configuration the parent project is overwritten and saved; for a
            // multiple-service parent the project is copied without saving here.
            bool result = base.OnApply();
            if (result && _boParent != null)
            {
                if (_boParent is WebServiceConfigurations.WebServiceConfigurationsBindingObject)
                {
                    var parent = _boParent as WebServiceConfigurations.WebServiceConfigurationsBindingObject;
                    parent.Configurations.Current[parent.SelectedConfigurationIndex].Project.CopyFrom(_bo.DataModel.Project);
                    parent.Configurations.MarkAsChanged(parent.Configurations.Current[parent.SelectedConfigurationIndex]);
                    return saveLanrinexToToStore();
                }
                else if (_boParent is NewConfiguration.NewConfigurationBindingObject && _lanrinexParent != null)
                {
                    _lanrinexParent.CopyFrom(_bo.DataModel.Project);
                    return saveLanrinexToToStore();
                }
                else if (_boParent is MultipleWebServiceConfiguration.MultipleWebServiceConfigurationBindingObject)
                {
                    (_boParent as MultipleWebServiceConfiguration.MultipleWebServiceConfigurationBindingObject).WebServices.Project.CopyFrom(_bo.DataModel.Project);
                }
            }
            return result;
        }

        public void OnLoad()
        {
            _form.operations.WebService = _bo.DataModel;
        }

        public void OnTest()
        {
            OnAuthenticationModeChanged();
            DialogSequences.OnTestAuthentication(_bo.DataModel, null);
        }

        /// <summary>
        /// Saves changes done to any of teh configurations to the store
        /// </summary>
        /// <returns>if save was succesfull</returns>
        private bool saveLanrinexToToStore()
        {
            // Nothing is stored when the parent is a multiple-service dialog; OnApply copies such
            // projects into the parent instead, and the call reports success.
            if (!(_boParent is MultipleWebServiceConfiguration.MultipleWebServiceConfigurationBindingObject))
            {
                // These values are set before hashing, so they are part of the dump compared with
                // the baseline.
                _bo.DataModel.Project.ConfigFromOldVersionDisplayed = true;
                _bo.DataModel.Project.LastEditedVersion = Lanrinex.Lanrinex.CurrentCoreVersion;
                //
                // szukamy zmian.
                //
                string lanrinexMd5;
                using (var lanrinexStream = _bo.DataModel.Project.XMLDumpStream)
                    lanrinexMd5 = DataHelper.Md5Hash(lanrinexStream);
                if (_orginalLanrinexMd5 != lanrinexMd5)
                {
                    // A single-service project takes the web service's name before it is stored.
                    if (!_bo.DataModel.Project.IsMultiple)
                    {
                        _bo.DataModel.Project.Name = _bo.DataModel.Name;
                    }
                    var result = ConfigurationCollection.SaveLanrinexToStoreOrErrorMessage(_bo.DataModel.Project);
                    // The baseline moves only on success, so after a failed store the changes are
                    // still detected on a later attempt.
                    if (result)
                    {
                        _orginalLanrinexMd5 = lanrinexMd5;
                    }
                    return result;
                }
            }
            return true;
        }

        /// <summary>
        /// Edits the selected operation on a clone so a cancelled operation dialog leaves the
        /// current model as it was; on OK the clone's model replaces it and the form is rebound to
        /// it. An index outside the list, such as -1 with nothing selected, shows the
        /// select-operation message.
        /// </summary>
        internal void OnSingleEdit()
        {
            var index = _form.operations.SingleSelectedIndex;
            var cloned = (WSDLWebServiceConfigurationBindingObject)_bo.Clone();
            var single = cloned.SingleOperations as Collection<WsdlOperation>;
            if (index >= 0 && index < single.Count)
            {
                var controller = new WSDLOperationConfiguration.WSDLOperationController(new WSDLOperationConfiguration.WSDLOperationBindingObject(single[index]));
                if (controller.Process())
                {
                    _bo.DataModel = cloned.DataModel;
                    _form.operations.WebService = cloned.DataModel;
                    _form.ResetDataSources();
                    _form.RefreshUI();
                }
            }
            else
            {
                DialogHelper.SelectOperationMessage();
            }
        }
    }
}
