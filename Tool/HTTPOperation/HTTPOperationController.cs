/*
 * Runs the dialog for editing one HTTP operation. Process builds the form, fills the resource
 * path's root URL from either the parent web service URL or the request's own root URL, and then
 * passes form and binding object to the base controller. The form calls back into OnLoad and the
 * option and URL handlers, which copy binding-object state into controls or show and hide panels.
 * On OK, the three schema editors must all validate before their schema sets and JSON/plain-array
 * flags are copied back and the base OK step runs. OnAdvanced edits a cloned binding object in a
 * sub-dialog and copies its fields back only if that dialog succeeds.
 */
namespace Tool.HTTPOperation
{
    using System;
    using System.Windows.Forms;
    using Lanrinex;
    using Tool;
    using Tool.AdvancedHTTPMessage;
    using Tool.Helpers;
    using Tool.Properties;
    using Tool.XmlSchemaEditorUI;

    public class HTTPOperationController : Controller
    {
        /// <summary>
        /// Supplied to the constructor and handed unchanged to all three schema editors in OnLoad.
        /// </summary>
        private string _coreVersion;
        /// <summary>
        /// Null until Process creates it, so every handler and validity property that reaches into
        /// the form's controls depends on Process having run first.
        /// </summary>
        private HTTPOperationForm _form;
        private HTTPOperationBindingObject _bo;
        /// <summary>
        /// Becomes true only at the end of OnLoad's first RefreshUI; until then
        /// OnUseConnectionUrlChanged returns without touching the root URL.
        /// </summary>
        private bool _formLoaded;

        /// <summary>
        /// The input editor is consulted only for XML-document input on a request that is neither
        /// GET nor DELETE. For example, PUT with IsXmlDocument true and an invalid editor set gives
        /// false, while GET gives true whatever the editor holds.
        /// </summary>
        private bool _inputSchemaSetIsValid
        {
            get
            {
                return (_bo.Operation.Request.Type == global::Lanrinex.HttpOperation.HttpOperationType.GET
                    || _bo.Operation.Request.Type == global::Lanrinex.HttpOperation.HttpOperationType.DELETE || !_bo.IsXmlDocument
                    || _form.inputSchemaEditor.IsSchemaSetValid);
            }
        }

        private bool _outputSchemaSetIsValid
        {
            get
            {
                // True whenever no output is required, so an invalid output editor blocks OK only
                // when OutputRequired is set.
                return !_bo.OutputRequired || _form.OutputSchemaEditor.IsSchemaSetValid;
            }
        }

        private bool _errorSchemaSetIsValid
        {
            get
            {
                // The error editor matters only when the default error schema is overridden.
                return !_bo.OverrideErrorSchema || _form.errorSchemaEditor.IsSchemaSetValid;
            }
        }
        /// <summary>
        /// The binding object is kept both by the base class and in _bo; the form is not created
        /// until Process.
        /// </summary>
        public HTTPOperationController(HTTPOperationBindingObject bo, string coreVersion)
            : base(bo)
        {
            _bo = bo;
            _coreVersion = coreVersion;
        }

        public override bool OnOkJob()
        {
            // The && short-circuits, so when any schema editor is invalid the base OK step never
            // runs and the dialog gets false.
            return SetXmlSchemas() && base.OnOkJob();
        }

        private bool SetXmlSchemas()
        {
            // All three checks must pass before anything is copied, so a failure leaves every
            // stored schema set unchanged. When they pass, the output set is copied even if output
            // is not required, and the error editor contributes only its set, not any JSON or
            // plain-array flags.
            if (_inputSchemaSetIsValid && _outputSchemaSetIsValid && _errorSchemaSetIsValid)
            {
                _bo.InputSchemaSet = _form.inputSchemaEditor.XmlSchemaSet;
                _bo.InputSchemaInfo.IsJson = _form.inputSchemaEditor.SchemaInfo.IsJson;
                _bo.InputSchemaInfo.IsPlainArray = _form.inputSchemaEditor.SchemaInfo.IsPlainArray;
                _bo.OutputSchemaSet = _form.OutputSchemaEditor.XmlSchemaSet;
                _bo.OutputSchemaInfo.IsJson = _form.OutputSchemaEditor.SchemaInfo.IsJson;
                _bo.OutputSchemaInfo.IsPlainArray = _form.OutputSchemaEditor.SchemaInfo.IsPlainArray;
                _bo.ErrorSchemaSet = _form.errorSchemaEditor.XmlSchemaSet;
                return true;
            }

            return false;
        }

        public override void OnHelp()
        {
            // The help topic depends on both request type and selected tab name. GET and DELETE
            // have no input-document case, and any tab name or request type without a case
            // launches no help at all.
            switch (_bo.Operation.Request.Type)
            {
                case global::Lanrinex.HttpOperation.HttpOperationType.GET:
                    switch (_form.tabs.SelectedTab.Name)
                    {
                        case "generalTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationGETGeneralTab);
                            break;
                        case "urlTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationGETURLTab);
                            break;
                        case "outputDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationGETOutputData);
                            break;
                        case "errorDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationGETErrorData);
                            break;
                        default:
                            break;
                    }

                    break;
                case global::Lanrinex.HttpOperation.HttpOperationType.POST:
                    switch (_form.tabs.SelectedTab.Name)
                    {
                        case "generalTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPOSTGeneralTab);
                            break;
                        case "inputDocumentTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPOSTInputDocumentTab);
                            break;
                        case "urlTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPOSTURLTab);
                            break;
                        case "outputDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPOSTOutputDataTab);
                            break;
                        case "errorDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPOSTErrorDataTab);
                            break;
                        default:
                            break;
                    }

                    break;
                case global::Lanrinex.HttpOperation.HttpOperationType.PUT:
                    switch (_form.tabs.SelectedTab.Name)
                    {
                        case "generalTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPUTGeneralTab);
                            break;
                        case "inputDocumentTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPUTInputDocumentTab);
                            break;
                        case "urlTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPUTURLTab);
                            break;
                        case "outputDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPUTOutputDataTab);
                            break;
                        case "errorDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationPUTErrorDataTab);
                            break;
                        default:
                            break;
                    }

                    break;
                case global::Lanrinex.HttpOperation.HttpOperationType.DELETE:
                    switch (_form.tabs.SelectedTab.Name)
                    {
                        case "generalTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationDELETEGeneralTab);
                            break;
                        case "urlTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationDELETEURLTab);
                            break;
                        case "outputDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationDELETEOutputDataTab);
                            break;
                        case "errorDataTab":
                            LaunchHelp(Tool.Resources.HelpMapping.DefineHTTPOperationDELETErrorDataTab);
                            break;
                        default:
                            break;
                    }

                    break;
                default:
                    break;
            }
        }

        public override bool Process()
        {
            // A new form is built on every call, replacing any earlier one held in _form.
            _form = new HTTPOperationForm(this, _bo);

            // The displayed root URL follows the UseConnectionUrl flag, and the check box is set
            // to match it before the form is shown.
            if (_bo.UseConnectionUrl)
            {
                _form.resourcePath.RootUrlText = _bo.Operation.ParentWebService.Url.Value;
                _form.useConnectionUrlCheck.Checked = true;
            }
            else
            {
                _form.resourcePath.RootUrlText = _bo.Operation.Request.RootUrl.Value;
                _form.useConnectionUrlCheck.Checked = false;
            }

            return Process(_form, _bo);
        }

        /// <summary>
        /// Tests the operation as currently configured and returns the raw response body text.
        /// </summary>
        public string SendTestMessage()
        {
            // The input schema is refreshed from the editor only when it validates; otherwise the
            // test runs with whatever input schema the binding object already held. Output and
            // error schemas are not copied here.
            if (_inputSchemaSetIsValid)
            {
                _bo.InputSchemaSet = _form.inputSchemaEditor.XmlSchemaSet;
                _bo.InputSchemaInfo.IsJson = _form.inputSchemaEditor.SchemaInfo.IsJson;
                _bo.InputSchemaInfo.IsPlainArray = _form.inputSchemaEditor.SchemaInfo.IsPlainArray;
            }

            RuntimeInvokeResult response = DialogSequences.OnTestRaw(this._bo.Operation.ParentWebService, this._bo.Operation);

            return response.RawContent;
        }

        public void OnFindType()
        {
            // Runs a test call purely to learn the response's content type, stores it in the
            // binding object, and redraws the form from it.
            RuntimeInvokeResult response = DialogSequences.OnTest(this._bo.Operation.ParentWebService, this._bo.Operation);
            _bo.ContentType = response.ContentType;
            _form.RefreshUI();
        }

        public void OnAdvanced()
        {
            // The sub-dialog edits a cloned binding object, and nothing is written back to
            // _bo.Operation unless its Process returns true.
            AdvancedHTTPMessageBindingObject bo = (AdvancedHTTPMessageBindingObject)new AdvancedHTTPMessageBindingObject(_bo.Operation).Clone();
            AdvancedHTTPMessageController controller = new AdvancedHTTPMessageController(bo);
            if (controller.Process())
            {
                _bo.Operation.BatchUrl = bo.Operation.BatchUrl;
                _bo.Operation.SupportsBatchProcessing = bo.Operation.SupportsBatchProcessing;
                _bo.Operation.Response.AreResponseHttpHeadersAvailable = bo.Operation.Response.AreResponseHttpHeadersAvailable;
                _bo.Operation.Request.CustomMessageType = bo.Operation.Request.CustomMessageType;
                _bo.Operation.Request.SendCustomHttpMessageType = bo.Operation.Request.SendCustomHttpMessageType;
                _bo.Operation.Request.WriteCustomMessageBody = bo.Operation.Request.WriteCustomMessageBody;
                _bo.Operation.Request.Body = bo.Operation.Request.Body;

                // Clearing before copying means headers deleted in the sub-dialog disappear here
                // too. Each header is recreated through the project for this request's GUID, and
                // only name, value and mapping flag are carried over.
                _bo.Operation.Request.InputHttpHeaders.Clear();

                foreach (Header h in bo.Operation.Request.InputHttpHeaders)
                {
                    Header header = _bo.Operation.Project.CreateHeader(_bo.Operation.Request.GUID);
                    header.Name = h.Name;
                    header.Value = h.Value;
                    header.AllowMapping = h.AllowMapping;
                    _bo.Operation.Request.InputHttpHeaders.Add(header);
                }

                _bo.Operation.Response.OutputHttpHeaders.Clear();

                // Output headers are plain strings, so they are copied one by one into the cleared
                // list.
                foreach (string header in bo.Operation.Response.OutputHttpHeaders)
                {
                    _bo.Operation.Response.OutputHttpHeaders.Add(header);
                }

                _form.RefreshUI();
            }
        }

        public void OnLoad()
        {
            // RefreshUI runs before _formLoaded is set, so any use-connection-URL change it causes
            // is ignored by OnUseConnectionUrlChanged.
            _form.RefreshUI();
            _formLoaded = true;

            // Each radio option is only ever switched on here; a false flag leaves that option as
            // the form already had it.
            if (_bo.IsXmlDocument)
            {
                _form.xmlDocumentOption.Checked = true;
            }

            if (_bo.IsHttpQuery)
            {
                _form.httpQueryOption.Checked = true;
            }

            if (_bo.OutputXmlOrJson)
            {
                _form.xmlOrJsonOption.Checked = true;
            }

            if (_bo.OutputDocument)
            {
                _form.documentOption.Checked = true;
            }

            // Only the input and output editors receive schema info, and only the output editor is
            // given the operation.
            _form.inputSchemaEditor.XmlSchemaSet = _bo.InputSchemaSet;
            _form.OutputSchemaEditor.XmlSchemaSet = _bo.OutputSchemaSet;
            _form.errorSchemaEditor.XmlSchemaSet = _bo.ErrorSchemaSet;

            _form.inputSchemaEditor.SchemaInfo = _bo.InputSchemaInfo;
            _form.OutputSchemaEditor.SchemaInfo = _bo.OutputSchemaInfo;
            _form.OutputSchemaEditor.Operation = _bo.Operation;

            _form.inputSchemaEditor.CoreVersion = _coreVersion;
            _form.OutputSchemaEditor.CoreVersion = _coreVersion;
            _form.errorSchemaEditor.CoreVersion = _coreVersion;

            // The MIME list is split on CRLF with empty entries dropped, so blank lines add no
            // empty item; a list using bare LF would arrive as a single item.
            foreach (string mime in Tool.Properties.Resources.MIMEList.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                _form.contentTypeValue.Items.Add(mime);
            }
        }

        /// <summary>
        /// While the connection URL is not in use, the resource path mirrors whatever is typed in
        /// the root URL box; otherwise it keeps showing the web service URL.
        /// </summary>
        public void OnRootUrlChanged()
        {
            if (!_bo.UseConnectionUrl)
            {
                _form.resourcePath.RootUrlText = _form.rootUrlText.Text;
            }
            else
            {
                _form.resourcePath.RootUrlText = _bo.Operation.ParentWebService.Url.Value;
            }
        }

        public void OnUseConnectionUrlChanged()
        {
            // Skips changes raised before OnLoad finishes.
            if (!_formLoaded)
            {
                return;
            }

            if (_form.useConnectionUrlCheck.Checked)
            {
                _form.resourcePath.RootUrlText = _bo.Operation.ParentWebService.Url.Value;
            }
            else
            {
                // Unchecking restores the binding object's RootUrl, not the current text of the
                // root URL box that OnRootUrlChanged uses.
                _form.resourcePath.RootUrlText = _bo.RootUrl;
            }
        }

        /// <summary>
        /// Visibility follows the binding-object flag rather than the radio button, so it is only
        /// as current as OutputDocument is when this handler runs.
        /// </summary>
        public void OnDocumentOption()
        {
            _form.OutputDocumentPanel.Visible = _bo.OutputDocument;
        }

        public void OnXmlOrJsonOption()
        {
            _form.OutputSchemaEditor.Visible = _bo.OutputXmlOrJson;
        }

        /// <summary>
        /// As with the output handlers, the input panels' visibility is read from binding-object
        /// flags, and each handler updates only its own panel.
        /// </summary>
        public void OnInputXmlDocumentOption()
        {
            _form.XmlDocumentPanel.Visible = _bo.IsXmlDocument;
        }

        public void OnInputHttpQueryOption()
        {
            _form.HttpQueryPanel.Visible = _bo.IsHttpQuery;
        }

        public void OnInputAnotherStepOption()
        {
            _form.AnotherStepPanel.Visible = _bo.IsAnotherTask;
        }
    }
}
