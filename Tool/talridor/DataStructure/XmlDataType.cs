/*
 * Lists XML Schema built-in simple types and converts each one to and from its camelCase XSD name
 * and to the System.Xml.Schema XmlTypeCode value. The three converters are independent switches
 * with no shared state. Every enum member has an explicit case in each, and every default branch
 * falls back to the string type. The names XmlDataTypeToString produces are exactly the ones
 * StringToXmlDataType accepts, so a member survives a round trip through text, while an
 * unrecognized name collapses to String.
 */
using System.Xml.Schema;

namespace talridor.DataStructure
{
  /// <summary>
  /// Members take implicit values 0 through 32 in declaration order. AnyURI is 0, so it, not
  /// String, is what default(XmlDataType) or an uninitialized field yields. Inserting or reordering
  /// members shifts the number of every later member and changes the meaning of any stored integer
  /// values.
  /// </summary>
  public enum XmlDataType
  {
    AnyURI,
    Base64Binary,
    Boolean,
    Byte,
    Date,
    DateTime,
    Decimal,
    Double,
    Duration,
    Float,
    GDay,
    GMonth,
    GMonthDay,
    GYear,
    GYearMonth,
    HexBinary,
    Int,
    Integer,
    Language,
    Long,
    NegativeInteger,
    NonNegativeInteger,
    NonPositiveInteger,
    /// <summary>
    /// The member is spelled Normalizedstring with a lowercase s, while both text converters use
    /// the XSD name normalizedString; the enum spelling shows up only through Enum.ToString or
    /// Enum.Parse, not through these conversions.
    /// </summary>
    Normalizedstring,
    PositiveInteger,
    Short,
    String,
    Time,
    Token,
    UnsignedByte,
    UnsignedInt,
    UnsignedLong,
    UnsignedShort
  }

  /// <summary>
  /// Utilities for XmlDataType enumeration.
  /// </summary>
  public static class XmlDataTypeUtils
  {
    /// <summary>
    /// Converts XmlDataType enumeration to string.
    /// </summary>
    /// <param name="xmlType">Value to convert.</param>
    /// <returns>String representation of data type.</returns>
    public static string XmlDataTypeToString(XmlDataType xmlType)
    {
      // Each declared member has a case, so the default branch is reached only for a value outside
      // the enum, such as (XmlDataType)99, which is reported as "string" rather than raising an
      // error.
      switch (xmlType)
      {
        case XmlDataType.AnyURI:
          return "anyURI";
        case XmlDataType.Base64Binary:
          return "base64Binary";
        case XmlDataType.Boolean:
          return "boolean";
        case XmlDataType.Byte:
          return "byte";
        case XmlDataType.Date:
          return "date";
        case XmlDataType.DateTime:
          return "dateTime";
        case XmlDataType.Decimal:
          return "decimal";
        case XmlDataType.Double:
          return "double";
        case XmlDataType.Duration:
          return "duration";
        case XmlDataType.Float:
          return "float";
        case XmlDataType.GDay:
          return "gDay";
        case XmlDataType.GMonth:
          return "gMonth";
        case XmlDataType.GMonthDay:
          return "gMonthDay";
        case XmlDataType.GYear:
          return "gYear";
        case XmlDataType.GYearMonth:
          return "gYearMonth";
        case XmlDataType.HexBinary:
          return "hexBinary";
        case XmlDataType.Int:
          return "int";
        case XmlDataType.Integer:
          return "integer";
        case XmlDataType.Language:
          return "language";
        case XmlDataType.Long:
          return "long";
        case XmlDataType.NegativeInteger:
          return "negativeInteger";
        case XmlDataType.NonNegativeInteger:
          return "nonNegativeInteger";
        case XmlDataType.NonPositiveInteger:
          return "nonPositiveInteger";
        case XmlDataType.Normalizedstring:
          // Returns the XSD spelling with a capital S even though the member name has a lowercase
          // s, so Enum.ToString and this method disagree for this one member.
          return "normalizedString";
        case XmlDataType.PositiveInteger:
          return "positiveInteger";
        case XmlDataType.Short:
          return "short";
        case XmlDataType.String:
          return "string";
        case XmlDataType.Time:
          return "time";
        case XmlDataType.Token:
          return "token";
        case XmlDataType.UnsignedByte:
          return "unsignedByte";
        case XmlDataType.UnsignedInt:
          return "unsignedInt";
        case XmlDataType.UnsignedLong:
          return "unsignedLong";
        case XmlDataType.UnsignedShort:
          return "unsignedShort";
        default:
          return "string";
      }
    }

    /// <summary>
    /// Converts string to XmlDataType enumeration.
    /// </summary>
    /// <param name="xmlType">String to convert.</param>
    /// <returns>XmlDataType enumeration.</returns>
    public static XmlDataType StringToXmlDataType(string xmlType)
    {
      // Matching is exact and case-sensitive: "anyURI" gives AnyURI, but "AnyURI", "Int" or " int"
      // with a leading space hit the default and return String, and a null argument also falls to
      // the default instead of throwing.
      switch (xmlType)
      {
        case "anyURI":
          return XmlDataType.AnyURI;
        case "base64Binary":
          return XmlDataType.Base64Binary;
        case "boolean":
          return XmlDataType.Boolean;
        case "byte":
          return XmlDataType.Byte;
        case "date":
          return XmlDataType.Date;
        case "dateTime":
          return XmlDataType.DateTime;
        case "decimal":
          return XmlDataType.Decimal;
        case "double":
          return XmlDataType.Double;
        case "duration":
          return XmlDataType.Duration;
        case "float":
          return XmlDataType.Float;
        case "gDay":
          return XmlDataType.GDay;
        case "gMonth":
          return XmlDataType.GMonth;
        case "gMonthDay":
          return XmlDataType.GMonthDay;
        case "gYear":
          return XmlDataType.GYear;
        case "gYearMonth":
          return XmlDataType.GYearMonth;
        case "hexBinary":
          return XmlDataType.HexBinary;
        case "int":
          return XmlDataType.Int;
        case "integer":
          return XmlDataType.Integer;
        case "language":
          return XmlDataType.Language;
        case "long":
          return XmlDataType.Long;
        case "negativeInteger":
          return XmlDataType.NegativeInteger;
        case "nonNegativeInteger":
          return XmlDataType.NonNegativeInteger;
        case "nonPositiveInteger":
          return XmlDataType.NonPositiveInteger;
        // Only the camelCase XSD name is accepted here; the member's own spelling
        // "Normalizedstring" would fall through to String.
        case "normalizedString":
          return XmlDataType.Normalizedstring;
        case "positiveInteger":
          return XmlDataType.PositiveInteger;
        case "short":
          return XmlDataType.Short;
        case "string":
          return XmlDataType.String;
        case "time":
          return XmlDataType.Time;
        case "token":
          return XmlDataType.Token;
        case "unsignedByte":
          return XmlDataType.UnsignedByte;
        case "unsignedInt":
          return XmlDataType.UnsignedInt;
        case "unsignedLong":
          return XmlDataType.UnsignedLong;
        case "unsignedShort":
          return XmlDataType.UnsignedShort;
        // Unknown names become String, so the result cannot tell an explicit "string" apart from
        // an unrecognized name; for example "xs:int" with a prefix returns String.
        default:
          return XmlDataType.String;
      }
    }

    /// <summary>
    /// Converts XmlDataType enumeration to XmlTypeCode enumeration.
    /// </summary>
    public static XmlTypeCode ToXmlSchemaType(XmlDataType xmlType)
    {
      // Maps each member one-to-one onto the XmlTypeCode member for the same XSD type, and as in
      // the other converters, out-of-range values map to XmlTypeCode.String.
      switch (xmlType)
      {
        // The framework enum spells this AnyUri, differing in case from the local AnyURI member,
        // so the pairing has to be made explicitly here rather than by name.
        case XmlDataType.AnyURI:
          return XmlTypeCode.AnyUri;
        case XmlDataType.Base64Binary:
          return XmlTypeCode.Base64Binary;
        case XmlDataType.Boolean:
          return XmlTypeCode.Boolean;
        case XmlDataType.Byte:
          return XmlTypeCode.Byte;
        case XmlDataType.Date:
          return XmlTypeCode.Date;
        case XmlDataType.DateTime:
          return XmlTypeCode.DateTime;
        case XmlDataType.Decimal:
          return XmlTypeCode.Decimal;
        case XmlDataType.Double:
          return XmlTypeCode.Double;
        case XmlDataType.Duration:
          return XmlTypeCode.Duration;
        case XmlDataType.Float:
          return XmlTypeCode.Float;
        case XmlDataType.GDay:
          return XmlTypeCode.GDay;
        case XmlDataType.GMonth:
          return XmlTypeCode.GMonth;
        case XmlDataType.GMonthDay:
          return XmlTypeCode.GMonthDay;
        case XmlDataType.GYear:
          return XmlTypeCode.GYear;
        case XmlDataType.GYearMonth:
          return XmlTypeCode.GYearMonth;
        case XmlDataType.HexBinary:
          return XmlTypeCode.HexBinary;
        case XmlDataType.Int:
          return XmlTypeCode.Int;
        case XmlDataType.Integer:
          return XmlTypeCode.Integer;
        case XmlDataType.Language:
          return XmlTypeCode.Language;
        case XmlDataType.Long:
          return XmlTypeCode.Long;
        case XmlDataType.NegativeInteger:
          return XmlTypeCode.NegativeInteger;
        case XmlDataType.NonNegativeInteger:
          return XmlTypeCode.NonNegativeInteger;
        case XmlDataType.NonPositiveInteger:
          return XmlTypeCode.NonPositiveInteger;
        // Maps the lowercase-s Normalizedstring member to the framework's NormalizedString code.
        case XmlDataType.Normalizedstring:
          return XmlTypeCode.NormalizedString;
        case XmlDataType.PositiveInteger:
          return XmlTypeCode.PositiveInteger;
        case XmlDataType.Short:
          return XmlTypeCode.Short;
        case XmlDataType.String:
          return XmlTypeCode.String;
        case XmlDataType.Time:
          return XmlTypeCode.Time;
        case XmlDataType.Token:
          return XmlTypeCode.Token;
        case XmlDataType.UnsignedByte:
          return XmlTypeCode.UnsignedByte;
        case XmlDataType.UnsignedInt:
          return XmlTypeCode.UnsignedInt;
        case XmlDataType.UnsignedLong:
          return XmlTypeCode.UnsignedLong;
        case XmlDataType.UnsignedShort:
          return XmlTypeCode.UnsignedShort;
        // Reached only for values outside the declared members, which get XmlTypeCode.String,
        // matching the String fallback of the two text converters.
        default:
          return XmlTypeCode.String;
      }
    }
  }
}
