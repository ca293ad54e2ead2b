/*
 * The three OAuth 1.0 signature method names, as sent in oauth_signature_method.
 */
using System;

namespace Tool.Classes.Runtime
{
	class SignatureMethod
	{
		public const String PLAINTEXT = "PLAINTEXT";
		public const String HMACSHA1 = "HMAC-SHA1";
		public const String RSASHA1 = "RSA-SHA1";
	}
}
