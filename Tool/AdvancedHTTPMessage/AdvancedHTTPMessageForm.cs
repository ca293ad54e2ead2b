/*
 * Backs a tabbed editor for an HTTP message's advanced settings: request headers, custom body,
 * custom message type, response headers to expose, and a batch URL. The designer binds most
 * controls directly to the binding object, while the two header grids go through binding sources
 * that only get real lists on Load. Load calls the controller's OnLoad first and only then points
 * the grids at the binding object's header lists. RefreshUI and the grid's Validated event are the
 * other points where the form touches the lists or the controller.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lanrinex;
using Tool.AdvancedHTTPMessage;
using Tool.Helpers;

namespace Tool.AdvancedHTTPMessage
{
	public partial class AdvancedHTTPMessageForm : BaseForm
	{
		#region Construction/destruction

		/// <summary>
		/// Also handed to the base form; this form calls it on load and when the output headers
		/// grid is validated.
		/// </summary>
		private AdvancedHTTPMessageController _controller;
		private AdvancedHTTPMessageBindingObject _bo;
		/// <summary>
		/// Initialize the form.
		/// </summary>
		public AdvancedHTTPMessageForm(AdvancedHTTPMessageController controller,AdvancedHTTPMessageBindingObject bo)
			: base(controller)
		{
			InitializeComponent();
			// Both grids are attached only after InitializeComponent, once the grid controls
			// exist.
			Tool.Controls.MonoGridRows.Attach(inputHeaderGrid);
			Tool.Controls.MonoGridRows.Attach(outputHeadersGrid);
			// Mono passes a value that one binding writes on to no other binding, so the batch URL's is read again.
			supportBatchCheck.CheckedChanged+=delegate { batchUrl.DataBindings["ReadOnly"].ReadValue(); };

			_controller=controller;
			_bo=bo;

			// Replaces the designer's angle-bracketed placeholder texts, so it must run after
			// InitializeComponent.
			applyTranslation();
		}

		private void applyTranslation()
		{
			Text=Language.Text(LanguageConstants.ADVANCED_HTTP_CAPTION);

			inputHeadersTip.TipText=Language.Text(LanguageConstants.ADVANCED_HTTP_INPUT_HEADERS_TAB_DESC);
			inputHeaderNameColumn.HeaderText=Language.Text(LanguageConstants.ADVANCED_HTTP_HEADER_NAME_COLUMN);
			inputHeaderAllowMappingColumn.HeaderText=Language.Text(LanguageConstants.ADVANCED_HTTP_ALLOW_MAPPING_COLUMN);
			inputHeaderColumn.HeaderText=Language.Text(LanguageConstants.ADVANCED_HTTP_HEADER_VALUE_COLUMN);

			writeCustomMessage.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_WRITE_CUSTOM_MESSAGE_BODY);
			messageBodyTip.TipText=Language.Text(LanguageConstants.ADVANCED_HTTP_MESSAGE_BODY_DESC);
			messageBodyGroup.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_MESSAGE_BODY_CAPTION);

			sendCustomHttpMessageType.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_SEND_CUSTOM_MESSAGE_TYPE);
			messageTypeTip.TipText=Language.Text(LanguageConstants.ADVANCED_HTTP_CUSTOM_MESSAGE_TYPE_DESC);
			messageTypeLabel.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_MESSAGE_TYPE_CAPTION);
			messageTypeGroup.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_CUSTOM_MESSAGE_TYPE_CAPTION);

			outputMakeResonseHeadersAvailable.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_OUTPUT_MAKE_RESPONSE_HEADERS_AVAILABLE);
			outputHeadersTip.TipText=Language.Text(LanguageConstants.ADVANCED_HTTP_OUTPUT_HEADERS_TAB_DESC);
			headerNameColumn.HeaderText=Language.Text(LanguageConstants.ADVANCED_HTTP_OUTPUT_HEADER_NAME_COLUMN);

			inputHeadersTab.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_INPUT_HEADERS_TAB);
			messageBodyTab.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_MESSAGE_BODY_TAB);
			messageTypeTab.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_MESSAGE_TYPE_TAB);
			outputHeadersTab.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_OUTPUT_HEADERS_TAB);
			batchSettingsTab.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_BATCH_SETTINGS_TAB);
			supportBatchCheck.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_SUPPORT_BATCH_LABEL);
			batchProcessingTip.TipText=Language.Text(LanguageConstants.ADVANCED_HTTP_BATCH_PROCESSING_TIP);
			batchUrlLabel.Text=Language.Text(LanguageConstants.ADVANCED_HTTP_BATCH_URL_LABEL);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Refresh the UI.
		/// </summary>
		public override void RefreshUI()
		{
			base.RefreshUI();

			// Passing true also tells the grids the item shape may have changed, so rows are
			// rebuilt from the current lists.
			inputHeaderBindingSource.ResetBindings(true);
			outputParameterWrapperBindingSource.ResetBindings(true);
		}

		#endregion

		private void inputHeaderBindingSource_AddingNew(object sender, AddingNewEventArgs e)
		{
			// New grid rows get a header created by the operation's project with Guid.Empty, not a
			// default-constructed one.
			e.NewObject=_bo.Operation.Project.CreateHeader(Guid.Empty);
		}

		/// <summary>
		/// Event raised when the form loads
		/// </summary>
		private void AdvancedHTTPMessageForm_Load(object sender, System.EventArgs e)
		{
			// The controller runs first; the grids receive their lists only after it returns.
			_controller.OnLoad();

			// This replaces the designer's type-only data source with the binding object's real
			// lists.
			inputHeaderBindingSource.DataSource=_bo.InputHeaders;
			outputParameterWrapperBindingSource.DataSource=_bo.OutputHeaders;
		}

		private void outputHeadersGrid_Validated(object sender, System.EventArgs e)
		{
			// Validated fires only after the grid has passed validation while losing focus.
			_controller.OnOutputHeadersGridLeave();
		}
	}
}
