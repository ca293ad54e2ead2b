/*
 * Holds XML name constants and two helpers for inspecting an XmlNode. One helper tests whether a
 * node holds nothing but text; the other reads an attribute by local name, whatever its namespace
 * prefix.
 */
using System.Xml;

namespace Tool.Classes.Runtime.Extensions
{
    class ExtensionHelper
    {
        public const string CATEGORY = "category";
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

        /// <summary>
        /// Returns true for a node with no children or with exactly one Text child. A lone CDATA,
        /// whitespace or element child has a different NodeType, so it gives false.
        /// </summary>
        public static bool ContainsOnlyText(XmlNode node)
        {
            if (node.ChildNodes.Count == 0)
                return true;

            if (node.ChildNodes.Count == 1)
            {
                if (node.FirstChild.NodeType == XmlNodeType.Text)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first attribute whose LocalName matches. With no match it returns
        /// string.Empty, so a missing attribute looks the same as one with an empty value.
        /// </summary>
        public static string GetAttrbiuteValue(XmlNode node, string localName)
        {
            
            foreach(XmlAttribute attr in node.Attributes)
            {
                if ( attr.LocalName == localName)
                {
                    return attr.Value;
                }
            }
            return string.Empty;
        }
    }
}
