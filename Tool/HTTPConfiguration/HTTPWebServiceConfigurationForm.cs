/*
 * Edits one HTTP web service definition across several tabs: _bo carries the data that the
 * designer's bindings read and write, and _controller decides what each user action does. The
 * two-argument constructor builds the controls, replaces the placeholder captions with translated
 * text, stores the controller and binding object, and subscribes to the Operations and Constants
 * controls. From then on, every handler only forwards to a controller method. Load runs the
 * controller's OnLoad before it binds the header grid and the OAuth panel, and RefreshUI pushes
 * _bo's state back into the controls. Pre-events from Operations let the controller veto a change
 * through cancel flags.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Tool.Controls;
using Lanrinex;
using talridor.TipControl;

namespace Tool.HTTPConfiguration
{
    public partial class HTTPWebServiceConfigurationForm : BaseForm
    {
        #region Private Vars

        private HTTPWebServiceConfigurationController _controller;
        private HTTPWebServiceConfigurationBindingObject _bo;

        #endregion // Private Vars

        #region Constructor

        /// <summary>
        /// Passes a null controller to BaseForm and leaves _controller and _bo unset, so only the
        /// layout is built; the event handlers and RefreshUI need the two-argument constructor.
        /// </summary>
        public HTTPWebServiceConfigurationForm()
            : base(null)
        {
            InitializeComponent();
        }

        public HTTPWebServiceConfigurationForm(HTTPWebServiceConfigurationController controller, HTTPWebServiceConfigurationBindingObject bo)
            : base(controller)
        {
            InitializeComponent();
            // These calls must follow InitializeComponent, because headerGrid and
            // certificateImportControl exist only once it has run.
            Tool.Controls.MonoGridRows.Attach(headerGrid);
            Tool.Controls.MonoBindings.WriteWhenChanged(certificateImportControl, "Certificate");

            // Runs after InitializeComponent so that translated text replaces the angle-bracketed
            // placeholder captions the designer assigns.
            applyTransaltion();

            _controller = controller;

            _bo = bo;

            //operations events
            operations.SingleAdd += new EventHandler(onSingleAdd);
            operations.SingleEdit += new EventHandler(onSingleEdit);

            // Each Pre event carries a cancel flag that the handlers below fill from the
            // controller's answer, so Operations can drop the change before applying it.
            operations.SinglePreRemove += new PreRemoveEventHandler(onSinglePreRemove);
            operations.MultiplePreRemove += new PreRemoveEventHandler(onMultiPreRemove);

            operations.SinglePreAvailableChange += new PreAvailableChangeEventHandler(onSinglePreAvailableChange);
            operations.MultiplePreAvailableChange += new PreAvailableChangeEventHandler(onMultiplePreAvailableChange);

            operations.MultiplePreHideAll += new PreRemoveEventHandler(operations_MultiplePreHideAll);

            //constants events
            constants.Add += new EventHandler(onAddConstant);

            //bindings
            nameDescription.SetBinding(bo);
            // Operations is given the web service object directly rather than through a binding;
            // RefreshUI assigns it again on every refresh.
            operations.WebService = _bo.WebService;

            unknownOtherRadioFocus = true;
            unknownOtherRadio.GotFocus += new EventHandler(unknownOtherRadio_GotFocus);
            // Runs the same helper on each of the four service-type radios; the designer binds
            // each radio's Checked to one of BindingObject's IsODATA, IsSDATA, IsGDATA and IsOther
            // flags.
            foreach (RadioButton typeRadio in new[] { odataRadio, sdataRadio, gdataRadio, unknownOtherRadio })
            {
                MonoBindings.WriteWhenChecked(typeRadio);
            }
            odataRadio.GotFocus += new EventHandler(odataRadio_GotFocus);
        }

        #endregion //Constructor


        #region Events

        // PreHide event handler
        private void operations_MultiplePreHideAll(object sender, PreRemoveEventArgs e)
        {
            // Unlike the other Pre handlers, the controller's result is used as the cancel flag
            // without negation, so true here stops the hide.
            e.CancelRemove = _controller.OnMultiplePreHideAll();
        }

        private void odataRadio_GotFocus(object sender, EventArgs e)
        {
            unknownOtherRadioFocus = false;
        }

        private void unknownOtherRadio_GotFocus(object sender, EventArgs e)
        {
            unknownOtherRadioFocus = true;
        }
        private bool unknownOtherRadioFocus;
        // Constants events
        private void onAddConstant(object sender, EventArgs e)
        {
            _controller.OnAddConstant();
        }

        #endregion // Events


        #region Operations Events

        // operations.SingleAdd
        private void onSingleAdd(object sender, EventArgs e)
        {
            _controller.OnSingleAdd();
        }

        // operations.SinglePreRemove
        private void onSinglePreRemove(object sender, PreRemoveEventArgs e)
        {
            // The controller returns true to allow the removal, so its result is negated; a false
            // answer, for example, sets CancelRemove to true and the operation stays.
            e.CancelRemove = !_controller.OnSinglePreRemove(e.OperationId);
        }

        // operations.MultiplePreRemove
        private void onMultiPreRemove(object sender, PreRemoveEventArgs e)
        {
            e.CancelRemove = !_controller.OnMultiPreRemove(e.OperationId);
        }

        // operations.SinglePreAvailableChange
        private void onSinglePreAvailableChange(object sender, PreAvailableChangeEventArgs e)
        {
            // Same negation as the removal handlers: the controller approves the new availability
            // state by returning true.
            e.CancelStateChange = !_controller.OnSinglePreAvailableChange(e.OperationId, e.AvailableFlagNewState);
        }

        // operations.MultiplePreAvailableChange
        private void onMultiplePreAvailableChange(object sender, PreAvailableChangeEventArgs e)
        {
            e.CancelStateChange = !_controller.OnMultiplePreAvailableChange(e.OperationId, e.AvailableFlagNewState);
        }

        // operations.SingleEdit
        private void onSingleEdit(object sender, EventArgs e)
        {
            _controller.OnSingleEdit();
        }

        #endregion // Operations Events


        #region Application Specific Functions

        /// <summary>
        /// Each caption comes from Language.Text by a LanguageConstants key; the tip texts the
        /// designer loads from resources (rootTip2, authTip1, advancedTip, requestHeadersTip) are
        /// overwritten here as well.
        /// </summary>
        private void applyTransaltion()
        {
            //main
            this.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_MAIN_TITLE);

            //root group
            webServiceUrlGroup.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_ROOT_GROUP);
            urlLabel.Text = Language.Text(LanguageConstants.URL);
            interrogate.Text = Language.Text(LanguageConstants.INTERROGATE);
            rootTip2.TipText = Language.Text(LanguageConstants.HTTP_CONFIGURATION_ROOT_TIP2);

            //modality group
            webServiceTypeGroup.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_MODALITY_GROUP);
            odataRadio.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_MODALITY_RESTFUL);
            sdataRadio.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_MODALITY_SDATA);
            gdataRadio.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_MODALITY_GDATA);
            unknownOtherRadio.Text = Language.Text(LanguageConstants.GENERAL_UNKNOWN_OTHER);

            operations.SingleTipText = Language.Text(LanguageConstants.HTTP_CONFIGURATION_SINGLE_OP_TIP);
            operations.MultipleTipText = Language.Text(LanguageConstants.HTTP_CONFIGURATION_MULTIPLE_OP_TIP);

            operations.SingleGroupName = Language.Text(LanguageConstants.HTTP_CONFIGURATION_SINGLE_OP_GROUP);

            //auth group

            authTip1.TipText = Language.Text(LanguageConstants.HTTP_CONFIGURATION_AUTH_TIP1);
            authTip2.TipText = Language.Text(LanguageConstants.HTTP_CONFIGURATION_AUTH_TIP2);
            test.Text = Language.Text(LanguageConstants.TEST);

            authenticationDetails.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_AUTH_DETAILS_GROUP);
            details.Text = Language.Text(LanguageConstants.DETAILS);
            notRequiredRadio.Text = Language.Text(LanguageConstants.NOT_REQUIRED);
            basicDigestAuthenticationRadio.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_BASIC_DIGEST_AUTHENTICATION);
            windowsAuthenticationRadio.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_WINDOWS_AUTHENTICATION);
            openAuthenticationRadio.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_OPEN_AUTHENTICATION);
            x509AuthenticationRadioButton.Text = Language.Text(LanguageConstants.CLIENT_CERTIFICATE_LOCATION);

            //advanced tab
            functionsGroup.Text = Language.Text(LanguageConstants.FUNCTIONS);
            addFunction.Text = Language.Text(LanguageConstants.ADD_SOMETHING);
            removeFunction.Text = Language.Text(LanguageConstants.REMOVE_SOMETHING);
            editFunction.Text = Language.Text(LanguageConstants.EDIT_SOMETHING);

            advancedTip.TipText = Language.Text(LanguageConstants.HTTP_CONFIGURATION_ADVANCED_TIP);

            //tab names
            generalTab.Text = Language.Text(LanguageConstants.GENERAL);
            operationsTab.Text = Language.Text(LanguageConstants.OPERATIONS);
            webServiceRootTab.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_ROOT_TAB);
            constantsTab.Text = Language.Text(LanguageConstants.CONSTANTS);
            authenticationTab.Text = Language.Text(LanguageConstants.AUTHENTICATION);
            advancedTab.Text = Language.Text(LanguageConstants.ADVANCED);

            headersTab.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_HEADERS_TAB);
            requestHeadersGroup.Text = Language.Text(LanguageConstants.HTTP_CONFIGURATION_REQUEST_HEADERS);
            headerNameColumn.HeaderText = Language.Text(LanguageConstants.HEADER_NAME);
            headerAllowMappingColumn.HeaderText = Language.Text(LanguageConstants.HEADER_ALLOW_MAPPING);
            headerColumn.HeaderText = Language.Text(LanguageConstants.HEADER_VALUE);
            requestHeadersTip.TipText = Language.Text(LanguageConstants.HTTP_CONFIGURATION_REQUEST_HEADERS_TIP);

            ckEnableLogging.Text = Language.Text(LanguageConstants.ENABLE_LOGGING);
        }

        public override void RefreshUI()
        {
            base.RefreshUI();
            // Assigned before operations.RefreshUI so that the Operations control redraws against
            // the web service _bo currently holds.
            operations.WebService = _bo.WebService;
            nameDescription.RefreshUI();
            operations.RefreshUI();
            constants.RefreshUI();

            // Authentication
            notRequiredRadio.Checked = _bo.IsNoAuthentication;
            // Setting Checked to true raises CheckedChanged, so a refresh also calls the matching
            // controller On…Checked method, just as a user click would.
            openAuthenticationRadio.Checked = _bo.IsOpenAuthentication;
            windowsAuthenticationRadio.Checked = _bo.IsWindowsAutheniction;
            basicDigestAuthenticationRadio.Checked = _bo.IsBasicDigestAuthentication;
            x509AuthenticationRadioButton.Checked = _bo.IsX509Authentication;
            // The detail panels are shown directly from the same flags; the basic/digest panel's
            // Visible binding uses DataSourceUpdateMode.Never, so it only reads from the binding
            // object.
            openAuthenticationDetails1.Visible = _bo.IsOpenAuthentication;
            windowsAuthenticationDetails1.Visible = _bo.IsWindowsAutheniction;
            basicDigestAuthenticationDetails1.Visible = _bo.IsBasicDigestAuthentication;
            certificateImportControl.Visible = _bo.IsX509Authentication;


            // Advanced
            functionsList.Items.Clear();
            foreach (Function func in _bo.Functions)
            {
                functionsList.Items.Add(func.Name);
            }

        }

        /// <summary>
        /// Repeats the two data-source assignments made in Load, so the header grid and the OAuth
        /// panel follow _bo after its header list or web service object changes.
        /// </summary>
        public void ResetDataSources()
        {
            headerBindingSource.DataSource = _bo.GlobalHttpHeaders;
            openAuthenticationDetails1.WebService = _bo.WebService;
        }

        public int FunctionSelectedIndex
        {
            // Gives -1 when no function is selected, as ListBox.SelectedIndex does.
            get { return functionsList.SelectedIndex; }
        }
        private void HeaderBindingSource_AddingNew(object sender, AddingNewEventArgs e)
        {
            // New header rows are created through the project that owns the web service, not by
            // the grid, so AllowNew works on this type. The cast needs WebService to be a
            // LanrinexObject; any other type gives null here and the Project access throws.
            e.NewObject = (_bo.WebService as LanrinexObject).Project.CreateHeader(Guid.Empty);
        }
        #endregion // Application Specific Functions


        #region Event Handlers

        /// <summary>
        /// CheckedChanged fires both for the radio losing the check and for the one gaining it;
        /// testing Checked makes the controller run once per selection, for the newly chosen mode
        /// only.
        /// </summary>
        private void notRequiredRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (notRequiredRadio.Checked)
            {
                _controller.OnNotRequiredChecked();
            }
        }

        /// <summary>
        /// Same checked-only guard as above, so moving the selection away from this radio does not
        /// reach the controller.
        /// </summary>
        private void basicDigestAuthenticationRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (basicDigestAuthenticationRadio.Checked)
            {
                _controller.OnDigestAuthenticationChecked();
            }
        }

        private void windowsAuthenticationRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (windowsAuthenticationRadio.Checked)
            {
                _controller.OnWindowsAuthenticationChecked();
            }
        }

        private void openAuthenticationRadio_CheckedChanged(object sender, EventArgs e)
        {
            if (openAuthenticationRadio.Checked)
            {
                _controller.OnOpenAuthenticationChecked();
            }
        }

        private void addFunction_Click(object sender, EventArgs e)
        {
            _controller.OnAddFunction();
        }

        private void editFunction_Click(object sender, EventArgs e)
        {
            _controller.OnEditFunction();
        }

        private void removeFunction_Click(object sender, EventArgs e)
        {
            _controller.OnRemoveFunction();
        }

        private void HTTPWebServiceConfigurationForm_Load(object sender, EventArgs e)
        {
            // The controller's OnLoad runs first; only then is the grid bound to
            // _bo.GlobalHttpHeaders and the OAuth panel given the web service, so both read _bo
            // after OnLoad has finished.
            _controller.OnLoad();

            headerBindingSource.DataSource = _bo.GlobalHttpHeaders;
            openAuthenticationDetails1.WebService = _bo.WebService;
            // Replaces the designer's 774-pixel client height with a 700-pixel outer height before
            // centring; MinimumSize of 400×300 still limits later resizing.
            this.Height = 700;
            this.CenterToScreen();
        }

        private void test_Click(object sender, EventArgs e)
        {
            _controller.OnTestAuthentication();
        }

        private void functionsList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Double-clicking a name does the same as the Edit button, acting on whatever
            // FunctionSelectedIndex reports at that moment.
            _controller.OnEditFunction();
        }

        private void interrogate_Click(object sender, EventArgs e)
        {
            _controller.OnInterrogate();
        }

        private void apply_Click(object sender, EventArgs e)
        {
            base.OnApplyButton();
        }

        #endregion // Event Handlers

        /// <summary>
        /// Same checked-only guard as the other authentication radios; the designer binds this
        /// radio's Enabled to CanConfigureCertificate, so it can be chosen only while that flag is
        /// true.
        /// </summary>
        private void x509AuthenticationRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (x509AuthenticationRadioButton.Checked)
            {
                _controller.OnX509AuthenticationChecked();
            }
        }
    }
}
