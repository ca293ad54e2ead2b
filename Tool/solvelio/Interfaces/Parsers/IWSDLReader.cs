/*
 * Reads WSDL from a local or remote source, exposing the data, credentials, old-style-wrapper flag
 * and last response.
 */
using System.Net;

namespace solvelio.Interfaces.Parsers
{
    public interface IWSDLReader
    {
        ICredentials Credentials { get; }
        string Data { get; }
        bool IsLocal { get; }
        bool IsOldStyleWrapper { get; }
        void Read();
        string Response { get; set; }
        HttpStatusCode ResponseStatusCode { get; set; }
        string Source { get; }
    }
}
