/*
 * Attribute names carrying item properties in sample XML, plus NodeAttr, which marks Node
 * elements.
 */
namespace talridor.DataStructure
{
  internal class ElementProperties
  {
    public const string TYPE = "Type";
    public const string NAME = "Name";
    public const string LENGTH = "Length";
    public const string FORMAT = "Format";
    public const string REQUIRED = "Required";

    public const string NODE = "NodeAttr";
  }
}
