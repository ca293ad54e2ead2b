/*
 * Keeps items in a private list and checks each added, inserted or assigned item against the
 * allowed types. Removal by item or by index goes through RemoveAt, which raises OnItemRemoving
 * first, while Clear and Purge drop items without raising it. Writing and reading mirror each
 * other: each item becomes an element named after its runtime type, and reading looks up the
 * allowed type with that simple name, makes the item and lets a project object read the rest of
 * itself.
 */
namespace Lanrinex {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Xml;
  using global::Lanrinex.Attributes;

  /// <summary>
  /// A list of project items, or of plain values such as strings. Each item is written as a child
  /// element named after its type; a plain value goes in that element's Value attribute. On reading,
  /// an item is made by the constructor registered for its type and then reads itself.
  /// </summary>
  public class Collection<T> : LanrinexObject, IList<T>, IList {
    private const string VALUE = "Value";
    private List<T> _items = new List<T>();
    /// <summary>
    /// An empty list puts no limit on adding. It also means no element name matches when reading,
    /// so every item element is passed to the base class.
    /// </summary>
    private List<Type> _allowedTypes = new List<Type>();
    /// <summary>
    /// A null constructor is stored but treated as absent, so reading falls back to Activator for
    /// project objects.
    /// </summary>
    private Dictionary<Type, ObjectConstructor> _constructors = new Dictionary<Type, ObjectConstructor>();

    /// <summary>
    /// Raised before an item is removed; a handler that throws keeps the item.
    /// </summary>
    public event Action<T> OnItemRemoving;

    public Collection() {
    }

    internal Collection(Type[] allowedTypes) {
      _allowedTypes.AddRange(allowedTypes);
    }

    public void AddTypeConstraint(Type type, ObjectConstructor constructor) {
      _allowedTypes.Add(type);
      // The indexer replaces an earlier constructor for the same type, while the type itself is
      // appended to the allowed list again.
      _constructors[type] = constructor;
    }

    public T this[int index] {
      get { return _items[index]; }
      set { checkType(value); _items[index] = value; }
    }

    public int Count {
      get { return _items.Count; }
    }

    bool ICollection<T>.IsReadOnly {
      get { return false; }
    }

    public void Add(T item) {
      checkType(item);
      _items.Add(item);
    }

    public void AddRange(IEnumerable<T> items) {
      foreach (T item in items) {
        Add(item);
      }
    }

    public void Insert(int index, T item) {
      checkType(item);
      _items.Insert(index, item);
    }

    public bool Remove(T item) {
      int index = _items.IndexOf(item);
      if (index < 0) {
        return false;
      }
      RemoveAt(index);
      return true;
    }

    public void RemoveAt(int index) {
      if (OnItemRemoving != null) {
        OnItemRemoving(_items[index]);
      }
      _items.RemoveAt(index);
    }

    public void Clear() {
      _items.Clear();
    }

    /// <summary>
    /// Empties the collection when the project is loaded again.
    /// </summary>
    public void Purge() {
      _items.Clear();
    }

    public bool Contains(T item) {
      return _items.Contains(item);
    }

    public int IndexOf(T item) {
      return _items.IndexOf(item);
    }

    // Non-generic IList, so that WinForms can bind a list control or grid to the collection.
    object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
    bool IList.IsFixedSize { get { return false; } }
    bool IList.IsReadOnly { get { return false; } }
    /// <summary>
    /// Returns the new item's index, which is always the last one because Add appends.
    /// </summary>
    int IList.Add(object value) { Add((T)value); return Count - 1; }
    bool IList.Contains(object value) { return value is T && Contains((T)value); }
    int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
    void IList.Insert(int index, object value) { Insert(index, (T)value); }
    void IList.Remove(object value) { if (value is T) Remove((T)value); }
    void ICollection.CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
    bool ICollection.IsSynchronized { get { return false; } }
    object ICollection.SyncRoot { get { return ((ICollection)_items).SyncRoot; } }

    public void CopyTo(T[] array, int arrayIndex) {
      _items.CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator() {
      return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return _items.GetEnumerator();
    }

    private void checkType(T item) {
      // Null always passes. Otherwise an item passes if it is an instance of any allowed type, so
      // subclasses of an allowed type pass too.
      if (item != null && _allowedTypes.Count > 0 && !_allowedTypes.Any(t => t.IsInstanceOfType(item))) {
        throw new ArgumentException(String.Format("'{0}' is not allowed in this collection", item.GetType().Name));
      }
    }

    internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax() {
      foreach (LanrinexObjectProperty p in base.WriteXmlElementSax()) {
        yield return p;
      }
      if (WriteAttributes) {
        yield break;
      }
      // Enumerates a copy, so the list may change while the caller consumes the yielded properties
      // without breaking this loop.
      foreach (T item in _items.ToArray()) {
        // A null item takes the name of T and gets no Value attribute, so on reading it comes back
        // as default(T) when T is among the allowed types.
        string name = item == null ? typeof(T).Name : item.GetType().Name;
        LanrinexObject lanrinexObj = item as LanrinexObject;
        if (lanrinexObj != null) {
          foreach (LanrinexObjectProperty p in writeXml(name, lanrinexObj)) {
            yield return p;
          }
        } else {
          ThisXmlWriter.WriteStartElement(name, Lanrinex.NAMESPACE);
          if (item != null) {
            // Invariant culture lets the text round-trip with Convert.ChangeType on reading; for
            // example, the double 1.5 is written as Value="1.5" whatever the machine's locale.
            ThisXmlWriter.WriteAttributeString(VALUE, Convert.ToString(item, CultureInfo.InvariantCulture));
          }
          ThisXmlWriter.WriteEndElement();
          yield return new LanrinexObjectProperty(name, item);
        }
      }
    }

    protected override void OnElementSax(string name) {
      Type type = _allowedTypes.FirstOrDefault(t => t.Name == name);
      if (type == null) {
        base.OnElementSax(name);
        return;
      }
      ObjectConstructor constructor;
      object item;
      if (_constructors.TryGetValue(type, out constructor) && constructor != null) {
        item = constructor(Project);
      } else if (typeof(LanrinexObject).IsAssignableFrom(type)) {
        // Non-public constructors are allowed, and the new object is initialised with this
        // collection's GUID before it reads itself.
        item = Project.InitObject((LanrinexObject)Activator.CreateInstance(type, true), GUID);
      } else {
        item = null;
      }
      LanrinexObject lanrinexObj = item as LanrinexObject;
      if (lanrinexObj != null) {
        // The item is added before it reads its own attributes and children from the stream, so it
        // is already in the list if reading throws part way.
        _items.Add((T)item);
        lanrinexObj.ReadFromReaderSax();
      } else {
        string value = Project.XmlStreamReader.GetAttribute(VALUE);
        // A plain element with no Value attribute gives default(T). Otherwise the text is
        // converted to T, so text that does not parse as T throws.
        _items.Add(value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
      }
    }
  }
}
