/*
 * Drives the dialog for defining a multiple-message operation. Process hashes the project's XML
 * dump, builds the form and hands both to the base Controller. OnCancel uses that hash through
 * DialogHelper to decide whether to prompt. OnHelp opens the help topic for the selected tab.
 * Process must run before OnHelp or OnCancel, since both use the form it creates.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Lanrinex;
using Tool.Resources;
using Tool.Helpers;

namespace Tool.DefineMultipleOperation
{
    public class DefineMultipleOperationController : Controller
    {
        DefineMultipleOperationBindingObject _dataModel;
        DefineMultipleOperationForm _form;
        /// <summary>
        /// MD5 of the project's XML dump when the dialog opens; OnCancel passes it to DialogHelper
        /// to tell whether anything has changed since.
        /// </summary>
        private string _orginalLanrinexMd5;

        public DefineMultipleOperationController(DefineMultipleOperationBindingObject dataModel)
            : base(dataModel)
        {
            _dataModel = dataModel;
        }

        private List<Parameter> GetParameters(string operationName)
        {
            List<Parameter> parameters = new List<Parameter>();

            return parameters;
        }

        public override void OnHelp()
        {
            // Chooses the help topic from the selected tab's Name; a tab with any other name opens
            // no help.
            switch (_form.MultiOptab.SelectedTab.Name)
            {
                case "generaltabPage":
                    LaunchHelp(HelpMapping.DefineMultipleMessageOperationGeneralTab);
                    break;
                case "operationstabPage":
                    LaunchHelp(HelpMapping.DefineMultipleMessageOperationOperationsTab);
                    break;
            }
        }

        public override bool Process()
        {
            // Taken here: a new operation joins the project after its controller is made.
            _orginalLanrinexMd5 = DataHelper.Md5Hash(_dataModel.Model.XMLDumpStream);
            _form = new DefineMultipleOperationForm(_dataModel, this);

            return this.Process(_form, _dataModel);
        }
        public override bool OnCancel()
        {
            // Asks only after a change. Keeping the changes validates the model and, on success,
            // completes through the OK path. On failure it shows the errors and returns false.
            return DialogHelper.HandleCancel(_dataModel.Model, _orginalLanrinexMd5, _form, () =>
            {
                var result = _dataModel.Validate();

                if (result.IsValid)
                {
                    _form.CallOnOk();
                    return true;
                }
                else
                {
                    this.ShowErrors(result);
                    return false;
                }
            });
        }
    }
}
