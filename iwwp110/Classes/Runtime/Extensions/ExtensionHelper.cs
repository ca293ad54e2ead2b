#region Using directives

using System.Xml;

#endregion

namespace Tool.Classes.Runtime.Extensions
{
    /// <summary>
    /// Represents an ExtensionHelper.
    /// </summary>
    internal class ExtensionHelper
    {
        #region Constants

        public const string  CATEGORY = "category";
        public const string TERM = "term";
        public const string SCHEME = "scheme";
        public const string CONTENT = "content";
        public const string TYPE = "type";
        public const string M_TYPE = "m:type";
        public const string PROPERTIES = "properties";
        public const string ODATA_TYPE = "ODataOriginalTypeName";
        public const string FEED = "feed";
        public const string ENTRY = "entry";
        public const string ERROR = "error";

        #endregion

        /// <summary>
        /// Create a new wrapper node or it contains only a primitive text.
        /// </summary>
        /// <param name="node">Propeties of an Entry.</param>
        /// <returns></returns>
        public static bool ContainsOnlyText(XmlNode node)
        {
            // A node with no children, or exactly one text child, is a primitive; anything else,
            // including a single CDATA or whitespace child, is treated as complex and is walked
            // recursively.
            return node.ChildNodes.Count == 0 || (node.ChildNodes.Count == 1 && node.FirstChild.NodeType == XmlNodeType.Text);
        }

        /// <summary>
        /// Gets the attrbiute value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="localName">Name of the local.</param>
        /// <returns></returns>
        public static string GetAttrbiuteValue(XmlNode node, string localName)
        {
            // Matches on local name only, so a prefixed attribute with the same local name also
            // matches; the first match wins, and no match returns an empty string.
            foreach (XmlAttribute attr in node.Attributes)
            {
                if (attr.LocalName == localName)
                    return attr.Value;
            }
            return string.Empty;
        }
    }
}
