/*
 * Translates a DateTimeKind into the matching XmlDateTimeSerializationMode, one to one for the
 * three defined kinds.
 */
namespace Tool.Parsers.JSON
{
    using System;
    using System.Xml;

    /// <summary>
    /// Used by JsonSerializer.
    /// </summary>
    internal static class DateTimeUtils
    {
        #region Public methods

        /// <summary>
        /// Converts Date Time kind to serialization mode.
        /// </summary>
        /// <param name="kind">The kind.</param>
        /// <returns>Serialization mode.</returns>
        public static XmlDateTimeSerializationMode ToSerializationMode(DateTimeKind kind)
        {
            switch (kind)
            {
                case DateTimeKind.Local:
                    return XmlDateTimeSerializationMode.Local;
                case DateTimeKind.Unspecified:
                    return XmlDateTimeSerializationMode.Unspecified;
                case DateTimeKind.Utc:
                    return XmlDateTimeSerializationMode.Utc;
                // Only a value cast from an integer outside the three defined kinds reaches here;
                // it throws the exception returned for the parameter name, value and message
                // passed.
                default:
                    throw MiscellaneousUtils.CreateArgumentOutOfRangeException("kind", kind, "Unexpected DateTimeKind value.");
            }
        }

        #endregion Public methods
    }
}
