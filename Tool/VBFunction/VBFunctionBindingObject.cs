using Lanrinex;
using Tool.Helpers;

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
        /// The function's name is required, and is a name of letters and digits, as the script
        /// calls it.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrEmpty(Function.Name))
            {
                return new ValidationResult(Language.Text(LanguageConstants.NAME_CANNOT_BE_EMPTY));
            }
            return ValidationHelper.ValidateOperationOrParameterName(Function.Name, Language.Text(LanguageConstants.THE_NAME_OF_PARAMETER_OR_CONSTANT_NAME_IS_INVALID, Function.Name));
        }

        /// <summary>
        /// A copy in a copy of the project, so that the edit can be thrown away.
        /// </summary>
        public override object Clone()
        {
            return new VBFunctionBindingObject((Function)GetObjectByObject(CloneLanrinex(Function.Project), Function));
        }
    }
}
