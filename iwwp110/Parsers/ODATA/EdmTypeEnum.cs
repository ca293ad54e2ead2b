/*
 * Names the EDM primitive types that the OData parser recognizes, plus Null.
 */
namespace Tool.Parsers.ODATA
{
	public enum EdmTypeEnum
	{
		Null,
		Binary,
		Boolean,
		Byte,
		DateTime,
		Decimal,
		Double,
		Single,
		Guid,
		Int16,
		Int32,
		Int64,
		SByte,
		String,
		Time,
		DateTimeOffset
	}
}
