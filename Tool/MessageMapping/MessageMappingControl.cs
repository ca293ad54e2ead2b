/*
 * Backs the message-mapping dialog, where a DTL transformation maps the data available before an
 * operation onto that operation's message input. The binding object builds its schema sets from
 * the current and previous operations and the design root. Its MessageMappingXml writes through to
 * both the operation and its design. On load the controller either gives an empty mapping fresh
 * source and destination schemas, or restores the saved transformation and replaces its single
 * source schema when a freshly built one differs. It then removes the documents tab where it does
 * not apply. On OK the dialog has the controller serialize the transformation back into
 * MessageMappingXml.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Dtl.Shared.DataObjects;
using Lanrinex;
using Tool.Helpers;
using Tool.Resources;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using Operation = Lanrinex.Operation;

namespace Tool.MessageMapping
{
    #region BindingObject

    public class MessageMappingBindingObject : BindingObject
    {
        /// <summary>
        /// Rebuilt on every read, so each access returns a new schema set; SetMappings reads it
        /// several times.
        /// </summary>
        public System.Xml.Schema.XmlSchemaSet InputDataAndMessageOutputs
        {
            get { return MessageMappingHelper.BuildInputDataAndMessageOutputsSchema(
                   PreviousOperation, PreviousDtlSchema, DesignRoot, MultipleMessageInputData); }
        }

        public System.Xml.Schema.XmlSchemaSet InputDataAndMessageErrorOutputs
        {
            get
            {
                return MessageMappingHelper.BuildInputDataAndMessageErrorOutputsSchema(
                   PreviousOperation, DesignRoot, MultipleMessageInputData);
            }
        }

        public MultipleMessageInputData MultipleMessageInputData { get; set; }
        public System.Xml.Schema.XmlSchemaSet PreviousDtlSchema { get; set; }

        /// <summary>
        /// Also rebuilt on every read, and it dereferences CurrentOperation, so that property must
        /// be set.
        /// </summary>
        public System.Xml.Schema.XmlSchemaSet MessageInput
        {
            get { return MessageMappingHelper.BuildMessageInput(CurrentOperation.OperationDefinition); }
        }

        public MultipleOperationDesignRoot DesignRoot { get; set; }
        /// <summary>
        /// The getter gives null without a current operation. The setter copies the content into
        /// both the operation's MappingXml and the design's MappingXML, so both must be non-null.
        /// </summary>
        public LanrinexLargeString MessageMappingXml
        {
            get
            {
                if (CurrentOperation == null)
                {
                    return null;
                }
                return CurrentOperation.MappingXml;
            }
            set
            {
                CurrentOperation.MappingXml.CopyFrom(value);
                CurrentOperationDesign.MappingXML.CopyFrom(value);
            }
        }

        public talridor.OperationDesigner.Operation CurrentOperation { get; set; }
        public OperationDesign CurrentOperationDesign { get; set; }

        public talridor.OperationDesigner.Operation PreviousOperation { get; set; }

        public override object Clone()
        {
            // Only DesignRoot carries over; the operations, previous schema and input data stay
            // unset in the copy.
            return new MessageMappingBindingObject {DesignRoot = DesignRoot};
        }
    }

    #endregion

    #region Controller

    public class MessageMappingController : Controller
    {
        private MessageMappingBindingObject _bo;
        private MessageMappingDialog _form;
        /// <summary>
        /// Starts empty and is filled only for an HTTP operation whose response is exposed as a
        /// document. While it is empty, OnCheckChanged refuses the previous-operation choice.
        /// </summary>
        private List<string> _operationsWithDocOutput = new List<string>();

        public MessageMappingController(MessageMappingBindingObject bo) : base(bo)
        {
            _bo = bo;
        }

        public Guid OperationGuid { get; set; }

        internal void OnLoad()
        {
            // Both steps use _form, so they can only run after Process has created the dialog.
            SetMappings();
            EnableTabs();
        }

        // Window Event functions

        public override void OnHelp()
        {
            LaunchHelp(HelpMapping.MessageMappingMappingTab);
        }

        public override bool Process()
        {
            _form = new MessageMappingDialog(this, OperationGuid);

            return Process(_form, _bo);
        }

        public override bool OnOkJob()
        {
            // No checks are made here; the dialog has already written the mapping through
            // SetXmlMapping before it calls OnOk.
            return true;
        }

        internal void OnCheckChanged()
        {
            // This handler is wired only to the previous-operation radio button, and it acts only
            // when that button becomes checked.
            if (_form.useDocumentFromPreviousOperation.Checked)
            {
                if (_operationsWithDocOutput.Count == 0)
                {
                    MessageBox.Show(Language.Text(LanguageConstants.ImportMappingNoOutput),
                        Language.Text(LanguageConstants.MessageMappingDocuments),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    _form.previousOperationsDocuments.Enabled = false;
                    // Checking the other button unchecks this one, which raises CheckedChanged
                    // again with Checked false; that call does nothing.
                    _form.useDocumentFromTaskOrFile.Checked = true;

                    return;
                }
                _form.previousOperationsDocuments.Enabled = true;
            }
        }

        internal void SetXmlMapping()
        {
            // The temporary string is disposed after the setter has copied its content into both
            // targets.
            using (LanrinexLargeString lanrinexLargeString = new LanrinexLargeString())
            {
                DtlHelper.WriteTransformation(_form.dtlControl.GetTransformation(), lanrinexLargeString);
                _bo.MessageMappingXml = lanrinexLargeString;
            }
        }

        private void EnableTabs()
        {
            if (_bo.CurrentOperation == null)
            {
                return;
            }

            Operation operation = _bo.CurrentOperation.OperationDefinition;
            // HTTP operations keep the documents tab only when the response exposes its data as a
            // document, and WSDL operations always lose it. Other operation types keep it.
            if (operation is HttpOperation)
            {
                if ((operation as HttpOperation).Response.MakingDataAvailableMode !=
                    HttpOperation.ResponseSettings.ExposingDataMode.Document)
                {
                    _form.tabControl.TabPages.Remove(_form.documentsTab);
                    return;
                }
                _operationsWithDocOutput = MessageMappingHelper.GetOperationsWithDocumentOutput(_bo.DesignRoot, _bo.CurrentOperation.OperationDefinition);
                _form.previousOperationsDocuments.DataSource = _operationsWithDocOutput;
                // An empty DisplayMember makes the combo box show each string itself.
                _form.previousOperationsDocuments.DisplayMember = string.Empty;
            }
            else if (operation is WsdlOperation)
            {
                _form.tabControl.TabPages.Remove(_form.documentsTab);
            }
        }

        private void SetMappings()
        {
            _form.dtlControl.SetConnectionsManager(DatabaseConnectionManager.DbConnections);
            // CurrentOperation must be set here, because the getter returns null without it.
            if (_bo.MessageMappingXml.Empty)
            {
                System.Xml.Schema.XmlSchemaSet sourceXmlSchemaSet = _bo.InputDataAndMessageOutputs;

                // Schemas are replaced only when a source set exists and the message input holds
                // at least one schema; otherwise the designer's empty sets remain.
                if (sourceXmlSchemaSet != null && _bo.MessageInput.Schemas().Count != 0)
                {
                    _form.dtlControl.SourceSchemaSet = sourceXmlSchemaSet;
                    System.Xml.Schema.XmlSchemaSet dest = _bo.MessageInput;
                    // Overrides the EnableUpaCheck = true that the designer gives the destination
                    // set.
                    dest.CompilationSettings = new System.Xml.Schema.XmlSchemaCompilationSettings() { EnableUpaCheck = false };
                    _form.dtlControl.DestinationSchemaSet = dest;
                }
            }
            else
            {                
                Transformation tr = DtlHelper.ReadTransformation(_bo.MessageMappingXml);
                _form.dtlControl.SetTransformation(tr);

                System.Xml.Schema.XmlSchemaSet stylesheetSourceSchemaSet = _form.dtlControl.SourceSchemaSet;
                // The refresh runs only when the restored source holds exactly one schema; for
                // example, a source with two schemas is left as saved.
                if (stylesheetSourceSchemaSet.Count == 1)
                {
                    foreach (System.Xml.Schema.XmlSchema schema in stylesheetSourceSchemaSet.Schemas())
                    {
                        // Any exception while serializing or comparing is swallowed, which leaves
                        // the restored source schema in place.
                        try
                        {
                            System.Xml.XmlDocument schemaDocument = new System.Xml.XmlDocument();
                            System.Xml.XmlDocument newSchemaDocument = new System.Xml.XmlDocument();

                            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(1024))
                            {
                                // The schema is written to memory and reloaded as an XmlDocument
                                // so that it can be compared as text.
                                schema.Write(ms);
                                ms.Seek(0, System.IO.SeekOrigin.Begin);

                                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(ms))
                                {
                                    string xmlString = streamReader.ReadToEnd();
                                    schemaDocument.LoadXml(xmlString);
                                }
                            }

                            if (_bo.InputDataAndMessageOutputs != null)
                            {
                                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(1024))
                                {
                                    System.Xml.Schema.XmlSchema newSchema = null;
                                    // Keeps whichever schema the enumeration yields last.
                                    foreach (System.Xml.Schema.XmlSchema scheme in _bo.InputDataAndMessageOutputs.Schemas())
                                    {
                                        newSchema = scheme;
                                    }
                                    if (newSchema != null)
                                    {
                                        newSchema.Write(ms);
                                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                                        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(ms))
                                        {
                                            string xmlString = streamReader.ReadToEnd();
                                            newSchemaDocument.LoadXml(xmlString);
                                        }
                                    }
                                }
                            }

                            // Compares the inner XML of the two root elements, so attributes on
                            // the root elements themselves are not compared. If no new schema was
                            // loaded, newSchemaDocument has no root element, the access throws,
                            // and the catch keeps the saved source.
                            if (schemaDocument.DocumentElement.InnerXml.CompareTo(newSchemaDocument.DocumentElement.InnerXml) != 0)
                            {
                                // Reads the property again, so the source becomes yet another
                                // freshly built set.
                                _form.dtlControl.SourceSchemaSet = _bo.InputDataAndMessageOutputs;
                            }
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
        }

        private enum PropertyType
        {
            Input,
            Output
        }

        private void FillProperty(System.Collections.ICollection schemas, PropertyType propertyType)
        {
            if (schemas.Count > 0)
            {
                StringBuilder schemaTextBuilder = new StringBuilder();
                foreach (System.Xml.Schema.XmlSchema schema in schemas)
                {
                    System.IO.StringWriter stringWriter = new System.IO.StringWriter(schemaTextBuilder);
                    schema.Write(stringWriter);
                }
            }
        }
    }

    #endregion
}
