namespace Lanrinex.Attributes {
  using System;

  /// <summary>
  /// Makes an item for a collection when the project is read.
  /// </summary>
  public delegate object ObjectConstructor(Lanrinex lanrinex);

  /// <summary>
  /// A type that the collection property accepts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
  public class TypeConstraintAttribute : Attribute {
    public TypeConstraintAttribute(Type type) {
      Type = type;
    }

    public Type Type { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public class MinOccursAttribute : Attribute {
    public MinOccursAttribute(int minOccurs) {
      MinOccurs = minOccurs;
    }

    public int MinOccurs { get; private set; }
  }

  /// <summary>
  /// The property is written as the GUID of the object it refers to, under the given attribute name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class LanrinexObjectReferenceAttribute : Attribute {
    public LanrinexObjectReferenceAttribute(string attributeName) {
      AttributeName = attributeName;
    }

    public string AttributeName { get; private set; }
  }

  /// <summary>
  /// The reference may be empty.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class OptionalReferenceAttribute : Attribute {
  }

  /// <summary>
  /// Gives a property's default value from the object that holds it.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public abstract class DefaultValueMethod : Attribute {
    public abstract object DefaultValue(LanrinexObject lanrinexObject);
  }
}
