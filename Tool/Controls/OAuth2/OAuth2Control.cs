/*
 * Edits the OAuth 2.0 settings held in a web service's Authentication parameters. On load, each
 * parameter value is copied into Model and only then is the designer's binding source pointed at
 * it, so the panel shows the stored values. After that, each control's change handler writes its
 * text back into the matching SimpleParameter on WebService. Several handlers wait for the _loaded
 * flag before acting, and most use WebService without a null check, so it has to be assigned
 * before the user edits anything. Authorise and Help are passed to the controller, and a
 * successful authorise raises Authorized.
 */
namespace Tool.Controls.OAuth2
{
    using System;
    using System.Windows.Forms;
    using TIAPI.StrongTypes;
    using Lanrinex;

    public partial class OAuth2Control : UserControl
    {
        /// <summary>
        /// Stays false until Load completes. Until then the redirection-method, redirection-URL and
        /// grant-type handlers return early, so binding during load neither rewrites the service
        /// nor toggles controls.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Holds the parameters that Load reads and that each edit handler writes.
        /// </summary>
        public WebService WebService { get; set; }

        public Model Model { get; private set; }

        /// <summary>
        /// Raised only when the controller's OnAuthorise returns true.
        /// </summary>
        public event EventHandler Authorized;

        public OAuth2ControlController Controller { get; private set; }

        public IStoreEntry GlobalSettings { get; set; }

        public INamespaceResolver Resolver { get; set; }

        public OAuth2Control()
        {
            InitializeComponent();
            // The controller shares this model, and the binding source points at it once the
            // control loads, so edits in the panel reach the controller.
            this.Model = new Model();
            this.Controller = new OAuth2ControlController() { Model = this.Model };
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not assign controller.Model, so the
        /// model and controller are used exactly as the caller passes them.
        /// </summary>
        public OAuth2Control(Model model, OAuth2ControlController controller)
        {
            InitializeComponent();
            this.Model = model;
            this.Controller = controller;
        }

        private void btnAuthorise_Click(object sender, EventArgs e)
        {
            if (this.Controller.OnAuthorise())
            {
                Authorized?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The client ID is stored in the service's Username parameter, and Load reads it back from
        /// there.
        /// </summary>
        private void txtClientID_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.Username).Value = txtClientID.Text;
        }

        private void txtClientSecret_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.ConsumerKey).Value = txtClientSecret.Text;
        }

        private void txtAuthorisationEndpointURL_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.AuthorizationURL).Value = txtAuthorisationEndpointURL.Text;
        }

        private void txtOAuth2TokentExchangeEndpointURL_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.ExchangeEndpointURL).Value = txtOAuth2TokentExchangeEndpointURL.Text;
        }

        private void cmbRedirectionMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((!this._loaded))
            {
                return;
            }
            if (cmbRedirectionMethod.SelectedIndex == 0)
            {
                txtRedirectionURL.Text = "urn:ietf:wg:oauth:2.0:oob";
                txtRedirectionURL.Enabled = true;
                txtExtractURL.Enabled = true;
            }
            else if (cmbRedirectionMethod.SelectedIndex == 1)
            {
                txtRedirectionURL.Enabled = false;
                txtExtractURL.Enabled = false;
                // Setting Text on the disabled box still raises txtRedirectionURL_TextChanged,
                // which copies the URL into the service.
                txtRedirectionURL.Text = string.Format("http://localhost:{0}", numericUpDown1.Value.ToString());
            }
            else if (cmbRedirectionMethod.SelectedIndex == 2)
            {
                txtRedirectionURL.Enabled = true;
                txtExtractURL.Enabled = true;
            }
            cmbGrantType.Enabled = cmbRedirectionMethod.SelectedIndex == 2;
            ((SimpleParameter)this.WebService.Authentication.RedirectionMethod).Value = cmbRedirectionMethod.SelectedItem.ToString();
            this.Model.RedirectionMethod = cmbRedirectionMethod.SelectedItem.ToString();
        }

        private void txtRedirectionURL_TextChanged(object sender, EventArgs e)
        {
            if ((!this._loaded))
            {
                return;
            }
            ((SimpleParameter)this.WebService.Authentication.RedirectionURL).Value = txtRedirectionURL.Text;
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.Port).Value = numericUpDown1.Value.ToString();
            if (cmbRedirectionMethod.SelectedIndex == 1)
            {
                txtRedirectionURL.Text = string.Format("http://localhost:{0}", numericUpDown1.Value.ToString());
            }
        }

        private void cmbGrantType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((!this._loaded))
            {
                return;
            }
            // SelectedItem is null when the bound value matches none of the three items.
            if (cmbGrantType.SelectedItem != null)
            {
                ((SimpleParameter)this.WebService.Authentication.GrantType).Value = cmbGrantType.SelectedItem.ToString();
                this.Model.GrantType = cmbGrantType.SelectedItem.ToString();
                // Index 2 (Client Credentials) disables the authorisation endpoint box.
                txtAuthorisationEndpointURL.Enabled = !(cmbGrantType.SelectedIndex == 2);
            }
        }

        private void txtRequiredScope_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.RequiredScope).Value = txtRequiredScope.Text;
        }

        /// <summary>
        /// With no WebService nothing is bound and _loaded stays false, so the guarded handlers
        /// never act.
        /// </summary>
        private void OAuth2Control_Load(object sender, EventArgs e)
        {
            if ((this.WebService == null))
            {
                return;
            }
            this.Model.ClientID = ((SimpleParameter)WebService.Authentication.Username).Value;
            this.Model.ClientSecret = ((SimpleParameter)WebService.Authentication.ConsumerKey).Value;
            this.Model.AuthorisationEndpointUrl = ((SimpleParameter)WebService.Authentication.AuthorizationURL).Value;
            this.Model.OAuth2TokenExchangeEndpointUrl = ((SimpleParameter)WebService.Authentication.ExchangeEndpointURL).Value;
            this.Model.RedirectionMethod = ((SimpleParameter)WebService.Authentication.RedirectionMethod).Value;
            if (string.IsNullOrEmpty(((SimpleParameter)WebService.Authentication.RedirectionURL).Value))
            {
                // Built from the spinner's value, which is read before the model is bound.
                this.Model.RedirectionUrl = string.Format("http://localhost:{0}", numericUpDown1.Value.ToString());
                // The service keeps the URL shown, which its editor's validation requires.
                ((SimpleParameter)WebService.Authentication.RedirectionURL).Value = this.Model.RedirectionUrl;
            }
            else
            {
                this.Model.RedirectionUrl = ((SimpleParameter)WebService.Authentication.RedirectionURL).Value;
            }
            this.Model.ExtractUrl = ((SimpleParameter)WebService.Authentication.ExtractUrl).Value;
            if (!string.IsNullOrEmpty(((SimpleParameter)WebService.Authentication.Port).Value))
            {
                // A stored port that is not numeric makes int.Parse throw here.
                this.Model.PortNumber = int.Parse(((SimpleParameter)WebService.Authentication.Port).Value);
            }
            this.Model.GrantType = ((SimpleParameter)WebService.Authentication.GrantType).Value;
            this.Model.RequiredScope = ((SimpleParameter)WebService.Authentication.RequiredScope).Value;
            this.Model.AccessTokenVariable = ((SimpleParameter)WebService.Authentication.AccessToken).Value;
            this.Model.RefreshTokenVariable = ((SimpleParameter)WebService.Authentication.TokenSecret).Value;
            if (!string.IsNullOrEmpty(((SimpleParameter)WebService.Authentication.UseJSONForOAUTH2).Value))
            {
                // Reads the "True" or "False" text that cbUseJSON_CheckedChanged writes.
                this.Model.UseJSON = bool.Parse(((SimpleParameter)WebService.Authentication.UseJSONForOAUTH2).Value);
            }
            // Bound only now that the model holds the service's values: a box bound earlier shows
            // the empty model, and under Mono its TextChanged then empties the service's value.
            modelBindingSource.DataSource = this.Model;
            // Repeats the grant-type rule from cmbRedirectionMethod_SelectedIndexChanged, because
            // that handler returned early while loading.
            cmbGrantType.Enabled = cmbRedirectionMethod.SelectedIndex == 2;
            // Under the default method the redirect URL is derived from the port, so neither URL
            // box is editable.
            if (IsDefaultRedirectionMethod())
            {
                txtExtractURL.Enabled = false;
                txtRedirectionURL.Enabled = false;
            }
            // Set last, so that the handler runs triggered by binding above were all skipped.
            this._loaded = true;
        }

        private bool IsDefaultRedirectionMethod()
        {
            // A method that was never set counts as Localhost Port.
            return (string.IsNullOrEmpty(this.Model.RedirectionMethod) || this.Model.RedirectionMethod == "Localhost Port" || this.Model.RedirectionMethod == null);
        }

        private void txtAuthToken_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.AccessToken).Value = txtAuthToken.Text;
        }

        /// <summary>
        /// The refresh token variable is stored in the service's TokenSecret parameter.
        /// </summary>
        private void txtRefreshToken_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.TokenSecret).Value = txtRefreshToken.Text;
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // The public OnHelp below is also reachable from outside this control.
            this.OnHelp();
        }

        public void OnHelp()
        {
            this.Controller.OnHelp();
        }

        private void txtExtractURL_TextChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.ExtractUrl).Value = txtExtractURL.Text;
        }

        private void cbUseJSON_CheckedChanged(object sender, EventArgs e)
        {
            ((SimpleParameter)this.WebService.Authentication.UseJSONForOAUTH2).Value = cbUseJSON.Checked.ToString();
        }
    }
}
