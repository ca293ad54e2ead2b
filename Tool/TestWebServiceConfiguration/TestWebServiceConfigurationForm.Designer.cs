namespace Tool.TestWebServiceConfiguration
{
    partial class TestWebServiceConfigurationForm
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.configurationNameValue = new System.Windows.Forms.Label();
            this.parameterBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.configurationNameLabel = new System.Windows.Forms.Label();
            this.mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.parametersGroup = new System.Windows.Forms.GroupBox();
            this.test = new System.Windows.Forms.Button();
            this.parametersGrid = new System.Windows.Forms.DataGridView();
            this.parameterNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.parameterValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.performTestTip = new talridor.TipControl.TipControl();
            this.resultsGroup = new System.Windows.Forms.GroupBox();
            this.resultsBox = new System.Windows.Forms.TextBox();
            this.operationLabel = new System.Windows.Forms.Label();
            this.operationList = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.BindingObject.DataSource = typeof(Tool.TestWebServiceConfiguration.TestWebServiceConfigurationBindingObject);
            ((System.ComponentModel.ISupportInitialize)(this.parameterBindingSource)).BeginInit();

            this.mainLayout.SuspendLayout();
            this.parametersGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.parametersGrid)).BeginInit();
            this.resultsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // configurationNameValue
            // 
            this.configurationNameValue.AutoSize = true;
            this.configurationNameValue.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Name", true));
            this.configurationNameValue.Location = new System.Drawing.Point(147, 9);
            this.configurationNameValue.Name = "configurationNameValue";
            this.configurationNameValue.Size = new System.Drawing.Size(121, 13);
            this.configurationNameValue.TabIndex = 13;
            this.configurationNameValue.Text = "<<ConfigurationName>>";
            // 
            // parameterBindingSource
            // 
            this.parameterBindingSource.DataSource = typeof(Tool.TestWebServiceConfiguration.TestParameter);
            // 
            // configurationNameLabel
            // 
            this.configurationNameLabel.AutoSize = true;
            this.configurationNameLabel.Location = new System.Drawing.Point(12, 9);
            this.configurationNameLabel.Name = "configurationNameLabel";
            this.configurationNameLabel.Size = new System.Drawing.Size(115, 13);
            this.configurationNameLabel.TabIndex = 12;
            this.configurationNameLabel.Text = "<Configuration Name:>";
            // 
            // mainLayout
            // 
            this.mainLayout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mainLayout.ColumnCount = 1;
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainLayout.Controls.Add(this.parametersGroup, 0, 0);
            this.mainLayout.Controls.Add(this.resultsGroup, 0, 1);
            this.mainLayout.Location = new System.Drawing.Point(12, 65);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.RowCount = 2;
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.mainLayout.Size = new System.Drawing.Size(660, 356);
            this.mainLayout.TabIndex = 15;
            // 
            // parametersGroup
            // 
            this.parametersGroup.Controls.Add(this.test);
            this.parametersGroup.Controls.Add(this.parametersGrid);
            this.parametersGroup.Controls.Add(this.performTestTip);
            this.parametersGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parametersGroup.Location = new System.Drawing.Point(3, 3);
            this.parametersGroup.Name = "parametersGroup";
            this.parametersGroup.Size = new System.Drawing.Size(654, 207);
            this.parametersGroup.TabIndex = 12;
            this.parametersGroup.TabStop = false;
            this.parametersGroup.Text = "<Parameters:>";
            // 
            // test
            // 
            this.test.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.test.Location = new System.Drawing.Point(561, 167);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(75, 23);
            this.test.TabIndex = 15;
            this.test.Text = "<Test>";
            this.test.UseVisualStyleBackColor = true;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // parametersGrid
            // 
            this.parametersGrid.AllowUserToAddRows = false;
            this.parametersGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.parametersGrid.AutoGenerateColumns = false;
            this.parametersGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.parametersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.parameterNameColumn,
            this.parameterValueColumn});
            this.parametersGrid.DataSource = this.parameterBindingSource;
            this.parametersGrid.Location = new System.Drawing.Point(16, 29);
            this.parametersGrid.Name = "parametersGrid";
            this.parametersGrid.Size = new System.Drawing.Size(620, 113);
            this.parametersGrid.TabIndex = 13;
            // 
            // parameterNameColumn
            // 
            this.parameterNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.parameterNameColumn.DataPropertyName = "Name";
            this.parameterNameColumn.HeaderText = "<Parameter Name>";
            this.parameterNameColumn.Name = "parameterNameColumn";
            // 
            // parameterValueColumn
            // 
            this.parameterValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.parameterValueColumn.DataPropertyName = "Value";
            this.parameterValueColumn.HeaderText = "<Parameter Value>";
            this.parameterValueColumn.Name = "parameterValueColumn";
            this.parameterValueColumn.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // performTestTip
            // 
            this.performTestTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.performTestTip.BackColor = System.Drawing.SystemColors.Control;
            this.performTestTip.Location = new System.Drawing.Point(16, 148);
            this.performTestTip.Name = "performTestTip";
            this.performTestTip.Size = new System.Drawing.Size(539, 53);
            this.performTestTip.TabIndex = 14;
            this.performTestTip.TipText = "<This test will perform the operation selected.>";
            // 
            // resultsGroup
            // 
            this.resultsGroup.Controls.Add(this.resultsBox);
            this.resultsGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resultsGroup.Location = new System.Drawing.Point(3, 216);
            this.resultsGroup.Name = "resultsGroup";
            this.resultsGroup.Size = new System.Drawing.Size(654, 137);
            this.resultsGroup.TabIndex = 16;
            this.resultsGroup.TabStop = false;
            this.resultsGroup.Text = "Results:";
            // 
            // resultsBox
            // 
            this.resultsBox.AcceptsReturn = true;
            this.resultsBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultsBox.Location = new System.Drawing.Point(16, 19);
            this.resultsBox.Multiline = true;
            this.resultsBox.Name = "resultsBox";
            this.resultsBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.resultsBox.Size = new System.Drawing.Size(620, 100);
            this.resultsBox.TabIndex = 17;
            // 
            // operationLabel
            // 
            this.operationLabel.AutoSize = true;
            this.operationLabel.Location = new System.Drawing.Point(15, 46);
            this.operationLabel.Name = "operationLabel";
            this.operationLabel.Size = new System.Drawing.Size(68, 13);
            this.operationLabel.TabIndex = 16;
            this.operationLabel.Text = "<Operation:>";
            // 
            // operationList
            // 
            this.operationList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.operationList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.operationList.FormattingEnabled = true;
            this.operationList.Location = new System.Drawing.Point(150, 43);
            this.operationList.Name = "operationList";
            this.operationList.Size = new System.Drawing.Size(519, 21);
            this.operationList.TabIndex = 11;
            this.operationList.SelectedIndexChanged += new System.EventHandler(this.operationList_SelectedIndexChanged);
            // 
            // TestWebServiceConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Buttons = Tool.BaseForm.ButtonsMode.Close;
            this.ClientSize = new System.Drawing.Size(684, 462);
            this.Controls.Add(this.operationList);
            this.Controls.Add(this.operationLabel);
            this.Controls.Add(this.mainLayout);
            this.Controls.Add(this.configurationNameValue);
            this.Controls.Add(this.configurationNameLabel);
            this.Name = "TestWebServiceConfigurationForm";
            this.Text = "<Test Web Service Configuration>";
            this.Load += new System.EventHandler(this.TestWebServiceConfigurationForm_Load);
            this.Controls.SetChildIndex(this.configurationNameLabel, 0);
            this.Controls.SetChildIndex(this.configurationNameValue, 0);
            this.Controls.SetChildIndex(this.mainLayout, 0);
            this.Controls.SetChildIndex(this.operationLabel, 0);
            this.Controls.SetChildIndex(this.operationList, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.parameterBindingSource)).EndInit();
            this.mainLayout.ResumeLayout(false);
            this.parametersGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.parametersGrid)).EndInit();
            this.resultsGroup.ResumeLayout(false);
            this.resultsGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.Label configurationNameValue;
        private System.Windows.Forms.Label configurationNameLabel;
        private System.Windows.Forms.GroupBox parametersGroup;
        private System.Windows.Forms.Button test;
        private System.Windows.Forms.DataGridView parametersGrid;
        private talridor.TipControl.TipControl performTestTip;
        private System.Windows.Forms.GroupBox resultsGroup;
        private System.Windows.Forms.TableLayoutPanel mainLayout;
        public System.Windows.Forms.TextBox resultsBox;
        private System.Windows.Forms.Label operationLabel;
        private System.Windows.Forms.ComboBox operationList;
        public System.Windows.Forms.BindingSource parameterBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn parameterNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn parameterValueColumn;
    }
}
