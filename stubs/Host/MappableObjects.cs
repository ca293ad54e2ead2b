// The designer's stand-in: the objects a step can take as input (TIAPI.StrongTypes.IMappableObject), the
// object map a store entry keeps them in, and the list the step editor chooses from. In the designer these are
// the outputs of the task's other steps; here they are the files of the store folder: each <name>.xsd is an XML
// data object whose "XSD Schema" is the file, each <name>.csv a recordset whose columns are the file's first line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TIAPI.StrongTypes;

namespace Host
{
    public class MappableObject : IMappableObject, IObjectInformationAccessor, ICustomObjectInformation, IRecordsetInformation
    {
        /// <summary>The custom object type of XML data.</summary>
        public static readonly Guid XmlDataType = new Guid("{A9777EF8-B96B-4536-A292-6BFE6F60492B}");

        public MappableObject(ObjectType type, string parameterName, string displayName)
        {
            Type = type;
            ParameterName = parameterName;
            ParameterSourceDisplayName = displayName;
            Config = new Dictionary<string, object>();
            ColumnSchema = new List<ColumnDescriptor>();
        }

        public ObjectType Type { get; private set; }
        public string ParameterName { get; private set; }
        public string ParameterSourceDisplayName { get; private set; }
        public Dictionary<string, object> Config { get; private set; }
        public IList<ColumnDescriptor> ColumnSchema { get; private set; }

        public object ObjectConfig
        {
            get { return Type == ObjectType.Recordset ? this : null; }
        }

        public ICustomObjectInformation CustomObjectInformation
        {
            get { return this; }
        }

        /// <summary>A field the object has not got gives null.</summary>
        public object GetConfigField(string fieldName)
        {
            object value;
            return Config.TryGetValue(fieldName, out value) ? value : null;
        }

        /// <summary>The inputs the store folder offers: its .xsd and .csv files.</summary>
        public static List<IMappableObject> FromFolder(string folder)
        {
            var result = new List<IMappableObject>();
            foreach (string file in Directory.GetFiles(folder, "*.xsd").OrderBy(f => f))
            {
                var xml = new MappableObject(ObjectType.CustomObject, Path.GetFileNameWithoutExtension(file), Path.GetFileName(file));
                xml.Config["XSD Schema"] = File.ReadAllText(file);
                result.Add(xml);
            }
            foreach (string file in Directory.GetFiles(folder, "*.csv").OrderBy(f => f))
            {
                var recordset = new MappableObject(ObjectType.Recordset, Path.GetFileNameWithoutExtension(file), Path.GetFileName(file));
                foreach (string column in CsvRecordset.ReadColumnNames(file))
                {
                    recordset.ColumnSchema.Add(new ColumnDescriptor { ColumnName = column, DataType = ColumnDataType.Text });
                }
                result.Add(recordset);
            }
            return result;
        }
    }

    /// <summary>The inputs offered to the step editor.</summary>
    public class MappableObjects : ICustomMappableObjects
    {
        private readonly List<IMappableObject> _objects;

        public MappableObjects(List<IMappableObject> objects)
        {
            _objects = objects;
        }

        public IList<IMappableObject> GetObjects(ObjectType objectType)
        {
            return _objects.Where(o => o.Type == objectType).ToList();
        }

        /// <summary>All the custom objects offered here are XML data.</summary>
        public IList<IMappableObject> GetObjects(ObjectType objectType, Guid customObjectType)
        {
            return customObjectType == MappableObject.XmlDataType ? GetObjects(objectType) : new List<IMappableObject>();
        }
    }

    public class ObjectMap : IObjectMap
    {
        private readonly Dictionary<string, IMappableObject> _items = new Dictionary<string, IMappableObject>();

        /// <summary>A name the map has not got gives null.</summary>
        public IMappableObject Item(string name)
        {
            IMappableObject item;
            return _items.TryGetValue(name, out item) ? item : null;
        }

        public void Add(string name, IMappableObject mappableObject)
        {
            _items[name] = mappableObject;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public XElement Write()
        {
            var map = new XElement("objectMap");
            foreach (KeyValuePair<string, IMappableObject> item in _items)
            {
                IMappableObject value = item.Value;
                var element = new XElement("item", new XAttribute("name", item.Key), new XAttribute("type", value.Type),
                    new XAttribute("parameter", value.ParameterName ?? ""), new XAttribute("display", value.ParameterSourceDisplayName ?? ""));
                var own = value as MappableObject;
                if (own != null)
                {
                    foreach (KeyValuePair<string, object> field in own.Config)
                    {
                        element.Add(new XElement("config", new XAttribute("name", field.Key), Convert.ToString(field.Value)));
                    }
                }
                var recordset = value.ObjectConfig as IRecordsetInformation;
                if (recordset != null)
                {
                    foreach (ColumnDescriptor column in recordset.ColumnSchema)
                    {
                        element.Add(new XElement("column", new XAttribute("name", column.ColumnName), new XAttribute("type", column.DataType)));
                    }
                }
                map.Add(element);
            }
            return map;
        }

        public static ObjectMap Read(XElement map)
        {
            var result = new ObjectMap();
            foreach (XElement element in map.Elements("item"))
            {
                var item = new MappableObject((ObjectType)Enum.Parse(typeof(ObjectType), (string)element.Attribute("type")),
                    (string)element.Attribute("parameter"), (string)element.Attribute("display"));
                foreach (XElement config in element.Elements("config"))
                {
                    item.Config[(string)config.Attribute("name")] = config.Value;
                }
                foreach (XElement column in element.Elements("column"))
                {
                    item.ColumnSchema.Add(new ColumnDescriptor
                    {
                        ColumnName = (string)column.Attribute("name"),
                        DataType = (ColumnDataType)Enum.Parse(typeof(ColumnDataType), (string)column.Attribute("type"))
                    });
                }
                result._items[(string)element.Attribute("name")] = item;
            }
            return result;
        }
    }
}
