using Tool.Helpers;
using Tool.Helpers.OAuth2;
using TelteNex.OAuth2.Authentication;
using System;
using System.Windows.Forms;
using TIAPI.StrongTypes;

namespace Tool.Controls.OAuth2
{
    /// <summary>
    /// Controller class checks that the dialog options are correct before
    /// it gets the tool result model.
    /// </summary>
    public class OAuth2ControlController
    {
        #region Fields

        /// <summary>
        /// Set only by Process; stays null until Process has run.
        /// </summary>
        private OAuth2Control _mainForm;
        private Model _model;


        #endregion Fields

        #region Properties


        /// <summary>
        /// Provides access to the TIAPI Object Model (Global Setting)
        /// </summary>
        public IStoreEntry GlobalSettings { get; set; }


        /// <summary>
        /// Represent the Namespace Resolver
        /// </summary>
        public INamespaceResolver Resolver { get; set; }


        /// <summary>
        /// Provides access to the Main Form.
        /// </summary>
        private OAuth2Control MainForm
        {
            get
            {
                return _mainForm;
            }
        }


        /// <summary>
        /// Provides access to the Model.
        /// </summary>
        public Model Model
        {
            get { return _model; }
            set { _model = value; }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the control together with a new model.
        /// </summary>
        public void Process()
        {
            // Setup main form
            _mainForm = PrepareDialog();
        }


        #region Wizard behavior

        /// <summary>
        /// Opens the online help page for this control.
        /// </summary>
        public void OnHelp()
        {
            // Only opens the help page; it reads and changes no model state.
            HelpUtilities.LaunchHelp(Resources.HelpMapping.OAUTH2AUthorizationControl);
        }

        /// <summary>
        /// This function is called if the user presses "Authorise". Validation is performed on the inputs.
        /// </summary>
        public bool OnAuthorise()
        {
            bool success = false;
            // Validation failure shows the model's message and returns false without contacting
            // any endpoint.
            if(!Model.Validate())
            {
                MessageBox.Show(Model.ErrorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // Do implicit grant here.
                try
                {
                    RedirectMethodType redirectType = RedirectionConverter.Get(Model.RedirectionMethod);
                    string redirectUrl = Model.RedirectionUrl;
                    if(redirectType == RedirectMethodType.RedirectLocalhostPort)
                    {
                        redirectUrl = string.Format("http://localhost:{0}", Model.PortNumber);
                    }

                    // The redirect method is converted a second time here, so the helper receives
                    // the same value as redirectType.
                    OAuth2Helper helper = new OAuth2Helper(Model.ClientID, Model.ClientSecret, Model.AuthorisationEndpointUrl, Model.OAuth2TokenExchangeEndpointUrl, Model.RequiredScope, redirectUrl, RedirectionConverter.Get(Model.RedirectionMethod), OAuth2GrantTypeConverter.Get(Model.GrantType));

                    // Blocks until the browser flow finishes; any failure lands in the catch below
                    // and the method returns false.
                    AuthorisationResponse resp = helper.DoBrowserAuthorisation();

                    // If an authorisation code came back, exchange it for an access token.
                    if (resp.AuthorisationCode != null)
                    {
                        TokenResponse tokResponse;
                        // Chooses which token exchange request the helper makes; the returned
                        // fields are used the same way in both cases.
                        if (Model.UseJSON == false)
                        {
                            tokResponse = helper.RequestNewAccessToken(resp.AuthorisationCode);
                        }
                        else
                        { 
                            tokResponse = helper.RequestNewAccessTokenJson(resp.AuthorisationCode);
                        }

                        // Tokens are saved as globals before the model is updated, so a failure
                        // while saving leaves the model unchanged.
                        SaveTokens(tokResponse.Access_token, tokResponse.Refresh_token);
                        Model.AccessToken = tokResponse.Access_token;
                        Model.RefreshToken = tokResponse.Refresh_token;
                    }
                    else if(resp.AccessToken != null)
                    {
                        // A token without a code (client credentials, implicit grant) comes with no
                        // refresh token; it is saved as a global, where the runtime reads it.
                        SaveTokens(resp.AccessToken, null);
                        Model.AccessToken = resp.AccessToken;
                    } 

                    // Reached even when neither a code nor a token came back, so success does not
                    // prove a token was obtained.
                    success = true;

                    MessageBox.Show("OAuth 2.0 Authorisation successful.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return success;
        }

        private void SaveTokens(string accessToken, string refreshToken)
        {
            // Null tokens become empty strings, so a response without a refresh token still
            // overwrites the stored value.
            NormalizeTokenValues(ref accessToken, ref refreshToken);

            OAUTH2TokenManager tokenManager = new OAUTH2TokenManager();
            tokenManager.SaveGlobal(Model.AccessTokenVariable, accessToken, Model.RefreshTokenVariable, refreshToken);
        }

        private static void NormalizeTokenValues(ref string accessToken, ref string refreshToken)
        {
            if (accessToken == null)
            {
                accessToken = string.Empty;
            }

            if (refreshToken == null)
            {
                refreshToken = string.Empty;
            }
        }

        #endregion Wizard behavior

        /// <summary>
        /// Prepares the tool's GUI.
        /// </summary>
        private OAuth2Control PrepareDialog()
        {
            // This creates the new instance of the dialog (a Windows Forms dialog)
            return new OAuth2Control(PrepareModel(), this);
        }


        /// <summary>
        /// Creates the tool's model. Actually this tool's model is just
        /// an empty shell for data exchange.
        /// </summary>
        private Model PrepareModel()
        {
            // Replaces any earlier model, so each Process call starts from a fresh instance.
            _model = new Model();

            return _model;
        }

        #endregion Methods
    }
}
