/*
 * Input data dialog for multiple message operations. It shows one tab with a data structure editor
 * bound to InputSchema by the designer code. It sets its captions from language text and passes OK
 * to the controller.
 */
using System.Windows.Forms;
using Lanrinex;
using talridor;

namespace Tool.MultipleMessageInputDataForm {
    public partial class MultipleMessageInputDataForm : BaseForm {
        private MultipleMessageInputDataController InputController {
            get => Controller as MultipleMessageInputDataController;
        }


        public MultipleMessageInputDataForm(MultipleMessageInputDataController controller) {
            // Captions are set after InitializeComponent, replacing the placeholder texts set by
            // the designer.
            this.InitializeComponent();
            this.Controller = controller;
            this.UpdateCaptions();
        }


        private void UpdateCaptions() {
            this.tipControl.TipText = Language.Text(LanguageConstants.TIPINPUTDATABODEF);
            this.inputDataTab.Text = Language.Text(LanguageConstants.INPUTDATATAB);
            this.groupBox.Text = Language.Text(LanguageConstants.INPUTDATAGROUPBOXCAPTION);
            this.useDocumentFromAnotherTask.Text = Language.Text(LanguageConstants.USEDOCFROMANOTHSTEP);
            this.dataStructure.RootNodeName = Language.Text(LanguageConstants.MULTIPLEMESSAGE_INPUTDATA);
            this.Text = Language.Text(LanguageConstants.MULTIPLEMESSAGEINPUTDATAHEADER);
        }
        protected override void OnOkButton() {
            // OK goes straight to the controller. This form has no layout settings to save.
            this.InputController.OnOk();
        }
    }
}
