/*
 * Wraps a MultipleOperation so a form can bind to its name, description, design sequence and
 * message data, reading and writing straight through to the model. Clone copies the whole project
 * and wraps the matching operation in that copy, so edits on a clone leave the original project
 * alone. Validate checks the name, then walks the design sequence, including batches and their
 * change sets, for operations that have no mapping.
 */
using System.Windows.Forms;
using Lanrinex;
using Tool.Data;
using Tool.Helpers;
using Tool.Resources;

namespace Tool.DefineMultipleOperation
{
    public class DefineMultipleOperationBindingObject : BindingObject
    {
        /// <summary>
        /// Held as the base type and cast back to MultipleOperation on each access; Model reads its
        /// Project, which reaches the whole project rather than this operation alone.
        /// </summary>
        LanrinexObject DataModel;

        public DefineMultipleOperationBindingObject(MultipleOperation dataModel)
        {
            DataModel = dataModel;
        }

        public string Name
        {
            get
            {
                return (DataModel as MultipleOperation).Name;
            }
            set
            {
                (DataModel as MultipleOperation).Name = value;
            }
        }

        public string Description
        {
            get
            {
                return (DataModel as MultipleOperation).Description;
            }
            set
            {
                (DataModel as MultipleOperation).Description = value;

            }
        }

        public MultipleOperation MultipleOperation
        {
            get
            {
                return DataModel as MultipleOperation;
            }
        }

        public Lanrinex.Lanrinex Model
        {
            get
            {
                return DataModel.Project;
            }
        }


        public MultipleOperationDesignRoot RootDesign
        {
            get
            {
                return (DataModel as MultipleOperation).DesignRoot;
            }
            // Empties and refills the existing sequence instead of replacing DesignRoot, so the
            // operation keeps its own root object and only the items change.
            set
            {
                (DataModel as MultipleOperation).DesignRoot.Sequence.Clear();
                foreach (var model in value.Sequence)
                {
                    (DataModel as MultipleOperation).DesignRoot.Sequence.Add(model);
                }
            }
        }

        public MultipleMessageInputData InputData
        {
            get
            {
                return (DataModel as MultipleOperation).InputData;
            }
        }


        public MultipleMessageOutputData OutputData
        {
            get
            {
                return (DataModel as MultipleOperation).OutputData;
            }
        }

        public Lanrinex.MultipleMessageErrorData ErrorData
        {
            get
            {
                return (DataModel as MultipleOperation).ErrorData;
            }
        }


        public override object Clone()
        {
            // The project is cloned as a whole so the operation's links to other project objects
            // stay inside one copy; GetObjectByObject then picks out, in that copy, the object
            // matching DataModel.
            Lanrinex.Lanrinex clonedModel = CloneLanrinex(DataModel.Project);
            return new DefineMultipleOperationBindingObject(GetObjectByObject(clonedModel, DataModel) as MultipleOperation);
        }


        public override ValidationResult Validate()
        {
            var result = new ValidationResult();

            // An empty name sets an error but does not return, so the mapping checks still run and
            // can replace this result with their own error.
            if (string.IsNullOrEmpty(this.Name))
            {
                result = new ValidationResult(Language.Text(LanguageConstants.MessageNameCannotNull));
            }
            else
            {
                // A non-empty name goes through the shared operation name rules, and any failure
                // there is returned at once, skipping the mapping checks.
                result = ValidationHelper.ValidateOperationNameValidationResult(DataModel as MultipleOperation);
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // If no operation lacks a mapping, the result from the name step is returned
            // unchanged.
            foreach (var item in RootDesign.Sequence)
            {
                if (item is OperationDesign)
                {
                    var op = item as OperationDesign;

                    if (op.MappingXML.Empty)
                    {
                        result = new ValidationResult(Language.Text(LanguageConstants.TheMapModelDoesNotExist));
                        break;
                    }
                }
                else if (item is BatchDesign)
                {
                    var batch = item as BatchDesign;

                    foreach (var b in batch.Sequence)
                    {

                        if (b is OperationDesign)
                        {
                            var op = b as OperationDesign;

                            if (op.MappingXML.Empty)
                            {
                                result = new ValidationResult(Language.Text(LanguageConstants.TheMapModelDoesNotExist));
                                // This break leaves only the batch's inner loop, so the walk goes
                                // on with the next top-level item.
                                break;
                            }
                        }
                        else if (b is ChangeSetDesign)
                        {
                            var change = b as ChangeSetDesign;

                            // The foreach casts each change-set item to OperationDesign; null
                            // entries are skipped, and the break leaves only this change set.
                            foreach (OperationDesign op in change.Sequence)
                            {
                                if (op != null && op.MappingXML.Empty)
                                {
                                    result = new ValidationResult(Language.Text(LanguageConstants.TheMapModelDoesNotExist));
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
