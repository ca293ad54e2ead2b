using System.Windows.Forms;

namespace Tool.NewHTTPOperation
{
    /// <summary>
    /// Asks for a new HTTP operation's name and method.
    /// </summary>
    public class NewHTTPOperationController : Controller
    {
        private NewHTTPOperationBindingObject _bo;
        private NewHTTPOperationForm _form;

        public NewHTTPOperationController(NewHTTPOperationBindingObject bo)
            : base(bo)
        {
            _bo = bo;
        }

        public override bool Process()
        {
            _form = new NewHTTPOperationForm(this);
            return Process(_form, _bo);
        }

        /// <summary>
        /// A name in use is refused with its message, as the HTTP configuration's controller does.
        /// </summary>
        public override bool OnOkJob()
        {
            try
            {
                _bo.Operation.Name = _bo.Name;
            }
            catch (Lanrinex.Exceptions.OperationNameInUse ex)
            {
                MessageBox.Show(ex.Message, Language.Text(LanguageConstants.NameInUseErrorTitle), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return base.OnOkJob();
        }
    }
}
