/*
 * Tests the SchemaEditor control on a shown form by pressing its buttons and switching its tabs,
 * while MessageBoxes collects message texts. A sample pasted into the schema box becomes a schema
 * when the infer button is pressed. The tests then check the schema's namespace for each editor
 * type, validation, the tree preview on the output tab, and incorporating a schema file through a
 * scripted file dialog, including a locked file. They also check that the last inference decides
 * the JSON flag, and that schema text that does not parse, or a sample that is neither XML nor
 * JSON, is refused.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Schema;
using talridor.SchemaEditor;
using Xunit;

namespace Tool.Tests.Talridor
{
    public class SchemaEditorTests
    {
        /// <summary>
        /// An Order with an Id and two Item elements carrying sku attributes, so inference meets a
        /// repeated element that has an attribute.
        /// </summary>
        private const string Sample = "<Order><Id>7</Id><Item sku=\"a-1\">Pen</Item><Item sku=\"b-2\">Ink</Item></Order>";

        private static ShownControl<SchemaEditor> ShowEditor(SchemaEditor.SchemaType type)
        {
            // Only the schema type is set here; the JSON test builds its editor with CoreVersion
            // as well.
            return new ShownControl<SchemaEditor>(new SchemaEditor { ControlSchemaType = type });
        }

        [Fact]
        public void InfersSchemaFromSampleValidatesItAndPreviewsIt()
        {
            using (var shown = ShowEditor(SchemaEditor.SchemaType.Output))
            using (var boxes = new MessageBoxes())
            {
                SchemaEditor editor = shown.Control;
                editor.XmlSchema = Sample;
                Assert.True(editor.inferSchema.Enabled);

                editor.inferSchema.PerformClick();

                // The inferred schema is shown; an output schema gets the tool's namespace.
                XmlSchema shownSchema = editor.XmlSchemaSet.Schemas().Cast<XmlSchema>().Single();
                // An output schema gets the NSORBISWSTCFG target namespace, while the input test
                // expects no namespace at all.
                Assert.Equal(solvelio.CodeConstants.NSORBISWSTCFG, shownSchema.TargetNamespace);
                Assert.True(editor.ShownSchemaReadSuccessfully);
                Assert.Contains("name=\"Order\"", editor.XmlSchema);

                editor.validateSchema.PerformClick();
                // The validate button reports its result through a message box whose text contains
                // this marker.
                Assert.Contains(boxes.Shown, text => text.Contains("<Schema is valid>"));
                Assert.True(editor.IsSchemaSetValid);

                // Switching to the output XML tab and pumping events lets the editor build its
                // preview tree from the schema.
                editor.schemaEditorTab.SelectedIndex = SchemaEditorController.OUTPUT_XML_INDEX;
                Application.DoEvents();
                TreeNode root = editor.resultSchema.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Order", root.Text);
                // Take(2) compares only Order's first two children, so any nodes after them do not
                // affect the check.
                Assert.Equal(new[] { "Id", "Item" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text).Take(2));
                TreeNode item = root.Nodes.Cast<TreeNode>().First(n => n.Text == "Item");
                Assert.Contains(item.Nodes.Cast<TreeNode>(), n => n.Text == "sku");

                // A sample's non-ASCII names are kept.
                editor.schemaEditorTab.SelectedIndex = SchemaEditorController.SCHEMA_INDEX;
                // The tab is moved back to the schema page before the new sample is pasted; the
                // inferred schema must keep the ß in the element names.
                editor.XmlSchema = "<Kunde><Straße>Hauptstraße</Straße></Kunde>";
                editor.inferSchema.PerformClick();
                Assert.Contains("name=\"Straße\"", editor.XmlSchema);
            }
        }

        /// <summary>A schema file incorporated through the file dialog joins the editor's schemas and is shown.</summary>
        [Fact]
        public void IncorporatedSchemaJoinsTheSchemasAndIsShown()
        {
            // The file's own target namespace, urn:extra, keeps it apart from the inferred schema,
            // which is why the set then holds two schemas.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".xsd");
            System.IO.File.WriteAllText(file, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:extra\">"
                + "<xs:element name=\"Extra\" type=\"xs:string\"/></xs:schema>");
            // locked is set only during the second incorporation and is disposed after it; again
            // enables the handler that locks the file.
            System.IO.FileStream locked = null;
            bool again = false;
            // Mono's file dialog: the file name box is the combo box that can be typed in.
            System.Action<Form> open = f =>
            {
                // The file name box is the combo box whose type is exactly ComboBox and whose
                // style is DropDown; after typing into it, Open is clicked.
                f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                f.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            };
            using (var shown = ShowEditor(SchemaEditor.SchemaType.Output))
            using (var boxes = new MessageBoxes())
            using (var script = new Dialogs.UserScript().On(open, f => f.GetType().Name == "DialogForm").On<Form>(f =>
            {
                // Taken once the dialog has the file, so that reading it fails.
                open(f);
                // Opening the file with FileShare.None keeps any other open of it from succeeding
                // until locked is disposed after the click.
                locked = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
            }, f => again && f.GetType().Name == "DialogForm"))
            {
                SchemaEditor editor = shown.Control;
                editor.XmlSchema = Sample;
                editor.inferSchema.PerformClick();

                editor.incorporateSchema.PerformClick();

                Assert.Null(script.Failure);
                Assert.Empty(boxes.Shown);
                Assert.Equal(2, editor.XmlSchemaSet.Count);
                Assert.Contains("urn:extra", editor.XmlSchema);

                // A file that cannot be read is refused with a message, and the editor goes on.
                again = true;
                editor.incorporateSchema.PerformClick();
                // The lock is released here so the File.Delete at the end can remove the file.
                locked.Dispose();
                Assert.Null(script.Failure);
                Assert.Contains(boxes.Shown, text => text.Contains("<Provided schema is not valid>"));
                // The refused file adds nothing, so the set still holds the inferred schema and
                // the first file's schema.
                Assert.Equal(2, editor.XmlSchemaSet.Count);
            }
            System.IO.File.Delete(file);
        }

        /// <summary>
        /// The sample inferred last decides whether the operation's document is JSON: the output editor
        /// offers no choice of its own.
        /// </summary>
        [Fact]
        public void SampleInferredLastDecidesWhetherTheDocumentIsJson()
        {
            using (var shown = new ShownControl<SchemaEditor>(new SchemaEditor { ControlSchemaType = SchemaEditor.SchemaType.Output, CoreVersion = global::Lanrinex.Lanrinex.CurrentCoreVersion }))
            using (new MessageBoxes())
            {
                SchemaEditor editor = shown.Control;
                // The JSON sample sets IsJson, and the XML sample inferred next clears it again.
                editor.XmlSchema = "{\"Order\":{\"Id\":7}}";
                editor.inferSchema.PerformClick();
                Assert.True(editor.SchemaInfo.IsJson);

                editor.XmlSchema = Sample;
                editor.inferSchema.PerformClick();
                Assert.False(editor.SchemaInfo.IsJson);
            }
        }

        [Fact]
        public void InputSchemaKeepsNoNamespaceAndEditedTextReplacesTheSchema()
        {
            using (var shown = ShowEditor(SchemaEditor.SchemaType.Input))
            using (new MessageBoxes())
            {
                SchemaEditor editor = shown.Control;
                editor.XmlSchema = Sample;
                editor.inferSchema.PerformClick();
                // For an input editor the inferred schema's TargetNamespace is null or empty,
                // unlike the output case.
                Assert.True(string.IsNullOrEmpty(editor.XmlSchemaSet.Schemas().Cast<XmlSchema>().Single().TargetNamespace));

                // Setting the text alone is enough for XmlSchemaSet to reflect the edit, with no
                // infer click in between.
                editor.XmlSchema = editor.XmlSchema.Replace("name=\"Order\"", "name=\"Basket\"");

                XmlSchema edited = editor.XmlSchemaSet.Schemas().Cast<XmlSchema>().Single();
                Assert.Contains(edited.Items.OfType<XmlSchemaElement>(), e => e.Name == "Basket");
                Assert.True(editor.IsSchemaSetValid);
            }
        }

        [Fact]
        public void TextThatIsNoSchemaIsInvalidAndBlocksThePreview()
        {
            using (var shown = ShowEditor(SchemaEditor.SchemaType.Output))
            using (var boxes = new MessageBoxes())
            {
                SchemaEditor editor = shown.Control;
                editor.XmlSchema = Sample;
                editor.inferSchema.PerformClick();
                // The truncated schema text raises the not-valid message as soon as it is set, and
                // clears both the read and valid flags.
                editor.XmlSchema = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element";

                Assert.False(editor.ShownSchemaReadSuccessfully);
                Assert.False(editor.IsSchemaSetValid);
                Assert.Contains(boxes.Shown, text => text.Contains("<Provided schema is not valid>"));

                editor.schemaEditorTab.SelectedIndex = SchemaEditorController.OUTPUT_XML_INDEX;
                Application.DoEvents();
                // The tab switch is undone, so the editor stays on the schema page and asks
                // through a message for validation first.
                Assert.Equal(SchemaEditorController.SCHEMA_INDEX, editor.schemaEditorTab.SelectedIndex);
                Assert.Contains(boxes.Shown, text => text.Contains("<Please validate schema first>"));
            }
        }

        [Fact]
        public void SampleThatIsNeitherXmlNorJsonIsRefused()
        {
            using (var shown = ShowEditor(SchemaEditor.SchemaType.Output))
            using (var boxes = new MessageBoxes())
            {
                SchemaEditor editor = shown.Control;
                XmlSchemaSet before = editor.XmlSchemaSet;
                editor.XmlSchema = "Order: 7, Pen";

                editor.inferSchema.PerformClick();

                // Assert.Same checks that the failed inference leaves the very same set object in
                // place, not a replaced or emptied one.
                Assert.Same(before, editor.XmlSchemaSet);
                Assert.Contains(boxes.Shown, text => text.Contains("<Schema cannot be inferred"));
            }
        }
    }
}
