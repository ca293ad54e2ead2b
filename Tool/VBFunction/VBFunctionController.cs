using System.Collections.Generic;
using Lanrinex;

namespace Tool.VBFunction
{
    /// <summary>
    /// The VB function dialog: OK takes the function's name and body from the script editor, then
    /// validates them.
    /// </summary>
    public class VBFunctionController : Controller
    {
        private VBFunctionBindingObject _bo;
        private VBFunctionForm _form;

        public VBFunctionController(VBFunctionBindingObject bo)
            : base(bo)
        {
            _bo = bo;
            FunctionsList = new List<Function>();
        }

        /// <summary>
        /// The service's functions, which the dialog offers to the script.
        /// </summary>
        public List<Function> FunctionsList { get; private set; }

        public override bool Process()
        {
            _form = new VBFunctionForm(this, _bo);
            return Process(_form, _bo);
        }

        public override void OnOk()
        {
            _bo.Function.Name = _form.vbScriptEditor.InternalFunctionName;
            _bo.Function.Body = _form.vbScriptEditor.VbScript;
            base.OnOk();
        }
    }
}
