namespace Tool.Controls.OAuth2
{
    /// <summary>
    /// What the OAuth 2.0 panel edits and the authorisation needs: the client, the endpoints, the
    /// redirection, and where the tokens go.
    /// </summary>
    public class Model
    {
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string AuthorisationEndpointUrl { get; set; }
        public string OAuth2TokenExchangeEndpointUrl { get; set; }
        public string RedirectionMethod { get; set; }
        public string RedirectionUrl { get; set; }
        public string ExtractUrl { get; set; }
        /// <summary>
        /// The localhost port, 80 until a stored port is read, as the panel's port box starts.
        /// </summary>
        public int PortNumber { get; set; } = 80;
        public string GrantType { get; set; }
        public string RequiredScope { get; set; }
        public string AccessTokenVariable { get; set; }
        public string RefreshTokenVariable { get; set; }
        public bool UseJSON { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// Why Validate failed: the name of the first value that is missing.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The client ID and the token endpoint are needed for every grant; the authorisation
        /// endpoint for every grant but client credentials.
        /// </summary>
        public bool Validate()
        {
            ErrorMessage = null;
            if (string.IsNullOrEmpty(ClientID))
            {
                ErrorMessage = nameof(ClientID);
            }
            else if (string.IsNullOrEmpty(OAuth2TokenExchangeEndpointUrl))
            {
                ErrorMessage = nameof(OAuth2TokenExchangeEndpointUrl);
            }
            else if (string.IsNullOrEmpty(AuthorisationEndpointUrl) && OAuth2GrantTypeConverter.Get(GrantType) != TelteNex.OAuth2.Authentication.OAuth2GrantType.ClientCredentialGrant)
            {
                ErrorMessage = nameof(AuthorisationEndpointUrl);
            }
            return ErrorMessage == null;
        }
    }
}
