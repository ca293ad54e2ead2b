using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Dtl.Config.Ui.Controls;

namespace Tool.DefineMultipleOperation
{
	partial class DefineMultipleOperationForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineMultipleOperationForm));
            this.MultiOptab = new System.Windows.Forms.TabControl();
            this.generaltabPage = new System.Windows.Forms.TabPage();
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.nametextBox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.operationstabPage = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.operationDesigner = new talridor.OperationDesigner.OperationDesigner();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.MultiOptab.SuspendLayout();
            this.generaltabPage.SuspendLayout();
            this.operationstabPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(DefineMultipleOperationBindingObject);
            // 
            // MultiOptab
            // 
            this.MultiOptab.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MultiOptab.Controls.Add(this.generaltabPage);
            this.MultiOptab.Controls.Add(this.operationstabPage);
            this.MultiOptab.Location = new System.Drawing.Point(13, 13);
            this.MultiOptab.Name = "MultiOptab";
            this.MultiOptab.SelectedIndex = 0;
            this.MultiOptab.Size = new System.Drawing.Size(597, 577);
            this.MultiOptab.TabIndex = 0;
            // 
            // generaltabPage
            // 
            this.generaltabPage.Controls.Add(this.descriptionTextBox);
            this.generaltabPage.Controls.Add(this.descriptionLabel);
            this.generaltabPage.Controls.Add(this.nametextBox);
            this.generaltabPage.Controls.Add(this.nameLabel);
            this.generaltabPage.Location = new System.Drawing.Point(4, 22);
            this.generaltabPage.Name = "generaltabPage";
            this.generaltabPage.Padding = new System.Windows.Forms.Padding(3);
            this.generaltabPage.Size = new System.Drawing.Size(589, 551);
            this.generaltabPage.TabIndex = 0;
            this.generaltabPage.Text = "<General>";
            this.generaltabPage.UseVisualStyleBackColor = true;
            // 
            // descriptionTextBox
            // 
            this.descriptionTextBox.AcceptsReturn = true;
            this.descriptionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.descriptionTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Description", true));
            this.descriptionTextBox.Location = new System.Drawing.Point(94, 52);
            this.descriptionTextBox.MaxLength = 4095;
            this.descriptionTextBox.Multiline = true;
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.descriptionTextBox.Size = new System.Drawing.Size(478, 483);
            this.descriptionTextBox.TabIndex = 3;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Location = new System.Drawing.Point(16, 52);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(72, 13);
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = "<Description>";
            // 
            // nametextBox
            // 
            this.nametextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nametextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Name", true));
            this.nametextBox.Location = new System.Drawing.Point(94, 16);
            this.nametextBox.MaxLength = 126;
            this.nametextBox.Name = "nametextBox";
            this.nametextBox.Size = new System.Drawing.Size(478, 20);
            this.nametextBox.TabIndex = 1;
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(41, 16);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(47, 13);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "<Name>";
            this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // operationstabPage
            // 
            this.operationstabPage.Controls.Add(this.groupBox1);
            this.operationstabPage.Location = new System.Drawing.Point(4, 22);
            this.operationstabPage.Name = "operationstabPage";
            this.operationstabPage.Padding = new System.Windows.Forms.Padding(3);
            this.operationstabPage.Size = new System.Drawing.Size(589, 551);
            this.operationstabPage.TabIndex = 1;
            this.operationstabPage.Text = "<Operations>";
            this.operationstabPage.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.operationDesigner);
            this.groupBox1.Location = new System.Drawing.Point(7, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(576, 538);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "<Combine messages:>";
            // 
            // operationDesigner
            // 
            this.operationDesigner.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.operationDesigner.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.operationDesigner.DataBindings.Add(new System.Windows.Forms.Binding("MultipleOperationDesignRoot", this.BindingObject, "RootDesign", true));
            this.operationDesigner.DataBindings.Add(new System.Windows.Forms.Binding("LANRINEX", this.BindingObject, "Model", true));
            this.operationDesigner.Location = new System.Drawing.Point(7, 20);
            this.operationDesigner.MultipleOperationDesignRoot = null;
            this.operationDesigner.Name = "operationDesigner";
            this.operationDesigner.Size = new System.Drawing.Size(563, 512);
            this.operationDesigner.TabIndex = 0;
            this.operationDesigner.LANRINEX = null;
            this.operationDesigner.Tip = ((string)(resources.GetObject("operationDesigner.Tip")));
            this.operationDesigner.TipsText = "<Tips>";
            this.operationDesigner.InputDataClicked += new talridor.OperationDesigner.OperationClickedEventHandler(this.operationDesigner_InputDataClicked);
            this.operationDesigner.OutputDataClicked += new talridor.OperationDesigner.OperationClickedEventHandler(this.operationDesigner_OutputDataClicked);
            this.operationDesigner.ErrorDataClicked += new talridor.OperationDesigner.OperationClickedEventHandler(this.operationDesigner_ErrorDataClicked);
            this.operationDesigner.OperationClicked += new talridor.OperationDesigner.OperationClickedEventHandler(this.operationDesigner_OperationClicked);
            this.operationDesigner.OperationAdded += new talridor.OperationDesigner.OperationAddedEventHandler(this.operationDesigner_OperationAdded);
            this.operationDesigner.OperationRemoved += new talridor.OperationDesigner.OperationRemovedEventHandler(this.operationDesigner_OperationRemoved);
            this.operationDesigner.DesignLoaded += new talridor.OperationDesigner.DesignLoadedEventHandler(this.operationDesigner_DesignLoaded);
            this.operationDesigner.Load += new System.EventHandler(this.operationDesigner_Load);
            // 
            // DefineMultipleOperationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(622, 640);
            this.Controls.Add(this.MultiOptab);
            this.Name = "DefineMultipleOperationForm";
            this.Text = "<DefineMultipleOperationForm>";
            this.Controls.SetChildIndex(this.MultiOptab, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.MultiOptab.ResumeLayout(false);
            this.generaltabPage.ResumeLayout(false);
            this.generaltabPage.PerformLayout();
            this.operationstabPage.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		//Main tab control
		public System.Windows.Forms.TabControl MultiOptab;

		//First tab, containg descripton, name of the form
		private System.Windows.Forms.TabPage generaltabPage;

		//Second tab, containing the operations desginer tree and the designer surface
		private System.Windows.Forms.TabPage operationstabPage;

		//Description textbox databinded
		private System.Windows.Forms.TextBox descriptionTextBox;

		//Description label
		private System.Windows.Forms.Label descriptionLabel;

		//Name textbox databinded
		private System.Windows.Forms.TextBox nametextBox;

		//Name label
		private System.Windows.Forms.Label nameLabel;

		//GroupBox, just for grouping operations designer
		private System.Windows.Forms.GroupBox groupBox1;

		//Operations designer, with the operations and the designer surface
		private talridor.OperationDesigner.OperationDesigner operationDesigner;
	}
}
