/*
 * Tests the DataStructure tree editor by driving its buttons and tree on a shown control, while
 * MessageBoxes collects the text of any message box raised. Most tests build the same
 * Root/Customer/Name/Age tree through BuildCustomer and then check the schema text the view
 * produces: the example XML made from it, its validation of an e-mail format, and its round trip
 * into a fresh view. Other tests load schema text into a view and check which tree nodes appear.
 * They also check that duplicate or reserved names clear an element's Checked flag, and that a
 * schema with an over-long name loads without an exception and is returned unchanged.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using talridor;
using talridor.DataStructure;
using Tool.Tests.Dialogs;
using Xunit;
using Node = talridor.DataStructure.Node;

namespace Tool.Tests.Talridor
{
    public class DataStructureTests
    {
        /// <summary>Root / Customer (group) / Name (string, at most 20) and Age (int, optional).</summary>
        private static void BuildCustomer(DataStructure view)
        {
            // Selecting the root first makes the add-node button put Customer under it, and the
            // new node is then the selected node that the next line reads back.
            view.schemaTreeView.SelectedNode = view.schemaTreeView.Nodes[0];
            view.addNodeButton.PerformClick();
            Node customer = (Node)view.schemaTreeView.SelectedNode;
            customer.Name = "Customer";

            // With Customer still selected, Name is added as its child; its type is left at the
            // default, which the first test expects to be string.
            view.addElementButton.PerformClick();
            Element name = (Element)view.schemaTreeView.SelectedNode;
            name.Name = "Name";
            name.Length = 20;

            // Adding Name selected it, so Customer is selected again to make Age a second child of
            // Customer; the later tests expect exactly Name and Age there, in that order.
            view.schemaTreeView.SelectedNode = customer;
            view.addElementButton.PerformClick();
            Element age = (Element)view.schemaTreeView.SelectedNode;
            age.Name = "Age";
            // Age is the only element given the int type and made optional, so those are the
            // values the tests check it against.
            age.Type = XmlDataType.Int;
            age.Required = false;
        }

        [Fact]
        public void BuildsAStructureItsSchemaAndItsExampleXml()
        {
            // The view is shown so its buttons and tree act as they do in a dialog; RootNodeName
            // gives the root that the example XML later starts from.
            using (var shown = new ShownControl<DataStructure>(new DataStructure { RootNodeName = "Root" }))
            using (var boxes = new MessageBoxes())
            {
                DataStructure view = shown.Control;
                BuildCustomer(view);

                // Reading XmlSchema builds the schema text from the tree, and an empty Shown list
                // afterwards means no message box was raised while doing so.
                string schemaText = view.XmlSchema;
                Assert.Empty(boxes.Shown);

                var set = new XmlSchemaSet();
                set.Add(XmlSchema.Read(new StringReader(schemaText), null));
                var example = new XmlDocument();
                // The example XML describes each field by its attributes rather than by sample
                // values, so Name reports Type string, Length 20 and Required true.
                example.LoadXml(new SchemaUtils().CreateExampleXML(set));

                XmlElement customer = (XmlElement)example.SelectSingleNode("/Root/Customer");
                Assert.True(customer.HasAttribute("NodeAttr"));
                XmlElement name = (XmlElement)customer.SelectSingleNode("Name");
                Assert.Equal("string", name.GetAttribute("Type"));
                Assert.Equal("20", name.GetAttribute("Length"));
                Assert.Equal("true", name.GetAttribute("Required"));
                XmlElement age = (XmlElement)customer.SelectSingleNode("Age");
                Assert.Equal("int", age.GetAttribute("Type"));
                Assert.Equal("false", age.GetAttribute("Required"));
            }
        }

        /// <summary>A field given the e-mail format takes a lower-case address and refuses text that is none.</summary>
        [Fact]
        public void EmailFormatOfAFieldTakesALowerCaseAddress()
        {
            using (var shown = new ShownControl<DataStructure>(new DataStructure { RootNodeName = "Root" }))
            using (var boxes = new MessageBoxes())
            {
                DataStructure view = shown.Control;
                BuildCustomer(view);
                // Nodes[0] is Root, its first child is Customer, and Customer's first child is the
                // Name element that BuildCustomer added.
                Element name = (Element)view.schemaTreeView.Nodes[0].Nodes[0].Nodes[0];
                // Entry 1 of AllOptions is taken as the e-mail format that the summary names.
                name.Format = FormatUtils.AllOptions()[1];

                var set = new XmlSchemaSet();
                set.Add(XmlSchema.Read(new StringReader(view.XmlSchema), null));
                Assert.Empty(boxes.Shown);
                foreach (string value in new[] { "ann@example.com", "ann" })
                {
                    var errors = new System.Collections.Generic.List<string>();
                    // Assigning the set to Schemas lets Validate check the loaded document, and
                    // the handler collects messages instead of letting the first one throw.
                    var document = new XmlDocument { Schemas = set };
                    document.LoadXml("<Root><Customer><Name>" + value + "</Name></Customer></Root>");
                    document.Validate((sender, e) => errors.Add(e.Message));
                    Assert.True((value == "ann") == (errors.Count > 0), value + ": " + string.Join(" ", errors));
                }
            }
        }

        [Fact]
        public void SchemaReadsBackIntoTheSameTree()
        {
            // The schema text is made in one view that is then disposed and loaded into a second
            // view, so the second tree can come only from the text.
            string schemaText;
            using (var shown = new ShownControl<DataStructure>(new DataStructure()))
            using (new MessageBoxes())
            {
                BuildCustomer(shown.Control);
                schemaText = shown.Control.XmlSchema;
            }

            using (var shown = new ShownControl<DataStructure>(new DataStructure { XmlSchema = schemaText }))
            using (var boxes = new MessageBoxes())
            {
                TreeNode root = shown.Control.schemaTreeView.Nodes[0];
                // Single asserts that Root has exactly one child, and IsType asserts that this
                // child is a group Node.
                Node customer = Assert.IsType<Node>(root.Nodes.Cast<TreeNode>().Single());
                Assert.Equal("Customer", customer.Name);
                Element[] elements = customer.Nodes.Cast<Element>().ToArray();
                Assert.Equal(new[] { "Name", "Age" }, elements.Select(e => e.Name));
                Assert.Equal(20, elements[0].Length);
                Assert.Equal(XmlDataType.Int, elements[1].Type);
                Assert.False(elements[1].Required);
                // Checked on every element shows that all the names read back were accepted as
                // valid.
                Assert.All(elements, e => Assert.True(e.Checked));
                // Writing the loaded tree back must give exactly the text it was read from.
                Assert.Equal(schemaText, shown.Control.XmlSchema);
                Assert.Empty(boxes.Shown);
            }
        }

        [Fact]
        public void DuplicateAndReservedNamesAreMarkedInvalid()
        {
            using (var shown = new ShownControl<DataStructure>(new DataStructure()))
            using (new MessageBoxes())
            {
                DataStructure view = shown.Control;
                BuildCustomer(view);
                Node customer = (Node)view.schemaTreeView.Nodes[0].Nodes[0];
                Element[] elements = customer.Nodes.Cast<Element>().ToArray();

                // Renaming Age to Name gives Customer two elements both named Name, and both lose
                // Checked; the element added next gets a fresh name and keeps the flag.
                elements[1].Name = "Name";
                view.schemaTreeView.SelectedNode = customer;
                view.addElementButton.PerformClick();
                Element added = (Element)view.schemaTreeView.SelectedNode;

                Assert.False(elements[0].Checked);
                Assert.False(elements[1].Checked);
                Assert.True(added.Checked);

                // The name xmlValue is treated as reserved; the flag is checked after a further
                // add click, which is also the step that preceded the duplicate-name checks.
                added.Name = "xmlValue";
                view.addElementButton.PerformClick();
                Assert.False(added.Checked);
            }
        }

        [Fact]
        public void ChoicesAndAttributesOfASchemaAreShown()
        {
            // Pay offers a choice of Card or Cash and carries a currency attribute.
            const string choice = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Pay\"><xs:complexType><xs:choice>" +
                "<xs:element name=\"Card\" type=\"xs:string\"/><xs:element name=\"Cash\" type=\"xs:decimal\"/></xs:choice>" +
                "<xs:attribute name=\"currency\" type=\"xs:string\"/></xs:complexType></xs:element></xs:schema>";
            using (var shown = new ShownControl<DataStructure>(new DataStructure { XmlSchema = choice }))
            using (new MessageBoxes())
            {
                DataStructure view = shown.Control;
                // The two choice elements and the attribute all appear, in this order, as direct
                // children of the first tree node.
                Assert.Equal(new[] { "Card", "Cash", "currency" },
                    view.schemaTreeView.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void StoredSchemaThatMakesNoTreeOpensAndIsKept()
        {
            // Element names longer than 100 characters are valid XML but not valid tree names.
            string custom = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Order\"><xs:complexType><xs:sequence>" +
                "<xs:element name=\"" + new string('N', 101) + "\" type=\"xs:string\"/></xs:sequence></xs:complexType></xs:element></xs:schema>";
            // The script keeps an exception thrown while the editor loads.
            using (var script = new UserScript())
            using (var shown = new ShownControl<DataStructure>(new DataStructure { XmlSchema = custom }))
            using (new MessageBoxes())
            {
                // No failure kept by the script means nothing was thrown while the editor loaded,
                // and the stored text comes back as given rather than rebuilt from a tree.
                Assert.Null(script.Failure);
                Assert.Equal(custom, shown.Control.XmlSchema);
            }
        }
    }
}
