/*
 * Drives the dialog that edits one HTTP web service of a project: Process builds the form, and the
 * OK, Apply and Cancel overrides decide whether the edited project is copied into the parent
 * binding object and written to the store. An MD5 hash of the project's XML dump tells those
 * handlers whether anything changed; it is taken in the constructor and refreshed after each
 * successful write. OnInterrogate reads the service description from the URL, trying SData, OData
 * and then WSDL parsers under progressively stronger credentials, and copies credentials that
 * worked into the web service's authentication settings. Operations and functions are edited
 * through child controllers working on clones, and resource usage checks guard removing or hiding
 * operations that other steps still use. Process must run before any handler that touches _form.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Reflection;
using Lanrinex;
using Tool.Helpers;
using Tool.MultipleWebServiceConfiguration;
using Tool.HTTPOperation;
using Tool.Parsers;
using Tool.Resources;
using Tool.WebServiceConfigurations;
using Tool.NewConfiguration;
using Dtl.Shared.Logging;
using solvelio;
using solvelio.Interfaces.Parsers;
using solvelio.Interfaces.Runtime;
using solvelio.Helper;

namespace Tool.HTTPConfiguration
{
    public class HTTPWebServiceConfigurationController : Controller
    {
        #region Members

        /// <summary>
        /// The object under edit. OnSingleEdit and OnEditFunction replace its WebService with the
        /// one from an edited clone, so other code should not hold on to an earlier WebService
        /// reference.
        /// </summary>
        private HTTPWebServiceConfigurationBindingObject _bo;
        private HTTPWebServiceConfigurationForm _form;
        /// <summary>
        /// Set only when the user accepts a WSDL result in OnInterrogate. After that, OnOkJob skips
        /// the save and OnCancel closes without asking about unsaved changes.
        /// </summary>
        private bool _closeAndDiscardAllChanges;
        /// <summary>
        /// Its runtime type decides where OnApply copies the project. A
        /// MultipleWebServiceConfigurationBindingObject parent also makes saveLanrinexToToStore
        /// return true without writing.
        /// </summary>
        private BindingObject _boParent;
        /// <summary>
        /// Consulted only together with a NewConfigurationBindingObject parent, in OnApply and
        /// OnCancel.
        /// </summary>
        private Lanrinex.Lanrinex _lanrinexParent;
        private string _orginalLanrinexMd5;
        private TIAPI.StrongTypes.IStepEntryAccessor _stepEntryAccessor;
        private bool _interrogationUsed;
        /// <summary>
        /// Shows its own error messages. Its caption is set from the form title in Process, so its
        /// checks are meant to run after Process.
        /// </summary>
        private ResourceUsageChecker _resourceUsageChecker;
        /// <summary>
        /// These two fields cache the user's answer to the invalid server certificate question.
        /// OnInterrogate clears the first at its start, so one answer covers every parser and
        /// credential mode of that interrogation run.
        /// </summary>
        private bool _acceptInvalidServerCertSet;
        private bool _acceptInvalidServerCert;
        private string _originalUrl = "";

        #endregion

        #region Construction

        public HTTPWebServiceConfigurationController(HTTPWebServiceConfigurationBindingObject bo, BindingObject boParent, Lanrinex.Lanrinex lanrinexParent, TIAPI.StrongTypes.IStepEntryAccessor stepEntryAccessor)
            : base(bo)
        {
            _bo = bo;
            _boParent = boParent;
            _lanrinexParent = lanrinexParent;
            // WsdlParserData is set only by an accepted WSDL result in OnInterrogate, so clearing
            // it here means any value the caller later finds came from this dialog.
            _bo.WsdlParserData = null;
            using (Stream stream = _bo.WebService.Project.XMLDumpStream)
            {
                // This hash is the baseline for the whole dialog. OnCancel compares against it to
                // find unsaved edits, and saveLanrinexToToStore replaces it after each successful
                // save, so a second Apply with no further changes writes nothing.
                _orginalLanrinexMd5 = DataHelper.Md5Hash(stream);
            }
            _stepEntryAccessor = stepEntryAccessor;
            // The checker is built once from the step entry accessor and reused by every
            // pre-remove, pre-availability and pre-hide check.
            _resourceUsageChecker = new ResourceUsageChecker(_stepEntryAccessor);
            _originalUrl = _bo.URL;
        }

        #endregion

        #region Overrides for help

        /// <summary>
        /// Maps the selected tab's control name to a help topic. A tab name not listed opens no
        /// help, and _form must already exist.
        /// </summary>
        public override void OnHelp()
        {
            string selectedTabName = _form.tabs.SelectedTab.Name;
            switch (selectedTabName)
            {
                case "generalTab":
                    LaunchHelp(HelpMapping.HTTPWebServiceConfigurationGeneralTab);
                    break;
                case "webServiceRootTab":
                    LaunchHelp(HelpMapping.HTTPWebServiceConfigurationWebServiceRootTab);
                    break;
                case "operationsTab":
                    LaunchHelp(HelpMapping.HTTPWebServiceConfigurationOperationsTab);
                    break;
                case "constantsTab":
                    LaunchHelp(HelpMapping.HTTPWebServiceConfigurationConstantsTab);
                    break;
                case "authenticationTab":
                    LaunchHelp(HelpMapping.HTTPWebServiceConfigurationAuthenticationTab);
                    break;
                case "advancedTab":
                    LaunchHelp(HelpMapping.HTTPWebServiceConfigurationAdvancedTab);
                    break;
                case "headersTab":
                    LaunchHelp(HelpMapping.HTTPWebServiceConfigurationWebServiceRequestHeadersTab);
                    break;
            }
        }

        #endregion

        #region Overrides

        public override bool Process()
        {
            // The form exists only from this point on. Handlers that use _form depend on Process
            // having run first.
            _form = new HTTPWebServiceConfigurationForm(this, _bo);
            _resourceUsageChecker.CaptionText = _form.Text;
            // A configuration with none of the six authentication flags set is given no
            // authentication, so the form opens with one mode selected.
            if (!_bo.IsNoAuthentication && !_bo.IsOpenAuthentication && !_bo.IsWindowsAutheniction && !_bo.IsBasicDigestAuthentication && !_bo.IsX509Authentication && !_bo.IsOAuth2Authentication)
            {
                _bo.IsNoAuthentication = true;
            }

            return Process(_form, _bo);
        }

        public override void OnOk()
        {
            // Runs before base.OnOk. Declining to continue without a URL returns without calling
            // base.OnOk, so the OK is abandoned.
            if (!urlNotUsedMessageIfRequired())
            {
                return;
            }
            base.OnOk();
        }

        /// <summary>
        /// Returns false only when the URL is null or empty and the user answers anything other
        /// than Yes. A set URL returns true without prompting.
        /// </summary>
        private bool urlNotUsedMessageIfRequired()
        {
            if (string.IsNullOrEmpty(_bo.URL))
            {
                string message = Language.Text(LanguageConstants.UrlNotSetMessage);
                if (DialogResult.Yes != MessageBox.Show(message, _form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool OnOkJob()
        {
            // Shown when certificate based authorization is being given up. Any answer other than
            // OK makes OnOkJob return false before base.OnOkJob or a save runs.
            if (ValidationHelper.UserResignedFromCertificateBasedAuthorization(_bo))
            {
                var result = MessageBox.Show(Language.Text(LanguageConstants.LossOfCertBasedAuthMsg),
                    Language.Text(LanguageConstants.LossOfCertBasedAuthTitle),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

                if (result != DialogResult.OK)
                {
                    return false;
                }
            }
            // Short-circuits left to right: nothing is saved if base.OnOkJob fails. After an
            // accepted WSDL result the save is skipped entirely, because those changes are
            // discarded.
            return base.OnOkJob() && (_closeAndDiscardAllChanges || saveLanrinexToToStore());
        }

        public override bool OnCancel()
        {
            if (base.OnCancel())
            {
                // Forces validation of the form's controls before the project is hashed, so the
                // comparison sees values committed by that validation.
                _form.ValidateChildren();
                using (Stream stream = _bo.WebService.Project.XMLDumpStream)
                {
                    // A matching hash means nothing changed, so Cancel closes without prompting;
                    // so does the close that an accepted WSDL result asks for, which discards all.
                    if (!_closeAndDiscardAllChanges && !DataHelper.VerifyMd5Hash(stream, _orginalLanrinexMd5))
                    {
                        // The && binds tighter than ||. The _lanrinexParent null check therefore
                        // applies only to the NewConfigurationBindingObject case. A
                        // WebServiceConfigurationsBindingObject parent takes this branch even when
                        // _lanrinexParent is null.
                        if ((_boParent is WebServiceConfigurationsBindingObject) || (_boParent is NewConfigurationBindingObject) && _lanrinexParent != null)
                        {
                            // For these parents the delegate runs the same checks as OK, in the
                            // same order, and then saves. Its short-circuit means a failed
                            // validation or a refused missing-URL prompt skips the save, and the
                            // delegate's result is handed to DialogHelper.SetCancelResult.
                            return DialogHelper.SetCancelResult(_form, delegate()
                            {
                                return ValidateWithDialog() && urlNotUsedMessageIfRequired() && saveLanrinexToToStore();
                            });
                        }
                        else
                        {
                            // Other parents get no save on Cancel, only validation and the URL
                            // prompt. Either failing makes OnCancel return false.
                            if (!ValidateWithDialog())
                            {
                                return false;
                            }
                            if (!urlNotUsedMessageIfRequired())
                            {
                                return false;
                            }
                        }
                    }
                    // Reached when nothing changed, when all changes are being discarded, or when
                    // both checks passed for a parent that is not saved here.
                    return true;
                }
            }
            return false;
        }

        public override bool OnApply()
        {
            // Checked before base.OnApply, so declining stops the Apply before anything is copied.
            if (!urlNotUsedMessageIfRequired())
            {
                return false;
            }

            bool result = base.OnApply();
            if (result && _boParent != null)
            {
                // For a configuration list parent the project is copied into the selected
                // configuration, which is then marked changed. The Apply result then becomes the
                // store save result.
                if (_boParent is Tool.WebServiceConfigurations.WebServiceConfigurationsBindingObject)
                {
                    Tool.WebServiceConfigurations.WebServiceConfigurationsBindingObject wsBoParent =
                        _boParent as Tool.WebServiceConfigurations.WebServiceConfigurationsBindingObject;
                    wsBoParent.Configurations.Current[wsBoParent.SelectedConfigurationIndex].Project.CopyFrom(_bo.WebService.Project);
                    wsBoParent.Configurations.MarkAsChanged(wsBoParent.Configurations.Current[wsBoParent.SelectedConfigurationIndex]);
                    return saveLanrinexToToStore();
                }
                else if ((_boParent is NewConfigurationBindingObject) && _lanrinexParent != null)
                {
                    // For a new configuration parent the project is copied into the parent project
                    // and saved, but the save result is ignored; the method returns base.OnApply's
                    // result.
                    _lanrinexParent.CopyFrom(_bo.WebService.Project);
                    saveLanrinexToToStore();
                }
                else if (_boParent is MultipleWebServiceConfigurationBindingObject)
                {
                    (_boParent as MultipleWebServiceConfigurationBindingObject).WebServices.Project.CopyFrom(_bo.WebService.Project);
                }
            }

            return result;
        }

        #endregion

        #region Overrides for other interface of controller

        // Constants
        public void OnAddConstant()
        {
            // Only refreshes the form; this controller does no other work when a constant is
            // added.
            _form.RefreshUI();
        }

        // Single Operations
        public void OnSingleAdd()
        {
            // The operation is created against the project but joins the web service only if both
            // editors, the new operation wizard and then the full operation editor, return true.
            HttpOperation operation = _bo.WebService.Project.CreateHttpOperation(_bo.WebService, _bo.WebService.GUID);
            try
            {
                if (new Tool.NewHTTPOperation.NewHTTPOperationController((new Tool.NewHTTPOperation.NewHTTPOperationBindingObject(operation))).Process() &&
                    new Tool.HTTPOperation.HTTPOperationController(new Tool.HTTPOperation.HTTPOperationBindingObject(operation), _bo.CoreVersion).Process())
                {
                    operation.Available = true;
                    string wsName = string.Empty;
                    // In a multiple project, operation names are prefixed with the web service
                    // name. For example, service Orders and operation Get give Orders_Get, and a
                    // name that is already Orders_Get is left alone. With no parent web service
                    // the prefix is just an underscore, giving _Get.
                    if (operation.Project.IsMultiple)
                    {
                        if (operation.ParentWebService != null)
                        {
                            wsName = operation.ParentWebService.Name;
                        }
                        if (!operation.Name.StartsWith(wsName + "_"))
                        {
                            operation.Name = wsName + "_" + operation.Name;
                        }
                    }
                    _bo.WebService.Operations.Add(operation);
                }
            }
            catch (Lanrinex.Exceptions.OperationNameInUse ex)
            {
                // An OperationNameInUse exception from the editors, the renaming or the Add is
                // shown as a name-in-use error. The form is refreshed either way.
                MessageBox.Show(ex.Message, Language.Text(LanguageConstants.NameInUseErrorTitle), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            _form.RefreshUI();
        }

        public void OnSingleEdit()
        {
            int selectedSingleOperationIndex = _form.operations.SingleSelectedIndex;
            // The upper bound excludes an index equal to Count, which is one past the last item.
            if (selectedSingleOperationIndex >= 0 && selectedSingleOperationIndex < _bo.WebService.Operations.Count)
            {
                // Edits a clone, so cancelling the operation editor leaves _bo untouched.
                HTTPWebServiceConfigurationBindingObject tmp = (HTTPWebServiceConfigurationBindingObject)_bo.Clone();
                if ((new Tool.HTTPOperation.HTTPOperationController(
                            new Tool.HTTPOperation.HTTPOperationBindingObject(tmp.WebService.Operations[selectedSingleOperationIndex]), _bo.CoreVersion)).Process())
                {
                    // On success the clone's web service replaces the current one. The data
                    // sources are reset because the objects the form was bound to are no longer
                    // the ones in _bo.
                    _bo.WebService = tmp.WebService;
                    _form.ResetDataSources();
                    _form.RefreshUI();
                }
            }
            else
            {
                DialogHelper.SelectOperationMessage();
            }
        }

        public bool OnSinglePreRemove(Guid operationId)
        {
            // A single space is used in the message when no operation with this GUID is found. Any
            // exception during the lookup is swallowed and that default is kept.
            string operationName = " ";
            try
            {
                foreach (Operation operation in _bo.WebService.Operations)
                {
                    if (operation.GUID == operationId)
                    {
                        operationName = operation.Name;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Two checks run in turn, first use inside a multiple operation of the project and
            // then other use. Each shows its own message, and either one blocks the removal by
            // returning false.
            if (_resourceUsageChecker.IsOperationUsedInMultiOpWithErrorMessage(_bo.WebService.Project, operationId, operationName))
            {
                return false;
            }

            if (_resourceUsageChecker.IsOperationUsedWithErrorMessage(operationId, _bo.WebService.Operations))
            {
                return false;
            }

            return true;
        }

        public bool OnMultiPreRemove(Guid operationId)
        {
            // Multiple operations get only the general usage check, not the multi-operation check
            // used for single removal.
            return !_resourceUsageChecker.IsOperationUsedWithErrorMessage(operationId, _bo.WebService.Operations);
        }

        public bool OnSinglePreAvailableChange(Guid operationId, bool newState)
        {
            // Only turning an operation off is checked. Making it available is always allowed,
            // whatever its usage.
            if (!newState && _resourceUsageChecker.IsOperationUsedWithErrorMessage(operationId, _bo.WebService.Operations))
            {
                return false;
            }
            return true;
        }

        public bool OnMultiplePreAvailableChange(Guid operationId, bool newState)
        {
            // Same rule as the single operation version: a usage check runs only when newState is
            // false.
            if (!newState && _resourceUsageChecker.IsOperationUsedWithErrorMessage(operationId, _bo.WebService.Operations))
            {
                return false;
            }
            return true;
        }

        // Functions
        public void OnAddFunction()
        {
            // The function is created under the web service's functions container but added to the
            // list only if the editor returns true.
            Function func = _bo.WebService.Project.CreateFunction(_bo.WebService.Functions.GUID);
            Tool.VBFunction.VBFunctionController controller = new Tool.VBFunction.VBFunctionController(new Tool.VBFunction.VBFunctionBindingObject(func));
            SetFunctionNameList(controller);
            if (controller.Process())
            {
                _bo.WebService.Functions.Add(func);
            }
            _form.RefreshUI();
        }

        /// <summary>
        /// Gives the editor every existing function of the web service. If listing fails, the error
        /// is logged and the editor still opens with whatever was added so far.
        /// </summary>
        private void SetFunctionNameList(Tool.VBFunction.VBFunctionController controller)
        {
            try
            {
                foreach (Function function in _bo.WebService.Functions)
                {
                    controller.FunctionsList.Add(function);
                }
            }
            catch (Exception e)
            {
                Dtl.Shared.Logging.DtlLogger.Error(string.Format("Failed to set VB function name list {0}", e.Message));
            }
        }

        public void OnRemoveFunction()
        {
            // An index of -1 means no selection; then nothing is removed and the form is only
            // refreshed.
            if (_form.FunctionSelectedIndex > -1)
            {
                _bo.WebService.Functions.RemoveAt(_form.FunctionSelectedIndex);
            }
            _form.RefreshUI();
        }

        public void OnEditFunction()
        {
            if (_form.FunctionSelectedIndex > -1)
            {
                // The binding object of the selected function is cloned, so the editor changes the
                // clone's project rather than the live one.
                Tool.VBFunction.VBFunctionBindingObject tmp =
                    (Tool.VBFunction.VBFunctionBindingObject)new Tool.VBFunction.VBFunctionBindingObject(_bo.WebService.Functions[_form.FunctionSelectedIndex]).Clone();
                Tool.VBFunction.VBFunctionController controller = new Tool.VBFunction.VBFunctionController(tmp);
                SetFunctionNameList(controller);
                if (controller.Process())
                {
                    // On success, the web service with the same GUID is looked up in the clone's
                    // project and adopted, which brings in the edited function.
                    _bo.WebService = (HttpWebService)tmp.Function.Project.GetRefObject(_bo.WebService.GUID);
                }
                _form.RefreshUI();
            }
            _form.RefreshUI();
        }

        public void OnInterrogate()
        {
            // Clears the cached certificate answer so this run asks again the first time a server
            // certificate is rejected.
            _acceptInvalidServerCertSet = false;
            // When operations already exist, the user must agree to replace them; answering No
            // ends the interrogation before anything is read.
            if (_bo.WebService.Operations.Count > 0 &&
                MessageBox.Show(Language.Text(LanguageConstants.ReplaceOperationsQuestion), _form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            String url = _bo.URL;
            // A URL naming an existing file is handed to the parsers as local. Anything else,
            // including an http address, is treated as remote.
            bool isLocal = CheckIfLocal(url);
            VersionedCore core = new VersionedCore(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _bo.CoreVersion);

            HTTPOperationsUsageProgressForm form = new HTTPOperationsUsageProgressForm(this, _bo.WebService.Operations);
            // The progress form is shown only when operations exist; any result other than OK
            // cancels the interrogation.
            if(_bo.WebService.Operations.Count > 0 && form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The URL is validated only after both prompts. An invalid URL shows a warning and
            // stops before any parser is created.
            if (!ValidationHelper.ValidateUrl(url))
            {
                MessageBox.Show(Language.Text(LanguageConstants.VerifyURL), Language.Text(LanguageConstants.NameInUseErrorTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The order matters. Each pass escalates from no credentials, to the process's default
            // network credentials, to credentials the user is prompted for. A later mode is
            // reached only when an earlier pass got an unauthorized response and set
            // needsReInterrogation.
            string[] credentialModes = new string[] { "NO AUTHORIZATION", "TRANSPARENT AUTHORIZATION", "USER DEFINED AUTHORIZATION" };
            bool wasUserSpecifiedCredentials = false;
            bool needsReInterrogation = false;

            _interrogationUsed = true;
            foreach (string mode in credentialModes)
            {
                try
                {
                    Cursor oldCursor = _form.Cursor;
                    // Fresh parsers are created on every pass. prepareParser gives each one that
                    // supports certificates the shared invalid-certificate callback.
                    IWSDLParser wsdlParser = core.CreateWSDLParser(url, isLocal, _bo.WebService.Project);
                    prepareParser(wsdlParser);
                    ISDATAParser sDataParser = core.CreateSDATAParser(url, isLocal, _bo.WebService);
                    prepareParser(sDataParser);
                    IODATAParser oDataParser = core.CreateODATAParser(url, isLocal, _bo.WebService);
                    prepareParser(oDataParser);

                    try
                    {
                        _form.Cursor = Cursors.WaitCursor;
                        switch (mode)
                        {
                            case "TRANSPARENT AUTHORIZATION":
                                {
                                    wsdlParser.RequiresAuthorization = true;
                                    wsdlParser.Credentials = CredentialCache.DefaultNetworkCredentials;
                                    sDataParser.RequiresAuthorization = true;
                                    sDataParser.Credentials = CredentialCache.DefaultNetworkCredentials;
                                    oDataParser.RequiresAuthorization = true;
                                    oDataParser.Credentials = CredentialCache.DefaultNetworkCredentials;
                                    break;
                                }
                            case "USER DEFINED AUTHORIZATION":
                                {
                                    wasUserSpecifiedCredentials = true;
                                    // Setting wasUserSpecifiedCredentials changes the unauthorized
                                    // checks below: from this pass on an unauthorized reply no
                                    // longer moves to another mode.
                                    var credentialData = Tool.Credentials.CredentialsHelper.PromptForCredentials(UriHelper.IsHTTPS(url));
                                    wsdlParser.RequiresAuthorization = true;
                                    wsdlParser.Credentials = credentialData;
                                    sDataParser.RequiresAuthorization = true;
                                    sDataParser.Credentials = credentialData;
                                    oDataParser.RequiresAuthorization = true;
                                    oDataParser.Credentials = credentialData;
                                    break;
                                }
                            case "NO AUTHORIZATION":
                            default:
                                {
                                    wsdlParser.RequiresAuthorization = false;
                                    wsdlParser.Credentials = null;
                                    sDataParser.RequiresAuthorization = false;
                                    sDataParser.Credentials = null;
                                    oDataParser.RequiresAuthorization = false;
                                    oDataParser.Credentials = null;
                                    break;
                                }
                        }

                        // Run starts the long-parse wrapper. The finally block stops it on every
                        // exit from the pass, including continue and break.
                        LongParsingWrapper.Run();

                        // Check for SData
                        LongParsingWrapper.InvokeParse(sDataParser);
                        // An unauthorized SData reply before user credentials were given sets
                        // needsReInterrogation and jumps straight to the next credential mode; the
                        // finally block still runs. With user credentials it falls through to the
                        // OData check.
                        if (unauthorizedResponse(sDataParser) && !wasUserSpecifiedCredentials)
                        {
                            needsReInterrogation = true;
                            continue;
                        }
                        else if (sDataParser.Operations.Count > 0)
                        {
                            // Exactly one of the SData, OData and generic flags is set true here.
                            // The existing operations are replaced by those the parser found.
                            _bo.IsGDATA = false;
                            _bo.IsODATA = false;
                            _bo.IsSDATA = true;
                            if (_bo.WebService.Operations.Count > 0)
                            {
                                _bo.WebService.Operations.Clear();
                            }
                            _bo.WebService.Operations.AddRange(sDataParser.Operations);
                            // needsReInterrogation means an earlier pass was refused, so the
                            // credentials that worked on this pass are stored in the web service.
                            // The argument wasUserSpecifiedCredentials also sets
                            // SpecifyLogonCredentails.
                            if (needsReInterrogation)
                            {
                                setSDataAuth(wasUserSpecifiedCredentials, sDataParser);
                            }
                            // This break leaves the credential loop, so the SData result ends the
                            // interrogation without trying OData or WSDL.
                            break;
                        }

                        // Check for OData
                        LongParsingWrapper.InvokeParse(oDataParser);
                        // For OData, an unauthorized reply even with user credentials ends the
                        // whole interrogation with an error that includes the parser's response.
                        if (unauthorizedResponse(oDataParser))
                        {
                            if (!wasUserSpecifiedCredentials)
                            {
                                needsReInterrogation = true;
                                continue;
                            }
                            else
                            {
                                LongParsingWrapper.Stop();
                                MessageBox.Show(String.Format("{0}{1}", Language.Text(LanguageConstants.UnableToFindResourcesWithGoodAuthAmongEndpoints), oDataParser.Response),
                                                _form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            }
                        }
                        else if (oDataParser.Operations.Count > 0)
                        {
                            _bo.IsGDATA = false;
                            _bo.IsSDATA = false;
                            _bo.IsODATA = true;
                            if (_bo.WebService.Operations.Count > 0)
                            {
                                _bo.WebService.Operations.Clear();
                            }
                            _bo.WebService.Operations.AddRange(oDataParser.Operations);
                            if (needsReInterrogation)
                            {
                                setODataAuth(wasUserSpecifiedCredentials, oDataParser);
                            }
                            break;
                        }

                        // Check for WSDL
                        try
                        {
                            LongParsingWrapper.InvokeParse(wsdlParser);

                            // Same retry rule as SData. A WSDL result with no operations, or one
                            // the user declines, falls through to the raw XML path below.
                            if (unauthorizedResponse(wsdlParser) && !wasUserSpecifiedCredentials)
                            {
                                needsReInterrogation = true;
                                continue;
                            }
                            else if (wsdlParser.Operations.Count > 0)
                            {
                                // The wrapper is suspended while the question is open and resumed
                                // just before it is stopped.
                                LongParsingWrapper.Suspend();
                                if (DialogResult.Yes ==
                                    MessageBox.Show(Language.Text(LanguageConstants.UseCurrentBehaviorQuestion),
                                                    _form.Text,
                                                    MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Question))
                                {
                                    if (needsReInterrogation)
                                    {
                                        setupWsdlAuth(wsdlParser);
                                    }
                                    if (wasUserSpecifiedCredentials)
                                    {
                                        _bo.SpecifyLogonCredentails = true;
                                    }

                                    // Accepting the WSDL result discards the dialog's edits. The
                                    // parsed data is handed over through WsdlParserData, and the
                                    // dialog is closed through its DialogResult.
                                    _closeAndDiscardAllChanges = true;
                                    _bo.WsdlParserData = wsdlParser.GetData();
                                    LongParsingWrapper.Resume();
                                    LongParsingWrapper.Stop();
                                    // The result closes the dialog as Close does; Mono ignores Close here.
                                    _form.DialogResult = DialogResult.Cancel;
                                    break;
                                }
                            }
                        }
                        catch (Tool.Parsers.Exceptions.CannotReadWsdlException)
                        {
                            // An unreadable WSDL also ends up in the raw XML path below.
                            LongParsingWrapper.Suspend();
                        }

                        // Fallback when no parser produced a usable result: the service is marked
                        // as another kind and the user is told the input will be read as raw XML.
                        _bo.IsGDATA = false;
                        _bo.IsODATA = false;
                        _bo.IsSDATA = false;
                        _bo.IsOther = true;
                        LongParsingWrapper.Suspend();
                        MessageBox.Show(Language.Text(LanguageConstants.TryingToReadInputFileAsRawXml), _form.Text);
                        LongParsingWrapper.Resume();
                    }
                    finally
                    {
                        LongParsingWrapper.Stop();
                        _form.Cursor = oldCursor;
                        _form.RefreshUI();
                    }
                }
                catch (Exception e)
                {
                    // Any exception from a pass is shown as a warning. If an earlier pass had set
                    // needsReInterrogation, the loop still moves on to the next mode.
                    MessageBox.Show(e.Message, Language.Text(LanguageConstants.NameInUseErrorTitle), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // A pass that did not ask for re-interrogation ends the loop. So, for example, a
                // first pass with no credentials that simply found nothing stops after one try.
                if (!needsReInterrogation)
                {
                    break;
                }
            }
        }

        private static bool CheckIfLocal(String url)
        {
            try
            {
                // File.Exists returns false rather than throwing for most malformed paths; the
                // catch turns anything else into false too.
                return System.IO.File.Exists(url);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Authorization code for various retrievals

        private void setODataAuth(bool isLastCall, IODATAParser odataParser)
        {
            // Credentials of type CredentialsData are dispatched on their mode, and modes other
            // than the two listed change nothing. Anything else, such as the default network
            // credentials of the transparent pass, is copied as a user name and password.
            var credentials = odataParser.Credentials as CredentialsData;
            if (null != credentials)
            {
                switch (credentials.Mode)
                {
                    case CredentialsMode.Credentials:
                        setODataCredentials(odataParser);
                        break;

                    case CredentialsMode.Certificate:
                        setCertificateCredentials(credentials);
                        break;
                }
            }
            else
            {
                setODataCredentials(odataParser);
            }

            // Callers pass wasUserSpecifiedCredentials here, so SpecifyLogonCredentails is set
            // only after the user-defined pass.
            if (isLastCall)
            {
                _bo.SpecifyLogonCredentails = true;
            }
        }

        private void setSDataAuth(bool isLastCall, ISDATAParser sdataParser)
        {
            // Same dispatch as setODataAuth. The difference lies in setSDataCredentials, which
            // picks the authentication mode from the domain.
            var credentials = (sdataParser.Credentials as CredentialsData);
            if (null != credentials)
            {
                switch (credentials.Mode)
                {
                    case CredentialsMode.Credentials:
                        setSDataCredentials(sdataParser);
                        break;

                    case CredentialsMode.Certificate:
                        setCertificateCredentials(credentials);
                        break;
                }
            }
            else
            {
                setSDataCredentials(sdataParser);
            }

            if (isLastCall)
            {
                _bo.SpecifyLogonCredentails = true;
            }
        }

        private void setSDataCredentials(ISDATAParser sdataParser)
        {
            // Unwraps CredentialsData or a plain NetworkCredential through GetNetworkCredential
            // before copying the fields.
            var credentials = GetNetworkCredential(sdataParser.Credentials);
            _bo.WebService.Authentication.Username.Value = credentials.UserName;
            _bo.WebService.Authentication.Password.Value = credentials.Password;
            _bo.WebService.Authentication.Domain.Value = credentials.Domain;
            // A non-empty domain selects Windows authentication and an empty one basic/digest. For
            // example, domain CORP with user alice gives WindowsAuth, while alice alone gives
            // BasicDigestAuth.
            if (!string.IsNullOrEmpty(_bo.WebService.Authentication.Domain.Value))
            {
                _bo.WebService.AuthMode = HttpWebService.HttpAuthModeEnum.WindowsAuth;
            }
            else
            {
                _bo.WebService.AuthMode = HttpWebService.HttpAuthModeEnum.BasicDigestAuth;
            }
        }

        private void setupWsdlAuth(IWSDLParser wsdlParser)
        {
            // Same dispatch as the OData version, but without the SpecifyLogonCredentails step;
            // OnInterrogate sets that itself for WSDL.
            var credentials = wsdlParser.Credentials as CredentialsData;
            if (null != credentials)
            {
                switch (credentials.Mode)
                {
                    case CredentialsMode.Credentials:
                        setWSDLCredentials(wsdlParser);
                        break;

                    case CredentialsMode.Certificate:
                        setCertificateCredentials(credentials);
                        break;
                }
            }
            else
            {
                setWSDLCredentials(wsdlParser);
            }
        }

        private void setWSDLCredentials(IWSDLParser wsdlParser)
        {
            _bo.WebService.Authentication.Username.Value = GetNetworkCredential(wsdlParser.Credentials).UserName;
            _bo.WebService.Authentication.Password.Value = GetNetworkCredential(wsdlParser.Credentials).Password;
            _bo.WebService.Authentication.Domain.Value = GetNetworkCredential(wsdlParser.Credentials).Domain;
            // Unlike SData, WSDL and OData credentials always select Windows authentication,
            // whether or not a domain was given.
            _bo.WebService.AuthMode = HttpWebService.HttpAuthModeEnum.WindowsAuth;
        }

        private void setCertificateCredentials(CredentialsData data)
        {
            // A certificate is serialized into the web service only when one is present, but the
            // mode becomes X509 in both cases.
            if (null != data.Certificate)
            {
                _bo.WebService.X509Certificate.Value = CertificateHelper.SerializeCertificate(data.Certificate);
            }
            _bo.WebService.AuthMode = HttpWebService.HttpAuthModeEnum.X509Auth;
        }

        private void setODataCredentials(IODATAParser odataParser)
        {
            _bo.WebService.Authentication.Username.Value = GetNetworkCredential(odataParser.Credentials).UserName;
            _bo.WebService.Authentication.Password.Value = GetNetworkCredential(odataParser.Credentials).Password;
            _bo.WebService.Authentication.Domain.Value = GetNetworkCredential(odataParser.Credentials).Domain;
            _bo.WebService.AuthMode = HttpWebService.HttpAuthModeEnum.WindowsAuth;
        }

        private NetworkCredential GetNetworkCredential(ICredentials credentials)
        {
            // Accepts either a NetworkCredential directly or a CredentialsData wrapping one.
            // Anything else, including null, gives null.
            if (credentials is NetworkCredential)
            {
                return credentials as NetworkCredential;
            }
            if (credentials is CredentialsData)
            {
                var tmp = credentials as CredentialsData;
                if (tmp.Credentials is NetworkCredential)
                {
                    return tmp.Credentials as NetworkCredential;
                }
            }
            return null;
        }

        private bool unauthorizedResponse(IParser parser)
        {
            // All three parsers share this one unauthorized test, so they agree on what counts as
            // a refused reply.
            return ParserHelper.HasUnauthorizedResponse(parser);
        }

        #endregion Authorization code for various retrievals

        #region Acceptance of Invalid Server Certificates

        private ICredentials PromptForCredentials()
        {
            return null;
        }

        private void prepareParser(IParser parser)
        {
            // Parsers that do not implement ICertificateSupport are left unchanged and keep the
            // default certificate handling.
            var supportCertificates = parser as ICertificateSupport;
            if (null == supportCertificates)
            {
                return;
            }

            supportCertificates.InvalidServerCertificateCallback = new RemoteCertificateValidationCallback(onInvalidServerCertificate);
        }

        private bool onInvalidServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The first answer in an interrogation run is reused for every later certificate event
            // in that run, from any parser or pass. sslPolicyErrors is not inspected.
            if (_acceptInvalidServerCertSet)
            {
                return _acceptInvalidServerCert;
            }

            // The wrapper is suspended while the question is open and resumed in the finally
            // block, even if showing the message box throws.
            LongParsingWrapper.Suspend();
            try
            {
                string message = Language.Text(LanguageConstants.AcceptInvalidServerCertModelessQuestion);
                string title = Language.Text(LanguageConstants.CertificateTitle);
                bool accept = MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

                _acceptInvalidServerCertSet = true;
                _acceptInvalidServerCert = accept;
                return accept;
            }
            finally
            {
                LongParsingWrapper.Resume();
            }
        }

        #endregion

        /// <summary>
        /// The form's load only triggers a refresh; all display logic lives in RefreshUI.
        /// </summary>
        public void OnLoad()
        {
            _form.RefreshUI();
        }

        public void OnNotRequiredChecked()
        {
            // Each authentication handler sets one flag on the binding object and refreshes the
            // form so the controls reflect the new mode.
            _bo.IsNoAuthentication = true;
            _form.RefreshUI();
        }

        public void OnDigestAuthenticationChecked()
        {
            _bo.IsBasicDigestAuthentication = true;
            _form.RefreshUI();
        }

        public void OnWindowsAuthenticationChecked()
        {
            _bo.IsWindowsAutheniction = true;
            _form.RefreshUI();
        }

        public void OnOpenAuthenticationChecked()
        {
            _bo.IsOpenAuthentication = true;
            _form.RefreshUI();
        }

        public void OnX509AuthenticationChecked()
        {
            _bo.IsX509Authentication = true;
            _form.RefreshUI();
        }

        public void OnOAuth2Checked()
        {
            _bo.IsOAuth2Authentication = true;
            _form.RefreshUI();
        }

        public void OnTestAuthentication()
        {
            // Runs the authentication test against the web service as currently edited, unsaved
            // changes included. The second argument is passed as null.
            DialogSequences.OnTestAuthentication(_bo.WebService, null);
        }

        public void OnTest()
        {
            // Like the authentication test, this uses the in-memory web service and passes null as
            // the second argument.
            DialogSequences.OnTest(_bo.WebService, null);
        }

        public bool OnMultiplePreHideAll()
        {
            bool exists = false;
            int usedOpCount = 0;
            string operationName = string.Empty;
            StringBuilder wsName = new StringBuilder();
            StringBuilder multiOpUsingWsName = new StringBuilder();

            // The loop bound comes from the grid's row count, but the index is used on the
            // project's MultipleOperations, so the grid rows and that list are expected to line
            // up.
            for (int index = 0; index < _form.operations.multipleOperations.Rows.Count; index++)
            {
                MultipleOperation multiOp = _bo.WebService.Project.MultipleOperations[index];
                if (multiOp != null && _resourceUsageChecker.IsOperationUsed(multiOp.GUID, _bo.WebService.Operations, out operationName))
                {
                    exists = true;
                    usedOpCount++;
                    wsName.Append(operationName);
                    multiOpUsingWsName.Append(string.Format("{0},", multiOp.Name));
                }
            }

            if (exists)
            {
                string message = string.Empty;
                // Drops the trailing comma; for example "MA,MB," becomes "MA,MB". At least one
                // name was appended whenever exists is true. The names in wsName are joined with
                // no separator.
                multiOpUsingWsName.Remove(multiOpUsingWsName.Length - 1, 1);
                // The count picks between the singular and plural warning text.
                if (usedOpCount == 1)
                {
                    message = Language.Text(LanguageConstants.SingleHideOpPartOfMultiOp, multiOpUsingWsName.ToString(), wsName.ToString());
                }
                else if (usedOpCount > 1)
                {
                    message = Language.Text(LanguageConstants.MultipleHideOpPartOfMultiOps, multiOpUsingWsName.ToString(), wsName.ToString());
                }

                MessageBox.Show(message, _form.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Returns true when at least one multiple operation is in use, after the warning has
            // been shown.
            return exists;
        }
        #endregion

        #region Private utility and member methods

        private bool saveLanrinexToToStore()
        {
            // Projects of a multiple web service parent are never written here; the method reports
            // success without touching the store.
            if (!(_boParent is MultipleWebServiceConfigurationBindingObject))
            {
                string currentLanrinexMd5 = null;
                // Both values are set before hashing, so they are part of the compared dump. If
                // they differ from the baseline, that alone makes the hashes differ and triggers a
                // write.
                _bo.WebService.Project.ConfigFromOldVersionDisplayed = true;
                _bo.WebService.Project.LastEditedVersion = Lanrinex.Lanrinex.CurrentCoreVersion;
                using (Stream stream = _bo.WebService.Project.XMLDumpStream)
                {
                    currentLanrinexMd5 = DataHelper.Md5Hash(stream);
                }
                // An unchanged hash means nothing needs writing, and the method returns true.
                if (_orginalLanrinexMd5 != currentLanrinexMd5)
                {
                    if (!_bo.WebService.Project.IsMultiple)
                    {
                        // A single project is renamed after its web service before it is stored.
                        _bo.WebService.Project.Name = _bo.WebService.Name;
                    }
                    //remove stored user credentials
                    foreach (HttpOperation httpOperation in _bo.SingleOperations as Collection<HttpOperation>)
                    {
                        foreach (Parameter param in httpOperation.Request.InputParameters)
                        {
                            if (!string.IsNullOrEmpty(param.Value))
                            {
                                param.Value = "";
                            }
                        }
                    }
                    // removal of user credentails ends here

                    bool saved = ConfigurationCollection.SaveLanrinexToStoreOrErrorMessage(_bo.WebService.Project);
                    // The baseline moves only on success. After a failed write, a later Cancel
                    // still sees unsaved changes and a later Apply tries again.
                    if (saved)
                    {
                        _orginalLanrinexMd5 = currentLanrinexMd5;
                    }
                    return saved;
                }
            }
            return true;
        }

        #endregion
    }
}
