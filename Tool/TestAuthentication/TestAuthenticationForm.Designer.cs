namespace Tool.TestAuthentication
{
    partial class TestAuthenticationForm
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabs = new System.Windows.Forms.TabControl();
            this.testAuthenticationPage = new System.Windows.Forms.TabPage();
            this.resultGroup = new System.Windows.Forms.GroupBox();
            this.resultTip = new talridor.TipControl.TipControl();
            this.resultsBox = new System.Windows.Forms.TextBox();
            this.resultLabel = new System.Windows.Forms.Label();
            this.testOperationGroup = new System.Windows.Forms.GroupBox();
            this.testButton = new System.Windows.Forms.Button();
            this.operationList = new System.Windows.Forms.ComboBox();
            this.operationLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.tabs.SuspendLayout();
            this.testAuthenticationPage.SuspendLayout();
            this.resultGroup.SuspendLayout();
            this.testOperationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabs.Controls.Add(this.testAuthenticationPage);
            this.tabs.Location = new System.Drawing.Point(12, 12);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(476, 376);
            this.tabs.TabIndex = 9;
            // 
            // testAuthenticationPage
            // 
            this.testAuthenticationPage.BackColor = System.Drawing.SystemColors.Control;
            this.testAuthenticationPage.Controls.Add(this.resultGroup);
            this.testAuthenticationPage.Controls.Add(this.testOperationGroup);
            this.testAuthenticationPage.Location = new System.Drawing.Point(4, 22);
            this.testAuthenticationPage.Name = "testAuthenticationPage";
            this.testAuthenticationPage.Padding = new System.Windows.Forms.Padding(3);
            this.testAuthenticationPage.Size = new System.Drawing.Size(468, 350);
            this.testAuthenticationPage.TabIndex = 0;
            this.testAuthenticationPage.Text = "<Test Authentication>";
            // 
            // resultGroup
            // 
            this.resultGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultGroup.Controls.Add(this.resultTip);
            this.resultGroup.Controls.Add(this.resultsBox);
            this.resultGroup.Controls.Add(this.resultLabel);
            this.resultGroup.Location = new System.Drawing.Point(6, 119);
            this.resultGroup.Name = "resultGroup";
            this.resultGroup.Size = new System.Drawing.Size(456, 225);
            this.resultGroup.TabIndex = 1;
            this.resultGroup.TabStop = false;
            this.resultGroup.Text = "<Result:>";
            // 
            // resultTip
            // 
            this.resultTip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultTip.BackColor = System.Drawing.SystemColors.Control;
            this.resultTip.Location = new System.Drawing.Point(15, 159);
            this.resultTip.Name = "resultTip";
            this.resultTip.Size = new System.Drawing.Size(425, 60);
            this.resultTip.TabIndex = 2;
            this.resultTip.TipText = "<The message returned from the web service should not be an authentication error" +
    " if the authentication is correct>";
            // 
            // resultsBox
            // 
            this.resultsBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultsBox.Location = new System.Drawing.Point(15, 43);
            this.resultsBox.Multiline = true;
            this.resultsBox.AcceptsReturn = true;
            this.resultsBox.MaxLength = 4095;
            this.resultsBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.resultsBox.Name = "resultsBox";
            this.resultsBox.Size = new System.Drawing.Size(425, 110);
            this.resultsBox.TabIndex = 1;
            // 
            // resultLabel
            // 
            this.resultLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultLabel.AutoSize = true;
            this.resultLabel.Location = new System.Drawing.Point(14, 20);
            this.resultLabel.Name = "resultLabel";
            this.resultLabel.Size = new System.Drawing.Size(202, 13);
            this.resultLabel.TabIndex = 0;
            this.resultLabel.Text = "<The web service returned the following>";
            // 
            // testOperationGroup
            // 
            this.testOperationGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.testOperationGroup.Controls.Add(this.testButton);
            this.testOperationGroup.Controls.Add(this.operationList);
            this.testOperationGroup.Controls.Add(this.operationLabel);
            this.testOperationGroup.Location = new System.Drawing.Point(6, 6);
            this.testOperationGroup.Name = "testOperationGroup";
            this.testOperationGroup.Size = new System.Drawing.Size(456, 107);
            this.testOperationGroup.TabIndex = 0;
            this.testOperationGroup.TabStop = false;
            this.testOperationGroup.Text = "<Test Operation:>";
            // 
            // testButton
            // 
            this.testButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.testButton.Location = new System.Drawing.Point(365, 69);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(75, 23);
            this.testButton.TabIndex = 2;
            this.testButton.Text = "<Test>";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // operationList
            // 
            this.operationList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.operationList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.operationList.FormattingEnabled = true;
            this.operationList.Location = new System.Drawing.Point(15, 42);
            this.operationList.Name = "operationList";
            this.operationList.Size = new System.Drawing.Size(425, 21);
            this.operationList.TabIndex = 1;
            // 
            // operationLabel
            // 
            this.operationLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.operationLabel.AutoEllipsis = true;
            this.operationLabel.Location = new System.Drawing.Point(12, 23);
            this.operationLabel.Name = "operationLabel";
            this.operationLabel.Size = new System.Drawing.Size(428, 16);
            this.operationLabel.TabIndex = 0;
            this.operationLabel.Text = "<Select an operation to use for testing the authentication:>";
            // 
            // TestAuthenticationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(499, 430);
            this.Controls.Add(this.tabs);
            this.MinimumSize = new System.Drawing.Size(300, 350);
            this.Name = "TestAuthenticationForm";
            this.Buttons = Tool.BaseForm.ButtonsMode.Close;
            this.Text = "<Test Authentication>";
            this.Load += new System.EventHandler(this.TestAuthenticationForm_Load);
            this.Controls.SetChildIndex(this.tabs, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.tabs.ResumeLayout(false);
            this.testAuthenticationPage.ResumeLayout(false);
            this.resultGroup.ResumeLayout(false);
            this.resultGroup.PerformLayout();
            this.testOperationGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage testAuthenticationPage;
        private System.Windows.Forms.GroupBox resultGroup;
        private System.Windows.Forms.GroupBox testOperationGroup;
        private System.Windows.Forms.Button testButton;
        private System.Windows.Forms.ComboBox operationList;
        private System.Windows.Forms.Label operationLabel;
        private System.Windows.Forms.Label resultLabel;
        private talridor.TipControl.TipControl resultTip;
        public System.Windows.Forms.TextBox resultsBox;
    }
}
