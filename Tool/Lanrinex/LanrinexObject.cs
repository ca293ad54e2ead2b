/*
 * Base class for project objects that serialize themselves to XML by reflection and load back
 * through a forward-only XmlReader. Every object is registered under its GUID in the owning
 * project's lookup table, and that entry moves whenever the project or the GUID changes. Writing
 * enumerates a lazy sequence, and the XML is written as a side effect while the caller iterates.
 * It runs an attribute pass for scalar values, then an element pass for nested objects. Reading
 * starts at the object's element, hands attributes to OnAttributeSax and child elements to
 * OnElementSax, and recurses into nested objects until the closing end element.
 */
namespace Lanrinex {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Xml;
  using System.Xml.Serialization;
  using System.ComponentModel;
  using System.Reflection;
  using System.Linq;
  using global::Lanrinex.Attributes;

  public class LanrinexObject {
    /// <summary>
    /// Name and value of one property written during serialization; enums appear as integers and
    /// booleans as "true" or "false".
    /// </summary>
    public class LanrinexObjectProperty {
      public string Name;
      public object Value;
      
      public LanrinexObjectProperty(string name, object value){
        this.Name = name;
        this.Value = value;
      }
    }
    
    private Lanrinex _lanrinex;
    /// <summary>
    /// Selects the pass in writeXml: true writes scalar properties as attributes, false writes
    /// nested objects as child elements.
    /// </summary>
    public bool WriteAttributes;
    /// <summary>
    /// Evaluated during construction, so here it is always LanrinexObject; derived classes keep
    /// their own private copy naming their own type.
    /// </summary>
    private Type _selfType = MethodBase.GetCurrentMethod().DeclaringType;
    private Guid _guid = Guid.Empty;
    
    public Lanrinex Project {
      get {
        return _lanrinex;
      }
      internal set{
        if (ReferenceEquals(_lanrinex, value)) {
          return;
        }
        // Removes the old project's lookup entry before switching, so the object is not reachable
        // through both projects.
        if (_lanrinex != null && _lanrinex.GuidToObject.ContainsKey(this.GUID)) {
          _lanrinex.GuidToObject.Remove(this.GUID);
        }
        _lanrinex = value;
        Project.GuidToObject.Add(this.GUID, this);        
      }
    }

    internal XmlWriter ThisXmlWriter {
      get;
      set;
    }
    
    public Guid GUID {
      get{ return _guid;}
      // Assignments of Guid.Empty, or any assignment made before Project is set, are ignored and
      // the constructor-generated value stays. Otherwise the old key is removed, and any object
      // already registered under the new GUID is displaced before this one is added.
      protected set {
        if (value != Guid.Empty && Project != null){
          Project.GuidToObject.Remove(this.GUID);
          _guid = value;
          if (Project.GuidToObject.ContainsKey(this.GUID)) {
            Project.GuidToObject.Remove(this.GUID);
          }
          Project.GuidToObject.Add(this.GUID, this);        
        }
      }
    }
    
    public Guid Parent {
      get;
      set;
    }
    
    internal LanrinexObject(){
      _guid = Guid.NewGuid();
    }
    
    internal virtual void Initialize() {
    
    }
    
    internal virtual IEnumerable<LanrinexObjectProperty> WriteXmlElementSax() {
      foreach(LanrinexObjectProperty p in writePublicPropertiesSax(_selfType)) {
        yield return p;
      }
    }
    
    protected virtual void OnTextSax(XmlReader reader) {
      // Text content is ignored by default; the reading loop moves past it.
    }
    
    /// <summary>
    /// Returning false ends ReadFromReaderSax at this end element; an override returns true to keep
    /// reading past an inner end tag it handles itself.
    /// </summary>
    protected virtual bool OnEndElementSax(string name, XmlReader reader) {
      return false;
    }
    
    protected virtual void OnElementSax(string name) {
    }
    
    protected virtual void OnAttributeSax(string name, string value) {
      AssignPropertyFromAttributeSax(typeof(LanrinexObject), name, value);
    }
    
    protected virtual object transformWriteValue(string propertyName, object value) {
      return value;
    }
    
    protected virtual object transformReadValue(string propertyName, object value) {
      return value;
    }

    protected virtual bool FilterProperty(string propertyName) {
      return true;
    }

    /// <summary>
    /// Only properties declared directly on t are handled. Each class in the hierarchy claims its
    /// own names and returns false for the rest, so the caller can defer to its base class.
    /// </summary>
    protected bool AssignPropertyFromReaderSax(Type t, string propertyName) {
      PropertyInfo p = t.GetProperty(propertyName);
      if (p == null) {
        return false;
      }
      if (p.DeclaringType != t) {
        return false;
      }
      setPropertyFromReader(p);
      return true;
    }
    
    protected bool AssignPropertyFromAttributeSax(Type t, string propertyName, string value) {
      // Looks the property up on the runtime type, but as in the reader variant accepts it only if
      // t declares it.
      PropertyInfo p = GetType().GetProperty(propertyName);
      if (p == null) {
        return false;
      }      
      if (p.DeclaringType != t) {
        return false;
      }
      setPropertyFromString(p, value);
      return true;
    }
        
    protected IEnumerable<LanrinexObjectProperty> writePublicPropertiesSax(Type type) {
      foreach(LanrinexObjectProperty p in writePublicPropertiesSax(type, new List<String>())) {
        yield return p;
      }
    }
    
    protected IEnumerable<LanrinexObjectProperty> getPublicProperties(Type t, List<string> toSkip) {
      // GetProperties yields public properties only, and the DeclaringType check drops inherited
      // ones. A full save therefore needs each class to call this for its own type after its base.
      foreach(PropertyInfo p in t.GetProperties()){
        if (toSkip.Contains(p.Name)) {
          continue;
        }
        if (p.DeclaringType != t){
          continue;
        }
        if (Lanrinex.NonDataProperties.Contains(p.Name)) {
          continue;
        }
        MethodInfo getter =  p.GetGetMethod();
        // When the getter is not public, it is fetched by its accessor name with non-public flags;
        // a property with no getter at all is left out.
        if (getter == null){
          getter =  p.DeclaringType.GetMethod("get_" + p.Name, BindingFlags.Instance|BindingFlags.Public|BindingFlags.Static|BindingFlags.NonPublic);
        }
        if (getter != null){
          object value = getter.Invoke(this, null);
          if(p.PropertyType.IsEnum){
            // Enums are stored as integers, so a member valued 3 is written as 3.
            value = Convert.ToInt32(value);
          }
          if (value is bool) {
            yield return new LanrinexObjectProperty(p.Name, (bool)value?"true":"false");
          } else {
            yield return new LanrinexObjectProperty(p.Name, value);
          }
        }
      }

    }
    protected IEnumerable<LanrinexObjectProperty> writePublicPropertiesSax(Type t, List<string> toSkip) {
      foreach(LanrinexObjectProperty p in getPublicProperties(t, toSkip)) {
        foreach(LanrinexObjectProperty p2 in writeXml(p.Name, p.Value)) {
         yield return p2;
        }
      }

    }
    
    /// <summary>
    /// Precondition: the project's reader is positioned on this object's start element.
    /// </summary>
    internal void ReadFromReaderSax() {
      XmlReader reader = Project.XmlStreamReader;
      if (reader.NodeType != XmlNodeType.Element) {
        throw new ApplicationException("XmlNodeType.Element was expected");
      }
      // Captured before the attributes are walked, while the reader still sits on the element. A
      // self-closing element has no end tag, so reading on would consume the parent's following
      // nodes.
      bool isEmptyElement = reader.IsEmptyElement;
      readAttributes();
      if (isEmptyElement) {
        return;
      }
      while (reader.Read()) {
        switch(reader.NodeType){
        case XmlNodeType.Element:
          OnElementSax(reader.Name);
          break;
        case XmlNodeType.Text:
          OnTextSax(reader);
          break;
        case XmlNodeType.EndElement:
          // Nested objects consume their own end tags through recursion, so the first end element
          // reaching this loop closes this object unless an override asks to continue.
          if (!(OnEndElementSax(reader.Name, reader))) {
            return;
          }
          break;
        }
      }
    }
    
    private void setPropertyFromReader(PropertyInfo p) {
        // The property's getter fetches the existing child object, which then loads itself from
        // the reader; the property itself is never reassigned.
        MethodInfo setter =  p.GetGetMethod();
        if (setter == null){
          setter =  p.DeclaringType.GetMethod("get_" + p.Name, BindingFlags.Instance|BindingFlags.Public|BindingFlags.Static|BindingFlags.NonPublic);
        }
        if (setter == null) {
          throw new ApplicationException(String.Format("Cannot get setter for '{0}'", p.Name));
        }
        object value = setter.Invoke(this, new object[]{});
        LanrinexObject o = value as LanrinexObject;
        if (!(value is LanrinexObject)) {
          throw new ApplicationException(String.Format("Unexpected type of property '{0}'(Not LanrinexObject)", value.GetType().Name));
        }
        o.ReadFromReaderSax();
    }
    protected void readAttributes() {
      XmlReader reader = Project.XmlStreamReader;
      if (reader.HasAttributes) {
        reader.MoveToFirstAttribute();
        do {
          OnAttributeSax(reader.Name, reader.Value);
        } while (reader.MoveToNextAttribute());
        // Returns the reader from the last attribute to the element, so the next Read continues
        // with the element's content.
        reader.MoveToElement();
      }
    }
    
    private void setPropertyFromString(PropertyInfo p, string value) {
        MethodInfo setter =  p.GetSetMethod();
        if (setter == null){
          setter =  p.DeclaringType.GetMethod("set_" + p.Name, BindingFlags.Instance|BindingFlags.Public|BindingFlags.Static|BindingFlags.NonPublic);
        }
        // With no setter found, the value is dropped, yet AssignPropertyFromAttributeSax still
        // reports the attribute as handled.
        if (setter != null) {
        object convertedValue = null;
        // Conversion depends on the target type: enums come from their integer text, Guids are
        // parsed, LanrinexLargeString is wrapped around the text, and everything else goes through
        // Convert.ChangeType, so "true" becomes a bool and "42" an int.
        if (p.PropertyType.IsEnum) {
          convertedValue = Convert.ToInt32(value);
        } else if (p.PropertyType == typeof(Guid)) {
          convertedValue = new Guid(value);
        } else if (p.PropertyType == typeof(LanrinexLargeString) && value != null && value.GetType() == typeof(string)) {
          convertedValue = new LanrinexLargeString() { Value = (string) value};
        } else {
          convertedValue = Convert.ChangeType(value, p.PropertyType);
        }
        // The read hook runs after conversion, so overrides receive the typed value.
        convertedValue = transformReadValue(p.Name, convertedValue);
        setter.Invoke(this, new object[]{convertedValue});
      }
    }
    
    protected IEnumerable<LanrinexObjectProperty> writeXml(string name, object value) {
      // Properties rejected by FilterProperty produce nothing in either pass.
      if (FilterProperty(name)) {
        value = transformWriteValue(name, value);
        if (value == null) {
          // A null value is written as an empty attribute rather than omitted.
          value = "";
        }
        LanrinexObject lanrinexObj = value as LanrinexObject;
        if (lanrinexObj != null) {
          // Nested objects are skipped during the attribute pass and written only in the element
          // pass.
          if (WriteAttributes) {
            yield break;
          } else {
            // The child shares this writer and project, then runs its own attribute pass before
            // its element pass, because an element's attributes must be written before any child
            // content.
            lanrinexObj.ThisXmlWriter = this.ThisXmlWriter;
            lanrinexObj.Project = Project;
            ThisXmlWriter.WriteStartElement(name, Lanrinex.NAMESPACE);
            foreach(bool attributePass in new bool[]{true, false}){
              lanrinexObj.WriteAttributes=attributePass;
              foreach (LanrinexObjectProperty p in lanrinexObj.WriteXmlElementSax()) {
                yield return p;
              }
            }
            ThisXmlWriter.WriteEndElement();
          }
        } else {
          if (WriteAttributes) {
            ThisXmlWriter.WriteAttributeString(name, value.ToString());
          } else {
            yield break;
          }
          // Scalars are yielded only in the attribute pass, after the attribute has been written.
          yield return new LanrinexObjectProperty(name, value);
        }
      }
    }
    
    private object convertValueFromString(Type type, string valueStr) {
          object convertedValue = null;
          object actualValue = null;
          if (type == typeof(Guid)) {
            convertedValue = new Guid(valueStr);
          } else {
            if (type.IsEnum) {
              // Enums are parsed from their integer text, so "2" gives the member whose value is
              // 2.
              actualValue = Enum.ToObject(type, int.Parse(valueStr));
            } else if (type != typeof(string) && string.IsNullOrEmpty(valueStr)){
              ConstructorInfo ctor = getConstructor(type);
              if (ctor != null) {
                convertedValue = ctor.Invoke(new object[]{});
              }
            } else {
              actualValue = valueStr;
            }
            convertedValue = Convert.ChangeType(actualValue, type);
          }
          return convertedValue;
    }
    
    /// <summary>
    /// Returns the default for a property, checked in order: a DefaultValueAttribute, then a
    /// DefaultValueMethod computed from this object, then a new instance from a parameterless
    /// constructor, or null when none exists.
    /// </summary>
    internal object DefaultValueAttribute(PropertyInfo prop) {
			Object[] attrs = prop.GetCustomAttributes(typeof(System.ComponentModel.DefaultValueAttribute), false);
			foreach(Object attr in attrs) { 
				System.ComponentModel.DefaultValueAttribute defaultValueAttribute = attr as System.ComponentModel.DefaultValueAttribute;
				System.Diagnostics.Trace.WriteLine(attr.GetType().Name);
				if (defaultValueAttribute != null) {
					return defaultValueAttribute.Value;
				}
			}
			attrs = prop.GetCustomAttributes(typeof(Attributes.DefaultValueMethod), false);

			foreach(Object attr in attrs) { 
				global::Lanrinex.Attributes.DefaultValueMethod defaultValueMethod = attr as global::Lanrinex.Attributes.DefaultValueMethod;
				System.Diagnostics.Trace.WriteLine(attr.GetType().Name);
				if (defaultValueMethod != null) {
					return defaultValueMethod.DefaultValue(this);
				}
      }
      ConstructorInfo ctor = getConstructor(prop.PropertyType);
			return ctor?.Invoke(new object[]{});
		}
		
    private ConstructorInfo getConstructor(Type type){
      // Finds a parameterless instance constructor, public or not; the result is null when the
      // type declares none.
      return type.GetConstructor(				
					BindingFlags.Instance |BindingFlags.Public| BindingFlags.NonPublic,
					null,		// Binder
					new Type[]{},	// any type object to ensure this is a ConstructorInfo, not a MethodInfo
					new ParameterModifier[]{});

    }
  }
}
