using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using talridor.OperationDesigner;
using talridor.TipControl;
using Language=Tool.Language;
using Tool.Controls;

namespace Tool.MultipleWebServiceConfiguration
{
	public class MultipleWebServiceConfigurationForm : BaseForm
	{
		private MultipleWebServiceConfigurationBindingObject _bo;
        private MultipleWebServiceConfigurationController _controller;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabPage generalTab;

        private System.Windows.Forms.TabPage webServices;

        private System.Windows.Forms.TabPage constants;

        private talridor.TipControl.TipControl tip1;

        private System.Windows.Forms.GroupBox webServicesGroup;

        private System.Windows.Forms.Button add;

        private System.Windows.Forms.ListBox webServicesList;

        private NameDescription nameWithDescription;

        private Constants constants1;

        public System.Windows.Forms.Button remove;

        public System.Windows.Forms.Button edit;

        public System.Windows.Forms.TabControl tabs;

        public MultipleWebServiceConfigurationForm(MultipleWebServiceConfigurationController controller, 
            MultipleWebServiceConfigurationBindingObject bo)	: base(controller)
		{
			InitializeComponent();

            Text = Language.Text(LanguageConstants.MultipleWebServiceConfiguration);
            webServicesGroup.Text = Language.Text(LanguageConstants.WebServices);
            add.Text = Language.Text(LanguageConstants.Add);
            remove.Text = Language.Text(LanguageConstants.Remove);
            edit.Text = Language.Text(LanguageConstants.Edit);
            tip1.TipText = Language.Text(LanguageConstants.MultipleWebServiceConfigurationTip);
            constants.Text = Language.Text(LanguageConstants.Constants);
            webServices.Text = Language.Text(LanguageConstants.WebServices);
            generalTab.Text = Language.Text(LanguageConstants.GeneralWithAngles);

            _controller = controller;
            _bo = bo;
            nameWithDescription.SetBinding(bo);
		}

        public int SelectedIndex
        {
            get
            {
                return webServicesList.SelectedIndex;
            }
        }

        public override void RefreshUI()
        {
            base.RefreshUI();
            nameWithDescription.RefreshUI();

            webServicesList.Items.Clear();
            foreach (Lanrinex.WebService ws in _bo.WebServices)
            {
                webServicesList.Items.Add(ws.Name);
            }
        }

        private void add_Click(object sender, System.EventArgs e)
        {
            _controller.OnAdd();
        }

        private void edit_Click(object sender, System.EventArgs e)
        {
            _controller.OnEdit();
        }

        private void remove_Click(object sender, System.EventArgs e)
        {
            _controller.OnRemove();
        }

        private void MultipleWebServiceConfigurationForm_Load(object sender, System.EventArgs e)
        {
            _controller.OnLoad();
        }

        private void webServicesList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _controller.SelectedWebServiceChanged();
        }

        private void webServicesList_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            _controller.OnEdit();
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.tabs = new System.Windows.Forms.TabControl();
            this.generalTab = new System.Windows.Forms.TabPage();
            this.nameWithDescription = new Tool.Controls.NameDescription();
            this.tip1 = new talridor.TipControl.TipControl();
            this.webServices = new System.Windows.Forms.TabPage();
            this.webServicesGroup = new System.Windows.Forms.GroupBox();
            this.remove = new System.Windows.Forms.Button();
            this.edit = new System.Windows.Forms.Button();
            this.add = new System.Windows.Forms.Button();
            this.webServicesList = new System.Windows.Forms.ListBox();
            this.constants = new System.Windows.Forms.TabPage();
            this.constants1 = new Tool.Controls.Constants();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.tabs.SuspendLayout();
            this.generalTab.SuspendLayout();
            this.webServices.SuspendLayout();
            this.webServicesGroup.SuspendLayout();
            this.constants.SuspendLayout();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.MultipleWebServiceConfiguration.MultipleWebServiceConfigurationBindingObject);
            // 
            // tabs
            // 
            this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.tabs.Controls.Add(this.generalTab);
            this.tabs.Controls.Add(this.webServices);
            this.tabs.Controls.Add(this.constants);
            this.tabs.Location = new System.Drawing.Point(12, 12);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(660, 409);
            this.tabs.TabIndex = 7;
            // 
            // generalTab
            // 
            this.generalTab.BackColor = System.Drawing.SystemColors.Control;
            this.generalTab.Controls.Add(this.nameWithDescription);
            this.generalTab.Controls.Add(this.tip1);
            this.generalTab.Location = new System.Drawing.Point(4, 22);
            this.generalTab.Name = "generalTab";
            this.generalTab.Padding = new System.Windows.Forms.Padding(3);
            this.generalTab.Size = new System.Drawing.Size(652, 383);
            this.generalTab.TabIndex = 0;
            this.generalTab.Text = "<General>";
            // 
            // nameWithDescription
            // 
            this.nameWithDescription.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right;
            this.nameWithDescription.Location = new System.Drawing.Point(18, 6);
            this.nameWithDescription.Name = "nameWithDescription";
            this.nameWithDescription.Size = new System.Drawing.Size(617, 298);
            this.nameWithDescription.TabIndex = 5;
            // 
            // tip1
            // 
            this.tip1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tip1.BackColor = System.Drawing.SystemColors.Control;
            this.tip1.Location = new System.Drawing.Point(18, 310);
            this.tip1.Name = "tip1";
            this.tip1.Size = new System.Drawing.Size(617, 53);
            this.tip1.TabIndex = 4;
            this.tip1.TipText = "<Multiple web services can be combined into one web service configuration  allowi" +
                "ng the operations from the web services to be combined into an operation.>";
            // 
            // webServices
            // 
            this.webServices.BackColor = System.Drawing.SystemColors.Control;
            this.webServices.Controls.Add(this.webServicesGroup);
            this.webServices.Location = new System.Drawing.Point(4, 22);
            this.webServices.Name = "webServices";
            this.webServices.Padding = new System.Windows.Forms.Padding(3);
            this.webServices.Size = new System.Drawing.Size(652, 383);
            this.webServices.TabIndex = 1;
            this.webServices.Text = "<Web Services>";
            // 
            // webServicesGroup
            // 
            this.webServicesGroup.Controls.Add(this.remove);
            this.webServicesGroup.Controls.Add(this.edit);
            this.webServicesGroup.Controls.Add(this.add);
            this.webServicesGroup.Controls.Add(this.webServicesList);
            this.webServicesGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webServicesGroup.Location = new System.Drawing.Point(3, 3);
            this.webServicesGroup.Name = "webServicesGroup";
            this.webServicesGroup.Size = new System.Drawing.Size(646, 377);
            this.webServicesGroup.TabIndex = 0;
            this.webServicesGroup.TabStop = false;
            this.webServicesGroup.Text = "<Web Services:>";
            // 
            // remove
            // 
            this.remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.remove.Location = new System.Drawing.Point(552, 348);
            this.remove.Name = "remove";
            this.remove.Size = new System.Drawing.Size(88, 23);
            this.remove.TabIndex = 3;
            this.remove.Text = "<Remove>";
            this.remove.UseVisualStyleBackColor = true;
            this.remove.Click += new System.EventHandler(this.remove_Click);
            // 
            // edit
            // 
            this.edit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.edit.Location = new System.Drawing.Point(458, 348);
            this.edit.Name = "edit";
            this.edit.Size = new System.Drawing.Size(88, 23);
            this.edit.TabIndex = 2;
            this.edit.Text = "<Edit>";
            this.edit.UseVisualStyleBackColor = true;
            this.edit.Click += new System.EventHandler(this.edit_Click);
            // 
            // add
            // 
            this.add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.add.Location = new System.Drawing.Point(364, 348);
            this.add.Name = "add";
            this.add.Size = new System.Drawing.Size(88, 23);
            this.add.TabIndex = 1;
            this.add.Text = "<Add>";
            this.add.UseVisualStyleBackColor = true;
            this.add.Click += new System.EventHandler(this.add_Click);
            // 
            // webServicesList
            // 
            this.webServicesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webServicesList.FormattingEnabled = true;
            this.webServicesList.Location = new System.Drawing.Point(3, 19);
            this.webServicesList.Name = "webServicesList";
            this.webServicesList.Size = new System.Drawing.Size(637, 303);
            this.webServicesList.TabIndex = 0;
            this.webServicesList.SelectedIndexChanged += new System.EventHandler(this.webServicesList_SelectedIndexChanged);
            this.webServicesList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.webServicesList_MouseDoubleClick);
            // 
            // constants
            // 
            this.constants.BackColor = System.Drawing.SystemColors.Control;
            this.constants.Controls.Add(this.constants1);
            this.constants.Location = new System.Drawing.Point(4, 22);
            this.constants.Name = "constants";
            this.constants.Padding = new System.Windows.Forms.Padding(3);
            this.constants.Size = new System.Drawing.Size(652, 383);
            this.constants.TabIndex = 2;
            this.constants.Text = "<Constants>";
            // 
            // constants1
            // 
            this.constants1.ConstantsDataSource = typeof(Lanrinex.ExportParameter);
            this.constants1.ConstantsSelectedIndex = 0;
            this.constants1.DataBindings.Add(new System.Windows.Forms.Binding("ConstantsDataSource", this.BindingObject, "Constants", true));
            this.constants1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.constants1.Location = new System.Drawing.Point(3, 3);
            this.constants1.Name = "constants1";
            this.constants1.Size = new System.Drawing.Size(646, 377);
            this.constants1.TabIndex = 0;
            // 
            // MultipleWebServiceConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Buttons = Tool.BaseForm.ButtonsMode.OkCancelApply;
            this.ClientSize = new System.Drawing.Size(684, 462);
            this.Controls.Add(this.tabs);
            this.Name = "MultipleWebServiceConfigurationForm";
            this.Text = "<Multiple WebService Configuration>";
            this.Load += new System.EventHandler(this.MultipleWebServiceConfigurationForm_Load);
            this.Controls.SetChildIndex(this.tabs, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.tabs.ResumeLayout(false);
            this.generalTab.ResumeLayout(false);
            this.webServices.ResumeLayout(false);
            this.webServicesGroup.ResumeLayout(false);
            this.constants.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
