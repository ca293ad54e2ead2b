/*
 * Merges XML fragment strings, appended with the + operator, into one document under a single root
 * element. The first + creates the document with a version 1.0 declaration and a root carrying an
 * xmlns attribute. Each string is then parsed and its top-level nodes, minus any XML declaration,
 * are moved under the root, or under a new wrapper element per string when an output node name was
 * given. XmlString returns the serialised result, or an empty string before anything was added.
 */
using System;
using System.Linq;
using System.Xml;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace Tool.Classes.Runtime
{
    class WebServiceXmlOutputCombiner
    {
        private XmlDocument _doc;
        private XmlNode _rootNode;
        private String _rootNodeName;
        private String _outputNodeName;
        private String _schema;

        public WebServiceXmlOutputCombiner(String rootNodeName)
        {
            _doc = null;
            // Every character outside A-Z, a-z and 0-9 is removed, so "my-result set" becomes
            // "myresultset"; a name left empty by this would make CreateElement throw later.
            _rootNodeName = Regex.Replace(rootNodeName, @"[^A-Za-z0-9]", "");
            // An empty output node name means fragments are appended straight under the root.
            _outputNodeName = String.Empty;
        }

        public WebServiceXmlOutputCombiner(String rootNodeName, String outputNodeName)
        {
            _doc = null;
            _rootNodeName = Regex.Replace(rootNodeName, @"[^A-Za-z0-9]", "");
            _outputNodeName = Regex.Replace(outputNodeName, @"[^A-Za-z0-9]", "");
        }
        public WebServiceXmlOutputCombiner(String rootNodeName, String outputNodeName, String schema)
        {
            _doc = null;
            _schema = schema;
            _rootNodeName = Regex.Replace(rootNodeName, @"[^A-Za-z0-9]", "");
            _outputNodeName = Regex.Replace(outputNodeName, @"[^A-Za-z0-9]", "");
        }
        public String XmlString
        {
            get
            {
                if (_doc != null)
                    return _doc.InnerXml;
                else
                    return "";
            }
        }
        public XmlDocument XmlDocument
        {
            get
            {
                return _doc;
            }
            set
            {
                _doc = value;
            }
        }
        private void InitialiseXmlDoc()
        {
            _doc = new System.Xml.XmlDocument();
            appendXmlDeclaration();
            XmlElement rootNode = _doc.CreateElement(_rootNodeName);
            addNamespace(_doc, rootNode, "xmlns", "http://www.webservices.example/WebSvcCon");
            _doc.AppendChild(rootNode);
            // Kept so AddResultNode can append without searching the document for its root.
            _rootNode = rootNode;
        }
        private void appendXmlDeclaration()
        {
            XmlDeclaration xmldecl = _doc.CreateXmlDeclaration("1.0", null, null);
            _doc.AppendChild(xmldecl);
        }
        private void addNamespace(XmlDocument doc, XmlElement rootNode, String prefix, String nsUri)
        {
            XmlAttribute attrib = doc.CreateAttribute(prefix);
            attrib.Value = nsUri;
            rootNode.Attributes.Append(attrib);
        }
        private void AddResultNode(String ResultNode)
        {
            if (ResultNode != null)
            {
                XmlDocumentFragment fragNode = _doc.CreateDocumentFragment();
                // Setting InnerXml parses the string, so malformed input throws here before
                // anything reaches the document.
                fragNode.InnerXml = ResultNode;
                XmlNode rootNode;
                if (_outputNodeName != String.Empty)
                {
                    // A fresh wrapper is made for every appended string, so three appends give
                    // three sibling wrappers.
                    rootNode = _doc.CreateElement(_outputNodeName);
                    _rootNode.AppendChild(rootNode);
                }
                else
                {
                    rootNode = _rootNode;
                }
                // The children are copied first because AppendChild moves each node out of the
                // fragment while the loop runs.
                foreach (XmlNode node in fragNode.ChildNodes.Cast<XmlNode>().ToList())
                {
                    if (!(node is XmlDeclaration))
                    /* a combined xml document should have only one xml 
                     * declaration at the beginning so we don't want to add one 
                     * for every document being combined */
                        rootNode.AppendChild(node);
                }
            }
        }
        public void Clear()
        {
            InitialiseXmlDoc();
        }

        /// <summary>
        /// Changes and returns the same instance, so doc += a; doc += b keeps both; a null string
        /// only initialises.
        /// </summary>
        public static WebServiceXmlOutputCombiner operator +(WebServiceXmlOutputCombiner document, String nodeToAppend)
        {
            if (document._doc == null)
                document.InitialiseXmlDoc();
            document.AddResultNode(nodeToAppend);
            return document;
        }

    }

}
