/*
 * Drives the multiple-message output form and its mapping control. Process snapshots the output
 * schema and creates the form; loading fills the document source list, then SetMappings prepares
 * the mapping control from the input-and-message-outputs schema and the output schema.
 * SetXmlMapping writes the control's transformation back into the binding object's mapping XML;
 * the form calls it on OK after refreshing the mappings if the output schema text has changed.
 */
using System;
using System.Xml.Schema;
using System.Windows.Forms;
using talridor.OperationDesigner;
using Lanrinex;
using Tool.Helpers;
using Dtl.Shared.DataObjects;
using Tool.MultipleMessageData;

namespace Tool.MultipleMessageOutputDataForm
{
	public class MultipleMessageOutputDataController : MultipleMessageData.MultipleMessageDataController
	{
        private MultipleMessageOutputDataBindingObject BindingObject
        {
            get
            {
                return _bo as MultipleMessageOutputDataBindingObject;
            }
        }

        private LargeString _defaultOutputSchema = new LargeString();

        /// <summary>
        /// The setter copies into the field's own instance, so the snapshot taken in Process is not
        /// the operation's schema object itself.
        /// </summary>
        private LargeString DefaultOutputSchema
        {
            get
            {
                return _defaultOutputSchema;
            }
            set
            {
                _defaultOutputSchema.CopyFrom(value);
            }
        }

        public Guid OperationGuid
        {
            get;
            set;
        }

        public MultipleMessageOutputDataController(MultipleMessageOutputDataBindingObject bo) : base(bo)
        {
            _bo = bo;
        }

        internal void OnLoad()
        {
            _form.documentSourceCombo.DataSource = MessageMappingHelper.GetOperationsWithDocumentOutput
                (BindingObject.DesignRoot);

            SetMappings();
        }

        internal void SetMappings()
        {
            _form.dtlControl1.SetConnectionsManager(DatabaseConnectionManager.DbConnections);

            XmlSchemaSet inputSet = BindingObject.InputDataAndMessageOutputs;

            // A saved mapping is reloaded only while it exists and the output schema still
            // compares equal to the snapshot from Process; otherwise the mapping is rebuilt from
            // schemas alone.
            if (!BindingObject.MessageMappingXml.Empty && DefaultOutputSchema == BindingObject.OutputSchema)
            {
                Transformation transformation = DtlHelper.ReadTransformation(BindingObject.MessageMappingXml);
                _form.dtlControl1.SetTransformation(transformation);

                XmlSchemaSet outputSet = inputSet;
                // After loading, the source schema is swapped for the current one only when the
                // two differ, otherwise the loaded source stays in place.
                if (DataHelper.AreSchemaSetsDifferent(_form.dtlControl1.SourceSchemaSet, outputSet))
                {
                    _form.dtlControl1.SourceSchemaSet = outputSet;
                }
            }
            else if (inputSet != null && !BindingObject.OutputSchema.Empty)
            {
                // Reached when there is no saved mapping or the output schema has changed; with no
                // input set or an empty output schema, the control is left untouched.
                _form.dtlControl1.SourceSchemaSet = inputSet;
                _form.dtlControl1.DestinationSchemaSet = MessageMappingHelper.CreateSchemaSet
                    (BindingObject.OutputSchema, null, BindingObject.DesignRoot);
            }
        }

        internal void SetXmlMapping()
        {
            DtlHelper.WriteTransformation(_form.dtlControl1.GetTransformation(), BindingObject.MessageMappingXml);
        }

        public override void OnHelp()
        {
            string tabName = _form.tabControl.SelectedTab.Name;

            if (tabName == "dataPage")
            {
                LaunchHelp(Tool.Resources.HelpMapping.MultipleMessageOutputDataOutputDataTab);
            }
            else if (tabName == "mappingPage")
            {
                LaunchHelp(Tool.Resources.HelpMapping.MultipleMessageOutputDataMessageMappingTab);
            }
        }

        public override void OnStandardOutputChecked()
        {
            // Editing the output data structure is disabled while the override box is checked.
            _form.dataStructure.Enabled = !_form.overrideStandardOutput.Checked;
        }

        public override bool Process()
        {
            // Must run before the form is built, since the form's load calls SetMappings, which
            // compares against this snapshot.
            DefaultOutputSchema = BindingObject.OutputSchema; 
            _form = new MultipleMessageOutputDataForm(this, OperationGuid);
            return Process(_form, _bo);
        }
	}
}
