/*
 * Holds one namespace declaration, a prefix and its URI, as read from a root element.
 */
namespace Tool.Classes
{
    internal class QualifiedName
    {
        public QualifiedName(string prefix, string namepsace)
        {
            Prefix = prefix;
            Namespace = namepsace;
        }

        public string Prefix { get; set; }
        public string Namespace { get; set; }
    }
}
