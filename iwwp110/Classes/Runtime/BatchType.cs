/*
 * Marks a request as OData batchable, SData batchable, or not batchable.
 */
namespace Tool.Classes.Runtime
{
	public enum BatchType : int
	{
		Odata,
		Sdata,
		NotBatchable
	}
}
