// Local stand-in service for tries and tests: HTTP basic authentication, an OAuth 2.0 authorisation server and an
// OAuth 1.0 provider, with the tokens they issue kept in memory.
//   /secure/<path>         basic auth (UserName/Password), then <path> as usual
//   /oauth2/authorize      GET: response_type=code or token, client_id, redirect_uri, state -> 302 to redirect_uri
//   /oauth2/token          POST (form or JSON): grant_type client_credentials | authorization_code | refresh_token;
//                          the client by Basic header or client_id/client_secret fields; answers JSON tokens
//   /bearer/<path>         needs "Authorization: Bearer <access token>" (401 when unknown or expired), then <path>
//   /oauth1/request_token, /oauth1/authorize (oauth_token -> verifier, or 302 to the callback), /oauth1/access_token
//   /oauth1/signed/<path>  needs a valid OAuth 1.0 HMAC-SHA1 or PLAINTEXT signature (two-legged when no token), then <path>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    public class AuthServices
    {
        private readonly LocalServices _host;
        private readonly ConcurrentDictionary<string, string> _codes = new ConcurrentDictionary<string, string>(); // code -> redirect_uri
        private readonly ConcurrentDictionary<string, DateTime> _accessTokens = new ConcurrentDictionary<string, DateTime>(); // -> expiry (UTC)
        private readonly ConcurrentDictionary<string, bool> _refreshTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _oauth1Secrets = new ConcurrentDictionary<string, string>(); // token -> secret
        private readonly ConcurrentDictionary<string, string> _oauth1Verifiers = new ConcurrentDictionary<string, string>(); // request token -> verifier
        private readonly ConcurrentDictionary<string, bool> _oauth1AccessTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _oauth1Callbacks = new ConcurrentDictionary<string, string>();

        public AuthServices(LocalServices host) { _host = host; }

        public string UserName { get; set; } = "user";
        public string Password { get; set; } = "password";
        public string ClientId { get; set; } = "client";
        public string ClientSecret { get; set; } = "client-secret";
        public string ConsumerKey { get; set; } = "consumer";
        public string ConsumerSecret { get; set; } = "consumer-secret";
        /// <summary>Seconds an OAuth 2.0 access token lives (0 makes the next bearer call answer 401).</summary>
        public int AccessTokenLifetime { get; set; } = 3600;

        public string AuthorizeUrl => _host.BaseUrl + "oauth2/authorize";
        public string TokenUrl => _host.BaseUrl + "oauth2/token";

        public void Handle(Call call, string path)
        {
            switch (path.TrimEnd('/').ToLowerInvariant())
            {
                case "/oauth2/authorize": Authorize(call); break;
                case "/oauth2/token": Token(call); break;
                case "/oauth1/request_token": RequestToken(call); break;
                case "/oauth1/authorize": Authorize1(call); break;
                case "/oauth1/access_token": AccessToken1(call); break;
            }
        }

        // ---- basic ----

        public bool CheckBasic(Call call)
        {
            var pair = BasicPair(call.Header("Authorization"));
            if (pair != null && pair[0] == UserName && pair[1] == Password) return true;
            call.Text(401, "Basic authentication required", "WWW-Authenticate", "Basic realm=\"LocalServices\"");
            return false;
        }

        private static string[] BasicPair(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = text.IndexOf(':');
                return colon < 0 ? null : new[] { text.Substring(0, colon), text.Substring(colon + 1) };
            }
            catch (FormatException) { return null; }
        }

        // ---- OAuth 2.0 ----

        private void Authorize(Call call)
        {
            var q = call.Query;
            var redirect = q["redirect_uri"];
            if (q["client_id"] != ClientId) { call.Text(400, "unauthorized_client"); return; }
            // Any redirect_uri is accepted without matching a registered one, and no sign-in or
            // consent step comes before the redirect, whereas a real OAuth 2.0 authorisation
            // server checks the URI and asks the user.
            if (string.IsNullOrEmpty(redirect)) { call.Text(400, "invalid_request: redirect_uri is missing"); return; }
            var state = q["state"] == null ? "" : "&state=" + Uri.EscapeDataString(q["state"]);
            switch (q["response_type"])
            {
                case "code":
                    var code = NewToken();
                    _codes[code] = redirect;
                    call.Reply(302, "text/plain", "", "Location", redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code + state);
                    break;
                case "token":
                    call.Reply(302, "text/plain", "", "Location", redirect + "#access_token=" + IssueAccess() + "&token_type=bearer&expires_in=" + AccessTokenLifetime + state);
                    break;
                default:
                    call.Reply(302, "text/plain", "", "Location", redirect + (redirect.Contains("?") ? "&" : "?") + "error=unsupported_response_type" + state);
                    break;
            }
        }

        private void Token(Call call)
        {
            if (call.Method != "POST") { call.Text(405, "POST only"); return; }
            Dictionary<string, string> f;
            try { f = RestService.ReadFields(call); }
            catch (Exception) { TokenError(call, 400, "invalid_request"); return; }
            var basic = BasicPair(call.Header("Authorization"));
            var id = basic?[0] ?? RestService.Get(f, "client_id");
            var secret = basic?[1] ?? RestService.Get(f, "client_secret");
            // The scope field is never read here or at the authorize endpoint, so every token
            // reaches every /bearer path and no answer carries a scope.
            var grant = RestService.Get(f, "grant_type");
            string refresh = null;
            switch (grant)
            {
                case "client_credentials":
                    if (id != ClientId || secret != ClientSecret) { TokenError(call, 401, "invalid_client"); return; }
                    break;
                case "authorization_code":
                    string redirect;
                    var code = RestService.Get(f, "code") ?? "";
                    if (id != ClientId || (secret != null && secret != ClientSecret)) { TokenError(call, 401, "invalid_client"); return; }
                    if (!_codes.TryRemove(code, out redirect)) { TokenError(call, 400, "invalid_grant"); return; }
                    var given = RestService.Get(f, "redirect_uri");
                    if (given != null && given != redirect) { TokenError(call, 400, "invalid_grant"); return; }
                    refresh = NewToken();
                    break;
                case "refresh_token":
                    bool unused;
                    if (id != ClientId || (secret != null && secret != ClientSecret)) { TokenError(call, 401, "invalid_client"); return; }
                    if (!_refreshTokens.TryRemove(RestService.Get(f, "refresh_token") ?? "", out unused)) { TokenError(call, 400, "invalid_grant"); return; }
                    refresh = NewToken();
                    break;
                default:
                    TokenError(call, 400, "unsupported_grant_type");
                    return;
            }
            var answer = new JObject { ["access_token"] = IssueAccess(), ["token_type"] = "bearer", ["expires_in"] = AccessTokenLifetime };
            if (refresh != null) { _refreshTokens[refresh] = true; answer["refresh_token"] = refresh; }
            call.Reply(200, "application/json", answer.ToString(Newtonsoft.Json.Formatting.None), "Cache-Control", "no-store");
        }

        private static void TokenError(Call call, int status, string error) =>
            call.Reply(status, "application/json", new JObject { ["error"] = error }.ToString(Newtonsoft.Json.Formatting.None));

        private string IssueAccess()
        {
            var token = NewToken();
            _accessTokens[token] = DateTime.UtcNow.AddSeconds(AccessTokenLifetime);
            return token;
        }

        public bool CheckBearer(Call call)
        {
            // Only the Authorization header is read, so an access_token sent as a query or form
            // field gets 401 here, though OAuth 2.0 bearer usage also allows those two forms.
            var header = call.Header("Authorization") ?? "";
            DateTime expiry;
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && _accessTokens.TryGetValue(header.Substring(7).Trim(), out expiry) && expiry > DateTime.UtcNow) return true;
            call.Text(401, "invalid_token", "WWW-Authenticate", "Bearer realm=\"LocalServices\", error=\"invalid_token\"");
            return false;
        }

        private static string NewToken() => Guid.NewGuid().ToString("N");

        // ---- OAuth 1.0 ----

        private void RequestToken(Call call)
        {
            var p = CheckSignature(call, null);
            if (p == null) return;
            string token = NewToken(), secret = NewToken();
            _oauth1Secrets[token] = secret;
            // A missing oauth_callback falls back to oob here, whereas OAuth 1.0 requires the
            // field on the request-token call.
            _oauth1Callbacks[token] = Value(p, "oauth_callback") ?? "oob";
            call.Reply(200, "application/x-www-form-urlencoded", "oauth_token=" + token + "&oauth_token_secret=" + secret + "&oauth_callback_confirmed=true");
        }

        private void Authorize1(Call call)
        {
            // No user sign-in or approval happens: any known request token gets its verifier at
            // once.
            var token = call.Query["oauth_token"] ?? "";
            string callback;
            if (!_oauth1Callbacks.TryGetValue(token, out callback)) { call.Text(400, "Unknown oauth_token"); return; }
            var verifier = NewToken().Substring(0, 8);
            _oauth1Verifiers[token] = verifier;
            if (callback == "oob") call.Reply(200, "application/x-www-form-urlencoded", "oauth_token=" + token + "&oauth_verifier=" + verifier);
            else call.Reply(302, "text/plain", "", "Location", callback + (callback.Contains("?") ? "&" : "?") + "oauth_token=" + token + "&oauth_verifier=" + verifier);
        }

        private void AccessToken1(Call call)
        {
            var p = CheckSignature(call, null);
            if (p == null) return;
            var token = Value(p, "oauth_token") ?? "";
            string verifier, unused;
            if (!_oauth1Verifiers.TryGetValue(token, out verifier) || verifier != Value(p, "oauth_verifier"))
            {
                call.Text(401, "oauth_problem=permission_denied");
                return;
            }
            _oauth1Verifiers.TryRemove(token, out unused);
            _oauth1Secrets.TryRemove(token, out unused);
            _oauth1Callbacks.TryRemove(token, out unused);
            string access = NewToken(), secret = NewToken();
            _oauth1Secrets[access] = secret;
            _oauth1AccessTokens[access] = true;
            call.Reply(200, "application/x-www-form-urlencoded", "oauth_token=" + access + "&oauth_token_secret=" + secret);
        }

        public bool CheckOAuth1(Call call)
        {
            var p = CheckSignature(call, _oauth1AccessTokens);
            return p != null;
        }

        /// <summary>
        /// Checks the request's OAuth 1.0 signature (RFC 5849) and answers 401 when it fails. A token, when given, must be
        /// known (and in allowedTokens when that is given); the signing key is consumer secret &amp; token secret.
        /// </summary>
        private List<KeyValuePair<string, string>> CheckSignature(Call call, ConcurrentDictionary<string, bool> allowedTokens)
        {
            var p = new List<KeyValuePair<string, string>>();
            var header = call.Header("Authorization") ?? "";
            if (header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
                foreach (var part in header.Substring(6).Split(','))
                {
                    int eq = part.IndexOf('=');
                    if (eq < 0) continue;
                    var name = part.Substring(0, eq).Trim();
                    if (name != "realm") p.Add(new KeyValuePair<string, string>(name, Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'))));
                }
            foreach (string key in call.Query) foreach (var v in call.Query.GetValues(key) ?? new string[0]) if (key != null) p.Add(new KeyValuePair<string, string>(key, v));
            var form = call.Form;
            foreach (string key in form) foreach (var v in form.GetValues(key) ?? new string[0]) if (key != null) p.Add(new KeyValuePair<string, string>(key, v));

            var token = Value(p, "oauth_token") ?? "";
            string tokenSecret = "";
            string problem = null;
            // oauth_timestamp, oauth_nonce and oauth_version are never checked, so a repeated
            // request with the same nonce passes, unlike an OAuth 1.0 provider, which refuses a
            // nonce it has seen before.
            if (Value(p, "oauth_consumer_key") != ConsumerKey) problem = "consumer_key_unknown";
            else if (token != "" && (!_oauth1Secrets.TryGetValue(token, out tokenSecret) || (allowedTokens != null && !allowedTokens.ContainsKey(token)))) problem = "token_rejected";
            else
            {
                var key = Enc(ConsumerSecret) + "&" + Enc(tokenSecret);
                var given = Value(p, "oauth_signature") ?? "";
                switch (Value(p, "oauth_signature_method"))
                {
                    case "PLAINTEXT":
                        if (given != key) problem = "signature_invalid";
                        break;
                    case "HMAC-SHA1":
                        var url = call.Url;
                        var normal = string.Join("&", p.Where(x => x.Key != "oauth_signature").Select(x => Enc(x.Key) + "=" + Enc(x.Value))
                            .OrderBy(x => x, StringComparer.Ordinal));
                        var baseString = call.Method + "&" + Enc(url.Scheme + "://" + url.Authority.ToLowerInvariant() + url.AbsolutePath) + "&" + Enc(normal);
                        using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                            if (Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) != given) problem = "signature_invalid";
                        break;
                    // RSA-SHA1, the third OAuth 1.0 signature method, ends up here and is
                    // rejected.
                    default:
                        problem = "signature_method_rejected";
                        break;
                }
            }
            if (problem == null) return p;
            call.Text(401, "oauth_problem=" + problem, "WWW-Authenticate", "OAuth realm=\"LocalServices\"");
            return null;
        }

        private static string Value(List<KeyValuePair<string, string>> p, string name) => p.Where(x => x.Key == name).Select(x => x.Value).FirstOrDefault();

        /// <summary>RFC 3986 percent-encoding (unreserved characters kept), as OAuth 1.0 signs.</summary>
        private static string Enc(string text)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(text ?? ""))
            {
                var c = (char)b;
                if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c >= '0' && c <= '9' || c == '-' || c == '.' || c == '_' || c == '~') sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
