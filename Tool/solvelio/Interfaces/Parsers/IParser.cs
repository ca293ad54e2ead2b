/*
 * Shared parser surface: credentials, a schema fetch by URL, Parse, plus response text, status
 * code and an authorization flag.
 */
using System.Net;

namespace solvelio.Interfaces.Parsers
{
    public interface IParser
    {
        ICredentials Credentials { get; set; }
        string GetSchemaFromUrl(string url);
        void Parse();
        bool RequiresAuthorization { get; set; }
        string Response { get; set; }
        HttpStatusCode ResponseStatusCode { get; set; }
    }
}
