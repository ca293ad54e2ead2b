namespace Tool.MultipleMessageData {
    partial class MultipleMessageDataForm {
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
        protected void InitializeComponent()
        {
            System.Xml.Schema.XmlSchemaSet xmlSchemaSet1 = new System.Xml.Schema.XmlSchemaSet();
            System.Xml.Schema.XmlSchemaCompilationSettings xmlSchemaCompilationSettings1 = new System.Xml.Schema.XmlSchemaCompilationSettings();
            System.Xml.Schema.XmlSchemaSet xmlSchemaSet2 = new System.Xml.Schema.XmlSchemaSet();
            System.Xml.Schema.XmlSchemaCompilationSettings xmlSchemaCompilationSettings2 = new System.Xml.Schema.XmlSchemaCompilationSettings();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.dataPage = new System.Windows.Forms.TabPage();
            this.documentOutput = new System.Windows.Forms.GroupBox();
            this.documentSourceCombo = new System.Windows.Forms.ComboBox();
            this.documentSourceLabel = new System.Windows.Forms.Label();
            this.outputDocumentsCheck = new System.Windows.Forms.CheckBox();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.dataStructure = new talridor.DataStructure.DataStructure();
            this.tipControl = new talridor.TipControl.TipControl();
            this.overrideStandardOutput = new System.Windows.Forms.CheckBox();
            this.mappingPage = new System.Windows.Forms.TabPage();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.tabControl.SuspendLayout();
            this.dataPage.SuspendLayout();
            this.documentOutput.SuspendLayout();
            this.groupBox.SuspendLayout();
            this.mappingPage.SuspendLayout();
            this.SuspendLayout();
            //
            // BindingObject
            //
            this.BindingObject.DataSource = typeof(MultipleMessageDataBindingObject);
            //
            // tabControl
            //
            this.tabControl.Controls.Add(this.dataPage);
            this.tabControl.Controls.Add(this.mappingPage);
            this.tabControl.Location = new System.Drawing.Point(3, 2);
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(723, 479);
            this.tabControl.TabIndex = 9;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            //
            // dataPage
            //
            this.dataPage.Controls.Add(this.documentOutput);
            this.dataPage.Controls.Add(this.groupBox);
            this.dataPage.Controls.Add(this.tipControl);
            this.dataPage.Controls.Add(this.overrideStandardOutput);
            this.dataPage.Location = new System.Drawing.Point(4, 22);
            this.dataPage.Name = "dataPage";
            this.dataPage.Padding = new System.Windows.Forms.Padding(3);
            this.dataPage.Size = new System.Drawing.Size(715, 453);
            this.dataPage.TabIndex = 0;
            this.dataPage.Text = "<Data>";
            this.dataPage.UseVisualStyleBackColor = true;
            //
            // documentOutput
            //
            this.documentOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.documentOutput.Controls.Add(this.documentSourceCombo);
            this.documentOutput.Controls.Add(this.documentSourceLabel);
            this.documentOutput.Controls.Add(this.outputDocumentsCheck);
            this.documentOutput.Location = new System.Drawing.Point(4, 361);
            this.documentOutput.Name = "documentOutput";
            this.documentOutput.Size = new System.Drawing.Size(706, 79);
            this.documentOutput.TabIndex = 3;
            this.documentOutput.TabStop = false;
            this.documentOutput.Text = "<Document Output:>";
            this.documentOutput.Visible = false;
            //
            // documentSourceCombo
            //
            this.documentSourceCombo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.documentSourceCombo.Enabled = false;
            this.documentSourceCombo.FormattingEnabled = true;
            this.documentSourceCombo.Location = new System.Drawing.Point(124, 40);
            this.documentSourceCombo.Name = "documentSourceCombo";
            this.documentSourceCombo.Size = new System.Drawing.Size(575, 21);
            this.documentSourceCombo.TabIndex = 3;
            //
            // documentSourceLabel
            //
            this.documentSourceLabel.AutoSize = true;
            this.documentSourceLabel.Location = new System.Drawing.Point(10, 43);
            this.documentSourceLabel.Name = "documentSourceLabel";
            this.documentSourceLabel.Size = new System.Drawing.Size(108, 13);
            this.documentSourceLabel.TabIndex = 2;
            this.documentSourceLabel.Text = "<Document Source:>";
            //
            // outputDocumentsCheck
            //
            this.outputDocumentsCheck.AutoSize = true;
            this.outputDocumentsCheck.Location = new System.Drawing.Point(10, 19);
            this.outputDocumentsCheck.Name = "outputDocumentsCheck";
            this.outputDocumentsCheck.Size = new System.Drawing.Size(202, 17);
            this.outputDocumentsCheck.TabIndex = 1;
            this.outputDocumentsCheck.Text = "<Output documents from a message>";
            this.outputDocumentsCheck.UseVisualStyleBackColor = true;
            this.outputDocumentsCheck.CheckedChanged += new System.EventHandler(this.outputDocumentsCheck_CheckedChanged);
            //
            // groupBox
            //
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.Controls.Add(this.dataStructure);
            this.groupBox.Location = new System.Drawing.Point(7, 85);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(702, 349);
            this.groupBox.TabIndex = 2;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "";
            //
            // dataStructure
            //
            this.dataStructure.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataStructure.Enabled = false;
            this.dataStructure.Location = new System.Drawing.Point(7, 20);
            this.dataStructure.Name = "dataStructure";
            this.dataStructure.Size = new System.Drawing.Size(689, 323);
            this.dataStructure.TabIndex = 0;
            this.dataStructure.XmlSchema = "<?xml version=\"1.0\" encoding=\"utf-16\"?><xs:schema attributeFormDefault=\"unqualified\" elementFormDefault=\"qualified\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Root\" /></xs:schema>";
            //
            // tipControl
            //
            this.tipControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tipControl.BackColor = System.Drawing.SystemColors.Control;
            this.tipControl.Location = new System.Drawing.Point(7, 31);
            this.tipControl.Name = "tipControl";
            this.tipControl.Size = new System.Drawing.Size(702, 47);
            this.tipControl.TabIndex = 1;
            this.tipControl.TipText = "<This tab is used to define the structure of the information that is output from" +
    " an successful run of this multiple message operation.>";
            //
            // overrideStandardOutput
            //
            this.overrideStandardOutput.AutoSize = true;
            this.overrideStandardOutput.Location = new System.Drawing.Point(7, 7);
            this.overrideStandardOutput.Name = "overrideStandardOutput";
            this.overrideStandardOutput.Size = new System.Drawing.Size(230, 17);
            this.overrideStandardOutput.TabIndex = 0;
            this.overrideStandardOutput.Text = "<Override the standard output data output>";
            this.overrideStandardOutput.UseVisualStyleBackColor = true;
            this.overrideStandardOutput.CheckedChanged += new System.EventHandler(this.overrideStandardOutput_CheckedChanged);
            //
            // mappingPage
            //
            this.mappingPage.Controls.Add(this.dtlControl1);
            this.mappingPage.Location = new System.Drawing.Point(4, 22);
            this.mappingPage.Name = "mappingPage";
            this.mappingPage.Padding = new System.Windows.Forms.Padding(3);
            this.mappingPage.Size = new System.Drawing.Size(715, 453);
            this.mappingPage.TabIndex = 1;
            this.mappingPage.Text = "<Mapping>";
            this.mappingPage.UseVisualStyleBackColor = true;
            //
            // dtlControl1
            //
            this.dtlControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dtlControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            xmlSchemaCompilationSettings1.EnableUpaCheck = true;
            xmlSchemaSet1.CompilationSettings = xmlSchemaCompilationSettings1;
            this.dtlControl1.DestinationSchemaSet = xmlSchemaSet1;
            this.dtlControl1.Location = new System.Drawing.Point(7, 7);
            this.dtlControl1.Name = "dtlControl1";
            this.dtlControl1.Size = new System.Drawing.Size(702, 443);
            xmlSchemaCompilationSettings2.EnableUpaCheck = true;
            xmlSchemaSet2.CompilationSettings = xmlSchemaCompilationSettings2;
            this.dtlControl1.SourceSchemaSet = xmlSchemaSet2;
            this.dtlControl1.TabIndex = 0;
            this.dtlControl1.Tip = null;
            this.dtlControl1.TipsText = "<Tips>";
            //
            // MultipleMessageDataForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(729, 518);
            this.Controls.Add(this.tabControl);
            this.Name = "MultipleMessageDataForm";
            this.Text = "<MessageMappingDataForm>";
            this.Load += new System.EventHandler(this.MultipleMessageDataForm_Load);
            this.Controls.SetChildIndex(this.tabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.dataPage.ResumeLayout(false);
            this.dataPage.PerformLayout();
            this.documentOutput.ResumeLayout(false);
            this.documentOutput.PerformLayout();
            this.groupBox.ResumeLayout(false);
            this.mappingPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        internal System.Windows.Forms.TabControl tabControl;
        internal System.Windows.Forms.TabPage dataPage;
        internal System.Windows.Forms.TabPage mappingPage;
        internal System.Windows.Forms.CheckBox overrideStandardOutput;
        internal talridor.TipControl.TipControl tipControl;
        internal System.Windows.Forms.GroupBox groupBox;
        internal talridor.DataStructure.DataStructure dataStructure;
        internal System.Windows.Forms.GroupBox documentOutput;
        internal System.Windows.Forms.CheckBox outputDocumentsCheck;
        internal System.Windows.Forms.Label documentSourceLabel;
        internal System.Windows.Forms.ComboBox documentSourceCombo;
        internal Dtl.Config.Ui.Controls.DtlControl dtlControl1;
    }
}
