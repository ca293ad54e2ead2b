/*
 * Lays out the certificate password dialog: a group holding a label and a masked password box,
 * with OK and Cancel buttons below, wired as the form's Accept and Cancel buttons and to their
 * click handlers. The texts set here are overwritten by setupTexts, which the constructor calls
 * after InitializeComponent.
 */
namespace Tool.Controls
{
    partial class CertificateCredentialsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region IDisposable Members

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // A disposing value of false means a finalizer call, where managed objects must not be
            // touched, so the container is disposed only on an explicit Dispose.
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            // This runs on both paths so the base form still releases its own resources.
            base.Dispose( disposing );
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertificateCredentialsForm));
            this.cancelButton = new System.Windows.Forms.Button();
            this.passwordGroup = new System.Windows.Forms.GroupBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.passwordGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(281, 70);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(88, 23);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "<Cancel>";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // passwordGroup
            // 
            this.passwordGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.passwordGroup.Controls.Add(this.passwordLabel);
            this.passwordGroup.Controls.Add(this.passwordTextBox);
            this.passwordGroup.Location = new System.Drawing.Point(5, 5);
            this.passwordGroup.Margin = new System.Windows.Forms.Padding(6);
            this.passwordGroup.Name = "passwordGroup";
            this.passwordGroup.Size = new System.Drawing.Size(364, 56);
            this.passwordGroup.TabIndex = 6;
            this.passwordGroup.TabStop = false;
            this.passwordGroup.Text = "<Enter Certificate Password>";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(7, 21);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.passwordLabel.Size = new System.Drawing.Size(68, 19);
            this.passwordLabel.TabIndex = 1;
            this.passwordLabel.Text = "<Password:>";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.passwordTextBox.Location = new System.Drawing.Point(99, 21);
            this.passwordTextBox.MaxLength = 128;
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(247, 20);
            this.passwordTextBox.TabIndex = 3;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.Location = new System.Drawing.Point(187, 70);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(88, 23);
            this.okButton.TabIndex = 8;
            this.okButton.Text = "<OK>";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // CertificateCredentialsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(374, 98);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.passwordGroup);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CertificateCredentialsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "<Credentials>";
            this.passwordGroup.ResumeLayout(false);
            this.passwordGroup.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// This is the form's CancelButton, so pressing Escape also goes through cancelButton_Click
        /// and its unsaved-password prompt.
        /// </summary>
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox passwordGroup;
        private System.Windows.Forms.Label passwordLabel;
        /// <summary>
        /// The box is masked and limited to 128 characters. Password reads it directly.
        /// </summary>
        private System.Windows.Forms.TextBox passwordTextBox;
        /// <summary>
        /// This is the AcceptButton, so pressing Enter also runs the password check in
        /// okButton_Click.
        /// </summary>
        private System.Windows.Forms.Button okButton;
    }
}
