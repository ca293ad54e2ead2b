using System.ComponentModel;
using System.Windows.Forms;
using talridor.TipControl;
using talridor.SchemaEditor;


#pragma warning disable 1591

namespace Tool.HTTPOperation
{
    partial class HTTPOperationForm
    {
        internal System.Windows.Forms.RadioButton httpQueryOption;
        internal System.Windows.Forms.RadioButton xmlDocumentOption;

        private System.Windows.Forms.CheckBox sendDocumentAsPartOfForm;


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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Tool.HTTPOperation.HTTPOperationForm));
            this.tabs = new System.Windows.Forms.TabControl();
            this.generalTab = new System.Windows.Forms.TabPage();
            this.nameDescription = new Tool.Controls.NameDescription();
            this.inputDocumentTab = new System.Windows.Forms.TabPage();
            this.contentDetails = new System.Windows.Forms.GroupBox();
            this.AnotherStepPanel = new System.Windows.Forms.Panel();
            this.elementNameValue = new System.Windows.Forms.TextBox();
            this.elementNameLabel = new System.Windows.Forms.Label();
            this.sendDocumentAsPartOfForm = new System.Windows.Forms.CheckBox();
            this.HttpQueryPanel = new System.Windows.Forms.Panel();
            this.parameters = new System.Windows.Forms.DataGridView();
            this.inputParameterNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.inputParameterFriendlyNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.inputParameterOptionalColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.inputParameterDescriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.inputParameterBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.httpQueryTip = new talridor.TipControl.TipControl();
            this.XmlDocumentPanel = new System.Windows.Forms.Panel();
            this.inputSchemaEditor = new talridor.SchemaEditor.SchemaEditor();
            this.postContentGroup = new System.Windows.Forms.GroupBox();
            this.httpQueryDescription = new System.Windows.Forms.Label();
            this.xmlDocumentDescription = new System.Windows.Forms.Label();
            this.httpQueryOption = new System.Windows.Forms.RadioButton();
            this.xmlDocumentOption = new System.Windows.Forms.RadioButton();
            this.urlTab = new System.Windows.Forms.TabPage();
            this.parametersGroup = new System.Windows.Forms.GroupBox();
            this.urlLayout = new System.Windows.Forms.TableLayoutPanel();
            this.urlParametersTip = new talridor.TipControl.TipControl();
            this.inputParametersTipShort = new talridor.TipControl.TipControl();
            this.encodeParametersCheck = new System.Windows.Forms.CheckBox();
            this.inputParameters = new System.Windows.Forms.DataGridView();
            this.urlParameterNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.urlOptionalColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.urlParameterDescriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.urlParameterBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.inputParametersLabel = new System.Windows.Forms.Label();
            this.resourcePath = new Tool.Controls.ResourcePath();
            this.useConnectionUrlCheck = new System.Windows.Forms.CheckBox();
            this.rootUrlText = new System.Windows.Forms.TextBox();
            this.rootUrlLabel = new System.Windows.Forms.Label();
            this.outputDataTab = new System.Windows.Forms.TabPage();
            this.documentGroup = new System.Windows.Forms.GroupBox();
            this.OutputSchemaEditor = new talridor.SchemaEditor.SchemaEditor();
            this.OutputDocumentPanel = new System.Windows.Forms.Panel();
            this.findType = new System.Windows.Forms.Button();
            this.contentTypeValue = new System.Windows.Forms.ComboBox();
            this.contentTypeLabel = new System.Windows.Forms.Label();
            this.documentTip = new talridor.TipControl.TipControl();
            this.outputRequiredTip = new talridor.TipControl.TipControl();
            this.outputRequired = new System.Windows.Forms.CheckBox();
            this.errorDataTab = new System.Windows.Forms.TabPage();
            this.xmlOrJsonDataGroup = new System.Windows.Forms.GroupBox();
            this.errorSchemaEditor = new talridor.SchemaEditor.SchemaEditor();
            this.overrideTheErrorSchema = new System.Windows.Forms.CheckBox();
            this.errorDataTip = new talridor.TipControl.TipControl();
            this.xmlOrJsonDescription = new System.Windows.Forms.Label();
            this.documentDescription = new System.Windows.Forms.Label();
            this.xmlOrJsonOption = new System.Windows.Forms.RadioButton();
            this.documentOption = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.tabs.SuspendLayout();
            this.generalTab.SuspendLayout();
            this.inputDocumentTab.SuspendLayout();
            this.contentDetails.SuspendLayout();
            this.AnotherStepPanel.SuspendLayout();
            this.HttpQueryPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.parameters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputParameterBindingSource)).BeginInit();
            this.XmlDocumentPanel.SuspendLayout();
            this.postContentGroup.SuspendLayout();
            this.urlTab.SuspendLayout();
            this.parametersGroup.SuspendLayout();
            this.urlLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.inputParameters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.urlParameterBindingSource)).BeginInit();
            this.outputDataTab.SuspendLayout();
            this.documentGroup.SuspendLayout();
            this.OutputDocumentPanel.SuspendLayout();
            this.errorDataTab.SuspendLayout();
            this.xmlOrJsonDataGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.HTTPOperation.HTTPOperationBindingObject);
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.generalTab);
            this.tabs.Controls.Add(this.inputDocumentTab);
            this.tabs.Controls.Add(this.urlTab);
            this.tabs.Controls.Add(this.outputDataTab);
            this.tabs.Controls.Add(this.errorDataTab);
            this.tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabs.Location = new System.Drawing.Point(0, 0);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(700, 969);
            this.tabs.TabIndex = 8;
            // 
            // generalTab
            // 
            this.generalTab.BackColor = System.Drawing.SystemColors.Control;
            this.generalTab.Controls.Add(this.nameDescription);
            this.generalTab.Location = new System.Drawing.Point(4, 22);
            this.generalTab.Name = "generalTab";
            this.generalTab.Padding = new System.Windows.Forms.Padding(3);
            this.generalTab.Size = new System.Drawing.Size(692, 943);
            this.generalTab.TabIndex = 0;
            this.generalTab.Text = "<General>";
            // 
            // nameDescription
            // 
            this.nameDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nameDescription.Location = new System.Drawing.Point(3, 3);
            this.nameDescription.Name = "nameDescription";
            this.nameDescription.Size = new System.Drawing.Size(686, 937);
            this.nameDescription.TabIndex = 0;
            // 
            // inputDocumentTab
            // 
            this.inputDocumentTab.BackColor = System.Drawing.SystemColors.Control;
            this.inputDocumentTab.Controls.Add(this.contentDetails);
            this.inputDocumentTab.Controls.Add(this.postContentGroup);
            this.inputDocumentTab.Location = new System.Drawing.Point(4, 22);
            this.inputDocumentTab.Name = "inputDocumentTab";
            this.inputDocumentTab.Padding = new System.Windows.Forms.Padding(3);
            this.inputDocumentTab.Size = new System.Drawing.Size(692, 943);
            this.inputDocumentTab.TabIndex = 4;
            this.inputDocumentTab.Text = "<Input Document>";
            // 
            // contentDetails
            // 
            this.contentDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.contentDetails.Controls.Add(this.AnotherStepPanel);
            this.contentDetails.Controls.Add(this.HttpQueryPanel);
            this.contentDetails.Controls.Add(this.XmlDocumentPanel);
            this.contentDetails.Location = new System.Drawing.Point(8, 84);
            this.contentDetails.Name = "contentDetails";
            this.contentDetails.Size = new System.Drawing.Size(670, 823);
            this.contentDetails.TabIndex = 1;
            this.contentDetails.TabStop = false;
            this.contentDetails.Text = "<Content Details>";
            // 
            // AnotherStepPanel
            // 
            this.AnotherStepPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.AnotherStepPanel.Controls.Add(this.elementNameValue);
            this.AnotherStepPanel.Controls.Add(this.elementNameLabel);
            this.AnotherStepPanel.Controls.Add(this.sendDocumentAsPartOfForm);
            this.AnotherStepPanel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.BindingObject, "IsAnotherTask", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.AnotherStepPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.AnotherStepPanel.Location = new System.Drawing.Point(3, 633);
            this.AnotherStepPanel.Name = "AnotherStepPanel";
            this.AnotherStepPanel.Size = new System.Drawing.Size(664, 184);
            this.AnotherStepPanel.TabIndex = 5;
            // 
            // elementNameValue
            // 
            this.elementNameValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.elementNameValue.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "FormElementName", true));
            this.elementNameValue.Location = new System.Drawing.Point(410, 32);
            this.elementNameValue.Name = "elementNameValue";
            this.elementNameValue.Size = new System.Drawing.Size(236, 20);
            this.elementNameValue.TabIndex = 2;
            // 
            // elementNameLabel
            // 
            this.elementNameLabel.AutoSize = true;
            this.elementNameLabel.Location = new System.Drawing.Point(15, 35);
            this.elementNameLabel.Name = "elementNameLabel";
            this.elementNameLabel.Size = new System.Drawing.Size(371, 13);
            this.elementNameLabel.TabIndex = 1;
            this.elementNameLabel.Text = "<Name of the form element which will contain the document in the message:>";
            // 
            // sendDocumentAsPartOfForm
            // 
            this.sendDocumentAsPartOfForm.AutoSize = true;
            this.sendDocumentAsPartOfForm.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "IsMultipart", true));
            this.sendDocumentAsPartOfForm.Location = new System.Drawing.Point(18, 5);
            this.sendDocumentAsPartOfForm.Name = "sendDocumentAsPartOfForm";
            this.sendDocumentAsPartOfForm.Size = new System.Drawing.Size(302, 17);
            this.sendDocumentAsPartOfForm.TabIndex = 0;
            this.sendDocumentAsPartOfForm.Text = "<Send the document as part of a form (multipart-formdata)>";
            this.sendDocumentAsPartOfForm.UseVisualStyleBackColor = true;
            // 
            // HttpQueryPanel
            // 
            this.HttpQueryPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.HttpQueryPanel.Controls.Add(this.parameters);
            this.HttpQueryPanel.Controls.Add(this.httpQueryTip);
            this.HttpQueryPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HttpQueryPanel.Location = new System.Drawing.Point(3, 425);
            this.HttpQueryPanel.Name = "HttpQueryPanel";
            this.HttpQueryPanel.Size = new System.Drawing.Size(664, 208);
            this.HttpQueryPanel.TabIndex = 2;
            this.HttpQueryPanel.Visible = false;
            // 
            // parameters
            // 
            this.parameters.AutoGenerateColumns = false;
            this.parameters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.parameters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.inputParameterNameColumn,
            this.inputParameterFriendlyNameColumn,
            this.inputParameterOptionalColumn,
            this.inputParameterDescriptionColumn});
            this.parameters.DataSource = this.inputParameterBindingSource;
            this.parameters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parameters.Location = new System.Drawing.Point(0, 55);
            this.parameters.Name = "parameters";
            this.parameters.Size = new System.Drawing.Size(662, 151);
            this.parameters.TabIndex = 1;
            // 
            // inputParameterNameColumn
            // 
            this.inputParameterNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.inputParameterNameColumn.DataPropertyName = "Name";
            this.inputParameterNameColumn.HeaderText = "<Parameter Name>";
            this.inputParameterNameColumn.Name = "inputParameterNameColumn";
            // 
            // inputParameterFriendlyNameColumn
            // 
            this.inputParameterFriendlyNameColumn.DataPropertyName = "FriendlyNameParameter";
            this.inputParameterFriendlyNameColumn.HeaderText = "<Friendly Name (optional)>";
            this.inputParameterFriendlyNameColumn.MaxInputLength = 512;
            this.inputParameterFriendlyNameColumn.Name = "inputParameterFriendlyNameColumn";
            this.inputParameterFriendlyNameColumn.Width = 160;
            // 
            // inputParameterOptionalColumn
            // 
            this.inputParameterOptionalColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.inputParameterOptionalColumn.DataPropertyName = "Optional";
            this.inputParameterOptionalColumn.HeaderText = "<Optional>";
            this.inputParameterOptionalColumn.Name = "inputParameterOptionalColumn";
            this.inputParameterOptionalColumn.Width = 64;
            // 
            // inputParameterDescriptionColumn
            // 
            this.inputParameterDescriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.inputParameterDescriptionColumn.DataPropertyName = "Description";
            this.inputParameterDescriptionColumn.HeaderText = "<Description>";
            this.inputParameterDescriptionColumn.Name = "inputParameterDescriptionColumn";
            // 
            // inputParameterBindingSource
            // 
            this.inputParameterBindingSource.AllowNew = true;
            this.inputParameterBindingSource.DataSource = typeof(Lanrinex.Parameter);
            this.inputParameterBindingSource.AddingNew += new System.ComponentModel.AddingNewEventHandler(this.inputParameterBindingSource_AddingNew);
            // 
            // httpQueryTip
            // 
            this.httpQueryTip.BackColor = System.Drawing.SystemColors.Control;
            this.httpQueryTip.Dock = System.Windows.Forms.DockStyle.Top;
            this.httpQueryTip.Location = new System.Drawing.Point(0, 0);
            this.httpQueryTip.Name = "httpQueryTip";
            this.httpQueryTip.Size = new System.Drawing.Size(662, 55);
            this.httpQueryTip.TabIndex = 0;
            this.httpQueryTip.TipText = "<A query will look something like \"parameter=value&&otherparameter=othervalue\". " +
    "The query parameters can be defined below making them available when configuring" +
    " a task step.>";
            // 
            // XmlDocumentPanel
            // 
            this.XmlDocumentPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.XmlDocumentPanel.Controls.Add(this.inputSchemaEditor);
            this.XmlDocumentPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.XmlDocumentPanel.Location = new System.Drawing.Point(3, 16);
            this.XmlDocumentPanel.Name = "XmlDocumentPanel";
            this.XmlDocumentPanel.Size = new System.Drawing.Size(664, 409);
            this.XmlDocumentPanel.TabIndex = 1;
            // 
            // inputSchemaEditor
            // 
            this.inputSchemaEditor.ControlSchemaType = talridor.SchemaEditor.SchemaEditor.SchemaType.Input;
            this.inputSchemaEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputSchemaEditor.Location = new System.Drawing.Point(0, 0);
            this.inputSchemaEditor.Name = "inputSchemaEditor";
            this.inputSchemaEditor.Size = new System.Drawing.Size(662, 407);
            this.inputSchemaEditor.TabIndex = 0;
            this.inputSchemaEditor.TipText = null;
            // 
            // postContentGroup
            // 
            this.postContentGroup.Controls.Add(this.httpQueryDescription);
            this.postContentGroup.Controls.Add(this.xmlDocumentDescription);
            this.postContentGroup.Controls.Add(this.httpQueryOption);
            this.postContentGroup.Controls.Add(this.xmlDocumentOption);
            this.postContentGroup.Location = new System.Drawing.Point(8, 6);
            this.postContentGroup.Name = "postContentGroup";
            this.postContentGroup.Size = new System.Drawing.Size(676, 72);
            this.postContentGroup.TabIndex = 0;
            this.postContentGroup.TabStop = false;
            this.postContentGroup.Text = "<Post Content>";
            // 
            // httpQueryDescription
            // 
            this.httpQueryDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.httpQueryDescription.AutoEllipsis = true;
            this.httpQueryDescription.Location = new System.Drawing.Point(228, 48);
            this.httpQueryDescription.Name = "httpQueryDescription";
            this.httpQueryDescription.Size = new System.Drawing.Size(435, 12);
            this.httpQueryDescription.TabIndex = 4;
            this.httpQueryDescription.Text = "<POST an HTTP Query with parameters>";
            // 
            // xmlDocumentDescription
            // 
            this.xmlDocumentDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.xmlDocumentDescription.AutoEllipsis = true;
            this.xmlDocumentDescription.Location = new System.Drawing.Point(228, 25);
            this.xmlDocumentDescription.Name = "xmlDocumentDescription";
            this.xmlDocumentDescription.Size = new System.Drawing.Size(442, 13);
            this.xmlDocumentDescription.TabIndex = 3;
            this.xmlDocumentDescription.Text = "<POST an XML document to the server.>";
            // 
            // httpQueryOption
            // 
            this.httpQueryOption.AutoSize = true;
            this.httpQueryOption.Location = new System.Drawing.Point(13, 43);
            this.httpQueryOption.Name = "httpQueryOption";
            this.httpQueryOption.Size = new System.Drawing.Size(97, 17);
            this.httpQueryOption.TabIndex = 1;
            this.httpQueryOption.Text = "<HTTP Query>";
            this.httpQueryOption.UseVisualStyleBackColor = true;
            this.httpQueryOption.CheckedChanged += new System.EventHandler(this.httpQueryOption_CheckedChanged);
            // 
            // xmlDocumentOption
            // 
            this.xmlDocumentOption.AutoSize = true;
            this.xmlDocumentOption.Checked = true;
            this.xmlDocumentOption.Location = new System.Drawing.Point(13, 21);
            this.xmlDocumentOption.Name = "xmlDocumentOption";
            this.xmlDocumentOption.Size = new System.Drawing.Size(109, 17);
            this.xmlDocumentOption.TabIndex = 0;
            this.xmlDocumentOption.TabStop = true;
            this.xmlDocumentOption.Text = "<XML document>";
            this.xmlDocumentOption.UseVisualStyleBackColor = true;
            this.xmlDocumentOption.CheckedChanged += new System.EventHandler(this.xmlDocumentOption_CheckedChanged);
            // 
            // urlTab
            // 
            this.urlTab.BackColor = System.Drawing.SystemColors.Control;
            this.urlTab.Controls.Add(this.parametersGroup);
            this.urlTab.Controls.Add(this.useConnectionUrlCheck);
            this.urlTab.Controls.Add(this.rootUrlText);
            this.urlTab.Controls.Add(this.rootUrlLabel);
            this.urlTab.Location = new System.Drawing.Point(4, 22);
            this.urlTab.Name = "urlTab";
            this.urlTab.Padding = new System.Windows.Forms.Padding(3);
            this.urlTab.Size = new System.Drawing.Size(692, 943);
            this.urlTab.TabIndex = 1;
            this.urlTab.Text = "<URL>";
            // 
            // parametersGroup
            // 
            this.parametersGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.parametersGroup.Controls.Add(this.urlLayout);
            this.parametersGroup.Location = new System.Drawing.Point(6, 36);
            this.parametersGroup.Name = "parametersGroup";
            this.parametersGroup.Size = new System.Drawing.Size(678, 902);
            this.parametersGroup.TabIndex = 4;
            this.parametersGroup.TabStop = false;
            this.parametersGroup.Text = "<Parameters:>";
            // 
            // urlLayout
            // 
            this.urlLayout.ColumnCount = 1;
            this.urlLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.urlLayout.Controls.Add(this.urlParametersTip, 0, 0);
            this.urlLayout.Controls.Add(this.inputParametersTipShort, 0, 3);
            this.urlLayout.Controls.Add(this.encodeParametersCheck, 0, 5);
            this.urlLayout.Controls.Add(this.inputParameters, 0, 2);
            this.urlLayout.Controls.Add(this.inputParametersLabel, 0, 1);
            this.urlLayout.Controls.Add(this.resourcePath, 0, 4);
            this.urlLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.urlLayout.Location = new System.Drawing.Point(3, 16);
            this.urlLayout.Name = "urlLayout";
            this.urlLayout.RowCount = 6;
            this.urlLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.urlLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.urlLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.urlLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 69F));
            this.urlLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.urlLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.urlLayout.Size = new System.Drawing.Size(672, 883);
            this.urlLayout.TabIndex = 10;
            // 
            // urlParametersTip
            // 
            this.urlParametersTip.BackColor = System.Drawing.SystemColors.Control;
            this.urlParametersTip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.urlParametersTip.Location = new System.Drawing.Point(3, 3);
            this.urlParametersTip.Name = "urlParametersTip";
            this.urlParametersTip.Size = new System.Drawing.Size(666, 54);
            this.urlParametersTip.TabIndex = 4;
            this.urlParametersTip.TipText = resources.GetString("urlParametersTip.TipText");
            // 
            // inputParametersTipShort
            // 
            this.inputParametersTipShort.BackColor = System.Drawing.SystemColors.Control;
            this.inputParametersTipShort.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputParametersTipShort.Location = new System.Drawing.Point(3, 440);
            this.inputParametersTipShort.Name = "inputParametersTipShort";
            this.inputParametersTipShort.Size = new System.Drawing.Size(666, 63);
            this.inputParametersTipShort.TabIndex = 7;
            this.inputParametersTipShort.TipText = resources.GetString("inputParametersTipShort.TipText");
            // 
            // encodeParametersCheck
            // 
            this.encodeParametersCheck.AutoSize = true;
            this.encodeParametersCheck.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "EncodeParametersInUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.encodeParametersCheck.Location = new System.Drawing.Point(3, 866);
            this.encodeParametersCheck.Name = "encodeParametersCheck";
            this.encodeParametersCheck.Size = new System.Drawing.Size(202, 14);
            this.encodeParametersCheck.TabIndex = 5;
            this.encodeParametersCheck.Text = "<Encode the parameters in the URL>";
            this.encodeParametersCheck.UseVisualStyleBackColor = true;
            // 
            // inputParameters
            // 
            this.inputParameters.AutoGenerateColumns = false;
            this.inputParameters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.inputParameters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.urlParameterNameColumn,
            this.urlOptionalColumn,
            this.urlParameterDescriptionColumn});
            this.inputParameters.DataSource = this.urlParameterBindingSource;
            this.inputParameters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputParameters.Location = new System.Drawing.Point(3, 83);
            this.inputParameters.Name = "inputParameters";
            this.inputParameters.Size = new System.Drawing.Size(666, 351);
            this.inputParameters.TabIndex = 9;
            this.inputParameters.MouseDown += new System.Windows.Forms.MouseEventHandler(this.inputParameters_MouseDown);
            this.inputParameters.MouseMove += new System.Windows.Forms.MouseEventHandler(this.inputParameters_MouseMove);
            this.inputParameters.MouseUp += new System.Windows.Forms.MouseEventHandler(this.inputParameters_MouseUp);
            // 
            // urlParameterNameColumn
            // 
            this.urlParameterNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.urlParameterNameColumn.DataPropertyName = "Name";
            this.urlParameterNameColumn.HeaderText = "<Parameter Name>";
            this.urlParameterNameColumn.MaxInputLength = 255;
            this.urlParameterNameColumn.Name = "urlParameterNameColumn";
            // 
            // urlOptionalColumn
            // 
            this.urlOptionalColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.urlOptionalColumn.DataPropertyName = "Optional";
            this.urlOptionalColumn.HeaderText = "<Optional>";
            this.urlOptionalColumn.Name = "urlOptionalColumn";
            this.urlOptionalColumn.Width = 64;
            // 
            // urlParameterDescriptionColumn
            // 
            this.urlParameterDescriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.urlParameterDescriptionColumn.DataPropertyName = "Description";
            this.urlParameterDescriptionColumn.HeaderText = "<Description>";
            this.urlParameterDescriptionColumn.Name = "urlParameterDescriptionColumn";
            // 
            // urlParameterBindingSource
            // 
            this.urlParameterBindingSource.AllowNew = true;
            this.urlParameterBindingSource.DataSource = typeof(Lanrinex.Parameter);
            this.urlParameterBindingSource.AddingNew += new System.ComponentModel.AddingNewEventHandler(this.urlParameterBindingSource_AddingNew);
            // 
            // inputParametersLabel
            // 
            this.inputParametersLabel.AutoSize = true;
            this.inputParametersLabel.Location = new System.Drawing.Point(3, 60);
            this.inputParametersLabel.Name = "inputParametersLabel";
            this.inputParametersLabel.Size = new System.Drawing.Size(99, 13);
            this.inputParametersLabel.TabIndex = 8;
            this.inputParametersLabel.Text = "<Input Parameters>";
            // 
            // resourcePath
            // 
            this.resourcePath.AllowDrop = true;
            this.resourcePath.DataBindings.Add(new System.Windows.Forms.Binding("ResourcePathText", this.BindingObject, "ResourcePath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.resourcePath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resourcePath.Location = new System.Drawing.Point(3, 509);
            this.resourcePath.Name = "resourcePath";
            this.resourcePath.ResourcePathText = "";
            this.resourcePath.RootUrlText = "";
            this.resourcePath.Size = new System.Drawing.Size(666, 351);
            this.resourcePath.TabIndex = 10;
            this.resourcePath.Enter += new System.EventHandler(this.resourcePath_Enter);
            this.resourcePath.Leave += new System.EventHandler(this.resourcePath_Leave);
            // 
            // useConnectionUrlCheck
            // 
            this.useConnectionUrlCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.useConnectionUrlCheck.AutoSize = true;
            this.useConnectionUrlCheck.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UseConnectionUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.useConnectionUrlCheck.Location = new System.Drawing.Point(522, 13);
            this.useConnectionUrlCheck.Name = "useConnectionUrlCheck";
            this.useConnectionUrlCheck.Size = new System.Drawing.Size(156, 17);
            this.useConnectionUrlCheck.TabIndex = 2;
            this.useConnectionUrlCheck.Text = "<Use the connection URL>";
            this.useConnectionUrlCheck.UseVisualStyleBackColor = true;
            this.useConnectionUrlCheck.CheckedChanged += new System.EventHandler(this.useConnectionUrlCheck_CheckedChanged);
            // 
            // rootUrlText
            // 
            this.rootUrlText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rootUrlText.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "RootUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.rootUrlText.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "NotUseConnectionUrl", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.rootUrlText.Location = new System.Drawing.Point(93, 10);
            this.rootUrlText.Name = "rootUrlText";
            this.rootUrlText.Size = new System.Drawing.Size(404, 20);
            this.rootUrlText.TabIndex = 1;
            this.rootUrlText.TextChanged += new System.EventHandler(this.rootUrlText_TextChanged);
            // 
            // rootUrlLabel
            // 
            this.rootUrlLabel.AutoSize = true;
            this.rootUrlLabel.Location = new System.Drawing.Point(3, 13);
            this.rootUrlLabel.Name = "rootUrlLabel";
            this.rootUrlLabel.Size = new System.Drawing.Size(70, 13);
            this.rootUrlLabel.TabIndex = 0;
            this.rootUrlLabel.Text = "<Root URL:>";
            // 
            // outputDataTab
            // 
            this.outputDataTab.BackColor = System.Drawing.SystemColors.Control;
            this.outputDataTab.Controls.Add(this.documentGroup);
            this.outputDataTab.Controls.Add(this.outputRequiredTip);
            this.outputDataTab.Controls.Add(this.outputRequired);
            this.outputDataTab.Location = new System.Drawing.Point(4, 22);
            this.outputDataTab.Name = "outputDataTab";
            this.outputDataTab.Padding = new System.Windows.Forms.Padding(3);
            this.outputDataTab.Size = new System.Drawing.Size(692, 943);
            this.outputDataTab.TabIndex = 2;
            this.outputDataTab.Text = "<Output Data>";
            // 
            // documentGroup
            // 
            this.documentGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.documentGroup.Controls.Add(this.OutputSchemaEditor);
            this.documentGroup.Controls.Add(this.OutputDocumentPanel);
            this.documentGroup.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "OutputRequired", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.documentGroup.Location = new System.Drawing.Point(8, 49);
            this.documentGroup.Name = "documentGroup";
            this.documentGroup.Size = new System.Drawing.Size(669, 889);
            this.documentGroup.TabIndex = 3;
            this.documentGroup.TabStop = false;
            this.documentGroup.Text = "<Document:>";
            // 
            // OutputSchemaEditor
            // 
            this.OutputSchemaEditor.ContentTypeVisible = false;
            this.OutputSchemaEditor.ControlSchemaType = talridor.SchemaEditor.SchemaEditor.SchemaType.Output;
            this.OutputSchemaEditor.Dock = System.Windows.Forms.DockStyle.Top;
            this.OutputSchemaEditor.Location = new System.Drawing.Point(3, 171);
            this.OutputSchemaEditor.Name = "OutputSchemaEditor";
            this.OutputSchemaEditor.Size = new System.Drawing.Size(663, 408);
            this.OutputSchemaEditor.TabIndex = 5;
            this.OutputSchemaEditor.TipText = null;
            this.OutputSchemaEditor.Visible = false;
            // 
            // OutputDocumentPanel
            // 
            this.OutputDocumentPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.OutputDocumentPanel.Controls.Add(this.findType);
            this.OutputDocumentPanel.Controls.Add(this.contentTypeValue);
            this.OutputDocumentPanel.Controls.Add(this.contentTypeLabel);
            this.OutputDocumentPanel.Controls.Add(this.documentTip);
            this.OutputDocumentPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.OutputDocumentPanel.Location = new System.Drawing.Point(3, 16);
            this.OutputDocumentPanel.Name = "OutputDocumentPanel";
            this.OutputDocumentPanel.Size = new System.Drawing.Size(663, 155);
            this.OutputDocumentPanel.TabIndex = 4;
            this.OutputDocumentPanel.Visible = false;
            // 
            // findType
            // 
            this.findType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.findType.Location = new System.Drawing.Point(558, 90);
            this.findType.Name = "findType";
            this.findType.Size = new System.Drawing.Size(75, 23);
            this.findType.TabIndex = 7;
            this.findType.Text = "<Find Type>";
            this.findType.UseVisualStyleBackColor = true;
            this.findType.Click += new System.EventHandler(this.findType_Click);
            // 
            // contentTypeValue
            // 
            this.contentTypeValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.contentTypeValue.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "ContentType", true));
            this.contentTypeValue.FormattingEnabled = true;
            this.contentTypeValue.Location = new System.Drawing.Point(142, 90);
            this.contentTypeValue.Name = "contentTypeValue";
            this.contentTypeValue.Size = new System.Drawing.Size(395, 21);
            this.contentTypeValue.TabIndex = 6;
            // 
            // contentTypeLabel
            // 
            this.contentTypeLabel.AutoSize = true;
            this.contentTypeLabel.Location = new System.Drawing.Point(15, 93);
            this.contentTypeLabel.Name = "contentTypeLabel";
            this.contentTypeLabel.Size = new System.Drawing.Size(86, 13);
            this.contentTypeLabel.TabIndex = 5;
            this.contentTypeLabel.Text = "<Content Type:>";
            // 
            // documentTip
            // 
            this.documentTip.BackColor = System.Drawing.SystemColors.Control;
            this.documentTip.Location = new System.Drawing.Point(15, 17);
            this.documentTip.Name = "documentTip";
            this.documentTip.Size = new System.Drawing.Size(599, 67);
            this.documentTip.TabIndex = 4;
            this.documentTip.TipText = resources.GetString("documentTip.TipText");
            // 
            // outputRequiredTip
            // 
            this.outputRequiredTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.outputRequiredTip.BackColor = System.Drawing.SystemColors.Control;
            this.outputRequiredTip.Location = new System.Drawing.Point(139, 9);
            this.outputRequiredTip.Name = "outputRequiredTip";
            this.outputRequiredTip.Size = new System.Drawing.Size(538, 35);
            this.outputRequiredTip.TabIndex = 1;
            this.outputRequiredTip.TipText = "<Does this opeartion retrieve data which will be used by other steps?>";
            // 
            // outputRequired
            // 
            this.outputRequired.AutoSize = true;
            this.outputRequired.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "OutputRequired", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.outputRequired.Location = new System.Drawing.Point(8, 18);
            this.outputRequired.Name = "outputRequired";
            this.outputRequired.Size = new System.Drawing.Size(111, 17);
            this.outputRequired.TabIndex = 0;
            this.outputRequired.Text = "<Output required>";
            this.outputRequired.UseVisualStyleBackColor = true;
            // 
            // errorDataTab
            // 
            this.errorDataTab.BackColor = System.Drawing.SystemColors.Control;
            this.errorDataTab.Controls.Add(this.xmlOrJsonDataGroup);
            this.errorDataTab.Controls.Add(this.overrideTheErrorSchema);
            this.errorDataTab.Controls.Add(this.errorDataTip);
            this.errorDataTab.Location = new System.Drawing.Point(4, 22);
            this.errorDataTab.Name = "errorDataTab";
            this.errorDataTab.Padding = new System.Windows.Forms.Padding(3);
            this.errorDataTab.Size = new System.Drawing.Size(692, 943);
            this.errorDataTab.TabIndex = 3;
            this.errorDataTab.Text = "<Error Data>";
            // 
            // xmlOrJsonDataGroup
            // 
            this.xmlOrJsonDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.xmlOrJsonDataGroup.Controls.Add(this.errorSchemaEditor);
            this.xmlOrJsonDataGroup.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "OverrideErrorSchema", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.xmlOrJsonDataGroup.Enabled = false;
            this.xmlOrJsonDataGroup.Location = new System.Drawing.Point(9, 98);
            this.xmlOrJsonDataGroup.Name = "xmlOrJsonDataGroup";
            this.xmlOrJsonDataGroup.Size = new System.Drawing.Size(675, 840);
            this.xmlOrJsonDataGroup.TabIndex = 2;
            this.xmlOrJsonDataGroup.TabStop = false;
            this.xmlOrJsonDataGroup.Text = "<XML or JSON Data:>";
            // 
            // errorSchemaEditor
            // 
            this.errorSchemaEditor.ContentTypeVisible = false;
            this.errorSchemaEditor.ControlSchemaType = talridor.SchemaEditor.SchemaEditor.SchemaType.Error;
            this.errorSchemaEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorSchemaEditor.Location = new System.Drawing.Point(3, 16);
            this.errorSchemaEditor.Name = "errorSchemaEditor";
            this.errorSchemaEditor.Size = new System.Drawing.Size(669, 821);
            this.errorSchemaEditor.TabIndex = 0;
            this.errorSchemaEditor.TipText = null;
            // 
            // overrideTheErrorSchema
            // 
            this.overrideTheErrorSchema.AutoSize = true;
            this.overrideTheErrorSchema.Checked = true;
            this.overrideTheErrorSchema.CheckState = System.Windows.Forms.CheckState.Checked;
            this.overrideTheErrorSchema.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "OverrideErrorSchema", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.overrideTheErrorSchema.Location = new System.Drawing.Point(8, 75);
            this.overrideTheErrorSchema.Name = "overrideTheErrorSchema";
            this.overrideTheErrorSchema.Size = new System.Drawing.Size(160, 17);
            this.overrideTheErrorSchema.TabIndex = 1;
            this.overrideTheErrorSchema.Text = "<Override the error schema>";
            this.overrideTheErrorSchema.UseVisualStyleBackColor = true;
            // 
            // errorDataTip
            // 
            this.errorDataTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.errorDataTip.BackColor = System.Drawing.SystemColors.Control;
            this.errorDataTip.Location = new System.Drawing.Point(6, 6);
            this.errorDataTip.Name = "errorDataTip";
            this.errorDataTip.Size = new System.Drawing.Size(678, 63);
            this.errorDataTip.TabIndex = 0;
            this.errorDataTip.TipText = resources.GetString("errorDataTip.TipText");
            // 
            // xmlOrJsonDescription
            // 
            this.xmlOrJsonDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.xmlOrJsonDescription.AutoEllipsis = true;
            this.xmlOrJsonDescription.Location = new System.Drawing.Point(162, 57);
            this.xmlOrJsonDescription.Name = "xmlOrJsonDescription";
            this.xmlOrJsonDescription.Size = new System.Drawing.Size(485, 23);
            this.xmlOrJsonDescription.TabIndex = 3;
            this.xmlOrJsonDescription.Text = "The operation retrieves XML or JSON data.";
            // 
            // documentDescription
            // 
            this.documentDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.documentDescription.AutoEllipsis = true;
            this.documentDescription.Location = new System.Drawing.Point(162, 26);
            this.documentDescription.Name = "documentDescription";
            this.documentDescription.Size = new System.Drawing.Size(488, 23);
            this.documentDescription.TabIndex = 2;
            this.documentDescription.Text = "Make the output data available to other task steps as a document source.";
            // 
            // xmlOrJsonOption
            // 
            this.xmlOrJsonOption.AutoSize = true;
            this.xmlOrJsonOption.Location = new System.Drawing.Point(17, 55);
            this.xmlOrJsonOption.Name = "xmlOrJsonOption";
            this.xmlOrJsonOption.Size = new System.Drawing.Size(90, 17);
            this.xmlOrJsonOption.TabIndex = 1;
            this.xmlOrJsonOption.TabStop = true;
            this.xmlOrJsonOption.Text = "XML or JSON";
            this.xmlOrJsonOption.UseVisualStyleBackColor = true;
            this.xmlOrJsonOption.CheckedChanged += new System.EventHandler(this.xmlOrJsonOption_CheckedChanged);
            // 
            // documentOption
            // 
            this.documentOption.AutoSize = true;
            this.documentOption.Enabled = false;
            this.documentOption.Location = new System.Drawing.Point(17, 26);
            this.documentOption.Name = "documentOption";
            this.documentOption.Size = new System.Drawing.Size(86, 17);
            this.documentOption.TabIndex = 0;
            this.documentOption.TabStop = true;
            this.documentOption.Text = "<Document>";
            this.documentOption.UseVisualStyleBackColor = true;
            this.documentOption.CheckedChanged += new System.EventHandler(this.documentOption_CheckedChanged);
            // 
            // HTTPOperationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Buttons = Tool.BaseForm.ButtonsMode.OkCancelAdvanced;
            this.ClientSize = new System.Drawing.Size(700, 1003);
            this.Controls.Add(this.tabs);
            this.MinimumSize = new System.Drawing.Size(HTTPOperationForm.INIT_HEIGHT, 500);
            this.Name = "HTTPOperationForm";
            this.Text = "<Define HTTP Operation>";
            this.Load += new System.EventHandler(this.HTTPOperationForm_Load);
            this.Controls.SetChildIndex(this.tabs, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.tabs.ResumeLayout(false);
            this.generalTab.ResumeLayout(false);
            this.inputDocumentTab.ResumeLayout(false);
            this.contentDetails.ResumeLayout(false);
            this.AnotherStepPanel.ResumeLayout(false);
            this.AnotherStepPanel.PerformLayout();
            this.HttpQueryPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.parameters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputParameterBindingSource)).EndInit();
            this.XmlDocumentPanel.ResumeLayout(false);
            this.postContentGroup.ResumeLayout(false);
            this.postContentGroup.PerformLayout();
            this.urlTab.ResumeLayout(false);
            this.urlTab.PerformLayout();
            this.parametersGroup.ResumeLayout(false);
            this.urlLayout.ResumeLayout(false);
            this.urlLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.inputParameters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.urlParameterBindingSource)).EndInit();
            this.outputDataTab.ResumeLayout(false);
            this.outputDataTab.PerformLayout();
            this.documentGroup.ResumeLayout(false);
            this.OutputDocumentPanel.ResumeLayout(false);
            this.OutputDocumentPanel.PerformLayout();
            this.errorDataTab.ResumeLayout(false);
            this.errorDataTab.PerformLayout();
            this.xmlOrJsonDataGroup.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private TabPage generalTab;
        private TabPage inputDocumentTab;
        private TabPage urlTab;
        private TabPage outputDataTab;
        private TabPage errorDataTab;
        private Tool.Controls.NameDescription nameDescription;
        private GroupBox contentDetails;
        private GroupBox postContentGroup;
        private Label httpQueryDescription;
        private Label xmlDocumentDescription;
        private GroupBox parametersGroup;
        private TableLayoutPanel urlLayout;
        private TipControl urlParametersTip;
        private TipControl inputParametersTipShort;
        private CheckBox encodeParametersCheck;
        private DataGridView inputParameters;
        private Label inputParametersLabel;
        private Label rootUrlLabel;
        public Tool.Controls.ResourcePath resourcePath;
        public TextBox rootUrlText;
        public CheckBox useConnectionUrlCheck;
        private GroupBox documentGroup;
        private Label xmlOrJsonDescription;
        private Label documentDescription;
        internal RadioButton xmlOrJsonOption;
        internal RadioButton documentOption;
        private TipControl outputRequiredTip;
        private CheckBox outputRequired;
        private GroupBox xmlOrJsonDataGroup;
        public SchemaEditor errorSchemaEditor;
        private CheckBox overrideTheErrorSchema;
        private TipControl errorDataTip;
        private DataGridView parameters;
        private TipControl httpQueryTip;
        private TextBox elementNameValue;
        private Label elementNameLabel;
        private BindingSource inputParameterBindingSource;
        private Button findType;
        private Label contentTypeLabel;
        private TipControl documentTip;
        public talridor.SchemaEditor.SchemaEditor OutputSchemaEditor;
        public Panel OutputDocumentPanel;
        public Panel AnotherStepPanel;
        public Panel HttpQueryPanel;
        public talridor.SchemaEditor.SchemaEditor inputSchemaEditor;
        public Panel XmlDocumentPanel;
        private DataGridViewTextBoxColumn urlParameterNameColumn;
        private DataGridViewCheckBoxColumn urlOptionalColumn;
        private DataGridViewTextBoxColumn urlParameterDescriptionColumn;
        private BindingSource urlParameterBindingSource;
        private DataGridViewTextBoxColumn inputParameterNameColumn;
        private DataGridViewTextBoxColumn inputParameterFriendlyNameColumn;
        private DataGridViewCheckBoxColumn inputParameterOptionalColumn;
        private DataGridViewTextBoxColumn inputParameterDescriptionColumn;
        public TabControl tabs;
        public ComboBox contentTypeValue;
    }
}
#pragma warning restore 1591
