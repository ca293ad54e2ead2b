/*
 * Drives a page-by-page wizard that obtains OAuth 1.0 access credentials. OnNextClicked acts on
 * the form's current page: page 1 fetches a request token, page 2 builds the authorisation link
 * from it, page 3 only advances, and the last page trades the request token and verifier for the
 * access token and secret. The request token and its secret stay in controller fields between
 * clicks, so the later pages rely on page 1 having succeeded. tokenRequest signs every request
 * with the consumer key and shared secret, sends it by GET or POST and parses the form-encoded
 * reply into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Tool.AdvancedHTTPMessageSettings;
using Tool.GetOAUTHWizard.Exceptions;

namespace Tool.GetOAUTHWizard
{
    /// <summary>
    /// The OAuth 1.0 access-token wizard: page 1 gets a request token, page 2 takes the URL where
    /// the user authorises it, page 3 opens that page and takes the verification code, and page 4
    /// exchanges the request token for the access token and its secret, which are written to the
    /// service's authentication parameters. Requests are signed with the service's consumer key and
    /// shared secret by its signature method (HMAC-SHA1 or PLAINTEXT).
    /// </summary>
    public class GetOAUTHWizardController : Controller
    {
        /// <summary>
        /// Number of the final page; there Next performs the access-token exchange and Advanced
        /// edits the access-token settings.
        /// </summary>
        private const uint LAST_PAGE = 4;

        private GetOAUTHWizardBindingObject _bo;
        private GetOAUTHWizardForm _form;
        /// <summary>
        /// Set on page 1; _requestTokenSecret also becomes the second half of the signing key for
        /// any later request that carries oauth_token.
        /// </summary>
        private string _requestToken;
        private string _requestTokenSecret;

        /// <summary>
        /// A parameter of a token request; an OAuth parameter goes into the signature base.
        /// </summary>
        public class QueryParameter
        {
            public QueryParameter(string name, string value, bool isSigned)
            {
                Name = name;
                // A null value becomes empty, so encoding and signing never see null.
                Value = value ?? "";
                IsSigned = isSigned;
            }

            public string Name { get; private set; }
            public string Value { get; private set; }
            public bool IsSigned { get; private set; }
        }

        public GetOAUTHWizardController(GetOAUTHWizardBindingObject bo)
            : base(bo)
        {
            _bo = bo;
        }

        public override bool Process()
        {
            _form = new GetOAUTHWizardForm(this, _bo);
            return Process(_form, _bo);
        }

        public void OnPreviousClicked()
        {
            if (_form.CurrentPage > 1)
            {
                _form.SetVisiblePage(_form.CurrentPage - 1);
            }
            _form.UpdateNextButtonCaption(false);
        }

        /// <summary>
        /// Does the current page's request, then moves on; the last page closes the wizard with OK.
        /// A failed request is shown and the page stays.
        /// </summary>
        public void OnNextClicked()
        {
            // Pushes pending edits from the form's controls into the binding object before its
            // values are read below.
            _form.ValidateChildren();
            try
            {
                switch (_form.CurrentPage)
                {
                    case 1:
                        // The "oob" callback asks for out-of-band verification, so the user
                        // receives a code to type into page 3 instead of being redirected.
                        Dictionary<string, string> requestToken = tokenRequest(_bo.RequestTokenRoot, _bo.RequestTokenSettings,
                            new QueryParameter("oauth_callback", "oob", true));
                        _requestToken = requiredToken(requestToken, "oauth_token");
                        _requestTokenSecret = requiredToken(requestToken, "oauth_token_secret");
                        break;
                    case 2:
                        // The token is joined with & when the configured URL already has a query
                        // and with ? when it has none.
                        _form.authorizeTokenURLPage3.Text = _bo.AuthorizeTokenURL
                            + (_bo.AuthorizeTokenURL.Contains("?") ? "&" : "?") + "oauth_token=" + Uri.EscapeDataString(_requestToken);
                        break;
                    // Page 3 has no case of its own: Next only advances once the verification code
                    // has been typed.
                    case LAST_PAGE:
                        Dictionary<string, string> accessToken = tokenRequest(_bo.GetAccessTokenURL, _bo.AccessTokenSettings,
                            new QueryParameter("oauth_token", _requestToken, true),
                            new QueryParameter("oauth_verifier", _bo.VerificationCode, true));
                        _bo.Parameters.AccessToken.Value = requiredToken(accessToken, "oauth_token");
                        _bo.Parameters.TokenSecret.Value = requiredToken(accessToken, "oauth_token_secret");
                        // Setting DialogResult closes the modal form; the return skips the page
                        // advance below.
                        _form.DialogResult = DialogResult.OK;
                        return;
                }
            }
            catch (Exception x)
            {
                // Any failure, including a reply without a required field, shows its message and
                // keeps the current page so the user can retry.
                MessageBox.Show(_form, x.Message, _form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            _form.SetVisiblePage(_form.CurrentPage + 1);
            _form.UpdateNextButtonCaption(_form.CurrentPage == LAST_PAGE);
        }

        public void OnBrowserLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            // Opens the link assembled on page 2 with the shell's default handler.
            System.Diagnostics.Process.Start(_form.authorizeTokenURLPage3.Text);
        }

        /// <summary>
        /// The advanced settings (message type, custom parameters) of the request on this page.
        /// </summary>
        public void OnAdvanedClicked()
        {
            // Only the last page uses the access-token settings; every other page edits the
            // request-token settings.
            AdvancedHTTPMessageSettingsBindingObject settings = _form.CurrentPage == LAST_PAGE ? _bo.AccessTokenSettings : _bo.RequestTokenSettings;
            new AdvancedHTTPMessageSettingsController(settings).Process();
        }

        private static string requiredToken(Dictionary<string, string> response, string name)
        {
            string value;
            if (!response.TryGetValue(name, out value))
            {
                throw new MissingRequiredToken(name);
            }
            return value;
        }

        /// <summary>
        /// Sends a signed token request and returns the form-encoded answer's fields.
        /// </summary>
        private Dictionary<string, string> tokenRequest(string url, AdvancedHTTPMessageSettingsBindingObject settings, params QueryParameter[] extra)
        {
            // Any message type other than "GET" is sent as POST.
            string method = settings.HTTPMesssageType == "GET" ? "GET" : "POST";
            string signatureMethod = _bo.Parameters.SignatureMethod.Value;
            var parameters = new List<QueryParameter>
            {
                new QueryParameter("oauth_consumer_key", _bo.Parameters.ConsumerKey.Value, true),
                new QueryParameter("oauth_nonce", Guid.NewGuid().ToString("N"), true),
                new QueryParameter("oauth_signature_method", signatureMethod, true),
                new QueryParameter("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(), true),
                new QueryParameter("oauth_version", "1.0", true)
            };
            parameters.AddRange(extra);
            // Custom parameters follow the OAuth ones; only those whose IsSigned is true enter the
            // signature below.
            parameters.AddRange(settings.CustomParameters.Select(p => p.ToQueryParameter()));

            var uri = new Uri(url);
            var signed = new List<QueryParameter>(parameters.Where(p => p.IsSigned));
            // Parameters already in the URL's query are signed as well, decoded first so they are
            // encoded exactly once in the base string; a pair without = gets an empty value.
            foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                signed.Add(new QueryParameter(Uri.UnescapeDataString(nameValue[0]), nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1]) : "", true));
            }
            // The key is the encoded shared secret, then &, then the encoded request token secret,
            // but only for a request carrying oauth_token; otherwise nothing follows the &, e.g.
            // secret "s" gives "s&".
            string key = encode(_bo.Parameters.SharedSecret.Value) + "&" + encode(_requestTokenSecret != null && extra.Any(p => p.Name == "oauth_token") ? _requestTokenSecret : "");
            string signature;
            if (signatureMethod == "PLAINTEXT")
            {
                // PLAINTEXT sends the key itself as the signature, with no hashing.
                signature = key;
            }
            else
            {
                // Each pair is encoded before ordinal sorting, so "b=2" and "a=1" normalize to
                // "a=1&b=2".
                string normalized = string.Join("&", signed.Select(p => encode(p.Name) + "=" + encode(p.Value)).OrderBy(s => s, StringComparer.Ordinal));
                // Method, URL without query or fragment, and the normalized parameters, each
                // encoded and joined with &; the query is left out here because its pairs are
                // already in the signed list.
                string baseString = method + "&" + encode(uri.GetLeftPart(UriPartial.Path)) + "&" + encode(normalized);
                using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                {
                    signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
                }
            }
            // Added only after signing, so the signature is never part of its own base string.
            parameters.Add(new QueryParameter("oauth_signature", signature, true));

            // Keeps the order the parameters were built in and includes unsigned custom parameters
            // too.
            string body = string.Join("&", parameters.Select(p => encode(p.Name) + "=" + encode(p.Value)));
            // GET appends the parameters to the URL, with & if it already has a query and ? if
            // not; POST sends them in the body instead.
            var request = (HttpWebRequest)WebRequest.Create(method == "GET" ? url + (uri.Query.Length > 0 ? "&" : "?") + body : url);
            request.Method = method;
            if (method == "POST")
            {
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.ASCII.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            string answer;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                answer = reader.ReadToEnd();
            }
            var fields = new Dictionary<string, string>();
            // The reply is read as form-encoded fields; null keys, from parts without =, are
            // skipped.
            foreach (string key2 in HttpUtility.ParseQueryString(answer).AllKeys.Where(k => k != null))
            {
                fields[key2] = HttpUtility.ParseQueryString(answer)[key2];
            }
            return fields;
        }

        /// <summary>
        /// RFC 3986 percent-encoding, as OAuth 1.0 asks.
        /// </summary>
        private static string encode(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }
    }
}
