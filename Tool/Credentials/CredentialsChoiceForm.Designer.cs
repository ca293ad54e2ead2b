namespace Tool.Credentials
{
    partial class CredentialsChoiceForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialsChoiceForm));
            this.passwordEdit = new System.Windows.Forms.TextBox();
            this.authenticationBox = new System.Windows.Forms.GroupBox();
            this.domainEdit = new System.Windows.Forms.TextBox();
            this.userEdit = new talridor.UserPicker.UserPicker();
            this.domainLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.useCredentialsRadio = new System.Windows.Forms.RadioButton();
            this.useCertificateRadio = new System.Windows.Forms.RadioButton();
            this.certificateImportControl1 = new Tool.Controls.CertificateImportControl();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.authenticationBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(Tool.Credentials.CredentialsChoiceBindingObject);
            // 
            // passwordEdit
            // 
            this.passwordEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.passwordEdit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Password", true));
            this.passwordEdit.Location = new System.Drawing.Point(92, 55);
            this.passwordEdit.Name = "passwordEdit";
            this.passwordEdit.Size = new System.Drawing.Size(192, 20);
            this.passwordEdit.TabIndex = 4;
            this.passwordEdit.UseSystemPasswordChar = true;
            // 
            // authenticationBox
            // 
            this.authenticationBox.Controls.Add(this.domainEdit);
            this.authenticationBox.Controls.Add(this.passwordEdit);
            this.authenticationBox.Controls.Add(this.userEdit);
            this.authenticationBox.Controls.Add(this.domainLabel);
            this.authenticationBox.Controls.Add(this.passwordLabel);
            this.authenticationBox.Controls.Add(this.userNameLabel);
            this.authenticationBox.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "UsesCredentialsMode", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.authenticationBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.authenticationBox.Location = new System.Drawing.Point(24, 31);
            this.authenticationBox.Margin = new System.Windows.Forms.Padding(24, 3, 24, 3);
            this.authenticationBox.Name = "authenticationBox";
            this.authenticationBox.Padding = new System.Windows.Forms.Padding(3, 3, 16, 3);
            this.authenticationBox.Size = new System.Drawing.Size(381, 118);
            this.authenticationBox.TabIndex = 10;
            this.authenticationBox.TabStop = false;
            this.authenticationBox.Text = "<Authentication details>";
            // 
            // domainEdit
            // 
            this.domainEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.domainEdit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Domain", true));
            this.domainEdit.Location = new System.Drawing.Point(92, 85);
            this.domainEdit.Name = "domainEdit";
            this.domainEdit.Size = new System.Drawing.Size(192, 20);
            this.domainEdit.TabIndex = 5;
            // 
            // userEdit
            // 
            this.userEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.userEdit.DataBindings.Add(new System.Windows.Forms.Binding("UserName", this.BindingObject, "UserName", true));
            this.userEdit.Domain = "";
            this.userEdit.Location = new System.Drawing.Point(92, 20);
            this.userEdit.Margin = new System.Windows.Forms.Padding(0);
            this.userEdit.Name = "userEdit";
            this.userEdit.Size = new System.Drawing.Size(273, 29);
            this.userEdit.TabIndex = 3;
            this.userEdit.UserName = "";
            this.userEdit.BrowsingCompleted += new System.EventHandler(this.userEdit_BrowsingCompleted);
            // 
            // domainLabel
            // 
            this.domainLabel.AutoSize = true;
            this.domainLabel.Location = new System.Drawing.Point(28, 88);
            this.domainLabel.Name = "domainLabel";
            this.domainLabel.Size = new System.Drawing.Size(58, 13);
            this.domainLabel.TabIndex = 2;
            this.domainLabel.Text = "<Domain:>";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(18, 58);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(68, 13);
            this.passwordLabel.TabIndex = 1;
            this.passwordLabel.Text = "<Password:>";
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Location = new System.Drawing.Point(18, 28);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(70, 13);
            this.userNameLabel.TabIndex = 0;
            this.userNameLabel.Text = "<Username:>";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.authenticationBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.useCredentialsRadio, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.useCertificateRadio, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.certificateImportControl1, 0, 3);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(429, 315);
            this.tableLayoutPanel1.TabIndex = 11;
            // 
            // useCredentialsRadio
            // 
            this.useCredentialsRadio.AutoSize = true;
            this.useCredentialsRadio.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UsesCredentialsMode", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.useCredentialsRadio.Location = new System.Drawing.Point(8, 8);
            this.useCredentialsRadio.Margin = new System.Windows.Forms.Padding(8, 8, 3, 3);
            this.useCredentialsRadio.Name = "useCredentialsRadio";
            this.useCredentialsRadio.Size = new System.Drawing.Size(111, 17);
            this.useCredentialsRadio.TabIndex = 11;
            this.useCredentialsRadio.Text = "<Use Credentials>";
            this.useCredentialsRadio.UseVisualStyleBackColor = true;
            this.useCredentialsRadio.CheckedChanged += new System.EventHandler(this.useCredentialsRadio_CheckedChanged);
            // 
            // useCertificateRadio
            // 
            this.useCertificateRadio.AutoSize = true;
            this.useCertificateRadio.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.BindingObject, "UsesCertificateMode", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.useCertificateRadio.Location = new System.Drawing.Point(8, 160);
            this.useCertificateRadio.Margin = new System.Windows.Forms.Padding(8, 8, 3, 3);
            this.useCertificateRadio.Name = "useCertificateRadio";
            this.useCertificateRadio.Size = new System.Drawing.Size(135, 17);
            this.useCertificateRadio.TabIndex = 12;
            this.useCertificateRadio.Text = "<Use Client Certificate>";
            this.useCertificateRadio.UseVisualStyleBackColor = true;
            this.useCertificateRadio.CheckedChanged += new System.EventHandler(this.useCertificateRadio_CheckedChanged);
            // 
            // certificateImportControl1
            // 
            this.certificateImportControl1.Certificate = null;
            this.certificateImportControl1.DataBindings.Add(new System.Windows.Forms.Binding("Certificate", this.BindingObject, "Certificate", true));
            this.certificateImportControl1.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.BindingObject, "UsesCertificateMode", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.certificateImportControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.certificateImportControl1.HorizontalButtonsVisible = false;
            this.certificateImportControl1.Location = new System.Drawing.Point(24, 183);
            this.certificateImportControl1.Margin = new System.Windows.Forms.Padding(24, 3, 24, 3);
            this.certificateImportControl1.Name = "certificateImportControl1";
            this.certificateImportControl1.Size = new System.Drawing.Size(381, 129);
            this.certificateImportControl1.TabIndex = 13;
            this.certificateImportControl1.TipVisible = false;
            this.certificateImportControl1.VerticalButtonsVisible = true;
            // 
            // CredentialsChoiceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(429, 349);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialsChoiceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "<Credentials>";
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.authenticationBox.ResumeLayout(false);
            this.authenticationBox.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox passwordEdit;
        private System.Windows.Forms.GroupBox authenticationBox;
        private System.Windows.Forms.TextBox domainEdit;
        private talridor.UserPicker.UserPicker userEdit;
        private System.Windows.Forms.Label domainLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        public System.Windows.Forms.RadioButton useCredentialsRadio;
        public System.Windows.Forms.RadioButton useCertificateRadio;
        private Controls.CertificateImportControl certificateImportControl1;
    }
}
