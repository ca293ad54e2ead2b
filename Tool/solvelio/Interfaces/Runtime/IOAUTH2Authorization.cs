/*
 * Configures OAuth 2 from a consumer key and secret, a signature method and token variable names.
 */
namespace solvelio.Interfaces.Runtime
{
    public interface IOAUTH2Authorization
    {
        void SetOAUTH2Authorisation(string accessTokenVariable, string consumerSecret, string consumerKey, string refreshTokenVariable, string signatureMethod);
    }
}
