// The designer's stand-in: its store entries (TIAPI.StrongTypes.IStoreEntry). The designer keeps them in its
// database; here each entry tree is one XML file in the store folder: <store>/global.xml is the tool's global
// entry, <store>/<step>.xml a step entry. SaveEntry, on any entry of a tree, writes the tree's file.
//
// File format:
//   <entry name="...">                             the root; "name" only when the entry has a name
//     <field name="F" type="T">value</field>       T: string, int, long, bool, double, datetime (round-trip),
//                                                  guid, bytes (base64), null, or serialized (a [Serializable]
//                                                  object the tool set, BinaryFormatter, base64). An enum set by
//                                                  the tool is kept as its int.
//     <objectMap>                                  the entry's object map, when it has one
//       <item name="InputData" type="CustomObject" parameter="orders" display="orders.xsd">
//         <config name="XSD Schema">...</config>   the object's configuration fields (custom objects)
//         <column name="Id" type="Text"/>          the object's columns (recordsets)
//       </item>
//     </objectMap>
//     <entry type="{guid}" name="..."> ... </entry>  a child entry of the given entry type, with the same content
//   </entry>
// A field of another type stays in memory only and is not written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Linq;
using TIAPI.StrongTypes;

namespace Host
{
    public class StoreEntry : IStoreEntry, IStoreEntryCleanup, IDisposable
    {
        private readonly string _file;
        private StoreEntry _parent;
        private string _name;
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();
        private readonly List<StoreEntry> _children = new List<StoreEntry>();
        private ObjectMap _objectMap;
        private Guid _findType;
        private int _findIndex;

        /// <summary>A new root entry, kept in <paramref name="file"/> when saved.</summary>
        public StoreEntry(string file, string name)
        {
            _file = file;
            _name = name;
        }

        private StoreEntry(StoreEntry parent, Guid entryType)
        {
            _parent = parent;
            EntryType = entryType;
        }

        /// <summary>The root entry kept in <paramref name="file"/>, or a new one named <paramref name="name"/> when there is no file yet.</summary>
        public static StoreEntry Open(string file, string name)
        {
            var entry = new StoreEntry(file, name);
            if (File.Exists(file))
            {
                entry._name = null;
                entry.Read(XDocument.Load(file, LoadOptions.PreserveWhitespace).Root);
            }
            return entry;
        }

        public Guid EntryType { get; private set; }

        public string Name
        {
            get
            {
                if (_name == null) throw new FieldNotFoundException("Name");
                return _name;
            }
            set { _name = value; }
        }

        public object GetField(string fieldName)
        {
            object value;
            if (!_fields.TryGetValue(fieldName, out value)) throw new FieldNotFoundException(fieldName);
            return value;
        }

        public void SetField(string fieldName, object value)
        {
            _fields[fieldName] = value is Enum ? Convert.ToInt32(value) : value;
        }

        public IObjectMap GetObjectMapField()
        {
            return _objectMap ?? (_objectMap = new ObjectMap());
        }

        public void SetObjectMapField(IObjectMap objectMap)
        {
            // The tool hands back a map the host gave it (GetObjectMapField).
            _objectMap = (ObjectMap)objectMap;
        }

        public void SaveEntry()
        {
            StoreEntry root = this;
            while (root._parent != null) root = root._parent;
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter writer = XmlWriter.Create(root._file, settings))
            {
                new XDocument(new XComment(" A store entry of the designer's stand-in (stubs/Host); the format is described in StoreEntry.cs. "), root.Write()).WriteTo(writer);
            }
        }

        public IStoreEntry FindFirstChildEntry(Guid entryType)
        {
            _findType = entryType;
            _findIndex = -1;
            return FindNextChildEntry();
        }

        public IStoreEntry FindNextChildEntry()
        {
            for (_findIndex++; _findIndex < _children.Count; _findIndex++)
            {
                if (_children[_findIndex].EntryType == _findType) return _children[_findIndex];
            }
            return null;
        }

        public IStoreEntry CreateChildEntry(Guid entryType)
        {
            var child = new StoreEntry(this, entryType);
            _children.Add(child);
            return child;
        }

        public void DeleteEntry()
        {
            if (_parent == null) return;
            int index = _parent._children.IndexOf(this);
            _parent._children.RemoveAt(index);
            // An enumeration of the parent going on goes on with the entry after this one.
            if (index <= _parent._findIndex) _parent._findIndex--;
            _parent = null;
        }

        /// <summary>The designer frees its handles here; the stand-in holds none.</summary>
        public void Cleanup()
        {
        }

        /// <summary>Releases the tool's reference only: the entry stays in the store.</summary>
        public void Dispose()
        {
        }

        private XElement Write()
        {
            var element = new XElement("entry");
            if (_parent != null) element.Add(new XAttribute("type", EntryType.ToString("B")));
            if (_name != null) element.Add(new XAttribute("name", _name));
            foreach (KeyValuePair<string, object> field in _fields)
            {
                string type, text;
                if (ToText(field.Value, out type, out text))
                {
                    element.Add(new XElement("field", new XAttribute("name", field.Key), new XAttribute("type", type), text));
                }
            }
            if (_objectMap != null) element.Add(_objectMap.Write());
            foreach (StoreEntry child in _children) element.Add(child.Write());
            return element;
        }

        private void Read(XElement element)
        {
            _name = (string)element.Attribute("name");
            foreach (XElement field in element.Elements("field"))
            {
                _fields[(string)field.Attribute("name")] = FromText((string)field.Attribute("type"), field.Value);
            }
            XElement map = element.Element("objectMap");
            if (map != null) _objectMap = ObjectMap.Read(map);
            foreach (XElement childElement in element.Elements("entry"))
            {
                var child = new StoreEntry(this, Guid.Parse((string)childElement.Attribute("type")));
                child.Read(childElement);
                _children.Add(child);
            }
        }

        private static bool ToText(object value, out string type, out string text)
        {
            type = null;
            text = null;
            if (value == null) type = "null";
            else if (value is string) { type = "string"; text = (string)value; }
            else if (value is int) { type = "int"; text = XmlConvert.ToString((int)value); }
            else if (value is long) { type = "long"; text = XmlConvert.ToString((long)value); }
            else if (value is bool) { type = "bool"; text = XmlConvert.ToString((bool)value); }
            else if (value is double) { type = "double"; text = XmlConvert.ToString((double)value); }
            else if (value is DateTime) { type = "datetime"; text = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind); }
            else if (value is Guid) { type = "guid"; text = ((Guid)value).ToString("B"); }
            else if (value is byte[]) { type = "bytes"; text = Convert.ToBase64String((byte[])value); }
            else if (value.GetType().IsSerializable)
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    type = "serialized";
                    text = Convert.ToBase64String(stream.ToArray());
                }
            }
            return type != null;
        }

        private static object FromText(string type, string text)
        {
            switch (type)
            {
                case "null": return null;
                case "string": return text;
                case "int": return XmlConvert.ToInt32(text);
                case "long": return XmlConvert.ToInt64(text);
                case "bool": return XmlConvert.ToBoolean(text);
                case "double": return XmlConvert.ToDouble(text);
                case "datetime": return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                case "guid": return Guid.Parse(text);
                case "bytes": return Convert.FromBase64String(text);
                case "serialized":
                    using (var stream = new MemoryStream(Convert.FromBase64String(text)))
                    {
                        return new BinaryFormatter().Deserialize(stream);
                    }
                default: throw new FormatException("Unknown field type: " + type);
            }
        }
    }
}
