/*
 * Maps OData EDM type names, written with their Edm. prefix as in service metadata, to EdmTypeEnum
 * values. The class is itself the dictionary, and the constructor fills it once.
 */
using System;
using System.Collections.Generic;

namespace Tool.Parsers.ODATA
{
    public class EdmTypeMapper : Dictionary<string, EdmTypeEnum>
    {
        const string PREFIX = "Edm.";

        /// <summary>
        /// Keys use the default case-sensitive comparer, so "Edm.Int32" resolves but "edm.int32"
        /// does not; adding the same name twice would make Add throw.
        /// </summary>
        public EdmTypeMapper()
        {
            AddTypeMapping("Binary", EdmTypeEnum.Binary);
            AddTypeMapping("Boolean", EdmTypeEnum.Boolean);
            AddTypeMapping("Byte", EdmTypeEnum.Byte);
            AddTypeMapping("DateTime", EdmTypeEnum.DateTime);
            AddTypeMapping("Decimal", EdmTypeEnum.Decimal);
            AddTypeMapping("Double", EdmTypeEnum.Double);
            AddTypeMapping("Single", EdmTypeEnum.Single);
            AddTypeMapping("Guid", EdmTypeEnum.Guid);
            AddTypeMapping("Int16", EdmTypeEnum.Int16);
            AddTypeMapping("Int32", EdmTypeEnum.Int32);
            AddTypeMapping("Int64", EdmTypeEnum.Int64);
            AddTypeMapping("SByte", EdmTypeEnum.SByte);
            AddTypeMapping("String", EdmTypeEnum.String);
            AddTypeMapping("Time", EdmTypeEnum.Time);
            AddTypeMapping("DateTimeOffset", EdmTypeEnum.DateTimeOffset);
            // Null is added without the Edm. prefix, so its key is just "Null".
            Add("Null", EdmTypeEnum.Null);
        }

        private void AddTypeMapping(string type, EdmTypeEnum value)
        {
            // For example, Binary is stored under the key Edm.Binary.
            this.Add(PREFIX + type, value);
        }
    }
}
