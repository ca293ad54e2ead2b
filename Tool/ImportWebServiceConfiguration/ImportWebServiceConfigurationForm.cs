/*
 * Dialog for importing a web service configuration. It shows a name box bound to the binding
 * object's Name and a grid listing the binding object's Parameters by FriendlyName and Value. The
 * constructor replaces the designer placeholder texts with localized ones after
 * InitializeComponent has built the controls. Load and grid selection changes are forwarded to the
 * controller, and RefreshUI rebinds the grid to the current Parameters collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Tool.ImportWebServiceConfiguration
{
    public class ImportWebServiceConfigurationForm : BaseForm
    {
        private ImportWebServiceConfigurationController _controller;
        private ImportWebServiceConfigurationBindingObject _bo;

        public ImportWebServiceConfigurationForm(ImportWebServiceConfigurationController controller, ImportWebServiceConfigurationBindingObject bo)
            : base(controller)
        {
            InitializeComponent();

            this.Text = Language.Text(LanguageConstants.ImportWebServiceConfigurationFormTitle);
            this.configurationNameLabel.Text = Language.Text(LanguageConstants.ImportWebServiceConfigurationFormNameLabel);
            this.parametersGroup.Text = Language.Text(LanguageConstants.ImportWebServiceConfigurationFormParametersGroup);
            this.tip1.TipText = Language.Text(LanguageConstants.ImportWebServiceConfigurationFormParameterTip);
            this.parameterNameColumn.HeaderText = Language.Text(LanguageConstants.ConfigurationParametersColumnParameter);
            this.parameterValueColumn.HeaderText = Language.Text(LanguageConstants.ConfigurationParametersColumParameterValue);

            _controller = controller;
            _bo = bo;
        }

        /// <summary>
        /// Index of the grid's current row, or -1 when there is none.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (this.parametersGrid.CurrentRow != null)
                {
                    return this.parametersGrid.CurrentRow.Index;
                }
                return -1;
            }
        }

        private void parametersGrid_SelectionChanged(object sender, EventArgs e)
        {
            // The controller is notified without arguments and can read SelectedIndex to find the
            // row.
            _controller.OnSelectedParameterChanged();
        }

        private void ImportWebServiceConfigurationForm_Load(object sender, EventArgs e)
        {
            // The name box is disabled before the controller's OnLoad runs when
            // SkipSavingLanrinexToStore is set.
            if (_bo.SkipSavingLanrinexToStore)
            {
                configurationNameValue.Enabled = false;
            }
            _controller.OnLoad();            
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            // Each refresh creates a new BindingSource over _bo.Parameters, so a replaced
            // collection shows up in the grid. The public exportParameterBindingSource field then
            // refers to the new source.
            exportParameterBindingSource = new BindingSource();
            exportParameterBindingSource.ResetBindings(true);
            exportParameterBindingSource.DataSource = _bo.Parameters;
            this.parametersGrid.DataSource = exportParameterBindingSource;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.parametersGroup = new System.Windows.Forms.GroupBox();
            this.parametersGrid = new System.Windows.Forms.DataGridView();
            this.parameterNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.parameterValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.exportParameterBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tip1 = new talridor.TipControl.TipControl();
            this.parameterTip = new talridor.TipControl.TipControl();
            this.configurationNameLabel = new System.Windows.Forms.Label();
            this.configurationNameValue = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.parametersGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.parametersGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.exportParameterBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.ImportWebServiceConfiguration.ImportWebServiceConfigurationBindingObject);
            // 
            // parametersGroup
            // 
            this.parametersGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.parametersGroup.Controls.Add(this.parametersGrid);
            this.parametersGroup.Controls.Add(this.tip1);
            this.parametersGroup.Controls.Add(this.parameterTip);
            this.parametersGroup.Location = new System.Drawing.Point(15, 43);
            this.parametersGroup.Name = "parametersGroup";
            this.parametersGroup.Size = new System.Drawing.Size(657, 378);
            this.parametersGroup.TabIndex = 7;
            this.parametersGroup.TabStop = false;
            this.parametersGroup.Text = "<Parameters:>";
            // 
            // parametersGrid
            // 
            this.parametersGrid.AllowUserToAddRows = false;
            this.parametersGrid.AllowUserToDeleteRows = false;
            this.parametersGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.parametersGrid.AutoGenerateColumns = false;
            this.parametersGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.parametersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.parameterNameColumn,
            this.parameterValueColumn});
            this.parametersGrid.DataSource = this.exportParameterBindingSource;
            this.parametersGrid.Location = new System.Drawing.Point(16, 29);
            this.parametersGrid.Name = "parametersGrid";
            this.parametersGrid.Size = new System.Drawing.Size(618, 197);
            this.parametersGrid.TabIndex = 12;
            this.parametersGrid.SelectionChanged += new System.EventHandler(this.parametersGrid_SelectionChanged);
            // 
            // parameterNameColumn
            // 
            this.parameterNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.parameterNameColumn.DataPropertyName = "FriendlyName";
            this.parameterNameColumn.HeaderText = "<Parameter Name>";
            this.parameterNameColumn.Name = "parameterNameColumn";
            // 
            // parameterValueColumn
            // 
            this.parameterValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.parameterValueColumn.DataPropertyName = "Value";
            this.parameterValueColumn.HeaderText = "<Parameter Value>";
            this.parameterValueColumn.Name = "parameterValueColumn";
            // 
            // exportParameterBindingSource
            // 
            this.exportParameterBindingSource.DataSource = typeof(Lanrinex.ExportParameter);
            // 
            // tip1
            // 
            this.tip1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tip1.BackColor = System.Drawing.SystemColors.Control;
            this.tip1.Location = new System.Drawing.Point(16, 241);
            this.tip1.Name = "tip1";
            this.tip1.Size = new System.Drawing.Size(618, 53);
            this.tip1.TabIndex = 10;
            this.tip1.TabStop = false;
            this.tip1.TipText = "<Click on a parameter value to display a tip describing the parameter.>";
            // 
            // parameterTip
            // 
            this.parameterTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.parameterTip.AutoSize = true;
            this.parameterTip.BackColor = System.Drawing.SystemColors.Control;
            this.parameterTip.Location = new System.Drawing.Point(16, 300);
            this.parameterTip.Name = "parameterTip";
            this.parameterTip.Size = new System.Drawing.Size(618, 72);
            this.parameterTip.TabIndex = 11;
            this.parameterTip.TabStop = false;
            this.parameterTip.TipText = "";
            // 
            // configurationNameLabel
            // 
            this.configurationNameLabel.AutoSize = true;
            this.configurationNameLabel.Location = new System.Drawing.Point(12, 13);
            this.configurationNameLabel.Name = "configurationNameLabel";
            this.configurationNameLabel.Size = new System.Drawing.Size(115, 13);
            this.configurationNameLabel.TabIndex = 8;
            this.configurationNameLabel.Text = "<Configuration Name:>";
            // 
            // configurationNameValue
            // 
            this.configurationNameValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.configurationNameValue.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Name", true));
            this.configurationNameValue.Location = new System.Drawing.Point(139, 10);
            this.configurationNameValue.Name = "configurationNameValue";
            this.configurationNameValue.Size = new System.Drawing.Size(427, 20);
            this.configurationNameValue.TabIndex = 10;
            // 
            // ImportWebServiceConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 462);
            this.Controls.Add(this.configurationNameValue);
            this.Controls.Add(this.configurationNameLabel);
            this.Controls.Add(this.parametersGroup);
            this.Name = "ImportWebServiceConfigurationForm";
            this.Text = "<Import Web Service Configuration File>";
            this.Load += new System.EventHandler(this.ImportWebServiceConfigurationForm_Load);
            this.Controls.SetChildIndex(this.parametersGroup, 0);
            this.Controls.SetChildIndex(this.configurationNameLabel, 0);
            this.Controls.SetChildIndex(this.configurationNameValue, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.parametersGroup.ResumeLayout(false);
            this.parametersGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.parametersGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.exportParameterBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        

        #endregion

        private IContainer components;
        private System.Windows.Forms.GroupBox parametersGroup;
        private System.Windows.Forms.Label configurationNameLabel;
        private talridor.TipControl.TipControl tip1;
        /// <summary>
        /// These fields are public, so code outside the form can reach the tip, the grid and its
        /// binding source.
        /// </summary>
        public talridor.TipControl.TipControl parameterTip;
        public DataGridView parametersGrid;
        public BindingSource exportParameterBindingSource;
        private TextBox configurationNameValue;
        private DataGridViewTextBoxColumn parameterNameColumn;
        private DataGridViewTextBoxColumn parameterValueColumn;
    }
}
