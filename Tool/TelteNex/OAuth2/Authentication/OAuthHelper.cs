/*
 * Runs OAuth 2.0 flows against a configured server and turns the server's replies into
 * TokenResponse objects. OAuth2Helper keeps the client settings passed to its constructor.
 * DoBrowserAuthorisation either posts a client-credentials request straight to the token endpoint,
 * or opens a BrowserForm at an authorisation URL carrying a random state value and then checks the
 * code and state the form returns. RequestNewAccessToken or RequestNewAccessTokenJson then
 * exchange that code for tokens, and RefreshAccessToken trades a refresh token for new ones. The
 * stored redirect URI is shared state: the localhost-port path replaces it with the form's
 * callback URI, and the later token requests send that replaced value. UriHelper rewrites a URI
 * fragment as a query string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Tool.Controls.OAuth2;

namespace TelteNex.OAuth2.Authentication
{
    /// <summary>
    /// Result of DoBrowserAuthorisation: the client-credentials path fills only AccessToken, while
    /// the browser path copies the code, token and state from the form.
    /// </summary>
    public class AuthorisationResponse
    {
        public string AuthorisationCode;
        public string AccessToken;
        public string StateInfo;

        public AuthorisationResponse(string authorisationCode = null, string accessToken = null, string stateInfo = null)
        {
            AuthorisationCode = authorisationCode;
            AccessToken = accessToken;
            StateInfo = stateInfo;
        }
    }
    public class OAuth2Helper
    {
        /// <summary>
        /// Only stores the settings; no request is made until one of the flow methods is called.
        /// </summary>
        public OAuth2Helper(string clientId, string clientSecret, string authorisationEndpoint, string tokenEndpoint, string scope, string redirectUri, RedirectMethodType redirectMethod, OAuth2GrantType grantType)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _authorisationEndpoint = authorisationEndpoint;
            _tokenEndpoint = tokenEndpoint;
            _scope = scope;
            _redirectUri = redirectUri;
            _redirectMethod = redirectMethod;
            _grantType = grantType;
        }

        private string _clientId;
        private string _clientSecret;
        private string _appName;
        private string _authorisationEndpoint;
        private string _tokenEndpoint;
        private string _scope;
        /// <summary>
        /// GetAuthorisationURL(string, string) can replace this, so token requests made afterwards
        /// send the callback URI set up by the browser form instead of the constructor value.
        /// </summary>
        private string _redirectUri;
        private RedirectMethodType _redirectMethod;
        private OAuth2GrantType _grantType;

        /// <summary>
        /// Joins id and secret with a colon, ASCII-encodes and Base64-encodes them; for example, id
        /// "a" and secret "b" give "Basic YTpi".
        /// </summary>
        private string GetBasicAuthenticationCredentials()
        {
            return "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(_clientId + ":" + _clientSecret));
        }

        /// <summary>
        /// Reads only the access_token member of the JSON reply; the code and state are left null.
        /// </summary>
        private AuthorisationResponse DeserializeJsonResult(string data)
        {
            dynamic jsonObject = JsonConvert.DeserializeObject(data);

            return new AuthorisationResponse(
                    authorisationCode: null,
                    accessToken: jsonObject["access_token"].ToString(),
                    stateInfo: null
                );
        }

        /// <summary>
        /// Chooses the flow by grant type and blocks until it finishes; the browser path throws the
        /// same message whether the code is missing or the returned state differs, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public AuthorisationResponse DoBrowserAuthorisation()
        {
            // Adjusts the per-user browser emulation registry value for this process before any
            // form is created.
            SetEdgeBrowserEngine();

            var browserForm = new BrowserForm
            {
                RedirectMethod = _redirectMethod,
                GrantType = _grantType
            };

            // Client credentials needs no user, so the form built above is never shown and the
            // request goes straight to the server.
            if (_grantType == OAuth2GrantType.ClientCredentialGrant)
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers.Add(HttpRequestHeader.Authorization, GetBasicAuthenticationCredentials());
                    webClient.Headers.Add(HttpRequestHeader.Accept, "application/json");
                    // For this grant type GetAuthorisationURL returns the token endpoint unchanged
                    // and ignores the state argument; UploadString sends the body with WebClient's
                    // default POST method.
                    var response = webClient.UploadString(GetAuthorisationURL("WibbleFish!"),
                        "grant_type=client_credentials");

                    return DeserializeJsonResult(response);
                }
            }
            else
            {
                // A fresh random value is made for each call and is compared with the state the
                // form captures from the redirect.
                var stateInfo = CreateStateInfo();

                if (_redirectMethod == RedirectMethodType.RedirectLocalhostPort)
                {
                    browserForm.RedirectUri = _redirectUri;

                    var uri = string.Empty;

                    // If starting the local listener fails, a URL reservation for the redirect
                    // port is added via netsh and the setup is tried once more; a second failure
                    // propagates to the caller.
                    try
                    {
                         uri = browserForm.SetupCallbackHttpHost();
                    }
                    catch (Exception)
                    {
                        AllowForUsingPort();
                        uri = browserForm.SetupCallbackHttpHost();
                    }

                    // Add the Callback URI
                    browserForm.Url = GetAuthorisationURL(stateInfo, uri);
                }
                else
                {
                    browserForm.RedirectUri = _redirectUri;
                    browserForm.Url =
                        GetAuthorisationURL(stateInfo); // The state info is checked against the redirect response
                }

                // Modal call; the checks below read the code and state that the form holds once it
                // closes.
                browserForm.ShowDialog();

                if (string.IsNullOrEmpty(browserForm.AuthorisationCode))
                {
                    throw new Exception("There was a problem obtaining the tokens");
                }

                // Ordinal comparison, so the match must be exact and case-sensitive.
                if (!string.Equals(browserForm.StateInfo, stateInfo, StringComparison.Ordinal))
                {
                    throw new Exception("There was a problem obtaining the tokens");
                }


                return new AuthorisationResponse(browserForm.AuthorisationCode, browserForm.AccessToken,
                    browserForm.StateInfo);
            }
        }

        /// <summary>
        /// Produces 32 random bytes from the cryptographic generator as hex; BitConverter gives
        /// "0A-1B-..." and removing the dashes leaves 64 uppercase hex characters.
        /// </summary>
        private static string CreateStateInfo()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        private void AllowForUsingPort()
        {
            var scheme = new Uri(_redirectUri);

            var user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            var arguments = string.Format("http add urlacl url=http://+:{0}/ user={1}", scheme.Port, user);

            var psi = new ProcessStartInfo("netsh") { CreateNoWindow = true, Verb = "runas", Arguments = arguments };

            var p = Process.Start(psi);
            p.WaitForExit();
        }

        /// <summary>
        /// Takes the token request as a JSON response
        /// </summary>
        /// <param name="authorisationCode">
        /// The authorisation code redirected from the Redirect URI
        /// </param>
        public TokenResponse RequestNewAccessTokenJson(string authorisationCode)
        {

            // The JSON body is built by concatenation in this order: grant_type, code, client_id,
            // the optional client_secret, redirect_uri, then the scope entry, with a comma between
            // each pair.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();


            var request = System.Net.WebRequest.Create(
                  _tokenEndpoint.ToString()) as HttpWebRequest;

            // WebRequest.Create returns other request types for non-HTTP schemes such as file:,
            // which is why the cast result is checked.
            if (request == null)
                throw new System.ApplicationException(
                      "Object is not an HttpWebRequest object");

            request.Method = "POST";     // Post method
            request.ContentType = "application/json";     // content type

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // The stream is opened before the body is built; the body is written in a single call,
            // and the stream is closed before GetResponse is called.
            System.IO.Stream reqStream = request.GetRequestStream();



            sb.Append("{\"grant_type\":");
            sb.Append("\"authorization_code\"");
            sb.Append(",");

            sb.Append("\"code\":");
            sb.Append("\"" + authorisationCode + "\"");
            sb.Append(",");

            sb.Append("\"client_id\":");
            
            sb.Append("\"" + _clientId + "\"");
            sb.Append(",");


            // The client_secret member is left out only when the secret is null; an empty string
            // is still sent.
            if (_clientSecret != null)
            {

                sb.Append("\"client_secret\":");
                sb.Append("\"" + _clientSecret + "\"");
                sb.Append(",");
            }



            sb.Append("\"redirect_uri\":");
            sb.Append("\"");
            sb.Append(_redirectUri);
            sb.Append("\"");
            
            sb.Append(",");

            sb.Append("\"scope:\":");
            sb.Append("\"" + _scope + "\"");
            

            sb.Append("}");



            byte[] formData = encoding.GetBytes(sb.ToString());
            reqStream.Write(formData, 0, formData.Length);
            reqStream.Close();

            HttpWebResponse response = null;
            try
            {
                // Any failure, including an HTTP error status that GetResponse raises as a
                // WebException, is wrapped in an ApplicationException with the original as the
                // inner exception.
                response = request.GetResponse() as HttpWebResponse;

                if (response == null)
                    throw new System.ApplicationException(
                          "Object is not an HttpWebResponseObject");
            }
            catch (Exception ex)
            {
                throw new System.ApplicationException("An error occurred while requesting a new access token", ex);
            }

            string tokens = new System.IO.StreamReader(
                response.GetResponseStream()).ReadToEnd();

            // MediaType ignores parameters such as charset, so "application/json; charset=utf-8"
            // still takes the JSON branch.
            var contentType = new ContentType(response.ContentType);

            // Parse errors and unexpected media types both fall through to CustomTokenForm, which
            // shows the raw reply so the user can enter tokens by hand. Only the access and
            // refresh tokens come back from it, and cancelling the form throws.
            try
            {

                if (contentType.MediaType == "application/json")
                {
                    return JsonConvert.DeserializeObject<TokenResponse>(tokens);
                }
                else if (contentType.MediaType == "text/plain")
                {
                    return TokenStringToTokenResponse(tokens);
                }
                else
                    throw new System.ApplicationException("The returned content was not in the expected format (JSON or Plain Text)");
            }


            catch (Exception)
            {

                var tokenDialog = new CustomTokenForm
                {

                    ServerResponse = tokens

                };

                if (tokenDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return new TokenResponse
                    {
                        Access_token = tokenDialog.AccessToken,
                        Refresh_token = tokenDialog.RefreshToken

                    };

                }

                else
                    throw new System.ApplicationException("We were unable to obtain tokens.");


            }

        }




        /// <summary>
        /// Takes the token request and converts it to a TokenResponse instance
        /// </summary>
        /// <param name="authorisationCode">
        /// The authorisation code redirected from the Redirect URI
        /// </param>
        public TokenResponse RequestNewAccessToken(string authorisationCode)
        {
            // Performs the same code exchange as the JSON variant but sends form-urlencoded data,
            // and it has no manual fallback: any media type other than JSON or plain text throws.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var grantType = "authorization_code";

            var request = System.Net.WebRequest.Create(
                  _tokenEndpoint.ToString()) as HttpWebRequest;

            if (request == null)
                throw new System.ApplicationException(
                      "Object is not an HttpWebRequest object");

            request.Method = "POST";     // Post method
            request.ContentType = "application/x-www-form-urlencoded";     // content type

            // Encode the parameters as form data 
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            System.IO.Stream reqStream = request.GetRequestStream();


            // Only redirect_uri is URL-encoded; the code, client id and secret are appended
            // exactly as given.
            sb.Append("code=");
            sb.Append(authorisationCode);

            sb.Append("&client_id=");
            sb.Append(_clientId);


            if (_clientSecret != null)
            {

                sb.Append("&client_secret=");
                sb.Append(_clientSecret);
            }



            sb.Append("&redirect_uri=");
            // By this point this may be the localhost callback URI set during
            // DoBrowserAuthorisation, which keeps it equal to the value sent in the authorisation
            // URL.
            sb.Append(HttpUtility.UrlEncode(_redirectUri));



            sb.Append("&grant_type=");
            sb.Append(grantType);


            byte[] formData = encoding.GetBytes(sb.ToString());
            reqStream.Write(formData, 0, formData.Length);
            reqStream.Close();

            HttpWebResponse response = null;
            try
            {
                response = request.GetResponse() as HttpWebResponse;

                if (response == null)
                    throw new System.ApplicationException(
                          "Object is not an HttpWebResponseObject");
            }
            catch (Exception ex)
            {
                throw new System.ApplicationException("An error occurred while requesting a new access token", ex);
            }

            string tokens = new System.IO.StreamReader(
                response.GetResponseStream()).ReadToEnd();

            var contentType = new ContentType(response.ContentType);

            // Plain-text replies are parsed as query-string style key=value pairs by
            // TokenStringToTokenResponse.
            if (contentType.MediaType == "application/json")
            {
                return JsonConvert.DeserializeObject<TokenResponse>(tokens);
            }
            else if (contentType.MediaType == "text/plain")
            {
                return TokenStringToTokenResponse(tokens);
            }
            else
                throw new System.ApplicationException("The returned content was not in the expected format (JSON or Plain Text)");
        }

        /// <summary>
        /// Accepts only JSON replies; any other media type throws instead of trying the plain-text
        /// parser.
        /// </summary>
        public TokenResponse RefreshAccessToken(string refreshToken)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var grantType = "refresh_token";

            var request = System.Net.WebRequest.Create(
                  _tokenEndpoint.ToString()) as HttpWebRequest;

            if (request == null)
                throw new System.ApplicationException(
                      "Object is not an HttpWebRequest object");

            request.Method = "POST";     // Post method
            request.ContentType = "application/x-www-form-urlencoded";     // content type

            // Encode the parameters as form data 
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            System.IO.Stream reqStream = request.GetRequestStream();

            sb.Append("refresh_token=");
            sb.Append(refreshToken);

            sb.Append("&client_id=");
            sb.Append(_clientId);

            // Unlike the code exchange, this parameter is always present; a null secret appends
            // nothing, which leaves "&client_secret=" with an empty value.
            sb.Append("&client_secret=");
            sb.Append(_clientSecret);
            
            sb.Append("&grant_type=");
            sb.Append(grantType);

            byte[] formData = encoding.GetBytes(sb.ToString());
            reqStream.Write(formData, 0, formData.Length);
            reqStream.Close();

            HttpWebResponse response = null;
            try
            {
                response = request.GetResponse() as HttpWebResponse;

                if (response == null)
                    throw new System.ApplicationException(
                          "Object is not an HttpWebResponseObject");
            }
            catch (Exception ex)
            {
                throw new System.ApplicationException("An error occurred while refreshing the access token", ex);
            }

            string tokens = new System.IO.StreamReader(
                response.GetResponseStream()).ReadToEnd();

            var contentType = new ContentType(response.ContentType);

            if (contentType.MediaType == "application/json")
            {
                return JsonConvert.DeserializeObject<TokenResponse>(tokens);
            }
            else
                throw new System.ApplicationException("The returned content was not in the expected format (JSON)");
        }

        /// <summary>
        /// Gets the selected Grant Type passed to the constructor
        /// </summary>
        public OAuth2GrantType GrantType
        {
            // Read-only; the grant type is fixed at construction.
            get { return _grantType; }
        }

        /// <summary>
        /// Converts the given Token response string into a TokenResponse instance
        /// </summary>
        /// <param name="tokenresponseString">The refresh url string response</param>
        /// <returns>A TokenResponse instance matching the refresh URL parameters</returns>
        private TokenResponse TokenStringToTokenResponse(string tokenresponseString)
        {
            // ParseQueryString decodes percent-escapes, and missing keys leave their fields null;
            // for example, "access_token=abc&expires=3600" gives Access_token "abc", Expires_in
            // "3600" and null for the rest. The expiry is read from the key "expires".
            var collection = HttpUtility.ParseQueryString(tokenresponseString);
            return new TokenResponse()
            {
                Access_token = collection["access_token"],
                Token_type = collection["token_type"],
                Expires_in = collection["expires"],
                Id_token = collection["id_token"],
                Refresh_token = collection["refresh_token"]
            };
        }

        /// <summary>
        /// The stored redirect URI is overwritten before the URL is built, so the change persists
        /// for later token requests.
        /// </summary>
        private string GetAuthorisationURL(string stateInfo, string redirectUri)
        {
            _redirectUri = redirectUri;

            return GetAuthorisationURL(stateInfo);
        }

        private string GetAuthorisationURL(string stateInfo)
        {
            StringBuilder sb = new StringBuilder();
            string response_type;

            // Code and implicit grants set response_type to "code" and "token"; client credentials
            // returns the bare token endpoint with no parameters; any other grant type throws.
            switch (_grantType)
            {
                case OAuth2GrantType.AuthorisationCodeGrant:
                    response_type = "code";
                    break;
                case OAuth2GrantType.ImplicitGrant:
                    response_type = "token";
                    break;
                case OAuth2GrantType.ClientCredentialGrant:
                    return _tokenEndpoint;
                default:
                    throw new InvalidOperationException(
                          "The Grant Type specified does not use an Authorisation URL");
            }


            sb.Append(_authorisationEndpoint);
            sb.Append("?");


            // HttpUtility.UrlEncode turns spaces into '+', so a scope of "read write" becomes
            // "scope=read+write". When the scope is blank, the query begins directly with
            // "&state=".
            if (!string.IsNullOrWhiteSpace(_scope))
            {
                sb.Append("scope=");
                sb.Append(HttpUtility.UrlEncode(_scope));
            }
        
            sb.Append("&state=");
            // The state is hex from CreateStateInfo, so it needs no encoding.
            sb.Append(stateInfo);

            sb.Append("&redirect_uri=");
            sb.Append(HttpUtility.UrlEncode(_redirectUri));

            sb.Append("&response_type=");
            sb.Append(response_type);

            sb.Append("&client_id=");
            sb.Append(_clientId);

         

            return sb.ToString();
        }

        private string BuildClientCredentialsUrl()
        {
            var sb = new StringBuilder();
            sb.Append(_authorisationEndpoint);
            sb.Append("?");
            sb.Append("grant_type=client_credentials");
            return sb.ToString();
        }

        /// <summary>
        /// Looks up this process's executable name under the per-user FEATURE_BROWSER_EMULATION key
        /// and writes the DWORD 11001 only when no value exists yet. A different value that is
        /// already present is left alone, and a missing key or any exception leaves the registry
        /// unchanged without an error.
        /// </summary>
        private void SetEdgeBrowserEngine()
        {
            var appName = Process.GetCurrentProcess().ProcessName + ".exe";
            Microsoft.Win32.RegistryKey key = null;

            try
            {
                key =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                        "SOFTWARE\\\\Microsoft\\\\Internet Explorer\\\\Main\\\\FeatureControl\\\\FEATURE_BROWSER_EMULATION",
                        true);

                if (key == null)
                {
                    return;
                }

                var currentValue = Convert.ToString(key.GetValue(appName));

                if (currentValue == "11001")
                {
                    key.Close();
                    return;
                }

                if (string.IsNullOrEmpty(currentValue))
                {
                    key.SetValue(appName, 11001, Microsoft.Win32.RegistryValueKind.DWord);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }
    }

    /// <summary>
    /// Instance of a typical TokenResponse
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// Every field starts as null; TokenStringToTokenResponse fills five of them, and Json.NET
        /// fills the fields whose names match the JSON member names.
        /// </summary>
        public TokenResponse()
        {
            this.Access_token = null;
            this.Token_type = null;
            this.Expires_in = null;
            this.Id_token = null;
            this.Refresh_token = null;
            this.Id = null;
            this.Instance_Url = null;
            this.Issued_At = null;
            this.Signature = null;
        }

        public string Access_token;
        public string Token_type;
        public string Expires_in;
        public string Id_token;
        public string Refresh_token;
        public string Id;
        public string Instance_Url;
        public string Issued_At;
        public string Signature;
    }

    public static class UriHelper
    {
        /// <summary>
        /// Changes a Uri fragment to a Query string
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static Uri FragmentToQueryString(this Uri context)
        {

            var builder = new UriBuilder();
            builder.Scheme = context.Scheme;
            builder.Host = context.Host;
            builder.Path = context.LocalPath;
            builder.Query = context.Fragment.TrimStart(new[]
            {
                '#'
            });
            return builder.Uri;

        }
    }
}
