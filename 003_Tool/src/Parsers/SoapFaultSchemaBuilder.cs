using System.Web.Services.Description;
using System.Xml.Schema;
using System.Xml;
using Lanrinex;
using System.IO;

namespace Tool.Parsers
{
    /// <summary>
    /// Merges the fault message schemas of one web service operation into a single schema under a
    /// fixed namespace, with one optional child of the Detail element per fault.
    /// </summary>
    public class SoapFaultSchemaBuilder
    {
        private const string ALLADOR_NAMESPACE = "http://schemas.vendor.example/WebSvcCon";
        private WSDLParser _parser;

        public SoapFaultSchemaBuilder(WSDLParser parser)
        {
            _parser = parser;
        }


        /// <summary>
        /// Creates a xml schema with a Detail element   of complex type with sequence particle, that holds 
        /// the schema of the fautls
        /// </summary>
        /// <param name="description">ServiceDescription instance that holds the xml schema</param>
        /// <param name="faults">The operation faults</param>
        /// <returns></returns>
        public LargeString BuildSoapFaultSchema(ServiceDescription description, OperationFaultCollection faults)
        {

            // With null faults the schema stays null, so the compile below throws; callers must
            // pass a collection, which may be empty.
            XmlSchema faultSchema = null;


            if (faults != null)
            {

                faultSchema = new XmlSchema();
                faultSchema.TargetNamespace = ALLADOR_NAMESPACE;


                XmlSchemaElement mainFaultElement = CreateMainElement();
                faultSchema.Items.Add(mainFaultElement);

                //for each fault get the message part, take all element and add their part to the schemaset and the detail element
                foreach (OperationFault e in faults)
                {
                    var parts = _parser.GetMessageParts(description, e.Message.Name);

                    var s = _parser.GetSchema(description, parts, e.Operation,false);

                    XmlSchema partSchema = null;

                    using (TextReader rd = s.CreateReader())
                    {
                        partSchema = XmlSchema.Read(rd, null);
                    }
                    //Compiles the part schema seeting it qualified names
                    Compile(partSchema);


                    foreach (XmlSchemaObject schemaObject in partSchema.Items)
                    {

                        //qualifiedName has the object name
                        XmlQualifiedName qualifiedName = GetQualifiedName(schemaObject);

                        //add it to schemaset only if it doesn't have any element with the same name

                        if (!ContainsObjectWithName(qualifiedName, faultSchema))
                        {

                            //if part elements is a complextype
                            if (schemaObject is XmlSchemaType)
                            {
                                faultSchema.Items.Add(schemaObject);
                            }
                            else
                            {
                                // Top-level elements are moved into the Detail sequence and
                                // renamed after the fault, so two faults with the same element
                                // still get separate children.
                                var sequence = (mainFaultElement.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence;

                                XmlSchemaElement element = schemaObject as XmlSchemaElement;
                                element.Name = e.Name;
                                // MinOccurs 0 because a fault detail holds one fault, not all of
                                // them.
                                element.MinOccurs = 0;

                                sequence.Items.Add(element);
                            }

                        }

                    }

                }

            }

            // Compiling the merged schema also checks it; a name clash between copied types throws
            // here.
            Compile(faultSchema);
            return Write(faultSchema);
        }


        /// <summary>
        /// Saves a xml schema
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private LargeString Write(XmlSchema schema)
        {
            LargeString largeString = new LargeString();

            // The writer is flushed and closed before the string is returned, so no buffered
            // output is lost.
            using (XmlWriter wr = XmlWriter.Create(largeString.CreateWriter()))
            {
                schema.Write(wr);
                wr.Flush();
                wr.Close();

                return largeString;


            }
        }

        /// <summary>
        /// Creates the Detail element for the xml schema.
        /// </summary>
        /// <returns></returns>
        private XmlSchemaElement CreateMainElement()
        {
            var element = new XmlSchemaElement();

            
            element.Name = "Detail";

            var complexType = new XmlSchemaComplexType();
            complexType.Particle = new XmlSchemaSequence();

            element.SchemaType = complexType;


            return element;
        }

        /// <summary>
        /// Checks if a schema has an schemaobject with the given name
        /// </summary>
        /// <param name="qualifiedName">qualified name of the object to search</param>
        /// <param name="schema">XmlSchema</param>
        /// <returns></returns>
        private bool ContainsObjectWithName(XmlQualifiedName qualifiedName, XmlSchema schema)
        {
            bool v = false;
            foreach (XmlSchemaObject o in schema.Items)
            {
                if (GetQualifiedName(o) == qualifiedName)
                {
                    v = true;
                    break;
                }
            }
            return v;
        }

        /// <summary>
        /// Gets the name of a xml schema object
        /// </summary>
        /// <param name="obj">XmlSchemaObject</param>
        /// <returns></returns>
        private XmlQualifiedName GetQualifiedName(XmlSchemaObject obj)
        {
            XmlSchemaType type = obj as XmlSchemaType;
            XmlSchemaElement ele = obj as XmlSchemaElement;

            XmlQualifiedName name = XmlQualifiedName.Empty;

            if (type != null)
                name = type.QualifiedName;
            else if (ele != null)
                name = ele.QualifiedName;

            return name;
        }


        /// <summary>
        /// Compiles a schema if it is not compiled yet
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private void Compile(XmlSchema schema)
        {
            // A new set is used only to compile; the set is then dropped, and only the schema's
            // compiled state is kept.
            if (!schema.IsCompiled)
            {
                XmlSchemaSet set = new XmlSchemaSet();
                set.Add(schema);

                set.Compile();

            }
        }

    }
}
