/*
 * Binding object for the multiple message error data dialog. It exposes the error schema and the
 * override flag of the current operation and its error data, and the saved message mapping XML. It
 * also exposes the combined source schema used by the mapping pane. Validate rejects a setup that
 * has no override and no error schema.
 */
using System.Xml.Schema;
using Lanrinex;
using Tool.MultipleMessageData;

namespace Tool.MultipleMessageErrorData {
    public class MultipleMessageErrorDataBindingObject : MultipleMessageDataBindingObject {
        LanrinexLargeString _messageMappingXml = new LanrinexLargeString();

        private Lanrinex.MultipleMessageErrorData _errorData;
        private MultipleOperationDesignRoot _designRoot;

        /// <summary>
        /// The setter copies into the existing instance, so the field reference never changes.
        /// </summary>
        public LanrinexLargeString MessageMappingXml { get => _messageMappingXml; set => _messageMappingXml.CopyFrom(value); }

        public XmlSchemaSet InputDataAndErrorMessageOutputs
        {
            // The schema set is rebuilt on every read. CurrentOperation must be set first, because
            // its InputData is read here.
            get => MessageMappingHelper.BuildInputDataAndMessageErrorOutputsSchema(
                PreviousOperation, DesignRoot, CurrentOperation.InputData);
        }

        public LargeString ErrorSchema {
            // With no current operation, the getter returns a fresh empty LargeString. The setter
            // still needs CurrentOperation to be non-null.
            get => (CurrentOperation != null) ? CurrentOperation.ErrorSchema : new LargeString();
            set => CurrentOperation.ErrorSchema.CopyFrom(value);
        }

        public MultipleOperation CurrentOperation { get; set; }
        public XmlSchemaSet PreviousDtlSchema { get; set; }
        public talridor.OperationDesigner.Operation PreviousOperation { get; set; }

        public bool OverrideStandardOutputData {
            // Both accessors read through _errorData, which comes from the constructor and must
            // not be null.
            get => _errorData.IsStandardErrorDataOutputOverriden;
            set => _errorData.IsStandardErrorDataOutputOverriden = value;
        }

        public MultipleOperationDesignRoot DesignRoot {
            get => _designRoot;
            set => _designRoot = value;
        }

        public MultipleMessageErrorDataBindingObject(Lanrinex.MultipleMessageErrorData errorData,
            MultipleOperationDesignRoot designRoot) {
            _errorData = errorData;
            _designRoot = designRoot;
        }

        public override ValidationResult Validate() {
            ValidationResult result = new ValidationResult {
                IsValid = true
            };
            // Validation fails only when the override is off and the error schema is empty. For
            // example, with the override off and an empty schema, IsValid becomes false and one
            // message is added. If either condition is not met, IsValid stays true.
            if (OverrideStandardOutputData == false && ErrorSchema.Empty) {
                result.IsValid = false;
                result.ErrorMessages.Add(Language.Text(LanguageConstants.ERRORDATASCHEMASHOULDBE));
            }
            return result;
        }
    }
}
