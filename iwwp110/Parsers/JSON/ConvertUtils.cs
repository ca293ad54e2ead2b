/*
 * Maps CLR types and XML Schema type codes to the values the JSON serializer works with. A fixed
 * table turns an exact runtime type into a primitive type code, enums resolve through their
 * underlying integral type, and IsInteger builds on that lookup to classify boxed values.
 * GetValueAs parses a text value according to an XmlTypeCode and leaves unlisted types as strings.
 */
namespace Tool.Parsers.JSON
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Schema;

    /// <summary>
    /// Used by JsonSerializer.
    /// </summary>
    internal static class ConvertUtils
    {
        /// <summary>
        /// Lookup is by exact type, so each nullable form needs its own entry, and a type derived
        /// from a listed one, such as a Uri subclass, finds nothing here and falls through to
        /// Object.
        /// </summary>
        private static readonly Dictionary<Type, PrimitiveTypeCode> TypeCodeMap = new Dictionary<Type, PrimitiveTypeCode>
        {
            { typeof(char), PrimitiveTypeCode.Char },
            { typeof(char?), PrimitiveTypeCode.CharNullable },
            { typeof(bool), PrimitiveTypeCode.Boolean },
            { typeof(bool?), PrimitiveTypeCode.BooleanNullable },
            { typeof(sbyte), PrimitiveTypeCode.SByte },
            { typeof(sbyte?), PrimitiveTypeCode.SByteNullable },
            { typeof(short), PrimitiveTypeCode.Int16 },
            { typeof(short?), PrimitiveTypeCode.Int16Nullable },
            { typeof(ushort), PrimitiveTypeCode.UInt16 },
            { typeof(ushort?), PrimitiveTypeCode.UInt16Nullable },
            { typeof(int), PrimitiveTypeCode.Int32 },
            { typeof(int?), PrimitiveTypeCode.Int32Nullable },
            { typeof(byte), PrimitiveTypeCode.Byte },
            { typeof(byte?), PrimitiveTypeCode.ByteNullable },
            { typeof(uint), PrimitiveTypeCode.UInt32 },
            { typeof(uint?), PrimitiveTypeCode.UInt32Nullable },
            { typeof(long), PrimitiveTypeCode.Int64 },
            { typeof(long?), PrimitiveTypeCode.Int64Nullable },
            { typeof(ulong), PrimitiveTypeCode.UInt64 },
            { typeof(ulong?), PrimitiveTypeCode.UInt64Nullable },
            { typeof(float), PrimitiveTypeCode.Single },
            { typeof(float?), PrimitiveTypeCode.SingleNullable },
            { typeof(double), PrimitiveTypeCode.Double },
            { typeof(double?), PrimitiveTypeCode.DoubleNullable },
            { typeof(DateTime), PrimitiveTypeCode.DateTime },
            { typeof(DateTime?), PrimitiveTypeCode.DateTimeNullable },
            { typeof(DateTimeOffset), PrimitiveTypeCode.DateTimeOffset },
            { typeof(DateTimeOffset?), PrimitiveTypeCode.DateTimeOffsetNullable },
            { typeof(decimal), PrimitiveTypeCode.Decimal },
            { typeof(decimal?), PrimitiveTypeCode.DecimalNullable },
            { typeof(Guid), PrimitiveTypeCode.Guid },
            { typeof(Guid?), PrimitiveTypeCode.GuidNullable },
            { typeof(TimeSpan), PrimitiveTypeCode.TimeSpan },
            { typeof(TimeSpan?), PrimitiveTypeCode.TimeSpanNullable },
            { typeof(Uri), PrimitiveTypeCode.Uri },
            { typeof(string), PrimitiveTypeCode.String },
            { typeof(byte[]), PrimitiveTypeCode.Bytes },
            { typeof(DBNull), PrimitiveTypeCode.DBNull }
        };

        #region Public methods

        /// <summary>
        /// Gets the type code for given type.
        /// </summary>
        /// <param name="t">The type.</param>
        /// <returns>Type code for given type.</returns>
        public static PrimitiveTypeCode GetTypeCode(Type t)
        {
            bool isEnum;
            // The enum flag is discarded; callers that need it use the two-argument overload.
            return GetTypeCode(t, out isEnum);
        }

        /// <summary>
        /// Gets the type code for given type.
        /// </summary>
        /// <param name="t">The type.</param>
        /// <param name="isEnum">is enum.</param>
        /// <returns>Type code for given type.</returns>
        public static PrimitiveTypeCode GetTypeCode(Type t, out bool isEnum)
        {
            PrimitiveTypeCode typeCode;
            if (TypeCodeMap.TryGetValue(t, out typeCode))
            {
                isEnum = false;
                return typeCode;
            }

            // Only reached for types absent from the table; a nullable enum such as DayOfWeek? is
            // not itself an enum type, so it skips this branch and returns Object.
            if (t.IsEnum)
            {
                isEnum = true;
                // An enum resolves to its underlying integral code, so an enum declared over byte
                // yields Byte with isEnum true. The recursion uses the one-argument overload and
                // stops at once, since every underlying integral type is in the table.
                return GetTypeCode(Enum.GetUnderlyingType(t));
            }

            // we can't say anything about the object
            isEnum = false;
            return PrimitiveTypeCode.Object;
        }

        /// <summary>
        /// Gets the value as object of wanted type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="typeCode">The type code.</param>
        /// <returns>Value converted to wanted type.</returns>
        public static object GetValueAs(string value, XmlTypeCode typeCode)
        {
            switch (typeCode)
            {
                case XmlTypeCode.Integer:
                case XmlTypeCode.NonPositiveInteger:
                case XmlTypeCode.Int:
                case XmlTypeCode.Short:
                case XmlTypeCode.NonNegativeInteger:
                case XmlTypeCode.UnsignedInt:
                case XmlTypeCode.PositiveInteger:
                case XmlTypeCode.UnsignedShort:
                    // All eight integer XML types share int parsing, so a value outside the Int32
                    // range, such as an unsignedInt of 3000000000, throws OverflowException, and
                    // text that is not a number throws FormatException.
                    return int.Parse(value);

                case XmlTypeCode.Byte:
                    // The XML byte type is signed, -128 to 127.
                    return sbyte.Parse(value);

                case XmlTypeCode.UnsignedByte:
                    return byte.Parse(value);

                case XmlTypeCode.Long:
                case XmlTypeCode.UnsignedLong:
                    // unsignedLong is parsed as long, so values above Int64.MaxValue throw
                    // OverflowException.
                    return long.Parse(value);

                // Float, double and decimal parsing use the current culture's number format.
                case XmlTypeCode.Float:
                    return float.Parse(value);

                case XmlTypeCode.Double:
                    return double.Parse(value);

                case XmlTypeCode.Decimal:
                    return decimal.Parse(value);

                case XmlTypeCode.Boolean:
                    // bool.Parse accepts only the words true and false in any letter case, so the
                    // XML forms 1 and 0 throw FormatException.
                    return bool.Parse(value);

                default:
                    // Any other code, including string and date types, returns the text unchanged.
                    return value;
            }
        }

        /// <summary>
        /// Determines whether the given value is of integer type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Is value of integer type or not.</returns>
        public static bool IsInteger(object value)
        {
            // A null value throws here. A boxed enum reports its enum type, which maps to its
            // underlying code, so an int-based enum value counts as an integer, while boxed char,
            // decimal or floating values do not.
            PrimitiveTypeCode typeCode = GetTypeCode(value.GetType());
            switch (typeCode)
            {
                case PrimitiveTypeCode.SByte:
                case PrimitiveTypeCode.Int16:
                case PrimitiveTypeCode.UInt16:
                case PrimitiveTypeCode.Int32:
                case PrimitiveTypeCode.Byte:
                case PrimitiveTypeCode.UInt32:
                case PrimitiveTypeCode.Int64:
                case PrimitiveTypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        #endregion Public methods
    }
}
