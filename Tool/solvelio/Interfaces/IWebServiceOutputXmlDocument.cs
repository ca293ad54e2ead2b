/*
 * Output XML as a string and an XmlDocument; Append returns the document, so calls can chain.
 */
using System.Xml;

namespace solvelio.Interfaces
{
    public interface IWebServiceOutputXmlDocument
    {
        string XmlString { get; }
        XmlDocument XmlDocument { get; }

        void Clear();

        IWebServiceOutputXmlDocument Append(string nodeToAppend);
    }
}
