using Lanrinex;
using Tool.Helpers;

namespace Tool.NewHTTPOperation
{
    /// <summary>
    /// The first step of adding an HTTP operation: its name and its HTTP method, which decides the
    /// tabs of the operation dialog that follows.
    /// </summary>
    public class NewHTTPOperationBindingObject : BindingObject
    {
        public NewHTTPOperationBindingObject(HttpOperation operation)
        {
            Operation = operation;
        }

        public HttpOperation Operation { get; private set; }

        // The name typed so far: the model refuses a name in use, so it is given to the operation
        // only on OK (NewHTTPOperationController.OnOkJob).
        private string _name;

        public string Name
        {
            get { return _name ?? Operation.Name; }
            set { _name = value; }
        }

        public HttpOperation.HttpOperationType Method
        {
            get { return Operation.Request.Type; }
            set { Operation.Request.Type = value; }
        }

        /// <summary>
        /// The name is required, of letters and digits only.
        /// </summary>
        public override ValidationResult Validate()
        {
            ValidationResult result = base.Validate();
            if (!result.IsValid)
            {
                return result;
            }
            if (string.IsNullOrEmpty(Name))
            {
                return new ValidationResult(Language.Text(LanguageConstants.ErrorMessageInvalidOperationName, Name));
            }
            return ValidationHelper.ValidateOperationOrParameterName(Name, Language.Text(LanguageConstants.ErrorMessageInvalidOperationName, Name));
        }
    }
}
