/*
 * Error data version of the multiple message data dialog. It binds the override check box and the
 * data structure editor to the error binding object and sets error-specific captions. It remembers
 * the schema text at load, so the mapping control is rebuilt only after that schema changes. On OK
 * it refreshes the mappings and writes them back before the base OK path runs.
 */
using System.Windows.Forms;
using Tool.MultipleMessageData;

namespace Tool.MultipleMessageErrorData {

    public partial class MultipleMessageErrorDataForm : MultipleMessageDataForm {

        MultipleMessageErrorDataController DataController {
            get => Controller as MultipleMessageErrorDataController;
        }

        /// <summary>
        /// Holds the schema text captured at the end of OnLoad. ResetMappings compares the current
        /// schema against it.
        /// </summary>
        private string _previousSchema = string.Empty;
        
        public MultipleMessageErrorDataForm(
            MultipleMessageErrorDataController controller,
            System.Guid operationGuid) : base(controller, operationGuid) {
            
            // This partial's InitializeComponent only sets the title, scaling and container; the
            // base constructor has already built the controls.
            InitializeComponent();

            this.documentOutput.Visible = false;

            this.SetBindings();
        }

        private void SetBindings() {
            // Both bindings use formatting enabled. The data structure editor edits ErrorSchema
            // through its XmlSchemaLargeString property.
            this.overrideStandardOutput.DataBindings.Add(new Binding("Checked", this.BindingObject, "OverrideStandardOutputData", true));
            this.dataStructure.DataBindings.Add(new Binding("XmlSchemaLargeString", this.BindingObject, "ErrorSchema", true));
        }

        protected override void OnLoad() {
            // The controller builds the mappings before the schema is captured, so the initial
            // build does not count as a change.
            DataController.OnLoad();
            base.OnLoad();
            _previousSchema = dataStructure.XmlSchema;
        }

        protected override void OnOkButton() {
            ResetMappings();
            DataController.SetXmlMapping();
            base.OnOkButton();
        }

        protected override void UpdateCaptions() {
            dataPage.Text = Language.Text(LanguageConstants.ERRORDATAPAGE);
            tipControl.TipText = Language.Text(LanguageConstants.ERRORDATATIP);
            overrideStandardOutput.Text = Language.Text(LanguageConstants.ENABLEOVERIDE);
            groupBox.Text = Language.Text(LanguageConstants.MULTIPLEMESSAGEERRORDATASTRUCTURE);
            Text = Language.Text(LanguageConstants.ERRORDATASTRUCTURE);
            dtlControl1.SourcePaneTitle = Language.Text(LanguageConstants.MESSAGEMAPPINGSOURCE);
            dtlControl1.DestinationPaneTitle = Language.Text(LanguageConstants.MULTIPLEMESSAGEERRORDATASTRUCTURE);
            dataStructure.RootNodeName = Language.Text(LanguageConstants.MULTIPLEMESSAGE_ERRORDATA);
            mappingPage.Text = Language.Text(LanguageConstants.MESSAGEMAPPING);
        }

        protected override void ResetMappings() {
            // _previousSchema is not updated after load. Once the schema differs, for example
            // after a field is added, every later mapping tab visit and the OK button run
            // SetMappings again.
            if (dataStructure.XmlSchema != _previousSchema) {
                DataController.SetMappings();
            }
        }
    }
}
