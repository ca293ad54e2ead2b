using solvelio.Interfaces.Parsers;
using solvelio.Interfaces.Runtime;
using System.Net;
namespace solvelio
{
    /// <summary>
    /// Helpers for checking a parser's response status.
    /// </summary>
    public class ParserHelper
    {
        /// <summary>
        /// Check if the parser got back a response with unauthorized status, or a response that expect a client certificate in coming request.
        /// </summary>
        /// <param name="parser"></param>
        /// <returns></returns>
        public static bool HasUnauthorizedResponse(IParser parser)
        {
            // A 401 or 403 status is treated as unauthorized. Parsers that support certificates
            // also count as unauthorized when they report that a client certificate is required.
            if (parser.ResponseStatusCode == HttpStatusCode.Unauthorized || parser.ResponseStatusCode == HttpStatusCode.Forbidden)
            {
                return true;
            }
            if (parser is ICertificateSupport)
            {
                var parserCertifiacteSupport = parser as ICertificateSupport;
                if (parserCertifiacteSupport.RequiresClientCertificate)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
