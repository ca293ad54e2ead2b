/*
 * Standard OAuth 1.0 protocol parameter names, kept as constants so that every use spells them the
 * same way.
 */
namespace Tool.Classes.Runtime
{
    class OAuthConstants
    {
        public const string OAUTH_VERSION = "oauth_version";
        public const string OAUTH_CONSUMER_KEY = "oauth_consumer_key";
        public const string OAUTH_NONCE = "oauth_nonce";
        public const string OAUTH_SIGNATURE_METHOD = "oauth_signature_method";
        public const string OAUTH_SIGNATURE = "oauth_signature";
        public const string OAUTH_TIMESTAMP = "oauth_timestamp";
        public const string OAUTH_TOKEN = "oauth_token";
    }
}
