// Stand-in for Argotic.Syndication (AtomFeed, AtomEntry, AtomId, AtomTextConstruct) of the Atom library
// Argotic: reads and writes Atom 1.0 feeds and entries (RFC 4287) and the syndication extensions that they
// carry. Only the members that the web-service core calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Argotic.Common;
using Argotic.Extensions;

namespace Argotic.Syndication
{
    /// <summary>The permanent identifier of a feed or an entry (atom:id).</summary>
    public class AtomId
    {
        public AtomId(Uri uri)
        {
            Uri = uri;
        }

        internal Uri Uri { get; private set; }
    }

    /// <summary>Human-readable text of a feed or an entry, such as atom:title.</summary>
    public class AtomTextConstruct
    {
        public string Content { get; internal set; }
    }

    /// <summary>Reading and writing shared by feeds and entries.</summary>
    internal static class AtomFormat
    {
        internal const string Namespace = "http://www.w3.org/2005/Atom";
        internal const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";

        internal static XmlNamespaceManager CreateNamespaceManager(XmlNameTable nameTable)
        {
            XmlNamespaceManager manager = new XmlNamespaceManager(nameTable);
            manager.AddNamespace("atom", Namespace);
            return manager;
        }

        internal static XmlWriterSettings WriterSettings()
        {
            return new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false };
        }

        internal static AtomId ReadId(XmlNode parent, XmlNamespaceManager manager)
        {
            XmlNode id = parent.SelectSingleNode("atom:id", manager);
            if (id == null || string.IsNullOrEmpty(id.InnerText.Trim()))
            {
                return null;
            }

            return new AtomId(new Uri(id.InnerText.Trim(), UriKind.RelativeOrAbsolute));
        }

        internal static DateTime ReadUpdated(XmlNode parent, XmlNamespaceManager manager)
        {
            XmlNode updated = parent.SelectSingleNode("atom:updated", manager);
            DateTime value;
            if (updated != null && DateTime.TryParse(updated.InnerText.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
            {
                return value;
            }

            return DateTime.MinValue;
        }

        internal static void WriteCommon(XmlWriter writer, AtomId id, string title, DateTime updatedOn)
        {
            if (id != null)
            {
                writer.WriteElementString("id", Namespace, id.Uri.OriginalString);
            }

            writer.WriteStartElement("title", Namespace);
            writer.WriteAttributeString("type", "text");
            writer.WriteString(title ?? string.Empty);
            writer.WriteEndElement();

            if (updatedOn != DateTime.MinValue)
            {
                writer.WriteElementString("updated", Namespace, XmlConvert.ToString(updatedOn, XmlDateTimeSerializationMode.RoundtripKind));
            }
        }

        /// <summary>Declares the namespaces of the given extensions once each.</summary>
        internal static void WriteNamespaceDeclarations(XmlWriter writer, IEnumerable<ISyndicationExtension> extensions)
        {
            HashSet<string> declared = new HashSet<string>();
            foreach (ISyndicationExtension extension in extensions)
            {
                if (declared.Add(extension.XmlNamespace))
                {
                    extension.WriteXmlNamespaceDeclaration(writer);
                }
            }
        }
    }

    /// <summary>An Atom entry (atom:entry) with its syndication extensions.</summary>
    public class AtomEntry
    {
        private readonly List<ISyndicationExtension> _extensions = new List<ISyndicationExtension>();

        public AtomId Id { get; set; }

        public DateTime UpdatedOn { get; set; }

        /// <summary>The entry's xml:base.</summary>
        public Uri BaseUri { get; set; }

        public IEnumerable<ISyndicationExtension> Extensions
        {
            get { return _extensions; }
        }

        public bool AddExtension(ISyndicationExtension extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            _extensions.Add(extension);
            return true;
        }

        /// <summary>Reads an entry document. The supported extensions present in it are created and loaded.</summary>
        public void Load(Stream stream, SyndicationResourceLoadSettings settings)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlDocument document = new XmlDocument();
            document.Load(stream);
            XmlElement root = document.DocumentElement;
            if (root.LocalName != "entry" || root.NamespaceURI != AtomFormat.Namespace)
            {
                throw new FormatException(string.Format("The document element is {{{0}}}{1}, not an Atom entry.", root.NamespaceURI, root.LocalName));
            }

            Load(root, settings);
        }

        /// <summary>
        /// Only atom:id, atom:updated and xml:base are read from an entry here, plus any supported
        /// extensions; Argotic's AtomEntry also reads the entry's other Atom elements, such as
        /// title, author, link and content.
        /// </summary>
        internal void Load(XmlElement entry, SyndicationResourceLoadSettings settings)
        {
            XmlNamespaceManager manager = AtomFormat.CreateNamespaceManager(entry.OwnerDocument.NameTable);
            Id = AtomFormat.ReadId(entry, manager);
            UpdatedOn = AtomFormat.ReadUpdated(entry, manager);
            string xmlBase = entry.GetAttribute("base", AtomFormat.XmlNamespace);
            if (!string.IsNullOrEmpty(xmlBase))
            {
                BaseUri = new Uri(xmlBase, UriKind.RelativeOrAbsolute);
            }

            _extensions.Clear();
            if (settings != null && settings.AutoDetectExtensions)
            {
                foreach (Type type in settings.SupportedExtensions)
                {
                    ISyndicationExtension extension = (ISyndicationExtension)Activator.CreateInstance(type, true);
                    if (extension.ExistsInSource(entry.CreateNavigator()))
                    {
                        extension.Load(entry);
                        _extensions.Add(extension);
                    }
                }
            }
        }

        /// <summary>Writes the entry as a UTF-8 document.</summary>
        public void Save(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            using (XmlWriter writer = XmlWriter.Create(stream, AtomFormat.WriterSettings()))
            {
                writer.WriteStartDocument();
                WriteTo(writer, true);
                writer.WriteEndDocument();
            }
        }

        internal void WriteTo(XmlWriter writer, bool declareExtensions)
        {
            writer.WriteStartElement("entry", AtomFormat.Namespace);
            if (BaseUri != null)
            {
                writer.WriteAttributeString("xml", "base", AtomFormat.XmlNamespace, BaseUri.OriginalString);
            }

            if (declareExtensions)
            {
                AtomFormat.WriteNamespaceDeclarations(writer, _extensions);
            }

            // Entries have no title in this stub, so each one is written with an empty atom:title
            // of type text; Argotic's AtomEntry has a Title property and writes its content.
            AtomFormat.WriteCommon(writer, Id, null, UpdatedOn);
            foreach (ISyndicationExtension extension in _extensions)
            {
                extension.WriteTo(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>An Atom feed (atom:feed) and its entries.</summary>
    public class AtomFeed
    {
        private readonly List<AtomEntry> _entries = new List<AtomEntry>();
        private AtomTextConstruct _title = new AtomTextConstruct();

        public AtomId Id { get; set; }

        public DateTime UpdatedOn { get; set; }

        public AtomTextConstruct Title
        {
            get { return _title; }
        }

        public IEnumerable<AtomEntry> Entries
        {
            get { return _entries; }
        }

        public void AddEntry(AtomEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            _entries.Add(entry);
        }

        /// <summary>Reads a feed document and its entries. The supported extensions present in each entry are created and loaded.</summary>
        public void Load(XmlReader reader, SyndicationResourceLoadSettings settings)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlDocument document = new XmlDocument();
            document.Load(reader);
            XmlElement root = document.DocumentElement;
            if (root.LocalName != "feed" || root.NamespaceURI != AtomFormat.Namespace)
            {
                throw new FormatException(string.Format("The document element is {{{0}}}{1}, not an Atom feed.", root.NamespaceURI, root.LocalName));
            }

            // Only atom:id, atom:updated, atom:title and the entries are read from the feed;
            // Argotic's AtomFeed also reads the feed's other Atom elements, such as author, link
            // and subtitle.
            XmlNamespaceManager manager = AtomFormat.CreateNamespaceManager(document.NameTable);
            Id = AtomFormat.ReadId(root, manager);
            UpdatedOn = AtomFormat.ReadUpdated(root, manager);
            XmlNode title = root.SelectSingleNode("atom:title", manager);
            _title = new AtomTextConstruct { Content = title != null ? title.InnerText : string.Empty };

            _entries.Clear();
            foreach (XmlElement entryElement in root.SelectNodes("atom:entry", manager))
            {
                AtomEntry entry = new AtomEntry();
                entry.Load(entryElement, settings);
                _entries.Add(entry);
            }
        }

        /// <summary>Writes the feed as a UTF-8 document. The extensions' namespaces are declared on the feed.</summary>
        public void Save(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            List<ISyndicationExtension> extensions = new List<ISyndicationExtension>();
            foreach (AtomEntry entry in _entries)
            {
                extensions.AddRange(entry.Extensions);
            }

            using (XmlWriter writer = XmlWriter.Create(stream, AtomFormat.WriterSettings()))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("feed", AtomFormat.Namespace);
                AtomFormat.WriteNamespaceDeclarations(writer, extensions);
                // Only id, title and updated are written before the entries; Argotic's AtomFeed
                // also writes the feed's other Atom elements.
                AtomFormat.WriteCommon(writer, Id, _title.Content, UpdatedOn);
                foreach (AtomEntry entry in _entries)
                {
                    entry.WriteTo(writer, false);
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
