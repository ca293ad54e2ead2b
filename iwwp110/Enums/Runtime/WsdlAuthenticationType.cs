/*
 * Names the ways a WSDL service connection can authenticate.
 */
namespace Tool.Enums.Runtime
{
    enum WsdlAuthenticationType
    {
        WindowsTransparent,
        WindowsNamed,
        Basic,
        Digest,
        None,
        X509,
        HttpCookie,
        OAUTH2
    }
}
