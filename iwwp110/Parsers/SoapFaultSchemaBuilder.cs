/*
 * Merges the message schemas of a WSDL operation's faults into one schema built around a single
 * Detail element. For each fault, the WSDL parser turns the message parts into schema text, which
 * is then read and compiled. Its global types are copied to the top level, while its other global
 * items become optional children of Detail named after the fault. The merged schema is then
 * compiled and serialized.
 */
using System.IO;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Parsers
{
    public class SoapFaultSchemaBuilder
    {
        private const string ALLADOR_NAMESPACE = solvelio.CodeConstants.NSORBISWSTCFG;

        private WSDLParser _parser = null;

        public SoapFaultSchemaBuilder(WSDLParser parser)
        {
            _parser = parser;
        }

        public LargeString BuildSoapFaultSchema(ServiceDescription description, OperationFaultCollection faults)
        {
            XmlSchema schema = null;
            // With null faults, an empty schema with no target namespace and no Detail element is
            // still compiled and written.
            if (faults != null)
            {
                schema = new XmlSchema();
                schema.TargetNamespace = ALLADOR_NAMESPACE;
                XmlSchemaElement element = CreateMainElement();
                schema.Items.Add(element);

                foreach (OperationFault fault in faults)
                {
                    System.Collections.Generic.List<MessagePart> parts = _parser.GetMessageParts(description, fault.Message.Name);
                    LargeString types = _parser.GetSchema(description, parts, fault.Operation, false);
                    XmlSchema faultSchema = null;

                    using (TextReader textReader = types.CreateReader())
                    {
                        faultSchema = XmlSchema.Read(textReader, null);
                    }

                    // Compiling fills in the QualifiedName values that the duplicate check below
                    // compares; before compilation they are empty.
                    Compile(faultSchema);

                    foreach (XmlSchemaObject item in faultSchema.Items)
                    {
                        XmlQualifiedName qn = GetQualifiedName(item); 
                        // Only the merged schema's top-level items are compared, meaning the
                        // copied types and the Detail element itself; children already placed
                        // inside Detail are not among them.
                        if (!ContainsObjectWithName(qn, schema))
                        {
                            if (item is XmlSchemaType)
                            {
                                schema.Items.Add(item);
                            }
                            else
                            {
                                // Any item that is not a type is treated as an element, renamed
                                // after the fault and made optional. For example, a fault named
                                // InvalidInput gives an optional Detail child named InvalidInput.
                                XmlSchemaSequence sequence = ((element.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence);
                                XmlSchemaElement newElement = item as XmlSchemaElement;
                                newElement.Name = fault.Name;
                                newElement.MinOccurs = 0;

                                sequence.Items.Add(newElement);
                            }
                        }
                    }
                }
            }
            // The merged schema is compiled on its own, so its post-compilation values are set
            // before it is written.
            Compile(schema);

            return Write(schema);
        }
        
        /// <summary>
        /// The writer is flushed and closed before the string is returned, so all of the schema
        /// text is in it.
        /// </summary>
        private LargeString Write(XmlSchema schema)
        {
            LargeString largeString = new LargeString();
            using (XmlWriter writer = XmlWriter.Create(largeString.CreateWriter()))
            {
                schema.Write(writer);
                writer.Flush();
                writer.Close();

                return largeString;
            }
        }

        /// <summary>
        /// Detail starts as an anonymous complex type with an empty sequence; the fault elements
        /// are appended to that sequence.
        /// </summary>
        private XmlSchemaElement CreateMainElement()
        {
            XmlSchemaElement element = new XmlSchemaElement();
            element.Name = "Detail";
            XmlSchemaComplexType type = new XmlSchemaComplexType();
            type.Particle = new XmlSchemaSequence();

            element.SchemaType = type;

            return element;
        }

        private bool ContainsObjectWithName(XmlQualifiedName qualifiedName, XmlSchema schema)
        {
            bool containsObject = false;

            foreach (XmlSchemaObject item in schema.Items)
            {
                if (GetQualifiedName(item) == qualifiedName)
                {
                    containsObject = true;
                    break;
                }
            }

            return containsObject;
        }

        private XmlQualifiedName GetQualifiedName(XmlSchemaObject obj)
        {
            XmlSchemaType type = obj as XmlSchemaType;
            XmlSchemaElement element = obj as XmlSchemaElement;
            XmlQualifiedName qn = XmlQualifiedName.Empty;
            if (type != null)
            {
                qn = type.QualifiedName;
            }
            else if (element != null)
            {
                qn = element.QualifiedName;
            }
            return qn;
        }

        /// <summary>
        /// The temporary set is thrown away and is used only for its effect on the schema object. A
        /// schema already marked compiled is left as it is.
        /// </summary>
        private void Compile(XmlSchema schema)
        {
            if (!schema.IsCompiled)
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(schema);
                schemaSet.Compile();
            }
        }
    }
}
