/*
 * Lets the user pick an operation, edit test parameters in a grid bound to parameterBindingSource,
 * and run the test through the controller, with output in resultsBox. Selection changes and the
 * Test button are forwarded to the controller. RefreshUI rebuilds the operation names from the
 * binding object and rebinds the grid. Captions are localized in the constructor after the
 * designer builds the controls.
 */
using System;
using System.Windows.Forms;
using Controls;
using Lanrinex;
using Tool.TestAuthentication;
using Tool.Windows;

namespace Tool.TestWebServiceConfiguration
{
    public partial class TestWebServiceConfigurationForm : BaseForm
    {
        private TestWebServiceConfigurationController _controller;
        private TestWebServiceConfigurationBindingObject _bo;

        public TestWebServiceConfigurationForm(TestWebServiceConfigurationController controller, TestWebServiceConfigurationBindingObject bo)
            : base(controller)
        {
            InitializeComponent();

            _controller = controller;
            _bo = bo;

            configurationNameLabel.Text = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_CONFIGURATION_NAME_LABEL);
            parametersGroup.Text = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_PARAMETERS_GROUP);
            parameterNameColumn.HeaderText = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_NAME_COLUMN);
            parameterValueColumn.HeaderText = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_VALUE_COLUMN);
            this.Text = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_TITLE);
            resultsGroup.Text = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_RESULTS_GROUP);
            test.Text = Language.Text(LanguageConstants.BUTTON_TEST);
            performTestTip.TipText = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_PERFORM_TEST_TIP);
            operationLabel.Text = Language.Text(LanguageConstants.TEST_WEB_SERVICE_CONFIGURATION_OPERATION_LABEL);
        }

        /// <summary>
        /// Position in operationList, matching the binding object's Operations order used by
        /// RefreshUI; -1 means no selection.
        /// </summary>
        public int SelectedOperationIndex
        {
            get { return operationList.SelectedIndex; }
            set { operationList.SelectedIndex = value; }
        }

        private void test_Click(object sender, EventArgs e)
        {
            _controller.OnTestTlsAware();
        }

        /// <summary>
        /// Also fires when code such as RefreshUI sets SelectedIndex to a different value, not only
        /// on user choice.
        /// </summary>
        private void operationList_SelectedIndexChanged(object sender, EventArgs e)
        {
            _controller.OnSelectOperation();
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            // Saved before Clear, which drops the current selection.
            int selectedIndex = SelectedOperationIndex;

            operationList.Items.Clear();

            foreach (Operation operation in _bo.Operations)
            {
                operationList.Items.Add(operation.Name);
            }

            // The saved position is put back as it was; -1 leaves nothing selected.
            operationList.SelectedIndex = selectedIndex;

            // Passing true signals that the metadata may have changed as well as the items, so the
            // grid re-reads its rows from parameterBindingSource.
            parameterBindingSource.ResetBindings(true);
        }

        private void TestWebServiceConfigurationForm_Load(object sender, EventArgs e)
        {
            // Unlike the authentication form, no default selection is made here; load work is left
            // to the controller.
            _controller.OnLoad();
        }
    }
}
