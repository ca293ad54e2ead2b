namespace Tool.Enums
{
    /// <summary>
    /// Kind of input a step takes from another step; None (0) is the default value.
    /// </summary>
    public enum InputSourceType
    {
        None = 0,

        /// <summary>
        /// Recordset is taken from other step
        /// </summary> 
        Recordset,

        /// <summary>
        /// XmlDataSource is taken from other step
        /// </summary> 
        XmlDataSource,

        /// <summary>
        /// Document is taken from other step
        /// </summary>     
        Document
    }
}
