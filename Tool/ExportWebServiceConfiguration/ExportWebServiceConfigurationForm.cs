/*
 * A settings screen for exporting a web service configuration. It shows the configuration's Name
 * and splits parameters between a read-only grid of available parameters and an editable grid of
 * selected ones. The four arrow buttons, the Load event and the tip button cells pass no data
 * themselves: each calls a controller method, and the controller changes the lists on the shared
 * binding object. RefreshUI then rebinds both grids to those lists. The constructor must run
 * InitializeComponent first, because the captions it localizes belong to controls created there.
 */
namespace Tool.ExportWebServiceConfiguration {
 using System;
 using System.Windows.Forms;
 using talridor.TipControl;
 using Lanrinex;

 /// <summary>
 /// Settings screen for export: parameters move between the available grid and the selected grid
 /// through the controller, and each selected row carries a friendly name, default value and tip.
 /// </summary>
 public class ExportWebServiceConfigurationForm : Tool.BaseForm {

  private System.Windows.Forms.Button select;
  private System.Windows.Forms.Button unselect;
  private System.Windows.Forms.Button selectAll;
  private System.Windows.Forms.Button unselectAll;
  /// <summary>
  /// This container holds the two binding sources the designer creates, and Dispose releases it
  /// together with them.
  /// </summary>
  private System.ComponentModel.IContainer components = null;

  /// <summary>
  /// All five event handlers dereference this field without a null check, which is why it is
  /// assigned at the end of the constructor.
  /// </summary>
  private ExportWebServiceConfigurationController _controller;
  private ExportWebServiceConfigurationBindingObject _bo;
  private System.Windows.Forms.Label configurationNameValue;
  private System.Windows.Forms.Label configurationNameLabel;
  private System.Windows.Forms.GroupBox parameters;
  private talridor.TipControl.TipControl tip;
  private System.Windows.Forms.TableLayoutPanel parametersLayout;
        /// <summary>
        /// This field and the next are public and are replaced on every RefreshUI, so a reference
        /// kept from before a refresh points at a source that is no longer bound to any grid.
        /// </summary>
        public System.Windows.Forms.BindingSource exportParameterBindingSource;
        public System.Windows.Forms.BindingSource selectedExportParameterBindingSource;
  private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridViewTextBoxColumn parameterNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn selectedParameterNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn selectedFriendlyNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn selectedDefaultValueColumn;
        private System.Windows.Forms.DataGridViewButtonColumn selectedTipColumn;

        private TipControl tipSecurityWarning;
        public DataGridView parametersGrid;
        public DataGridView selectedParametersGrid;
        /// <summary>
        /// The base constructor receives the controller, while _controller is only set at the end,
        /// so nothing called before then may reach a handler that uses it.
        /// </summary>
        public ExportWebServiceConfigurationForm(ExportWebServiceConfigurationController controller, ExportWebServiceConfigurationBindingObject bo) : base(controller) {

    //
    // Required for Windows Form Designer support
    //
    this.InitializeComponent();

    // RefreshUI reads Parameters and SelectedParameters from this object, so it cannot run before
    // this assignment.
    _bo = bo;

    // Compose screen
    this.Text = Language.Text (LanguageConstants.ExportWebServiceConfigurationFormTitle);
    // Designer placeholders in angle brackets are replaced here with localized text, so a new
    // visible caption needs a matching Language entry.
    configurationNameLabel.Text = Language.Text (LanguageConstants.ExportWebServiceConfigurationFormConfigurationNameLabelText);
    parameters.Text = Language.Text (LanguageConstants.ExportWebServiceConfigurationFormParametersText);
    tip.TipText = Language.Text (LanguageConstants.ExportWebServiceConfigurationFormTipText);
    // This replaces the warning text that InitializeComponent loaded from the form's resources.
    tipSecurityWarning.TipText = Language.Text (LanguageConstants.ExportWebServiceConfigurationFormTipSecurityWarning);

    // Compose columns
    parameterNameColumn.HeaderText = Language.Text (LanguageConstants.WebServiceConfigurationFormParameterColumnHeaderText);
    // Both parameter name columns use the same caption key, so one language entry renames the two
    // grids together.
    selectedParameterNameColumn.HeaderText = Language.Text (LanguageConstants.WebServiceConfigurationFormParameterColumnHeaderText);
    selectedFriendlyNameColumn.HeaderText = Language.Text (LanguageConstants.WebServiceConfigurationFormFriendlyColumnHeaderText);
    selectedDefaultValueColumn.HeaderText = Language.Text (LanguageConstants.WebServiceConfigurationFormDefaultValueColumnHeaderText);
    selectedTipColumn.HeaderText = Language.Text (LanguageConstants.WebServiceConfigurationFormTipColumnHeaderText);

    _controller = controller;
   }

        /// <summary>
        /// The button handlers pass nothing, so the controller alone decides which rows move
        /// between the lists.
        /// </summary>
        private void select_Click(object sender, EventArgs e) {
            _controller.OnSelect();
        }
        private void unselect_Click(object sender, EventArgs e) {
      _controller.OnUnselect();
        }
        private void selectAll_Click(object sender, EventArgs e) {
      _controller.OnSelectAll();
        }
        private void unselectAll_Click(object sender, EventArgs e) {
      _controller.OnUnselectAll();
        }
        private void ExportWebServiceConfigurationForm_Load(object sender, EventArgs e) {
      _controller.OnLoad();
        }
        /// <summary>
        /// CurrentCell is read rather than e.RowIndex, so a click on the header row still uses the
        /// current cell's row; only a click landing on the button column opens the tip editor.
        /// </summary>
        private void selectedParametersGrid_CellClick(object sender, DataGridViewCellEventArgs e) {
      if (this.selectedParametersGrid.CurrentCell == null) {
       return;
      }
      // For a click on the third row, index is 2: the controller receives a row position in the
      // grid, not the parameter object.
      int index = this.selectedParametersGrid.CurrentCell.RowIndex;
      // The tip column is the only button column in this grid, so this test limits the action to
      // that column.
      if (this.selectedParametersGrid.CurrentCell is DataGridViewButtonCell) {
       _controller.OnEditTipText(index);
      }
        }
        /// <summary>
        /// Each refresh builds fresh binding sources over the binding object's two lists and
        /// rebinds both grids, so the grids show list changes made by the controller even when the
        /// lists raise no change events.
        /// </summary>
        public override void RefreshUI()    {
            base.RefreshUI();
      // These replace the designer-created sources, which were registered with components and are
      // still disposed with them; the new ones are not.
      exportParameterBindingSource = new BindingSource();
      selectedExportParameterBindingSource = new BindingSource();
      // Resetting happens before DataSource is set, so on these new sources it has nothing to
      // reset.
      selectedExportParameterBindingSource.ResetBindings(true);
      exportParameterBindingSource.ResetBindings(true);
      // Both grids have AutoGenerateColumns off, so only the Name, FriendlyName and DefaultValue
      // properties of the list items are shown, and items must expose those names for the columns
      // to fill.
      exportParameterBindingSource.DataSource = _bo.Parameters;
      selectedExportParameterBindingSource.DataSource = _bo.SelectedParameters;
      parametersGrid.DataSource = exportParameterBindingSource;
      selectedParametersGrid.DataSource = selectedExportParameterBindingSource;
    }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )  {
            // The container is created only in InitializeComponent. On the finalizer path, where
            // disposing is false, it is left alone and only the base class cleans up.
            if(disposing && components != null)  {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()  {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportWebServiceConfigurationForm));
      this.configurationNameValue = new System.Windows.Forms.Label();
      this.configurationNameLabel = new System.Windows.Forms.Label();
      this.parameters = new System.Windows.Forms.GroupBox();
      this.tipSecurityWarning = new talridor.TipControl.TipControl();
      this.parametersLayout = new System.Windows.Forms.TableLayoutPanel();
      this.parametersGrid = new System.Windows.Forms.DataGridView();
      this.parameterNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.exportParameterBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.selectedParametersGrid = new System.Windows.Forms.DataGridView();
      this.selectedParameterNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.selectedFriendlyNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.selectedDefaultValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.selectedTipColumn = new System.Windows.Forms.DataGridViewButtonColumn();
      this.selectedExportParameterBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.panel1 = new System.Windows.Forms.Panel();
      this.unselectAll = new System.Windows.Forms.Button();
      this.selectAll = new System.Windows.Forms.Button();
      this.unselect = new System.Windows.Forms.Button();
      this.select = new System.Windows.Forms.Button();
      this.tip = new talridor.TipControl.TipControl();
      ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
      this.parameters.SuspendLayout();
      this.parametersLayout.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.parametersGrid)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.exportParameterBindingSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.selectedParametersGrid)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.selectedExportParameterBindingSource)).BeginInit();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // BindingObject
      // 
      this.BindingObject.DataSource = typeof(Tool.ExportWebServiceConfiguration.ExportWebServiceConfigurationBindingObject);
      // 
      // configurationNameValue
      // 
      this.configurationNameValue.AutoSize = true;
      this.configurationNameValue.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Name", true, System.Windows.Forms.DataSourceUpdateMode.OnValidation));
      this.configurationNameValue.Location = new System.Drawing.Point(146, 9);
      this.configurationNameValue.Name = "configurationNameValue";
      this.configurationNameValue.Size = new System.Drawing.Size(121, 13);
      this.configurationNameValue.TabIndex = 11;
      this.configurationNameValue.Text = "<<ConfigurationName>>";
      // 
      // configurationNameLabel
      // 
      this.configurationNameLabel.AutoSize = true;
      this.configurationNameLabel.Location = new System.Drawing.Point(11, 9);
      this.configurationNameLabel.Name = "configurationNameLabel";
      this.configurationNameLabel.Size = new System.Drawing.Size(115, 13);
      this.configurationNameLabel.TabIndex = 10;
      this.configurationNameLabel.Text = "<Configuration Name:>";
      // 
      // parameters
      // 
      this.parameters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.parameters.Controls.Add(this.tipSecurityWarning);
      this.parameters.Controls.Add(this.parametersLayout);
      this.parameters.Controls.Add(this.tip);
      this.parameters.Location = new System.Drawing.Point(14, 42);
      this.parameters.Name = "parameters";
      this.parameters.Size = new System.Drawing.Size(908, 385);
      this.parameters.TabIndex = 12;
      this.parameters.TabStop = false;
      this.parameters.Text = "<Parameters:>";
      // 
      // tipSecurityWarning
      // 
      this.tipSecurityWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tipSecurityWarning.BackColor = System.Drawing.SystemColors.Control;
      this.tipSecurityWarning.Location = new System.Drawing.Point(16, 303);
      this.tipSecurityWarning.Name = "tipSecurityWarning";
      this.tipSecurityWarning.Size = new System.Drawing.Size(869, 67);
      this.tipSecurityWarning.TabIndex = 14;
      this.tipSecurityWarning.TipText = resources.GetString("tipSecurityWarning.TipText");
      // 
      // parametersLayout
      // 
      this.parametersLayout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.parametersLayout.ColumnCount = 3;
      this.parametersLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
      this.parametersLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
      this.parametersLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
      this.parametersLayout.Controls.Add(this.parametersGrid, 0, 0);
      this.parametersLayout.Controls.Add(this.selectedParametersGrid, 2, 0);
      this.parametersLayout.Controls.Add(this.panel1, 1, 0);
      this.parametersLayout.Location = new System.Drawing.Point(16, 19);
      this.parametersLayout.Name = "parametersLayout";
      this.parametersLayout.RowCount = 1;
      this.parametersLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.parametersLayout.Size = new System.Drawing.Size(869, 223);
      this.parametersLayout.TabIndex = 13;
      // 
      // parametersGrid
      // 
      this.parametersGrid.AllowUserToAddRows = false;
      this.parametersGrid.AllowUserToDeleteRows = false;
      this.parametersGrid.AutoGenerateColumns = false;
      this.parametersGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.parametersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.parameterNameColumn});
      this.parametersGrid.DataSource = this.exportParameterBindingSource;
      this.parametersGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.parametersGrid.Location = new System.Drawing.Point(3, 3);
      this.parametersGrid.Name = "parametersGrid";
      this.parametersGrid.Size = new System.Drawing.Size(321, 217);
      this.parametersGrid.TabIndex = 12;
      // 
      // parameterNameColumn
      // 
      this.parameterNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.parameterNameColumn.DataPropertyName = "Name";
      this.parameterNameColumn.HeaderText = "<Paramater name>";
      this.parameterNameColumn.Name = "parameterNameColumn";
      this.parameterNameColumn.ReadOnly = true;
      // 
      // exportParameterBindingSource
      // 
      this.exportParameterBindingSource.DataSource = typeof(global::Lanrinex.ExportParameter);
      // 
      // selectedParametersGrid
      // 
      this.selectedParametersGrid.AllowUserToAddRows = false;
      this.selectedParametersGrid.AllowUserToDeleteRows = false;
      this.selectedParametersGrid.AutoGenerateColumns = false;
      this.selectedParametersGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.selectedParametersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.selectedParameterNameColumn,
            this.selectedFriendlyNameColumn,
            this.selectedDefaultValueColumn,
            this.selectedTipColumn});
      this.selectedParametersGrid.DataSource = this.selectedExportParameterBindingSource;
      this.selectedParametersGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.selectedParametersGrid.Location = new System.Drawing.Point(380, 3);
      this.selectedParametersGrid.Name = "selectedParametersGrid";
      this.selectedParametersGrid.Size = new System.Drawing.Size(486, 217);
      this.selectedParametersGrid.TabIndex = 13;
      this.selectedParametersGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.selectedParametersGrid_CellClick);
      // 
      // selectedParameterNameColumn
      // 
      this.selectedParameterNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.selectedParameterNameColumn.DataPropertyName = "Name";
      this.selectedParameterNameColumn.HeaderText = "<Parameter name>";
      this.selectedParameterNameColumn.Name = "selectedParameterNameColumn";
      this.selectedParameterNameColumn.ReadOnly = true;
      // 
      // selectedFriendlyNameColumn
      // 
      this.selectedFriendlyNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.selectedFriendlyNameColumn.DataPropertyName = "FriendlyName";
      this.selectedFriendlyNameColumn.HeaderText = "<Friendly name>";
      this.selectedFriendlyNameColumn.Name = "selectedFriendlyNameColumn";
      // 
      // selectedDefaultValueColumn
      // 
      this.selectedDefaultValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.selectedDefaultValueColumn.DataPropertyName = "DefaultValue";
      this.selectedDefaultValueColumn.HeaderText = "<Default value>";
      this.selectedDefaultValueColumn.Name = "selectedDefaultValueColumn";
      // 
      // selectedTipColumn
      // 
      this.selectedTipColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
      this.selectedTipColumn.HeaderText = "<Tip>";
      this.selectedTipColumn.Name = "selectedTipColumn";
      this.selectedTipColumn.ReadOnly = true;
      this.selectedTipColumn.Text = "<...>";
      this.selectedTipColumn.ToolTipText = "<...>";
      this.selectedTipColumn.UseColumnTextForButtonValue = true;
      this.selectedTipColumn.Width = 40;
      // 
      // selectedExportParameterBindingSource
      // 
      this.selectedExportParameterBindingSource.DataSource = typeof(global::Lanrinex.ExportParameter);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.unselectAll);
      this.panel1.Controls.Add(this.selectAll);
      this.panel1.Controls.Add(this.unselect);
      this.panel1.Controls.Add(this.select);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Location = new System.Drawing.Point(330, 3);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(44, 217);
      this.panel1.TabIndex = 14;
      // 
      // unselectAll
      // 
      this.unselectAll.Location = new System.Drawing.Point(0, 102);
      this.unselectAll.Name = "unselectAll";
      this.unselectAll.Size = new System.Drawing.Size(44, 23);
      this.unselectAll.TabIndex = 18;
      this.unselectAll.Text = "<<";
      this.unselectAll.UseVisualStyleBackColor = true;
      this.unselectAll.Click += new System.EventHandler(this.unselectAll_Click);
      // 
      // selectAll
      // 
      this.selectAll.Location = new System.Drawing.Point(0, 73);
      this.selectAll.Name = "selectAll";
      this.selectAll.Size = new System.Drawing.Size(44, 23);
      this.selectAll.TabIndex = 17;
      this.selectAll.Text = ">>";
      this.selectAll.UseVisualStyleBackColor = true;
      this.selectAll.Click += new System.EventHandler(this.selectAll_Click);
      // 
      // unselect
      // 
      this.unselect.Location = new System.Drawing.Point(0, 32);
      this.unselect.Name = "unselect";
      this.unselect.Size = new System.Drawing.Size(44, 23);
      this.unselect.TabIndex = 16;
      this.unselect.Text = "<";
      this.unselect.UseVisualStyleBackColor = true;
      this.unselect.Click += new System.EventHandler(this.unselect_Click);
      // 
      // select
      // 
      this.select.Location = new System.Drawing.Point(0, 3);
      this.select.Name = "select";
      this.select.Size = new System.Drawing.Size(44, 23);
      this.select.TabIndex = 15;
      this.select.Text = ">";
      this.select.UseVisualStyleBackColor = true;
      this.select.Click += new System.EventHandler(this.select_Click);
      // 
      // tip
      // 
      this.tip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tip.BackColor = System.Drawing.SystemColors.Control;
      this.tip.Location = new System.Drawing.Point(16, 248);
      this.tip.Name = "tip";
      this.tip.Size = new System.Drawing.Size(869, 57);
      this.tip.TabIndex = 10;
      this.tip.TipText = "<Parameters can be made availabe for updating at the point of import of thiw web " +
    "service definition file.\n Move parameters to be included from the left hand list" +
    " to the right hand list.>";
      // 
      // ExportWebServiceConfigurationForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(935, 469);
      this.Controls.Add(this.parameters);
      this.Controls.Add(this.configurationNameValue);
      this.Controls.Add(this.configurationNameLabel);
      this.Name = "ExportWebServiceConfigurationForm";
      this.Text = "<Export Web Service Configuration File>";
      this.Load += new System.EventHandler(this.ExportWebServiceConfigurationForm_Load);
      this.Controls.SetChildIndex(this.configurationNameLabel, 0);
      this.Controls.SetChildIndex(this.configurationNameValue, 0);
      this.Controls.SetChildIndex(this.parameters, 0);
      ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
      this.parameters.ResumeLayout(false);
      this.parametersLayout.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.parametersGrid)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.exportParameterBindingSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.selectedParametersGrid)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.selectedExportParameterBindingSource)).EndInit();
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
