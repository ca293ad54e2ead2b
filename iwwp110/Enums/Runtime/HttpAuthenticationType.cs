/*
 * Names the ways an HTTP connection can authenticate.
 */
namespace Tool.Enums.Runtime
{
	enum HttpAuthenticationType
	{
		WindowsTransparent,
		WindowsNamed,
		Basic,
		Digest,
		None,
		Open,
		Open2,
		X509
	}
}
