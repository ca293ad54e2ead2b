namespace Tool.Enums
{
    /// <summary>
    /// Flags of IActiveScriptParse.ParseScriptText.
    /// </summary>
    [System.Flags]
    public enum ScriptText : uint
    {
        /// <summary>
        /// The text is one expression, whose value comes back as the result.
        /// </summary>
        SCRIPTTEXT_ISEXPRESSION = 0x00000020
    }
}
