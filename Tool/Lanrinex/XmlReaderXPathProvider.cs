using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Xml.XPath;

namespace Lanrinex
{
    /// <summary>
    /// This class allows us to keep track of the XPath of the current node as
    /// the XML document is read in, so that we can compare it with a given path.
    /// This allows us to do simple XPath queries on an XMLReader, without the trouble of
    /// using the much more convenient XMLDocument, which reads in the entire file and
    /// causes us to run out of memory on large files. By storing it in a Stack<>, we
    /// know that the most recently added item will be the one at the top of the stack,
    /// which is easily removed. This allows us to keep track of the XPath as we move forward
    /// through the document, and move back up when we reach the end of a node.
    /// </summary>
    internal class XmlReaderXPathProvider
    {
        /// <summary>
        /// The path is kept exactly as given; case is ignored only at comparison time.
        /// </summary>
        private string _xpath = string.Empty;
        private Stack<string> _names = new Stack<string>();

        public XmlReaderXPathProvider(string xpath)
        {
            _xpath = xpath;
        }

        /// <summary>
        /// Add new node to the top of our list of parent nodes when we go down a level through the document.
        /// </summary>
        public void Add(string name)
        {
            _names.Push(name);
        }

        /// <summary>
        /// Remove a node from the list Of parent nodes when we move back up a level in the document.
        /// </summary>
        public void Remove()
        {
            // Popping with no nodes left throws, so every Remove must match an earlier Add.
            _names.Pop();
        }

        /// <summary>
        /// Compare the path of the current node with our xpath, ignoring case.
        /// </summary>
        public bool isMatch()
        {
            // Both sides are lowercased, so "Root/Item" matches "root/item". This is exact string
            // equality: no wildcards, predicates or leading slash handling.
            if (ToString().ToLowerInvariant() == _xpath.ToLowerInvariant())
                return true;

            return false;
        }

        /// <summary>
        /// Create our xpath string by looping through the stack of parent nodes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder data = new StringBuilder();
            // Enumerating a Stack starts at the top, so it is reversed to put the root first.
            foreach (string value in _names.Reverse())
            {
                data.Append(value);
                data.Append("/");
            }
            // Drops the trailing slash, so pushing "a" then "b" gives "a/b". An empty stack gives
            // an empty string.
            if (data.Length > 0)
                data.Remove(data.Length - 1, 1);
            return data.ToString();
        }

    }
}
