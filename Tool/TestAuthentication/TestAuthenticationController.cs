/*
 * Connects the test-authentication form to its binding object. Process creates the form, and only
 * then can OnLoad and OnTest run, since both dereference _form. OnTest runs the selected operation
 * once and shows its response text in the form's result box.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Lanrinex;
using Tool.Helpers;
using Tool.Resources;
using Tool.Windows;

namespace Tool.TestAuthentication
{
    public class TestAuthenticationController : Controller
    {
        private TestAuthenticationForm _form;
        private TestAuthenticationBindingObject _bo;

        public TestAuthenticationController(TestAuthenticationBindingObject bo)
            : base(bo)
        {
            _bo = bo;
        }

        public void OnLoad()
        {
            _form.RefreshUI();
        }

        public void OnTest()
        {
            // The index is -1 when nothing is selected; this check skips the call then, and also
            // when the list is shorter than the index.
            if ((_form.SelectedOperationIndex >= 0) && (_form.SelectedOperationIndex < _bo.Operations.Count))
            {
                Operation operation = _bo.Operations[_form.SelectedOperationIndex];

                Helpers.RuntimeInvoker invoker = new RuntimeInvoker();

                // TestCall gets the form and the chosen operation with a null third argument; only
                // the Content of its result is displayed.
                RuntimeInvoker.ActionResult actionResult = invoker.TestCall(_form, operation, null);

                string result = actionResult.Content;

                _form.resultsBox.Text = result;
            }
        }

        public override void OnHelp()
        {
            LaunchHelp(HelpMapping.TestAuthentication);
        }

        public override bool Process()
        {
            // Create the form.
            _form = new TestAuthenticationForm(this, _bo);

            // Call the base Process method.
            return Process(_form, _bo);
        }
    }
}
