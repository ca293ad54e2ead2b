/*
 * Names the kinds of source a document can come from.
 */
namespace Tool.Enums
{
	public enum DocumentSourceType
	{
		None

		,AnotherStep

		,FromFile
	}
}
