using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Tool.AdvancedHTTPMessage
{
	public partial class AdvancedHTTPMessageForm
	{
		#region Fields

		private System.ComponentModel.IContainer components;
		private TabPage inputHeadersTab;
		private TabPage messageBodyTab;
		private TabPage messageTypeTab;
		private TabPage outputHeadersTab;
		private System.Windows.Forms.DataGridView inputHeaderGrid;
		private BindingSource inputHeaderBindingSource;
		private talridor.TipControl.TipControl inputHeadersTip;
		private GroupBox messageBodyGroup;
		private TextBox messageBody;
		private talridor.TipControl.TipControl messageBodyTip;
		private CheckBox writeCustomMessage;
		private GroupBox messageTypeGroup;
		private TextBox messageTypeValue;
		private Label messageTypeLabel;
		private talridor.TipControl.TipControl messageTypeTip;
		private CheckBox sendCustomHttpMessageType;
		private DataGridView outputHeadersGrid;
		private talridor.TipControl.TipControl outputHeadersTip;
		private CheckBox outputMakeResonseHeadersAvailable;
		private BindingSource outputParameterWrapperBindingSource;
		private System.Windows.Forms.DataGridViewTextBoxColumn inputHeaderNameColumn;
		private System.Windows.Forms.DataGridViewCheckBoxColumn inputHeaderAllowMappingColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn inputHeaderColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn headerNameColumn;
		public TabControl tabs;
		#endregion

		#region Tabs
		private TabPage batchSettingsTab;
		private TextBox batchUrl;
		private System.Windows.Forms.Label batchUrlLabel;
		private talridor.TipControl.TipControl batchProcessingTip;
		private System.Windows.Forms.CheckBox supportBatchCheck;
		#endregion

		/// <summary>
		/// Dispose of any disposable objects.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components=new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedHTTPMessageForm));
			this.tabs=new System.Windows.Forms.TabControl();
			this.inputHeadersTab=new System.Windows.Forms.TabPage();
			this.inputHeaderGrid=new System.Windows.Forms.DataGridView();
			this.inputHeaderNameColumn=new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.inputHeaderAllowMappingColumn=new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.inputHeaderColumn=new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.inputHeaderBindingSource=new System.Windows.Forms.BindingSource(this.components);
			this.inputHeadersTip=new talridor.TipControl.TipControl();
			this.messageBodyTab=new System.Windows.Forms.TabPage();
			this.messageBodyGroup=new System.Windows.Forms.GroupBox();
			this.messageBody=new System.Windows.Forms.TextBox();
			this.writeCustomMessage=new System.Windows.Forms.CheckBox();
			this.messageBodyTip=new talridor.TipControl.TipControl();
			this.messageTypeTab=new System.Windows.Forms.TabPage();
			this.messageTypeGroup=new System.Windows.Forms.GroupBox();
			this.messageTypeValue=new System.Windows.Forms.TextBox();
			this.messageTypeLabel=new System.Windows.Forms.Label();
			this.sendCustomHttpMessageType=new System.Windows.Forms.CheckBox();
			this.messageTypeTip=new talridor.TipControl.TipControl();
			this.outputHeadersTab=new System.Windows.Forms.TabPage();
			this.outputHeadersGrid=new System.Windows.Forms.DataGridView();
			this.headerNameColumn=new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.outputParameterWrapperBindingSource=new System.Windows.Forms.BindingSource(this.components);
			this.outputHeadersTip=new talridor.TipControl.TipControl();
			this.outputMakeResonseHeadersAvailable=new System.Windows.Forms.CheckBox();
			this.batchSettingsTab=new System.Windows.Forms.TabPage();
			this.batchUrl=new System.Windows.Forms.TextBox();
			this.batchUrlLabel=new System.Windows.Forms.Label();
			this.batchProcessingTip=new talridor.TipControl.TipControl();
			this.supportBatchCheck=new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
			this.tabs.SuspendLayout();
			this.inputHeadersTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.inputHeaderGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.inputHeaderBindingSource)).BeginInit();
			this.messageBodyTab.SuspendLayout();
			this.messageBodyGroup.SuspendLayout();
			this.messageTypeTab.SuspendLayout();
			this.messageTypeGroup.SuspendLayout();
			this.outputHeadersTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.outputHeadersGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.outputParameterWrapperBindingSource)).BeginInit();
			this.batchSettingsTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// BindingObject
			// 
			this.BindingObject.DataSource=typeof(Tool.AdvancedHTTPMessage.AdvancedHTTPMessageBindingObject);
			// 
			// tabs
			// 
			this.tabs.Controls.Add(this.inputHeadersTab);
			this.tabs.Controls.Add(this.messageBodyTab);
			this.tabs.Controls.Add(this.messageTypeTab);
			this.tabs.Controls.Add(this.outputHeadersTab);
			this.tabs.Controls.Add(this.batchSettingsTab);
			this.tabs.Dock=System.Windows.Forms.DockStyle.Fill;
			this.tabs.Location=new System.Drawing.Point(0, 0);
			this.tabs.Name="tabs";
			this.tabs.SelectedIndex=0;
			this.tabs.Size=new System.Drawing.Size(616, 384);
			this.tabs.TabIndex=9;
			// 
			// inputHeadersTab
			// 
			this.inputHeadersTab.BackColor=System.Drawing.SystemColors.Control;
			this.inputHeadersTab.Controls.Add(this.inputHeaderGrid);
			this.inputHeadersTab.Controls.Add(this.inputHeadersTip);
			this.inputHeadersTab.Location=new System.Drawing.Point(4, 22);
			this.inputHeadersTab.Name="inputHeadersTab";
			this.inputHeadersTab.Padding=new System.Windows.Forms.Padding(3);
			this.inputHeadersTab.Size=new System.Drawing.Size(608, 358);
			this.inputHeadersTab.TabIndex=0;
			this.inputHeadersTab.Text="<Request Headers - Input>";
			// 
			// inputHeaderGrid
			// 
			this.inputHeaderGrid.AutoGenerateColumns=false;
			this.inputHeaderGrid.ColumnHeadersHeightSizeMode=System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.inputHeaderGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.inputHeaderNameColumn,
            this.inputHeaderAllowMappingColumn,
            this.inputHeaderColumn});
			this.inputHeaderGrid.DataSource=this.inputHeaderBindingSource;
			this.inputHeaderGrid.Dock=System.Windows.Forms.DockStyle.Fill;
			this.inputHeaderGrid.Location=new System.Drawing.Point(3, 100);
			this.inputHeaderGrid.MultiSelect=false;
			this.inputHeaderGrid.Name="inputHeaderGrid";
			this.inputHeaderGrid.Size=new System.Drawing.Size(602, 255);
			this.inputHeaderGrid.TabIndex=1;
			// 
			// inputHeaderNameColumn
			// 
			this.inputHeaderNameColumn.AutoSizeMode=System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.inputHeaderNameColumn.DataPropertyName="Name";
			this.inputHeaderNameColumn.HeaderText="<Header Name>";
			this.inputHeaderNameColumn.Name="inputHeaderNameColumn";
			// 
			// inputHeaderAllowMappingColumn
			// 
			this.inputHeaderAllowMappingColumn.AutoSizeMode=System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.inputHeaderAllowMappingColumn.DataPropertyName="AllowMapping";
			this.inputHeaderAllowMappingColumn.HeaderText="<Allow Mapping>";
			this.inputHeaderAllowMappingColumn.Name="inputHeaderAllowMappingColumn";
			this.inputHeaderAllowMappingColumn.Width=85;
			// 
			// inputHeaderColumn
			// 
			this.inputHeaderColumn.AutoSizeMode=System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.inputHeaderColumn.DataPropertyName="Value";
			this.inputHeaderColumn.HeaderText="<Header Value>";
			this.inputHeaderColumn.Name="inputHeaderColumn";
			// 
			// inputHeaderBindingSource
			// 
			this.inputHeaderBindingSource.AllowNew=true;
			this.inputHeaderBindingSource.DataSource=typeof(Lanrinex.Header);
			this.inputHeaderBindingSource.AddingNew+=new System.ComponentModel.AddingNewEventHandler(this.inputHeaderBindingSource_AddingNew);
			// 
			// inputHeadersTip
			// 
			this.inputHeadersTip.BackColor=System.Drawing.SystemColors.Control;
			this.inputHeadersTip.Dock=System.Windows.Forms.DockStyle.Top;
			this.inputHeadersTip.Location=new System.Drawing.Point(3, 3);
			this.inputHeadersTip.Name="inputHeadersTip";
			this.inputHeadersTip.Size=new System.Drawing.Size(602, 97);
			this.inputHeadersTip.TabIndex=0;
			this.inputHeadersTip.TipText=resources.GetString("inputHeadersTip.TipText");
			// 
			// messageBodyTab
			// 
			this.messageBodyTab.BackColor=System.Drawing.SystemColors.Control;
			this.messageBodyTab.Controls.Add(this.messageBodyGroup);
			this.messageBodyTab.Controls.Add(this.writeCustomMessage);
			this.messageBodyTab.Controls.Add(this.messageBodyTip);
			this.messageBodyTab.Location=new System.Drawing.Point(4, 22);
			this.messageBodyTab.Name="messageBodyTab";
			this.messageBodyTab.Padding=new System.Windows.Forms.Padding(3);
			this.messageBodyTab.Size=new System.Drawing.Size(608, 358);
			this.messageBodyTab.TabIndex=1;
			this.messageBodyTab.Text="<Message Body>";
			// 
			// messageBodyGroup
			// 
			this.messageBodyGroup.Anchor=((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.messageBodyGroup.Controls.Add(this.messageBody);
			this.messageBodyGroup.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "WriteCustomMessageBody", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.messageBodyGroup.Location=new System.Drawing.Point(8, 98);
			this.messageBodyGroup.Name="messageBodyGroup";
			this.messageBodyGroup.Size=new System.Drawing.Size(592, 245);
			this.messageBodyGroup.TabIndex=2;
			this.messageBodyGroup.TabStop=false;
			this.messageBodyGroup.Text="<Message Body:>";
			// 
			// messageBody
			// 
			this.messageBody.AcceptsReturn=true;
			this.messageBody.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "MessageBody", true));
			this.messageBody.Dock=System.Windows.Forms.DockStyle.Fill;
			this.messageBody.Location=new System.Drawing.Point(3, 16);
			this.messageBody.MaxLength=16384;
			this.messageBody.Multiline=true;
			this.messageBody.Name="messageBody";
			this.messageBody.ScrollBars=System.Windows.Forms.ScrollBars.Both;
			this.messageBody.Size=new System.Drawing.Size(586, 226);
			this.messageBody.TabIndex=0;
			// 
			// writeCustomMessage
			// 
			this.writeCustomMessage.AutoSize=true;
			this.writeCustomMessage.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "WriteCustomMessageBody", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.writeCustomMessage.Location=new System.Drawing.Point(11, 15);
			this.writeCustomMessage.Name="writeCustomMessage";
			this.writeCustomMessage.Size=new System.Drawing.Size(174, 17);
			this.writeCustomMessage.TabIndex=0;
			this.writeCustomMessage.Text="<Write Custom Message Body>";
			this.writeCustomMessage.UseVisualStyleBackColor=true;
			// 
			// messageBodyTip
			// 
			this.messageBodyTip.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.messageBodyTip.BackColor=System.Drawing.SystemColors.Control;
			this.messageBodyTip.Location=new System.Drawing.Point(6, 38);
			this.messageBodyTip.Name="messageBodyTip";
			this.messageBodyTip.Size=new System.Drawing.Size(591, 54);
			this.messageBodyTip.TabIndex=1;
			this.messageBodyTip.TipText="<VB Script can be used to customise the message body together with operation input" +
				" parameters and connection constants. Any VB Script must be enclosed in { } bracke" +
				"ts.>";
			// 
			// messageTypeTab
			// 
			this.messageTypeTab.BackColor=System.Drawing.SystemColors.Control;
			this.messageTypeTab.Controls.Add(this.messageTypeGroup);
			this.messageTypeTab.Controls.Add(this.sendCustomHttpMessageType);
			this.messageTypeTab.Controls.Add(this.messageTypeTip);
			this.messageTypeTab.Location=new System.Drawing.Point(4, 22);
			this.messageTypeTab.Name="messageTypeTab";
			this.messageTypeTab.Padding=new System.Windows.Forms.Padding(3);
			this.messageTypeTab.Size=new System.Drawing.Size(608, 358);
			this.messageTypeTab.TabIndex=2;
			this.messageTypeTab.Text="<Message Type>";
			// 
			// messageTypeGroup
			// 
			this.messageTypeGroup.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.messageTypeGroup.Controls.Add(this.messageTypeValue);
			this.messageTypeGroup.Controls.Add(this.messageTypeLabel);
			this.messageTypeGroup.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "SendCustomHttpMessageType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.messageTypeGroup.Location=new System.Drawing.Point(7, 82);
			this.messageTypeGroup.Name="messageTypeGroup";
			this.messageTypeGroup.Size=new System.Drawing.Size(592, 75);
			this.messageTypeGroup.TabIndex=2;
			this.messageTypeGroup.TabStop=false;
			this.messageTypeGroup.Text="<Message Type:>";
			// 
			// messageTypeValue
			// 
			this.messageTypeValue.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "MessageType", true));
			this.messageTypeValue.Location=new System.Drawing.Point(151, 28);
			this.messageTypeValue.Name="messageTypeValue";
			this.messageTypeValue.Size=new System.Drawing.Size(396, 20);
			this.messageTypeValue.TabIndex=1;
			// 
			// messageTypeLabel
			// 
			this.messageTypeLabel.AutoSize=true;
			this.messageTypeLabel.Location=new System.Drawing.Point(24, 31);
			this.messageTypeLabel.Name="messageTypeLabel";
			this.messageTypeLabel.Size=new System.Drawing.Size(89, 13);
			this.messageTypeLabel.TabIndex=0;
			this.messageTypeLabel.Text="<Message Type>";
			// 
			// sendCustomHttpMessageType
			// 
			this.sendCustomHttpMessageType.AutoSize=true;
			this.sendCustomHttpMessageType.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "SendCustomHttpMessageType", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.sendCustomHttpMessageType.Location=new System.Drawing.Point(9, 6);
			this.sendCustomHttpMessageType.Name="sendCustomHttpMessageType";
			this.sendCustomHttpMessageType.Size=new System.Drawing.Size(206, 17);
			this.sendCustomHttpMessageType.TabIndex=0;
			this.sendCustomHttpMessageType.Text="<Send Custom HTTP Message Type>";
			this.sendCustomHttpMessageType.UseVisualStyleBackColor=true;
			// 
			// messageTypeTip
			// 
			this.messageTypeTip.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.messageTypeTip.BackColor=System.Drawing.SystemColors.Control;
			this.messageTypeTip.Location=new System.Drawing.Point(7, 29);
			this.messageTypeTip.Name="messageTypeTip";
			this.messageTypeTip.Size=new System.Drawing.Size(594, 47);
			this.messageTypeTip.TabIndex=1;
			this.messageTypeTip.TipText="<HTTP messages can be sent with a type other than GET, POST, PUT or DELETE.>";
			// 
			// outputHeadersTab
			// 
			this.outputHeadersTab.BackColor=System.Drawing.SystemColors.Control;
			this.outputHeadersTab.Controls.Add(this.outputHeadersGrid);
			this.outputHeadersTab.Controls.Add(this.outputHeadersTip);
			this.outputHeadersTab.Controls.Add(this.outputMakeResonseHeadersAvailable);
			this.outputHeadersTab.Location=new System.Drawing.Point(4, 22);
			this.outputHeadersTab.Name="outputHeadersTab";
			this.outputHeadersTab.Padding=new System.Windows.Forms.Padding(3);
			this.outputHeadersTab.Size=new System.Drawing.Size(608, 358);
			this.outputHeadersTab.TabIndex=3;
			this.outputHeadersTab.Text="<Response Headers - Output>";
			// 
			// outputHeadersGrid
			// 
			this.outputHeadersGrid.Anchor=((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.outputHeadersGrid.AutoGenerateColumns=false;
			this.outputHeadersGrid.ColumnHeadersHeightSizeMode=System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.outputHeadersGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.headerNameColumn});
			this.outputHeadersGrid.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "MakeResponseHeadersAvailable", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			this.outputHeadersGrid.DataSource=this.outputParameterWrapperBindingSource;
			this.outputHeadersGrid.Location=new System.Drawing.Point(8, 101);
			this.outputHeadersGrid.MultiSelect=false;
			this.outputHeadersGrid.Name="outputHeadersGrid";
			this.outputHeadersGrid.Size=new System.Drawing.Size(592, 211);
			this.outputHeadersGrid.TabIndex=2;
			this.outputHeadersGrid.Validated+=new System.EventHandler(this.outputHeadersGrid_Validated);
			// 
			// headerNameColumn
			// 
			this.headerNameColumn.AutoSizeMode=System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.headerNameColumn.DataPropertyName="Value";
			this.headerNameColumn.HeaderText="<Header Name>";
			this.headerNameColumn.Name="headerNameColumn";
			// 
			// outputParameterWrapperBindingSource
			// 
			this.outputParameterWrapperBindingSource.DataSource=typeof(Tool.Helpers.StringWrapper);
			// 
			// outputHeadersTip
			// 
			this.outputHeadersTip.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.outputHeadersTip.BackColor=System.Drawing.SystemColors.Control;
			this.outputHeadersTip.Location=new System.Drawing.Point(8, 29);
			this.outputHeadersTip.Name="outputHeadersTip";
			this.outputHeadersTip.Size=new System.Drawing.Size(592, 66);
			this.outputHeadersTip.TabIndex=1;
			this.outputHeadersTip.TipText="<The response headers can be made available to subsequent task steps. If required" +
				", name of the response headers below that are to be made available>";
			// 
			// outputMakeResonseHeadersAvailable
			// 
			this.outputMakeResonseHeadersAvailable.AutoSize=true;
			this.outputMakeResonseHeadersAvailable.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "MakeResponseHeadersAvailable", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.outputMakeResonseHeadersAvailable.Location=new System.Drawing.Point(8, 6);
			this.outputMakeResonseHeadersAvailable.Name="outputMakeResonseHeadersAvailable";
			this.outputMakeResonseHeadersAvailable.Size=new System.Drawing.Size(197, 17);
			this.outputMakeResonseHeadersAvailable.TabIndex=0;
			this.outputMakeResonseHeadersAvailable.Text="<Make response headers available>";
			this.outputMakeResonseHeadersAvailable.UseVisualStyleBackColor=true;
			// 
			// batchSettingsTab
			// 
			this.batchSettingsTab.Controls.Add(this.batchUrl);
			this.batchSettingsTab.Controls.Add(this.batchUrlLabel);
			this.batchSettingsTab.Controls.Add(this.batchProcessingTip);
			this.batchSettingsTab.Controls.Add(this.supportBatchCheck);
			this.batchSettingsTab.Location=new System.Drawing.Point(4, 22);
			this.batchSettingsTab.Name="batchSettingsTab";
			this.batchSettingsTab.Padding=new System.Windows.Forms.Padding(3);
			this.batchSettingsTab.Size=new System.Drawing.Size(608, 358);
			this.batchSettingsTab.TabIndex=4;
			this.batchSettingsTab.Text="<Batch Settings>";
			this.batchSettingsTab.UseVisualStyleBackColor=true;
			// 
			// batchUrl
			// 
			this.batchUrl.AcceptsReturn=true;
			this.batchUrl.Anchor=((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.batchUrl.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "BatchUrl", true));
			this.batchUrl.DataBindings.Add(new System.Windows.Forms.Binding("ReadOnly", this.BindingObject, "BatchUrlFieldReadOnly", true));
			this.batchUrl.Location=new System.Drawing.Point(12, 124);
			this.batchUrl.MaxLength=16384;
			this.batchUrl.Multiline=true;
			this.batchUrl.Name="batchUrl";
			this.batchUrl.ScrollBars=System.Windows.Forms.ScrollBars.Both;
			this.batchUrl.Size=new System.Drawing.Size(587, 228);
			this.batchUrl.TabIndex=3;
			// 
			// batchUrlLabel
			// 
			this.batchUrlLabel.AutoSize=true;
			this.batchUrlLabel.Location=new System.Drawing.Point(9, 107);
			this.batchUrlLabel.Name="batchUrlLabel";
			this.batchUrlLabel.Size=new System.Drawing.Size(75, 13);
			this.batchUrlLabel.TabIndex=2;
			this.batchUrlLabel.Text="<Batch URL:>";
			// 
			// batchProcessingTip
			// 
			this.batchProcessingTip.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.batchProcessingTip.BackColor=System.Drawing.SystemColors.Control;
			this.batchProcessingTip.Location=new System.Drawing.Point(8, 49);
			this.batchProcessingTip.Name="batchProcessingTip";
			this.batchProcessingTip.Size=new System.Drawing.Size(591, 42);
			this.batchProcessingTip.TabIndex=1;
			this.batchProcessingTip.TipText="<Selecting this option will allow entering a batch URL.>";
			// 
			// supportBatchCheck
			// 
			this.supportBatchCheck.AutoSize=true;
			this.supportBatchCheck.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "SupportsBatchProcessing", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.supportBatchCheck.Location=new System.Drawing.Point(8, 16);
			this.supportBatchCheck.Name="supportBatchCheck";
			this.supportBatchCheck.Size=new System.Drawing.Size(232, 17);
			this.supportBatchCheck.TabIndex=0;
			this.supportBatchCheck.Text="<This operation supports batch processing>";
			this.supportBatchCheck.UseVisualStyleBackColor=true;
			// 
			// AdvancedHTTPMessageForm
			// 
			this.AutoScaleDimensions=new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize=new System.Drawing.Size(616, 418);
			this.Controls.Add(this.tabs);
			this.MinimumSize=new System.Drawing.Size(300, 300);
			this.Name="AdvancedHTTPMessageForm";
			this.Text="<Advanced HTTP Message>";
			this.Load+=new System.EventHandler(this.AdvancedHTTPMessageForm_Load);
			this.Controls.SetChildIndex(this.tabs, 0);
			((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
			this.tabs.ResumeLayout(false);
			this.inputHeadersTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.inputHeaderGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.inputHeaderBindingSource)).EndInit();
			this.messageBodyTab.ResumeLayout(false);
			this.messageBodyTab.PerformLayout();
			this.messageBodyGroup.ResumeLayout(false);
			this.messageBodyGroup.PerformLayout();
			this.messageTypeTab.ResumeLayout(false);
			this.messageTypeTab.PerformLayout();
			this.messageTypeGroup.ResumeLayout(false);
			this.messageTypeGroup.PerformLayout();
			this.outputHeadersTab.ResumeLayout(false);
			this.outputHeadersTab.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.outputHeadersGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.outputParameterWrapperBindingSource)).EndInit();
			this.batchSettingsTab.ResumeLayout(false);
			this.batchSettingsTab.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
