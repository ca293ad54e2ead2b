/*
 * Edits five OAuth credential values in a WinForms panel and reports every edit to listeners by
 * property name. Each text box and the signature combo route their change events into
 * notifyPropertyChanged, which raises PropertyChanged and then passes the same name to
 * MonoBindings.Write. The access token button hands the WebService property to a GetOAUTHWizard
 * binding object and controller, runs Process, then copies the returned token and secret into
 * their text boxes, which raises their notifications in turn. While WebService is unset, the
 * button does nothing.
 */
namespace Tool.Controls {
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Lanrinex;
    using Tool;

    /// <summary>
    /// Settings panel for OAuth credentials. Every field is exposed as a string property and raises
    /// PropertyChanged on each edit.
    /// </summary>
    public class OpenAuthenticationDetails : UserControl, INotifyPropertyChanged {

      #region MS Designer

      #region Fields

      private IContainer components;

      private TableLayoutPanel mainLayout;
      private Label sharedSecretLabel;
      private Label consumerKeyLabel;
      private TextBox sharedSecretValue;
      private TextBox consumerKeyValue;
      private Label signatureMethod;
      private TextBox accessTokenValue;
      private Button getAccessToken;
      private Label accessTokenLabel;
      private Label tokenSecretLabel;
      private TextBox tokenSecretValue;
      #endregion
      /// <summary>
      /// Hosts the signature combo in layout cell column 1, row 2; the combo fills this panel
      /// instead of sitting directly in the table.
      /// </summary>
      private Panel panelIssueWorkaround;
      /// <summary>
      /// Its items are fixed to three method names in InitializeComponent, and both the click
      /// handler and SelectedIndexChanged compare its Text against the literal RSA-SHA1.
      /// </summary>
      private System.Windows.Forms.ComboBox signatureMethodValue;

      #region Visual Studio Generated Code

        /// <summary>
        /// components is disposed only when disposing is true; the base call then disposes the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 3-column, 5-row table: labels in column 0, inputs in column 1, which takes all
        /// remaining width, and the button in column 2 spanning rows 3 and 4. SuspendLayout and
        /// ResumeLayout bracket the setup so layout runs once at the end.
        /// </summary>
        private void InitializeComponent() {
            this.mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.sharedSecretLabel = new System.Windows.Forms.Label();
            this.consumerKeyLabel = new System.Windows.Forms.Label();
            this.sharedSecretValue = new System.Windows.Forms.TextBox();
            this.consumerKeyValue = new System.Windows.Forms.TextBox();
            this.accessTokenLabel = new System.Windows.Forms.Label();
            this.signatureMethod = new System.Windows.Forms.Label();
            this.getAccessToken = new System.Windows.Forms.Button();
            this.tokenSecretLabel = new System.Windows.Forms.Label();
            this.accessTokenValue = new System.Windows.Forms.TextBox();
            this.tokenSecretValue = new System.Windows.Forms.TextBox();
            this.panelIssueWorkaround = new System.Windows.Forms.Panel();
            this.signatureMethodValue = new System.Windows.Forms.ComboBox();
            this.mainLayout.SuspendLayout();
            this.panelIssueWorkaround.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainLayout
            // 
            this.mainLayout.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.mainLayout.ColumnCount = 3;
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainLayout.Controls.Add(this.sharedSecretLabel, 0, 0);
            this.mainLayout.Controls.Add(this.consumerKeyLabel, 0, 1);
            this.mainLayout.Controls.Add(this.sharedSecretValue, 1, 0);
            this.mainLayout.Controls.Add(this.consumerKeyValue, 1, 1);
            this.mainLayout.Controls.Add(this.accessTokenLabel, 0, 3);
            this.mainLayout.Controls.Add(this.signatureMethod, 0, 2);
            this.mainLayout.Controls.Add(this.getAccessToken, 2, 3);
            this.mainLayout.Controls.Add(this.tokenSecretLabel, 0, 4);
            this.mainLayout.Controls.Add(this.accessTokenValue, 1, 3);
            this.mainLayout.Controls.Add(this.tokenSecretValue, 1, 4);
            this.mainLayout.Controls.Add(this.panelIssueWorkaround, 1, 2);
            this.mainLayout.Location = new System.Drawing.Point(3, 3);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.RowCount = 5;
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20.0008F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20.0008F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20.0008F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 19.9988F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 19.9988F));
            this.mainLayout.Size = new System.Drawing.Size(550, 155);
            this.mainLayout.TabIndex = 3;
            // 
            // sharedSecretLabel
            // 
            this.sharedSecretLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.sharedSecretLabel.AutoSize = true;
            this.sharedSecretLabel.Location = new System.Drawing.Point(19, 9);
            this.sharedSecretLabel.Name = "sharedSecretLabel";
            this.sharedSecretLabel.Size = new System.Drawing.Size(90, 13);
            this.sharedSecretLabel.TabIndex = 1;
            this.sharedSecretLabel.Text = "<Shared Secret:>";
            // 
            // consumerKeyLabel
            // 
            this.consumerKeyLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.consumerKeyLabel.AutoSize = true;
            this.consumerKeyLabel.Location = new System.Drawing.Point(19, 40);
            this.consumerKeyLabel.Name = "consumerKeyLabel";
            this.consumerKeyLabel.Size = new System.Drawing.Size(90, 13);
            this.consumerKeyLabel.TabIndex = 2;
            this.consumerKeyLabel.Text = "<Consumer Key:>";
            // 
            // sharedSecretValue
            // 
            this.sharedSecretValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.sharedSecretValue.Location = new System.Drawing.Point(115, 5);
            this.sharedSecretValue.Name = "sharedSecretValue";
            this.sharedSecretValue.Size = new System.Drawing.Size(306, 20);
            this.sharedSecretValue.TabIndex = 1;
            this.sharedSecretValue.TextChanged += new System.EventHandler(this.sharedSecretValue_TextChanged);
            // 
            // consumerKeyValue
            // 
            this.consumerKeyValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.consumerKeyValue.Location = new System.Drawing.Point(115, 36);
            this.consumerKeyValue.Name = "consumerKeyValue";
            this.consumerKeyValue.Size = new System.Drawing.Size(306, 20);
            this.consumerKeyValue.TabIndex = 2;
            this.consumerKeyValue.TextChanged += new System.EventHandler(this.consumerKeyValue_TextChanged);
            // 
            // accessTokenLabel
            // 
            this.accessTokenLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.accessTokenLabel.AutoSize = true;
            this.accessTokenLabel.Location = new System.Drawing.Point(18, 101);
            this.accessTokenLabel.Name = "accessTokenLabel";
            this.accessTokenLabel.Size = new System.Drawing.Size(91, 13);
            this.accessTokenLabel.TabIndex = 8;
            this.accessTokenLabel.Text = "<Access Token:>";
            // 
            // signatureMethod
            // 
            this.signatureMethod.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.signatureMethod.AutoSize = true;
            this.signatureMethod.Location = new System.Drawing.Point(3, 71);
            this.signatureMethod.Name = "signatureMethod";
            this.signatureMethod.Size = new System.Drawing.Size(106, 13);
            this.signatureMethod.TabIndex = 5;
            this.signatureMethod.Text = "<Signature Method:>";
            // 
            // getAccessToken
            // 
            this.getAccessToken.Dock = System.Windows.Forms.DockStyle.Fill;
            this.getAccessToken.Location = new System.Drawing.Point(427, 96);
            this.getAccessToken.Name = "getAccessToken";
            this.mainLayout.SetRowSpan(this.getAccessToken, 2);
            this.getAccessToken.Size = new System.Drawing.Size(120, 56);
            this.getAccessToken.TabIndex = 7;
            this.getAccessToken.Text = "<Get Access Token\nand Secret>";
            this.getAccessToken.UseVisualStyleBackColor = true;
            this.getAccessToken.Click += new System.EventHandler(this.getAccessToken_Click);
            // 
            // tokenSecretLabel
            // 
            this.tokenSecretLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.tokenSecretLabel.AutoSize = true;
            this.tokenSecretLabel.Location = new System.Drawing.Point(22, 132);
            this.tokenSecretLabel.Name = "tokenSecretLabel";
            this.tokenSecretLabel.Size = new System.Drawing.Size(87, 13);
            this.tokenSecretLabel.TabIndex = 7;
            this.tokenSecretLabel.Text = "<Token Secret:>";
            // 
            // accessTokenValue
            // 
            this.accessTokenValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.accessTokenValue.Location = new System.Drawing.Point(115, 98);
            this.accessTokenValue.Name = "accessTokenValue";
            this.accessTokenValue.Size = new System.Drawing.Size(306, 20);
            this.accessTokenValue.TabIndex = 5;
            this.accessTokenValue.TextChanged += new System.EventHandler(this.accessTokenValue_TextChanged);
            // 
            // tokenSecretValue
            // 
            this.tokenSecretValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tokenSecretValue.Location = new System.Drawing.Point(115, 129);
            this.tokenSecretValue.Name = "tokenSecretValue";
            this.tokenSecretValue.Size = new System.Drawing.Size(306, 20);
            this.tokenSecretValue.TabIndex = 6;
            this.tokenSecretValue.TextChanged += new System.EventHandler(this.tokenSecretValue_TextChanged);
            // 
            // panelIssueWorkaround
            // 
            this.panelIssueWorkaround.Controls.Add(this.signatureMethodValue);
            this.panelIssueWorkaround.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelIssueWorkaround.Location = new System.Drawing.Point(115, 65);
            this.panelIssueWorkaround.Name = "panelIssueWorkaround";
            this.panelIssueWorkaround.Size = new System.Drawing.Size(306, 25);
            this.panelIssueWorkaround.TabIndex = 3;
            // 
            // signatureMethodValue
            // 
            this.signatureMethodValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.signatureMethodValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.signatureMethodValue.FormattingEnabled = true;
            this.signatureMethodValue.Items.AddRange(new object[] {
            "HMAC-SHA1",
            "RSA-SHA1",
            "PLAINTEXT"});
            this.signatureMethodValue.Location = new System.Drawing.Point(0, 0);
            this.signatureMethodValue.Name = "signatureMethodValue";
            this.signatureMethodValue.Size = new System.Drawing.Size(306, 21);
            this.signatureMethodValue.TabIndex = 3;
            this.signatureMethodValue.SelectedIndexChanged += new System.EventHandler(this.signatureMethodValue_SelectedIndexChanged);
            this.signatureMethodValue.TextChanged += new System.EventHandler(this.signatureMethodValue_TextChanged);
            // 
            // OpenAuthenticationDetails
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainLayout);
            this.Name = "OpenAuthenticationDetails";
            this.Size = new System.Drawing.Size(553, 164);
            this.mainLayout.ResumeLayout(false);
            this.mainLayout.PerformLayout();
            this.panelIssueWorkaround.ResumeLayout(false);
            this.ResumeLayout(false);

        }

      #endregion

        #endregion

        /// <summary>
        /// The designer texts in angle brackets are placeholders. They are always replaced here by
        /// localized labels after InitializeComponent has created the controls.
        /// </summary>
        public OpenAuthenticationDetails() {
            // Must run first, because the label fields stay null until InitializeComponent creates
            // them.
            InitializeComponent();
            sharedSecretLabel.Text = Language.Text(LanguageConstants.AUTHENTICATION_SHARED_SECRET);
            consumerKeyLabel.Text = Language.Text(LanguageConstants.AUTHENTICATION_CONSUMER_KEY);
            signatureMethod.Text = Language.Text(LanguageConstants.AUTHENTICATION_SIGNATURE_METHOD);
            accessTokenLabel.Text = Language.Text(LanguageConstants.AUTHENTICATION_ACCESS_TOKEN);
            tokenSecretLabel.Text = Language.Text(LanguageConstants.AUTHENTICATION_TOKEN_SECRET);
            getAccessToken.Text = Language.Text(LanguageConstants.AUTHENTICATION_GET_ACCESS_TOKEN_BUTTON_LABEL);
        }

        /// <summary>
        /// The same instance is passed to a new wizard binding object on every click.
        /// </summary>
        public HttpWebService WebService { get; set; }

        /// <summary>
        /// The setters write to the controls, so assigning a property from code also raises
        /// PropertyChanged through TextChanged.
        /// </summary>
        public string SharedSecret {
            get { return sharedSecretValue.Text; }
            set {
                sharedSecretValue.Text = value;
            }
        }
        public string ConsumerKey {
            get { return consumerKeyValue.Text; }
            set {
                consumerKeyValue.Text = value;
            }
        }
        /// <summary>
        /// Reads and writes the combo's Text rather than its SelectedItem, the same value the click
        /// handler tests.
        /// </summary>
        public string SignatureMethod {
            get { return signatureMethodValue.Text; }
            set {
                signatureMethodValue.Text = value;
            }
        }
        public string AccessToken {
            get { return accessTokenValue.Text; }
            set {
                accessTokenValue.Text = value;
            }
        }
        public string TokenSecret {
            get { return tokenSecretValue.Text; }
            set {
                tokenSecretValue.Text = value;
            }
        }
        
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips the event when nobody subscribes, but MonoBindings.Write still runs
        /// on every call, after any handlers.
        /// </summary>
        private void notifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) { 
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            MonoBindings.Write(this, propertyName);
        }

        #endregion

        private void getAccessToken_Click(object sender, EventArgs e) {
            // Without a WebService the click does nothing and shows no message.
            if (WebService != null) {
                // Empty text means no item is selected, for example on first display before the
                // user picks a method.
                if (string.IsNullOrEmpty(signatureMethodValue.Text)) {
                    MessageBox.Show(Language.Text(LanguageConstants.MESSAGE_SIGNAUTRE_METHOD_REQUIRED), Language.Text(LanguageConstants.MESSAGE_TITLE_GET_ACCESS_TOKEN_FAILED), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // This check runs even though the button is disabled for RSA-SHA1, because Enabled
                // changes only on SelectedIndexChanged.
                if (signatureMethodValue.Text == "RSA-SHA1") {
                    MessageBox.Show(Language.Text(LanguageConstants.MESSAGE_RSA_NOT_SUPPORTED), Language.Text(LanguageConstants.MESSAGE_TITLE_GET_ACCESS_TOKEN_FAILED), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // A fresh binding object and controller are built on each click, so no wizard
                // state carries over between runs.
                GetOAUTHWizard.GetOAUTHWizardBindingObject bindingObject = new GetOAUTHWizard.GetOAUTHWizardBindingObject(WebService);
                GetOAUTHWizard.GetOAUTHWizardController controller = new GetOAUTHWizard.GetOAUTHWizardController(bindingObject);
                // The token fields are read only after Process returns.
                controller.Process();

                // A null Value becomes an empty string. These writes raise AccessToken and
                // TokenSecret notifications.
                accessTokenValue.Text = ((SimpleParameter)bindingObject.Parameters.AccessToken).Value ?? "";
                // The casts throw if either parameter is not a SimpleParameter.
                tokenSecretValue.Text = ((SimpleParameter)bindingObject.Parameters.TokenSecret).Value ?? "";
            }
        }

        /// <summary>
        /// Each TextChanged handler passes the name of the public property backed by that control;
        /// a misspelled name would notify a property that does not exist.
        /// </summary>
        private void tokenSecretValue_TextChanged(object sender, EventArgs e) {
            notifyPropertyChanged("TokenSecret");
        }

        private void sharedSecretValue_TextChanged(object sender, EventArgs e) {
            notifyPropertyChanged("SharedSecret");
        }

        private void consumerKeyValue_TextChanged(object sender, EventArgs e) {
            notifyPropertyChanged("ConsumerKey");
        }

        private void signatureMethodValue_SelectedIndexChanged(object sender, EventArgs e) {
            // This keeps the button disabled while RSA-SHA1 is selected, since RSA signing is
            // rejected.
            getAccessToken.Enabled = signatureMethodValue.Text != "RSA-SHA1";
            // Enabled is updated before listeners are notified, so a handler that reads the button
            // sees the new state.
            notifyPropertyChanged("SignatureMethod");
        }

        /// <summary>
        /// SignatureMethod is also notified from SelectedIndexChanged, so a single selection can
        /// raise it twice. Subscribers must tolerate duplicate notifications.
        /// </summary>
        private void signatureMethodValue_TextChanged(object sender, EventArgs e) {
            notifyPropertyChanged("SignatureMethod");
        }

        private void accessTokenValue_TextChanged(object sender, EventArgs e) {
            notifyPropertyChanged("AccessToken");
        }

    }

}
