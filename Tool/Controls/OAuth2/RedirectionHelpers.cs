/*
 * Turns fixed display strings into OAuth2 redirect-method and grant-type enum values, using two
 * static lookup tables that are each filled once by their class's static constructor. Null or
 * unknown text falls back to a default value instead of failing.
 */
using System.Collections.Generic;
using TelteNex.OAuth2.Authentication;


namespace Tool.Controls.OAuth2
{
    internal class RedirectionConverter
    {
        /// <summary>
        /// Keys must match the display text exactly and by case, because the dictionary uses the
        /// default string comparer.
        /// </summary>
        static Dictionary<string, RedirectMethodType> _dict;

        static RedirectionConverter()
        {
            _dict = new Dictionary<string, RedirectMethodType>();

            _dict.Add("OOB (Out Of Bounds)", RedirectMethodType.RedirectOOB);
            _dict.Add("Localhost Port", RedirectMethodType.RedirectLocalhostPort);
            _dict.Add("URL Extract", RedirectMethodType.RedirectURLExtract);
        }

        public static RedirectMethodType Get(string key)
        {
            // The null check comes first because ContainsKey throws on a null key, so "localhost
            // port" in lower case gets the default.
            if ((key != null) && (_dict.ContainsKey(key)))
            {
                return _dict[key];
            }

            return RedirectMethodType.RedirectLocalhostPort;
        }
    }

    internal class OAuth2GrantTypeConverter
    {
        static Dictionary<string, OAuth2GrantType> _dict;

        static OAuth2GrantTypeConverter()
        {
            _dict = new Dictionary<string, OAuth2GrantType>();

            _dict.Add("Authorisation Code Grant", OAuth2GrantType.AuthorisationCodeGrant);
            _dict.Add("Implicit Grant", OAuth2GrantType.ImplicitGrant);
            _dict.Add("Client Credentials", OAuth2GrantType.ClientCredentialGrant);
        }

        public static OAuth2GrantType Get(string key)
        {
            // Null or unmatched text, such as "Client Credential", yields Authorisation Code
            // Grant.
            if ((key != null) && (_dict.ContainsKey(key)))
            {
                return _dict[key];
            }

            return OAuth2GrantType.AuthorisationCodeGrant;
        }
    }
}
