using System.Xml.Linq;
using System.Xml;
using System.Linq;

namespace solvelio
{
    /// <summary>
    /// Helper to add, remove or read SupplementaryReference element from an xml.
    /// </summary>
    public class SupplementaryReferenceXmlHandler
    {
        private string _xml;
        private XmlNode _xmlNode;
        private string _value;

        private const string SupplementaryRef = "SupplementaryReference";

        public SupplementaryReferenceXmlHandler(string xml)
        {
            _xml = xml;
        }

        public SupplementaryReferenceXmlHandler(XmlNode xmlNode)
        {
            _xmlNode = xmlNode;
        }



        /// <summary>
        /// The value is read once and cached after the first successful lookup. If no element is
        /// found, it is looked up again on the next access. Only the string constructor sets _xml.
        /// </summary>
        public string Value
        {
            get
            { 
                    if (_value == null)
                    {
                        var supplementaryReferenceElement = GetSupplementaryReferenceElement();
                        if (supplementaryReferenceElement != null)
                            _value = supplementaryReferenceElement.Value;
                    }
                    return _value;
            }
        }

        /// <summary>
        /// Remove SupplementaryReference element from an xml.
        /// </summary>
        /// <returns> xml that removed SupplementaryReference element. </returns>
        public string Remove()
        {
            XDocument xmlDocument = null;
            var supplementaryReferenceElement = GetSupplementaryReferenceElement();
            if (supplementaryReferenceElement != null)
            {
                xmlDocument = supplementaryReferenceElement.Document;
                supplementaryReferenceElement.Remove();
                return xmlDocument.ToString();
            }
            return _xml;
        }

        private XElement GetSupplementaryReferenceElement()
        {
            // Parses _xml, or the outer xml of the node, on every call and matches the element by
            // local name only, so a SupplementaryReference in any namespace is found.
            return XDocument.Parse(_xml ?? _xmlNode?.OuterXml).Descendants()
                      .Where(d => d.Name.LocalName == SupplementaryRef).FirstOrDefault();
        }

        /// <summary>
        /// Add SupplementaryReference element to an xml.
        /// </summary>
        /// <param name="value"> To-be-added value for the element. Note: At the moment, the value is SupplementaryReference-Key.</param>
        /// <returns> Xml that added SupplementaryReference element  </returns>
        public string Add(string value)
        {
            // In string mode the element is inserted as the first child of the root, and the new
            // XML string is returned.
            if (_xml != null)
            {
                XDocument xmlDocument = XDocument.Parse(_xml);

                // Note: If the SupplementaryReference element need to be moved to the end of the xml string for some reason, we can use xmlDocument.LastNode.AddBeforeSelf(xElement)
                //       and return precalculated length of the new xml minus length of this element. 
                (xmlDocument.FirstNode as XElement).AddFirst(new XElement(SupplementaryRef, value));
                return xmlDocument.ToString();
            }

            // In node mode the node is changed in place, so the return value is empty.
            if (_xmlNode != null)
            {
                var supplementaryRefElement = _xmlNode.OwnerDocument.CreateElement(SupplementaryRef);
                supplementaryRefElement.InnerText = value;
                _xmlNode.InsertBefore(supplementaryRefElement, _xmlNode.FirstChild);
                return string.Empty;
            }

            return string.Empty;
        }
    }
}
