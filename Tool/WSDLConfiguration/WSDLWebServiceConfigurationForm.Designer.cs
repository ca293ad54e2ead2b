namespace Tool.WSDLConfiguration
{
	partial class WSDLWebServiceConfigurationForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabPage generaltabPage;
		private System.Windows.Forms.TextBox descriptionEdit;
		private System.Windows.Forms.TextBox nameEdit;
		private System.Windows.Forms.Label Gendesclabel;
		private System.Windows.Forms.Label Gennamelabel;
		private System.Windows.Forms.TabPage endpointstabPage;
		private System.Windows.Forms.TabPage constantstabPage;
		private System.Windows.Forms.TabPage authenticationtabPage;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.GroupBox WSURLgroupBox;
		private System.Windows.Forms.TextBox overridenURL;
		private System.Windows.Forms.CheckBox overrideWebServiceURL;
		private System.Windows.Forms.Label URLInf2label;
		private System.Windows.Forms.Label URLlabel;
		private System.Windows.Forms.Label URLInflabel;
		private System.Windows.Forms.GroupBox endpointgroupBox;
		private System.Windows.Forms.ComboBox selectedEndpoint;
		private System.Windows.Forms.Label endpointlabel;
		private System.Windows.Forms.Label endpointInflabel;
		private System.Windows.Forms.GroupBox AuthenticationDetails;
		private System.Windows.Forms.GroupBox details;
		private System.Windows.Forms.RadioButton noAuthenticationBox;
		private System.Windows.Forms.Button testAuthenticationButton;
		private Tool.Controls.Constants constants1;
		private System.Windows.Forms.TabPage operationstabPage;
		private talridor.TipControl.TipControl tipAuthTest;
		private talridor.TipControl.TipControl tipAuthGen;
		internal Tool.Controls.BasicDigestAuthenticationDetails basicDigestAuthenticationDetails;
		internal Tool.Controls.WindowsAuthenticationDetails windowsAuthenticationDetails;
		internal System.Windows.Forms.RadioButton windowsAuthenticationBox;
		internal System.Windows.Forms.RadioButton basicAuthenticationBox;
		public Tool.Controls.Operations operations;
		private System.Windows.Forms.CheckBox useOldStyleWrappers;
		public System.Windows.Forms.TabControl WSDLConfigtabctrl;
		private System.Windows.Forms.GroupBox gbCookieMapping;
		private System.Windows.Forms.CheckBox cbAllowCookieMapping;
		private System.Windows.Forms.CheckBox useMtomSoapMessageEncoding;
		private System.Windows.Forms.TabPage requestHeadersTabPage;
		private System.Windows.Forms.TabControl requestHeadersSubTabControl;
		private System.Windows.Forms.TabPage soapHeadersTabPage;
		private System.Windows.Forms.TextBox customHeadersEdit;
		private talridor.TipControl.TipControl advancedTip;
		private System.Windows.Forms.TabPage httpHeadersTabPage;
		private Tool.Controls.CertificateImportControl certificateImportControl;
		internal System.Windows.Forms.RadioButton x509AuthenticationBox;
		private System.Windows.Forms.CheckBox ckEnableLogging;
		private System.Windows.Forms.DataGridView headerGrid;
		private System.Windows.Forms.DataGridViewTextBoxColumn headerNameColumn;
		private System.Windows.Forms.DataGridViewCheckBoxColumn headerAllowMappingColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn headerColumn;
		private System.Windows.Forms.BindingSource headerBindingSource;
		private System.Windows.Forms.GroupBox gbHeaders;
		private talridor.TipControl.TipControl tcHeaders;
		private System.Windows.Forms.GroupBox gbSoapHeaders;
		private System.Windows.Forms.CheckBox chkUseTLS12;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WSDLWebServiceConfigurationForm));
			this.WSDLConfigtabctrl = new System.Windows.Forms.TabControl();
			this.generaltabPage = new System.Windows.Forms.TabPage();
			this.ckEnableLogging = new System.Windows.Forms.CheckBox();
			this.descriptionEdit = new System.Windows.Forms.TextBox();
			this.nameEdit = new System.Windows.Forms.TextBox();
			this.Gendesclabel = new System.Windows.Forms.Label();
			this.Gennamelabel = new System.Windows.Forms.Label();
			this.endpointstabPage = new System.Windows.Forms.TabPage();
			this.WSURLgroupBox = new System.Windows.Forms.GroupBox();
			this.overridenURL = new System.Windows.Forms.TextBox();
			this.overrideWebServiceURL = new System.Windows.Forms.CheckBox();
			this.URLInf2label = new System.Windows.Forms.Label();
			this.URLlabel = new System.Windows.Forms.Label();
			this.URLInflabel = new System.Windows.Forms.Label();
			this.endpointgroupBox = new System.Windows.Forms.GroupBox();
			this.useMtomSoapMessageEncoding = new System.Windows.Forms.CheckBox();
			this.useOldStyleWrappers = new System.Windows.Forms.CheckBox();
			this.selectedEndpoint = new System.Windows.Forms.ComboBox();
			this.endpointlabel = new System.Windows.Forms.Label();
			this.endpointInflabel = new System.Windows.Forms.Label();
			this.operationstabPage = new System.Windows.Forms.TabPage();
			this.operations = new Tool.Controls.Operations();
			this.constantstabPage = new System.Windows.Forms.TabPage();
			this.gbCookieMapping = new System.Windows.Forms.GroupBox();
			this.cbAllowCookieMapping = new System.Windows.Forms.CheckBox();
			this.constants1 = new Tool.Controls.Constants();
			this.requestHeadersTabPage = new System.Windows.Forms.TabPage();
			this.requestHeadersSubTabControl = new System.Windows.Forms.TabControl();
			this.soapHeadersTabPage = new System.Windows.Forms.TabPage();
			this.gbSoapHeaders = new System.Windows.Forms.GroupBox();
			this.customHeadersEdit = new System.Windows.Forms.TextBox();
			this.advancedTip = new talridor.TipControl.TipControl();
			this.httpHeadersTabPage = new System.Windows.Forms.TabPage();
			this.tcHeaders = new talridor.TipControl.TipControl();
			this.gbHeaders = new System.Windows.Forms.GroupBox();
			this.headerGrid = new System.Windows.Forms.DataGridView();
			this.headerNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headerAllowMappingColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.headerColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.headerBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.authenticationtabPage = new System.Windows.Forms.TabPage();
			this.tipAuthTest = new talridor.TipControl.TipControl();
			this.tipAuthGen = new talridor.TipControl.TipControl();
			this.AuthenticationDetails = new System.Windows.Forms.GroupBox();
			this.x509AuthenticationBox = new System.Windows.Forms.RadioButton();
			this.details = new System.Windows.Forms.GroupBox();
			this.certificateImportControl = new Tool.Controls.CertificateImportControl();
			this.basicDigestAuthenticationDetails = new Tool.Controls.BasicDigestAuthenticationDetails();
			this.windowsAuthenticationDetails = new Tool.Controls.WindowsAuthenticationDetails();
			this.testAuthenticationButton = new System.Windows.Forms.Button();
			this.windowsAuthenticationBox = new System.Windows.Forms.RadioButton();
			this.basicAuthenticationBox = new System.Windows.Forms.RadioButton();
			this.noAuthenticationBox = new System.Windows.Forms.RadioButton();
			this.chkUseTLS12 = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
			this.WSDLConfigtabctrl.SuspendLayout();
			this.generaltabPage.SuspendLayout();
			this.endpointstabPage.SuspendLayout();
			this.WSURLgroupBox.SuspendLayout();
			this.endpointgroupBox.SuspendLayout();
			this.operationstabPage.SuspendLayout();
			this.constantstabPage.SuspendLayout();
			this.gbCookieMapping.SuspendLayout();
			this.requestHeadersTabPage.SuspendLayout();
			this.requestHeadersSubTabControl.SuspendLayout();
			this.soapHeadersTabPage.SuspendLayout();
			this.gbSoapHeaders.SuspendLayout();
			this.httpHeadersTabPage.SuspendLayout();
			this.gbHeaders.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.headerGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.headerBindingSource)).BeginInit();
			this.authenticationtabPage.SuspendLayout();
			this.AuthenticationDetails.SuspendLayout();
			this.details.SuspendLayout();
			this.SuspendLayout();
			// 
			// BindingObject
			// 
			this.BindingObject.DataSource = typeof(WSDLWebServiceConfigurationBindingObject);
			// 
			// WSDLConfigtabctrl
			// 
			this.WSDLConfigtabctrl.Controls.Add(this.generaltabPage);
			this.WSDLConfigtabctrl.Controls.Add(this.endpointstabPage);
			this.WSDLConfigtabctrl.Controls.Add(this.operationstabPage);
			this.WSDLConfigtabctrl.Controls.Add(this.constantstabPage);
			this.WSDLConfigtabctrl.Controls.Add(this.requestHeadersTabPage);
			this.WSDLConfigtabctrl.Controls.Add(this.authenticationtabPage);
			this.WSDLConfigtabctrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.WSDLConfigtabctrl.Location = new System.Drawing.Point(0, 0);
			this.WSDLConfigtabctrl.Name = "WSDLConfigtabctrl";
			this.WSDLConfigtabctrl.SelectedIndex = 0;
			this.WSDLConfigtabctrl.Size = new System.Drawing.Size(798, 620);
			this.WSDLConfigtabctrl.TabIndex = 0;
			// 
			// generaltabPage
			// 
			this.generaltabPage.BackColor = System.Drawing.SystemColors.Control;
			this.generaltabPage.Controls.Add(this.ckEnableLogging);
			this.generaltabPage.Controls.Add(this.descriptionEdit);
			this.generaltabPage.Controls.Add(this.nameEdit);
			this.generaltabPage.Controls.Add(this.Gendesclabel);
			this.generaltabPage.Controls.Add(this.Gennamelabel);
			this.generaltabPage.Location = new System.Drawing.Point(4, 22);
			this.generaltabPage.Name = "generaltabPage";
			this.generaltabPage.Padding = new System.Windows.Forms.Padding(3);
			this.generaltabPage.Size = new System.Drawing.Size(790, 594);
			this.generaltabPage.TabIndex = 0;
			this.generaltabPage.Text = "<General>";
			// 
			// ckEnableLogging
			// 
			this.ckEnableLogging.AutoSize = true;
			this.ckEnableLogging.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "ExtendedLoggingEnabled", true));
			this.ckEnableLogging.Location = new System.Drawing.Point(29, 557);
			this.ckEnableLogging.Name = "ckEnableLogging";
			this.ckEnableLogging.Size = new System.Drawing.Size(112, 17);
			this.ckEnableLogging.TabIndex = 4;
			this.ckEnableLogging.Text = "<Enable Logging>";
			this.ckEnableLogging.UseVisualStyleBackColor = true;
			// 
			// descriptionEdit
			// 
			this.descriptionEdit.AcceptsReturn = true;
			this.descriptionEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.descriptionEdit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Description", true));
			this.descriptionEdit.Location = new System.Drawing.Point(101, 52);
			this.descriptionEdit.MaxLength = 4095;
			this.descriptionEdit.Multiline = true;
			this.descriptionEdit.Name = "descriptionEdit";
			this.descriptionEdit.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.descriptionEdit.Size = new System.Drawing.Size(670, 484);
			this.descriptionEdit.TabIndex = 3;
			// 
			// nameEdit
			// 
			this.nameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.nameEdit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Name", true));
			this.nameEdit.Location = new System.Drawing.Point(101, 25);
			this.nameEdit.MaxLength = 126;
			this.nameEdit.Name = "nameEdit";
			this.nameEdit.Size = new System.Drawing.Size(670, 20);
			this.nameEdit.TabIndex = 2;
			// 
			// Gendesclabel
			// 
			this.Gendesclabel.AutoSize = true;
			this.Gendesclabel.Location = new System.Drawing.Point(7, 55);
			this.Gendesclabel.Name = "Gendesclabel";
			this.Gendesclabel.Size = new System.Drawing.Size(72, 13);
			this.Gendesclabel.TabIndex = 1;
			this.Gendesclabel.Text = "<Description>";
			// 
			// Gennamelabel
			// 
			this.Gennamelabel.AutoSize = true;
			this.Gennamelabel.Location = new System.Drawing.Point(26, 28);
			this.Gennamelabel.Name = "Gennamelabel";
			this.Gennamelabel.Size = new System.Drawing.Size(53, 13);
			this.Gennamelabel.TabIndex = 0;
			this.Gennamelabel.Text = "<Name: >";
			// 
			// endpointstabPage
			// 
			this.endpointstabPage.BackColor = System.Drawing.SystemColors.Control;
			this.endpointstabPage.Controls.Add(this.WSURLgroupBox);
			this.endpointstabPage.Controls.Add(this.endpointgroupBox);
			this.endpointstabPage.Location = new System.Drawing.Point(4, 22);
			this.endpointstabPage.Name = "endpointstabPage";
			this.endpointstabPage.Padding = new System.Windows.Forms.Padding(3);
			this.endpointstabPage.Size = new System.Drawing.Size(790, 594);
			this.endpointstabPage.TabIndex = 1;
			this.endpointstabPage.Text = "<Endpoints>";
			// 
			// WSURLgroupBox
			// 
			this.WSURLgroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.WSURLgroupBox.Controls.Add(this.overridenURL);
			this.WSURLgroupBox.Controls.Add(this.overrideWebServiceURL);
			this.WSURLgroupBox.Controls.Add(this.URLInf2label);
			this.WSURLgroupBox.Controls.Add(this.URLlabel);
			this.WSURLgroupBox.Controls.Add(this.URLInflabel);
			this.WSURLgroupBox.Location = new System.Drawing.Point(20, 160);
			this.WSURLgroupBox.Name = "WSURLgroupBox";
			this.WSURLgroupBox.Size = new System.Drawing.Size(729, 189);
			this.WSURLgroupBox.TabIndex = 1;
			this.WSURLgroupBox.TabStop = false;
			this.WSURLgroupBox.Text = "<Web service URL>";
			// 
			// overridenURL
			// 
			this.overridenURL.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "CustomWebServiceURL", true));
			this.overridenURL.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "UseCustomWebServiceURL", true));
			this.overridenURL.Location = new System.Drawing.Point(42, 150);
			this.overridenURL.Name = "overridenURL";
			this.overridenURL.Size = new System.Drawing.Size(438, 20);
			this.overridenURL.TabIndex = 4;
			// 
			// overrideWebServiceURL
			// 
			this.overrideWebServiceURL.AutoSize = true;
			this.overrideWebServiceURL.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UseCustomWebServiceURL", true));
			this.overrideWebServiceURL.Location = new System.Drawing.Point(21, 127);
			this.overrideWebServiceURL.Name = "overrideWebServiceURL";
			this.overrideWebServiceURL.Size = new System.Drawing.Size(186, 17);
			this.overrideWebServiceURL.TabIndex = 3;
			this.overrideWebServiceURL.Text = "<Override the Web Service URL>";
			this.overrideWebServiceURL.UseVisualStyleBackColor = true;
			this.overrideWebServiceURL.CheckedChanged += new System.EventHandler(this.overrideWebServiceURL_CheckedChanged);
			// 
			// URLInf2label
			// 
			this.URLInf2label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.URLInf2label.Location = new System.Drawing.Point(15, 81);
			this.URLInf2label.Name = "URLInf2label";
			this.URLInf2label.Size = new System.Drawing.Size(693, 42);
			this.URLInf2label.TabIndex = 2;
			this.URLInf2label.Text = "<A different URL may be used This may be because the one defined in the WSDL file is not correct for the live we b service, or it may be for test purposes>";
			// 
			// URLlabel
			// 
			this.URLlabel.AutoSize = true;
			this.URLlabel.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "URL", true));
			this.URLlabel.Location = new System.Drawing.Point(39, 55);
			this.URLlabel.Name = "URLlabel";
			this.URLlabel.Size = new System.Drawing.Size(38, 13);
			this.URLlabel.TabIndex = 1;
			this.URLlabel.Text = "http://";
			// 
			// URLInflabel
			// 
			this.URLInflabel.AutoSize = true;
			this.URLInflabel.Location = new System.Drawing.Point(15, 28);
			this.URLInflabel.Name = "URLInflabel";
			this.URLInflabel.Size = new System.Drawing.Size(285, 13);
			this.URLInflabel.TabIndex = 0;
			this.URLInflabel.Text = "<The URL for this Web Service found in the WSDL file is:>";
			// 
			// endpointgroupBox
			// 
			this.endpointgroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.endpointgroupBox.Controls.Add(this.useMtomSoapMessageEncoding);
			this.endpointgroupBox.Controls.Add(this.useOldStyleWrappers);
			this.endpointgroupBox.Controls.Add(this.selectedEndpoint);
			this.endpointgroupBox.Controls.Add(this.endpointlabel);
			this.endpointgroupBox.Controls.Add(this.endpointInflabel);
			this.endpointgroupBox.Location = new System.Drawing.Point(20, 15);
			this.endpointgroupBox.Name = "endpointgroupBox";
			this.endpointgroupBox.Size = new System.Drawing.Size(729, 139);
			this.endpointgroupBox.TabIndex = 0;
			this.endpointgroupBox.TabStop = false;
			this.endpointgroupBox.Text = "<Port/Endpoint>";
			// 
			// useMtomSoapMessageEncoding
			// 
			this.useMtomSoapMessageEncoding.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.useMtomSoapMessageEncoding.AutoEllipsis = true;
			this.useMtomSoapMessageEncoding.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UseMTOMMessageEncoding", true));
			this.useMtomSoapMessageEncoding.Location = new System.Drawing.Point(18, 109);
			this.useMtomSoapMessageEncoding.Name = "useMtomSoapMessageEncoding";
			this.useMtomSoapMessageEncoding.Size = new System.Drawing.Size(690, 25);
			this.useMtomSoapMessageEncoding.TabIndex = 4;
			this.useMtomSoapMessageEncoding.Text = "<Use MTOM Message Encoding. (This may be necessary if your WS uses SOAP Message Transmission Optimization Mechanism)>";
			this.useMtomSoapMessageEncoding.UseVisualStyleBackColor = true;
			// 
			// useOldStyleWrappers
			// 
			this.useOldStyleWrappers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.useOldStyleWrappers.AutoEllipsis = true;
			this.useOldStyleWrappers.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UseOldStyleWrappers", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.useOldStyleWrappers.Location = new System.Drawing.Point(18, 86);
			this.useOldStyleWrappers.Name = "useOldStyleWrappers";
			this.useOldStyleWrappers.Size = new System.Drawing.Size(690, 25);
			this.useOldStyleWrappers.TabIndex = 3;
			this.useOldStyleWrappers.Text = "<Use old style ASP.NET web service proxy. (This may be necessary for compatibility with some older web services)>";
			this.useOldStyleWrappers.UseVisualStyleBackColor = true;
			// 
			// selectedEndpoint
			// 
			this.selectedEndpoint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.selectedEndpoint.DataBindings.Add(new System.Windows.Forms.Binding("DataSource", this.BindingObject, "AvailableEndPoints", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.selectedEndpoint.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", this.BindingObject, "SelectedEndPoint", true));
			this.selectedEndpoint.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "HasMultipleEndPoints", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.selectedEndpoint.DataSource = this.BindingObject;
			this.selectedEndpoint.DisplayMember = "SelectedEndPoint";
			this.selectedEndpoint.FormattingEnabled = true;
			this.selectedEndpoint.Location = new System.Drawing.Point(111, 52);
			this.selectedEndpoint.Name = "selectedEndpoint";
			this.selectedEndpoint.Size = new System.Drawing.Size(561, 21);
			this.selectedEndpoint.TabIndex = 2;
			// 
			// endpointlabel
			// 
			this.endpointlabel.AutoSize = true;
			this.endpointlabel.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "HasMultipleEndPoints", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.endpointlabel.Location = new System.Drawing.Point(18, 55);
			this.endpointlabel.Name = "endpointlabel";
			this.endpointlabel.Size = new System.Drawing.Size(87, 13);
			this.endpointlabel.TabIndex = 1;
			this.endpointlabel.Text = "<Port/endpoint:>";
			// 
			// endpointInflabel
			// 
			this.endpointInflabel.AutoSize = true;
			this.endpointInflabel.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "HasMultipleEndPoints", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.endpointInflabel.Location = new System.Drawing.Point(15, 26);
			this.endpointInflabel.Name = "endpointInflabel";
			this.endpointInflabel.Size = new System.Drawing.Size(388, 13);
			this.endpointInflabel.TabIndex = 0;
			this.endpointInflabel.Text = "<This WSDL definition has several ports/endpoints defined. Please choose one>";
			// 
			// operationstabPage
			// 
			this.operationstabPage.Controls.Add(this.operations);
			this.operationstabPage.Location = new System.Drawing.Point(4, 22);
			this.operationstabPage.Name = "operationstabPage";
			this.operationstabPage.Size = new System.Drawing.Size(790, 594);
			this.operationstabPage.TabIndex = 2;
			this.operationstabPage.Text = "<Operations>";
			this.operationstabPage.UseVisualStyleBackColor = true;
			// 
			// operations
			// 
			this.operations.BackColor = System.Drawing.SystemColors.Control;
			this.operations.DataBindings.Add(new System.Windows.Forms.Binding("MultipleOperationDataSource", this.BindingObject, "MultipleOperations", true));
			this.operations.DataBindings.Add(new System.Windows.Forms.Binding("SingleOperationDataSource", this.BindingObject, "SingleOperations", true));
			this.operations.Dock = System.Windows.Forms.DockStyle.Fill;
			this.operations.Location = new System.Drawing.Point(0, 0);
			this.operations.MultipleOperationDataSource = typeof(Lanrinex.Operation);
			this.operations.MultipleTipText = "<Tip text>";
			this.operations.Name = "operations";
			this.operations.SingleButtons = Tool.Controls.Operations.SingleOperationButtons.HideAllowTestEdit;
			this.operations.SingleCopyVisible = false;
			this.operations.SingleGroupName = "<Built in operations>";
			this.operations.SingleOperationDataSource = typeof(Lanrinex.Operation);
			this.operations.SingleTipText = "";
			this.operations.Size = new System.Drawing.Size(790, 594);
			this.operations.TabIndex = 0;
			this.operations.WebService = null;
			this.operations.SingleEdit += new System.EventHandler(this.operations_SingleEdit);
			// 
			// constantstabPage
			// 
			this.constantstabPage.Controls.Add(this.gbCookieMapping);
			this.constantstabPage.Controls.Add(this.constants1);
			this.constantstabPage.Location = new System.Drawing.Point(4, 22);
			this.constantstabPage.Name = "constantstabPage";
			this.constantstabPage.Size = new System.Drawing.Size(790, 594);
			this.constantstabPage.TabIndex = 3;
			this.constantstabPage.Text = "<Constants>";
			this.constantstabPage.UseVisualStyleBackColor = true;
			// 
			// gbCookieMapping
			// 
			this.gbCookieMapping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbCookieMapping.Controls.Add(this.cbAllowCookieMapping);
			this.gbCookieMapping.Location = new System.Drawing.Point(4, 544);
			this.gbCookieMapping.Name = "gbCookieMapping";
			this.gbCookieMapping.Size = new System.Drawing.Size(758, 53);
			this.gbCookieMapping.TabIndex = 1;
			this.gbCookieMapping.TabStop = false;
			this.gbCookieMapping.Text = "<Cookie Mapping>";
			// 
			// cbAllowCookieMapping
			// 
			this.cbAllowCookieMapping.AutoSize = true;
			this.cbAllowCookieMapping.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "AllowCookieMapping", true));
			this.cbAllowCookieMapping.Location = new System.Drawing.Point(6, 19);
			this.cbAllowCookieMapping.Name = "cbAllowCookieMapping";
			this.cbAllowCookieMapping.Size = new System.Drawing.Size(141, 17);
			this.cbAllowCookieMapping.TabIndex = 0;
			this.cbAllowCookieMapping.Text = "<Allow cookie mapping>";
			this.cbAllowCookieMapping.UseVisualStyleBackColor = true;
			// 
			// constants1
			// 
			this.constants1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.constants1.BackColor = System.Drawing.SystemColors.Control;
			this.constants1.ConstantsDataSource = typeof(Lanrinex.ExportParameter);
			this.constants1.ConstantsSelectedIndex = -1;
			this.constants1.DataBindings.Add(new System.Windows.Forms.Binding("ConstantsDataSource", this.BindingObject, "Constants", true));
			this.constants1.Location = new System.Drawing.Point(0, 0);
			this.constants1.Name = "constants1";
			this.constants1.Size = new System.Drawing.Size(790, 540);
			this.constants1.TabIndex = 0;
			// 
			// requestHeadersTabPage
			// 
			this.requestHeadersTabPage.BackColor = System.Drawing.SystemColors.Control;
			this.requestHeadersTabPage.Controls.Add(this.requestHeadersSubTabControl);
			this.requestHeadersTabPage.Location = new System.Drawing.Point(4, 22);
			this.requestHeadersTabPage.Name = "requestHeadersTabPage";
			this.requestHeadersTabPage.Size = new System.Drawing.Size(790, 594);
			this.requestHeadersTabPage.TabIndex = 5;
			this.requestHeadersTabPage.Text = "<Request Headers>";
			// 
			// requestHeadersSubTabControl
			// 
			this.requestHeadersSubTabControl.Controls.Add(this.soapHeadersTabPage);
			this.requestHeadersSubTabControl.Controls.Add(this.httpHeadersTabPage);
			this.requestHeadersSubTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.requestHeadersSubTabControl.Location = new System.Drawing.Point(0, 0);
			this.requestHeadersSubTabControl.Name = "requestHeadersSubTabControl";
			this.requestHeadersSubTabControl.SelectedIndex = 0;
			this.requestHeadersSubTabControl.Size = new System.Drawing.Size(790, 594);
			this.requestHeadersSubTabControl.TabIndex = 6;
			// 
			// soapHeadersTabPage
			// 
			this.soapHeadersTabPage.BackColor = System.Drawing.SystemColors.Control;
			this.soapHeadersTabPage.Controls.Add(this.gbSoapHeaders);
			this.soapHeadersTabPage.Controls.Add(this.advancedTip);
			this.soapHeadersTabPage.Location = new System.Drawing.Point(4, 22);
			this.soapHeadersTabPage.Name = "soapHeadersTabPage";
			this.soapHeadersTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.soapHeadersTabPage.Size = new System.Drawing.Size(782, 568);
			this.soapHeadersTabPage.TabIndex = 0;
			this.soapHeadersTabPage.Text = "<SOAP Request Headers>";
			// 
			// gbSoapHeaders
			// 
			this.gbSoapHeaders.Controls.Add(this.customHeadersEdit);
			this.gbSoapHeaders.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbSoapHeaders.Location = new System.Drawing.Point(3, 3);
			this.gbSoapHeaders.Name = "gbSoapHeaders";
			this.gbSoapHeaders.Size = new System.Drawing.Size(776, 501);
			this.gbSoapHeaders.TabIndex = 6;
			this.gbSoapHeaders.TabStop = false;
			this.gbSoapHeaders.Text = "<SOAP Custom Headers:>";
			// 
			// customHeadersEdit
			// 
			this.customHeadersEdit.AcceptsReturn = true;
			this.customHeadersEdit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "CustomSOAPHeaders", true));
			this.customHeadersEdit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.customHeadersEdit.Location = new System.Drawing.Point(3, 16);
			this.customHeadersEdit.MaxLength = 4095;
			this.customHeadersEdit.Multiline = true;
			this.customHeadersEdit.Name = "customHeadersEdit";
			this.customHeadersEdit.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.customHeadersEdit.Size = new System.Drawing.Size(770, 482);
			this.customHeadersEdit.TabIndex = 5;
			// 
			// advancedTip
			// 
			this.advancedTip.BackColor = System.Drawing.SystemColors.Control;
			this.advancedTip.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.advancedTip.Location = new System.Drawing.Point(3, 504);
			this.advancedTip.Name = "advancedTip";
			this.advancedTip.Size = new System.Drawing.Size(776, 61);
			this.advancedTip.TabIndex = 3;
			this.advancedTip.TipText = "<The web service may require custom SOAP headers. Here you can put some xml describing the custom headers";
			// 
			// httpHeadersTabPage
			// 
			this.httpHeadersTabPage.BackColor = System.Drawing.SystemColors.Control;
			this.httpHeadersTabPage.Controls.Add(this.tcHeaders);
			this.httpHeadersTabPage.Controls.Add(this.gbHeaders);
			this.httpHeadersTabPage.Location = new System.Drawing.Point(4, 22);
			this.httpHeadersTabPage.Name = "httpHeadersTabPage";
			this.httpHeadersTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.httpHeadersTabPage.Size = new System.Drawing.Size(782, 568);
			this.httpHeadersTabPage.TabIndex = 1;
			this.httpHeadersTabPage.Text = "<HTTP Request Headers>";
			// 
			// tcHeaders
			// 
			this.tcHeaders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tcHeaders.BackColor = System.Drawing.SystemColors.Control;
			this.tcHeaders.Location = new System.Drawing.Point(7, 466);
			this.tcHeaders.Name = "tcHeaders";
			this.tcHeaders.Size = new System.Drawing.Size(769, 100);
			this.tcHeaders.TabIndex = 4;
			this.tcHeaders.TipText = resources.GetString("tcHeaders.TipText");
			// 
			// gbHeaders
			// 
			this.gbHeaders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbHeaders.Controls.Add(this.headerGrid);
			this.gbHeaders.Location = new System.Drawing.Point(0, 3);
			this.gbHeaders.Name = "gbHeaders";
			this.gbHeaders.Size = new System.Drawing.Size(782, 453);
			this.gbHeaders.TabIndex = 3;
			this.gbHeaders.TabStop = false;
			this.gbHeaders.Text = "<Request Headers:>";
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
			this.headerGrid.Size = new System.Drawing.Size(776, 434);
			this.headerGrid.TabIndex = 2;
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
			// authenticationtabPage
			// 
			this.authenticationtabPage.BackColor = System.Drawing.SystemColors.Control;
			this.authenticationtabPage.Controls.Add(this.tipAuthTest);
			this.authenticationtabPage.Controls.Add(this.tipAuthGen);
			this.authenticationtabPage.Controls.Add(this.AuthenticationDetails);
			this.authenticationtabPage.Controls.Add(this.chkUseTLS12);
			this.authenticationtabPage.Location = new System.Drawing.Point(4, 22);
			this.authenticationtabPage.Name = "authenticationtabPage";
			this.authenticationtabPage.Size = new System.Drawing.Size(790, 594);
			this.authenticationtabPage.TabIndex = 4;
			this.authenticationtabPage.Text = "<Authentication>";
			// 
			// tipAuthTest
			// 
			this.tipAuthTest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tipAuthTest.BackColor = System.Drawing.SystemColors.Control;
			this.tipAuthTest.Location = new System.Drawing.Point(15, 64);
			this.tipAuthTest.Name = "tipAuthTest";
			this.tipAuthTest.Size = new System.Drawing.Size(738, 44);
			this.tipAuthTest.TabIndex = 3;
			this.tipAuthTest.TipText = "<To determine if authentication is required press the test button.>";
			// 
			// tipAuthGen
			// 
			this.tipAuthGen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tipAuthGen.BackColor = System.Drawing.SystemColors.Control;
			this.tipAuthGen.Location = new System.Drawing.Point(15, 7);
			this.tipAuthGen.Name = "tipAuthGen";
			this.tipAuthGen.Size = new System.Drawing.Size(738, 53);
			this.tipAuthGen.TabIndex = 2;
			this.tipAuthGen.TipText = resources.GetString("tipAuthGen.TipText");
			// 
			// AuthenticationDetails
			// 
			this.AuthenticationDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.AuthenticationDetails.Controls.Add(this.x509AuthenticationBox);
			this.AuthenticationDetails.Controls.Add(this.details);
			this.AuthenticationDetails.Controls.Add(this.windowsAuthenticationBox);
			this.AuthenticationDetails.Controls.Add(this.basicAuthenticationBox);
			this.AuthenticationDetails.Controls.Add(this.noAuthenticationBox);
			this.AuthenticationDetails.Location = new System.Drawing.Point(15, 113);
			this.AuthenticationDetails.Name = "AuthenticationDetails";
			this.AuthenticationDetails.Size = new System.Drawing.Size(738, 425);
			this.AuthenticationDetails.TabIndex = 0;
			this.AuthenticationDetails.TabStop = false;
			this.AuthenticationDetails.Text = "<Authentication Details>";
			// 
			// x509AuthenticationBox
			// 
			this.x509AuthenticationBox.AutoSize = true;
			this.x509AuthenticationBox.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "CanConfigureCertificate", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.x509AuthenticationBox.Location = new System.Drawing.Point(15, 90);
			this.x509AuthenticationBox.Name = "x509AuthenticationBox";
			this.x509AuthenticationBox.Size = new System.Drawing.Size(113, 17);
			this.x509AuthenticationBox.TabIndex = 4;
			this.x509AuthenticationBox.Text = "<Client Certificate>";
			this.x509AuthenticationBox.UseVisualStyleBackColor = true;
			this.x509AuthenticationBox.CheckedChanged += new System.EventHandler(this.x509AuthenticationBox_CheckedChanged);
			// 
			// details
			// 
			this.details.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.details.Controls.Add(this.certificateImportControl);
			this.details.Controls.Add(this.basicDigestAuthenticationDetails);
			this.details.Controls.Add(this.windowsAuthenticationDetails);
			this.details.Controls.Add(this.testAuthenticationButton);
			this.details.Location = new System.Drawing.Point(15, 113);
			this.details.Name = "details";
			this.details.Size = new System.Drawing.Size(711, 298);
			this.details.TabIndex = 3;
			this.details.TabStop = false;
			// 
			// certificateImportControl
			// 
			this.certificateImportControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.certificateImportControl.Certificate = null;
			// A removed certificate is kept as null: Mono's Binding would otherwise write DBNull and refuse to leave the control (.NET takes null for a class).
			this.certificateImportControl.DataBindings.Add(new System.Windows.Forms.Binding("Certificate", this.BindingObject, "X509Certificate", true) { DataSourceNullValue = null });
			this.certificateImportControl.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "CanConfigureCertificate", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.certificateImportControl.HorizontalButtonsVisible = true;
			this.certificateImportControl.Location = new System.Drawing.Point(16, 19);
			this.certificateImportControl.Name = "certificateImportControl";
			this.certificateImportControl.Size = new System.Drawing.Size(679, 200);
			this.certificateImportControl.TabIndex = 11;
			this.certificateImportControl.TipVisible = false;
			this.certificateImportControl.VerticalButtonsVisible = false;
			// 
			// basicDigestAuthenticationDetails
			// 
			this.basicDigestAuthenticationDetails.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.basicDigestAuthenticationDetails.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.basicDigestAuthenticationDetails.Location = new System.Drawing.Point(99, 19);
			this.basicDigestAuthenticationDetails.Name = "basicDigestAuthenticationDetails";
			this.basicDigestAuthenticationDetails.Password = "";
			this.basicDigestAuthenticationDetails.Size = new System.Drawing.Size(487, 133);
			this.basicDigestAuthenticationDetails.TabIndex = 10;
			this.basicDigestAuthenticationDetails.Username = "";
			// 
			// windowsAuthenticationDetails
			// 
			this.windowsAuthenticationDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.windowsAuthenticationDetails.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.windowsAuthenticationDetails.Domain = "";
			this.windowsAuthenticationDetails.Location = new System.Drawing.Point(53, 19);
			this.windowsAuthenticationDetails.Name = "windowsAuthenticationDetails";
			this.windowsAuthenticationDetails.Password = "";
			this.windowsAuthenticationDetails.Size = new System.Drawing.Size(579, 224);
			this.windowsAuthenticationDetails.SpecifyLogonCredentails = false;
			this.windowsAuthenticationDetails.TabIndex = 9;
			this.windowsAuthenticationDetails.Username = "";
			// 
			// testAuthenticationButton
			// 
			this.testAuthenticationButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.testAuthenticationButton.Location = new System.Drawing.Point(572, 269);
			this.testAuthenticationButton.Name = "testAuthenticationButton";
			this.testAuthenticationButton.Size = new System.Drawing.Size(131, 23);
			this.testAuthenticationButton.TabIndex = 1;
			this.testAuthenticationButton.Text = "<Test Authentication>";
			this.testAuthenticationButton.UseVisualStyleBackColor = true;
			this.testAuthenticationButton.Click += new System.EventHandler(this.testAuthenticationButton_Click);
			// 
			// windowsAuthenticationBox
			// 
			this.windowsAuthenticationBox.AutoSize = true;
			this.windowsAuthenticationBox.Location = new System.Drawing.Point(15, 67);
			this.windowsAuthenticationBox.Name = "windowsAuthenticationBox";
			this.windowsAuthenticationBox.Size = new System.Drawing.Size(152, 17);
			this.windowsAuthenticationBox.TabIndex = 2;
			this.windowsAuthenticationBox.Text = "<Windows Authentication>";
			this.windowsAuthenticationBox.UseVisualStyleBackColor = true;
			this.windowsAuthenticationBox.CheckedChanged += new System.EventHandler(this.windowsAuthenticationBox_CheckedChanged);
			// 
			// basicAuthenticationBox
			// 
			this.basicAuthenticationBox.AutoSize = true;
			this.basicAuthenticationBox.Location = new System.Drawing.Point(15, 44);
			this.basicAuthenticationBox.Name = "basicAuthenticationBox";
			this.basicAuthenticationBox.Size = new System.Drawing.Size(169, 17);
			this.basicAuthenticationBox.TabIndex = 1;
			this.basicAuthenticationBox.Text = "<Basic/Digest Authentication>";
			this.basicAuthenticationBox.UseVisualStyleBackColor = true;
			this.basicAuthenticationBox.CheckedChanged += new System.EventHandler(this.basicAuthenticationBox_CheckedChanged);
			// 
			// noAuthenticationBox
			// 
			this.noAuthenticationBox.AutoSize = true;
			this.noAuthenticationBox.Checked = true;
			this.noAuthenticationBox.Location = new System.Drawing.Point(15, 21);
			this.noAuthenticationBox.Name = "noAuthenticationBox";
			this.noAuthenticationBox.Size = new System.Drawing.Size(100, 17);
			this.noAuthenticationBox.TabIndex = 0;
			this.noAuthenticationBox.TabStop = true;
			this.noAuthenticationBox.Text = "<Not Required>";
			this.noAuthenticationBox.UseVisualStyleBackColor = true;
			this.noAuthenticationBox.CheckedChanged += new System.EventHandler(this.noAuthenticationBox_CheckedChanged);
			// 
			// chkUseTLS12
			// 
			this.chkUseTLS12.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkUseTLS12.AutoSize = true;
			this.chkUseTLS12.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UseTLS12", true));
			this.chkUseTLS12.Location = new System.Drawing.Point(15, 544);
			this.chkUseTLS12.Name = "chkUseTLS12";
			this.chkUseTLS12.Size = new System.Drawing.Size(139, 17);
			this.chkUseTLS12.TabIndex = 0;
			this.chkUseTLS12.Text = "Use TLS 1.2 if available";
			this.chkUseTLS12.UseVisualStyleBackColor = true;
			// 
			// WSDLWebServiceConfigurationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Buttons = BaseForm.ButtonsMode.OkCancelApply;
			this.ClientSize = new System.Drawing.Size(798, 654);
			this.Controls.Add(this.WSDLConfigtabctrl);
			this.MinimumSize = new System.Drawing.Size(500, 600);
			this.Name = "WSDLWebServiceConfigurationForm";
			this.Text = "WSDLWebServiceConfigurationForm";
			this.Load += new System.EventHandler(this.WSDLWebServiceConfigurationForm_Load);
			this.Controls.SetChildIndex(this.WSDLConfigtabctrl, 0);
			((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
			this.WSDLConfigtabctrl.ResumeLayout(false);
			this.generaltabPage.ResumeLayout(false);
			this.generaltabPage.PerformLayout();
			this.endpointstabPage.ResumeLayout(false);
			this.WSURLgroupBox.ResumeLayout(false);
			this.WSURLgroupBox.PerformLayout();
			this.endpointgroupBox.ResumeLayout(false);
			this.endpointgroupBox.PerformLayout();
			this.operationstabPage.ResumeLayout(false);
			this.constantstabPage.ResumeLayout(false);
			this.gbCookieMapping.ResumeLayout(false);
			this.gbCookieMapping.PerformLayout();
			this.requestHeadersTabPage.ResumeLayout(false);
			this.requestHeadersSubTabControl.ResumeLayout(false);
			this.soapHeadersTabPage.ResumeLayout(false);
			this.gbSoapHeaders.ResumeLayout(false);
			this.gbSoapHeaders.PerformLayout();
			this.httpHeadersTabPage.ResumeLayout(false);
			this.gbHeaders.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.headerBindingSource)).EndInit();
			this.authenticationtabPage.ResumeLayout(false);
			this.authenticationtabPage.PerformLayout();
			this.AuthenticationDetails.ResumeLayout(false);
			this.AuthenticationDetails.PerformLayout();
			this.details.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
