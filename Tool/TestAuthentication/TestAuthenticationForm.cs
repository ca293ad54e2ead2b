/*
 * Shows a drop-down of operation names from the binding object and a text box for the test
 * response, with every caption replaced by localized text after the designer layout is built. On
 * load the controller refreshes the list, then the first entry is picked if there is one. The Test
 * button hands off to the controller, which reads SelectedOperationIndex to take the same position
 * from the binding object's Operations list.
 */
using System;
using System.Windows.Forms;
using Controls;
using Lanrinex;
using Tool.Helpers;
using Tool.TestWebServiceConfiguration;
using Tool.Windows;

namespace Tool.TestAuthentication
{
    public partial class TestAuthenticationForm : BaseForm
    {
        private TestAuthenticationBindingObject _bo;
        private TestAuthenticationController _controller;

        public TestAuthenticationForm(TestAuthenticationController controller, TestAuthenticationBindingObject bo)
            : base(controller)
        {
            // Captions are set after InitializeComponent, since that call creates the controls and
            // writes the placeholder text these lines override.
            InitializeComponent();

            _controller = controller;
            _bo = bo;

            this.Text = Language.Text(LanguageConstants.TEST_AUTHENTICATION_TITLE);
            testAuthenticationPage.Text = Language.Text(LanguageConstants.TEST_AUTHENTICATION_TITLE);
            testOperationGroup.Text = Language.Text(LanguageConstants.TEST_AUTHENTICATION_TEST_OPERATION_GROUP);
            testButton.Text = Language.Text(LanguageConstants.BUTTON_TEST);
            operationLabel.Text = Language.Text(LanguageConstants.TEST_AUTHENTICATION_TEST_OPERATION_LABEL);
            resultGroup.Text = Language.Text(LanguageConstants.TEST_AUTHENTICATION_RESULT_GROUP);
            resultLabel.Text = Language.Text(LanguageConstants.TEST_AUTHENTICATION_RESULT_LABEL);
            resultTip.TipText = Language.Text(LanguageConstants.TEST_AUTHENTICATION_RESULT_MESSAGE);
        }

        /// <summary>
        /// Position in operationList, which matches the index into the binding object's Operations
        /// because RefreshUI adds names in that order; -1 means no selection.
        /// </summary>
        public int SelectedOperationIndex
        {
            get { return operationList.SelectedIndex; }
            set { operationList.SelectedIndex = value; }
        }

        /// <summary>
        /// Repopulates the operation names while keeping the current selection by position. If the
        /// list shrank below the saved index, -1 is used instead; -1 clears the
        /// selection.
        /// </summary>
        public override void RefreshUI()
        {
            base.RefreshUI();

            // Read before clearing, because Items.Clear drops the combo box selection.
            int selectedIndex = SelectedOperationIndex;

            operationList.Items.Clear();

            foreach (Operation operation in _bo.Operations)
            {
                operationList.Items.Add(operation.Name);
            }

            // For example, a saved index of 3 refilled with only 3 names gives -1, while 2 is
            // kept.
            operationList.SelectedIndex = selectedIndex < operationList.Items.Count ? selectedIndex : -1;
        }

        private void TestAuthenticationForm_Load(object sender, EventArgs e)
        {
            _controller.OnLoad();

            // Runs after OnLoad so the list is already filled; an empty list keeps the index at
            // -1, and Test then does nothing.
            if (operationList.Items.Count > 0)
            {
                operationList.SelectedIndex = 0;
            }
        }

        private void testButton_Click(object sender, EventArgs e)
        {
            _controller.OnTest();
        }
    }
}
