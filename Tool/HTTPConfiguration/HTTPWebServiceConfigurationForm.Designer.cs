namespace Tool.HTTPConfiguration
{
    partial class HTTPWebServiceConfigurationForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HTTPWebServiceConfigurationForm));
            this.tabs = new System.Windows.Forms.TabControl();
            this.generalTab = new System.Windows.Forms.TabPage();
            this.ckEnableLogging = new System.Windows.Forms.CheckBox();
            this.nameDescription = new Tool.Controls.NameDescription();
            this.webServiceRootTab = new System.Windows.Forms.TabPage();
            this.webServiceTypeGroup = new System.Windows.Forms.GroupBox();
            this.unknownOtherRadio = new System.Windows.Forms.RadioButton();
            this.sdataRadio = new System.Windows.Forms.RadioButton();
            this.odataRadio = new System.Windows.Forms.RadioButton();
            this.gdataRadio = new System.Windows.Forms.RadioButton();
            this.webServiceUrlGroup = new System.Windows.Forms.GroupBox();
            this.rootTip2 = new talridor.TipControl.TipControl();
            this.interrogate = new System.Windows.Forms.Button();
            this.urlValue = new System.Windows.Forms.TextBox();
            this.urlLabel = new System.Windows.Forms.Label();
            this.operationsTab = new System.Windows.Forms.TabPage();
            this.operations = new Tool.Controls.Operations();
            this.constantsTab = new System.Windows.Forms.TabPage();
            this.constants = new Tool.Controls.Constants();
            this.headersTab = new System.Windows.Forms.TabPage();
            this.requestHeadersTip = new talridor.TipControl.TipControl();
            this.requestHeadersGroup = new System.Windows.Forms.GroupBox();
            this.headerGrid = new System.Windows.Forms.DataGridView();
            this.headerNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.headerAllowMappingColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.headerColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.headerBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.authenticationTab = new System.Windows.Forms.TabPage();
            this.authenticationDetails = new System.Windows.Forms.GroupBox();
            this.x509AuthenticationRadioButton = new System.Windows.Forms.RadioButton();
            this.openAuthenticationRadio = new System.Windows.Forms.RadioButton();
            this.basicDigestAuthenticationRadio = new System.Windows.Forms.RadioButton();
            this.windowsAuthenticationRadio = new System.Windows.Forms.RadioButton();
            this.notRequiredRadio = new System.Windows.Forms.RadioButton();
            this.details = new System.Windows.Forms.GroupBox();
            this.certificateImportControl = new Tool.Controls.CertificateImportControl();
            this.basicDigestAuthenticationDetails1 = new Tool.Controls.BasicDigestAuthenticationDetails();
            this.windowsAuthenticationDetails1 = new Tool.Controls.WindowsAuthenticationDetails();
            this.openAuthenticationDetails1 = new Tool.Controls.OpenAuthenticationDetails();
            this.authDetailsGroup = new System.Windows.Forms.GroupBox();
            this.test = new System.Windows.Forms.Button();
            this.authTip2 = new talridor.TipControl.TipControl();
            this.authTip1 = new talridor.TipControl.TipControl();
            this.chkUseTLS12 = new System.Windows.Forms.CheckBox();
            this.advancedTab = new System.Windows.Forms.TabPage();
            this.advancedTip = new talridor.TipControl.TipControl();
            this.functionsGroup = new System.Windows.Forms.GroupBox();
            this.removeFunction = new System.Windows.Forms.Button();
            this.editFunction = new System.Windows.Forms.Button();
            this.addFunction = new System.Windows.Forms.Button();
            this.functionsList = new System.Windows.Forms.ListBox();
            this.tabs.SuspendLayout();
            this.generalTab.SuspendLayout();
            this.webServiceRootTab.SuspendLayout();
            this.webServiceTypeGroup.SuspendLayout();
            this.webServiceUrlGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.operationsTab.SuspendLayout();
            this.constantsTab.SuspendLayout();
            this.headersTab.SuspendLayout();
            this.requestHeadersGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerBindingSource)).BeginInit();
            this.authenticationTab.SuspendLayout();
            this.authenticationDetails.SuspendLayout();
            this.details.SuspendLayout();
            this.advancedTab.SuspendLayout();
            this.functionsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabs.Controls.Add(this.generalTab);
            this.tabs.Controls.Add(this.webServiceRootTab);
            this.tabs.Controls.Add(this.operationsTab);
            this.tabs.Controls.Add(this.constantsTab);
            this.tabs.Controls.Add(this.headersTab);
            this.tabs.Controls.Add(this.authenticationTab);
            this.tabs.Controls.Add(this.advancedTab);
            this.tabs.DataBindings.Add(new System.Windows.Forms.Binding("AccessibleDescription", this.BindingObject, "Constants", true));
            this.tabs.Location = new System.Drawing.Point(0, 12);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(701, 725);
            this.tabs.TabIndex = 7;
            // 
            // generalTab
            // 
            this.generalTab.BackColor = System.Drawing.SystemColors.Control;
            this.generalTab.Controls.Add(this.ckEnableLogging);
            this.generalTab.Controls.Add(this.nameDescription);
            this.generalTab.Location = new System.Drawing.Point(4, 22);
            this.generalTab.Name = "generalTab";
            this.generalTab.Padding = new System.Windows.Forms.Padding(3);
            this.generalTab.Size = new System.Drawing.Size(693, 699);
            this.generalTab.TabIndex = 0;
            this.generalTab.Text = "<General>";
            // 
            // ckEnableLogging
            // 
            this.ckEnableLogging.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ckEnableLogging.AutoSize = true;
            this.ckEnableLogging.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "ExtendedLoggingEnabled", true));
            this.ckEnableLogging.Location = new System.Drawing.Point(8, 663);
            this.ckEnableLogging.Name = "ckEnableLogging";
            this.ckEnableLogging.Size = new System.Drawing.Size(108, 17);
            this.ckEnableLogging.TabIndex = 1;
            this.ckEnableLogging.Text = "<Enable logging>";
            this.ckEnableLogging.UseVisualStyleBackColor = true;
            // 
            // nameDescription
            // 
            this.nameDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nameDescription.Location = new System.Drawing.Point(3, 3);
            this.nameDescription.Name = "nameDescription";
            this.nameDescription.Size = new System.Drawing.Size(687, 653);
            this.nameDescription.TabIndex = 0;
            // 
            // webServiceRootTab
            // 
            this.webServiceRootTab.BackColor = System.Drawing.SystemColors.Control;
            this.webServiceRootTab.Controls.Add(this.webServiceTypeGroup);
            this.webServiceRootTab.Controls.Add(this.webServiceUrlGroup);
            this.webServiceRootTab.Location = new System.Drawing.Point(4, 22);
            this.webServiceRootTab.Name = "webServiceRootTab";
            this.webServiceRootTab.Padding = new System.Windows.Forms.Padding(3);
            this.webServiceRootTab.Size = new System.Drawing.Size(693, 699);
            this.webServiceRootTab.TabIndex = 1;
            this.webServiceRootTab.Text = "<Web Serivce Root>";
            // 
            // webServiceTypeGroup
            // 
            this.webServiceTypeGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webServiceTypeGroup.Controls.Add(this.unknownOtherRadio);
            this.webServiceTypeGroup.Controls.Add(this.sdataRadio);
            this.webServiceTypeGroup.Controls.Add(this.odataRadio);
            this.webServiceTypeGroup.Location = new System.Drawing.Point(8, 148);
            this.webServiceTypeGroup.Name = "webServiceTypeGroup";
            this.webServiceTypeGroup.Size = new System.Drawing.Size(682, 104);
            this.webServiceTypeGroup.TabIndex = 1;
            this.webServiceTypeGroup.TabStop = false;
            this.webServiceTypeGroup.Text = "<Web Service Type>";
            // 
            // unknownOtherRadio
            // 
            this.unknownOtherRadio.AutoSize = true;
            this.unknownOtherRadio.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "IsOther", true));
            this.unknownOtherRadio.Location = new System.Drawing.Point(16, 76);
            this.unknownOtherRadio.Name = "unknownOtherRadio";
            this.unknownOtherRadio.Size = new System.Drawing.Size(114, 17);
            this.unknownOtherRadio.TabIndex = 3;
            this.unknownOtherRadio.TabStop = true;
            this.unknownOtherRadio.Text = "<Unknown/Other>";
            this.unknownOtherRadio.UseVisualStyleBackColor = true;
            // 
            // sdataRadio
            // 
            this.sdataRadio.AutoSize = true;
            this.sdataRadio.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "IsSDATA", true));
            this.sdataRadio.Location = new System.Drawing.Point(16, 53);
            this.sdataRadio.Name = "sdataRadio";
            this.sdataRadio.Size = new System.Drawing.Size(73, 17);
            this.sdataRadio.TabIndex = 1;
            this.sdataRadio.TabStop = true;
            this.sdataRadio.Text = "<SDATA>";
            this.sdataRadio.UseVisualStyleBackColor = true;
            // 
            // odataRadio
            // 
            this.odataRadio.AutoSize = true;
            this.odataRadio.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "IsODATA", true));
            this.odataRadio.Location = new System.Drawing.Point(16, 30);
            this.odataRadio.Name = "odataRadio";
            this.odataRadio.Size = new System.Drawing.Size(74, 17);
            this.odataRadio.TabIndex = 0;
            this.odataRadio.TabStop = true;
            this.odataRadio.Text = "<ODATA>";
            this.odataRadio.UseVisualStyleBackColor = true;
            // 
            // gdataRadio
            // 
            this.gdataRadio.AutoSize = true;
            this.gdataRadio.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "IsGDATA", true));
            this.gdataRadio.Location = new System.Drawing.Point(15, 79);
            this.gdataRadio.Name = "gdataRadio";
            this.gdataRadio.Size = new System.Drawing.Size(74, 17);
            this.gdataRadio.TabIndex = 2;
            this.gdataRadio.TabStop = true;
            this.gdataRadio.Text = "<GDATA>";
            this.gdataRadio.UseVisualStyleBackColor = true;
            this.gdataRadio.Visible = false;
            // 
            // webServiceUrlGroup
            // 
            this.webServiceUrlGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webServiceUrlGroup.Controls.Add(this.rootTip2);
            this.webServiceUrlGroup.Controls.Add(this.interrogate);
            this.webServiceUrlGroup.Controls.Add(this.urlValue);
            this.webServiceUrlGroup.Controls.Add(this.urlLabel);
            this.webServiceUrlGroup.Location = new System.Drawing.Point(8, 6);
            this.webServiceUrlGroup.Name = "webServiceUrlGroup";
            this.webServiceUrlGroup.Size = new System.Drawing.Size(682, 136);
            this.webServiceUrlGroup.TabIndex = 0;
            this.webServiceUrlGroup.TabStop = false;
            this.webServiceUrlGroup.Text = "<Web Service URL:>";
            // 
            // rootTip2
            // 
            this.rootTip2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rootTip2.BackColor = System.Drawing.SystemColors.Control;
            this.rootTip2.Location = new System.Drawing.Point(6, 19);
            this.rootTip2.Name = "rootTip2";
            this.rootTip2.Size = new System.Drawing.Size(665, 61);
            this.rootTip2.TabIndex = 4;
            this.rootTip2.TipText = resources.GetString("rootTip2.TipText");
            // 
            // interrogate
            // 
            this.interrogate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.interrogate.Location = new System.Drawing.Point(577, 96);
            this.interrogate.Name = "interrogate";
            this.interrogate.Size = new System.Drawing.Size(90, 23);
            this.interrogate.TabIndex = 2;
            this.interrogate.Text = "<Interrogate>";
            this.interrogate.UseVisualStyleBackColor = true;
            this.interrogate.Click += new System.EventHandler(this.interrogate_Click);
            // 
            // urlValue
            // 
            this.urlValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.urlValue.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "URL", true));
            this.urlValue.Location = new System.Drawing.Point(63, 97);
            this.urlValue.Name = "urlValue";
            this.urlValue.Size = new System.Drawing.Size(508, 20);
            this.urlValue.TabIndex = 1;
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.HTTPConfiguration.HTTPWebServiceConfigurationBindingObject);
            // 
            // urlLabel
            // 
            this.urlLabel.AutoSize = true;
            this.urlLabel.Location = new System.Drawing.Point(13, 101);
            this.urlLabel.Name = "urlLabel";
            this.urlLabel.Size = new System.Drawing.Size(44, 13);
            this.urlLabel.TabIndex = 0;
            this.urlLabel.Text = "<URL:>";
            // 
            // operationsTab
            // 
            this.operationsTab.BackColor = System.Drawing.SystemColors.Control;
            this.operationsTab.Controls.Add(this.operations);
            this.operationsTab.Location = new System.Drawing.Point(4, 22);
            this.operationsTab.Name = "operationsTab";
            this.operationsTab.Padding = new System.Windows.Forms.Padding(3);
            this.operationsTab.Size = new System.Drawing.Size(693, 699);
            this.operationsTab.TabIndex = 2;
            this.operationsTab.Text = "<Operations>";
            // 
            // operations
            // 
            this.operations.DataBindings.Add(new System.Windows.Forms.Binding("MultipleOperationDataSource", this.BindingObject, "MultipleOperations", true));
            this.operations.DataBindings.Add(new System.Windows.Forms.Binding("SingleOperationDataSource", this.BindingObject, "SingleOperations", true));
            this.operations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.operations.Location = new System.Drawing.Point(3, 3);
            this.operations.MultipleOperationDataSource = typeof(Lanrinex.Operation);
            this.operations.MultipleTipText = "<The operations definmed above can be combined into single operations. " +
                "These can be useful if performing multiple updates reperitively and especially i" +
                "f the API supports transactionalisation.>>";
            this.operations.Name = "operations";
            this.operations.SingleButtons = Tool.Controls.Operations.SingleOperationButtons.All;
            this.operations.SingleCopyVisible = true;
            this.operations.SingleGroupName = "<Single Message Operation>";
            this.operations.SingleOperationDataSource = null;
            this.operations.SingleTipText = "<The HTTP messages that from the operations on this web service can be created a" +
                "nd edited here. The web service API documentation should describe these messages" +
                ".>";
            this.operations.Size = new System.Drawing.Size(687, 693);
            this.operations.TabIndex = 0;
            this.operations.WebService = null;
            // 
            // constantsTab
            // 
            this.constantsTab.BackColor = System.Drawing.SystemColors.Control;
            this.constantsTab.Controls.Add(this.constants);
            this.constantsTab.Location = new System.Drawing.Point(4, 22);
            this.constantsTab.Name = "constantsTab";
            this.constantsTab.Padding = new System.Windows.Forms.Padding(3);
            this.constantsTab.Size = new System.Drawing.Size(693, 699);
            this.constantsTab.TabIndex = 3;
            this.constantsTab.Text = "<Constants>";
            // 
            // constants
            // 
            this.constants.ConstantsDataSource = typeof(Lanrinex.ExportParameter);
            this.constants.ConstantsSelectedIndex = -1;
            this.constants.DataBindings.Add(new System.Windows.Forms.Binding("ConstantsDataSource", this.BindingObject, "Constants", true));
            this.constants.Dock = System.Windows.Forms.DockStyle.Fill;
            this.constants.Location = new System.Drawing.Point(3, 3);
            this.constants.Name = "constants";
            this.constants.Size = new System.Drawing.Size(687, 693);
            this.constants.TabIndex = 0;
            // 
            // headersTab
            // 
            this.headersTab.BackColor = System.Drawing.SystemColors.Control;
            this.headersTab.Controls.Add(this.requestHeadersTip);
            this.headersTab.Controls.Add(this.requestHeadersGroup);
            this.headersTab.Location = new System.Drawing.Point(4, 22);
            this.headersTab.Name = "headersTab";
            this.headersTab.Padding = new System.Windows.Forms.Padding(3);
            this.headersTab.Size = new System.Drawing.Size(693, 699);
            this.headersTab.TabIndex = 0;
            this.headersTab.Text = "<Headers>";
            // 
            // requestHeadersTip
            // 
            this.requestHeadersTip.BackColor = System.Drawing.SystemColors.Control;
            this.requestHeadersTip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.requestHeadersTip.Location = new System.Drawing.Point(3, 593);
            this.requestHeadersTip.Name = "requestHeadersTip";
            this.requestHeadersTip.Size = new System.Drawing.Size(687, 103);
            this.requestHeadersTip.TabIndex = 3;
            this.requestHeadersTip.TipText = resources.GetString("requestHeadersTip.TipText");
            // 
            // requestHeadersGroup
            // 
            this.requestHeadersGroup.Controls.Add(this.headerGrid);
            this.requestHeadersGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.requestHeadersGroup.Location = new System.Drawing.Point(3, 3);
            this.requestHeadersGroup.Name = "requestHeadersGroup";
            this.requestHeadersGroup.Size = new System.Drawing.Size(687, 693);
            this.requestHeadersGroup.TabIndex = 2;
            this.requestHeadersGroup.TabStop = false;
            this.requestHeadersGroup.Text = "<Request Headers:>";
            // 
            // headerGrid
            // 
            this.headerGrid.AutoGenerateColumns = false;
            this.headerGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.headerGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.headerNameColumn,
            this.headerAllowMappingColumn,
            this.headerColumn});
            this.headerGrid.DataSource = this.headerBindingSource;
            this.headerGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headerGrid.Location = new System.Drawing.Point(3, 16);
            this.headerGrid.MultiSelect = false;
            this.headerGrid.Name = "headerGrid";
            this.headerGrid.Size = new System.Drawing.Size(681, 674);
            this.headerGrid.TabIndex = 1;
            // 
            // headerNameColumn
            // 
            this.headerNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.headerNameColumn.DataPropertyName = "Name";
            this.headerNameColumn.HeaderText = "<Header Name>";
            this.headerNameColumn.Name = "headerNameColumn";
            // 
            // headerAllowMappingColumn
            // 
            this.headerAllowMappingColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.headerAllowMappingColumn.DataPropertyName = "AllowMapping";
            this.headerAllowMappingColumn.HeaderText = "<Allow Mapping>";
            this.headerAllowMappingColumn.Name = "headerAllowMappingColumn";
            this.headerAllowMappingColumn.Width = 85;
            // 
            // headerColumn
            // 
            this.headerColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.headerColumn.DataPropertyName = "Value";
            this.headerColumn.HeaderText = "<Header Value>";
            this.headerColumn.Name = "headerColumn";
            // 
            // headerBindingSource
            // 
            this.headerBindingSource.AllowNew = true;
            this.headerBindingSource.DataSource = typeof(Lanrinex.Header);
            this.headerBindingSource.AddingNew += new System.ComponentModel.AddingNewEventHandler(this.HeaderBindingSource_AddingNew);
            // 
            // authenticationTab
            // 
            this.authenticationTab.BackColor = System.Drawing.SystemColors.Control;
            this.authenticationTab.Controls.Add(this.authenticationDetails);
            this.authenticationTab.Controls.Add(this.authDetailsGroup);
            this.authenticationTab.Controls.Add(this.test);
            this.authenticationTab.Controls.Add(this.authTip2);
            this.authenticationTab.Controls.Add(this.authTip1);
            this.authenticationTab.Controls.Add(this.chkUseTLS12);
            this.authenticationTab.Location = new System.Drawing.Point(4, 22);
            this.authenticationTab.Name = "authenticationTab";
            this.authenticationTab.Padding = new System.Windows.Forms.Padding(3);
            this.authenticationTab.Size = new System.Drawing.Size(693, 699);
            this.authenticationTab.TabIndex = 4;
            this.authenticationTab.Text = "<Authentication>";
            // 
            // authenticationDetails
            // 
            this.authenticationDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.authenticationDetails.Controls.Add(this.x509AuthenticationRadioButton);
            this.authenticationDetails.Controls.Add(this.openAuthenticationRadio);
            this.authenticationDetails.Controls.Add(this.basicDigestAuthenticationRadio);
            this.authenticationDetails.Controls.Add(this.windowsAuthenticationRadio);
            this.authenticationDetails.Controls.Add(this.notRequiredRadio);
            this.authenticationDetails.Controls.Add(this.details);
            this.authenticationDetails.Location = new System.Drawing.Point(8, 137);
            this.authenticationDetails.Name = "authenticationDetails";
            this.authenticationDetails.Size = new System.Drawing.Size(662, 510);
            this.authenticationDetails.TabIndex = 4;
            this.authenticationDetails.TabStop = false;
            this.authenticationDetails.Text = "<Authentication Details:>";
            // 
            // x509AuthenticationRadioButton
            // 
            this.x509AuthenticationRadioButton.AutoSize = true;
            this.x509AuthenticationRadioButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "CanConfigureCertificate", true));
            this.x509AuthenticationRadioButton.Location = new System.Drawing.Point(24, 112);
            this.x509AuthenticationRadioButton.Name = "x509AuthenticationRadioButton";
            this.x509AuthenticationRadioButton.Size = new System.Drawing.Size(113, 17);
            this.x509AuthenticationRadioButton.TabIndex = 5;
            this.x509AuthenticationRadioButton.TabStop = true;
            this.x509AuthenticationRadioButton.Text = "<Client Certificate>";
            this.x509AuthenticationRadioButton.UseVisualStyleBackColor = true;
            this.x509AuthenticationRadioButton.CheckedChanged += new System.EventHandler(this.x509AuthenticationRadioButton_CheckedChanged);
            // 
            // openAuthenticationRadio
            // 
            this.openAuthenticationRadio.AutoSize = true;
            this.openAuthenticationRadio.Location = new System.Drawing.Point(24, 89);
            this.openAuthenticationRadio.Name = "openAuthenticationRadio";
            this.openAuthenticationRadio.Size = new System.Drawing.Size(180, 17);
            this.openAuthenticationRadio.TabIndex = 3;
            this.openAuthenticationRadio.TabStop = true;
            this.openAuthenticationRadio.Text = "<Open authentication (OAUTH)>";
            this.openAuthenticationRadio.UseVisualStyleBackColor = true;
            this.openAuthenticationRadio.CheckedChanged += new System.EventHandler(this.openAuthenticationRadio_CheckedChanged);
            // 
            // basicDigestAuthenticationRadio
            // 
            this.basicDigestAuthenticationRadio.Location = new System.Drawing.Point(24, 43);
            this.basicDigestAuthenticationRadio.Name = "basicDigestAuthenticationRadio";
            this.basicDigestAuthenticationRadio.Size = new System.Drawing.Size(186, 17);
            this.basicDigestAuthenticationRadio.TabIndex = 1;
            this.basicDigestAuthenticationRadio.Text = "<Basic / Digest authentication>";
            this.basicDigestAuthenticationRadio.CheckedChanged += new System.EventHandler(this.basicDigestAuthenticationRadio_CheckedChanged);
            // 
            // windowsAuthenticationRadio
            // 
            this.windowsAuthenticationRadio.AutoSize = true;
            this.windowsAuthenticationRadio.Location = new System.Drawing.Point(24, 66);
            this.windowsAuthenticationRadio.Name = "windowsAuthenticationRadio";
            this.windowsAuthenticationRadio.Size = new System.Drawing.Size(148, 17);
            this.windowsAuthenticationRadio.TabIndex = 2;
            this.windowsAuthenticationRadio.TabStop = true;
            this.windowsAuthenticationRadio.Text = "<Windows authenication>";
            this.windowsAuthenticationRadio.UseVisualStyleBackColor = true;
            this.windowsAuthenticationRadio.CheckedChanged += new System.EventHandler(this.windowsAuthenticationRadio_CheckedChanged);
            // 
            // notRequiredRadio
            // 
            this.notRequiredRadio.AutoSize = true;
            this.notRequiredRadio.Location = new System.Drawing.Point(24, 20);
            this.notRequiredRadio.Name = "notRequiredRadio";
            this.notRequiredRadio.Size = new System.Drawing.Size(95, 17);
            this.notRequiredRadio.TabIndex = 0;
            this.notRequiredRadio.TabStop = true;
            this.notRequiredRadio.Text = "<Not required>";
            this.notRequiredRadio.UseVisualStyleBackColor = true;
            this.notRequiredRadio.CheckedChanged += new System.EventHandler(this.notRequiredRadio_CheckedChanged);
            // 
            // details
            // 
            this.details.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.details.Controls.Add(this.certificateImportControl);
            this.details.Controls.Add(this.basicDigestAuthenticationDetails1);
            this.details.Controls.Add(this.windowsAuthenticationDetails1);
            this.details.Controls.Add(this.openAuthenticationDetails1);
            this.details.Location = new System.Drawing.Point(11, 135);
            this.details.Name = "details";
            this.details.Size = new System.Drawing.Size(631, 350);
            this.details.TabIndex = 4;
            this.details.TabStop = false;
            this.details.Text = "Details:";
            // 
            // certificateImportControl
            // 
            this.certificateImportControl.Certificate = null;
            // A removed certificate is kept as null: Mono's Binding would otherwise write DBNull and refuse to leave the control (.NET takes null for a class).
            this.certificateImportControl.DataBindings.Add(new System.Windows.Forms.Binding("Certificate", this.BindingObject, "X509Certificate", true) { DataSourceNullValue = null });
            this.certificateImportControl.HorizontalButtonsVisible = true;
            this.certificateImportControl.Location = new System.Drawing.Point(16, 19);
            this.certificateImportControl.Name = "certificateImportControl";
            this.certificateImportControl.Size = new System.Drawing.Size(599, 190);
            this.certificateImportControl.TabIndex = 7;
            this.certificateImportControl.VerticalButtonsVisible = false;
            // 
            // basicDigestAuthenticationDetails1
            // 
            this.basicDigestAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("Password", this.BindingObject, "Password", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.basicDigestAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("Username", this.BindingObject, "Username", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.basicDigestAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.BindingObject, "IsBasicDigestAuthentication", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.basicDigestAuthenticationDetails1.Dock = System.Windows.Forms.DockStyle.Top;
            this.basicDigestAuthenticationDetails1.Location = new System.Drawing.Point(3, 403);
            this.basicDigestAuthenticationDetails1.ModeEnabled = false;
            this.basicDigestAuthenticationDetails1.Name = "basicDigestAuthenticationDetails1";
            this.basicDigestAuthenticationDetails1.Password = "";
            this.basicDigestAuthenticationDetails1.Size = new System.Drawing.Size(625, 125);
            this.basicDigestAuthenticationDetails1.TabIndex = 6;
            this.basicDigestAuthenticationDetails1.Username = "";
            // 
            // windowsAuthenticationDetails1
            // 
            this.windowsAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("Domain", this.BindingObject, "Domain", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.windowsAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("Password", this.BindingObject, "Password", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.windowsAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("SpecifyLogonCredentails", this.BindingObject, "SpecifyLogonCredentails", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.windowsAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("Username", this.BindingObject, "Username", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.windowsAuthenticationDetails1.Dock = System.Windows.Forms.DockStyle.Top;
            this.windowsAuthenticationDetails1.Domain = "";
            this.windowsAuthenticationDetails1.Location = new System.Drawing.Point(3, 180);
            this.windowsAuthenticationDetails1.Name = "windowsAuthenticationDetails1";
            this.windowsAuthenticationDetails1.Password = "";
            this.windowsAuthenticationDetails1.Size = new System.Drawing.Size(625, 223);
            this.windowsAuthenticationDetails1.SpecifyLogonCredentails = false;
            this.windowsAuthenticationDetails1.TabIndex = 5;
            this.windowsAuthenticationDetails1.Username = "";
            // 
            // openAuthenticationDetails1
            // 
            this.openAuthenticationDetails1.AccessToken = "";
            this.openAuthenticationDetails1.ConsumerKey = "";
            this.openAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("AccessToken", this.BindingObject, "AccessToken", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.openAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("ConsumerKey", this.BindingObject, "ConsumerKey", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.openAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("SharedSecret", this.BindingObject, "SharedSecret", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.openAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("SignatureMethod", this.BindingObject, "SignatureMethod", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.openAuthenticationDetails1.DataBindings.Add(new System.Windows.Forms.Binding("TokenSecret", this.BindingObject, "TokenSecret", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.openAuthenticationDetails1.Dock = System.Windows.Forms.DockStyle.Top;
            this.openAuthenticationDetails1.Location = new System.Drawing.Point(3, 16);
            this.openAuthenticationDetails1.Name = "openAuthenticationDetails1";
            this.openAuthenticationDetails1.SharedSecret = "";
            this.openAuthenticationDetails1.SignatureMethod = "";
            this.openAuthenticationDetails1.Size = new System.Drawing.Size(625, 164);
            this.openAuthenticationDetails1.TabIndex = 4;
            this.openAuthenticationDetails1.TokenSecret = "";
            this.openAuthenticationDetails1.WebService = null;
            // 
            // authDetailsGroup
            // 
            this.authDetailsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.authDetailsGroup.Location = new System.Drawing.Point(8, 148);
            this.authDetailsGroup.Name = "authDetailsGroup";
            this.authDetailsGroup.Size = new System.Drawing.Size(0, 430);
            this.authDetailsGroup.TabIndex = 3;
            this.authDetailsGroup.TabStop = false;
            this.authDetailsGroup.Text = "<Authentication Details:>";
            // 
            // test
            // 
            this.test.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.test.Location = new System.Drawing.Point(594, 96);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(75, 23);
            this.test.TabIndex = 1;
            this.test.Text = "<Test ...>";
            this.test.UseVisualStyleBackColor = true;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // authTip2
            // 
            this.authTip2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.authTip2.BackColor = System.Drawing.SystemColors.Control;
            this.authTip2.Location = new System.Drawing.Point(8, 86);
            this.authTip2.Name = "authTip2";
            this.authTip2.Size = new System.Drawing.Size(580, 44);
            this.authTip2.TabIndex = 1;
            this.authTip2.TabStop = false;
            this.authTip2.TipText = "<To determine if authetication is required press the test button>";
            // 
            // authTip1
            // 
            this.authTip1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.authTip1.BackColor = System.Drawing.SystemColors.Control;
            this.authTip1.Location = new System.Drawing.Point(8, 19);
            this.authTip1.Name = "authTip1";
            this.authTip1.Size = new System.Drawing.Size(661, 61);
            this.authTip1.TabIndex = 0;
            this.authTip1.TabStop = false;
            this.authTip1.TipText = resources.GetString("authTip1.TipText");
            // 
            // chkUseTLS12
            // 
            this.chkUseTLS12.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkUseTLS12.AutoSize = true;
            this.chkUseTLS12.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UseTLS12", true));
            this.chkUseTLS12.Location = new System.Drawing.Point(9, 660);
            this.chkUseTLS12.Name = "chkUseTLS12";
            this.chkUseTLS12.Size = new System.Drawing.Size(139, 17);
            this.chkUseTLS12.TabIndex = 0;
            this.chkUseTLS12.Text = "Use TLS 1.2 if available";
            this.chkUseTLS12.UseVisualStyleBackColor = true;
            // 
            // advancedTab
            // 
            this.advancedTab.BackColor = System.Drawing.SystemColors.Control;
            this.advancedTab.Controls.Add(this.advancedTip);
            this.advancedTab.Controls.Add(this.functionsGroup);
            this.advancedTab.Location = new System.Drawing.Point(4, 22);
            this.advancedTab.Name = "advancedTab";
            this.advancedTab.Padding = new System.Windows.Forms.Padding(3);
            this.advancedTab.Size = new System.Drawing.Size(693, 699);
            this.advancedTab.TabIndex = 5;
            this.advancedTab.Text = "<Advanced>";
            // 
            // advancedTip
            // 
            this.advancedTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.advancedTip.BackColor = System.Drawing.SystemColors.Control;
            this.advancedTip.Location = new System.Drawing.Point(494, 20);
            this.advancedTip.Name = "advancedTip";
            this.advancedTip.Size = new System.Drawing.Size(177, 808);
            this.advancedTip.TabIndex = 1;
            this.advancedTip.TipText = resources.GetString("advancedTip.TipText");
            // 
            // functionsGroup
            // 
            this.functionsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.functionsGroup.Controls.Add(this.removeFunction);
            this.functionsGroup.Controls.Add(this.editFunction);
            this.functionsGroup.Controls.Add(this.addFunction);
            this.functionsGroup.Controls.Add(this.functionsList);
            this.functionsGroup.Location = new System.Drawing.Point(8, 20);
            this.functionsGroup.Name = "functionsGroup";
            this.functionsGroup.Size = new System.Drawing.Size(480, 808);
            this.functionsGroup.TabIndex = 0;
            this.functionsGroup.TabStop = false;
            this.functionsGroup.Text = "<Functions>";
            // 
            // removeFunction
            // 
            this.removeFunction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.removeFunction.Location = new System.Drawing.Point(379, 79);
            this.removeFunction.Name = "removeFunction";
            this.removeFunction.Size = new System.Drawing.Size(96, 23);
            this.removeFunction.TabIndex = 3;
            this.removeFunction.Text = "<Remove>";
            this.removeFunction.UseVisualStyleBackColor = true;
            this.removeFunction.Click += new System.EventHandler(this.removeFunction_Click);
            // 
            // editFunction
            // 
            this.editFunction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.editFunction.Location = new System.Drawing.Point(379, 49);
            this.editFunction.Name = "editFunction";
            this.editFunction.Size = new System.Drawing.Size(96, 23);
            this.editFunction.TabIndex = 2;
            this.editFunction.Text = "<Edit>";
            this.editFunction.UseVisualStyleBackColor = true;
            this.editFunction.Click += new System.EventHandler(this.editFunction_Click);
            // 
            // addFunction
            // 
            this.addFunction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addFunction.Location = new System.Drawing.Point(379, 20);
            this.addFunction.Name = "addFunction";
            this.addFunction.Size = new System.Drawing.Size(95, 23);
            this.addFunction.TabIndex = 1;
            this.addFunction.Text = "<Add>";
            this.addFunction.UseVisualStyleBackColor = true;
            this.addFunction.Click += new System.EventHandler(this.addFunction_Click);
            // 
            // functionsList
            // 
            this.functionsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.functionsList.FormattingEnabled = true;
            this.functionsList.Location = new System.Drawing.Point(6, 19);
            this.functionsList.Name = "functionsList";
            this.functionsList.Size = new System.Drawing.Size(367, 771);
            this.functionsList.TabIndex = 0;
            this.functionsList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.functionsList_MouseDoubleClick);
            // 
            // HTTPWebServiceConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Buttons = Tool.BaseForm.ButtonsMode.OkCancelApply;
            this.ClientSize = new System.Drawing.Size(701, 774);
            this.Controls.Add(this.tabs);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "HTTPWebServiceConfigurationForm";
            this.Text = "<HTTP Web Service Configuration>";
            this.Load += new System.EventHandler(this.HTTPWebServiceConfigurationForm_Load);
            this.Controls.SetChildIndex(this.tabs, 0);
            this.tabs.ResumeLayout(false);
            this.generalTab.ResumeLayout(false);
            this.generalTab.PerformLayout();
            this.webServiceRootTab.ResumeLayout(false);
            this.webServiceTypeGroup.ResumeLayout(false);
            this.webServiceTypeGroup.PerformLayout();
            this.webServiceUrlGroup.ResumeLayout(false);
            this.webServiceUrlGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.operationsTab.ResumeLayout(false);
            this.constantsTab.ResumeLayout(false);
            this.headersTab.ResumeLayout(false);
            this.requestHeadersGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.headerGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerBindingSource)).EndInit();
            this.authenticationTab.ResumeLayout(false);
            this.authenticationTab.PerformLayout();
            this.authenticationDetails.ResumeLayout(false);
            this.authenticationDetails.PerformLayout();
            this.details.ResumeLayout(false);
            this.advancedTab.ResumeLayout(false);
            this.functionsGroup.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabPage generalTab;
        private System.Windows.Forms.TabPage webServiceRootTab;
        private System.Windows.Forms.TabPage operationsTab;
        private System.Windows.Forms.TabPage constantsTab;
        private System.Windows.Forms.TabPage authenticationTab;
        private System.Windows.Forms.TabPage advancedTab;
        private System.Windows.Forms.TabPage headersTab;
        private Tool.Controls.NameDescription nameDescription;
        private Tool.Controls.Constants constants;
        private System.Windows.Forms.GroupBox webServiceUrlGroup;
        private System.Windows.Forms.Label urlLabel;
        private System.Windows.Forms.GroupBox webServiceTypeGroup;
        private System.Windows.Forms.RadioButton unknownOtherRadio;
        private System.Windows.Forms.RadioButton gdataRadio;
        private System.Windows.Forms.RadioButton sdataRadio;
        private System.Windows.Forms.RadioButton odataRadio;
        private talridor.TipControl.TipControl rootTip2;
        private talridor.TipControl.TipControl rootTip1;
        private System.Windows.Forms.Button interrogate;
        private System.Windows.Forms.TextBox urlValue;
        private System.Windows.Forms.Button test;
        private talridor.TipControl.TipControl authTip2;
        private talridor.TipControl.TipControl authTip1;
        private System.Windows.Forms.GroupBox authDetailsGroup;
        private System.Windows.Forms.GroupBox authenticationDetails;
        private System.Windows.Forms.GroupBox details;
        private System.Windows.Forms.RadioButton openAuthenticationRadio;
        private System.Windows.Forms.RadioButton windowsAuthenticationRadio;
        private System.Windows.Forms.RadioButton basicDigestAuthenticationRadio;
        private System.Windows.Forms.RadioButton notRequiredRadio;
        private Tool.Controls.OpenAuthenticationDetails openAuthenticationDetails1;
        private Tool.Controls.BasicDigestAuthenticationDetails basicDigestAuthenticationDetails1;
        private Tool.Controls.WindowsAuthenticationDetails windowsAuthenticationDetails1;
        private talridor.TipControl.TipControl advancedTip;
        private System.Windows.Forms.GroupBox functionsGroup;
        private System.Windows.Forms.Button removeFunction;
        private System.Windows.Forms.Button editFunction;
        private System.Windows.Forms.Button addFunction;
        private System.Windows.Forms.ListBox functionsList;
        public Tool.Controls.Operations operations;
        public System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.RadioButton x509AuthenticationRadioButton;
        private Controls.CertificateImportControl certificateImportControl;
        private System.Windows.Forms.CheckBox ckEnableLogging;
        private System.Windows.Forms.DataGridView headerGrid;

        private System.Windows.Forms.DataGridViewTextBoxColumn headerNameColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn headerAllowMappingColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn headerColumn;
        private System.Windows.Forms.BindingSource headerBindingSource;
        private talridor.TipControl.TipControl requestHeadersTip;
        private System.Windows.Forms.GroupBox requestHeadersGroup;
        private System.Windows.Forms.CheckBox chkUseTLS12;
    }
}
