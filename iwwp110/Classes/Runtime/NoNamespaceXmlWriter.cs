using System.IO;
using System.Xml;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Writes XML without namespaces: elements and attributes keep their local names only, and namespace
    /// declarations are left out. For example &lt;a:order xmlns:a="urn:x" a:id="1"/&gt; is written as
    /// &lt;order id="1" /&gt;.
    /// </summary>
    public class NoNamespaceXmlWriter : XmlTextWriter
    {
        private bool _skipAttribute;

        public NoNamespaceXmlWriter(TextWriter writer)
            : base(writer)
        {
        }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            base.WriteStartElement(null, localName, null);
        }

        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            if (prefix == "xmlns" || (string.IsNullOrEmpty(prefix) && localName == "xmlns"))
            {
                _skipAttribute = true;
                return;
            }

            base.WriteStartAttribute(null, localName, null);
        }

        public override void WriteString(string text)
        {
            if (!_skipAttribute)
            {
                base.WriteString(text);
            }
        }

        public override void WriteEndAttribute()
        {
            if (_skipAttribute)
            {
                _skipAttribute = false;
                return;
            }

            base.WriteEndAttribute();
        }
    }
}
