/*
 * Converts between plain XML bodies and Atom entries or feeds that carry one syndication
 * extension, parsed and written with Argotic. Outbound, InputXmlToAtom runs the subclass hooks
 * PreprocessXml, SetupExtension and SetupAtomEntry in that order and serializes the entry, while
 * InputsToAtomFeed loads already serialized entries and joins them into one feed. Inbound,
 * AtomToOutputXml picks feed or entry handling by the root's name, fills empty author names,
 * parses the text and returns the XML held by each entry's extension. The shared _extension
 * supplies the extension type registered for every parse, and all text passes through UTF-8 memory
 * streams.
 */
using Argotic.Common;
using Argotic.Extensions;
using Argotic.Syndication;
using Tool.Classes.Runtime.Extensions;
using Tool.Interfaces.Runtime;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Tool.Classes
{
    public abstract class AtomMessageBuilder : IAtomMessageBuilderReader
    {
        /// <summary>
        /// Must be assigned by the subclass before any parse, because every entry and feed load
        /// registers its runtime type as a supported extension.
        /// </summary>
        protected ISyndicationExtension _extension;

        /// <summary>
        /// Called second by InputXmlToAtom, after PreprocessXml, with the already preprocessed XML.
        /// </summary>
        protected abstract void SetupExtension(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url);

        /// <summary>
        /// Called last, after SetupExtension, so the entry it returns can carry the extension as
        /// just filled.
        /// </summary>
        protected abstract AtomEntry SetupAtomEntry();

        /// <summary>
        /// Called first; its result replaces the input for both later hooks.
        /// </summary>
        protected abstract string PreprocessXml(string xml);


        public string InputsToAtomFeed(AtomId atomId, List<IAtomMessageBuilderXmlInput> inputs)
        {
            // Each input is expected to hold a serialized Atom entry; an empty one becomes a null
            // slot that CreateAtomFeed skips, so three inputs with one empty give a two-entry
            // feed.
            List<AtomEntry> entries = inputs.ConvertAll(input =>
            {
                string inputXml = input.InputXml;
                if (string.IsNullOrEmpty(inputXml))
                {
                    return null;
                }

                using (MemoryStream ms = CreateDataStream(inputXml))
                {
                    // A non-empty HttpMethod overrides the OperationType read from the entry; the
                    // stream is disposed as soon as the load finishes.
                    return CreateAtomEntry(ms, input.HttpMethod);
                }
            });

            AtomFeed feed = CreateAtomFeed(atomId, entries);
            // Stamped with local time just before serializing.
            feed.UpdatedOn = System.DateTime.Now;
            return GetFeedAsString(feed);
        }



        /// <summary>
        /// Parses a serialized entry with extension auto-detection and the shared extension's type
        /// registered; only the first extension found is then checked for SData.
        /// </summary>
        private AtomEntry CreateAtomEntry(Stream stream, string operationType)
        {
            AtomEntry entry = new AtomEntry();
            SyndicationResourceLoadSettings settings = new SyndicationResourceLoadSettings();
            settings.AutoDetectExtensions = true;
            settings.SupportedExtensions.Add(_extension.GetType());
            entry.Load(stream, settings);

            // A null or empty operationType keeps whatever OperationType the parsed XML supplied.
            if (!string.IsNullOrEmpty(operationType) && entry.Extensions.First() is SDataSyndicationExtension)
            {
                (entry.Extensions.First() as SDataSyndicationExtension).OperationType = operationType;
            }
            return entry;
        }

        /// <summary>
        /// Round-trips an entry string: parse it, overwrite the SData If-Match value, then
        /// serialize it back through EntryAsText, which drops the XML declaration.
        /// </summary>
        public string AddIfMatchHeaderToAtomXml(string atomXml, string ifMatchValue)
        {
            AtomEntry entry;
            using (MemoryStream ms = CreateDataStream(atomXml))
            {
                entry = CreateAtomEntry(ms);
                var sdataExtension = GetSDataExtensionFromAtomEntry(entry);
                sdataExtension.IfMatchValue = ifMatchValue;
            }

            return EntryAsText(entry);
        }

        /// <summary>
        /// Only the first extension is inspected; any other type there throws ArgumentException to
        /// the caller.
        /// </summary>
        private SDataSyndicationExtension GetSDataExtensionFromAtomEntry(AtomEntry entry)
        {
            if (entry.Extensions.First() is SDataSyndicationExtension)
            {
                return entry.Extensions.First() as SDataSyndicationExtension;
            }
            else
            {
                throw new System.ArgumentException("Atom passed does not use the SDataSyndicationExtension");
            }
        }

        private AtomEntry CreateAtomEntry(Stream stream)
        {
            return CreateAtomEntry(stream, string.Empty);
        }

        /// <summary>
        /// Replaces a document's root with an entry element around the same children; for example a
        /// root a holding an empty b gives an entry holding that b.
        /// </summary>
        private string CreateEntryNodeFromOutput(string xml)
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("entry");

                // WriteRaw inserts the children without escaping, so they stay markup instead of
                // becoming text.
                writer.WriteRaw(GetWithoutRoot(xml));
                writer.WriteEndElement();
                writer.Flush();
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only XmlException is caught, so input that does not parse yields an empty string and, in
        /// CreateEntryNodeFromOutput, an empty entry element; the root's own tag and attributes are
        /// never returned.
        /// </summary>
        private string GetWithoutRoot(string xml)
        {
            string ret = string.Empty;
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(xml);
                ret = document.DocumentElement.InnerXml;
            }
            catch (XmlException)
            {
                ret = string.Empty;
            }

            return ret;
        }

        private AtomFeed CreateAtomFeed(MemoryStream ms)
        {
            AtomFeed feed;
            SyndicationResourceLoadSettings settings;
            PrepareNewAtomFeed(out feed, out settings);

            // The reader starts at the stream's current position, so callers pass a stream already
            // rewound by CreateDataStream.
            feed.Load(XmlReader.Create(ms), settings);

            return feed;
        }

        /// <summary>
        /// Shared by both feed builders so each registers the same extension type with
        /// auto-detection on.
        /// </summary>
        private void PrepareNewAtomFeed(out AtomFeed feed, out SyndicationResourceLoadSettings settings)
        {
            feed = new AtomFeed();
            settings = new SyndicationResourceLoadSettings();
            settings.AutoDetectExtensions = true;
            settings.SupportedExtensions.Add(_extension.GetType());
        }

        /// <summary>
        /// The null slots skipped here come from empty inputs in InputsToAtomFeed.
        /// </summary>
        private AtomFeed CreateAtomFeed(AtomId atomId, List<AtomEntry> entries)
        {
            AtomFeed feed;
            SyndicationResourceLoadSettings settings;
            PrepareNewAtomFeed(out feed, out settings);

            feed.Id = atomId;

            foreach (AtomEntry entry in entries)
            {
                if (entry != null)
                {
                    feed.AddEntry(entry);
                }
            }

            return feed;
        }

        /// <summary>
        /// Encodes as UTF-8 with no byte-order mark and rewinds to position zero so loaders read
        /// from the start; the caller owns and disposes the returned stream.
        /// </summary>
        private MemoryStream CreateDataStream(string receivedAtom)
        {
            byte[] encodedBytes = Encoding.UTF8.GetBytes(receivedAtom);

            MemoryStream ms = new MemoryStream();
            ms.Write(encodedBytes, 0, encodedBytes.Length);
            ms.Flush();
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Parses the whole string and compares the lowercased local name of the root, ignoring its
        /// namespace, so type must be given in lower case; malformed XML throws XmlException here.
        /// </summary>
        private bool IsOfType(string atom, string type)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(atom);
            return doc.DocumentElement.LocalName.ToLower() == type;
        }

        private bool IsEntry(string atom)
        {
            return IsOfType(atom, "entry");
        }

        private bool IsFeed(string atom)
        {
            return IsOfType(atom, "feed");
        }

        private bool IsError(string atom)
        {
            return IsOfType(atom, "error");
        }

        /// <summary>
        /// This function checks the author name of all entries - if it's null/empty, the author name will be populated with
        /// the property passed in (otherwise ArgumentOutOfRange is thrown on atom.Save).
        /// </summary>
        private string FixEntryProperty(string propertyName, string subName, string receivedAtom)
        {
            // Matches Atom entries at any depth, including ones nested inside a feed.
            string selectXpath = "//atom:entry";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(receivedAtom);

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("atom", "http://www.w3.org/2005/Atom");

            foreach (XmlNode node in doc.SelectNodes(selectXpath, ns))
            {
                FixEntryProperty(propertyName, subName, node);
            }

            StringBuilder builder = new StringBuilder();
            var writer = XmlWriter.Create(builder);
            doc.WriteTo(writer);
            writer.Flush();
            return builder.ToString();
        }

        /// <summary>
        /// Fills the child only when exactly one match exists and its text is empty; zero or
        /// several matches are left alone. The fill text is propertyName itself, so an empty author
        /// name becomes the text author.
        /// </summary>
        private void FixEntryProperty(string propertyName, string subName, XmlNode node)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            ns.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            XmlNodeList authorNodes = node.SelectNodes(string.Format("atom:{0}/atom:{1}", propertyName, subName), ns);
            if (authorNodes.Count == 1 && string.IsNullOrEmpty(authorNodes[0].InnerText))
            {
                authorNodes[0].InnerText = propertyName;
            }
        }

        /// <summary>
        /// Fixes the feed-level property, then the author name of each direct child entry; entries
        /// whose author name already has text are unchanged.
        /// </summary>
        private string FixFeedProperty(string propertyName, string subName, string receivedAtom)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(receivedAtom);

            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("atom", "http://www.w3.org/2005/Atom");

            foreach (XmlNode feedNode in xmlDoc.SelectNodes("//atom:feed", ns))
            {
                XmlNodeList authorNodes = feedNode.SelectNodes(string.Format("atom:{0}/atom:{1}", propertyName, subName), ns);
                if (authorNodes.Count == 1 && string.IsNullOrEmpty(authorNodes[0].InnerText))
                {
                    authorNodes[0].InnerText = propertyName;
                }

                foreach (XmlNode entryNode in feedNode.SelectNodes("atom:entry", ns))
                {
                    FixEntryProperty("author", "name", entryNode);
                }
            }

            StringBuilder builder = new StringBuilder();
            var writer = XmlWriter.Create(builder);
            xmlDoc.WriteTo(writer);
            writer.Flush();
            return builder.ToString();
        }

        /// <summary>
        /// Empty input returns before any hook runs, so the extension keeps whatever state the
        /// previous call left in it.
        /// </summary>
        public string InputXmlToAtom(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url)
        {
            if (string.IsNullOrEmpty(inputXml))
            {
                return string.Empty;
            }

            inputXml = PreprocessXml(inputXml);

            SetupExtension(httpMethod, inputXml, requestHeaders, url);

            AtomEntry entry = SetupAtomEntry();

            // Only PUT changes the entry; the other listed verbs, and any unlisted or differently
            // cased verb, leave the Id unset.
            switch (httpMethod)
            {
                case "PUT":
                    {
                        if (string.IsNullOrEmpty(url))
                        {
                            throw new System.ArgumentNullException("url");
                        }

                        // The URL must be absolute, because the string constructor of Uri rejects
                        // relative ones.
                        entry.Id = new AtomId(new System.Uri(url));
                        break;
                    }
                case "GET":
                    {
                        break;
                    }
                case "POST":
                    {
                        break;
                    }
                case "DELETE":
                    {
                        break;
                    }
            }


            return EntryAsText(entry);
        }

        /// <summary>
        /// depends whether or not the atom is an entry or a feed
        /// </summary>
        /// <returns>Xml for responses</returns>
        public string AtomToOutputXml(string httpMethod, string receivedAtom, Dictionary<string, string> responseHeaders, string url)
        {
            // A root that is neither feed nor entry, such as error, gives an empty string.
            string ret = string.Empty;
            if (IsFeed(receivedAtom))
            {
                // The fix works on the raw text before Argotic parses it.
                receivedAtom = FixFeedProperty("author", "name", receivedAtom);

                using (MemoryStream ms = CreateDataStream(receivedAtom))
                {
                    AtomFeed atomFeed = CreateAtomFeed(ms);
                    ret = FeedToText(atomFeed);
                }
            }
            else if (IsEntry(receivedAtom))
            {
                receivedAtom = FixEntryProperty("author", "name", receivedAtom);

                ret = GetXmlFromEntry(receivedAtom);
            }
            return ret;
        }

        /// <summary>
        /// Returns the XML held by the entry's first extension, or an empty string when that
        /// extension does not implement IXmlOutput.
        /// </summary>
        private string GetXmlFromEntry(string receivedAtom)
        {
            string ret = string.Empty;
            using (MemoryStream ms = CreateDataStream(receivedAtom))
            {
                AtomEntry atomEntry = CreateAtomEntry(ms);

                IXmlOutput output = atomEntry.Extensions.First() as IXmlOutput;
                if (output != null)
                {
                    ret = output.XmlOutput;
                }
            }
            return ret;
        }

        /// <summary>
        /// Saves through a memory stream and then reparses, so only the root element's outer markup
        /// is returned, without any XML declaration the save wrote.
        /// </summary>
        protected string EntryAsText(AtomEntry atomEntry)
        {
            string ret = string.Empty;
            using (Stream ms = new MemoryStream())
            {
                atomEntry.Save(ms);
                ms.Flush();

                ms.Position = 0;
                ret = new StreamReader(ms).ReadToEnd();
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ret);
                return doc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Every entry's first extension is marked as a feed member before saving; unlike
        /// EntryAsText, the text is returned exactly as saved.
        /// </summary>
        protected string GetFeedAsString(AtomFeed atomFeed)
        {
            string ret = string.Empty;
            foreach (AtomEntry atomEntry in atomFeed.Entries)
            {
                (atomEntry.Extensions.First() as SDataSyndicationExtension).IsFeed = true;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                atomFeed.Save(ms);
                ms.Flush();

                ms.Position = 0;
                ret = new StreamReader(ms).ReadToEnd();
            }
                

            return ret;
        }

        /// <summary>
        /// Concatenates the stored XML of each entry whose first extension implements IXmlOutput
        /// and wraps it in one element named after the feed title; with no such entries the wrapper
        /// is empty. A title such as My Items becomes the element name My_x0020_Items.
        /// </summary>
        protected virtual string FeedToText(AtomFeed feed)
        {
            StringBuilder sb = new StringBuilder();
            foreach (AtomEntry entry in feed.Entries)
            {
                var entryXml = entry.Extensions.First() as IXmlOutput;
                if (entryXml != null)
                {
                    XmlDocument doc = new XmlDocument();
                    // Each output must parse as XML; a malformed one throws before anything is
                    // appended.
                    doc.LoadXml(entryXml.XmlOutput);
                    sb.Append(entryXml.XmlOutput);
                }
            }
            string temp = sb.ToString();
            sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(new StringWriter(sb));
            // Characters of the title that no XML name may hold are encoded.
            writer.WriteStartElement(XmlConvert.EncodeLocalName(feed.Title.Content));

            writer.WriteRaw(temp);
            writer.WriteEndElement();
            writer.Flush();

            return sb.ToString();
        }
    }
}
