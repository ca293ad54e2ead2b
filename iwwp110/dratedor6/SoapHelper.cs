using System;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

using System.Xml;


namespace dratedor6
{
    public class SoapHelper
    {
        /// <summary>
        /// Buffering reads the original message's body, so callers should use the returned message
        /// from then on.
        /// </summary>
        public static Message FixMessageBodyCDatas(Message oldMessage)
        {
            using (var buffer = oldMessage.CreateBufferedCopy(Int32.MaxValue))
            using (var source = buffer.CreateMessage())
            using (var sourceReader = source.GetReaderAtBodyContents())
            {
                // The stream is left open because the new message's body is read from it through
                // an XmlReader.
                var bodyStream = new MemoryStream();
                using (var targetWriter = XmlWriter.Create(bodyStream))
                    fixCData(sourceReader, targetWriter);
                // The stream is rewound so that the reader in copyMessageWithReplacedBody starts
                // at the beginning.
                bodyStream.Position = 0;

                return copyMessageWithReplacedBody(oldMessage, bodyStream);
            }
        }

        static void fixCData(XmlDictionaryReader sourceReader, XmlWriter targetWriter)
        {
            targetWriter.WriteStartDocument();
            // The wrapper "R" lets several body elements form one well-formed document, and
            // copyMessageWithReplacedBody later steps inside it.
            targetWriter.WriteStartElement("R");

            //move to the desired node. This example selects the top element "R"
            while (sourceReader.NodeType != XmlNodeType.Element && sourceReader.Read()) ;

            //iterate all child nodes. Replace cdata node within text nodes with real CDATA nodes

            //for each node in sourceReader...
            while (sourceReader.NodeType != XmlNodeType.None)
            {
                //read subtree, and try to replace CDATA nodes if any
                var subTreeReader = sourceReader.ReadSubtree();
                var subtreeDoc = new XmlDocument();
                subtreeDoc.Load(subTreeReader);
                // Repairs are made on the copied subtree, and only its first node is written out.
                fixCDataNodes(subtreeDoc);
                if (subtreeDoc.FirstChild != null)
                    subtreeDoc.FirstChild.WriteTo(targetWriter);

                //move to the next element
                subTreeReader.Close();
                // Moves past the element just handled, and the next loop skips to the following
                // element. The loop ends when the reader reaches the end of input and NodeType
                // becomes None.
                sourceReader.Read();
                while (sourceReader.NodeType != XmlNodeType.Element && sourceReader.Read()) ;
            }

            //close elements
            targetWriter.WriteEndElement();
            targetWriter.WriteEndDocument();
        }

        static void fixCDataNodes(XmlDocument xdoc)
        {
            // Selects text nodes whose content holds CDATA markup as plain escaped text.
            var textNodes = xdoc.SelectNodes("//text()[contains(., '![CDATA[')]");
            foreach (XmlNode theTextNode in textNodes)
            {
                var nodeDoc = new XmlDocument();
                // If the text does not parse as XML, the exception is swallowed before the text is
                // cleared, so that node stays as it was.
                try
                {
                    // Reparses the parent's text as markup. For example, text "<![CDATA[a<b]]>"
                    // yields one CDATA child whose content is "a<b".
                    nodeDoc.LoadXml("<R>" + theTextNode.ParentNode.InnerText + "</R>");
                    // The old text node stays but becomes empty, and the parsed nodes are appended
                    // after it under the same parent.
                    theTextNode.InnerText = "";
                    //import replaces all child nodes

                    foreach (XmlNode theChildNode in nodeDoc.DocumentElement.ChildNodes)
                    {
                        if (theChildNode.NodeType == XmlNodeType.CDATA)
                        {
                            // A new CDATA node is made in xdoc, because nodes from nodeDoc cannot
                            // be appended to another document directly.
                            var cdata = xdoc.CreateCDataSection(Convert.ToString(theChildNode.InnerText));
                            theTextNode.ParentNode.AppendChild(cdata);
                        }
                        else
                        {
                            // Other nodes are imported deeply so that they belong to xdoc.
                            var impNode = xdoc.ImportNode(theChildNode, true);
                            theTextNode.ParentNode.AppendChild(impNode);
                        }
                    }
                }
                catch (Exception)
                {
                    //Supress exceptions that occur in importing empty text nodes  
                }
            }
        }

        static Message copyMessageWithReplacedBody(Message oldMessage, MemoryStream bodyStream)
        {
            var xmlReader = XmlReader.Create(bodyStream);
            // MoveToContent stops on the "R" wrapper, and Read steps into its first child, so the
            // new body holds only the original elements.
            xmlReader.MoveToContent();
            xmlReader.Read();

            // The new message has no action.
            var newMessage = Message.CreateMessage(oldMessage.Version, null, xmlReader);
            newMessage.Headers.CopyHeadersFrom(oldMessage);
            newMessage.Properties.CopyProperties(oldMessage.Properties);

            return newMessage;
        }
    }
}
