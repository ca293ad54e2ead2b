namespace Tool.Parsers.JSON
{
    using System;

    /// <summary>
    /// Used by JsonSerializer.
    /// </summary>
    internal class TypeInformation
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public Type Type { get; set; }

        /// <summary>
        /// Gets or sets the type code.
        /// </summary>
        /// <value>The type code.</value>
        public PrimitiveTypeCode TypeCode { get; set; }

        #endregion Properties
    }
}
