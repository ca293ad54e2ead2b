/*
 * Holds output XML text together with its schema, which is kept either as one schema string or as
 * an XmlSchemaSet, behind the ICustomData interface. Setters fill the XML, the schema text or the
 * schema set. XmlSchema and XmlSchemaSet each choose their source by priority, and DispatchCall
 * returns the XML text for the call name "XML Data".
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using TIAPI.StrongTypes;
using Lanrinex;


namespace Tool.Classes.Runtime
{
    [Serializable()]
    public class XmlData : ICustomData
    {
        private LargeString _outputSchema;
        private LargeString _outputXML;
        private XmlSchemaSet _outputSchemaSet;
        private string xmlDeclaration = "<?xml version=\"1.0\"?>";


        public XmlData()
        {
            _outputSchema = new LargeString();
            _outputXML = new LargeString();
            _outputSchemaSet = new XmlSchemaSet();
        }

        public string XmlSchema
        {
            // Priority: the stored schema text if there is any, otherwise the first schema of the
            // set, otherwise just the XML declaration.
            get
            {
                if (_outputSchema.Empty)
                {
                    if (XmlSchemaSet != null && XmlSchemaSet.Count() > 0)
                        return (string)XmlSchemaSet[0];
                    return xmlDeclaration;
                }
                return _outputSchema.Value;
            }
        }

        public string XmlString
        {
            get { return _outputXML.Value; }
        }


        public object[] XmlSchemaSet
        {
            get
            {
                // Each schema in the set is written out as a string; if the set is empty, the
                // stored schema text becomes a one-element array; with neither, the result is
                // null.
                if (this._outputSchemaSet.Count > 0)
				{
                    object[] schemaSet = new object[this._outputSchemaSet.Count];
					int index = 0;
                    foreach (XmlSchema schema in _outputSchemaSet.Schemas())
                    {
                        StringWriter outputStringWriter = new StringWriter();
                        schema.Write(outputStringWriter);
                        string schemaString = outputStringWriter.ToString();
						schemaSet[index] = schemaString;
						index++;
                    }
                    return schemaSet;
                }
                else if (!_outputSchema.Empty)
                {
                    TextReader reader = _outputSchema.CreateReader();
                    return new object[] { reader.ReadToEnd() };
                }
				return null;
            
            }
        }

        public void SetXmlContents(string value)
        {
            this._outputXML.Value = value;
        }

		public void SetXmlSchemaSetContents(XmlSchemaSet schemaSet)
		{
            // The given set replaces the current one and takes priority in XmlSchemaSet whenever
            // it holds any schema.
            this._outputSchemaSet = schemaSet;
		}

        public void SetXmlContents(LargeString value)
        {
            this._outputXML.CopyFrom(value);
        }

		public void SetXmlSchemaContents(LargeString value)
		{
			this._outputSchema.CopyFrom(value);
		}
        public object[] DispatchCall(String callName, object[] inParams)
        {
            object[] retval = new object[1];
            // Only the name "XML Data" is answered, with the XML text as the single element; any
            // other name returns null.
            if (callName == "XML Data")
            {
                retval[0] = _outputXML.Value;
                return retval;
            }
            return null;
        }
    }
}
