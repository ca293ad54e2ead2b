/*
 * Lists the OAuth 2.0 grant types and the ways an authorisation redirect can be received.
 */
using System.Xml.Serialization;

namespace TelteNex.OAuth2.Authentication
{
  public enum OAuth2GrantType { AuthorisationCodeGrant, ImplicitGrant, PasswordGrant, ClientCredentialGrant };
  public enum RedirectMethodType { RedirectOOB, RedirectLocalhostPort, RedirectURLExtract };
}
