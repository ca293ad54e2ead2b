using Lanrinex;

namespace Tool.VBFunction
{
    /// <summary>
    /// The VBScript helper function edited by the VB function dialog.
    /// </summary>
    public class VBFunctionBindingObject : BindingObject
    {
        public VBFunctionBindingObject(Function function)
        {
            Function = function;
        }

        public Function Function { get; private set; }

        /// <summary>
        /// A copy in a copy of the project, so that the edit can be thrown away.
        /// </summary>
        public override object Clone()
        {
            return new VBFunctionBindingObject((Function)GetObjectByObject(CloneLanrinex(Function.Project), Function));
        }
    }
}
