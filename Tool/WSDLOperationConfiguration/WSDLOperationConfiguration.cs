/*
 * Runs the dialog that edits a WSDL operation's input HTTP headers in a grid bound to the binding
 * object's InputHeaders. The constructor builds the designer controls, attaches MonoGridRows to
 * the grid and replaces the designer's placeholder texts with translated ones, and Load binds the
 * source again. The AllowMapping checkbox column decides whether the value column is editable, and
 * a checked row's value cell becomes read-only. This is applied to every row after each data
 * binding completes and to a single row whenever its checkbox value changes. New grid rows are
 * created through the operation's project.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lanrinex;
using Tool.BCL;
using Tool.Resources;

namespace Tool.WSDLOperationConfiguration
{
    /// <summary>
    /// This class implements the dialog used for configuring a WSDL operation.
    /// </summary>
    public partial class WSDLOperationConfiguration : BaseForm
    {
        /// <summary>
        /// These indexes follow the designer's AddRange order of name, AllowMapping, value, so
        /// reordering columns there must change them too.
        /// </summary>
        private const int MAPPING_COLUMN_INDEX = 1;
        private const int HEADER_VALUE_COLUMN_INDEX = 2;

        private WSDLOperationController _controller;
        private WSDLOperationBindingObject _bo;

        public WSDLOperationConfiguration(WSDLOperationController controller, WSDLOperationBindingObject bo)
            : base(controller)
        {
            _controller = controller;
            _bo = bo;
            InitializeComponent();
            // Must follow InitializeComponent, which creates the grid this call receives.
            Tool.Controls.MonoGridRows.Attach(requestHTTPHeaders);
            // Overwrites the designer's placeholder texts, such as "<Header Name>", and the tip
            // text.
            ApplyTranslations();
        }

        private void ApplyTranslations()
        {
            tipControl.TipText = Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING67599);
            Text = Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING68099);
            httpHeadersPage.Text = Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING67999);
            nameDataGridViewTextBoxColumn.HeaderText = Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING67699);
            valueDataGridViewTextBoxColumn.HeaderText = Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING67899);
            allowMappingDataGridViewCheckBoxColumn.HeaderText = Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING67799);
        }

        private void DisableInputHederGridValueCells()
        {
            foreach (DataGridViewRow aRow in requestHTTPHeaders.Rows)
            {
                // Rows with a null checkbox value are skipped and keep their current ReadOnly
                // state, since casting null to bool would throw.
                if (aRow.Cells[MAPPING_COLUMN_INDEX].Value != null)
                {
                    aRow.Cells[HEADER_VALUE_COLUMN_INDEX].ReadOnly = (bool)aRow.Cells[MAPPING_COLUMN_INDEX].Value;
                }
            }
        }

        #region Event handlers

        private void WSDLOperationConfiguration_Load(object sender, EventArgs e)
        {
            inputHeadersBindingSource.DataSource = _bo;
            // Mono drops the designer's DataMember while the binding sources initialise; set again, it holds.
            inputHeadersBindingSource.DataMember = "InputHeaders";
        }

        private void inputHeadersBindingSource_AddingNew(object sender, AddingNewEventArgs e)
        {
            // Headers are created through the project so the grid's new row belongs to the same
            // Lanrinex; Guid.Empty is what the shown code passes.
            e.NewObject = _bo.Operation.Project.CreateHeader(Guid.Empty);
        }

        private void requestHTTPHeaders_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex -1 is the column header row, which has no cells to read.
            if (e.ColumnIndex == MAPPING_COLUMN_INDEX && e.RowIndex > -1)
            {
                bool checkboxState = (bool)requestHTTPHeaders.Rows[e.RowIndex].Cells[MAPPING_COLUMN_INDEX].Value;
                requestHTTPHeaders.Rows[e.RowIndex].Cells[HEADER_VALUE_COLUMN_INDEX].ReadOnly = checkboxState;
            }
        }

        private void requestHTTPHeaders_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            DisableInputHederGridValueCells();
        }

        #endregion
    }
}
