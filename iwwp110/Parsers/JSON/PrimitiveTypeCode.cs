namespace Tool.Parsers.JSON
{
    /// <summary>
    /// Used by JsonSerializer. The primitive type that ConvertUtils.GetTypeCode finds for a .NET type;
    /// Object stands for any other type.
    /// </summary>
    internal enum PrimitiveTypeCode
    {
        Object,
        Char,
        CharNullable,
        Boolean,
        BooleanNullable,
        SByte,
        SByteNullable,
        Int16,
        Int16Nullable,
        UInt16,
        UInt16Nullable,
        Int32,
        Int32Nullable,
        Byte,
        ByteNullable,
        UInt32,
        UInt32Nullable,
        Int64,
        Int64Nullable,
        UInt64,
        UInt64Nullable,
        Single,
        SingleNullable,
        Double,
        DoubleNullable,
        DateTime,
        DateTimeNullable,
        DateTimeOffset,
        DateTimeOffsetNullable,
        Decimal,
        DecimalNullable,
        Guid,
        GuidNullable,
        TimeSpan,
        TimeSpanNullable,
        Uri,
        String,
        Bytes,
        DBNull
    }
}
