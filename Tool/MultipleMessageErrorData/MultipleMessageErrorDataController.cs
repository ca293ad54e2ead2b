/*
 * Controller for the multiple message error data dialog. Process snapshots the error schema,
 * builds the form and runs the base dialog. SetMappings fills the mapping control from the binding
 * object: on load, when the schema may have changed, and before OK. SetXmlMapping writes the
 * edited transformation back into MessageMappingXml.
 */
using Dtl.Shared.DataObjects;
using System;
using Tool.Helpers;
using Tool.MultipleMessageData;
using Tool.Resources;
using Lanrinex;

namespace Tool.MultipleMessageErrorData {
    public class MultipleMessageErrorDataController : MultipleMessageDataController {
        MultipleMessageErrorDataBindingObject BindingObject { get => _bo as MultipleMessageErrorDataBindingObject; }

        LargeString _defaultErrorSchema = new LargeString();
        /// <summary>
        /// The setter calls CopyFrom on the held instance, so the field reference never changes.
        /// </summary>
        LargeString DefaultErrorSchema {
            get => _defaultErrorSchema;
            set => _defaultErrorSchema.CopyFrom(value);
        }

        public Guid OperationGuid { get; set; }

        public MultipleMessageErrorDataController(MultipleMessageErrorDataBindingObject bo)
            : base(bo) { }

        public override void OnHelp() {
            // Help is chosen by the name of the selected tab. Any other tab name opens no help.
            string selectedTabName = _form.tabControl.SelectedTab.Name;
            switch (selectedTabName) {
                case "dataPage":
                    LaunchHelp(HelpMapping.MultipleMessageErrorDataErrorDataTab);
                    break;
                case "mappingPage":
                    LaunchHelp(HelpMapping.MultipleMessageErrorDataMessageMappingTab);
                    break;
            }
        }

        public override bool Process() {
            // The snapshot is taken before the form opens, so SetMappings can compare against it
            // and tell whether the error schema has changed.
            DefaultErrorSchema = BindingObject.ErrorSchema;
            _form = new MultipleMessageErrorDataForm(this, OperationGuid);
            return base.Process(_form, _bo);
        }

        internal void SetMappings() {
            _form.dtlControl1.SetConnectionsManager(DatabaseConnectionManager.DbConnections);
            // If a saved mapping exists and the error schema still equals the snapshot, the saved
            // transformation is loaded. The source schema set is replaced only when it differs,
            // and the destination keeps what the transformation set. If either condition fails,
            // the else branch rebuilds both panes from the schemas and does not load the saved
            // transformation.
            if (BindingObject.MessageMappingXml.Empty == false && DefaultErrorSchema == BindingObject.ErrorSchema) {
                Transformation transformation = DtlHelper.ReadTransformation(BindingObject.MessageMappingXml);
                _form.dtlControl1.SetTransformation(transformation);
                var newSourceSchemaSet = MessageMappingHelper.CreateSchemaSet(BindingObject.InputDataAndErrorMessageOutputs, null, BindingObject.DesignRoot);
                if (DataHelper.AreSchemaSetsDifferent(_form.dtlControl1.SourceSchemaSet, newSourceSchemaSet)) {
                    _form.dtlControl1.SourceSchemaSet = newSourceSchemaSet;
                }
            }
            // Otherwise both panes are set only when the source schema exists and the error schema
            // is non-empty; else the designer's empty schema sets stay in place.
            else if (BindingObject.InputDataAndErrorMessageOutputs != null && BindingObject.ErrorSchema.Empty == false) {
                _form.dtlControl1.SourceSchemaSet = MessageMappingHelper.CreateSchemaSet(BindingObject.InputDataAndErrorMessageOutputs,
                    null,
                    BindingObject.DesignRoot);
                _form.dtlControl1.DestinationSchemaSet = MessageMappingHelper.CreateSchemaSet(BindingObject.ErrorSchema,
                    null,
                    BindingObject.DesignRoot);
            }
        }

        internal void OnLoad() {
            // The document output group is hidden again here, in addition to the form constructor,
            // before the mappings are built.
            _form.documentOutput.Visible = false;
            SetMappings();
        }

        void tabControl_SelectedIndexChanged(object sender, EventArgs e) {
            if (_form.tabControl.SelectedIndex == 1) {
                SetMappings();
            }
        }

        internal void SetXmlMapping() {
            // The transformation currently in the mapping control overwrites MessageMappingXml.
            DtlHelper.WriteTransformation(_form.dtlControl1.GetTransformation(), BindingObject.MessageMappingXml);
        }
    }
}
