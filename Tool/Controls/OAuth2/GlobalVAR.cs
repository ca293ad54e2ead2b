/*
 * Defines three shared static string names for access-token, refresh-token and token-refreshing
 * entries.
 */
namespace Tool.Controls.OAuth2
{
    public class GlobalVAR
    {
        public static string ACCESS_TOKEN = "BPA_OAUTH2_ACCESSTOKEN";
        public static string REFRESH_TOKEN = "BPA_OAUTH2_REFRESH_TOKEN";
        public static string IS_TOKEN_REFRESHING = "BPA_OAUTH2_ISTOKEN_REFRESHING";
    }
}
