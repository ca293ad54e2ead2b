// Stand-in for Argotic.Extensions.ISyndicationExtension and SyndicationExtensionLoadedEventArgs of the Atom
// library Argotic: an extension that reads its state from, and writes it into, an Atom entry.
using System;
using System.Xml;
using System.Xml.XPath;

namespace Argotic.Extensions
{
    public interface ISyndicationExtension
    {
        /// <summary>Namespace of the extension's elements.</summary>
        string XmlNamespace { get; }

        /// <summary>Prefix declared for XmlNamespace.</summary>
        string XmlPrefix { get; }

        /// <summary>Whether the extension's state is present at the given node.</summary>
        bool ExistsInSource(XPathNavigator source);

        /// <summary>Reads the extension's state from the given node.</summary>
        bool Load(IXPathNavigable source);

        /// <summary>Writes the extension's state as children of the current element.</summary>
        void WriteTo(XmlWriter writer);

        /// <summary>Declares the extension's namespaces on the current element.</summary>
        void WriteXmlNamespaceDeclaration(XmlWriter writer);
    }

    public class SyndicationExtensionLoadedEventArgs : EventArgs
    {
        private readonly IXPathNavigable _source;
        private readonly ISyndicationExtension _extension;

        public SyndicationExtensionLoadedEventArgs(IXPathNavigable source, ISyndicationExtension extension)
        {
            _source = source;
            _extension = extension;
        }
    }
}
