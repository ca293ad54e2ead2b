// Stand-in for the host maker's DTL mapping library, shared part (Dtl.Shared.*): the transformation
// document (source schemas, destination schemas, script text) with its XML form, the input
// descriptor and the logger. The XML form is this stand-in's own.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Dtl.Shared.DataObjects.Elements;

namespace Dtl.Shared.DataObjects
{
    /// <summary>An input of a transformation, asked for by id when the engine needs its data.</summary>
    public class Input
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// A mapping from the schemas of one source to the schemas of one destination, with the script
    /// text of its functions.
    /// </summary>
    public class Transformation
    {
        public const string DtlNamespace = "http://allador-software.com/Schemas/DTL";

        public Transformation()
        {
            SourceElement = new ConfigurableSchemasElement();
            DestinationElement = new ConfigurableSchemasElement();
            Inputs = new List<Input> { new Input { Id = 1 } };
            VBScript = string.Empty;
        }

        public ConfigurableSchemasElement SourceElement { get; private set; }
        public ConfigurableSchemasElement DestinationElement { get; private set; }
        public List<Input> Inputs { get; private set; }
        public string VBScript { get; set; }

        public static Transformation CreateDefault()
        {
            return new Transformation();
        }

        public static Transformation FromXml(TextReader reader)
        {
            var doc = new XmlDocument();
            doc.Load(reader);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("dtl", DtlNamespace);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.LocalName != "Transformation" || root.NamespaceURI != DtlNamespace)
            {
                throw new XmlException("The text is not a DTL transformation.");
            }
            var transformation = new Transformation();
            readSchemas(root.SelectSingleNode("dtl:Source", ns), transformation.SourceElement.SchemaSet);
            readSchemas(root.SelectSingleNode("dtl:Destination", ns), transformation.DestinationElement.SchemaSet);
            XmlNodeList inputs = root.SelectNodes("dtl:Input", ns);
            if (inputs.Count > 0)
            {
                transformation.Inputs.Clear();
                foreach (XmlElement input in inputs)
                {
                    transformation.Inputs.Add(new Input { Id = XmlConvert.ToInt32(input.GetAttribute("id")) });
                }
            }
            XmlNode script = root.SelectSingleNode("dtl:VBScript", ns);
            transformation.VBScript = script == null ? string.Empty : script.InnerText;
            return transformation;
        }

        public void ToXml(TextWriter writer)
        {
            using (XmlWriter xw = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true, CloseOutput = false }))
            {
                xw.WriteStartElement("dtl", "Transformation", DtlNamespace);
                foreach (Input input in Inputs)
                {
                    xw.WriteStartElement("Input", DtlNamespace);
                    xw.WriteAttributeString("id", XmlConvert.ToString(input.Id));
                    xw.WriteEndElement();
                }
                writeSchemas(xw, "Source", SourceElement.SchemaSet);
                writeSchemas(xw, "Destination", DestinationElement.SchemaSet);
                xw.WriteElementString("VBScript", DtlNamespace, VBScript ?? string.Empty);
                xw.WriteEndElement();
            }
        }

        private static void readSchemas(XmlNode parent, XmlSchemaSet set)
        {
            if (parent == null)
            {
                return;
            }
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    set.Add(XmlSchema.Read(new XmlNodeReader(child), null));
                }
            }
        }

        private static void writeSchemas(XmlWriter xw, string name, XmlSchemaSet set)
        {
            xw.WriteStartElement(name, DtlNamespace);
            if (set != null)
            {
                foreach (XmlSchema schema in set.Schemas())
                {
                    var doc = new XmlDocument();
                    using (var sw = new StringWriter())
                    {
                        schema.Write(sw);
                        doc.LoadXml(sw.ToString());
                    }
                    doc.DocumentElement.WriteTo(xw);
                }
            }
            xw.WriteEndElement();
        }
    }
}

namespace Dtl.Shared.DataObjects.Elements
{
    /// <summary>One side of a transformation: the schemas of its data.</summary>
    public class ConfigurableSchemasElement
    {
        private XmlSchemaSet _schemaSet = new XmlSchemaSet();

        public XmlSchemaSet SchemaSet
        {
            get { return _schemaSet; }
            set { _schemaSet = value ?? new XmlSchemaSet(); }
        }

        public ICollection Schemas
        {
            get { return _schemaSet.Schemas(); }
        }
    }
}

namespace Dtl.Shared.Logging
{
    public static class DtlLogger
    {
        public static void Error(string message)
        {
            System.Diagnostics.Trace.WriteLine("DTL error: " + message);
        }
    }
}

namespace Dtl.Shared.Helpers
{
    /// <summary>The DTL library's progress window: a small window with a title, a caption and a message line.</summary>
    public static class ProgressFormHelper
    {
        private static System.Windows.Forms.Form _form;
        private static System.Windows.Forms.Label _message;

        public static void CreateProgressForm(string title, string caption, string message, bool topMost, System.Windows.Forms.IWin32Window owner)
        {
            CloseProgressForm();
            _form = new System.Windows.Forms.Form { Text = title, TopMost = topMost, Width = 360, Height = 120, ShowInTaskbar = false };
            _message = new System.Windows.Forms.Label { Dock = System.Windows.Forms.DockStyle.Fill, Text = caption + System.Environment.NewLine + message };
            _form.Controls.Add(_message);
            _form.Show(owner);
        }

        public static void UpdateProgress(string message)
        {
            if (_message != null)
            {
                _message.Text = message;
                _message.Refresh();
            }
        }

        public static void HideProgressForm()
        {
            if (_form != null)
            {
                _form.Hide();
            }
        }

        public static void CloseProgressForm()
        {
            if (_form != null)
            {
                _form.Close();
                _form = null;
                _message = null;
            }
        }
    }
}
