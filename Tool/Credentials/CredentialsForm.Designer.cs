namespace Tool.Credentials
{
    partial class CredentialsForm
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
			this.authenticationBox = new System.Windows.Forms.GroupBox();
			this.domainEdit = new System.Windows.Forms.TextBox();
			this.passwordEdit = new System.Windows.Forms.TextBox();
			this.userEdit = new talridor.UserPicker.UserPicker();
			this.domainLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.userNameLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
			this.authenticationBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// BindingObject
			// 
			this.BindingObject.DataSource = typeof(Tool.Credentials.CredentialsBindingObject);
			// 
			// authenticationBox
			// 
			this.authenticationBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.authenticationBox.Controls.Add(this.domainEdit);
			this.authenticationBox.Controls.Add(this.passwordEdit);
			this.authenticationBox.Controls.Add(this.userEdit);
			this.authenticationBox.Controls.Add(this.domainLabel);
			this.authenticationBox.Controls.Add(this.passwordLabel);
			this.authenticationBox.Controls.Add(this.userNameLabel);
			this.authenticationBox.Location = new System.Drawing.Point(6, 13);
			this.authenticationBox.Name = "authenticationBox";
			this.authenticationBox.Size = new System.Drawing.Size(553, 121);
			this.authenticationBox.TabIndex = 9;
			this.authenticationBox.TabStop = false;
			this.authenticationBox.Text = "<Authentication details>";
			// 
			// domainEdit
			// 
			this.domainEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.domainEdit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Domain", true));
			this.domainEdit.Location = new System.Drawing.Point(92, 85);
			this.domainEdit.Name = "domainEdit";
			this.domainEdit.Size = new System.Drawing.Size(372, 20);
			this.domainEdit.TabIndex = 5;
			// 
			// passwordEdit
			// 
			this.passwordEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.passwordEdit.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "Password", true));
			this.passwordEdit.Location = new System.Drawing.Point(92, 55);
			this.passwordEdit.Name = "passwordEdit";
			this.passwordEdit.Size = new System.Drawing.Size(372, 20);
			this.passwordEdit.TabIndex = 4;
			this.passwordEdit.UseSystemPasswordChar = true;
			// 
			// userEdit
			// 
			this.userEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.userEdit.DataBindings.Add(new System.Windows.Forms.Binding("UserName", this.BindingObject, "UserName", true));
			this.userEdit.Domain = "";
			this.userEdit.Location = new System.Drawing.Point(92, 23);
			this.userEdit.Margin = new System.Windows.Forms.Padding(0);
			this.userEdit.Name = "userEdit";
			this.userEdit.Size = new System.Drawing.Size(453, 29);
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
			// CredentialsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(562, 171);
			this.Controls.Add(this.authenticationBox);
			this.Name = "CredentialsForm";
			this.Text = "CredentialsForm";
			this.Controls.SetChildIndex(this.authenticationBox, 0);
			((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
			this.authenticationBox.ResumeLayout(false);
			this.authenticationBox.PerformLayout();
			this.ResumeLayout(false);

        }

        #endregion

		private System.Windows.Forms.GroupBox authenticationBox;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.TextBox domainEdit;
		private System.Windows.Forms.TextBox passwordEdit;
		private talridor.UserPicker.UserPicker userEdit;
		private System.Windows.Forms.Label domainLabel;
		private System.Windows.Forms.Label passwordLabel;
	}
}
