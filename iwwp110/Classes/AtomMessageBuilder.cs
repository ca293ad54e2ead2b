namespace Tool.Classes
{
    using Argotic.Common;
    using Argotic.Extensions;
    using Argotic.Syndication;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Tool.Classes.Runtime.Extensions;
    using Tool.Interfaces.Runtime;

    /// <summary>
    /// Represent Atom message builder. Enables converting Atom Feeds and Entries from and into Xml.
    /// </summary>
    public abstract class AtomMessageBuilder : IAtomMessageBuilderReader
    {
        /// <summary>
        /// The syndication extension to be used.
        /// </summary>
        protected ISyndicationExtension _extension;

        #region Protected Methods

        /// <summary>
        /// Setups the extension by setting the values needed.
        /// </summary>
        /// <param name="httpMethod">The http method.</param>
        /// <param name="inputXml">The input XML.</param>
        /// <param name="requestHeaders">The request headers.</param>
        /// <param name="url">The URL.</param>
        protected abstract void SetupExtension(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url);

        /// <summary>
        /// Setups the atom entry.
        /// </summary>
        /// <returns>New Atom entry.</returns>
        protected abstract AtomEntry SetupAtomEntry();

        /// <summary>
        /// Preprocesses the xml to remove namespaces.
        /// </summary>
        /// <param name="xml">The xml.</param>
        /// <returns>Xml without namespaces.</returns>
        protected abstract string PreprocessXml(string xml);

        #endregion //Protected Methods

        #region PublicMethods

        /// <summary>
        /// Converts list of inputs into an atom feed.
        /// </summary>
        /// <param name="atomId">The atom id.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns>
        /// String representation of a atom feed with the given id.
        /// </returns>
        public string InputsToAtomFeed(AtomId atomId, List<IAtomMessageBuilderXmlInput> inputs)
        {
            // An input with null or empty InputXml becomes a null placeholder, and CreateAtomFeed
            // skips it. The feed can therefore hold fewer entries than there are inputs, with the
            // rest kept in order. Non-empty InputXml must be well-formed, or CreateDataStream
            // throws XmlException.
            List<AtomEntry> entries = inputs.ConvertAll(input =>
            {
                AtomEntry entry;
                string inputXml = input.InputXml;
                if (!string.IsNullOrEmpty(inputXml))
                {
                    using (MemoryStream ms = CreateDataStream(inputXml))
                    {
                        entry = CreateAtomEntry(ms, input.HttpMethod);
                    }
                }
                else
                {
                    return null;
                }

                return entry;
            });
            AtomFeed feed = CreateAtomFeed(atomId, entries);
            // UpdatedOn is set from local time.
            feed.UpdatedOn = DateTime.Now;
            // Before saving, GetFeedAsString sets IsFeed on each entry's first extension.
            return GetFeedAsString(feed);
        }

        /// <summary>
        /// Adds the if match header to atom xml.
        /// </summary>
        /// <param name="atomXml">The atom XML.</param>
        /// <param name="ifMatchValue">The if match value.</param>
        /// <returns>
        /// Atom XML containing If-Match header.
        /// </returns>
        public string AddIfMatchHeaderToAtomXml(string atomXml, string ifMatchValue)
        {
            AtomEntry entry;
            using (MemoryStream ms = CreateDataStream(atomXml))
            {
                entry = CreateAtomEntry(ms);
                // Throws ArgumentException if the entry has no extensions or its first extension
                // is not an SDataSyndicationExtension.
                GetSDataExtensionFromAtomEntry(entry).IfMatchValue = ifMatchValue;
            }

            return EntryAsText(entry);
        }

        /// <summary>
        /// Converts the input XML into an Atom entry suitable for SData requests.
        /// </summary>
        /// <param name="httpMethod">The http method.</param>
        /// <param name="inputXml">The input XML.</param>
        /// <param name="requestHeaders">The request headers.</param>
        /// <param name="url">The URL.</param>
        /// <returns>
        /// String representation of an Xml describing an Atom entry.
        /// </returns>
        public string InputXmlToAtom(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url)
        {
            // Empty input returns an empty string; no extension or entry is set up.
            if (string.IsNullOrEmpty(inputXml))
            {
                return string.Empty;
            }

            // SetupExtension receives the preprocessed XML, not the original text.
            inputXml = PreprocessXml(inputXml);

            SetupExtension(httpMethod, inputXml, requestHeaders, url);
            AtomEntry inputEntry = SetupAtomEntry();

            // Only PUT changes the entry. GET, POST, DELETE and any other verb leave it as
            // SetupAtomEntry built it.
            switch (httpMethod)
            {
                case "PUT":
                    if (string.IsNullOrEmpty(url))
                    {
                        throw new ArgumentNullException(url);
                    }

                    // A PUT needs an absolute, well-formed URL; new Uri throws UriFormatException
                    // otherwise.
                    inputEntry.Id = new AtomId(new Uri(url));
                    break;
                case "GET":
                    break;
                case "POST":
                    break;
                case "DELETE":
                    break;
            }

            return EntryAsText(inputEntry);
        }

        /// <summary>
        /// Converts an Atom entry received to an output Xml.
        /// </summary>
        /// <param name="httpMethod">The http method.</param>
        /// <param name="receivedAtom">The string representation of received Atom Entry.</param>
        /// <param name="responseHeaders">The response headers.</param>
        /// <param name="url">The URL.</param>
        /// <returns>
        /// String representation of an Xml output.
        /// </returns>
        public string AtomToOutputXml(string httpMethod, string receivedAtom, Dictionary<string, string> responseHeaders, string url)
        {
            var result = string.Empty;

            // The root element decides the path. A root that is neither feed nor entry, such as
            // error, yields an empty string. Malformed input throws XmlException while the root is
            // checked.
            if (IsFeed(receivedAtom))
            {
                // An empty author name, at feed level and in each entry, is set to the text
                // "author" before the feed is parsed.
                receivedAtom = FixFeedProperty("author", "name", receivedAtom);
                using (MemoryStream ms = CreateDataStream(receivedAtom))
                {
                    AtomFeed atomFeed = CreateAtomFeed(ms);
                    result = FeedToText(atomFeed);
                }
            }
            else if (IsEntry(receivedAtom))
            {
                receivedAtom = FixEntryProperty("author", "name", receivedAtom);
                result = GetXmlFromEntry(receivedAtom);
            }

            return result;
        }

        #endregion //PublicMethods

        #region Protected methods

        /// <summary>
        /// Represents Atom Entry as a parsed string.
        /// </summary>
        /// <param name="atomEntry">The atom entry.</param>
        /// <returns>
        /// Parsed string representation of given Atom Entry.
        /// </returns>
        protected string EntryAsText(AtomEntry atomEntry)
        {
            string result = string.Empty;

            using (Stream se = new MemoryStream())
            {
                // Save writes a full document. Reloading it below and returning only the root's
                // OuterXml drops the XML declaration.
                atomEntry.Save(se);
                se.Flush();
                se.Position = 0;
                result = new StreamReader(se).ReadToEnd();
            }

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(result);
            return xmlDocument.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Gets the feed as string.
        /// </summary>
        /// <param name="atomFeed">The atom feed.</param>
        /// <returns>String representation of given (parsed) feed.</returns>
        protected string GetFeedAsString(AtomFeed atomFeed)
        {
            string result = string.Empty;

            foreach (AtomEntry entry in atomFeed.Entries)
            {
                // Only the first extension of each entry is used. Entries that have extensions
                // must have an SDataSyndicationExtension first, because the "as" cast is
                // dereferenced without a null check.
                if (entry.Extensions.Any())
                {
                    (entry.Extensions.First() as SDataSyndicationExtension).IsFeed = true;
                }
            }

            using (Stream stream = new MemoryStream())
            {
                atomFeed.Save(stream);
                stream.Flush();
                stream.Position = 0;
                result = new StreamReader(stream).ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Feeds to text.
        /// </summary>
        /// <param name="feed">The feed.</param>
        /// <returns>
        /// String representation of parsed feed.
        /// </returns>
        protected virtual string FeedToText(AtomFeed feed)
        {
            StringBuilder receivedOutput = new StringBuilder();

            foreach (AtomEntry entry in feed.Entries)
            {
                if (entry.Extensions.Any())
                {
                    IXmlOutput xmlOutput = entry.Extensions.First() as IXmlOutput;
                    if (xmlOutput != null)
                    {
                        XmlDocument document = new XmlDocument();
                        // The document is loaded only to check that each fragment is well-formed.
                        // A malformed XmlOutput throws XmlException before it is appended.
                        document.LoadXml(xmlOutput.XmlOutput);

                        receivedOutput.Append(xmlOutput.XmlOutput);
                    }
                }
            }

            string xmlOutputAsString = receivedOutput.ToString();
            receivedOutput = new StringBuilder();

            using (XmlWriter xmlWriter = XmlWriter.Create(new StringWriter(receivedOutput)))
            {
                // The feed title becomes the root element name, with characters that no XML name
                // may hold encoded (a space as _x0020_). The joined entry outputs are written raw
                // inside it: a title "accounts" with two entries gives <accounts>…</accounts>.
                // Because the target is a StringWriter, the declaration names utf-16.
                xmlWriter.WriteStartElement(XmlConvert.EncodeLocalName(feed.Title.Content));
                xmlWriter.WriteRaw(xmlOutputAsString);
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
            }

            return receivedOutput.ToString();
        }
        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Gets the XML from entry.
        /// </summary>
        /// <param name="receivedAtom">The received atom.</param>
        /// <returns>XML representation of given (parsed) entry.</returns>
        private string GetXmlFromEntry(string receivedAtom)
        {
            string output = string.Empty;

            using (MemoryStream ms = CreateDataStream(receivedAtom))
            {
                AtomEntry atomEntry = CreateAtomEntry(ms);
                // Only the first extension is consulted. With no extensions, or a first extension
                // that is not IXmlOutput, the result is an empty string.
                if (atomEntry.Extensions.Any())
                {
                    IXmlOutput xmlOutput = atomEntry.Extensions.First() as IXmlOutput;
                    if (xmlOutput != null)
                    {
                        output = xmlOutput.XmlOutput;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Creates the atom entry from the given stream and sets the operation type.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="operationType">Type of the operation.</param>
        /// <returns>
        /// New atom entry.
        /// </returns>
        private AtomEntry CreateAtomEntry(Stream stream, string operationType)
        {
            AtomEntry entry = new AtomEntry();
            SyndicationResourceLoadSettings resourceLoadSettings = new SyndicationResourceLoadSettings();
            // Registering the concrete type of _extension lets the loader attach that extension
            // when parsing. _extension must be set before any load.
            resourceLoadSettings.AutoDetectExtensions = true;
            resourceLoadSettings.SupportedExtensions.Add(_extension.GetType());
            entry.Load(stream, resourceLoadSettings);

            // An empty operation type leaves whatever the parsed extension already holds.
            if (!string.IsNullOrEmpty(operationType))
            {
                if (entry.Extensions.Any() && entry.Extensions.First() is SDataSyndicationExtension)
                {
                    (entry.Extensions.First() as SDataSyndicationExtension).OperationType = operationType;
                }
            }

            return entry;
        }

        /// <summary>
        /// Gets the SData extension from atom entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>SData extension from the given entry.</returns>
        /// <exception cref="System.ArgumentException">
        /// Atom passed does not use the SDataSyndicationExtension
        /// or
        /// Atom passed does not contain any syndication extensions
        /// </exception>
        private SDataSyndicationExtension GetSDataExtensionFromAtomEntry(AtomEntry entry)
        {
            if (entry.Extensions.Any())
            {
                if (entry.Extensions.First() is SDataSyndicationExtension)
                {
                    return entry.Extensions.First() as SDataSyndicationExtension;
                }
                else
                {
                    throw new ArgumentException("Atom passed does not use the SDataSyndicationExtension");
                }
            }
            else
            {
                throw new ArgumentException("Atom passed does not contain any syndication extensions");
            }
        }

        /// <summary>
        /// Creates the atom entry from the given stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>
        /// New atom entry.
        /// </returns>
        private AtomEntry CreateAtomEntry(Stream stream)
        {
            // Passing an empty string keeps the operation type as parsed.
            return CreateAtomEntry(stream, string.Empty);
        }

        /// <summary>
        /// Creates the entry node from output.
        /// </summary>
        /// <param name="xml">The xml.</param>
        /// <returns>Output without root element..</returns>
        private string CreateEntryNodeFromOutput(string xml)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                xmlWriter.WriteStartElement("entry");
                xmlWriter.WriteRaw(GetWithoutRoot(xml));
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the xml without root element.
        /// </summary>
        /// <param name="xml">The xml.</param>
        /// <returns>Xml without root element.</returns>
        private string GetWithoutRoot(string xml)
        {
            var result = string.Empty;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                result = doc.DocumentElement.InnerXml;
            }
            catch (XmlException)
            {
                // Malformed XML yields an empty string instead of an exception, so the caller
                // writes an empty element.
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Creates the atom feed from the given memory stream.
        /// </summary>
        /// <param name="ms">The memory stream.</param>
        /// <returns>New atom feed.</returns>
        private AtomFeed CreateAtomFeed(MemoryStream ms)
        {
            AtomFeed atomFeed;
            SyndicationResourceLoadSettings resourceLoadSettings;
            PrepareNewAtomFeed(out atomFeed, out resourceLoadSettings);
            // XmlReader detects the encoding from the bytes and the declaration, matching the byte
            // form that CreateDataStream chose.
            atomFeed.Load(XmlReader.Create(ms), resourceLoadSettings);

            return atomFeed;
        }

        /// <summary>
        /// Prepares the new atom feed settings.
        /// </summary>
        /// <param name="feed">The feed.</param>
        /// <param name="settings">The settings.</param>
        private void PrepareNewAtomFeed(out AtomFeed feed, out SyndicationResourceLoadSettings settings)
        {
            feed = new AtomFeed();
            settings = new SyndicationResourceLoadSettings();
            settings.AutoDetectExtensions = true;
            settings.SupportedExtensions.Add(_extension.GetType());
        }

        /// <summary>
        /// Creates the atom feed.
        /// </summary>
        /// <param name="atomId">The atom id.</param>
        /// <param name="entries">The entries.</param>
        /// <returns>
        /// New Atom feed.
        /// </returns>
        private AtomFeed CreateAtomFeed(AtomId atomId, List<AtomEntry> entries)
        {
            AtomFeed feed;
            SyndicationResourceLoadSettings settings;
            PrepareNewAtomFeed(out feed, out settings);

            // Entries are added in list order, and null placeholders from empty inputs are
            // skipped.
            feed.Id = atomId;
            foreach (var entry in entries)
            {
                if (entry != null)
                {
                    feed.AddEntry(entry);
                }
            }

            return feed;
        }

        /// <summary>
        /// Creates the data stream.
        /// </summary>
        /// <param name="receivedAtom">The received atom.</param>
        /// <returns>
        /// New memory stream.
        /// </returns>
        private MemoryStream CreateDataStream(string receivedAtom)
        {
            XmlDocument doc = new XmlDocument();
            // Loading first checks that the text is well-formed and exposes the declaration;
            // malformed text throws XmlException. GetBytes writes no BOM, so the declared encoding
            // selects the byte form. encoding="utf-16" gives UTF-16LE, and no declaration or any
            // other value gives UTF-8.
            doc.LoadXml(receivedAtom);
            byte[] array;
            XmlDeclaration declaration = doc.ChildNodes.OfType<XmlDeclaration>().FirstOrDefault();
            if (declaration != null && declaration.Encoding.ToLower() == "utf-16")
            {
                array = Encoding.Unicode.GetBytes(receivedAtom);
            }
            else
            {
                array = Encoding.UTF8.GetBytes(receivedAtom);
            }

            // load received Atom into a memory stream
            MemoryStream ms = new MemoryStream();
            ms.Write(array, 0, array.Length);
            ms.Flush();
            // The stream is rewound so the loader reads from the start. The caller owns it and
            // disposes it.
            ms.Position = 0;

            return ms;
        }

        /// <summary>
        /// Determines whether the given Atom is of the given type.
        /// </summary>
        /// <param name="atom">The Atom.</param>
        /// <param name="type">The type.</param>
        /// <returns>Is the given Atom of the given type.</returns>
        private bool IsOfType(string atom, string type)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(atom);

            // LocalName ignores the prefix and namespace, and the comparison is lower-cased, so
            // "atom:feed", "Feed" and "feed" all match "feed".
            return doc.DocumentElement.LocalName.ToLower() == type;
        }

        /// <summary>
        /// Determines whether the specified atom is an entry.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <returns>
        ///   <c>true</c> if the specified atom is entry; otherwise, <c>false</c>.
        /// </returns>
        private bool IsEntry(string atom)
        {
            return IsOfType(atom, "entry");
        }

        /// <summary>
        /// Determines whether the specified atom is feed.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <returns>
        ///   <c>true</c> if the specified atom is feed; otherwise, <c>false</c>.
        /// </returns>
        private bool IsFeed(string atom)
        {
            return IsOfType(atom, "feed");
        }

        /// <summary>
        /// Determines whether the specified atom is error.
        /// </summary>
        /// <param name="atom">The atom.</param>
        /// <returns>
        ///   <c>true</c> if the specified atom is error; otherwise, <c>false</c>.
        /// </returns>
        private bool IsError(string atom)
        {
            return IsOfType(atom, "error");
        }

        /// <summary>
        /// Fixes the entry property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="subName">Name of the sub.</param>
        /// <param name="receivedAtom">The received atom.</param>
        /// <returns>Fixed entry property.</returns>
        private string FixEntryProperty(string propertyName, string subName, string receivedAtom)
        {
            // The "//" search finds Atom entries at any depth, not only the root.
            string xpath = "//atom:entry";

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(receivedAtom);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            // Only elements in the Atom namespace match; an entry outside it is left unchanged.
            XmlNodeList nodeList = xmlDoc.SelectNodes(xpath, nsmgr);
            foreach (XmlNode node in nodeList)
            {
                FixEntryProperty(propertyName, subName, node);
            }

            StringBuilder sb = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(sb);
            xmlDoc.WriteTo(xmlWriter);
            xmlWriter.Flush();
            return sb.ToString();
        }

        /// <summary>
        /// Fixes the entry property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="subName">Name of the sub.</param>
        /// <param name="node">The node.</param>
        private void FixEntryProperty(string propertyName, string subName, XmlNode node)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            XmlNodeList subList = node.SelectNodes(string.Format("atom:{0}/atom:{1}", propertyName, subName), nsmgr);
            // Only a single empty name is filled. Zero names or several names are left as they
            // are. For example, <author><name/></author> becomes
            // <author><name>author</name></author>.
            if (subList.Count == 1 && string.IsNullOrEmpty(subList[0].InnerText))
            {
                subList[0].InnerText = propertyName;
            }
        }

        /// <summary>
        /// Fixes the feed property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="subName">Name of the sub.</param>
        /// <param name="receivedAtom">The received atom.</param>
        /// <returns>Fixed feed property.</returns>
        private string FixFeedProperty(string propertyName, string subName, string receivedAtom)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(receivedAtom);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            // Feeds are found at any depth, but only those in the Atom namespace.
            XmlNodeList nodeList = xmlDoc.SelectNodes("//atom:feed", nsmgr);

            foreach (XmlNode node in nodeList)
            {
                XmlNodeList subList = node.SelectNodes(string.Format("atom:{0}/atom:{1}", propertyName, subName), nsmgr);
                if (subList.Count == 1 && string.IsNullOrEmpty(subList[0].InnerText))
                {
                    subList[0].InnerText = propertyName;
                }

                var entries = node.SelectNodes("atom:entry", nsmgr);
                foreach (XmlNode entryNode in entries)
                {
                    // The entry-level fix always uses author and name, whatever propertyName and
                    // subName are.
                    FixEntryProperty("author", "name", entryNode);
                }
            }

            StringBuilder sb = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(sb);
            xmlDoc.WriteTo(xmlWriter);
            xmlWriter.Flush();
            return sb.ToString();
        }

        #endregion Private methods
    }
}
