/*
 * Base dialog for multiple message data. It hosts a data tab and a mapping tab and passes check
 * box changes to the controller. On load it runs the caption and load hooks that derived forms
 * override, and applies the saved layout. On OK it saves the layout before calling the controller.
 * Selecting the mapping tab calls ResetMappings, which subclasses use to rebuild the mapping
 * control.
 */
using System;
using System.Windows.Forms;
using talridor;

namespace Tool.MultipleMessageData {
    public partial class MultipleMessageDataForm : BaseForm
    {
        /// <summary>
        /// The as cast yields null when Controller is unset or of another type, as it is after the
        /// parameterless constructor.
        /// </summary>
        private MultipleMessageDataController MultipleMessageDataController { get => Controller as MultipleMessageDataController; }
        private LayoutSettingsManager _layoutSettingsManager;
        public MultipleMessageDataForm(MultipleMessageDataController controller, Guid operationGuid)
        {
            // InitializeComponent configures dtlControl1 but never creates it, so the control must
            // exist before that call. Setting the resolver flag here means the designer settings
            // are applied to a control that is already set up.
            this.dtlControl1 = new Dtl.Config.Ui.Controls.DtlControl();
            // 
            // Make sure DTL Resolver is enabled if alternate resolver is in use
            // 
            Dtl.Config.Interfaces.IDtlDeprecatedResolver t = dtlControl1 as Dtl.Config.Interfaces.IDtlDeprecatedResolver;
            if (t != null) {
               t.Enabled = solvelio.ResolverHelper.IsDTLResolverEnabled();
            }
            InitializeComponent();
            this.Controller = controller;
            // Layout settings are keyed by operationGuid, so each operation restores its own saved
            // layout.
            this._layoutSettingsManager = new LayoutSettingsManager(this, operationGuid);
        }

        public MultipleMessageDataForm()
        {
            this.InitializeComponent();
            // Only this constructor applies the base translations; forms built through the other
            // constructor set their captions in UpdateCaptions during Load.
            this.applyTranslations();
        }

        protected virtual void OnLoad() { }
        protected virtual void UpdateCaptions() { }

        private void applyTranslations() {
            this.dataPage.Text = Language.Text(LanguageConstants.MULTIPLEMESSAGE_DATA_TAB);
            this.documentOutput.Text = Language.Text(LanguageConstants.DOCUMENT_OUTPUT);
            this.documentSourceLabel.Text = Language.Text(LanguageConstants.DOCUMENT_SOURCE);
            this.outputDocumentsCheck.Text = Language.Text(LanguageConstants.OUTPUTDOCFROMMESSAGE);
            this.overrideStandardOutput.Text = Language.Text(LanguageConstants.OVERRIDESTANDARDOUTPUTDATAOUTPUT);
            this.mappingPage.Text = Language.Text(LanguageConstants.MESSAGEMAPPING);
            this.Text = Language.Text(LanguageConstants.OUTPUTDATATEXT);
        }

        /// <summary>
        /// Captions are set first, then the saved layout is applied, and the subclass OnLoad hook
        /// runs last.
        /// </summary>
        private void MultipleMessageDataForm_Load(object sender, EventArgs e) {
            UpdateCaptions();
            _layoutSettingsManager.ApplySavedLayout();
            this.OnLoad();
        }

        private void overrideStandardOutput_CheckedChanged(object sender, EventArgs e) {
            MultipleMessageDataController.OnStandardOutputChecked();
        }
        private void outputDocumentsCheck_CheckedChanged(object sender, EventArgs e) {
            MultipleMessageDataController.OnDocumentOutputChecked();
        }

        protected override void OnOkButton() {
			// The layout is saved before the controller's OnOk runs.
			_layoutSettingsManager.SaveLayoutSettings();
            MultipleMessageDataController.OnOk();
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e) {
            // Index 1 is mappingPage, because the designer adds it to tabControl second.
            if (this.tabControl.SelectedIndex == 1) {
                ResetMappings();
            }
        }

        protected virtual void ResetMappings() { }
    }
}
