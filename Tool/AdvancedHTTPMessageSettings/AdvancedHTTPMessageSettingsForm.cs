/*
 * Edits an HTTP message type and a list of custom name/value parameters in a dialog. The binding
 * object holds both values, the controller builds a fresh form around it for each Process call,
 * and the form binds a combo to the type and a grid to the parameter list. Under the Mono runtime
 * the form leaves both lists unbound in its constructor and binds them in OnLoad. Each grid row is
 * a CustomParameter that can be turned into a query parameter for the OAuth wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using talridor;
using System.Diagnostics;
using IWNetTypes;
using IWNetTypes.Utility;
using iwtsmcon.Classes;

namespace Tool.AdvancedHTTPMessageSettings
{
  /// <summary>
  /// Holds the values the advanced HTTP message dialog edits: the selected message type and the
  /// custom parameter rows.
  /// </summary>
  public class AdvancedHTTPMessageSettingsBindingObject : BindingObject
  {
    //custom parameters
    List<CustomParameter> _customParameters = new List<CustomParameter>();

    // HTTP Message Type
    List<HTTPMessageType> _httpMessageTypes;
    /// <summary>
    /// Feeds the combo's items; the combo shows each Name and writes the chosen Value into
    /// HTTPMesssageType through ValueMember.
    /// </summary>
    public List<HTTPMessageType> HttpMessageTypes
    {
      get
      {
        // The list is built on first read, so the localized "any" caption is taken from Language
        // at that point and kept for this instance.
        if (_httpMessageTypes == null)
        {
          _httpMessageTypes = new List<HTTPMessageType>();
          // The order of these Add calls is the order of the entries in the combo.
          _httpMessageTypes.Add(new HTTPMessageType("GET", "GET"));
          _httpMessageTypes.Add(new HTTPMessageType("POST", "POST"));
          // The display name is localized but the stored value stays "ANY", so saved settings do
          // not depend on the UI language.
          _httpMessageTypes.Add(new HTTPMessageType(Language.Text(LanguageConstants.HTTPMessageTypeAny), "ANY"));
        }

        return _httpMessageTypes;
      }
    }

    /// <summary>
    /// Holds the Value of an HTTPMessageType ("GET", "POST" or "ANY"), not its display Name; the
    /// combo binds SelectedValue here.
    /// </summary>
    public string HTTPMesssageType
    {
      // Starts as null, and stays null until the combo binding or a caller sets it.
      get;
      set;
    }

    #region HTTP Message Type Class
    /// <summary>
    /// Name is what the combo shows and Value is what gets stored.
    /// </summary>
    public class HTTPMessageType
    {
      /// <summary>
      /// Name is the combo caption and value is what gets stored; only the "any" entry has the two
      /// differ.
      /// </summary>
      public HTTPMessageType(string typeName, string value)
      {
        Name = typeName;
        Value = value;
      }

      public string Name
      {
        get;
        set;
      }

      public string Value
      {
        get;
        set;
      }
    }
    #endregion

    /// <summary>
    /// Bound to the grid as the "Name" and "Value" columns, so rows the user adds or edits land in
    /// this list.
    /// </summary>
    public List<CustomParameter> CustomParameters
    {
      get
      {
        return _customParameters;
      }
      set
      {
        _customParameters = value;
      }
    }

    /// <summary>
    /// Returns a new empty object: the message type is null and the parameter list is empty, with
    /// nothing copied from this instance.
    /// </summary>
    public override object Clone()
    {
      return new AdvancedHTTPMessageSettingsBindingObject();
    }
  }

  public class AdvancedHTTPMessageSettingsController : Controller
  {
    /// <summary>
    /// The same object is passed to the base constructor, so _bo and the base class refer to one
    /// instance.
    /// </summary>
    private AdvancedHTTPMessageSettingsBindingObject _bo;
    /// <summary>
    /// Replaced on every Process call, so it refers to the most recently shown dialog.
    /// </summary>
    private AdvancedHTTPMessageSettingsForm _form;

    public AdvancedHTTPMessageSettingsController(AdvancedHTTPMessageSettingsBindingObject bo)
      : base(bo)
    {
      this._bo = bo;
    }

    public override void OnHelp()
    {
      // Passes this dialog's help mapping to the base class's help launcher.
      this.LaunchHelp(Tool.Resources.HelpMapping.AdvancedHTTPMessageSettings);
    }

    public override bool Process()
    {
      // A new form on each call means controls disabled by an earlier Process(true) come back
      // enabled here.
      _form = new AdvancedHTTPMessageSettingsForm(this);
      return this.Process(_form, _bo);
    }

    /// <summary>
    /// When disableMessageType is true, the tip, label and combo are greyed out before the dialog
    /// is shown, leaving only the custom parameters editable.
    /// </summary>
    public bool Process(bool disableMessageType)
    {
      _form = new AdvancedHTTPMessageSettingsForm(this);
      // These three controls are declared internal on the form so this controller can reach them.
      if (disableMessageType) 
      {
        _form.messageTypeTip.Enabled = false;
        _form.httpMessageTypeLabel.Enabled = false;
        _form.httpMessageTypeCombo.Enabled = false;
      }

      return this.Process(_form, _bo);
    }

  }

  public class AdvancedHTTPMessageSettingsForm : BaseForm
  {
    /// <summary>
    /// Holds the four binding sources, so Dispose releases them along with the form.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.GroupBox mainGroupBox;
    private System.Windows.Forms.DataGridView dataGridView1;
    private System.Windows.Forms.Label customParametersLabel;
    private talridor.TipControl.TipControl customParametersTip;
    private System.Windows.Forms.BindingSource customParametersBindingSource;
    /// <summary>
    /// Of each pair of sources, the one ending in 1 is the one that feeds a control.
    /// </summary>
    private System.Windows.Forms.BindingSource customParametersBindingSource1;
    private System.Windows.Forms.BindingSource httpMessageTypesBindingSource;
    private System.Windows.Forms.BindingSource httpMessageTypesBindingSource1;
    internal System.Windows.Forms.ComboBox httpMessageTypeCombo;
    internal System.Windows.Forms.Label httpMessageTypeLabel;
    internal talridor.TipControl.TipControl messageTypeTip;
    private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn valueDataGridViewTextBoxColumn;

    public AdvancedHTTPMessageSettingsForm(AdvancedHTTPMessageSettingsController controller)
      : base(controller)
    {
      InitializeComponent();
      // Type.GetType returns non-null for "Mono.Runtime" only when running under Mono, and this
      // unbinding has to happen before the binding object is set.
      if (Type.GetType("Mono.Runtime") != null)
      {
        customParametersBindingSource1.DataSource = null;
        httpMessageTypesBindingSource1.DataSource = null;
      }
      // Runs on every runtime, not only under Mono.
      Tool.Controls.MonoGridRows.Attach(dataGridView1);
      UpdateCaptions();
    }

    /// <summary>
    /// Replaces the designer's placeholder texts with localized ones, so it must run after
    /// InitializeComponent.
    /// </summary>
    private void UpdateCaptions()
    {
      Text = Language.Text(LanguageConstants.AHTTPMSTitle);
      mainGroupBox.Text = Language.Text(LanguageConstants.AdvancedSettingsTitle);
      messageTypeTip.TipText = Language.Text(LanguageConstants.AHTTPMMessageTypeSelectTip);
      httpMessageTypeLabel.Text = Language.Text(LanguageConstants.AHTTPMMessageTypeComboLabel);
      customParametersTip.TipText = Language.Text(LanguageConstants.AHTTPMCustomParametersTip);
      customParametersLabel.Text = Language.Text(LanguageConstants.AHTTPMCustomParametersLabel);
      nameDataGridViewTextBoxColumn.HeaderText = Language.Text(LanguageConstants.AHTTPMNameColumn);
      valueDataGridViewTextBoxColumn.HeaderText = Language.Text(LanguageConstants.AHTTPMValueColumn);
    }

    /// <summary>
    /// Mono drops the designer's DataMembers while the binding sources initialise: the combo lists the
    /// binding object itself, and its SelectedValue binding throws when the object is set. There the two
    /// lists are left unbound until the object is set, then bound to the object itself and the
    /// selection read again.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      if (Type.GetType("Mono.Runtime") != null)
      {
        // DataSource is assigned before DataMember so that the member name resolves against the
        // object itself rather than the type.
        customParametersBindingSource1.DataSource = BindingObject.DataSource;
        customParametersBindingSource1.DataMember = "CustomParameters";
        httpMessageTypesBindingSource1.DataSource = BindingObject.DataSource;
        httpMessageTypesBindingSource1.DataMember = "HttpMessageTypes";
        // Rereads the stored value after the items exist, so that the combo selects the matching
        // entry. All of this happens before base.OnLoad runs.
        httpMessageTypeCombo.DataBindings["SelectedValue"].ReadValue();
      }
      base.OnLoad(e);
    }

    protected override void OnOkButton()
    {
      // Adds nothing to the base OK handling.
      base.OnOkButton();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The angle-bracket texts are placeholders that UpdateCaptions replaces.
    /// AutoGenerateColumns is false, so the grid shows only the Name and Value columns.
    /// DropDownList keeps the user to the three listed types. BindingObject.DataSource is set to
    /// the type here, which gives the bindings their property names before an instance exists.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedHTTPMessageSettingsForm));
      this.mainGroupBox = new System.Windows.Forms.GroupBox();
      this.dataGridView1 = new System.Windows.Forms.DataGridView();
      this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.valueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.customParametersBindingSource1 = new System.Windows.Forms.BindingSource(this.components);
      this.customParametersLabel = new System.Windows.Forms.Label();
      this.customParametersTip = new talridor.TipControl.TipControl();
      this.httpMessageTypeCombo = new System.Windows.Forms.ComboBox();
      this.httpMessageTypesBindingSource1 = new System.Windows.Forms.BindingSource(this.components);
      this.httpMessageTypeLabel = new System.Windows.Forms.Label();
      this.messageTypeTip = new talridor.TipControl.TipControl();
      this.httpMessageTypesBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.customParametersBindingSource = new System.Windows.Forms.BindingSource(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
      this.mainGroupBox.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.customParametersBindingSource1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.httpMessageTypesBindingSource1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.httpMessageTypesBindingSource)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.customParametersBindingSource)).BeginInit();
      this.SuspendLayout();
      // 
      // BindingObject
      // 
      this.BindingObject.DataSource = typeof(AdvancedHTTPMessageSettingsBindingObject);
      // 
      // mainGroupBox
      // 
      this.mainGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.mainGroupBox.Controls.Add(this.dataGridView1);
      this.mainGroupBox.Controls.Add(this.customParametersLabel);
      this.mainGroupBox.Controls.Add(this.customParametersTip);
      this.mainGroupBox.Controls.Add(this.httpMessageTypeCombo);
      this.mainGroupBox.Controls.Add(this.httpMessageTypeLabel);
      this.mainGroupBox.Controls.Add(this.messageTypeTip);
      this.mainGroupBox.Location = new System.Drawing.Point(3, 13);
      this.mainGroupBox.Name = "mainGroupBox";
      this.mainGroupBox.Size = new System.Drawing.Size(704, 418);
      this.mainGroupBox.TabIndex = 9;
      this.mainGroupBox.TabStop = false;
      this.mainGroupBox.Text = "<Advanced Settings>";
      // 
      // dataGridView1
      // 
      this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.dataGridView1.AutoGenerateColumns = false;
      this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDataGridViewTextBoxColumn,
            this.valueDataGridViewTextBoxColumn});
      this.dataGridView1.DataSource = this.customParametersBindingSource1;
      this.dataGridView1.Location = new System.Drawing.Point(188, 268);
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.Size = new System.Drawing.Size(507, 108);
      this.dataGridView1.TabIndex = 5;
      // 
      // nameDataGridViewTextBoxColumn
      // 
      this.nameDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
      this.nameDataGridViewTextBoxColumn.HeaderText = "Name";
      this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
      // 
      // valueDataGridViewTextBoxColumn
      // 
      this.valueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.valueDataGridViewTextBoxColumn.DataPropertyName = "Value";
      this.valueDataGridViewTextBoxColumn.HeaderText = "Value";
      this.valueDataGridViewTextBoxColumn.Name = "valueDataGridViewTextBoxColumn";
      // 
      // customParametersBindingSource1
      // 
      this.customParametersBindingSource1.DataMember = "CustomParameters";
      this.customParametersBindingSource1.DataSource = this.BindingObject;
      // 
      // customParametersLabel
      // 
      this.customParametersLabel.AutoSize = true;
      this.customParametersLabel.Location = new System.Drawing.Point(21, 268);
      this.customParametersLabel.Name = "customParametersLabel";
      this.customParametersLabel.Size = new System.Drawing.Size(161, 13);
      this.customParametersLabel.TabIndex = 4;
      this.customParametersLabel.Text = "<Additional/Custom Parameters>";
      // 
      // customParametersTip
      // 
      this.customParametersTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.customParametersTip.BackColor = System.Drawing.SystemColors.Control;
      this.customParametersTip.Location = new System.Drawing.Point(10, 177);
      this.customParametersTip.Name = "customParametersTip";
      this.customParametersTip.Size = new System.Drawing.Size(688, 76);
      this.customParametersTip.TabIndex = 3;
      this.customParametersTip.TipText = resources.GetString("customParametersTip.TipText");
      // 
      // httpMessageTypeCombo
      // 
      this.httpMessageTypeCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.httpMessageTypeCombo.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", this.BindingObject, "HTTPMesssageType", true));
      this.httpMessageTypeCombo.DataSource = this.httpMessageTypesBindingSource1;
      this.httpMessageTypeCombo.DisplayMember = "Name";
      this.httpMessageTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.httpMessageTypeCombo.FormattingEnabled = true;
      this.httpMessageTypeCombo.Location = new System.Drawing.Point(188, 97);
      this.httpMessageTypeCombo.Name = "httpMessageTypeCombo";
      this.httpMessageTypeCombo.Size = new System.Drawing.Size(121, 21);
      this.httpMessageTypeCombo.TabIndex = 2;
      this.httpMessageTypeCombo.ValueMember = "Value";
      // 
      // httpMessageTypesBindingSource1
      // 
      this.httpMessageTypesBindingSource1.DataMember = "HttpMessageTypes";
      this.httpMessageTypesBindingSource1.DataSource = this.BindingObject;
      // 
      // httpMessageTypeLabel
      // 
      this.httpMessageTypeLabel.AutoSize = true;
      this.httpMessageTypeLabel.Location = new System.Drawing.Point(21, 105);
      this.httpMessageTypeLabel.Name = "httpMessageTypeLabel";
      this.httpMessageTypeLabel.Size = new System.Drawing.Size(121, 13);
      this.httpMessageTypeLabel.TabIndex = 1;
      this.httpMessageTypeLabel.Text = "<HTTP Message Type>";
      // 
      // messageTypeTip
      // 
      this.messageTypeTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.messageTypeTip.BackColor = System.Drawing.SystemColors.Control;
      this.messageTypeTip.Location = new System.Drawing.Point(6, 19);
      this.messageTypeTip.Name = "messageTypeTip";
      this.messageTypeTip.Size = new System.Drawing.Size(692, 72);
      this.messageTypeTip.TabIndex = 0;
      this.messageTypeTip.TipText = resources.GetString("messageTypeTip.TipText");
      // 
      // httpMessageTypesBindingSource
      // 
      this.httpMessageTypesBindingSource.DataMember = "HttpMessageTypes";
      this.httpMessageTypesBindingSource.DataSource = this.BindingObject;
      // 
      // customParametersBindingSource
      // 
      this.customParametersBindingSource.DataMember = "CustomParameters";
      this.customParametersBindingSource.DataSource = this.BindingObject;
      // 
      // AdvancedHTTPMessageSettingsForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(710, 469);
      this.Controls.Add(this.mainGroupBox);
      this.Name = "AdvancedHTTPMessageSettingsForm";
      this.Text = "<Advanced HTTP Message Settings>";
      this.Controls.SetChildIndex(this.mainGroupBox, 0);
      ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
      this.mainGroupBox.ResumeLayout(false);
      this.mainGroupBox.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.customParametersBindingSource1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.httpMessageTypesBindingSource1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.httpMessageTypesBindingSource)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.customParametersBindingSource)).EndInit();
      this.ResumeLayout(false);
    }
  }

  /// <summary>
  /// One grid row. Its Name and Value property names must match the columns' DataPropertyName
  /// values, or the cells will not bind.
  /// </summary>
  public class CustomParameter
  {
    public string Name
    {
      get;
      set;
    }

    public string Value
    {
      get;
      set;
    }

    /// <summary>
    /// Turns a grid row into a query parameter for the token request, always passing true as the
    /// third argument.
    /// </summary>
    public Tool.GetOAUTHWizard.GetOAUTHWizardController.QueryParameter ToQueryParameter()
    {
      // Name and Value are passed as they are, with no trimming or empty check, so an empty cell
      // is passed through as it stands.
      return new Tool.GetOAUTHWizard.GetOAUTHWizardController.QueryParameter(Name, Value, true);
    }
  }
}
