/*
 * Lets the user name a new configuration and pick one of four sources for its web service
 * definition: a local WSDL file, a WSDL URL, a lanrinex file, or no definition at all. Each radio
 * button calls the controller only when it becomes checked. The path boxes and browse buttons take
 * their Enabled state one way from the binding object's IsLocalWsdl, IsRemoteWsdl and IsLanrinex
 * flags, and the path boxes write their text back into it. Load, browse clicks and source choices
 * are forwarded to the controller, and the form itself only adds a one-time import warning.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Ice.Serialization;
using iww.TimeSeries;
using Lanrinex;
using TIAPI.StrongTypes;
using Tool.Controls;
using Tool.Helpers;
using Tool.MultipleWebServiceConfiguration;
using Tool.NewConfiguration;
using Resources = Tool.Resources.Constants;
using HelpMapping = Tool.Resources.HelpMapping;

namespace Tool.NewConfiguration
{
    using Language = Tool.Resources.Constants._Strings;
    public class NewConfigurationForm : BaseForm
    {
        private NewConfigurationController _controller;

        public NewConfigurationForm(NewConfigurationController controller, NewConfigurationBindingObject bo)
            : base(controller)
        {
            InitializeComponent();

            _controller = controller;

            // The design-time data source is a type; this swaps in the live binding object, so the
            // bindings created in InitializeComponent read and write its properties, which is why
            // it must follow that call.
            BindingObject.DataSource = bo;

            // Text from the language resources replaces the placeholder text set in
            // InitializeComponent; both file path labels use the same resource string.
            Text = Language.NewConfigurationForm_Text;
            configurationNameLabel.Text = Language.NewConfigurationForm_NameLabel;
            mainGroupBox.Text = Language.NewConfigurationForm_MainGroupBox;
            wsdlLocal.Text = Language.NewConfigurationForm_WsdlLocal;
            wsdlLocalFilePathLabel.Text = Language.NewConfigurationForm_WsdlLocalFilePath;
            wsdlRemote.Text = Language.NewConfigurationForm_WsdlRemote;
            lanrinex.Text = Language.NewConfigurationForm_Lanrinex;
            noDefinition.Text = Language.NewConfigurationForm_NoDefinition;
            urlLabel.Text = Language.NewConfigurationForm_URL;
            browseLanrinex.Text = Language.NewConfigurationForm_Browse;
            browseWsdl.Text = Language.NewConfigurationForm_Browse;
            lanrinexLocalFilePathLabel.Text = Language.NewConfigurationForm_WsdlLocalFilePath;
            // A label longer than its place would lie over its text box; the boxes stay on top.
            foreach (Control box in new Control[] { configurationName, wsdlLocalFilePath, wsdlUrlPath, lanrinexLocalFilePath }) box.BringToFront();
        }

        /// <summary>
        /// Only the name box is locked; the source choice and paths stay editable.
        /// </summary>
        public void DisableConfigNameEdit()
        {
            configurationName.Enabled = false;
        }

        protected override void OnOkButton()
        {
            // The wait cursor is shown for the whole base OK handling, and the cursor that was set
            // before is restored once it returns.
            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            base.OnOkButton();
            Cursor = oldCursor;
        }

        private void browse_Click(object sender, EventArgs e)
        {
            _controller.BrowseWsdl();
        }

        private void browseLanrinex_Click(object sender, EventArgs e)
        {
            // The warning comes before the controller's browse, so it is seen before a file is
            // chosen.
            ShowImportWarningIfNeeded();
            _controller.BrowseLanrinex();
        }

        private void lanrinexLocalFilePath_Enter(object sender, EventArgs e)
        {
            ShowImportWarningIfNeeded();
        }

        /// <summary>
        /// Set once the import warning has been shown and never reset, so the warning appears at
        /// most once for each form instance.
        /// </summary>
        bool messageBoxWithWarningDuringLanrinexFileWasShown = false;
        private void ShowImportWarningIfNeeded()
        {
            if (!messageBoxWithWarningDuringLanrinexFileWasShown)
            {
                MessageBox.Show(Language.NewConfigurationForm_ImportWarning, Language.NewConfigurationForm_Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Unhooking the Enter handler stops later focus changes from calling in; the flag
                // still guards the browse button path, which has no handler to remove.
                lanrinexLocalFilePath.Enter -= lanrinexLocalFilePath_Enter;
                messageBoxWithWarningDuringLanrinexFileWasShown = true;
            }
        }

        private void NewConfigurationForm_Load(object sender, EventArgs e)
        {
            _controller.OnLoad();
        }

        private void wsdlLocal_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both on the button that loses the check and on the one that
            // gains it; only the gaining one notifies the controller, so each switch makes one
            // call.
            if (wsdlLocal.Checked)
            {
                _controller.OnWsdlLocalChecked();
            }
        }

        private void wsdlRemote_CheckedChanged(object sender, EventArgs e)
        {
            if (wsdlRemote.Checked)
            {
                _controller.OnWsdlRemoteChecked();
            }
        }

        private void lanrinex_CheckedChanged(object sender, EventArgs e)
        {
            if(lanrinex.Checked)
            {
                _controller.OnLanrinexLocalChecked();
            }
        }

        private void noDefinition_CheckedChanged(object sender, EventArgs e)
        {
            if(noDefinition.Checked)
            {
                _controller.OnNoDefinitionChecked();
            }
        }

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
            this.mainGroupBox = new System.Windows.Forms.GroupBox();
            this.urlLabel = new System.Windows.Forms.Label();
            this.lanrinexLocalFilePathLabel = new System.Windows.Forms.Label();
            this.lanrinexLocalFilePath = new System.Windows.Forms.TextBox();
            this.browseLanrinex = new System.Windows.Forms.Button();
            this.wsdlUrlPath = new System.Windows.Forms.TextBox();
            this.browseWsdl = new System.Windows.Forms.Button();
            this.wsdlLocalFilePath = new System.Windows.Forms.TextBox();
            this.wsdlLocalFilePathLabel = new System.Windows.Forms.Label();
            this.noDefinition = new System.Windows.Forms.RadioButton();
            this.lanrinex = new System.Windows.Forms.RadioButton();
            this.wsdlRemote = new System.Windows.Forms.RadioButton();
            this.wsdlLocal = new System.Windows.Forms.RadioButton();
            this.configurationNameLabel = new System.Windows.Forms.Label();
            this.configurationName = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.mainGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.NewConfiguration.NewConfigurationBindingObject);
            // 
            // mainGroupBox
            // 
            this.mainGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.mainGroupBox.Controls.Add(this.urlLabel);
            this.mainGroupBox.Controls.Add(this.lanrinexLocalFilePathLabel);
            this.mainGroupBox.Controls.Add(this.lanrinexLocalFilePath);
            this.mainGroupBox.Controls.Add(this.browseLanrinex);
            this.mainGroupBox.Controls.Add(this.wsdlUrlPath);
            this.mainGroupBox.Controls.Add(this.browseWsdl);
            this.mainGroupBox.Controls.Add(this.wsdlLocalFilePath);
            this.mainGroupBox.Controls.Add(this.wsdlLocalFilePathLabel);
            this.mainGroupBox.Controls.Add(this.noDefinition);
            this.mainGroupBox.Controls.Add(this.lanrinex);
            this.mainGroupBox.Controls.Add(this.wsdlRemote);
            this.mainGroupBox.Controls.Add(this.wsdlLocal);
            this.mainGroupBox.Location = new System.Drawing.Point(12, 68);
            this.mainGroupBox.Name = "mainGroupBox";
            this.mainGroupBox.Size = new System.Drawing.Size(596, 297);
            this.mainGroupBox.TabIndex = 7;
            this.mainGroupBox.TabStop = false;
            this.mainGroupBox.Text = "<Describe the Web Service>";
            // 
            // urlLabel
            // 
            this.urlLabel.AutoSize = true;
            this.urlLabel.Location = new System.Drawing.Point(57, 110);
            this.urlLabel.Name = "urlLabel";
            this.urlLabel.Size = new System.Drawing.Size(44, 13);
            this.urlLabel.TabIndex = 12;
            this.urlLabel.Text = "<URL:>";
            // 
            // lanrinexLocalFilePathLabel
            // 
            this.lanrinexLocalFilePathLabel.AutoSize = true;
            this.lanrinexLocalFilePathLabel.Location = new System.Drawing.Point(57, 163);
            this.lanrinexLocalFilePathLabel.Name = "lanrinexLocalFilePathLabel";
            this.lanrinexLocalFilePathLabel.Size = new System.Drawing.Size(62, 13);
            this.lanrinexLocalFilePathLabel.TabIndex = 11;
            this.lanrinexLocalFilePathLabel.Text = "<File path:>";
            // 
            // lanrinexLocalFilePath
            // 
            this.lanrinexLocalFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.lanrinexLocalFilePath.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "LanrinexFilePath", true));
            this.lanrinexLocalFilePath.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "IsLanrinex", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lanrinexLocalFilePath.Location = new System.Drawing.Point(125, 160);
            this.lanrinexLocalFilePath.MaxLength = 260;
            this.lanrinexLocalFilePath.Name = "lanrinexLocalFilePath";
            this.lanrinexLocalFilePath.Size = new System.Drawing.Size(275, 20);
            this.lanrinexLocalFilePath.TabIndex = 10;
            this.lanrinexLocalFilePath.Enter += new System.EventHandler(this.lanrinexLocalFilePath_Enter);
            // 
            // browseLanrinex
            // 
            this.browseLanrinex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseLanrinex.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "IsLanrinex", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.browseLanrinex.Location = new System.Drawing.Point(406, 158);
            this.browseLanrinex.Name = "browseLanrinex";
            this.browseLanrinex.Size = new System.Drawing.Size(75, 23);
            this.browseLanrinex.TabIndex = 11;
            this.browseLanrinex.Text = "<Browse>";
            this.browseLanrinex.UseVisualStyleBackColor = true;
            this.browseLanrinex.Click += new System.EventHandler(this.browseLanrinex_Click);
            // 
            // wsdlUrlPath
            // 
            this.wsdlUrlPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.wsdlUrlPath.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "WsdlUrl", true));
            this.wsdlUrlPath.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "IsRemoteWsdl", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.wsdlUrlPath.Location = new System.Drawing.Point(125, 107);
            this.wsdlUrlPath.MaxLength = 16384;
            this.wsdlUrlPath.Name = "wsdlUrlPath";
            this.wsdlUrlPath.Size = new System.Drawing.Size(275, 20);
            this.wsdlUrlPath.TabIndex = 7;
            // 
            // browseWsdl
            // 
            this.browseWsdl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseWsdl.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "IsLocalWsdl", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.browseWsdl.Location = new System.Drawing.Point(406, 52);
            this.browseWsdl.Name = "browseWsdl";
            this.browseWsdl.Size = new System.Drawing.Size(75, 23);
            this.browseWsdl.TabIndex = 6;
            this.browseWsdl.Text = "<Browse>";
            this.browseWsdl.UseVisualStyleBackColor = true;
            this.browseWsdl.Click += new System.EventHandler(this.browse_Click);
            // 
            // wsdlLocalFilePath
            // 
            this.wsdlLocalFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.wsdlLocalFilePath.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "WsdlFilePath", true));
            this.wsdlLocalFilePath.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "IsLocalWsdl", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.wsdlLocalFilePath.Location = new System.Drawing.Point(125, 54);
            this.wsdlLocalFilePath.MaxLength = 260;
            this.wsdlLocalFilePath.Name = "wsdlLocalFilePath";
            this.wsdlLocalFilePath.Size = new System.Drawing.Size(275, 20);
            this.wsdlLocalFilePath.TabIndex = 5;
            // 
            // wsdlLocalFilePathLabel
            // 
            this.wsdlLocalFilePathLabel.AutoSize = true;
            this.wsdlLocalFilePathLabel.Location = new System.Drawing.Point(57, 57);
            this.wsdlLocalFilePathLabel.Name = "wsdlLocalFilePathLabel";
            this.wsdlLocalFilePathLabel.Size = new System.Drawing.Size(62, 13);
            this.wsdlLocalFilePathLabel.TabIndex = 4;
            this.wsdlLocalFilePathLabel.Text = "<File path:>";
            // 
            // noDefinition
            // 
            this.noDefinition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.noDefinition.AutoEllipsis = true;
            this.noDefinition.Location = new System.Drawing.Point(23, 196);
            this.noDefinition.Name = "noDefinition";
            this.noDefinition.Size = new System.Drawing.Size(560, 17);
            this.noDefinition.TabIndex = 3;
            this.noDefinition.Text = "<I do not have a definition file, but the web service is based on HTTP and I can" +
        " describe the operations.>";
            this.noDefinition.UseVisualStyleBackColor = true;
            this.noDefinition.CheckedChanged += new System.EventHandler(this.noDefinition_CheckedChanged);
            // 
            // lanrinex
            // 
            this.lanrinex.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.lanrinex.AutoEllipsis = true;
            this.lanrinex.Location = new System.Drawing.Point(23, 140);
            this.lanrinex.Name = "lanrinex";
            this.lanrinex.Size = new System.Drawing.Size(560, 17);
            this.lanrinex.TabIndex = 2;
            this.lanrinex.Text = "<I have a Task Centre Web Service Connection (lanrinex) file.>";
            this.lanrinex.UseVisualStyleBackColor = true;
            this.lanrinex.CheckedChanged += new System.EventHandler(this.lanrinex_CheckedChanged);
            // 
            // wsdlRemote
            // 
            this.wsdlRemote.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.wsdlRemote.AutoEllipsis = true;
            this.wsdlRemote.Location = new System.Drawing.Point(23, 87);
            this.wsdlRemote.Name = "wsdlRemote";
            this.wsdlRemote.Size = new System.Drawing.Size(560, 17);
            this.wsdlRemote.TabIndex = 1;
            this.wsdlRemote.Text = "<The Web Service publishes a WSDL definition and I know the URL.>";
            this.wsdlRemote.UseVisualStyleBackColor = true;
            this.wsdlRemote.CheckedChanged += new System.EventHandler(this.wsdlRemote_CheckedChanged);
            // 
            // wsdlLocal
            // 
            this.wsdlLocal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.wsdlLocal.AutoEllipsis = true;
            this.wsdlLocal.Checked = true;
            this.wsdlLocal.Location = new System.Drawing.Point(23, 34);
            this.wsdlLocal.Name = "wsdlLocal";
            this.wsdlLocal.Size = new System.Drawing.Size(560, 17);
            this.wsdlLocal.TabIndex = 0;
            this.wsdlLocal.TabStop = true;
            this.wsdlLocal.Text = "<I have a WSDL (Web Services Definition Language) file which describes the web se" +
        "rvice>";
            this.wsdlLocal.UseVisualStyleBackColor = true;
            this.wsdlLocal.CheckedChanged += new System.EventHandler(this.wsdlLocal_CheckedChanged);
            // 
            // configurationNameLabel
            // 
            this.configurationNameLabel.AutoSize = true;
            this.configurationNameLabel.Location = new System.Drawing.Point(32, 30);
            this.configurationNameLabel.Name = "configurationNameLabel";
            this.configurationNameLabel.Size = new System.Drawing.Size(115, 13);
            this.configurationNameLabel.TabIndex = 8;
            this.configurationNameLabel.Text = "<Configuration Name:>";
            // 
            // configurationName
            // 
            this.configurationName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.configurationName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Name", true));
            this.configurationName.Location = new System.Drawing.Point(153, 28);
            this.configurationName.Name = "configurationName";
            this.configurationName.Size = new System.Drawing.Size(290, 20);
            this.configurationName.TabIndex = 6;
            // 
            // NewConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(617, 412);
            this.Controls.Add(this.configurationNameLabel);
            this.Controls.Add(this.configurationName);
            this.Controls.Add(this.mainGroupBox);
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "NewConfigurationForm";
            this.Text = "<New Configuration>";
            this.Load += new System.EventHandler(this.NewConfigurationForm_Load);
            this.Controls.SetChildIndex(this.mainGroupBox, 0);
            this.Controls.SetChildIndex(this.configurationName, 0);
            this.Controls.SetChildIndex(this.configurationNameLabel, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.mainGroupBox.ResumeLayout(false);
            this.mainGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox mainGroupBox;
        private System.Windows.Forms.Label configurationNameLabel;
        private System.Windows.Forms.TextBox configurationName;
        private System.Windows.Forms.Button browseWsdl;
        private System.Windows.Forms.Label wsdlLocalFilePathLabel;
        private System.Windows.Forms.RadioButton noDefinition;
        private System.Windows.Forms.RadioButton lanrinex;
        private System.Windows.Forms.RadioButton wsdlRemote;
        private System.Windows.Forms.RadioButton wsdlLocal;
        /// <summary>
        /// The three path boxes are internal, unlike the other controls, so other code in the same
        /// assembly can reach them directly.
        /// </summary>
        internal System.Windows.Forms.TextBox wsdlLocalFilePath;
        internal System.Windows.Forms.TextBox lanrinexLocalFilePath;
        private System.Windows.Forms.Button browseLanrinex;
        internal System.Windows.Forms.TextBox wsdlUrlPath;
        private System.Windows.Forms.Label urlLabel;
        private System.Windows.Forms.Label lanrinexLocalFilePathLabel;
    }
}
