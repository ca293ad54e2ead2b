/*
 * Shows an OAuth2 authorization page in an embedded WebBrowser and captures the returned state,
 * code and, for the implicit grant, access token. The caller sets Url, RedirectUri, RedirectMethod
 * and GrantType before showing the form. For the localhost mode it must also call
 * SetupCallbackHttpHost, which makes the form itself a single-instance WCF REST service that
 * receives AuthComplete. Load navigates to Url, each DocumentCompleted inspects the page according
 * to the redirect method, and the form closes once a result is seen. Closing ends the browser
 * session and closes any service host, after which the caller reads the result properties.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.Net.Sockets;

namespace TelteNex.OAuth2.Authentication
{
    /// <summary>
    /// InstanceContextMode.Single is required because the WebServiceHost is built around this
    /// existing instance; a host given a service object rejects any other instance mode when it
    /// opens.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class BrowserForm : System.Windows.Forms.Form, IAuthContract
    {
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser;

        private string _url;
        private string _authenticationCode;
        private string _stateInfo;
        private string _accessToken;
        private RedirectMethodType _redirectMethod;
        private string _redirectUri;
        private OAuth2GrantType _grantType;
        /// <summary>
        /// Substituted into RedirectUri's {0} placeholder by SetupCallbackHttpHost; it is static
        /// and never changed here, so every form listens on the same port.
        /// </summary>
        private static int _basePortNumber = 54300;

        // This field is associated with a REST host to provide a callback URL for callback redirect scenarios.
        // This REST host is initialized in SetupCallbackHttpHost as a service.
        private WebServiceHost _serviceHost;

        public BrowserForm()
        {
            InitializeComponent();
            Tool.Controls.OAuth2.Authentication.WebBrowserHelper.SupressCookiePersist();
        }

        public string SetupCallbackHttpHost()
        {
            string redirectUri = string.Format(this._redirectUri, _basePortNumber);
            Uri baseAddress = new Uri(redirectUri);
            this._serviceHost = new WebServiceHost(this, new Uri[] { baseAddress });
            // The empty relative address puts the endpoint at the base address itself, and
            // WebHttpBinding serves plain HTTP requests rather than SOAP.
            this._serviceHost.AddServiceEndpoint(typeof(IAuthContract), new WebHttpBinding(), "");
            this._serviceHost.Open();
            return (redirectUri);
        }

        public string Url
        {
            get { return (_url); }
            set { _url = value; }
        }

        /// <summary>
        /// Filled by whichever path completes: the OOB window title, URL extraction, or the
        /// AuthComplete service call.
        /// </summary>
        public string AuthorisationCode
        {
            get { return (_authenticationCode); }
            set { _authenticationCode = value; }
        }

        public string AccessToken
        {
            get { return (_accessToken); }
            set { _accessToken = value; }
        }


        public string StateInfo
        {
            get { return (_stateInfo); }
            set { _stateInfo = value; }
        }

        private void browserForm_Load(object sender, EventArgs e)
        {
            // Url must be set before the form is shown, because this is the only navigation the
            // form starts itself.
            webBrowser.Navigate(this._url);
        }

        private void BrowserForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // End the Web Browser session
            Tool.Controls.OAuth2.Authentication.WebBrowserHelper.EndBrowserSession();

            // Only SetupCallbackHttpHost creates the host, so it is null for the OOB and
            // URL-extract modes.
            if (this._serviceHost != null)
            {
                this._serviceHost.Close();
                this._serviceHost = null;
            }
        }

        /// <summary>
        /// Runs for every completed document, including intermediate login pages. Each branch below
        /// must therefore leave the form open until it recognises a result.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string title = webBrowser.Document.Title;
            switch (this._redirectMethod)
            {
                case RedirectMethodType.RedirectOOB:
                    {
                        // For example, a title of "Success state=abc&code=xyz" yields
                        // "state=abc&code=xyz" after the first 8 characters, giving state "abc"
                        // and code "xyz".
                        if (title.Length > 0 && (title.Length >= 8 && title.Substring(0, 8) == "Success "))
                        {
                            NameValueCollection queryString = System.Web.HttpUtility.ParseQueryString(webBrowser.Document.Title.Substring(8));
                            this._stateInfo = queryString["state"];
                            this._authenticationCode = queryString["code"];
                            this.Close();
                        }
                        else
                        {
                            // Any other title, such as a sign-in page, leaves the form open for
                            // the user.
                            return;
                        }
                    }
                        break;
                case RedirectMethodType.RedirectLocalhostPort:
                    {
                        // The callback service's reply is displayed by the browser as an XML
                        // document, so the page text is parsed as XML. Clearing XmlResolver stops
                        // the parser from fetching external DTDs or entities.
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.XmlResolver = null;
                        try
                        {
                            string documentHTML = "";
                            if (webBrowser.Document.Body != null)
                            {
                                documentHTML = webBrowser.Document.Body.OuterText;
                            }
                            else
                            {
                                documentHTML = webBrowser.DocumentText;
                            }
                            // Ordinary HTML pages fail to parse here, and the empty XmlException
                            // handler below keeps the form open for them.
                            xDoc.LoadXml(documentHTML);
                            if (xDoc.FirstChild.InnerText == "CallbackComplete")
                            {
                                this.Close();
                            }
                        }
                        catch (System.Xml.XmlException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // Any other failure, such as a missing Document, closes the form
                            // without a code after warning the user.
                            MessageBox.Show(string.Format("There was an error obtaining the token: {0}", ex.Message), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            this.Close();
                        }
                    }
                    break;
                case RedirectMethodType.RedirectURLExtract:
                    {
                        Uri responseUri;
                        if (this._grantType == OAuth2GrantType.ImplicitGrant)
                        {
                            // The implicit grant returns its parameters in the URL fragment, which
                            // is converted into a query so the parsing below works the same for
                            // both grants.
                            responseUri = UriHelper.FragmentToQueryString(webBrowser.Url);
                        }
                        else
                        {
                            responseUri = webBrowser.Url;
                        }

                        // Check to see if the redirection Uri matches 
                        Uri responseUriTemp = new Uri(responseUri.Scheme + "://" + responseUri.Authority + responseUri.LocalPath);

                        // Here RedirectUri is used as a literal URI, not a format string. It is
                        // compared case-insensitively against the response's scheme, authority and
                        // path only, so the query string is ignored.
                        Uri redirectUri = new Uri(this._redirectUri);
                        if (Uri.Compare(responseUriTemp, redirectUri, UriComponents.AbsoluteUri, UriFormat.UriEscaped, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            NameValueCollection queryString = System.Web.HttpUtility.ParseQueryString(responseUri.Query);
                            this._stateInfo = queryString["state"];
                            this._authenticationCode = queryString["code"];
                            // Only present for the implicit grant; for other grants this stays
                            // null.
                            this._accessToken = queryString["access_token"];
                            this.Close();
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// This method is associated with this class acting a WCF Rest host
        /// </summary>
        /// <param name="state"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public string AuthComplete(string state, string code)
        {
            // Called by the service host for requests on the callback endpoint, which happens
            // outside the UI event flow. The returned text is what the browser then displays, and
            // DocumentCompleted closes the form when it sees it.
            this._stateInfo = state;
            this._authenticationCode = code;
            return ("CallbackComplete");
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Nothing to do here.
        }

        public RedirectMethodType RedirectMethod
        {
            get { return _redirectMethod; }
            set { _redirectMethod = value; }
        }

        public string RedirectUri
        {
            get { return _redirectUri; }
            set { this._redirectUri = value; }
        }

        public OAuth2GrantType GrantType
        {
            get { return _grantType; }
            set { this._grantType = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Location = new Point(0, 0);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.Size = new Size(1032, 576);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
            this.webBrowser.Navigated += webBrowser_Navigated;
            // 
            // BrowserForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1032, 576);
            this.Controls.Add(this.webBrowser);
            this.Name = "BrowserForm";
            this.ShowIcon = false;
            this.Text = "Authorisation Console";
            this.FormClosed += BrowserForm_FormClosed;
            this.Load += browserForm_Load;
            this.ResumeLayout(false);
        }
    }
}
