/*
 * Binds a multiple-message output step to its form. The flags and the document source are stored
 * on the wrapped output data, the output schema lives on the current operation, and the mapping
 * XML is kept in a LargeString owned here. The document source is shown as an operation name and
 * turned back into an operation by searching the design root. InputDataAndMessageOutputs combines
 * the previous operation, its schema set, the design root and the current operation's input data
 * into the source schema for mapping, and Clone rebuilds the object on a cloned project.
 */
using System.Xml.Schema;
using System.Windows.Forms;
using Lanrinex;
using talridor.OperationDesigner;

namespace Tool.MultipleMessageOutputDataForm
{
	public class MultipleMessageOutputDataBindingObject : MultipleMessageData.MultipleMessageDataBindingObject
	{
		private MultipleMessageOutputData _outputData;
        private MultipleOperationDesignRoot _designRoot;
        /// <summary>
        /// Created once and only ever filled through the setter's CopyFrom, so anyone holding this
        /// instance sees later mapping updates.
        /// </summary>
        private LanrinexLargeString _messageMappingXml = new LanrinexLargeString();

		public MultipleMessageOutputDataBindingObject(MultipleMessageOutputData outputData, 
            MultipleOperationDesignRoot designRoot)
		{
			_outputData = outputData;
            _designRoot = designRoot;
		}

        public LargeString OutputSchema
        {
            get
            {
                // Without a current operation a fresh empty LargeString is returned; the setter,
                // by contrast, dereferences CurrentOperation and needs it set.
                if (CurrentOperation != null)
                {
                    return CurrentOperation.OutputSchema;
                }
                return new Lanrinex.LargeString();
            }
            set
            {
                CurrentOperation.OutputSchema.CopyFrom(value);
            }
        }

        public bool NoDataIsOutputFromThisOperation
        {
            get
            {
                return _outputData.NoDataIsOutput;
            }
            set
            {
                _outputData.NoDataIsOutput = value;
            }
        }

        public string DocumentSource
        {
            get
            {
                // No source yields null; otherwise the operation's name, which the combo box binds
                // as its selected item.
                return _outputData.DocumentSource == null ? null : _outputData.DocumentSource.Name;
            }
            set
            {
                // An unknown name leaves DocumentSource null, since the search then returns null.
                _outputData.DocumentSource = GetOperationByName(value);
            }
        }

        public bool OutputDocumentsFromMessage
        {
            get
            {
                return _outputData.OutputDocumentsFromMessage;
            }
            set
            {
                _outputData.OutputDocumentsFromMessage = value;
            }
        }

        public XmlSchemaSet InputDataAndMessageOutputs
        {
            get
            {
                // Built anew on each read, and CurrentOperation must be set because its InputData
                // is passed on.
                return MessageMappingHelper.BuildInputDataAndMessageOutputsSchema(PreviousOperation, 
                    PreviousDtlSchema, DesignRoot, CurrentOperation.InputData);
            }
        }

        public XmlSchemaSet PreviousDtlSchema
        {
            get;
            set;
        }

        public talridor.OperationDesigner.Operation PreviousOperation
        {
            get;
            set;
        }

        public LanrinexLargeString MessageMappingXml
        {
            get
            {
                return _messageMappingXml;
            }
            set
            {
                _messageMappingXml.CopyFrom(value);
            }
        }

        public MultipleOperation CurrentOperation
        {
            get;
            set;
        }

        /// <summary>
        /// Walks the design root's top-level sequence in order and returns the first operation
        /// whose name matches. It looks inside operation designs, change sets and batches, and
        /// inside a batch looks again at operation designs and change sets; deeper nesting and
        /// other item kinds are not searched. For example, with a batch holding change set C that
        /// contains operation X, asking for X goes batch, then C, then X. Null is returned when
        /// nothing matches.
        /// </summary>
        private Lanrinex.Operation GetOperationByName(string name)
        {
            foreach (LanrinexObject lanrinexObject in DesignRoot.Sequence)
            {
                if (lanrinexObject is OperationDesign)
                {
                    OperationDesign opDesign = lanrinexObject as OperationDesign;
                    if (opDesign.Operation.Name != name)
                        continue;
                    return opDesign.Operation;
                }
                else if (lanrinexObject is ChangeSetDesign)
                {
                    ChangeSetDesign csDesign = lanrinexObject as ChangeSetDesign;
                    // The foreach casts each item of a change set's sequence to OperationDesign,
                    // so any other kind of item there throws.
                    foreach (OperationDesign opDesign in csDesign.Sequence)
                    {
                        if (opDesign.Operation.Name == name)
                            return opDesign.Operation;
                    }
                }
                else if (lanrinexObject is BatchDesign)
                {
                    BatchDesign batch = lanrinexObject as BatchDesign;
                    foreach (LanrinexObject batchChild in batch.Sequence)
                    {
                        if (batchChild is OperationDesign)
                        {
                            OperationDesign opDesign = batchChild as OperationDesign;
                            if (opDesign.Operation.Name != name)
                                continue;
                            return opDesign.Operation;
                        }
                        else if (batchChild is ChangeSetDesign)
                        {
                            ChangeSetDesign csDesign = batchChild as ChangeSetDesign;
                            foreach (OperationDesign opDesign in csDesign.Sequence)
                            {
                                if (opDesign.Operation.Name == name)
                                    return opDesign.Operation;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public MultipleOperationDesignRoot DesignRoot
        {
            get
            {
                return _designRoot;
            }
            set
            {
                _designRoot = value;
            }
        }

        public override ValidationResult Validate()
        {
            ValidationResult validationResult = new ValidationResult();
            validationResult.IsValid = true;
            // An error is reported only when the no-data flag is set and the output schema is
            // empty; either condition alone passes.
            if (NoDataIsOutputFromThisOperation && OutputSchema.Empty)
            {
                validationResult.IsValid = false;
                validationResult.ErrorMessages.Add(Language.Text(LanguageConstants.NoOutputDataSelected));
            }
			return validationResult;
		}

		public override object Clone()
		{
            // One cloned project serves both lookups, so the copied output data and design root
            // come from the same clone.
            Lanrinex.Lanrinex clonedProject = BindingObject.CloneLanrinex(_outputData.Project);
			return new MultipleMessageOutputDataBindingObject(GetObjectByObject(clonedProject, _outputData) as MultipleMessageOutputData,
                GetObjectByObject(clonedProject, _designRoot) as MultipleOperationDesignRoot);
		}
	}
}
