/*
 * Opens the multiple-message input form for a binding object and maps the form's selected tab to a
 * help topic.
 */
using System.Windows.Forms;
using talridor.OperationDesigner;

namespace Tool.MultipleMessageInputDataForm
{
	public class MultipleMessageInputDataController : Controller
	{
		private MultipleMessageInputDataBindingObject _bo;
		private MultipleMessageInputDataForm _form;
		
		public MultipleMessageInputDataController(MultipleMessageInputDataBindingObject bo) : base(bo)
		{
			_bo = bo;
		}

        public override void OnHelp()
        {
            // _form is assigned only in Process, so help depends on the form having been created;
            // tabs other than inputDataTab launch no help.
            string tabName = _form.tabControl.SelectedTab.Name;

            if (tabName == "inputDataTab")
            {
                LaunchHelp(Tool.Resources.HelpMapping.MultipleMessageInputData);
            }
        }

        public override bool Process()
        {
            _form = new MultipleMessageInputDataForm(this);
			return Process(_form, _bo);
        }
	}
}
