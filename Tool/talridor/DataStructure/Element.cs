using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace talridor.DataStructure
{

  /// <summary>
  /// Class <c>Element</c> represents the leaves of a tree structure
  /// which can be used to build XML Schemas.
  /// </summary>
  /// <remarks>
  /// <para>An Element contains the properties Type, Length, Required, Format and Name.</para>
  /// <para>Element inherits from class <see cref="talridor.DataStructure.BaseElement"/> and implements <see cref="System.Runtime.Serialization.ISerializable"/> interface.</para>
  /// </remarks>
  [Serializable]
  public class Element : BaseElement
  {
    private XmlDataType _type;

    /// <summary>
    /// Creates an <c>Element</c> instance with default name NewElement and 
    /// delimited which is also the default.
    /// </summary>
    public Element()
      : this("NewElement", true)
    {
    }

    /// <summary>
    /// Creates an <c>Element</c> instance with the name and delimited properties 
    /// given as arguments.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    /// <param name="delimited">Whether the element is delimited or not.</param>
    public Element(string name, bool delimited)
      : base(name, delimited)
    {
      // Setting Type through the property also updates whether Length is editable and what Format
      // holds.
      Type = XmlDataType.String;
      CustomProperties["Name"].DescriptionsResourceId = 28;
      CustomProperties["Name"].DescriptionsDefault = "<Enter name of this element in the output>";
      CustomProperties["Type"].DescriptionsResourceId = 29;
      CustomProperties["Type"].DescriptionsDefault = "<Select data type of this element>";
      CustomProperties["Length"].DescriptionsResourceId = 30;
      CustomProperties["Length"].DescriptionsDefault = "<Enter maximum length for the element>";
      CustomProperties["Format"].DescriptionsResourceId = 31;
      CustomProperties["Format"].DescriptionsDefault = "<Enter or select format of this element>";
      CustomProperties["Required"].DescriptionsResourceId = 32;
      CustomProperties["Required"].DescriptionsDefault = "<Check whether this element is required>";
    }

    /// <summary>
    /// Method <c>Element</c> Implements ISerializable constructor
    /// </summary>
    protected Element(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Assigns the field directly, so the Length and Format side effects of the Type setter are
      // skipped on deserialization.
      _type = (XmlDataType)info.GetValue("type", typeof(XmlDataType));
    }

    /// <summary>
    /// Method <c>Serialize</c> Implements part of ISerializable interface
    /// Serializes Element instances.Calls base class' method Serialize
    /// </summary>
    protected override void Serialize(SerializationInfo info, StreamingContext context)
    {
      base.Serialize(info, context);
      info.AddValue("type", Type, typeof(XmlDataType));
    }


    [DefaultValue(XmlDataType.String)]
    [DisplayName("<Type>")]
    [RefreshProperties(RefreshProperties.All)]
    public XmlDataType Type
    {
      get
      {
        return _type;
      }
      set
      {
        // Types without a length facet clear Length and make it read-only.
        if (LengthProhibitedFor(value))
        {
          Length = null;
          DisableLength();
        }
        else
        {
          EnableLength();
        }

        // Switching to a time type requires picking a format; switching away from one resets the
        // format to Unformatted.
        if (FormatUtils.IsTimeType(value))
        {
          Format = FormatUtils.PleaseSelectValue();
        }
        else if (FormatUtils.IsTimeType(_type))
        {
          Format = FormatUtils.UnformattedValue();
        }

        // Assigned last because the check above compares against the previous type.
        _type = value;
      }
    }

    private void EnableLength()
    {
      SetReadOnlyAttributeValue(false);
    }

    private void SetReadOnlyAttributeValue(bool value)
    {
      CustomProperties["Length"].IsReadOnly = value;
    }


    private void DisableLength()
    {
      SetReadOnlyAttributeValue(true);
    }
    private bool LengthProhibitedFor(XmlDataType value)
    {
      // Only these string-like and binary types may have a Length.
      switch (value)
      {
        case XmlDataType.AnyURI:
        case XmlDataType.Base64Binary:
        case XmlDataType.HexBinary:
        case XmlDataType.Normalizedstring:
        case XmlDataType.String:
        case XmlDataType.Token:
          return false;
        default:
          return true;
      }
    }
  }
}
