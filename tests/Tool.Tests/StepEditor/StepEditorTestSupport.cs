using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TIAPI.StrongTypes;

namespace Tool.Tests.StepEditor
{
    /// <summary>
    /// A store entry kept in memory: fields, the object map and child entries, as the host's store
    /// entries are. A missing field throws as the host's does; the tool disposes the child entries it
    /// opens.
    /// </summary>
    internal class MemoryEntry : IStoreEntry, IDisposable
    {
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();
        private readonly List<KeyValuePair<Guid, MemoryEntry>> _children = new List<KeyValuePair<Guid, MemoryEntry>>();
        private IObjectMap _objectMap = new ObjectMap();
        private MemoryEntry _parent;
        private Guid _searchType;
        private int _searchIndex;

        public string Name { get; set; }

        public object GetField(string fieldName)
        {
            object value;
            if (!_fields.TryGetValue(fieldName, out value))
            {
                throw new FieldNotFoundException(fieldName);
            }
            return value;
        }

        public void SetField(string fieldName, object value) { _fields[fieldName] = value; }
        public bool HasField(string fieldName) { return _fields.ContainsKey(fieldName); }
        public IObjectMap GetObjectMapField() { return _objectMap; }
        public void SetObjectMapField(IObjectMap objectMap) { _objectMap = objectMap; }
        public void SaveEntry() { }
        public void Dispose() { }

        public IStoreEntry FindFirstChildEntry(Guid entryType)
        {
            _searchType = entryType;
            _searchIndex = 0;
            return FindNextChildEntry();
        }

        public IStoreEntry FindNextChildEntry()
        {
            while (_searchIndex < _children.Count)
            {
                var child = _children[_searchIndex++];
                if (child.Key == _searchType)
                {
                    return child.Value;
                }
            }
            return null;
        }

        public IStoreEntry CreateChildEntry(Guid entryType)
        {
            var child = new MemoryEntry { _parent = this };
            _children.Add(new KeyValuePair<Guid, MemoryEntry>(entryType, child));
            return child;
        }

        public void DeleteEntry()
        {
            _parent._children.RemoveAll(c => ReferenceEquals(c.Value, this));
        }
    }

    internal class ObjectMap : IObjectMap
    {
        private readonly Dictionary<string, IMappableObject> _items = new Dictionary<string, IMappableObject>();

        public IMappableObject Item(string name) { return _items[name]; }
        public void Add(string name, IMappableObject mappableObject) { _items[name] = mappableObject; }
        public void Clear() { _items.Clear(); }
    }

    /// <summary>A recordset of an earlier step, with its columns.</summary>
    internal class RecordsetInput : IMappableObject, IRecordsetInformation
    {
        public RecordsetInput(string name, params ColumnDescriptor[] columns)
        {
            ParameterName = name;
            ParameterSourceDisplayName = name;
            ColumnSchema = columns;
        }

        public ObjectType Type { get { return ObjectType.Recordset; } }
        public string ParameterName { get; private set; }
        public string ParameterSourceDisplayName { get; private set; }
        public object ObjectConfig { get { return this; } }
        public IList<ColumnDescriptor> ColumnSchema { get; private set; }
    }

    /// <summary>The objects of earlier steps that the host offers the step as its input.</summary>
    internal class Mappables : ICustomMappableObjects
    {
        private readonly List<IMappableObject> _objects;

        public Mappables(params IMappableObject[] objects) { _objects = objects.ToList(); }

        public IList<IMappableObject> GetObjects(ObjectType objectType)
        {
            return _objects.Where(o => o.Type == objectType).ToList();
        }

        public IList<IMappableObject> GetObjects(ObjectType objectType, Guid customObjectType)
        {
            return GetObjects(objectType);
        }
    }

    internal class ToolUtilities : IToolUtilities { }

    internal class ToolMemoryConfig : IToolMemoryConfig
    {
        public bool MemorySupport { set { } }
    }

    internal static class EditorDriver
    {
        /// <summary>The control of that name anywhere on the form.</summary>
        internal static T Find<T>(Control parent, string name) where T : Control
        {
            Control[] found = parent.Controls.Find(name, true);
            if (found.Length == 0)
            {
                throw new InvalidOperationException(name + " not found on " + parent.Name);
            }
            return (T)found[0];
        }

        /// <summary>Picks the item shown with that text, as the user does.</summary>
        internal static void Choose(Control parent, string comboName, string itemText)
        {
            ComboBox combo = Find<ComboBox>(parent, comboName);
            object item = combo.Items.Cast<object>().FirstOrDefault(i => i.ToString() == itemText);
            if (item == null)
            {
                throw new InvalidOperationException(itemText + " not offered in " + comboName);
            }
            combo.SelectedItem = item;
        }

        /// <summary>
        /// Clicks the button while a timer on the UI thread closes each message box that comes up,
        /// noting its caption.
        /// </summary>
        internal static List<string> ClickAnsweringMessageBoxes(Control parent, string buttonName, DialogResult answer)
        {
            var seen = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().FullName.Contains("MessageBox")).ToList())
                    {
                        seen.Add(box.Text);
                        box.DialogResult = answer;
                        box.Close();
                    }
                };
                timer.Start();
                Find<Button>(parent, buttonName).PerformClick();
            }
            return seen;
        }
    }
}
