namespace Tool.Enums
{
    /// <summary>
    /// Where a step gets its document from; None (0) is the default value.
    /// </summary>
    public enum DocumentSourceType
    {
        None = 0,

        /// <summary>
        /// Document is taken from another step
        /// </summary> 
        AnotherStep,

        /// <summary>
        /// Document is taken from other file
        /// </summary>
        FromFile
    }
}
