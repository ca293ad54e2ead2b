using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Allador.Utils;
using TIAPI.StrongTypes;
using Tool.Classes;
using Tool.Interfaces;
using solvelio;

namespace Tool.Forms
{
    /// <summary>
    /// The step editor: the step's name, description and input (General), the web-service
    /// configuration, operation, document file and call frequency (Web Service), the DTL mapping
    /// (Mapping) and the fail options (Options). Every change goes straight to the controller; OK
    /// validates and saves the step, and the form closes with DialogResult.OK so that the host
    /// stores the entry. The form is shown modeless by ToolConfig.ShowStepEditor.
    /// </summary>
    public class ConfigForm : Form
    {
        private Classes.Controller _controller;
        private LanguageProvider _lang;
        // Set while the controls are filled from the controller, so that their change events do
        // not write back.
        private bool _filling;

        public ConfigForm(Classes.Controller controller, LanguageProvider lang)
        {
            _controller = controller;
            _lang = lang;

            InitializeComponent();

            Text = _lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_TOOLNAME, "<Web Service Connector>");
            generalTab.Text = text(CodeConstants.WSSCFG_TABGENERAL, "<General>");
            stepNameLabel.Text = text(CodeConstants.WSSCFG_STEPNAME, "<Name:>");
            stepDescriptionLabel.Text = text(CodeConstants.WSSCFG_STEPDESC, "<Description:>");
            stepInputLabel.Text = text(CodeConstants.WSSCFG_STEPINPUT, "<Input data:>");
            webServiceTab.Text = text(CodeConstants.WSSCFG_TABWEBSERVICE, "<Web Service>");
            webServiceGroup.Text = text(CodeConstants.WSSCFG_WEBSERVICEGP, "<Web Service Configuration>");
            configurationLabel.Text = text(CodeConstants.WSSCFG_WEBSERVICE, "<Configuration:>");
            configurationTip.Text = text(CodeConstants.WSSCFG_WEBSERVICETIP, "<Select the web service configuration that this step calls.>");
            operationGroup.Text = text(CodeConstants.WSSCFG_OPERATIONGGP, "<Operation>");
            operationLabel.Text = text(CodeConstants.WSSCFG_OPERATION, "<Operation:>");
            refreshOperation.Text = text(CodeConstants.WSSCFG_STEPREFRESH, "<Refresh>");
            toolTip.SetToolTip(refreshOperation, text(CodeConstants.WSSCFG_REFRESHTIP, "<Read the operations of the configuration again>"));
            fileDocumentGroup.Text = text(CodeConstants.WSSCFG_FILEINPDOCSGR, "<Input Document from a File>");
            fileDocumentPathLabel.Text = text(CodeConstants.WSSCFG_INPFILEPATH, "<File path:>");
            fileDocumentContentTypeLabel.Text = text(CodeConstants.WSSCFG_CONTENT, "<Content type:>");
            fileDocumentTip.Text = text(CodeConstants.WSSCFG_INPTIP, "<The operation consumes a document: the file given here is sent as that document.>");
            callFrequencyGroup.Text = text(CodeConstants.WSSCFG_CALLFREQGP, "<Call Frequency>");
            callSingle.Text = text(CodeConstants.WSSCFG_CALLFREQSINGLE, "<Call the web service once for the whole input data>");
            callPerHighestObjLevel.Text = text(CodeConstants.WSSCFG_CALLFREQPERHIGHEST, "<Call the web service once for each record of the highest level>");
            mappingTab.Text = text(CodeConstants.WSSCFG_TABMAPPING, "<Mapping>");
            dtlControl.SourcePaneTitle = text(CodeConstants.WSSCFG_DataInput, "<Step Input Data>");
            dtlControl.DestinationPaneTitle = text(CodeConstants.WSSCFG_ToolInput, "<Web Service Input>");
            dtlControl.Tip = text(CodeConstants.WSSCFG_DTL_MAPPINGTIP, "<Map the step input data to the input of the web service operation.>");
            optionsTab.Text = text(CodeConstants.WSSCFG_TABOPTIONS, "<Options>");
            ok.Text = Language.Text(LanguageConstants.BUTTON_OK);
            cancel.Text = Language.Text(LanguageConstants.BUTTON_CANCEL);

            // Only the values the step accepts are offered, each once (the host's enums give one value two names).
            foreach (StepFailOptions option in Enum.GetValues(typeof(StepFailOptions)).Cast<StepFailOptions>().Distinct())
            {
                if (Classes.Validations.IsStepFailOptionValid(option))
                {
                    stepFailOption.Items.Add(option);
                }
            }
            foreach (TaskFailOptions option in Enum.GetValues(typeof(TaskFailOptions)).Cast<TaskFailOptions>().Distinct())
            {
                if (Classes.Validations.IsTaskFailOptionValid(option))
                {
                    taskFailOption.Items.Add(option);
                }
            }
        }

        public IToolUtilities ToolUtilities { get; set; }

        /// <summary>
        /// A new step opens on the General tab, an existing one on the Mapping tab.
        /// </summary>
        public bool NewStep { get; set; }

        /// <summary>
        /// Looks up a string in this component's table, falling back to defaultText when the string
        /// is missing.
        /// </summary>
        private string text(int stringId, string defaultText)
        {
            return _lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, stringId, defaultText);
        }

        /// <summary>
        /// The controller has been loaded by now (ToolConfig loads it before Show); the controls
        /// are filled from it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Set before any control changes, so the change events raised while filling do not
            // write back into the controller.
            _filling = true;
            try
            {
                ToolConfigLayoutSettings layout = _controller.FormLayoutSettings;
                // A saved layout is used only when it has a size. Otherwise the designer's
                // CenterParent placement stays.
                if (layout != null && !layout.Size.IsEmpty)
                {
                    // Without Manual, the saved Location would be ignored when the form is shown.
                    StartPosition = FormStartPosition.Manual;
                    Location = layout.Location;
                    Size = layout.Size;
                    WindowState = layout.WindowState;
                }

                stepName.Text = _controller.Name;
                stepDescription.Text = _controller.Description;

                // The first, empty entry stands for no input.
                stepInput.Items.Clear();
                // Index 0 is selected first, so when no input matches, the empty entry stays
                // selected.
                stepInput.Items.Add(new InputItem(null));
                stepInput.SelectedIndex = 0;
                foreach (IMappableObject input in _controller.AllInputs)
                {
                    int index = stepInput.Items.Add(new InputItem(input));
                    // Inputs are matched by display name, not by reference, so the controller's
                    // InputData need not be the same object.
                    if (_controller.InputData != null && input.ParameterSourceDisplayName == _controller.InputData.ParameterSourceDisplayName)
                    {
                        stepInput.SelectedIndex = index;
                    }
                }

                configuration.Items.Clear();
                foreach (string name in _controller.ConfigurationNames)
                {
                    configuration.Items.Add(name);
                }
                // A configuration name that is not in the list leaves nothing selected.
                configuration.SelectedItem = _controller.Configuration == null ? null : _controller.Configuration.Name;
                fillOperations();

                fileDocumentPath.Text = _controller.FileDocumentPath;
                fileDocumentContentType.Text = _controller.FileDocumentContentType;
                callPerHighestObjLevel.Checked = _controller.CallFreqPerHighestObjLevel;
                // callSingle has no handler. callPerHighestObjLevel's CheckedChanged fires on both
                // check and uncheck, so it covers both choices.
                callSingle.Checked = !_controller.CallFreqPerHighestObjLevel;
                stepFailOption.SelectedItem = _controller.StepFailOption;
                taskFailOption.SelectedItem = _controller.TaskFailOption;

                tabControl.SelectedIndex = NewStep ? CodeConstants.GeneralTabPageIndex : CodeConstants.MappingTabPageIndex;
            }
            finally
            {
                _filling = false;
            }
            // Runs after _filling is cleared and only reads the controller.
            showDocumentSource();
            base.OnLoad(e);
        }

        /// <summary>
        /// Selects the operation whose ID matches the controller's. If none matches, nothing is
        /// selected. Callers must set _filling first, or the selection calls SetOperation. Refresh
        /// is enabled only when an operation is set (a non-empty Guid).
        /// </summary>
        private void fillOperations()
        {
            operation.Items.Clear();
            foreach (IOperationDetails details in _controller.Operations)
            {
                int index = operation.Items.Add(new OperationItem(details));
                if (details.OperationID == _controller.OperationID)
                {
                    operation.SelectedIndex = index;
                }
            }
            refreshOperation.Enabled = _controller.OperationID != Guid.Empty;
        }

        /// <summary>
        /// The document file can be set only when the operation takes a document and the input is
        /// not a document from another step.
        /// </summary>
        private void showDocumentSource()
        {
            fileDocumentGroup.Enabled = _controller.IsDocumentSourceAvailable;
        }

        private void stepName_TextChanged(object sender, EventArgs e)
        {
            if (!_filling) _controller.Name = stepName.Text;
        }

        private void stepDescription_TextChanged(object sender, EventArgs e)
        {
            if (!_filling) _controller.Description = stepDescription.Text;
        }

        private void stepInput_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_filling) return;
            InputItem item = stepInput.SelectedItem as InputItem;
            // The empty first entry yields a null input.
            _controller.SetInputData(item == null ? null : item.Input, true);
            showDocumentSource();
        }

        private void configuration_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection is ignored, so the controller keeps its configuration.
            if (_filling || configuration.SelectedItem == null) return;
            // Set before the operations are refilled, because the list is read from the controller
            // right after.
            _controller.ConfigurationName = (string)configuration.SelectedItem;
            // The saved operation is reselected without calling SetOperation.
            _filling = true;
            try
            {
                fillOperations();
            }
            finally
            {
                _filling = false;
            }
            showDocumentSource();
        }

        private void operation_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_filling) return;
            // With no selected item, the controller's operation is left as it is.
            OperationItem item = operation.SelectedItem as OperationItem;
            if (item != null)
            {
                _controller.SetOperation(item.Operation, true);
            }
            refreshOperation.Enabled = _controller.OperationID != Guid.Empty;
            showDocumentSource();
        }

        private void refreshOperation_Click(object sender, EventArgs e)
        {
            // Only the current operation is refreshed. The operation list is not refilled here.
            _controller.RefreshOperation(_controller.OperationID);
            showDocumentSource();
        }

        private void fileDocumentPath_TextChanged(object sender, EventArgs e)
        {
            if (!_filling) _controller.FileDocumentPath = fileDocumentPath.Text;
        }

        private void fileDocumentContentType_TextChanged(object sender, EventArgs e)
        {
            if (!_filling) _controller.FileDocumentContentType = fileDocumentContentType.Text;
        }

        private void browseFileDocument_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Language.Text(LanguageConstants.OpenFileDialogCaption, fileDocumentGroup.Text);
                dialog.FileName = fileDocumentPath.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Setting the text raises TextChanged, which writes the path to the
                    // controller.
                    fileDocumentPath.Text = dialog.FileName;
                }
            }
        }

        private void callPerHighestObjLevel_CheckedChanged(object sender, EventArgs e)
        {
            if (!_filling) _controller.CallFreqPerHighestObjLevel = callPerHighestObjLevel.Checked;
        }

        private void stepFailOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast relies on the items being the enum values added in the constructor.
            if (!_filling && stepFailOption.SelectedItem != null) _controller.StepFailOption = (StepFailOptions)stepFailOption.SelectedItem;
        }

        private void taskFailOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_filling && taskFailOption.SelectedItem != null) _controller.TaskFailOption = (TaskFailOptions)taskFailOption.SelectedItem;
        }

        /// <summary>
        /// A failed check is shown and the form stays open; a warning asks whether to go on. The
        /// step is then saved, and the form closes with OK, so that the host stores the entry.
        /// </summary>
        private void ok_Click(object sender, EventArgs e)
        {
            Classes.ValidationResult result = _controller.CheckValid();
            if (!result.IsValid)
            {
                MessageBox.Show(this, result.FailReason, Language.Text(LanguageConstants.CaptionError), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (result.IsWarning &&
                MessageBox.Show(this, result.FailReason, Language.Text(LanguageConstants.CaptionWarning), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            ToolConfigLayoutSettings layout = new ToolConfigLayoutSettings();
            // When the form is maximized or minimized, RestoreBounds keeps its normal size, and
            // WindowState records the state separately.
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            layout.Location = bounds.Location;
            layout.Size = bounds.Size;
            layout.WindowState = WindowState;
            // Set before Save so that the layout is stored with the step.
            _controller.FormLayoutSettings = layout;

            _controller.Save();
            // The form is modeless, so setting DialogResult does not close it and Close is still
            // needed.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            // Changes already written to the controller are not undone here; only Save is skipped.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>An input in the input list, shown by its display name.</summary>
        private class InputItem
        {
            public InputItem(IMappableObject input) { Input = input; }
            public IMappableObject Input { get; private set; }
            /// <summary>
            /// The no-input entry shows as a blank line.
            /// </summary>
            public override string ToString() { return Input == null ? string.Empty : Input.ParameterSourceDisplayName; }
        }

        /// <summary>An operation in the operation list, shown by its name.</summary>
        private class OperationItem
        {
            public OperationItem(IOperationDetails operation) { Operation = operation; }
            public IOperationDetails Operation { get; private set; }
            public override string ToString() { return Operation.Name; }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTab = new System.Windows.Forms.TabPage();
            this.stepNameLabel = new System.Windows.Forms.Label();
            this.stepName = new System.Windows.Forms.TextBox();
            this.stepDescriptionLabel = new System.Windows.Forms.Label();
            this.stepDescription = new System.Windows.Forms.TextBox();
            this.stepInputLabel = new System.Windows.Forms.Label();
            this.stepInput = new System.Windows.Forms.ComboBox();
            this.webServiceTab = new System.Windows.Forms.TabPage();
            this.webServiceGroup = new System.Windows.Forms.GroupBox();
            this.configurationLabel = new System.Windows.Forms.Label();
            this.configuration = new System.Windows.Forms.ComboBox();
            this.configurationTip = new System.Windows.Forms.Label();
            this.operationGroup = new System.Windows.Forms.GroupBox();
            this.operationLabel = new System.Windows.Forms.Label();
            this.operation = new System.Windows.Forms.ComboBox();
            this.refreshOperation = new System.Windows.Forms.Button();
            this.fileDocumentGroup = new System.Windows.Forms.GroupBox();
            this.fileDocumentPathLabel = new System.Windows.Forms.Label();
            this.fileDocumentPath = new System.Windows.Forms.TextBox();
            this.browseFileDocument = new System.Windows.Forms.Button();
            this.fileDocumentContentTypeLabel = new System.Windows.Forms.Label();
            this.fileDocumentContentType = new System.Windows.Forms.TextBox();
            this.fileDocumentTip = new System.Windows.Forms.Label();
            this.callFrequencyGroup = new System.Windows.Forms.GroupBox();
            this.callSingle = new System.Windows.Forms.RadioButton();
            this.callPerHighestObjLevel = new System.Windows.Forms.RadioButton();
            this.mappingTab = new System.Windows.Forms.TabPage();
            this.dtlControl = new Dtl.Config.Ui.Controls.DtlControl();
            this.optionsTab = new System.Windows.Forms.TabPage();
            this.stepFailOption = new System.Windows.Forms.ComboBox();
            this.taskFailOption = new System.Windows.Forms.ComboBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.generalTab.SuspendLayout();
            this.webServiceTab.SuspendLayout();
            this.webServiceGroup.SuspendLayout();
            this.operationGroup.SuspendLayout();
            this.fileDocumentGroup.SuspendLayout();
            this.callFrequencyGroup.SuspendLayout();
            this.mappingTab.SuspendLayout();
            this.optionsTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.generalTab);
            this.tabControl.Controls.Add(this.webServiceTab);
            this.tabControl.Controls.Add(this.mappingTab);
            this.tabControl.Controls.Add(this.optionsTab);
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(760, 500);
            this.tabControl.TabIndex = 0;
            // 
            // generalTab
            // 
            this.generalTab.Controls.Add(this.stepNameLabel);
            this.generalTab.Controls.Add(this.stepName);
            this.generalTab.Controls.Add(this.stepDescriptionLabel);
            this.generalTab.Controls.Add(this.stepDescription);
            this.generalTab.Controls.Add(this.stepInputLabel);
            this.generalTab.Controls.Add(this.stepInput);
            this.generalTab.Location = new System.Drawing.Point(4, 22);
            this.generalTab.Name = "generalTab";
            this.generalTab.Padding = new System.Windows.Forms.Padding(3);
            this.generalTab.Size = new System.Drawing.Size(752, 474);
            this.generalTab.TabIndex = 0;
            this.generalTab.UseVisualStyleBackColor = true;
            // 
            // stepNameLabel
            // 
            this.stepNameLabel.Location = new System.Drawing.Point(12, 15);
            this.stepNameLabel.Name = "stepNameLabel";
            this.stepNameLabel.Size = new System.Drawing.Size(150, 20);
            this.stepNameLabel.TabIndex = 0;
            // 
            // stepName
            // 
            this.stepName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.stepName.Location = new System.Drawing.Point(170, 12);
            this.stepName.MaxLength = solvelio.CodeConstants.MAXNAME;
            this.stepName.Name = "stepName";
            this.stepName.Size = new System.Drawing.Size(568, 20);
            this.stepName.TabIndex = 1;
            this.stepName.TextChanged += new System.EventHandler(this.stepName_TextChanged);
            // 
            // stepDescriptionLabel
            // 
            this.stepDescriptionLabel.Location = new System.Drawing.Point(12, 45);
            this.stepDescriptionLabel.Name = "stepDescriptionLabel";
            this.stepDescriptionLabel.Size = new System.Drawing.Size(150, 20);
            this.stepDescriptionLabel.TabIndex = 2;
            // 
            // stepDescription
            // 
            this.stepDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.stepDescription.Location = new System.Drawing.Point(170, 42);
            this.stepDescription.Multiline = true;
            this.stepDescription.Name = "stepDescription";
            this.stepDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.stepDescription.Size = new System.Drawing.Size(568, 80);
            this.stepDescription.TabIndex = 3;
            this.stepDescription.TextChanged += new System.EventHandler(this.stepDescription_TextChanged);
            // 
            // stepInputLabel
            // 
            this.stepInputLabel.Location = new System.Drawing.Point(12, 135);
            this.stepInputLabel.Name = "stepInputLabel";
            this.stepInputLabel.Size = new System.Drawing.Size(150, 20);
            this.stepInputLabel.TabIndex = 4;
            // 
            // stepInput
            // 
            this.stepInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.stepInput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stepInput.Location = new System.Drawing.Point(170, 132);
            this.stepInput.Name = "stepInput";
            this.stepInput.Size = new System.Drawing.Size(568, 21);
            this.stepInput.TabIndex = 5;
            this.stepInput.SelectedIndexChanged += new System.EventHandler(this.stepInput_SelectedIndexChanged);
            // 
            // webServiceTab
            // 
            this.webServiceTab.Controls.Add(this.webServiceGroup);
            this.webServiceTab.Controls.Add(this.operationGroup);
            this.webServiceTab.Controls.Add(this.fileDocumentGroup);
            this.webServiceTab.Controls.Add(this.callFrequencyGroup);
            this.webServiceTab.Location = new System.Drawing.Point(4, 22);
            this.webServiceTab.Name = "webServiceTab";
            this.webServiceTab.Padding = new System.Windows.Forms.Padding(3);
            this.webServiceTab.Size = new System.Drawing.Size(752, 474);
            this.webServiceTab.TabIndex = 1;
            this.webServiceTab.UseVisualStyleBackColor = true;
            // 
            // webServiceGroup
            // 
            this.webServiceGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.webServiceGroup.Controls.Add(this.configurationLabel);
            this.webServiceGroup.Controls.Add(this.configuration);
            this.webServiceGroup.Controls.Add(this.configurationTip);
            this.webServiceGroup.Location = new System.Drawing.Point(6, 6);
            this.webServiceGroup.Name = "webServiceGroup";
            this.webServiceGroup.Size = new System.Drawing.Size(740, 80);
            this.webServiceGroup.TabIndex = 0;
            this.webServiceGroup.TabStop = false;
            // 
            // configurationLabel
            // 
            this.configurationLabel.Location = new System.Drawing.Point(10, 23);
            this.configurationLabel.Name = "configurationLabel";
            this.configurationLabel.Size = new System.Drawing.Size(150, 20);
            this.configurationLabel.TabIndex = 0;
            // 
            // configuration
            // 
            this.configuration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.configuration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.configuration.Location = new System.Drawing.Point(166, 20);
            this.configuration.Name = "configuration";
            this.configuration.Size = new System.Drawing.Size(560, 21);
            this.configuration.TabIndex = 1;
            this.configuration.SelectedIndexChanged += new System.EventHandler(this.configuration_SelectedIndexChanged);
            // 
            // configurationTip
            // 
            this.configurationTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.configurationTip.Location = new System.Drawing.Point(10, 50);
            this.configurationTip.Name = "configurationTip";
            this.configurationTip.Size = new System.Drawing.Size(716, 20);
            this.configurationTip.TabIndex = 2;
            // 
            // operationGroup
            // 
            this.operationGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.operationGroup.Controls.Add(this.operationLabel);
            this.operationGroup.Controls.Add(this.operation);
            this.operationGroup.Controls.Add(this.refreshOperation);
            this.operationGroup.Location = new System.Drawing.Point(6, 92);
            this.operationGroup.Name = "operationGroup";
            this.operationGroup.Size = new System.Drawing.Size(740, 55);
            this.operationGroup.TabIndex = 1;
            this.operationGroup.TabStop = false;
            // 
            // operationLabel
            // 
            this.operationLabel.Location = new System.Drawing.Point(10, 23);
            this.operationLabel.Name = "operationLabel";
            this.operationLabel.Size = new System.Drawing.Size(150, 20);
            this.operationLabel.TabIndex = 0;
            // 
            // operation
            // 
            this.operation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.operation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.operation.Location = new System.Drawing.Point(166, 20);
            this.operation.Name = "operation";
            this.operation.Size = new System.Drawing.Size(474, 21);
            this.operation.TabIndex = 1;
            this.operation.SelectedIndexChanged += new System.EventHandler(this.operation_SelectedIndexChanged);
            // 
            // refreshOperation
            // 
            this.refreshOperation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshOperation.Location = new System.Drawing.Point(646, 19);
            this.refreshOperation.Name = "refreshOperation";
            this.refreshOperation.Size = new System.Drawing.Size(80, 23);
            this.refreshOperation.TabIndex = 2;
            this.refreshOperation.Click += new System.EventHandler(this.refreshOperation_Click);
            // 
            // fileDocumentGroup
            // 
            this.fileDocumentGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.fileDocumentGroup.Controls.Add(this.fileDocumentPathLabel);
            this.fileDocumentGroup.Controls.Add(this.fileDocumentPath);
            this.fileDocumentGroup.Controls.Add(this.browseFileDocument);
            this.fileDocumentGroup.Controls.Add(this.fileDocumentContentTypeLabel);
            this.fileDocumentGroup.Controls.Add(this.fileDocumentContentType);
            this.fileDocumentGroup.Controls.Add(this.fileDocumentTip);
            this.fileDocumentGroup.Location = new System.Drawing.Point(6, 153);
            this.fileDocumentGroup.Name = "fileDocumentGroup";
            this.fileDocumentGroup.Size = new System.Drawing.Size(740, 110);
            this.fileDocumentGroup.TabIndex = 2;
            this.fileDocumentGroup.TabStop = false;
            // 
            // fileDocumentPathLabel
            // 
            this.fileDocumentPathLabel.Location = new System.Drawing.Point(10, 23);
            this.fileDocumentPathLabel.Name = "fileDocumentPathLabel";
            this.fileDocumentPathLabel.Size = new System.Drawing.Size(150, 20);
            this.fileDocumentPathLabel.TabIndex = 0;
            // 
            // fileDocumentPath
            // 
            this.fileDocumentPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.fileDocumentPath.Location = new System.Drawing.Point(166, 20);
            this.fileDocumentPath.Name = "fileDocumentPath";
            this.fileDocumentPath.Size = new System.Drawing.Size(524, 20);
            this.fileDocumentPath.TabIndex = 1;
            this.fileDocumentPath.TextChanged += new System.EventHandler(this.fileDocumentPath_TextChanged);
            // 
            // browseFileDocument
            // 
            this.browseFileDocument.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseFileDocument.Location = new System.Drawing.Point(696, 19);
            this.browseFileDocument.Name = "browseFileDocument";
            this.browseFileDocument.Size = new System.Drawing.Size(30, 23);
            this.browseFileDocument.TabIndex = 2;
            this.browseFileDocument.Text = "...";
            this.browseFileDocument.Click += new System.EventHandler(this.browseFileDocument_Click);
            // 
            // fileDocumentContentTypeLabel
            // 
            this.fileDocumentContentTypeLabel.Location = new System.Drawing.Point(10, 51);
            this.fileDocumentContentTypeLabel.Name = "fileDocumentContentTypeLabel";
            this.fileDocumentContentTypeLabel.Size = new System.Drawing.Size(150, 20);
            this.fileDocumentContentTypeLabel.TabIndex = 3;
            // 
            // fileDocumentContentType
            // 
            this.fileDocumentContentType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.fileDocumentContentType.Location = new System.Drawing.Point(166, 48);
            this.fileDocumentContentType.Name = "fileDocumentContentType";
            this.fileDocumentContentType.Size = new System.Drawing.Size(560, 20);
            this.fileDocumentContentType.TabIndex = 4;
            this.fileDocumentContentType.TextChanged += new System.EventHandler(this.fileDocumentContentType_TextChanged);
            // 
            // fileDocumentTip
            // 
            this.fileDocumentTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.fileDocumentTip.Location = new System.Drawing.Point(10, 78);
            this.fileDocumentTip.Name = "fileDocumentTip";
            this.fileDocumentTip.Size = new System.Drawing.Size(716, 20);
            this.fileDocumentTip.TabIndex = 5;
            // 
            // callFrequencyGroup
            // 
            this.callFrequencyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.callFrequencyGroup.Controls.Add(this.callSingle);
            this.callFrequencyGroup.Controls.Add(this.callPerHighestObjLevel);
            this.callFrequencyGroup.Location = new System.Drawing.Point(6, 269);
            this.callFrequencyGroup.Name = "callFrequencyGroup";
            this.callFrequencyGroup.Size = new System.Drawing.Size(740, 75);
            this.callFrequencyGroup.TabIndex = 3;
            this.callFrequencyGroup.TabStop = false;
            // 
            // callSingle
            // 
            this.callSingle.Location = new System.Drawing.Point(10, 20);
            this.callSingle.Name = "callSingle";
            this.callSingle.Size = new System.Drawing.Size(716, 20);
            this.callSingle.TabIndex = 0;
            // 
            // callPerHighestObjLevel
            // 
            this.callPerHighestObjLevel.Location = new System.Drawing.Point(10, 45);
            this.callPerHighestObjLevel.Name = "callPerHighestObjLevel";
            this.callPerHighestObjLevel.Size = new System.Drawing.Size(716, 20);
            this.callPerHighestObjLevel.TabIndex = 1;
            this.callPerHighestObjLevel.CheckedChanged += new System.EventHandler(this.callPerHighestObjLevel_CheckedChanged);
            // 
            // mappingTab
            // 
            this.mappingTab.Controls.Add(this.dtlControl);
            this.mappingTab.Location = new System.Drawing.Point(4, 22);
            this.mappingTab.Name = "mappingTab";
            this.mappingTab.Size = new System.Drawing.Size(752, 474);
            this.mappingTab.TabIndex = 2;
            this.mappingTab.UseVisualStyleBackColor = true;
            // 
            // dtlControl
            // 
            this.dtlControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dtlControl.Name = "dtlControl";
            this.dtlControl.TabIndex = 0;
            // 
            // optionsTab
            // 
            this.optionsTab.Controls.Add(this.stepFailOption);
            this.optionsTab.Controls.Add(this.taskFailOption);
            this.optionsTab.Location = new System.Drawing.Point(4, 22);
            this.optionsTab.Name = "optionsTab";
            this.optionsTab.Padding = new System.Windows.Forms.Padding(3);
            this.optionsTab.Size = new System.Drawing.Size(752, 474);
            this.optionsTab.TabIndex = 3;
            this.optionsTab.UseVisualStyleBackColor = true;
            // 
            // stepFailOption
            // 
            this.stepFailOption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stepFailOption.Location = new System.Drawing.Point(12, 15);
            this.stepFailOption.Name = "stepFailOption";
            this.stepFailOption.Size = new System.Drawing.Size(300, 21);
            this.stepFailOption.TabIndex = 0;
            this.stepFailOption.SelectedIndexChanged += new System.EventHandler(this.stepFailOption_SelectedIndexChanged);
            // 
            // taskFailOption
            // 
            this.taskFailOption.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.taskFailOption.Location = new System.Drawing.Point(12, 45);
            this.taskFailOption.Name = "taskFailOption";
            this.taskFailOption.Size = new System.Drawing.Size(300, 21);
            this.taskFailOption.TabIndex = 1;
            this.taskFailOption.SelectedIndexChanged += new System.EventHandler(this.taskFailOption_SelectedIndexChanged);
            // 
            // ok
            // 
            this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ok.Location = new System.Drawing.Point(616, 522);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 1;
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancel.Location = new System.Drawing.Point(697, 522);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // ConfigForm
            // 
            this.AcceptButton = this.ok;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(784, 557);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.cancel);
            this.MinimumSize = new System.Drawing.Size(600, 450);
            this.Name = "ConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.tabControl.ResumeLayout(false);
            this.generalTab.ResumeLayout(false);
            this.generalTab.PerformLayout();
            this.webServiceTab.ResumeLayout(false);
            this.webServiceGroup.ResumeLayout(false);
            this.operationGroup.ResumeLayout(false);
            this.fileDocumentGroup.ResumeLayout(false);
            this.fileDocumentGroup.PerformLayout();
            this.callFrequencyGroup.ResumeLayout(false);
            this.mappingTab.ResumeLayout(false);
            this.optionsTab.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTab;
        private System.Windows.Forms.Label stepNameLabel;
        private System.Windows.Forms.TextBox stepName;
        private System.Windows.Forms.Label stepDescriptionLabel;
        private System.Windows.Forms.TextBox stepDescription;
        private System.Windows.Forms.Label stepInputLabel;
        private System.Windows.Forms.ComboBox stepInput;
        private System.Windows.Forms.TabPage webServiceTab;
        private System.Windows.Forms.GroupBox webServiceGroup;
        private System.Windows.Forms.Label configurationLabel;
        private System.Windows.Forms.ComboBox configuration;
        private System.Windows.Forms.Label configurationTip;
        private System.Windows.Forms.GroupBox operationGroup;
        private System.Windows.Forms.Label operationLabel;
        private System.Windows.Forms.ComboBox operation;
        private System.Windows.Forms.Button refreshOperation;
        private System.Windows.Forms.GroupBox fileDocumentGroup;
        private System.Windows.Forms.Label fileDocumentPathLabel;
        private System.Windows.Forms.TextBox fileDocumentPath;
        private System.Windows.Forms.Button browseFileDocument;
        private System.Windows.Forms.Label fileDocumentContentTypeLabel;
        private System.Windows.Forms.TextBox fileDocumentContentType;
        private System.Windows.Forms.Label fileDocumentTip;
        private System.Windows.Forms.GroupBox callFrequencyGroup;
        private System.Windows.Forms.RadioButton callSingle;
        private System.Windows.Forms.RadioButton callPerHighestObjLevel;
        private System.Windows.Forms.TabPage mappingTab;
        /// <summary>
        /// Internal so that code elsewhere in the assembly can set up the mapping control.
        /// </summary>
        internal Dtl.Config.Ui.Controls.DtlControl dtlControl;
        private System.Windows.Forms.TabPage optionsTab;
        private System.Windows.Forms.ComboBox stepFailOption;
        private System.Windows.Forms.ComboBox taskFailOption;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
