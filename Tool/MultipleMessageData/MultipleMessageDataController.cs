/*
 * Base controller for the multiple message data dialogs. It keeps the binding object and hands it,
 * with the form, to the base Process. It also enables or disables form controls when the check
 * boxes change. _form is set only by a derived controller, as the error data controller does in
 * Process before it calls base.Process.
 */
using talridor;
using Tool.Resources;

namespace Tool.MultipleMessageData {
    public class MultipleMessageDataController : Controller {

        protected MultipleMessageDataBindingObject _bo;
        protected MultipleMessageDataForm _form;

        public MultipleMessageDataController(MultipleMessageDataBindingObject bo)
            : base(bo) {
            _bo = bo;
        }

        public override bool Process() {
            return base.Process(_form, _bo);
        }

        public virtual void OnStandardOutputChecked() {
            _form.dataStructure.Enabled = _form.overrideStandardOutput.Checked;
        }

        public virtual void OnDocumentOutputChecked() {
            _form.documentSourceCombo.Enabled = _form.outputDocumentsCheck.Checked;
        }
    }
}
