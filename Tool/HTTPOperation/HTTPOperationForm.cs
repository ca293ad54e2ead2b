/*
 * Edits one HTTP operation through a tabbed form whose controls bind to an
 * HTTPOperationBindingObject, while a HTTPOperationController receives every user action. The
 * constructor builds the controls, hides the input tab for GET and DELETE requests and swaps in
 * translated texts. On Load the form sizes and docks its panels, calls the controller's OnLoad,
 * and only then points the two parameter grids at the request's lists and hands the output and
 * error schema editors the controller's test-message callback. Most event handlers copy a radio
 * button's state into the binding object and then notify the controller. The URL parameter grid
 * also acts as a drag source for parameter items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Lanrinex;
using static Lanrinex.HttpOperation;

namespace Tool.HTTPOperation
{
    public partial class HTTPOperationForm : BaseForm
    {
        /// <summary>
        /// Applied to Height on Load, replacing the designer's client height of 1003.
        /// </summary>
        private const int INIT_HEIGHT = 600;
        private const int INIT_WIDTH = 750;

        private HTTPOperationBindingObject _bo = null;
        private HTTPOperationController _controller = null;
        /// <summary>
        /// Holds the form's AcceptButton while the resource path control has focus; it is null
        /// until the first Enter.
        /// </summary>
        private IButtonControl _acceptButton;
        /// <summary>
        /// Armed by MouseDown on the URL parameter grid and cleared by MouseUp or after one drag
        /// attempt, so each press starts at most one drag.
        /// </summary>
        private bool _cellIsToBeDragged = false;

        public HTTPOperationForm(HTTPOperationController controller, HTTPOperationBindingObject bo) : base(controller)
        {
            // In InitializeComponent, xmlDocumentOption.Checked is set before its CheckedChanged
            // handler is attached, so no handler reaches _bo while it is still null.
            InitializeComponent();
            Tool.Controls.MonoGridRows.Attach(inputParameters);
            Tool.Controls.MonoGridRows.Attach(parameters);
            // Mono passes a value that one binding writes on to no other binding, so the output area's is read again.
            outputRequired.CheckedChanged += delegate { documentGroup.DataBindings["Enabled"].ReadValue(); };

            _bo = bo;
            _controller = controller;

            // Must follow the assignment of _bo, because updateView reads
            // _bo.Operation.Request.Type.
            this.updateView();
            // Runs after InitializeComponent so the translated strings overwrite the designer's
            // bracketed placeholder texts.
            this.applyTranslation();
        }

        /// <summary>
        /// Refreshes this form's UI.
        /// </summary>
        public override void RefreshUI()
        {
            base.RefreshUI();

            // Passing true re-reads the item schema as well as the items, so the grids redraw
            // after their parameter lists change in place.
            urlParameterBindingSource.ResetBindings(true);
            inputParameterBindingSource.ResetBindings(true);

            nameDescription.RefreshUI();
        }

        protected override void OnAdvanced()
        {
            // The form adds nothing of its own here; all Advanced handling belongs to the
            // controller.
            _controller.OnAdvanced();
        }

        #region Utility functions

        private void applyTranslation()
        {
            this.Text = Language.Text(LanguageConstants.DefineHTTPOperation);


            generalTab.Text = Language.Text(LanguageConstants.GeneralTab);
            inputDocumentTab.Text = Language.Text(LanguageConstants.InputDocument);
            urlTab.Text = Language.Text(LanguageConstants.URL);
            outputDataTab.Text = Language.Text(LanguageConstants.OutputData);
            errorDataTab.Text = Language.Text(LanguageConstants.ErrorData);

            inputSchemaEditor.TipText = Language.Text(LanguageConstants.SetTheInputDocumentType);
            xmlDocumentOption.Text = Language.Text(LanguageConstants.XMLDocument);
            xmlDocumentDescription.Text = Language.Text(LanguageConstants.POSTAnXMLDocumentToTheServer);
            httpQueryOption.Text = Language.Text(LanguageConstants.HttpQuery);
            httpQueryDescription.Text = Language.Text(LanguageConstants.POSTAnHttpQueryTypeDocumentToTheServer);
            postContentGroup.Text = Language.Text(LanguageConstants.PostContent);
            contentDetails.Text = Language.Text(LanguageConstants.ContentDetails);
            httpQueryTip.TipText = Language.Text(LanguageConstants.HTTPQueryTip);
            sendDocumentAsPartOfForm.Text = Language.Text(LanguageConstants.SendRequsetWithMultipart);
            elementNameLabel.Text = Language.Text(LanguageConstants.ElementNameMultipart);

            inputParameterNameColumn.HeaderText = Language.Text(LanguageConstants.ParameterName);
            inputParameterFriendlyNameColumn.HeaderText = Language.Text(LanguageConstants.FriendlyNameParameter);
            inputParameterOptionalColumn.HeaderText = Language.Text(LanguageConstants.Paramater_Optional);
            inputParameterDescriptionColumn.HeaderText = Language.Text(LanguageConstants.Description);

            inputParameterNameColumn.HeaderText = Language.Text(LanguageConstants.ParameterName);
            inputParameterOptionalColumn.HeaderText = Language.Text(LanguageConstants.Paramater_Optional);
            inputParameterDescriptionColumn.HeaderText = Language.Text(LanguageConstants.Description);

            urlParameterNameColumn.HeaderText = Language.Text(LanguageConstants.ParameterName);
            urlOptionalColumn.HeaderText = Language.Text(LanguageConstants.Paramater_Optional);
            urlParameterDescriptionColumn.HeaderText = Language.Text(LanguageConstants.Description);

            rootUrlLabel.Text = Language.Text(LanguageConstants.RootUrl);
            useConnectionUrlCheck.Text = Language.Text(LanguageConstants.UseConnectionURL);
            urlParametersTip.TipText = Language.Text(LanguageConstants.URLParametersTip);
            inputParametersLabel.Text = Language.Text(LanguageConstants.InputParameters);
            inputParametersTipShort.TipText = Language.Text(LanguageConstants.InputParametersTipShort);
            encodeParametersCheck.Text = Language.Text(LanguageConstants.EncodeParametersInUrl);
            parametersGroup.Text = Language.Text(LanguageConstants.Parameters);

            errorDataTip.TipText = Language.Text(LanguageConstants.ErrorDataTip);
            overrideTheErrorSchema.Text = Language.Text(LanguageConstants.OverrideTheErrorSchema);
            xmlOrJsonDataGroup.Text = Language.Text(LanguageConstants.XMLOrJSONContent);

            outputRequired.Text = Language.Text(LanguageConstants.OutputRequired);
            outputRequiredTip.TipText = Language.Text(LanguageConstants.OutputOptionTip);
            documentOption.Text = Language.Text(LanguageConstants.Document);
            documentGroup.Text = Language.Text(LanguageConstants.Document);
            findType.Text = Language.Text(LanguageConstants.FindType);
            contentTypeLabel.Text = Language.Text(LanguageConstants.ContentType);
            documentTip.TipText = Language.Text(LanguageConstants.DocumentTip);

        }

        /// <summary>
        /// Tailors the public interface of this form in function of the type
        /// of operation being edited.
        /// </summary>
        public void updateView()
        {
            // GET and DELETE send no body, so the input document tab is removed for them; POST and
            // PUT keep every tab, and any other type leaves the tabs unchanged.
            switch (_bo.Operation.Request.Type)
            {
                case HttpOperationType.DELETE:
                    {
                        tabs.TabPages.Remove(inputDocumentTab);

                    }
                    break;
                case HttpOperationType.GET:
                    {
                        tabs.TabPages.Remove(inputDocumentTab);
                    }
                    break;
                case HttpOperationType.POST:
                case HttpOperationType.PUT:
                    {

                    }
                    break;
            }
        }



        #endregion

        #region Events

        private void rootUrlText_TextChanged(object sender, EventArgs e)
        {
            _controller.OnRootUrlChanged();
        }
        private void useConnectionUrlCheck_CheckedChanged(object sender, EventArgs e)
        {
            _controller.OnUseConnectionUrlChanged();
        }

        private void HTTPOperationForm_Load(object sender, EventArgs e)
        {
            // The designer draws these panels with single borders; at run time they are shown
            // without one.
            XmlDocumentPanel.BorderStyle = BorderStyle.None;
            HttpQueryPanel.BorderStyle = BorderStyle.None;
            AnotherStepPanel.BorderStyle = BorderStyle.None;
            OutputDocumentPanel.BorderStyle = BorderStyle.None;

            // Set a reasonable initial size
            this.Width = INIT_WIDTH;
            // Overrides the designer's 700 by 1003 client size with 750 by 600 before the form is
            // centred.
            this.Height = INIT_HEIGHT;

            // Avoid starting from the top left corner
            if (StartPosition == FormStartPosition.CenterScreen)
            {
                // Called after the resize so centring uses the final size.
                CenterToScreen();
            }

            // Make sure the panels display correctly
            XmlDocumentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            HttpQueryPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            AnotherStepPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            OutputDocumentPanel.Dock = DockStyle.Fill;
            OutputSchemaEditor.Dock = DockStyle.Fill;

            // Talk to the controller
            _controller.OnLoad();

            // Data sources are assigned only after the controller's OnLoad, replacing the
            // designer's typeof(Parameter) placeholders.
            nameDescription.SetBinding(_bo);

            // The POST query grid edits HttpQueryParameters, while the URL grid edits
            // InputParameters; both are lists on the same request.
            inputParameterBindingSource.DataSource = _bo.Operation.Request.HttpQueryParameters;
            urlParameterBindingSource.DataSource = _bo.Operation.Request.InputParameters;

            // Output and error editors share one test call into the controller, whereas the input
            // editor has its send-test-message option hidden.
            OutputSchemaEditor.TestCallCallback = new talridor.SchemaEditor.SchemaEditor.DoTestCallType(_controller.SendTestMessage);
            errorSchemaEditor.TestCallCallback = new talridor.SchemaEditor.SchemaEditor.DoTestCallType(_controller.SendTestMessage);

            inputSchemaEditor.HideSendTestMessage();
        }

        private void findType_Click(object sender, EventArgs e)
        {
            _controller.OnFindType();
        }

        private void xmlDocumentOption_CheckedChanged(object sender, EventArgs e)
        {
            // A change of selection raises CheckedChanged on both radio buttons, so the binding
            // object ends up with IsXmlDocument and IsHttpQuery both updated and the controller is
            // told twice.
            _bo.IsXmlDocument = xmlDocumentOption.Checked;
            _controller.OnInputXmlDocumentOption();
        }

        private void httpQueryOption_CheckedChanged(object sender, EventArgs e)
        {
            _bo.IsHttpQuery = httpQueryOption.Checked;
            _controller.OnInputHttpQueryOption();
        }

        private void anotherStepOption_CheckedChanged(object sender, EventArgs e)
        {
            _controller.OnInputAnotherStepOption();
        }

        private void documentOption_CheckedChanged(object sender, EventArgs e)
        {
            // Written into the binding object before the controller is notified, so the controller
            // reads the new value.
            _bo.OutputDocument = documentOption.Checked;
            _controller.OnDocumentOption();
        }

        private void xmlOrJsonOption_CheckedChanged(object sender, EventArgs e)
        {
            _bo.OutputXmlOrJson = xmlOrJsonOption.Checked;
            _controller.OnXmlOrJsonOption();
        }

        private void urlParameterBindingSource_AddingNew(object sender, System.ComponentModel.AddingNewEventArgs e)
        {
            // New rows in the URL grid are built by the project's CreateParameter rather than by
            // the binding source's default constructor.
            e.NewObject = _bo.Operation.Project.CreateParameter(Guid.Empty);
        }

        private void inputParameterBindingSource_AddingNew(object sender, System.ComponentModel.AddingNewEventArgs e)
        {
            // The query grid uses CreateSimpleParameter instead, so its rows differ in kind from
            // the URL grid's.
            e.NewObject = _bo.Operation.Project.CreateSimpleParameter(Guid.Empty);
        }

        // Drag and drop

        private void inputParameters_MouseDown(object sender, MouseEventArgs e)
        {
            _cellIsToBeDragged = true;
        }

        private void inputParameters_MouseMove(object sender, MouseEventArgs e)
        {
            // The drag only starts when the left button moves after a MouseDown on this grid, not
            // when the pointer enters with a button already held.
            if (e.Button == MouseButtons.Left && _cellIsToBeDragged)
            {
                DataGridView.HitTestInfo hit = inputParameters.HitTest(e.X, e.Y);

                // HitTest gives RowIndex -1 for headers and empty space, and then nothing is
                // dragged.
                if(hit.RowIndex >= 0)
                {
                    // The new-row placeholder has no bound item, so a null here is skipped rather
                    // than dragged. Under Mono the grid is unbound and each row's Tag holds its item.
                    var cell = inputParameters.Rows[hit.RowIndex].DataBoundItem ?? inputParameters.Rows[hit.RowIndex].Tag;

                    if (cell != null)
                    {
                        // The bound parameter item itself is the drag data; the resourcePath
                        // control in the same layout has AllowDrop set.
                        inputParameters.DoDragDrop(cell, DragDropEffects.All);
                    }
                }

                // Cleared even when no row was hit, so a later move needs a new press.
                _cellIsToBeDragged = false;
            }
    }

        private void inputParameters_MouseUp(object sender, MouseEventArgs e)
        {
            // Disarms the drag when the button is released without enough movement.
            _cellIsToBeDragged = false;
        }


        // Hack to enter line breaks in URL text box:
        private void resourcePath_Enter(object sender, EventArgs e)
        {
                _acceptButton = this.AcceptButton;
                // With no AcceptButton, the Enter key goes to the focused control instead of
                // pressing the form's default button.
                this.AcceptButton = null;
        }

        private void resourcePath_Leave(object sender, EventArgs e)
        {
                // Restores the button saved on Enter, which pairs with that handler because focus
                // always enters before it leaves.
                this.AcceptButton = _acceptButton;
        }

        #endregion
    }
}
