namespace Tool.MultipleMessageInputDataForm {
    partial class MultipleMessageInputDataForm {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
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
            this.tabControl = new System.Windows.Forms.TabControl();
            this.inputDataTab = new System.Windows.Forms.TabPage();
            this.useDocumentFromAnotherTask = new System.Windows.Forms.CheckBox();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.dataStructure = new talridor.DataStructure.DataStructure();
            this.tipControl = new talridor.TipControl.TipControl();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.tabControl.SuspendLayout();
            this.inputDataTab.SuspendLayout();
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.MultipleMessageInputDataForm.MultipleMessageInputDataBindingObject);
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.inputDataTab);
            this.tabControl.Location = new System.Drawing.Point(6, 4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(689, 536);
            this.tabControl.TabIndex = 9;
            // 
            // inputDataTab
            // 
            this.inputDataTab.Controls.Add(this.useDocumentFromAnotherTask);
            this.inputDataTab.Controls.Add(this.groupBox);
            this.inputDataTab.Controls.Add(this.tipControl);
            this.inputDataTab.Location = new System.Drawing.Point(4, 22);
            this.inputDataTab.Name = "inputDataTab";
            this.inputDataTab.Padding = new System.Windows.Forms.Padding(3);
            this.inputDataTab.Size = new System.Drawing.Size(681, 510);
            this.inputDataTab.TabIndex = 1;
            this.inputDataTab.Text = "<Input Data>";
            this.inputDataTab.UseVisualStyleBackColor = true;
            // 
            // useDocumentFromAnotherTask
            // 
            this.useDocumentFromAnotherTask.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.useDocumentFromAnotherTask.AutoSize = true;
            this.useDocumentFromAnotherTask.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UseDocumentFromAnotherTask", true));
            this.useDocumentFromAnotherTask.Location = new System.Drawing.Point(7, 437);
            this.useDocumentFromAnotherTask.Name = "useDocumentFromAnotherTask";
            this.useDocumentFromAnotherTask.Size = new System.Drawing.Size(298, 17);
            this.useDocumentFromAnotherTask.TabIndex = 2;
            this.useDocumentFromAnotherTask.Text = "<Use a document from another task step or a file on disk>";
            this.useDocumentFromAnotherTask.UseVisualStyleBackColor = true;
            this.useDocumentFromAnotherTask.Visible = false;
            // 
            // groupBox
            // 
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.Controls.Add(this.dataStructure);
            this.groupBox.Location = new System.Drawing.Point(7, 64);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(668, 429);
            this.groupBox.TabIndex = 1;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "<Input Data Structure>";
            // 
            // dataStructure
            // 
            this.dataStructure.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataStructure.DataBindings.Add(new System.Windows.Forms.Binding("XmlSchemaLargeString", this.BindingObject, "InputSchema", true));
            this.dataStructure.Location = new System.Drawing.Point(25, 19);
            this.dataStructure.Name = "dataStructure";
            this.dataStructure.RootNodeName = "Root";
            this.dataStructure.Size = new System.Drawing.Size(620, 397);
            this.dataStructure.TabIndex = 0;
            this.dataStructure.XmlSchema = "<?xml version=\"1.0\" encoding=\"utf-16\"?><xs:schema attributeFormDefault=\"unqualified\" elementFormDefault=\"qualified\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Root\" /></xs:schema>";
            // 
            // tipControl
            // 
            this.tipControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tipControl.BackColor = System.Drawing.SystemColors.Control;
            this.tipControl.Location = new System.Drawing.Point(7, 7);
            this.tipControl.Name = "tipControl";
            this.tipControl.Size = new System.Drawing.Size(668, 50);
            this.tipControl.TabIndex = 0;
            this.tipControl.TipText = "<This tab is used to define the structure of the information that appears in the" +
    " right hand data pane in the Web Service Connector Tool into which data is mappe" +
    "d.>";
            // 
            // MultipleMessageInputDataForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(698, 577);
            this.Controls.Add(this.tabControl);
            this.Name = "MultipleMessageInputDataForm";
            this.Text = "<Multiple Message Input Data>";
            this.Controls.SetChildIndex(this.tabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.inputDataTab.ResumeLayout(false);
            this.inputDataTab.PerformLayout();
            this.groupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage inputDataTab;
        private talridor.TipControl.TipControl tipControl;
        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.CheckBox useDocumentFromAnotherTask;
        private talridor.DataStructure.DataStructure dataStructure;
    }
}
