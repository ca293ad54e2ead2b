namespace Tool.Parsers.JSON
{
    using Microsoft.Win32;

    /// <summary>
    /// Setting used for XML to JSON conversion.
    /// </summary>
    public class JsonParserSettings
    {
        /// <summary>
        /// WSCT parameters key located in registry.
        /// </summary>
        private readonly string WSCT_PARAMETERS_KEY = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Allador Software\\TaskCentre\\Providers\\{F6836170-E8D0-4839-816A-85837B617352}\\Parameters";

        /// <summary>
        /// Default character replacer.
        /// </summary>
        private readonly string DEFAULT_REPLACER = "_0x25_";

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonParserSettings"/> class.
        /// </summary>
        public JsonParserSettings()
        {
            // The value is read once, when the object is built; changing the registry later does
            // not affect an existing instance.
            SetIllegalCharReplacer();
        }

        /// <summary>
        /// Gets or sets the illegal character replacer combination.
        /// </summary>
        /// <value>
        /// The illegal character replacer combination.
        /// </value>
        public string IllegalCharacterReplacer { get; set; }

        #region Private methods

        /// <summary>
        /// Sets the illegal character replacer.
        /// </summary>
        private void SetIllegalCharReplacer()
        {
            // Registry.GetValue returns the default when the value name is missing, but null when
            // the key itself does not exist, hence the check below. The cast throws
            // InvalidCastException if the value is stored as a non-string type.
            IllegalCharacterReplacer = (string)Registry.GetValue(WSCT_PARAMETERS_KEY, "IllegalCharReplace", DEFAULT_REPLACER);
            if (IllegalCharacterReplacer == null)
            {
                IllegalCharacterReplacer = DEFAULT_REPLACER;
            }
        }

        #endregion //Private methods
    }
}
