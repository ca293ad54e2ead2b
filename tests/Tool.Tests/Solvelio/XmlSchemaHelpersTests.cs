/*
 * Checks static XmlUtilities helpers that work on compiled XML schemas. These helpers choose a
 * .NET type for a schema element and copy an XmlNode value without the connector's namespace
 * prefix. They also find a method's input and output elements by name, list its parameters and
 * rename the root element of XML text. Compile builds schema sets from inline text, and Element
 * picks one global element from a compiled set by its name.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using solvelio;
using Tool.Classes.Runtime;
using Xunit;

namespace Tool.Tests.Solvelio
{
    public class XmlSchemaHelpersTests
    {
        /// <summary>
        /// The schema text is read with no validation handler, so a read error throws. Compiling
        /// fills the set's GlobalElements table, which Element reads.
        /// </summary>
        private static XmlSchemaSet Compile(string schemaXml)
        {
            var set = new XmlSchemaSet();
            set.Add(XmlSchema.Read(new StringReader(schemaXml), null));
            set.Compile();
            return set;
        }

        private static XmlSchemaElement Element(XmlSchemaSet set, string name)
        {
            // Single throws unless exactly one global element has that name.
            return set.GlobalElements.Values.Cast<XmlSchemaElement>().Single(e => e.Name == name);
        }

        private const string Xs = "http://www.w3.org/2001/XMLSchema";

        [Fact]
        public void MergeSchemaTypeTakesTheSchemaTypeOverTheReportedOne()
        {
            XmlSchemaSet set = Compile(
                "<xs:schema xmlns:xs='" + Xs + "'>" +
                "<xs:element name='Price' type='xs:double'/>" +
                "<xs:element name='Flag' type='xs:boolean'/>" +
                "<xs:element name='Stamp' type='xs:dateTime'/>" +
                "<xs:element name='Helper' type='XmlUtilities'/>" +
                "<xs:complexType name='XmlUtilities'/>" +
                "</xs:schema>");
            // The assembly that is searched for a type with the element's complex type name.
            var assembly = typeof(XmlUtilities).Assembly;
            // The out node is not checked in these calls, and null is passed as the node value.
            XmlNode unchanged;

            // Built-in schema types map to their .NET types: double, boolean and dateTime here,
            // each replacing the reported string.
            Assert.Equal(typeof(double), XmlUtilities.MergeSchemaType(assembly, typeof(string), Element(set, "Price"), null, out unchanged));
            Assert.Equal(typeof(bool), XmlUtilities.MergeSchemaType(assembly, typeof(string), Element(set, "Flag"), null, out unchanged));
            Assert.Equal(typeof(System.DateTime), XmlUtilities.MergeSchemaType(assembly, typeof(string), Element(set, "Stamp"), null, out unchanged));
            // A named type found among the service assembly's exported types wins.
            Assert.Equal(typeof(XmlUtilities), XmlUtilities.MergeSchemaType(assembly, typeof(object), Element(set, "Helper"), null, out unchanged));
            // With no schema element, the reported type comes back unchanged.
            Assert.Equal(typeof(string), XmlUtilities.MergeSchemaType(assembly, typeof(string), null, null, out unchanged));
        }

        [Fact]
        public void MergeSchemaTypeStripsTheConnectorPrefixFromXmlNodeValues()
        {
            XmlSchemaSet set = Compile("<xs:schema xmlns:xs='" + Xs + "'><xs:element name='Any'/></xs:schema>");
            var doc = new XmlDocument();
            // The root and its child both carry the connector's prefix, bound to
            // CodeConstants.NSORBISWSTCFG.
            doc.LoadXml("<orbWSC:Value xmlns:orbWSC='" + CodeConstants.NSORBISWSTCFG + "'><orbWSC:Item>1</orbWSC:Item></orbWSC:Value>");
            XmlNode newNode;

            // For an XmlNode value, the new node comes back through the out parameter.
            XmlUtilities.MergeSchemaType(typeof(XmlUtilities).Assembly, typeof(XmlNode), Element(set, "Any"), doc.DocumentElement, out newNode);

            // The new node is a separate node with the prefix removed at each level. The source
            // root keeps its prefix, so the input is not changed.
            Assert.NotSame(doc.DocumentElement, newNode);
            Assert.Equal("Value", newNode.Name);
            Assert.Equal("Item", newNode.FirstChild.Name);
            Assert.Equal("orbWSC:Value", doc.DocumentElement.Name);
        }

        [Fact]
        public void ParametersAndRenamedRootComeFromTheMethodElement()
        {
            XmlSchemaSet set = Compile(
                "<xs:schema xmlns:xs='" + Xs + "'><xs:element name='Add'><xs:complexType><xs:sequence>" +
                "<xs:element name='a' type='xs:int'/><xs:element name='b' type='xs:int'/>" +
                "</xs:sequence></xs:complexType></xs:element></xs:schema>");

            // The input element of the method is found by the method's name.
            XmlSchemaElement method = XmlUtilities.GetMethodInputSchemaElement(set, "Add");
            // Parameters come back keyed by element name, in the order of the sequence.
            Assert.Equal(new[] { "a", "b" }, XmlUtilities.GetParameterSchemas(method).Keys.ToArray());
            // A name with no matching element gives null rather than throwing.
            Assert.Null(XmlUtilities.GetMethodOutputSchemaElement(set, "Subtract"));

            // Only the root's name changes. An empty new name leaves the text as it was.
            Assert.Equal("<Sum><a>1</a></Sum>", XmlUtilities.ChangeNodeName("<Add><a>1</a></Add>", "Sum"));
            Assert.Equal("<Add><a>1</a></Add>", XmlUtilities.ChangeNodeName("<Add><a>1</a></Add>", ""));
        }
    }
}
