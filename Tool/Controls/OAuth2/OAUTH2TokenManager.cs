using System;
using System.Linq;
using System.Reflection;
using TIAPI.StrongTypes;

namespace Tool.Controls.OAuth2
{
    /// <summary>
    /// The class is responsible for saving currently used tokens either
    /// globaly or in a context of the data flow.
    /// The token variable might be saved incorrectly. The second value
    /// in a pair of '_variableSeparator' separated variables inside the token
    /// resource is a flag of whether the variable had been been set in
    /// the currently loaded SSM or not.
    /// First such flag is a value of the token itself. Second is a value
    /// of the refresh token.
    /// All other values (if any) are left for future use.
    /// </summary>
    public class OAUTH2TokenManager
    {
        /// <summary>
        /// Static, so every instance shares one global store and resolver; both Init methods must
        /// run before any token call.
        /// </summary>
        private static IStoreEntry _globaSettings;
        private static INamespaceResolver _resolver;
        private string _encString = @"ENCRYPTION_KEY_PLACEHOLDER";
        private const string _variableSeparator = "_____";
        public static string IS_TOKEN_REFRESHING = "REFRESHING";
        
        public static void InitGlobalSettings(IStoreEntry globalSettings)
        {
            _globaSettings = globalSettings;
        }

        public static void InitResolver(INamespaceResolver resolver)
        {
            _resolver = resolver;
        }

        /// <summary>
        /// Saves the given access and refresh tokens to the associated
        /// String Manager variables.
        /// </summary>
        /// <param name="accessTokenVariable">
        /// The name of the variable to store the access token.
        /// </param>
        /// <param name="accessToken"></param>
        /// <param name="refreshTokenVariable">
        /// The name of the variable to store the refresh token.
        /// </param>
        /// <param name="refreshToken"></param>
        public void SaveGlobal(
            string accessTokenVariable,
            string accessToken,
            string refreshTokenVariable,
            string refreshToken)
        {
            // Null or empty tokens leave the stored field unchanged, but the entry is still saved.
            if (!string.IsNullOrEmpty(accessToken))
            {
                _globaSettings.SetField(accessTokenVariable, accessToken);
            }
            if (!string.IsNullOrEmpty(refreshToken))
            {
                _globaSettings.SetField(refreshTokenVariable, refreshToken);
            }
            _globaSettings.SaveEntry();
        }


        /// <summary>
        /// Splits "value_____flag"; a value with no separator gives one part, so indexing [1] on it
        /// throws.
        /// </summary>
        private string[] GetVariableValues(object o)
        {
            return GetValue(o).Split(
                new string[] { _variableSeparator },
                StringSplitOptions.None);
        }

        /// <summary>
        /// Saves the given access and refresh tokens to the associated
        /// String Manager resources.
        /// </summary>
        /// <param name="accessTokenVariable">
        /// The name of the variable to store the access token.
        /// </param>
        /// <param name="accessToken"></param>
        /// <param name="refreshTokenVariable">
        /// The name of the variable to store the refresh token.
        /// </param>
        /// <param name="refreshToken"></param>
        public void SaveRuntime(
            string accessTokenVariable,
            string accessToken,
            string refreshTokenVariable,
            string refreshToken)
        {
            // access token
            object o = _resolver.ResolveMarker(
                     "{" + string.Format(
                     "=System.Variables(\"{0}\")", accessTokenVariable)
                     + "}");
            
            // resource exists, but is empty
            string currentToken = GetGlobalValue(accessTokenVariable);
            // Records the current global token as the flag (second part) and replaces the token part.
            SetValue(o, string.Concat(accessToken,
                _variableSeparator, currentToken));

            o = _resolver.ResolveMarker(
                      "{" + string.Format(
                      "=System.Variables(\"{0}\")", refreshTokenVariable)
                      + "}");

            // resource exists, but is empty
            currentToken = GetGlobalValue(refreshTokenVariable);
            // A blank refresh token leaves the run variable as it was, since a refresh response
            // may omit it.
            if (!string.IsNullOrWhiteSpace(refreshToken))
            {
                SetValue(o, string.Concat(refreshToken,
                    _variableSeparator, currentToken));
            }
        }

        /// <summary>
        /// Value is read and written through reflection, so the resolved object only needs a public
        /// string Value property.
        /// </summary>
        private string GetValue(object o)
        {
            if (o != null)
            {
                return (string)o.GetType().InvokeMember(
                    "Value",
                    BindingFlags.Instance |
                    BindingFlags.Public |
                    BindingFlags.GetProperty,
                    null,
                    o, null);
            }
            // A null object yields an empty string, which callers take as "not set in this run".
            return string.Empty;
        }

        private void SetValue(object o, string value)
        {
            if (o != null)
            {
                object[] args = new object[] { value };
                o.GetType().InvokeMember(
                    "Value",
                    BindingFlags.Instance |
                    BindingFlags.Public |
                    BindingFlags.SetProperty,
                    null,
                    o, args);
            }
        }

        /// <summary>
        /// A missing field is created as false so later reads find it; this writes without calling
        /// SaveEntry.
        /// </summary>
        public bool IsRefreshing()
        {
            try
            {
                return bool.Parse(
                    _globaSettings.GetField(IS_TOKEN_REFRESHING).ToString());
            }
            catch (FieldNotFoundException)
            {
                _globaSettings.SetField(IS_TOKEN_REFRESHING, bool.FalseString);
                return false;
            }
        }

        public void SetRefreshing() 
        {
            _globaSettings.SetField(IS_TOKEN_REFRESHING, bool.TrueString);
        }

        public void SetRefreshed()
        {
            _globaSettings.SetField(IS_TOKEN_REFRESHING, bool.FalseString);
        }

        private string GetGlobalValue(string field)
        {
            try
            {
                return _globaSettings.GetField(field).ToString();
            }
            catch (FieldNotFoundException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The run variable holds "token_____flag", where the flag is the global token last copied
        /// in. When the global token no longer equals the flag, another run has refreshed it. The
        /// new global token is then returned, and the pair is rewritten as new global with old run
        /// token after it.
        /// </summary>
        public string GetAccessToken(string accessTokenVariable)
        {
            // With no resolver, o is null; GetValue gives empty and the global token is returned
            // without being stored.
            object o = _resolver?.ResolveMarker(
                     "{" + string.Format(
                     "=System.Variables(\"{0}\")", accessTokenVariable)
                     + "}");

            string currentToken = GetValue(o);
            if (string.IsNullOrEmpty(currentToken))
            {
                currentToken = GetGlobalValue(accessTokenVariable);
                // First use in a run: both parts become the global token, e.g. "abc" is stored as
                // "abc_____abc".
                SetValue(o, string.Concat(currentToken,
                    _variableSeparator, currentToken));
                return currentToken;
            }

            string serverToken = currentToken.Split(
                new string[] { _variableSeparator },
                StringSplitOptions.None)[0];
            string flag = currentToken.Split(
                new string[] { _variableSeparator },
                StringSplitOptions.None)[1];

            string globalToken = GetGlobalValue(accessTokenVariable);
            // Example: stored "abc_____abc" and global now "xyz" gives "xyz", and the variable
            // becomes "xyz_____abc".
            if (globalToken != flag)
            {
                SetValue(o, string.Concat(globalToken,
                    _variableSeparator, serverToken));
                return globalToken;
            }
            return serverToken;
        }

        /// <summary>
        /// Reads the refresh token by given name.
        /// </summary>
        /// <param name="refreshTokenVariable"></param>
        /// <returns></returns>
        public string GetRefreshToken(string refreshTokenVariable, bool throwIfEmpty = false)
        {
            object o = _resolver?.ResolveMarker(
                     "{" + string.Format(
                     "=System.Variables(\"{0}\")", refreshTokenVariable)
                     + "}");


            string currentToken = GetValue(o);
            if (string.IsNullOrEmpty(currentToken))
            {
                currentToken = GetGlobalValue(refreshTokenVariable);
                SetValue(o, string.Concat(currentToken,
                    _variableSeparator, currentToken));
            }
            else
            {
                string serverToken = currentToken.Split(
                   new string[] { _variableSeparator },
                   StringSplitOptions.None)[0];
                string flag = currentToken.Split(
                   new string[] { _variableSeparator },
                   StringSplitOptions.None)[1];

                string globalToken = GetGlobalValue(refreshTokenVariable);
                if (globalToken != flag)
                {
                    SetValue(o, string.Concat(globalToken,
                        _variableSeparator, serverToken));
                    currentToken = globalToken;
                }
                else
                {
                    currentToken = serverToken;
                }
            }

            if (string.IsNullOrEmpty(currentToken) && throwIfEmpty)
            {
                throw new Exception("Refreshing OAUTH 2.0 token failed. This service did not provide a refresh token.");
            }
            return currentToken;
        }
    }
}
