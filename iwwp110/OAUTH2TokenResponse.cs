/*
 * Holds the fields of an OAuth 2.0 token response as public strings, including the expiry and
 * issue time, so callers parse any numbers themselves. The constructor sets every field to null.
 */
namespace iwwp110
{
    public class OAUTH2TokenResponse
    {
        public string Access_token;
        public string Token_type;
        /// <summary>
        /// This is kept as text, for example "3600", and is not converted to a number.
        /// </summary>
        public string Expires_in;
        public string Id_token;
        public string Refresh_token;
        public string Id;
        public string Instance_Url;
        public string Issued_At;
        public string Scope;
        public string Signature;
        public OAUTH2TokenResponse()
        {
            this.Access_token = null;
            this.Token_type = null;
            this.Expires_in = null;
            this.Id_token = null;
            this.Refresh_token = null;
            this.Id = null;
            this.Instance_Url = null;
            this.Issued_At = null;
            this.Scope = null;
            this.Signature = null;
        }
    }
}
