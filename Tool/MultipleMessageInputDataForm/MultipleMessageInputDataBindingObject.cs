/*
 * Exposes a multiple-message input step to a form through data binding: the input schema is read
 * from and written into the current operation, while the document flag lives on the wrapped input
 * data. Validate rejects an empty input schema, and Clone finds the same input data inside a
 * cloned project.
 */
using talridor.OperationDesigner;
using Lanrinex;

namespace Tool.MultipleMessageInputDataForm
{
	public class MultipleMessageInputDataBindingObject : BindingObject
	{
		private MultipleMessageInputData _inputData;

		public string MessageMappingXml
		{
			get;
			set;
		}

		public MultipleOperation CurrentOperation
		{
			get;
			set;
		}

        public LargeString InputSchema
		{
			get
			{
                // With no current operation the getter hands out a new empty LargeString, so
                // bindings still read a value and Validate reports it as empty.
                if (CurrentOperation == null)
                    return new LargeString();

                return CurrentOperation.InputSchema;
            }
			set
			{
				// Copies into the operation's existing schema instead of replacing it, so
				// CurrentOperation must be set before this is assigned.
				CurrentOperation.InputSchema.CopyFrom(value);
            }
        }

        public bool UseDocumentFromAnotherTask
        {
            get
            {
                return _inputData.UseDocumentFromAnotherTaskAsInput;
            }
            set
            {
                _inputData.UseDocumentFromAnotherTaskAsInput = value;
            }
        }

        public MultipleMessageInputDataBindingObject(MultipleMessageInputData inputData)
		{
			_inputData = inputData;
        }

        public override object Clone()
        {
            // Only the input data is carried over, found inside the cloned project;
            // CurrentOperation and MessageMappingXml start unset on the copy.
            MultipleMessageInputData clonedInputData = GetObjectByObject(BindingObject.CloneLanrinex(_inputData.Project), 
                _inputData) as MultipleMessageInputData;
            MultipleMessageInputDataBindingObject clonedObject = 
                new MultipleMessageInputDataBindingObject(clonedInputData);
            return clonedObject;
        }

        public override ValidationResult Validate()
        {
            ValidationResult validationResult = new ValidationResult();
            validationResult.IsValid = true;
            if (InputSchema.Empty)
            {
                validationResult.IsValid = false;
                validationResult.ErrorMessages.Add(Language.Text(LanguageConstants.NoInputDataSelected));
            }
            return validationResult;
        }

    }
}
