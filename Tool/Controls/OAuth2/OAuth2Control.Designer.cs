namespace Tool.Controls.OAuth2
{
    using System;
    using System.Windows.Forms;

    using System.Collections.Generic;

    public partial class OAuth2Control {
        private System.Windows.Forms.BindingSource modelBindingSource;
        private System.Windows.Forms.BindingSource lanrinexBindingSource;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.TextBox txtRefreshToken;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox txtAuthToken;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox txtExtractURL;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox cmbGrantType;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox txtOAuth2TokentExchangeEndpointURL;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtAuthorisationEndpointURL;
        private System.Windows.Forms.TextBox txtRedirectionURL;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cmbRedirectionMethod;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtRequiredScope;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtClientSecret;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtClientID;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnAuthorise;
        private System.Windows.Forms.CheckBox cbUseJSON;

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
            if (disposing && (this.components != null)) {
                this.components.Dispose();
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
            this.modelBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbUseJSON = new System.Windows.Forms.CheckBox();
            this.btnHelp = new System.Windows.Forms.Button();
            this.txtRefreshToken = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.txtAuthToken = new System.Windows.Forms.TextBox();
            this.label24 = new System.Windows.Forms.Label();
            this.txtExtractURL = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.cmbGrantType = new System.Windows.Forms.ComboBox();
            this.label19 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label16 = new System.Windows.Forms.Label();
            this.txtOAuth2TokentExchangeEndpointURL = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtAuthorisationEndpointURL = new System.Windows.Forms.TextBox();
            this.txtRedirectionURL = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.cmbRedirectionMethod = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtRequiredScope = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtClientSecret = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtClientID = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnAuthorise = new System.Windows.Forms.Button();
            this.lanrinexBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.modelBindingSource)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lanrinexBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.cbUseJSON);
            this.panel1.Controls.Add(this.btnHelp);
            this.panel1.Controls.Add(this.txtRefreshToken);
            this.panel1.Controls.Add(this.label23);
            this.panel1.Controls.Add(this.txtAuthToken);
            this.panel1.Controls.Add(this.label24);
            this.panel1.Controls.Add(this.txtExtractURL);
            this.panel1.Controls.Add(this.label20);
            this.panel1.Controls.Add(this.cmbGrantType);
            this.panel1.Controls.Add(this.label19);
            this.panel1.Controls.Add(this.numericUpDown1);
            this.panel1.Controls.Add(this.label16);
            this.panel1.Controls.Add(this.txtOAuth2TokentExchangeEndpointURL);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.txtAuthorisationEndpointURL);
            this.panel1.Controls.Add(this.txtRedirectionURL);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.cmbRedirectionMethod);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.txtRequiredScope);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.txtClientSecret);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.txtClientID);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.btnAuthorise);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(552, 501);
            this.panel1.TabIndex = 0;
            // 
            // cbUseJSON
            // 
            this.cbUseJSON.AutoSize = true;
            this.cbUseJSON.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.modelBindingSource, "UseJSON", true));
            this.cbUseJSON.Location = new System.Drawing.Point(237, 137);
            this.cbUseJSON.Name = "cbUseJSON";
            this.cbUseJSON.Size = new System.Drawing.Size(108, 17);
            this.cbUseJSON.TabIndex = 5;
            this.cbUseJSON.Text = "Use JSON format";
            this.cbUseJSON.UseVisualStyleBackColor = true;
            this.cbUseJSON.CheckedChanged += new System.EventHandler(this.cbUseJSON_CheckedChanged);
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(381, 438);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(75, 23);
            this.btnHelp.TabIndex = 14;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // txtRefreshToken
            // 
            this.txtRefreshToken.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRefreshToken.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "RefreshTokenVariable", true));
            this.txtRefreshToken.Location = new System.Drawing.Point(237, 415);
            this.txtRefreshToken.MaxLength = 4096;
            this.txtRefreshToken.Name = "txtRefreshToken";
            this.txtRefreshToken.Size = new System.Drawing.Size(298, 20);
            this.txtRefreshToken.TabIndex = 13;
            this.txtRefreshToken.TextChanged += new System.EventHandler(this.txtRefreshToken_TextChanged);
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(19, 418);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(122, 13);
            this.label23.TabIndex = 123;
            this.label23.Text = "Refresh Token Variable:";
            // 
            // txtAuthToken
            // 
            this.txtAuthToken.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAuthToken.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "AccessTokenVariable", true));
            this.txtAuthToken.Location = new System.Drawing.Point(237, 388);
            this.txtAuthToken.MaxLength = 4096;
            this.txtAuthToken.Name = "txtAuthToken";
            this.txtAuthToken.Size = new System.Drawing.Size(298, 20);
            this.txtAuthToken.TabIndex = 12;
            this.txtAuthToken.TextChanged += new System.EventHandler(this.txtAuthToken_TextChanged);
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(19, 391);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(120, 13);
            this.label24.TabIndex = 121;
            this.label24.Text = "Access Token Variable:";
            // 
            // txtExtractURL
            // 
            this.txtExtractURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExtractURL.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "ExtractUrl", true));
            this.txtExtractURL.Location = new System.Drawing.Point(237, 224);
            this.txtExtractURL.MaxLength = 4096;
            this.txtExtractURL.Name = "txtExtractURL";
            this.txtExtractURL.Size = new System.Drawing.Size(296, 20);
            this.txtExtractURL.TabIndex = 8;
            this.txtExtractURL.TextChanged += new System.EventHandler(this.txtExtractURL_TextChanged);
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(17, 227);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(68, 13);
            this.label20.TabIndex = 119;
            this.label20.Text = "Extract URL:";
            // 
            // cmbGrantType
            // 
            this.cmbGrantType.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", this.modelBindingSource, "GrantType", true));
            this.cmbGrantType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbGrantType.Enabled = false;
            this.cmbGrantType.FormattingEnabled = true;
            this.cmbGrantType.Items.AddRange(new object[] {
            "Authorisation Code Grant",
            "Implicit Grant",
            "Client Credentials"});
            this.cmbGrantType.Location = new System.Drawing.Point(237, 299);
            this.cmbGrantType.Name = "cmbGrantType";
            this.cmbGrantType.Size = new System.Drawing.Size(171, 21);
            this.cmbGrantType.TabIndex = 10;
            this.cmbGrantType.SelectedIndexChanged += new System.EventHandler(this.cmbGrantType_SelectedIndexChanged);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(17, 302);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(59, 13);
            this.label19.TabIndex = 117;
            this.label19.Text = "Grant type:";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.modelBindingSource, "PortNumber", true));
            this.numericUpDown1.Location = new System.Drawing.Point(237, 254);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(90, 20);
            this.numericUpDown1.TabIndex = 9;
            this.numericUpDown1.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
            this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(17, 256);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(86, 13);
            this.label16.TabIndex = 115;
            this.label16.Text = "Redirection Port:";
            // 
            // txtOAuth2TokentExchangeEndpointURL
            // 
            this.txtOAuth2TokentExchangeEndpointURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOAuth2TokentExchangeEndpointURL.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "OAuth2TokenExchangeEndpointUrl", true));
            this.txtOAuth2TokentExchangeEndpointURL.Location = new System.Drawing.Point(237, 111);
            this.txtOAuth2TokentExchangeEndpointURL.MaxLength = 4096;
            this.txtOAuth2TokentExchangeEndpointURL.Name = "txtOAuth2TokentExchangeEndpointURL";
            this.txtOAuth2TokentExchangeEndpointURL.Size = new System.Drawing.Size(298, 20);
            this.txtOAuth2TokentExchangeEndpointURL.TabIndex = 4;
            this.txtOAuth2TokentExchangeEndpointURL.TextChanged += new System.EventHandler(this.txtOAuth2TokentExchangeEndpointURL_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 118);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(213, 13);
            this.label2.TabIndex = 114;
            this.label2.Text = "OAuth 2.0 Token Exchange Endpoint URL:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(141, 13);
            this.label1.TabIndex = 113;
            this.label1.Text = "Authorisation Endpoint URL:";
            // 
            // txtAuthorisationEndpointURL
            // 
            this.txtAuthorisationEndpointURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAuthorisationEndpointURL.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "AuthorisationEndpointUrl", true));
            this.txtAuthorisationEndpointURL.Location = new System.Drawing.Point(237, 85);
            this.txtAuthorisationEndpointURL.MaxLength = 4096;
            this.txtAuthorisationEndpointURL.Name = "txtAuthorisationEndpointURL";
            this.txtAuthorisationEndpointURL.Size = new System.Drawing.Size(298, 20);
            this.txtAuthorisationEndpointURL.TabIndex = 3;
            this.txtAuthorisationEndpointURL.TextChanged += new System.EventHandler(this.txtAuthorisationEndpointURL_TextChanged);
            // 
            // txtRedirectionURL
            // 
            this.txtRedirectionURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRedirectionURL.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "RedirectionUrl", true));
            this.txtRedirectionURL.Location = new System.Drawing.Point(237, 197);
            this.txtRedirectionURL.MaxLength = 4096;
            this.txtRedirectionURL.Name = "txtRedirectionURL";
            this.txtRedirectionURL.Size = new System.Drawing.Size(296, 20);
            this.txtRedirectionURL.TabIndex = 7;
            this.txtRedirectionURL.TextChanged += new System.EventHandler(this.txtRedirectionURL_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(17, 200);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(89, 13);
            this.label7.TabIndex = 112;
            this.label7.Text = "Redirection URL:";
            // 
            // cmbRedirectionMethod
            // 
            this.cmbRedirectionMethod.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", this.modelBindingSource, "RedirectionMethod", true));
            this.cmbRedirectionMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRedirectionMethod.FormattingEnabled = true;
            this.cmbRedirectionMethod.Items.AddRange(new object[] {
            "OOB (Out of Band)",
            "Localhost Port",
            "URL Extract"});
            this.cmbRedirectionMethod.Location = new System.Drawing.Point(237, 165);
            this.cmbRedirectionMethod.Name = "cmbRedirectionMethod";
            this.cmbRedirectionMethod.Size = new System.Drawing.Size(171, 21);
            this.cmbRedirectionMethod.TabIndex = 6;
            this.cmbRedirectionMethod.SelectedIndexChanged += new System.EventHandler(this.cmbRedirectionMethod_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 173);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(103, 13);
            this.label6.TabIndex = 111;
            this.label6.Text = "Redirection Method:";
            // 
            // txtRequiredScope
            // 
            this.txtRequiredScope.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "RequiredScope", true));
            this.txtRequiredScope.Location = new System.Drawing.Point(237, 343);
            this.txtRequiredScope.MaxLength = 255;
            this.txtRequiredScope.Multiline = true;
            this.txtRequiredScope.Name = "txtRequiredScope";
            this.txtRequiredScope.Size = new System.Drawing.Size(279, 20);
            this.txtRequiredScope.TabIndex = 11;
            this.txtRequiredScope.TextChanged += new System.EventHandler(this.txtRequiredScope_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 343);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 13);
            this.label5.TabIndex = 110;
            this.label5.Text = "Required Scope:";
            // 
            // txtClientSecret
            // 
            this.txtClientSecret.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtClientSecret.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "ClientSecret", true));
            this.txtClientSecret.Location = new System.Drawing.Point(237, 34);
            this.txtClientSecret.MaxLength = 255;
            this.txtClientSecret.Name = "txtClientSecret";
            this.txtClientSecret.Size = new System.Drawing.Size(296, 20);
            this.txtClientSecret.TabIndex = 2;
            this.txtClientSecret.TextChanged += new System.EventHandler(this.txtClientSecret_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 41);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 107;
            this.label4.Text = "Client Secret:";
            // 
            // txtClientID
            // 
            this.txtClientID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtClientID.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.modelBindingSource, "ClientID", true));
            this.txtClientID.Location = new System.Drawing.Point(237, 8);
            this.txtClientID.MaxLength = 255;
            this.txtClientID.Name = "txtClientID";
            this.txtClientID.Size = new System.Drawing.Size(296, 20);
            this.txtClientID.TabIndex = 1;
            this.txtClientID.TextChanged += new System.EventHandler(this.txtClientID_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 13);
            this.label3.TabIndex = 105;
            this.label3.Text = "Client ID:";
            // 
            // btnAuthorise
            // 
            this.btnAuthorise.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAuthorise.Location = new System.Drawing.Point(462, 438);
            this.btnAuthorise.Name = "btnAuthorise";
            this.btnAuthorise.Size = new System.Drawing.Size(75, 23);
            this.btnAuthorise.TabIndex = 15;
            this.btnAuthorise.Text = "Authorise";
            this.btnAuthorise.UseVisualStyleBackColor = true;
            this.btnAuthorise.Click += new System.EventHandler(this.btnAuthorise_Click);
            // 
            // lanrinexBindingSource
            // 
            this.lanrinexBindingSource.DataSource = typeof(Lanrinex.HttpWebService);
            // 
            // OAuth2Control
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "OAuth2Control";
            this.Size = new System.Drawing.Size(552, 501);
            this.Load += new System.EventHandler(this.OAuth2Control_Load);
            ((System.ComponentModel.ISupportInitialize)(this.modelBindingSource)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lanrinexBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
