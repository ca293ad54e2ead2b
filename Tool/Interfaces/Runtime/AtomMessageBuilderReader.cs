/*
 * Declares string transforms between operation XML and Atom in both directions, each given the
 * HTTP method, a header dictionary and the URL.
 */
using System.Collections.Generic;

namespace Tool.Interfaces.Runtime
{
    /// <summary>
    /// Bundles the four arguments that InputXmlToAtom takes.
    /// </summary>
    public interface IAtomMessageBuilderXmlInput
    {
        string HttpMethod { get; }
        string InputXml { get; }
        Dictionary<string, string> RequestHeaders { get; }
        string Url { get; }
    }

    public interface IAtomMessageBuilderReader
    {
        string InputXmlToAtom(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url);
        string AtomToOutputXml(string httpMethod, string receivedAtom, Dictionary<string, string> responseHeaders, string url);
    }
}
