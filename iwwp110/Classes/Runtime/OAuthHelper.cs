/*
 * Builds OAuth 1.0 Authorization header values for outgoing requests. CreateAuthorizationHeader
 * makes one nonce and one timestamp, signs the request with HMAC-SHA1 or PLAINTEXT, and passes the
 * same values to BuildAuthorizationHeader. Two static flags change the output. Each is read once
 * from a machine-wide registry value and cached for the life of the process. One flag leaves an
 * empty token out of both the base string and the header. The other escapes the oauth_ values once
 * before the base string escapes them again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace Tool.Classes.Runtime
{
	
	internal class OAuthHelper
	{
		/// <summary>
		/// Null until the matching property first reads the registry. After that it holds the
		/// result, so a later registry change is not seen.
		/// </summary>
		private static bool? _hideEmptyToken;
		private static bool? _forceDoubleEncodeOauthSignatureParams;
		/// <summary>
		/// The nonce and timestamp are created once and go to both the signer and the header,
		/// because the server recomputes the signature from the header's values. Any other method
		/// string, including a different letter case, leaves the signature empty.
		/// </summary>
		public static string CreateAuthorizationHeader(AuthorizationData data)
		{
			string oauthNonce = GetOauthNonce();
			string timestamp = GetTimestamp();
			string signatureString = string.Empty;
			switch (data.SignatureMethod)
			{
				case "HMAC-SHA1":
					signatureString = CalculateHmacSignature(data, oauthNonce, timestamp);
					break;
				case "PLAINTEXT":
					signatureString = CalculatePlainSignature(data);
					break;
				case "RSA-SHA1":
					throw new NotSupportedException("RSASHA1 is not supported");
			}
			return BuildAuthorizationHeader(data.Key, data.Token, oauthNonce, timestamp, data.SignatureMethod, signatureString);
		}

		static bool hideEmptyToken
		{
			get
			{
				// The flag is set to false before the lookup, so a missing key or a value
				// Convert.ToBoolean rejects still yields false, and the registry is not read
				// again. A DWORD of 1 converts to true. A missing value is null and gives false. A
				// string "1" throws FormatException, which is caught, so the flag stays false.
				if (!_hideEmptyToken.HasValue)
				{
					_hideEmptyToken = false; //initially
					string parameterKey = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";
					using (RegistryKey key = global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(parameterKey))
					{
						if (key != null)
						{
							object val = key.GetValue("OAuthHideEmptyToken");
							try
							{
								bool ret = Convert.ToBoolean(val);
								_hideEmptyToken = ret;
							}
							catch
							{ 
							}
						}
					}/*using*/
				}
				return (bool)_hideEmptyToken;
			}
		}

		static bool forceDoubleEncodeOauthSignatureParams
		{
			// Read the same way as hideEmptyToken, from a different value under the same key.
			get
			{
				if (!_forceDoubleEncodeOauthSignatureParams.HasValue)
				{
					_forceDoubleEncodeOauthSignatureParams = false; //initially
					string parameterKey = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";
					using (RegistryKey key = global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(parameterKey))
					{
						if (key != null)
						{
							object val = key.GetValue("OAuthForceDoubleEncode");
							try
							{
								bool ret = Convert.ToBoolean(val);
								_forceDoubleEncodeOauthSignatureParams = ret;
							}
							catch
							{
							}
						}
					}/*using*/
				}
				return (bool)_forceDoubleEncodeOauthSignatureParams;
			}
		}

		private static string CalculatePlainSignature( AuthorizationData data)
		{
			// The header builder escapes the whole "secret&secret", so the "&" goes into the header as
			// "%26".
			return 
			Uri.EscapeDataString(data.ConsumerSecret) + "&" +
			   Uri.EscapeDataString(data.TokenSecret);
		}

		/// <summary>
		/// Builds the base string METHOD&amp;escaped-URL&amp;escaped-parameters with the parameters
		/// sorted by name, then signs it with HMAC-SHA1.
		/// </summary>
		private static string CalculateHmacSignature(AuthorizationData data, string nonce, string timestamp)
		{
			SortedDictionary<string, string> sigParams = new SortedDictionary<string, string>();
            // Without the flag each value is escaped once, by the loop further down. With it, a
            // space becomes %20 here and then %2520 in the base string.
            if (!forceDoubleEncodeOauthSignatureParams)
            {
                sigParams.Add("oauth_version", "1.0");
                sigParams.Add("oauth_consumer_key", data.Key);
                sigParams.Add("oauth_nonce", nonce);
                sigParams.Add("oauth_signature_method", data.SignatureMethod);
                sigParams.Add("oauth_timestamp", timestamp);
                // Only the empty string counts as empty here; a null token is still added.
                if (!hideEmptyToken)
                {
                    sigParams.Add("oauth_token", data.Token);
                }
                else
                {
                    if (data.Token != "") sigParams.Add("oauth_token", data.Token);
                }
            }
            else
            {
                sigParams.Add("oauth_version", "1.0");
                sigParams.Add("oauth_consumer_key", HttpUtilities.EscapeUriDataStringRfc3986(data.Key));
                sigParams.Add("oauth_nonce", HttpUtilities.EscapeUriDataStringRfc3986(nonce));
                sigParams.Add("oauth_signature_method", HttpUtilities.EscapeUriDataStringRfc3986(data.SignatureMethod));
                sigParams.Add("oauth_timestamp", HttpUtilities.EscapeUriDataStringRfc3986(timestamp));
                if (!hideEmptyToken)
                {
                    sigParams.Add("oauth_token", HttpUtilities.EscapeUriDataStringRfc3986(data.Token));
                }
                else
                {
                    if (data.Token != "") sigParams.Add("oauth_token", HttpUtilities.EscapeUriDataStringRfc3986(data.Token));
                }
            }
			// Query parameters join the oauth_ entries in one sorted set. A name that is already
			// present, including an oauth_ name, makes Add throw ArgumentException.
			foreach(KeyValuePair<string, string> p in data.QueryParameters)
			{
				sigParams.Add(p.Key, p.Value);
			}
			// concatenate all parameters together
			string baseParameters = data.HttpMethod + "&";
			baseParameters += HttpUtilities.EscapeUriDataStringRfc3986(GetUrlWithoutQuery(data.Url))  + "&";
			foreach (KeyValuePair<string, string> p in sigParams)
			{
				// Each name=value& piece is escaped as a whole, so its = and & become %3D and %26.
				baseParameters += HttpUtilities.EscapeUriDataStringRfc3986(p.Key + "=" + p.Value + "&");
			}
			// Cuts the trailing escaped &, the three characters %26. For example,
			// ...oauth_version%3D1.0%26 becomes ...oauth_version%3D1.0. oauth_version is always
			// added, so at least one pair ends in %26.
			baseParameters = baseParameters.Substring(0, baseParameters.Length - 3);
            // The HMAC key is the escaped consumer secret and the escaped token secret, joined by
            // a plain &.
            string txtKeys = HttpUtilities.EscapeUriDataStringRfc3986(data.ConsumerSecret) + "&" + HttpUtilities.EscapeUriDataStringRfc3986(data.TokenSecret);
				
			// hash the values
			var hmac = new HMACSHA1(new ASCIIEncoding().GetBytes(txtKeys));
			var baseBytes = new ASCIIEncoding().GetBytes(baseParameters);
			// The 20-byte SHA-1 MAC comes back as 28 Base64 characters. BuildAuthorizationHeader
			// then escapes +, / and =.
			return Convert.ToBase64String(hmac.ComputeHash(baseBytes));
		}

		private static string GetUrlWithoutQuery(string url)
		{
			Uri uri = new Uri(url);
			return string.Format("{0}{1}{2}{3}", uri.Scheme, Uri.SchemeDelimiter, uri.Authority, uri.AbsolutePath);
		}

		/// <summary>
		/// Joins quoted fields with commas after the OAuth scheme word. The token is written as
		/// given, without Uri.EscapeDataString.
		/// </summary>
		private static string BuildAuthorizationHeader(string key, string token, string oauthNonce, string timestamp, string signatureMethod, string signatureString)
		{

			string authHeader = "OAuth ";
			authHeader += "oauth_nonce=\"" + Uri.EscapeDataString(oauthNonce) + "\",";
			authHeader += "oauth_signature_method=\"" + Uri.EscapeDataString(signatureMethod) + "\",";
			authHeader += "oauth_timestamp=\"" + Uri.EscapeDataString(timestamp) + "\",";
			authHeader += "oauth_consumer_key=\"" + Uri.EscapeDataString(key) + "\",";
			// Applies the same empty-token rule as the signature, so the header and the base
			// string list oauth_token alike.
			if (!hideEmptyToken)
			{
				authHeader += "oauth_token=\"" + token + "\",";
			}
			else
			{
				if (token != "") authHeader += "oauth_token=\"" + token + "\",";
			}
			authHeader += "oauth_signature=\"" + Uri.EscapeDataString(signatureString) + "\",";
			authHeader += "oauth_version=\"" + Uri.EscapeDataString("1.0") + "\"";
			return authHeader;
		}

		/// <summary>
		/// Whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the fractional seconds
		/// to the nearest integer, with ties going to even.
		/// </summary>
		private static string GetTimestamp()
		{
			return Convert.ToInt64(
			(DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds
				).ToString();
		}

		/// <summary>
		/// Uses a GUID in its default 36-character hyphenated form, so each header gets a new
		/// nonce.
		/// </summary>
		private static string GetOauthNonce()
		{
			return Guid.NewGuid().ToString();
		}
	}
}
