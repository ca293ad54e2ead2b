using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace talridor.SchemaEditor
{
    /// <summary>
    /// The schema editor: the schema of an operation's input, output or error document as text,
    /// with buttons to browse to a schema or sample, infer a schema from a sample, incorporate
    /// further schemas, send a test message and validate; the second tab previews the XML the
    /// schema describes. XmlSchemaSet holds the schemas; the text shows one of them (ShownSchema),
    /// and edits to the text replace that schema in the set.
    /// </summary>
    public class SchemaEditor : UserControl
    {
        /// <summary>
        /// Which document of the operation the editor describes.
        /// </summary>
        public enum SchemaType
        {
            Input,
            Output,
            Error
        }

        /// <summary>
        /// Sends a test message and returns the response content.
        /// </summary>
        public delegate string DoTestCallType();

        private readonly SchemaEditorController _controller;
        private XmlSchemaSet _xmlSchemaSet = new XmlSchemaSet();
        private XmlSchema _shownSchema;
        private OperationSchemaInfo _schemaInfo = new OperationSchemaInfo();
        private bool _writingText;

        internal TabControl schemaEditorTab;
        internal TabPage schemaTab;
        internal TabPage outputxmlTab;
        internal TipControl.TipControl mainTip;
        internal TipControl.TipControl inferTip;
        internal TipControl.TipControl incorporateTip;
        internal Button browseFile;
        internal Button sendTestMessage;
        internal Button inferSchema;
        internal Button incorporateSchema;
        internal Button validateSchema;
        internal TextBox schemaText;
        internal GroupBox contentTypeGroupBox;
        internal RadioButton xmlContentType;
        internal RadioButton jsonContentType;
        internal Label outputXmlDescription;
        internal TreeView resultSchema;
        internal OpenFileDialog openFileDialog;

        public SchemaEditor()
        {
            InitializeComponent();
            _controller = new SchemaEditorController(this);
        }

        private void InitializeComponent()
        {
            schemaEditorTab = new TabControl();
            schemaTab = new TabPage();
            outputxmlTab = new TabPage();
            mainTip = new TipControl.TipControl();
            inferTip = new TipControl.TipControl();
            incorporateTip = new TipControl.TipControl();
            browseFile = new Button();
            sendTestMessage = new Button();
            inferSchema = new Button();
            incorporateSchema = new Button();
            validateSchema = new Button();
            schemaText = new TextBox();
            contentTypeGroupBox = new GroupBox();
            xmlContentType = new RadioButton();
            jsonContentType = new RadioButton();
            outputXmlDescription = new Label();
            resultSchema = new TreeView();
            openFileDialog = new OpenFileDialog();
            SuspendLayout();

            mainTip.Dock = DockStyle.Top;
            mainTip.Height = 60;

            FlowLayoutPanel topButtons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, WrapContents = false };
            browseFile.AutoSize = true;
            sendTestMessage.AutoSize = true;
            topButtons.Controls.Add(browseFile);
            topButtons.Controls.Add(sendTestMessage);

            contentTypeGroupBox.Dock = DockStyle.Top;
            contentTypeGroupBox.Height = 44;
            xmlContentType.Text = "XML";
            xmlContentType.Location = new Point(10, 18);
            xmlContentType.AutoSize = true;
            xmlContentType.Checked = true;
            jsonContentType.Text = "JSON";
            jsonContentType.Location = new Point(90, 18);
            jsonContentType.AutoSize = true;
            jsonContentType.CheckedChanged += jsonContentType_CheckedChanged;
            contentTypeGroupBox.Controls.Add(xmlContentType);
            contentTypeGroupBox.Controls.Add(jsonContentType);

            schemaText.Multiline = true;
            schemaText.ScrollBars = ScrollBars.Both;
            schemaText.WordWrap = false;
            schemaText.AcceptsReturn = true;
            schemaText.AcceptsTab = true;
            schemaText.Dock = DockStyle.Fill;
            schemaText.Font = new Font(FontFamily.GenericMonospace, 8.25f);
            schemaText.TextChanged += schemaText_TextChanged;
            schemaText.KeyPress += schemaText_KeyPress;
            schemaText.KeyDown += schemaText_KeyDown;

            TableLayoutPanel bottom = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 80, ColumnCount = 3, RowCount = 2 };
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            bottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            inferSchema.AutoSize = true;
            incorporateSchema.AutoSize = true;
            validateSchema.AutoSize = true;
            inferSchema.Enabled = false;
            inferTip.Dock = DockStyle.Fill;
            incorporateTip.Dock = DockStyle.Fill;
            bottom.Controls.Add(inferSchema, 0, 0);
            bottom.Controls.Add(inferTip, 1, 0);
            bottom.Controls.Add(validateSchema, 2, 0);
            bottom.Controls.Add(incorporateSchema, 0, 1);
            bottom.Controls.Add(incorporateTip, 1, 1);

            browseFile.Click += browseFile_Click;
            sendTestMessage.Click += sendTestMessage_Click;
            inferSchema.Click += inferSchema_Click;
            incorporateSchema.Click += incorporateSchema_Click;
            validateSchema.Click += validateSchema_Click;

            schemaTab.Controls.Add(schemaText);
            schemaTab.Controls.Add(bottom);
            schemaTab.Controls.Add(contentTypeGroupBox);
            schemaTab.Controls.Add(topButtons);
            schemaTab.Controls.Add(mainTip);

            outputXmlDescription.Dock = DockStyle.Top;
            outputXmlDescription.Height = 32;
            resultSchema.Dock = DockStyle.Fill;
            outputxmlTab.Controls.Add(resultSchema);
            outputxmlTab.Controls.Add(outputXmlDescription);

            schemaEditorTab.TabPages.Add(schemaTab);
            schemaEditorTab.TabPages.Add(outputxmlTab);
            schemaEditorTab.Dock = DockStyle.Fill;
            schemaEditorTab.SelectedIndexChanged += schemaEditorTab_SelectedIndexChanged;

            Controls.Add(schemaEditorTab);
            Name = "SchemaEditor";
            Size = new Size(660, 400);
            Load += SchemaEditor_Load;
            ResumeLayout(false);
        }

        public SchemaType ControlSchemaType { get; set; }

        /// <summary>
        /// The version of the web-service core used to read JSON samples.
        /// </summary>
        public string CoreVersion { get; set; }

        /// <summary>
        /// The operation whose document the editor describes.
        /// </summary>
        public HttpOperation Operation
        {
            get { return _controller.HttpOperation; }
            set { _controller.HttpOperation = value; }
        }

        /// <summary>
        /// Replaces the default main tip when set.
        /// </summary>
        public string TipText { get; set; }

        public DoTestCallType TestCallCallback { get; set; }

        public bool ContentTypeVisible
        {
            get { return contentTypeGroupBox.Visible; }
            set { contentTypeGroupBox.Visible = value; }
        }

        /// <summary>
        /// Whether the document is JSON, and then whether it is a plain array.
        /// </summary>
        public OperationSchemaInfo SchemaInfo
        {
            get { return _schemaInfo; }
            set
            {
                _schemaInfo = value ?? new OperationSchemaInfo();
                jsonContentType.Checked = _schemaInfo.IsJson;
                xmlContentType.Checked = !_schemaInfo.IsJson;
            }
        }

        /// <summary>
        /// The text in the editor: a schema, or a sample to infer one from.
        /// </summary>
        public string XmlSchema
        {
            get { return schemaText.Text; }
            set { schemaText.Text = value ?? string.Empty; }
        }

        /// <summary>
        /// The schemas of the document. Setting it shows its first schema in the editor.
        /// </summary>
        public XmlSchemaSet XmlSchemaSet
        {
            get { return _xmlSchemaSet; }
            set
            {
                _xmlSchemaSet = value;
                if (value != null)
                {
                    foreach (XmlSchema schema in value.Schemas())
                    {
                        ShownSchema = schema;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The schema written in the editor.
        /// </summary>
        public XmlSchema ShownSchema
        {
            get { return _shownSchema; }
            set
            {
                _shownSchema = value;
                ShownSchemaReadSuccessfully = value != null;
                StringBuilder text = new StringBuilder();
                if (value != null)
                {
                    using (StringWriter writer = new StringWriter(text))
                    {
                        value.Write(writer);
                    }
                }
                _writingText = true;
                try
                {
                    XmlSchema = text.ToString();
                }
                finally
                {
                    _writingText = false;
                }
            }
        }

        /// <summary>
        /// False while the text in the editor does not read as a schema.
        /// </summary>
        public bool ShownSchemaReadSuccessfully { get; private set; }

        /// <summary>
        /// Validates the schemas without telling the user that they are valid.
        /// </summary>
        public bool IsSchemaSetValid
        {
            get { return _controller.OnValidateSchemaClick(true); }
        }

        public void HideSendTestMessage()
        {
            sendTestMessage.Visible = false;
        }

        public void SelectAllXmlSchemaText()
        {
            schemaText.SelectAll();
        }

        /// <summary>
        /// Reads the edited text as a schema and puts it in the set in place of the schema shown
        /// before.
        /// </summary>
        private void ReadShownSchema()
        {
            XmlSchema schema;
            try
            {
                using (StringReader reader = new StringReader(schemaText.Text))
                {
                    schema = System.Xml.Schema.XmlSchema.Read(reader, null);
                }
            }
            catch (Exception)
            {
                ShownSchemaReadSuccessfully = false;
                return;
            }

            if (_xmlSchemaSet == null)
            {
                _xmlSchemaSet = new XmlSchemaSet();
            }
            if (_shownSchema != null && _xmlSchemaSet.Contains(_shownSchema))
            {
                _xmlSchemaSet.Remove(_shownSchema);
            }
            _xmlSchemaSet.Add(schema);
            _shownSchema = schema;
            ShownSchemaReadSuccessfully = true;
        }

        private void SchemaEditor_Load(object sender, EventArgs e)
        {
            _controller.OnLoad();
        }

        private void schemaText_TextChanged(object sender, EventArgs e)
        {
            if (!_writingText)
            {
                ReadShownSchema();
            }
            _controller.OnTextChanged();
        }

        private void schemaText_KeyPress(object sender, KeyPressEventArgs e)
        {
            _controller.OnKeyPress(e);
        }

        private void schemaText_KeyDown(object sender, KeyEventArgs e)
        {
            _controller.OnKeyDown(e);
        }

        private void schemaEditorTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            _controller.OnTabIndexChanged();
        }

        private void browseFile_Click(object sender, EventArgs e)
        {
            _controller.OnBrowseSchemaFileClick();
        }

        /// <summary>
        /// The response to the test message goes into the editor, ready for inference.
        /// </summary>
        private void sendTestMessage_Click(object sender, EventArgs e)
        {
            if (TestCallCallback != null)
            {
                XmlSchema = TestCallCallback();
            }
        }

        private void inferSchema_Click(object sender, EventArgs e)
        {
            _controller.OnInferSchemaClick();
        }

        private void incorporateSchema_Click(object sender, EventArgs e)
        {
            _controller.OnIncorporateSchemaClick();
        }

        private void validateSchema_Click(object sender, EventArgs e)
        {
            _controller.OnValidateSchemaClick(false);
        }

        private void jsonContentType_CheckedChanged(object sender, EventArgs e)
        {
            _schemaInfo.IsJson = jsonContentType.Checked;
        }
    }
}
