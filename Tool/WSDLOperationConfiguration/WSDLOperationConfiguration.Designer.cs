namespace Tool.WSDLOperationConfiguration
{
    partial class WSDLOperationConfiguration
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
            this.tabControl = new System.Windows.Forms.TabControl();
            this.httpHeadersPage = new System.Windows.Forms.TabPage();
            this.requestHTTPHeaders = new System.Windows.Forms.DataGridView();
            this.inputHeadersBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tipControl = new talridor.TipControl.TipControl();
            this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.allowMappingDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.valueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.tabControl.SuspendLayout();
            this.httpHeadersPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.requestHTTPHeaders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputHeadersBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.WSDLOperationConfiguration.WSDLOperationBindingObject);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.httpHeadersPage);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(616, 378);
            this.tabControl.TabIndex = 9;
            // 
            // httpHeadersPage
            // 
            this.httpHeadersPage.Controls.Add(this.requestHTTPHeaders);
            this.httpHeadersPage.Controls.Add(this.tipControl);
            this.httpHeadersPage.Location = new System.Drawing.Point(4, 22);
            this.httpHeadersPage.Name = "httpHeadersPage";
            this.httpHeadersPage.Padding = new System.Windows.Forms.Padding(3);
            this.httpHeadersPage.Size = new System.Drawing.Size(608, 352);
            this.httpHeadersPage.TabIndex = 0;
            this.httpHeadersPage.Text = "<Request Headers - Input>";
            this.httpHeadersPage.UseVisualStyleBackColor = true;
            // 
            // requestHTTPHeaders
            // 
            this.requestHTTPHeaders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.requestHTTPHeaders.AutoGenerateColumns = false;
            this.requestHTTPHeaders.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.requestHTTPHeaders.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDataGridViewTextBoxColumn,
            this.allowMappingDataGridViewCheckBoxColumn,
            this.valueDataGridViewTextBoxColumn});
            this.requestHTTPHeaders.DataSource = this.inputHeadersBindingSource;
            this.requestHTTPHeaders.Location = new System.Drawing.Point(8, 129);
            this.requestHTTPHeaders.Name = "requestHTTPHeaders";
            this.requestHTTPHeaders.Size = new System.Drawing.Size(592, 224);
            this.requestHTTPHeaders.TabIndex = 1;
            this.requestHTTPHeaders.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.requestHTTPHeaders_CellValueChanged);
            this.requestHTTPHeaders.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.requestHTTPHeaders_DataBindingComplete);
            // 
            // inputHeadersBindingSource
            // 
            this.inputHeadersBindingSource.AllowNew = true;
            this.inputHeadersBindingSource.DataMember = "InputHeaders";
            this.inputHeadersBindingSource.DataSource = this.BindingObject;
            this.inputHeadersBindingSource.AddingNew += new System.ComponentModel.AddingNewEventHandler(this.inputHeadersBindingSource_AddingNew);
            // 
            // tipControl
            // 
            this.tipControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tipControl.BackColor = System.Drawing.SystemColors.Control;
            this.tipControl.Location = new System.Drawing.Point(8, 6);
            this.tipControl.Name = "tipControl";
            this.tipControl.Size = new System.Drawing.Size(594, 117);
            this.tipControl.TabIndex = 0;
            this.tipControl.TipText = "Default tip text";
            // 
            // nameDataGridViewTextBoxColumn
            // 
            this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
            this.nameDataGridViewTextBoxColumn.HeaderText = "<Header Name>";
            this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
            this.nameDataGridViewTextBoxColumn.Width = 230;
            // 
            // allowMappingDataGridViewCheckBoxColumn
            // 
            this.allowMappingDataGridViewCheckBoxColumn.DataPropertyName = "AllowMapping";
            this.allowMappingDataGridViewCheckBoxColumn.HeaderText = "AllowMapping";
            this.allowMappingDataGridViewCheckBoxColumn.Name = "allowMappingDataGridViewCheckBoxColumn";
            this.allowMappingDataGridViewCheckBoxColumn.Width = 90;
            // 
            // valueDataGridViewTextBoxColumn
            // 
            this.valueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.valueDataGridViewTextBoxColumn.DataPropertyName = "Value";
            this.valueDataGridViewTextBoxColumn.HeaderText = "<Header Value>";
            this.valueDataGridViewTextBoxColumn.Name = "valueDataGridViewTextBoxColumn";
            // 
            // WSDLOperationConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(616, 412);
            this.Controls.Add(this.tabControl);
            this.Name = "WSDLOperationConfiguration";
            this.Text = "WSDLOperationConfiguration";
            this.Load += new System.EventHandler(this.WSDLOperationConfiguration_Load);
            this.Controls.SetChildIndex(this.tabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.httpHeadersPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.requestHTTPHeaders)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputHeadersBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage httpHeadersPage;
        private talridor.TipControl.TipControl tipControl;
        private System.Windows.Forms.DataGridView requestHTTPHeaders;
        private System.Windows.Forms.BindingSource inputHeadersBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn allowMappingDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn valueDataGridViewTextBoxColumn;
    }
}
