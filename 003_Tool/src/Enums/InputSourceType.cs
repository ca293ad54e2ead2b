/*
 * Names the kinds of source that input data can come from.
 */
namespace Tool.Enums
{
    public enum InputSourceType
    {
        None

        ,Recordset

        ,XmlDataSource

        ,Document
    }
}
