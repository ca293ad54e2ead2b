/*
 * Four-page wizard form for obtaining an OAuth access token. Each page is a panel tagged with its
 * number, and SetVisiblePage shows only the panel whose tag matches. The base dialog's buttons are
 * repurposed: ok is Back, cancel is Next or Finish, and close ends the wizard. Each button
 * forwards to the controller, and the form then enables buttons from CurrentPage and the current
 * page's text box.
 */
using System;
using System.Windows.Forms;
using Tool.Resources;

namespace Tool.GetOAUTHWizard
{
  public class GetOAUTHWizardForm : BaseForm
  {
    private GetOAUTHWizardController _controller;
    private GetOAUTHWizardBindingObject _bo;
    private System.ComponentModel.IContainer components;
    private GroupBox obtainRequestTokenGroupBox;
    private Panel firstPagePanel;
    private talridor.TipControl.TipControl firstPageTip;
    private Panel fourthPagePanel;
    private Button advancedButtonPage4;
    private Label accessTokenURLLabel;
    private talridor.TipControl.TipControl fourthPageTip;
    private Panel thirdPagePanel;
    private Label verificationCodeLabel;
    private Label URLLabel;
    private talridor.TipControl.TipControl thirdPageTip;
    private Panel secondPagePanel;
    private Button advancedButtonPage2;
    private Label authorizeTokenURLLabel;
    private talridor.TipControl.TipControl secondPageTip;
    private Button advancedButton;
    private Label getRequestTokenRootLabel;
    internal TextBox accessTokenURL;
    internal TextBox verificationCode;
    internal TextBox authorizeTokenURLPage3;
    internal TextBox authorizeTokenURL;
    internal TextBox requestTokenURL;
    internal LinkLabel verificationCodeLink;
    /// <summary>
    /// Updated by SetVisiblePage and read after each controller call to decide which buttons to
    /// enable.
    /// </summary>
    internal uint CurrentPage { get; set; }

    public GetOAUTHWizardForm(
      GetOAUTHWizardController controller, 
      GetOAUTHWizardBindingObject bo)
      : base(controller)
    {
      InitializeComponent();
      _bo = bo;
      _controller = controller;
      UpdateCaptions();
      SetVisiblePage(1);
      // Back and Next start disabled, because page 1 has no previous page and Next waits for text
      // to be entered.
      ok.Enabled = false;
      cancel.Enabled = false;
      close.Visible = true;
      // Clearing the button's dialog result stops a Next click from closing the form.
      cancel.DialogResult = DialogResult.None;
    }

    public void SetVisiblePage(uint pageNumber)
    {
      var page1 = new Panel[] { firstPagePanel, secondPagePanel, thirdPagePanel, fourthPagePanel };
      foreach (var pageTabPage in page1)
      {
        // Tags "1" to "4" are set in InitializeComponent; a panel without a numeric Tag would make
        // int.Parse throw.
        if (int.Parse(pageTabPage.Tag.ToString()) == pageNumber)
        {
          pageTabPage.Visible = true;
        }
        else
        {
          pageTabPage.Visible = false;
        }
      }
      CurrentPage = pageNumber;
    }

    private void verificationCodeLink_LinkClicked(
      object sender, 
      LinkLabelLinkClickedEventArgs e)
    {
      _controller.OnBrowserLinkClicked(e);
    }

    /// <summary>
    /// Passing true relabels the Next button as Finish, and false restores Next.
    /// </summary>
    internal void UpdateNextButtonCaption(bool isFinish)
    {
      if (isFinish)
      {
        cancel.Text = Language.Text(LanguageConstants.Finish);
      }
      else
      {
        cancel.Text = Language.Text(LanguageConstants.Next);
      }
    }

    private void UpdateCaptions()
    {
      firstPageTip.TipText = Language.Text(LanguageConstants.FirstPageGetOAuthAccessTokenWizardTip);
      secondPageTip.TipText = Language.Text(LanguageConstants.SecondPageGetOAuthAccessTokenWizardTip);
      thirdPageTip.TipText = Language.Text(LanguageConstants.ThirdPageGetOAuthAccessTokenWizardTip);
      fourthPageTip.TipText = Language.Text(LanguageConstants.FourthPageGetOAuthAccessTokenWizardTip);
      advancedButton.Text = Language.Text(LanguageConstants.AdvancedCustomSettings);
      advancedButtonPage2.Text = Language.Text(LanguageConstants.AdvancedCustomSettings);
      advancedButtonPage4.Text = Language.Text(LanguageConstants.AdvancedCustomSettings);
      getRequestTokenRootLabel.Text = Language.Text(LanguageConstants.GetRequestTokenURL);
      authorizeTokenURLLabel.Text = Language.Text(LanguageConstants.AuthorizeRequestTokenURL);
      URLLabel.Text = Language.Text(LanguageConstants.AuthorizeRequestTokenURL_3);
      verificationCodeLabel.Text = Language.Text(LanguageConstants.VerificationCode);
      verificationCodeLink.Text = Language.Text(LanguageConstants.LaunchWebBrowserToAuthorizeToken);
      accessTokenURLLabel.Text = Language.Text(LanguageConstants.GetAccessTokenUrl);
      close.Text = Language.Text(LanguageConstants.CloseButton);
      cancel.Text = Language.Text(LanguageConstants.Next);
      ok.Text = Language.Text(LanguageConstants.Back);
      obtainRequestTokenGroupBox.Text = Language.Text(LanguageConstants.ObtainRequestToken);
      Text = Language.Text(LanguageConstants.GetOAuthAccessTokenWizardTitle);
    }

    protected override void OnOkButton()
    {
      _controller.OnPreviousClicked();
      // CurrentPage is read after the controller has handled the step, so Back is disabled once
      // page 1 is showing.
      if (CurrentPage == 1)
      {
        ok.Enabled = false;
      }
      else
      {
        ok.Enabled = true;
      }
      cancel.Enabled = true;
      cancel.Text = Language.Text(LanguageConstants.Next);
    }

    protected override void OnCancelButton()
    {
      _controller.OnNextClicked();
      // After the controller handles Next, Next is re-enabled only when the shown page's bound
      // text box is not empty; page 1 leaves both buttons as they were.
      switch (CurrentPage)
      {
        case 1:
          break;
        case 2:
          cancel.Enabled = !string.IsNullOrEmpty(authorizeTokenURL.Text);
          ok.Enabled = true;
          break;
        case 3:
          cancel.Enabled = !string.IsNullOrEmpty(verificationCode.Text);
          ok.Enabled = true;
          break;
        case 4:
          cancel.Enabled = !string.IsNullOrEmpty(accessTokenURL.Text);
          ok.Enabled = true;
          break;
        default:
          break;
      }
    }

    protected override void OnCloseButton()
    {
      // The controller is told of the cancel before the base class handles closing.
      _controller.OnCancel();
      base.OnCloseButton();
    }

    private void OnTextChanged(
      object sender, 
      EventArgs e)
    {
      // This handler is shared by the four bound text boxes, and whitespace-only text counts as
      // empty, so "  " disables Next.
      if (!string.IsNullOrEmpty((sender as TextBox).Text.Trim()))
      {
        cancel.Enabled = true;
      }
      else
      {
        cancel.Enabled = false;
      }
    }

    private void advancedButton_Click(
      object sender, 
      EventArgs e)
    {
      _controller.OnAdvanedClicked();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Places the four page panels at the same spot in one group box, so visibility alone decides
    /// which one shows. It binds four text boxes to binding-object properties and wires the three
    /// advanced buttons to one handler. Captions in angle brackets are replaced at runtime by
    /// UpdateCaptions, and AcceptButton and CancelButton are cleared.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(GetOAUTHWizardForm));
      obtainRequestTokenGroupBox = new GroupBox();
      fourthPagePanel = new Panel();
      advancedButtonPage4 = new Button();
      accessTokenURL = new TextBox();
      accessTokenURLLabel = new Label();
      fourthPageTip = new talridor.TipControl.TipControl();
      firstPagePanel = new Panel();
      advancedButton = new Button();
      requestTokenURL = new TextBox();
      getRequestTokenRootLabel = new Label();
      firstPageTip = new talridor.TipControl.TipControl();
      secondPagePanel = new Panel();
      advancedButtonPage2 = new Button();
      authorizeTokenURL = new TextBox();
      authorizeTokenURLLabel = new Label();
      secondPageTip = new talridor.TipControl.TipControl();
      thirdPagePanel = new Panel();
      verificationCodeLink = new LinkLabel();
      verificationCode = new TextBox();
      verificationCodeLabel = new Label();
      authorizeTokenURLPage3 = new TextBox();
      URLLabel = new Label();
      thirdPageTip = new talridor.TipControl.TipControl();
      ((System.ComponentModel.ISupportInitialize)BindingObject).BeginInit();
      obtainRequestTokenGroupBox.SuspendLayout();
      fourthPagePanel.SuspendLayout();
      firstPagePanel.SuspendLayout();
      secondPagePanel.SuspendLayout();
      thirdPagePanel.SuspendLayout();
      SuspendLayout();
      // 
      // BindingObject
      // 
      BindingObject.DataSource = typeof(GetOAUTHWizardBindingObject);
      // 
      // obtainRequestTokenGroupBox
      // 
      obtainRequestTokenGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      obtainRequestTokenGroupBox.Controls.Add(fourthPagePanel);
      obtainRequestTokenGroupBox.Controls.Add(firstPagePanel);
      obtainRequestTokenGroupBox.Controls.Add(secondPagePanel);
      obtainRequestTokenGroupBox.Controls.Add(thirdPagePanel);
      obtainRequestTokenGroupBox.Location = new System.Drawing.Point(5, 13);
      obtainRequestTokenGroupBox.Name = "obtainRequestTokenGroupBox";
      obtainRequestTokenGroupBox.Size = new System.Drawing.Size(742, 417);
      obtainRequestTokenGroupBox.TabIndex = 0;
      obtainRequestTokenGroupBox.TabStop = false;
      obtainRequestTokenGroupBox.Text = "<Obtain Request Token:>";
      // 
      // fourthPagePanel
      // 
      fourthPagePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      fourthPagePanel.Controls.Add(advancedButtonPage4);
      fourthPagePanel.Controls.Add(accessTokenURL);
      fourthPagePanel.Controls.Add(accessTokenURLLabel);
      fourthPagePanel.Controls.Add(fourthPageTip);
      fourthPagePanel.Location = new System.Drawing.Point(4, 16);
      fourthPagePanel.Name = "fourthPagePanel";
      fourthPagePanel.Size = new System.Drawing.Size(730, 389);
      fourthPagePanel.TabIndex = 6;
      fourthPagePanel.Tag = "4";
      // 
      // advancedButtonPage4
      // 
      advancedButtonPage4.Location = new System.Drawing.Point(145, 103);
      advancedButtonPage4.Name = "advancedButtonPage4";
      advancedButtonPage4.Size = new System.Drawing.Size(167, 23);
      advancedButtonPage4.TabIndex = 5;
      advancedButtonPage4.Text = "<Advanced / Custom Settings>";
      advancedButtonPage4.UseVisualStyleBackColor = true;
      advancedButtonPage4.Click += new EventHandler(advancedButton_Click);
      // 
      // accessTokenURL
      // 
      accessTokenURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      accessTokenURL.DataBindings.Add(new Binding("Text", BindingObject, "GetAccessTokenURL", true));
      accessTokenURL.Location = new System.Drawing.Point(145, 74);
      accessTokenURL.MaxLength = 1024;
      accessTokenURL.Name = "accessTokenURL";
      accessTokenURL.Size = new System.Drawing.Size(580, 20);
      accessTokenURL.TabIndex = 4;
      accessTokenURL.TextChanged += new EventHandler(OnTextChanged);
      // 
      // accessTokenURLLabel
      // 
      accessTokenURLLabel.AutoSize = true;
      accessTokenURLLabel.Location = new System.Drawing.Point(3, 77);
      accessTokenURLLabel.Name = "accessTokenURLLabel";
      accessTokenURLLabel.Size = new System.Drawing.Size(136, 13);
      accessTokenURLLabel.TabIndex = 3;
      accessTokenURLLabel.Text = "<Get Access Token URL:>";
      // 
      // fourthPageTip
      // 
      fourthPageTip.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      fourthPageTip.BackColor = System.Drawing.SystemColors.Control;
      fourthPageTip.Location = new System.Drawing.Point(4, 4);
      fourthPageTip.Name = "fourthPageTip";
      fourthPageTip.Size = new System.Drawing.Size(721, 67);
      fourthPageTip.TabIndex = 0;
      fourthPageTip.TipText = resources.GetString("fourthPageTip.TipText");
      // 
      // firstPagePanel
      // 
      firstPagePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      firstPagePanel.Controls.Add(advancedButton);
      firstPagePanel.Controls.Add(requestTokenURL);
      firstPagePanel.Controls.Add(getRequestTokenRootLabel);
      firstPagePanel.Controls.Add(firstPageTip);
      firstPagePanel.Location = new System.Drawing.Point(4, 16);
      firstPagePanel.Name = "firstPagePanel";
      firstPagePanel.Size = new System.Drawing.Size(730, 389);
      firstPagePanel.TabIndex = 1;
      firstPagePanel.Tag = "1";
      // 
      // advancedButton
      // 
      advancedButton.Location = new System.Drawing.Point(171, 97);
      advancedButton.Name = "advancedButton";
      advancedButton.Size = new System.Drawing.Size(170, 23);
      advancedButton.TabIndex = 3;
      advancedButton.Text = "<Advanced/Custom Settings>";
      advancedButton.UseVisualStyleBackColor = true;
      advancedButton.Click += new EventHandler(advancedButton_Click);
      // 
      // requestTokenURL
      // 
      requestTokenURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      requestTokenURL.DataBindings.Add(new Binding("Text", BindingObject, "RequestTokenRoot", true));
      requestTokenURL.Location = new System.Drawing.Point(171, 71);
      requestTokenURL.MaxLength = 16384;
      requestTokenURL.Name = "requestTokenURL";
      requestTokenURL.Size = new System.Drawing.Size(554, 20);
      requestTokenURL.TabIndex = 2;
      requestTokenURL.TextChanged += new EventHandler(OnTextChanged);
      // 
      // getRequestTokenRootLabel
      // 
      getRequestTokenRootLabel.AutoSize = true;
      getRequestTokenRootLabel.Location = new System.Drawing.Point(3, 77);
      getRequestTokenRootLabel.Name = "getRequestTokenRootLabel";
      getRequestTokenRootLabel.Size = new System.Drawing.Size(162, 13);
      getRequestTokenRootLabel.TabIndex = 1;
      getRequestTokenRootLabel.Text = "<Get Request Token URL root:>";
      // 
      // firstPageTip
      // 
      firstPageTip.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      firstPageTip.BackColor = System.Drawing.SystemColors.Control;
      firstPageTip.Location = new System.Drawing.Point(4, 4);
      firstPageTip.Name = "firstPageTip";
      firstPageTip.Size = new System.Drawing.Size(721, 67);
      firstPageTip.TabIndex = 0;
      firstPageTip.TipText = "<There are 3 stages to obtainning an Open Authentication access token.\\r\\n Here, first a request is obtained.\\r\\n Enter the Request Token URL as defined in the API documentation and click next.";
      // 
      // secondPagePanel
      // 
      secondPagePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      secondPagePanel.Controls.Add(advancedButtonPage2);
      secondPagePanel.Controls.Add(authorizeTokenURL);
      secondPagePanel.Controls.Add(authorizeTokenURLLabel);
      secondPagePanel.Controls.Add(secondPageTip);
      secondPagePanel.Location = new System.Drawing.Point(4, 16);
      secondPagePanel.Name = "secondPagePanel";
      secondPagePanel.Size = new System.Drawing.Size(730, 389);
      secondPagePanel.TabIndex = 4;
      secondPagePanel.Tag = "2";
      // 
      // advancedButtonPage2
      // 
      advancedButtonPage2.Location = new System.Drawing.Point(171, 113);
      advancedButtonPage2.Name = "advancedButtonPage2";
      advancedButtonPage2.Size = new System.Drawing.Size(170, 23);
      advancedButtonPage2.TabIndex = 3;
      advancedButtonPage2.Text = "<Advanced/Custom Settings>";
      advancedButtonPage2.UseVisualStyleBackColor = true;
      advancedButtonPage2.Click += new EventHandler(advancedButton_Click);
      // 
      // authorizeTokenURL
      // 
      authorizeTokenURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      authorizeTokenURL.DataBindings.Add(new Binding("Text", BindingObject, "AuthorizeTokenURL", true));
      authorizeTokenURL.Location = new System.Drawing.Point(171, 90);
      authorizeTokenURL.MaxLength = 16384;
      authorizeTokenURL.Name = "authorizeTokenURL";
      authorizeTokenURL.Size = new System.Drawing.Size(546, 20);
      authorizeTokenURL.TabIndex = 2;
      authorizeTokenURL.TextChanged += new EventHandler(OnTextChanged);
      // 
      // authorizeTokenURLLabel
      // 
      authorizeTokenURLLabel.AutoSize = true;
      authorizeTokenURLLabel.Location = new System.Drawing.Point(3, 74);
      authorizeTokenURLLabel.Name = "authorizeTokenURLLabel";
      authorizeTokenURLLabel.Size = new System.Drawing.Size(233, 13);
      authorizeTokenURLLabel.TabIndex = 1;
      authorizeTokenURLLabel.Text = "<Login/Authorize Request Token service URL>";
      // 
      // secondPageTip
      // 
      secondPageTip.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      secondPageTip.BackColor = System.Drawing.SystemColors.Control;
      secondPageTip.Location = new System.Drawing.Point(4, 4);
      secondPageTip.Name = "secondPageTip";
      secondPageTip.Size = new System.Drawing.Size(721, 67);
      secondPageTip.TabIndex = 0;
      secondPageTip.TipText = "<The server has provided a temporary request token.\\r\\nNow a URL needs to be generated to allow the user to authorise it.\\r\\nEnter the URL of the web service Login/Authorize Request token service.>";
      // 
      // thirdPagePanel
      // 
      thirdPagePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      thirdPagePanel.Controls.Add(verificationCodeLink);
      thirdPagePanel.Controls.Add(verificationCode);
      thirdPagePanel.Controls.Add(verificationCodeLabel);
      thirdPagePanel.Controls.Add(authorizeTokenURLPage3);
      thirdPagePanel.Controls.Add(URLLabel);
      thirdPagePanel.Controls.Add(thirdPageTip);
      thirdPagePanel.Location = new System.Drawing.Point(4, 16);
      thirdPagePanel.Name = "thirdPagePanel";
      thirdPagePanel.Size = new System.Drawing.Size(730, 389);
      thirdPagePanel.TabIndex = 5;
      thirdPagePanel.Tag = "3";
      // 
      // verificationCodeLink
      // 
      verificationCodeLink.AutoSize = true;
      verificationCodeLink.Location = new System.Drawing.Point(111, 97);
      verificationCodeLink.Name = "verificationCodeLink";
      verificationCodeLink.Size = new System.Drawing.Size(210, 13);
      verificationCodeLink.TabIndex = 5;
      verificationCodeLink.TabStop = true;
      verificationCodeLink.Text = "<Launch Web Browser to authorize token>";
      verificationCodeLink.LinkClicked += new LinkLabelLinkClickedEventHandler(verificationCodeLink_LinkClicked);
      // 
      // verificationCode
      // 
      verificationCode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      verificationCode.DataBindings.Add(new Binding("Text", BindingObject, "VerificationCode", true));
      verificationCode.Location = new System.Drawing.Point(114, 135);
      verificationCode.MaxLength = 1024;
      verificationCode.Name = "verificationCode";
      verificationCode.Size = new System.Drawing.Size(526, 20);
      verificationCode.TabIndex = 4;
      verificationCode.TextChanged += new EventHandler(OnTextChanged);
      // 
      // verificationCodeLabel
      // 
      verificationCodeLabel.AutoSize = true;
      verificationCodeLabel.Location = new System.Drawing.Point(9, 138);
      verificationCodeLabel.Name = "verificationCodeLabel";
      verificationCodeLabel.Size = new System.Drawing.Size(99, 13);
      verificationCodeLabel.TabIndex = 3;
      verificationCodeLabel.Text = "<Verification Code>";
      // 
      // authorizeTokenURLPage3
      // 
      authorizeTokenURLPage3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      authorizeTokenURLPage3.Location = new System.Drawing.Point(114, 71);
      authorizeTokenURLPage3.MaxLength = 16384;
      authorizeTokenURLPage3.Name = "authorizeTokenURLPage3";
      authorizeTokenURLPage3.ReadOnly = true;
      authorizeTokenURLPage3.Size = new System.Drawing.Size(526, 20);
      authorizeTokenURLPage3.TabIndex = 2;
      // 
      // URLLabel
      // 
      URLLabel.AutoSize = true;
      URLLabel.Location = new System.Drawing.Point(67, 74);
      URLLabel.Name = "URLLabel";
      URLLabel.Size = new System.Drawing.Size(41, 13);
      URLLabel.TabIndex = 1;
      URLLabel.Text = "<URL>";
      // 
      // thirdPageTip
      // 
      thirdPageTip.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      thirdPageTip.BackColor = System.Drawing.SystemColors.Control;
      thirdPageTip.Location = new System.Drawing.Point(4, 4);
      thirdPageTip.Name = "thirdPageTip";
      thirdPageTip.Size = new System.Drawing.Size(721, 67);
      thirdPageTip.TabIndex = 0;
      thirdPageTip.TipText = resources.GetString("thirdPageTip.TipText");
      // 
      // GetOAUTHWizardForm
      // 
      AcceptButton = null;
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = null;
      ClientSize = new System.Drawing.Size(754, 464);
      Controls.Add(obtainRequestTokenGroupBox);
      Name = "GetOAUTHWizardForm";
      Text = "<Get OAUTH access token and secret wizard>";
      Controls.SetChildIndex(obtainRequestTokenGroupBox, 0);
      ((System.ComponentModel.ISupportInitialize)BindingObject).EndInit();
      obtainRequestTokenGroupBox.ResumeLayout(false);
      fourthPagePanel.ResumeLayout(false);
      fourthPagePanel.PerformLayout();
      firstPagePanel.ResumeLayout(false);
      firstPagePanel.PerformLayout();
      secondPagePanel.ResumeLayout(false);
      secondPagePanel.PerformLayout();
      thirdPagePanel.ResumeLayout(false);
      thirdPagePanel.PerformLayout();
      ResumeLayout(false);
    }
  }
}
