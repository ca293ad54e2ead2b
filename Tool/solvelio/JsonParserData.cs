using System.Xml.Schema;
namespace solvelio
{
    /// <summary>
    /// Carries the XML and JSON forms of a parsed document, together with its compiled schema set.
    /// </summary>
    public class JsonParserData
    {
        private XmlSchemaSet _schemaSet;
        public string Xml { get; set; }
        public XmlSchemaSet XmlSchemaSet 
        { 
            get { return _schemaSet; } 
            // Assigning null clears the stored set. Any
            // other set is copied into a new set and compiled.
            set 
            { 
                var resultSet = RemoveDefaultNamespace(value);
                resultSet?.Compile();
                _schemaSet = resultSet; 
            } 
        }

        // for brand new schemas we create, schema set created in WSScfg has a namespace targetted to
        // the appinfo default namespace, we need to remove that namespace by setting targetNamespace
        // to an empty string.
        private XmlSchemaSet RemoveDefaultNamespace(XmlSchemaSet schemaSet)
        {
            if (schemaSet == null)
                return null;

            var newSchemaSet = new XmlSchemaSet();
            foreach (var schema in schemaSet.Schemas())
            {
                // Only schemas targeted at the configuration namespace are changed. The change is
                // made on the schema object itself, so the caller's set sees it as well.
                if (((XmlSchema)schema).TargetNamespace == CodeConstants.NSORBISWSTCFG)
                {
                    ((XmlSchema)schema).TargetNamespace = null;
                }
                newSchemaSet.Add(schema as XmlSchema);
            }

            return newSchemaSet;
        }
        public string Json { get; set; }
        public bool IsPlainArray { get; set; }
        public bool ErrorWhileParsing { get; set; }
    }
}
