/*
 * Builds an OAuth 2 bearer Authorization header value from the token.
 */
namespace Tool.Classes.Runtime
{
    class OAuth2Helper
    {
        public static string CreateAuthorizationHeader(AuthorizationData data)
        {
            return "Bearer " + data.Token;
        }

    }
}
