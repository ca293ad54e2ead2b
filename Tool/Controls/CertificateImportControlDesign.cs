/*
 * The designer half of the control. It docks a tip at the top, a horizontal row of Import and
 * Remove buttons under it, and a group box filling the rest. Inside the group box, the details
 * labels sit beside a vertical button column. Every dynamic value (button Enabled, label Text and
 * Visible) is bound one-way, with DataSourceUpdateMode.Never, to controlBindingSource. Each
 * caption set here is later replaced either by setupTexts or by a binding.
 */
using talridor.TipControl;

namespace Tool.Controls
{
    partial class CertificateImportControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnRemoveCertificate;
        private System.Windows.Forms.Button btnImportCertificate;
        /// <summary>
        /// In InitializeComponent it only knows the binding object's type. The control's
        /// constructor later gives it the live instance, and it is added to components so it is
        /// disposed with them.
        /// </summary>
        private System.Windows.Forms.BindingSource controlBindingSource;
        private TipControl tipControl1;
        private System.Windows.Forms.Panel horizontalButtonsPanel;
        private System.Windows.Forms.GroupBox gbClientCertificateDetails;
        private System.Windows.Forms.Label lblCertExpiry;
        private System.Windows.Forms.Label lblCertValidation;
        private System.Windows.Forms.Label lblCertValidationLabel;
        private System.Windows.Forms.Label lblCertIssuer;
        private System.Windows.Forms.Label lblCertIssuerLabel;
        private System.Windows.Forms.Label lblCertName;
        private System.Windows.Forms.Label lblCertNameLabel;
        private System.Windows.Forms.Label lblCertificateDetails;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// This panel sits in the right column of tableLayoutPanel1, beside panel1.
        /// VerticalButtonsVisible toggles it.
        /// </summary>
        private System.Windows.Forms.Panel verticalButtonsPanel;
        private System.Windows.Forms.Button btnRemoveCertificate2;
        private System.Windows.Forms.Button btnImportCertificate2;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // disposing is false when called from a finalizer, and managed objects such as the
            // components container must not be touched then.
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
            this.components = new System.ComponentModel.Container();
            this.btnRemoveCertificate = new System.Windows.Forms.Button();
            this.btnImportCertificate = new System.Windows.Forms.Button();
            this.tipControl1 = new talridor.TipControl.TipControl();
            this.horizontalButtonsPanel = new System.Windows.Forms.Panel();
            this.gbClientCertificateDetails = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblCertIssuerLabel = new System.Windows.Forms.Label();
            this.lblCertExpiry = new System.Windows.Forms.Label();
            this.lblCertificateDetails = new System.Windows.Forms.Label();
            this.lblCertValidation = new System.Windows.Forms.Label();
            this.lblCertNameLabel = new System.Windows.Forms.Label();
            this.lblCertValidationLabel = new System.Windows.Forms.Label();
            this.lblCertName = new System.Windows.Forms.Label();
            this.lblCertIssuer = new System.Windows.Forms.Label();
            this.verticalButtonsPanel = new System.Windows.Forms.Panel();
            this.btnRemoveCertificate2 = new System.Windows.Forms.Button();
            this.btnImportCertificate2 = new System.Windows.Forms.Button();
            this.controlBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.horizontalButtonsPanel.SuspendLayout();
            this.gbClientCertificateDetails.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.verticalButtonsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.controlBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // btnRemoveCertificate
            // 
            this.btnRemoveCertificate.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.controlBindingSource, "CanRemove", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.btnRemoveCertificate.Enabled = false;
            this.btnRemoveCertificate.Location = new System.Drawing.Point(81, 0);
            this.btnRemoveCertificate.Name = "btnRemoveCertificate";
            this.btnRemoveCertificate.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveCertificate.TabIndex = 2;
            this.btnRemoveCertificate.Text = "<&Remove>";
            this.btnRemoveCertificate.UseVisualStyleBackColor = true;
            this.btnRemoveCertificate.Click += new System.EventHandler(this.btnRemoveCertificate_Click);
            // 
            // btnImportCertificate
            // 
            this.btnImportCertificate.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.controlBindingSource, "CanImport", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.btnImportCertificate.Location = new System.Drawing.Point(0, 0);
            this.btnImportCertificate.Name = "btnImportCertificate";
            this.btnImportCertificate.Size = new System.Drawing.Size(75, 23);
            this.btnImportCertificate.TabIndex = 1;
            this.btnImportCertificate.Text = "<&Import>";
            this.btnImportCertificate.UseVisualStyleBackColor = true;
            this.btnImportCertificate.Click += new System.EventHandler(this.btnImportCertificate_Click);
            // 
            // tipControl1
            // 
            this.tipControl1.BackColor = System.Drawing.SystemColors.Control;
            this.tipControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tipControl1.Location = new System.Drawing.Point(0, 0);
            this.tipControl1.Name = "tipControl1";
            this.tipControl1.Size = new System.Drawing.Size(548, 55);
            this.tipControl1.TabIndex = 1;
            this.tipControl1.TipText = "<Select \'Import\' to locate and import a client certificate for use with this web s" +
    "ervice. Use \'Remove\' to clear a previously imported certificate from the configu" +
    "ration.>";
            // 
            // horizontalButtonsPanel
            // 
            this.horizontalButtonsPanel.Controls.Add(this.btnImportCertificate);
            this.horizontalButtonsPanel.Controls.Add(this.btnRemoveCertificate);
            this.horizontalButtonsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.horizontalButtonsPanel.Location = new System.Drawing.Point(0, 55);
            this.horizontalButtonsPanel.Name = "horizontalButtonsPanel";
            this.horizontalButtonsPanel.Size = new System.Drawing.Size(548, 23);
            this.horizontalButtonsPanel.TabIndex = 4;
            // 
            // gbClientCertificateDetails
            // 
            this.gbClientCertificateDetails.Controls.Add(this.tableLayoutPanel1);
            this.gbClientCertificateDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbClientCertificateDetails.Location = new System.Drawing.Point(0, 78);
            this.gbClientCertificateDetails.Name = "gbClientCertificateDetails";
            this.gbClientCertificateDetails.Size = new System.Drawing.Size(548, 194);
            this.gbClientCertificateDetails.TabIndex = 5;
            this.gbClientCertificateDetails.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.verticalButtonsPanel, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(542, 175);
            this.tableLayoutPanel1.TabIndex = 9;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblCertIssuerLabel);
            this.panel1.Controls.Add(this.lblCertExpiry);
            this.panel1.Controls.Add(this.lblCertificateDetails);
            this.panel1.Controls.Add(this.lblCertValidation);
            this.panel1.Controls.Add(this.lblCertNameLabel);
            this.panel1.Controls.Add(this.lblCertValidationLabel);
            this.panel1.Controls.Add(this.lblCertName);
            this.panel1.Controls.Add(this.lblCertIssuer);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(435, 169);
            this.panel1.TabIndex = 0;
            // 
            // lblCertIssuerLabel
            // 
            this.lblCertIssuerLabel.AutoSize = true;
            this.lblCertIssuerLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.controlBindingSource, "CertificateDetailsVisible", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertIssuerLabel.Location = new System.Drawing.Point(3, 37);
            this.lblCertIssuerLabel.Name = "lblCertIssuerLabel";
            this.lblCertIssuerLabel.Size = new System.Drawing.Size(50, 13);
            this.lblCertIssuerLabel.TabIndex = 3;
            this.lblCertIssuerLabel.Text = "<Issuer:>";
            // 
            // lblCertExpiry
            // 
            this.lblCertExpiry.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCertExpiry.AutoEllipsis = true;
            this.lblCertExpiry.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.controlBindingSource, "ExpiryWarning", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertExpiry.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.controlBindingSource, "ExpiryWarningVisible", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertExpiry.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCertExpiry.ForeColor = System.Drawing.Color.Red;
            this.lblCertExpiry.Location = new System.Drawing.Point(3, 63);
            this.lblCertExpiry.Name = "lblCertExpiry";
            this.lblCertExpiry.Size = new System.Drawing.Size(432, 103);
            this.lblCertExpiry.TabIndex = 8;
            this.lblCertExpiry.Text = "-";
            // 
            // lblCertificateDetails
            // 
            this.lblCertificateDetails.AutoSize = true;
            this.lblCertificateDetails.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.controlBindingSource, "CertificateLabel", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertificateDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCertificateDetails.Location = new System.Drawing.Point(3, 3);
            this.lblCertificateDetails.Name = "lblCertificateDetails";
            this.lblCertificateDetails.Size = new System.Drawing.Size(200, 13);
            this.lblCertificateDetails.TabIndex = 0;
            this.lblCertificateDetails.Text = "<No client certificate has been imported>";
            // 
            // lblCertValidation
            // 
            this.lblCertValidation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCertValidation.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.controlBindingSource, "ValidFrom", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertValidation.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.controlBindingSource, "CertificateDetailsVisible", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertValidation.Location = new System.Drawing.Point(71, 50);
            this.lblCertValidation.Name = "lblCertValidation";
            this.lblCertValidation.Size = new System.Drawing.Size(361, 13);
            this.lblCertValidation.TabIndex = 6;
            this.lblCertValidation.Text = "-";
            // 
            // lblCertNameLabel
            // 
            this.lblCertNameLabel.AutoSize = true;
            this.lblCertNameLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.controlBindingSource, "CertificateDetailsVisible", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertNameLabel.Location = new System.Drawing.Point(3, 24);
            this.lblCertNameLabel.Name = "lblCertNameLabel";
            this.lblCertNameLabel.Size = new System.Drawing.Size(50, 13);
            this.lblCertNameLabel.TabIndex = 1;
            this.lblCertNameLabel.Text = "<Name:>";
            // 
            // lblCertValidationLabel
            // 
            this.lblCertValidationLabel.AutoSize = true;
            this.lblCertValidationLabel.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.controlBindingSource, "CertificateDetailsVisible", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertValidationLabel.Location = new System.Drawing.Point(3, 50);
            this.lblCertValidationLabel.Name = "lblCertValidationLabel";
            this.lblCertValidationLabel.Size = new System.Drawing.Size(68, 13);
            this.lblCertValidationLabel.TabIndex = 5;
            this.lblCertValidationLabel.Text = "<Valid from:>";
            // 
            // lblCertName
            // 
            this.lblCertName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCertName.AutoEllipsis = true;
            this.lblCertName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.controlBindingSource, "Name", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertName.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.controlBindingSource, "CertificateDetailsVisible", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertName.Location = new System.Drawing.Point(71, 24);
            this.lblCertName.Name = "lblCertName";
            this.lblCertName.Size = new System.Drawing.Size(361, 13);
            this.lblCertName.TabIndex = 2;
            this.lblCertName.Text = "-";
            // 
            // lblCertIssuer
            // 
            this.lblCertIssuer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCertIssuer.AutoEllipsis = true;
            this.lblCertIssuer.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.controlBindingSource, "Issuer", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertIssuer.DataBindings.Add(new System.Windows.Forms.Binding("Visible", this.controlBindingSource, "CertificateDetailsVisible", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.lblCertIssuer.Location = new System.Drawing.Point(71, 37);
            this.lblCertIssuer.Name = "lblCertIssuer";
            this.lblCertIssuer.Size = new System.Drawing.Size(361, 13);
            this.lblCertIssuer.TabIndex = 4;
            this.lblCertIssuer.Text = "-";
            // 
            // verticalButtonsPanel
            // 
            this.verticalButtonsPanel.Controls.Add(this.btnRemoveCertificate2);
            this.verticalButtonsPanel.Controls.Add(this.btnImportCertificate2);
            this.verticalButtonsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.verticalButtonsPanel.Location = new System.Drawing.Point(444, 3);
            this.verticalButtonsPanel.Margin = new System.Windows.Forms.Padding(3, 3, 16, 3);
            this.verticalButtonsPanel.Name = "verticalButtonsPanel";
            this.verticalButtonsPanel.Size = new System.Drawing.Size(82, 169);
            this.verticalButtonsPanel.TabIndex = 1;
            // 
            // btnRemoveCertificate2
            // 
            this.btnRemoveCertificate2.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.controlBindingSource, "CanRemove", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.btnRemoveCertificate2.Location = new System.Drawing.Point(3, 32);
            this.btnRemoveCertificate2.Name = "btnRemoveCertificate2";
            this.btnRemoveCertificate2.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveCertificate2.TabIndex = 1;
            this.btnRemoveCertificate2.Text = "<Remove>";
            this.btnRemoveCertificate2.UseVisualStyleBackColor = true;
            this.btnRemoveCertificate2.Click += new System.EventHandler(this.btnRemoveCertificate_Click);
            // 
            // btnImportCertificate2
            // 
            this.btnImportCertificate2.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.controlBindingSource, "CanImport", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.btnImportCertificate2.Location = new System.Drawing.Point(3, 3);
            this.btnImportCertificate2.Name = "btnImportCertificate2";
            this.btnImportCertificate2.Size = new System.Drawing.Size(75, 23);
            this.btnImportCertificate2.TabIndex = 0;
            this.btnImportCertificate2.Text = "<Import>";
            this.btnImportCertificate2.UseVisualStyleBackColor = true;
            this.btnImportCertificate2.Click += new System.EventHandler(this.btnImportCertificate_Click);
            // 
            // controlBindingSource
            // 
            this.controlBindingSource.DataSource = typeof(Tool.Controls.CertificateImportControlBindingObject);
            // 
            // CertificateImportControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbClientCertificateDetails);
            this.Controls.Add(this.horizontalButtonsPanel);
            this.Controls.Add(this.tipControl1);
            this.Name = "CertificateImportControl";
            this.Size = new System.Drawing.Size(548, 272);
            this.horizontalButtonsPanel.ResumeLayout(false);
            this.gbClientCertificateDetails.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.verticalButtonsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.controlBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
