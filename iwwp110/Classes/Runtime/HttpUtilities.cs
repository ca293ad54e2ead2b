/*
 * Static helpers for raw HTTP text: they pull the boundary out of a multipart/mixed Content-Type,
 * split a newline-separated header block into a name-to-value dictionary, and percent-escape a
 * value per RFC 3986.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tool.Classes.Runtime
{
	class HttpUtilities
	{
		/// <summary>
		/// These are characters that Uri.EscapeDataString may leave unescaped but RFC 3986
		/// reserves. Each one is replaced by its %XX form.
		/// </summary>
		private static readonly string[] UriRfc3986CharsToEscape = new[] { "!", "*", "'", "(", ")" };

		public static string GetBoundaryFromMultipartMixedContentTypeHeader(string contentType)
		{
			string boundary = string.Empty;

			string[] contentTypes = contentType.Split(new char[] { ';' });
			// The first segment must match exactly, with no trimming, or the result stays empty.
			// For "multipart/mixed; boundary=abc" the segment " boundary=abc" yields "abc". If
			// there are several boundary segments, the last one wins.
			if (contentTypes[0] == "multipart/mixed")
			{
				foreach (string subContentType in contentTypes)
				{
					if (subContentType.Contains("boundary="))
					{
						boundary = subContentType.Split(new char[] { '=' })[1];
					}
				}
			}
			return boundary;
		}

		public static Dictionary<string, string> ParseHttpHeaders(string headersString)
		{
			Dictionary<string, string> parsedHeaders = new Dictionary<string, string>();

			string[] headerStringArray = headersString.Split(new char[] { '\n' });
			foreach (string header in headerStringArray)
			{
				string[] headerPair = header.Split(new char[] { ':' }, 2);
				// Values keep their leading space and any trailing '\r'. A repeated header name
				// makes Add throw.
				parsedHeaders.Add(headerPair[0], headerPair[1]);
			}

			return parsedHeaders;
		}

		internal static string EscapeUriDataStringRfc3986(string value)
		{
			StringBuilder escaped = new StringBuilder(Uri.EscapeDataString(value));

			// Upgrade the escaping to RFC 3986, if necessary.
			for (int i = 0; i < UriRfc3986CharsToEscape.Length; i++)
			{
				// Uri.HexEscape('(') gives "%28", so "a(b" becomes "a%28b". This does nothing if
				// EscapeDataString already escaped the character.
				escaped.Replace(UriRfc3986CharsToEscape[i], Uri.HexEscape(UriRfc3986CharsToEscape[i][0]));
			}

			// Return the fully-RFC3986-escaped string.
			return escaped.ToString();
		}
	}
}
