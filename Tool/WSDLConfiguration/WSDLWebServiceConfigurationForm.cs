/*
 * Backs a tabbed dialog for editing a WSDL web service's settings. Most fields reach the
 * configuration through the designer's data bindings; this code handles what they don't. The four
 * authentication radio buttons show one detail panel and tell the controller about each change,
 * and the load handler fills those panels from the binding object and replaces the placeholder
 * texts with localized ones. Operation removals and availability changes are passed to the
 * controller, which can veto them. New HTTP header rows come from the project, and the certificate
 * is copied into the configuration as soon as it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Tool.Controls;
using Lanrinex;
namespace Tool.WSDLConfiguration
{
	public partial class WSDLWebServiceConfigurationForm : BaseForm
	{
		/// <summary>
		/// Receives UI events: authentication changes, tests, operation edits and the veto checks.
		/// </summary>
		private WSDLWebServiceConfigurationController _controller;
		/// <summary>
		/// Read and written directly wherever the designer bindings are not enough: authentication,
		/// certificate, URL fallback and HTTP headers.
		/// </summary>
		private WSDLWebServiceConfigurationBindingObject _bo;
		
		public WSDLWebServiceConfigurationForm(WSDLWebServiceConfigurationController controller, WSDLWebServiceConfigurationBindingObject bo):base(controller)
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // These three calls must follow InitializeComponent, because the controls they are
            // given exist only after it.
            MonoGridRows.Attach(headerGrid);
            MonoBindings.WriteWhenPicked(selectedEndpoint);
            MonoBindings.WriteWhenChanged(certificateImportControl, "Certificate");
			_controller=controller;
			_bo=bo;

			// The handlers below invert the controller's answer, so the controller returns true to
			// allow the removal or change.
			operations.MultiplePreRemove+=new PreRemoveEventHandler(onMultiPreRemove);
			operations.SinglePreAvailableChange+=new PreAvailableChangeEventHandler(onSinglePreAvailableChange);
			operations.MultiplePreAvailableChange+=new PreAvailableChangeEventHandler(onMultiplePreAvailableChange);
			// Applies the no-authentication layout to match the radio button's designer default.
			// The handler ignores sender and e, so nulls are fine. It calls the controller, so
			// _controller must already be assigned above.
			noAuthenticationBox_CheckedChanged(null, null);
			certificateImportControl.PropertyChanged += certificateImportControl_PropertyChanged;
		}

		/// <summary>
		/// An imported or removed certificate is kept in the configuration at once (Mono's binding reads it
		/// back from the control only when the control is left). When it cannot be kept, e.g. without the encryption key
		/// setting, the user is told and the control is cleared.
		/// </summary>
		private void certificateImportControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				_bo.X509Certificate = certificateImportControl.Certificate;
			}
			catch (Exception ex)
			{
				MessageBox.Show(Language.Text(LanguageConstants.eCERTIFICATE_WARNING_INVALID2, ex.Message), Language.Text(LanguageConstants.eTHIS_PRODUCT4), MessageBoxButtons.OK, MessageBoxIcon.Error);
				certificateImportControl.Certificate = null;
			}
		}

		private void HeaderBindingSource_AddingNew(object sender, AddingNewEventArgs e)
		{
			// Rows added in the grid are built by the project with an empty Guid, not by the
			// binding source's default construction.
			e.NewObject = _bo.DataModel.Project.CreateHeader(Guid.Empty);
		}

		/// <summary>
		/// None of the four radio handlers reads Checked, so each also runs when its button is
		/// cleared. The panel layout left behind depends on which button's event fires last, and
		/// the controller is notified for every event.
		/// </summary>
		private void noAuthenticationBox_CheckedChanged(object sender, System.EventArgs e)
		{
			windowsAuthenticationDetails.Visible=false;
			basicDigestAuthenticationDetails.Visible=false;
			certificateImportControl.Visible = false;
			testAuthenticationButton.Visible = true;

            _controller.OnAuthenticationModeChanged();

        }

		private void basicAuthenticationBox_CheckedChanged(object sender, System.EventArgs e)
		{
			windowsAuthenticationDetails.Visible=false;
			basicDigestAuthenticationDetails.Visible=true;
			certificateImportControl.Visible = false;
            testAuthenticationButton.Visible = true;
            _controller.OnAuthenticationModeChanged();


        }
		
		/// <summary>
		/// Unlike the other three handlers, this one leaves testAuthenticationButton as the
		/// previous handler set it.
		/// </summary>
		private void windowsAuthenticationBox_CheckedChanged(object sender, System.EventArgs e)
		{
			windowsAuthenticationDetails.Visible=true;
			basicDigestAuthenticationDetails.Visible=false;
			certificateImportControl.Visible = false;
            _controller.OnAuthenticationModeChanged();


        }

        private void x509AuthenticationBox_CheckedChanged(object sender, System.EventArgs e)
        {
            windowsAuthenticationDetails.Visible = false;
            basicDigestAuthenticationDetails.Visible = false;
            certificateImportControl.Visible = true;
            testAuthenticationButton.Visible = true;
            _controller.OnAuthenticationModeChanged();


        }

        private void WSDLWebServiceConfigurationForm_Load(object sender, System.EventArgs e)
		{
			// The controller runs first; the rest only overwrites the designer's placeholder texts
			// with localized ones.
			_controller.OnLoad();
			//Labels
			
			//General
			generaltabPage.Text = Language.Text(LanguageConstants.WSDLConfigGeneralText);
			Gennamelabel.Text = Language.Text(LanguageConstants.WSDLConfigNameText);
			Gendesclabel.Text = Language.Text(LanguageConstants.WSDLConfigDescText);
			
			//EndPoints
			endpointstabPage.Text = Language.Text(LanguageConstants.WSDLConfigEndpoints);
			endpointgroupBox.Text = Language.Text(LanguageConstants.WSDLConfigPortEndpointText);
			endpointInflabel.Text = Language.Text(LanguageConstants.WSDLConfigMultipleEndpointText);
			endpointlabel.Text = Language.Text(LanguageConstants.WSDLConfigPortEndpointText);
			WSURLgroupBox.Text = Language.Text(LanguageConstants.WSDLConfigWSURLgroupText);
			URLInflabel.Text = Language.Text(LanguageConstants.WSDLConfigWSURLInflabelText);
			URLInf2label.Text = Language.Text(LanguageConstants.WSDLConfigWSURLInf2labelText);
			overrideWebServiceURL.Text = Language.Text(LanguageConstants.WSDLOverrideWSURLText);
			
			//Operations
			operationstabPage.Text = Language.Text(LanguageConstants.WSDLConfigOperations);
			//Constants
			constantstabPage.Text = Language.Text(LanguageConstants.WSDLConfigConstants);

            // Authentication
            authenticationtabPage.Text = Language.Text(LanguageConstants.WSDLConfigAuthentication);
			tipAuthGen.TipText= Language.Text(LanguageConstants.WSDLConfigGenreralTip);
			tipAuthTest.TipText= Language.Text(LanguageConstants.WSDLConfigTestTip);
			AuthenticationDetails.Text = Language.Text(LanguageConstants.WSDLConfigDetails);
			noAuthenticationBox.Text= Language.Text(LanguageConstants.WSDLConfigNoAuthText);
			basicAuthenticationBox.Text= Language.Text(LanguageConstants.WSDLConfigBasicText);
			windowsAuthenticationBox.Text= Language.Text(LanguageConstants.WSDLConfigWindowsText);
			testAuthenticationButton.Text = Language.Text(LanguageConstants.WSDLConfigTest);
            x509AuthenticationBox.Text = Language.Text(LanguageConstants.CertificateCredential);

			operations.SingleTipText = Language.Text(LanguageConstants.WSDLConfigSingleTip);
			operations.MultipleTipText = Language.Text(LanguageConstants.WSDLConfigMultipleTip);

			operations.SingleGroupName = Language.Text(LanguageConstants.WSDLConfigBuiltInOperations);

			useOldStyleWrappers.Text = Language.Text(LanguageConstants.WSDLConfigUseOldStyleWrappers);
			useMtomSoapMessageEncoding.Text = Language.Text(LanguageConstants.WSDLConfigUseMtomMessageEncoding);

			//Cookies
			gbCookieMapping.Text = Language.Text(LanguageConstants.CookieMapping);
			cbAllowCookieMapping.Text = Language.Text(LanguageConstants.CookieMappingAllow);

			//Headers
			requestHeadersTabPage.Text = Language.Text(LanguageConstants.WSDLConfigRequestHeaders);
			soapHeadersTabPage.Text = Language.Text(LanguageConstants.WSDLConfigSoapHeaders);
			gbSoapHeaders.Text = Language.Text(LanguageConstants.WSDLConfigCustomSoapHeaders);
			advancedTip.TipText = Language.Text(LanguageConstants.WSDLConfigCustomSoapHeadersTip);

			httpHeadersTabPage.Text = Language.Text(LanguageConstants.WSDLConfigHTTPRequestHeaders);
			headerNameColumn.HeaderText = Language.Text(LanguageConstants.LanrinexHeaderName);
			headerAllowMappingColumn.HeaderText = Language.Text(LanguageConstants.LanrinexAllowMapping);
			headerColumn.HeaderText = Language.Text(LanguageConstants.Header);

			//Other
			ckEnableLogging.Text = Language.Text(LanguageConstants.LanrinexExtendedLoggingEnabled);
			Text=Language.Text(LanguageConstants.WSDLFormTitle);
			gbHeaders.Text=Language.Text(LanguageConstants.WSDLConfigCustomHttpHeaders);
			tcHeaders.TipText = Language.Text(LanguageConstants.WSDLConfigCustomHttpHeadersTip);

			// If BindingObject.DataSource is not a WSDLWebServiceConfigurationBindingObject, the
			// cast gives null and reading DataModel throws.
			operations.WebService = (BindingObject.DataSource as WSDLWebServiceConfigurationBindingObject).DataModel;
			
			//Authentication options
			if (_bo.AuthMode == WsdlWebService.WsdlAuthModeEnum.BasicDigest)
			{
				// The credentials go into the panel before the radio button is checked, so the
				// panel is already filled when its handler makes it visible. Each cast throws
				// InvalidCastException if the parameter is not a SimpleParameter.
				basicDigestAuthenticationDetails.Username = ((SimpleParameter)_bo.AuthenticationParameters.Username).Value;
				basicDigestAuthenticationDetails.Password = ((SimpleParameter)_bo.AuthenticationParameters.Password).Value;
				basicDigestAuthenticationDetails.Mode = _bo.BasicDigestAuthMode;
				basicAuthenticationBox.Checked = true;
			}
			else if (_bo.AuthMode == WsdlWebService.WsdlAuthModeEnum.Windows)
			{
				windowsAuthenticationDetails.Username = ((SimpleParameter)_bo.AuthenticationParameters.Username).Value;
				windowsAuthenticationDetails.Password = ((SimpleParameter)_bo.AuthenticationParameters.Password).Value;
				windowsAuthenticationDetails.Domain = ((SimpleParameter)_bo.AuthenticationParameters.Domain).Value;

				// For example, an empty stored username gives SpecifyLogonCredentails false, and
				// then AuthWinTransparent becomes true.
				if (!String.IsNullOrEmpty(windowsAuthenticationDetails.Username))
				{
					windowsAuthenticationDetails.SpecifyLogonCredentails = true;
				}
				else
				{
					windowsAuthenticationDetails.SpecifyLogonCredentails = false;
				}

				_bo.AuthWinTransparent = !windowsAuthenticationDetails.SpecifyLogonCredentails;

				windowsAuthenticationBox.Checked = true;
			}
			else if (_bo.AuthMode == WsdlWebService.WsdlAuthModeEnum.X509Certificate)
			{
				// The certificate goes into the control after the radio button is checked. This
				// assignment may also raise the control's PropertyChanged handler above.
				x509AuthenticationBox.Checked = true;
				certificateImportControl.Certificate = _bo.X509Certificate;
			}

			if (String.IsNullOrEmpty(_bo.URL))	// in case we didn't detect URL
			{
				// The Text binding to URL is removed first; otherwise it could put the empty URL
				// back over the message.
				if (URLlabel.DataBindings["Text"] != null)
				{
					URLlabel.DataBindings.Remove(URLlabel.DataBindings["Text"]);
				}
				URLlabel.Text = Language.Text(LanguageConstants.WSDLConfigNoURLdetected);
				// With no detected URL, a custom URL becomes mandatory. Disabling the checkbox
				// stops the user from turning the override off.
				_bo.UseCustomWebServiceURL = true;
				overrideWebServiceURL.Enabled = false;
			}

            // The designer only gave the binding source a type; the real header list is attached
            // here, once the binding object has been loaded.
            headerBindingSource.DataSource = _bo.GlobalHttpHeaders;

        }

		public void ResetDataSources()
		{
			// Rebinds the grid so it follows a new collection if GlobalHttpHeaders now returns a
			// different one.
			headerBindingSource.DataSource = _bo.GlobalHttpHeaders;
		}

		private void overrideWebServiceURL_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckBox box=sender as CheckBox;

			// Keeps the URL box in step with the checkbox at once; overridenURL also has its own
			// Enabled binding to UseCustomWebServiceURL. The handler expects a CheckBox sender,
			// otherwise box is null.
			overridenURL.Enabled=box.Checked;
		}

		private void onMultiPreRemove(object sender,PreRemoveEventArgs e)
		{
			// If the controller returns false, the operation stays in the list.
			e.CancelRemove=!_controller.OnMultiPreRemove(e.OperationId);
		}

		private void onSinglePreAvailableChange(object sender,PreAvailableChangeEventArgs e)
		{
			// The controller gets the operation id and the proposed new available state, and can
			// refuse the change.
			e.CancelStateChange=!_controller.OnSinglePreAvailableChange(e.OperationId,e.AvailableFlagNewState);
		}

		private void onMultiplePreAvailableChange(object sender,PreAvailableChangeEventArgs e)
		{
			e.CancelStateChange=!_controller.OnMultiplePreAvailableChange(e.OperationId,e.AvailableFlagNewState);
		}

		public override void RefreshUI()
		{
			base.RefreshUI();
			// The operations control is refreshed explicitly after the base refresh.
			operations.RefreshUI();
		}

		protected override void OnOkButton()
		{
            // Tells the controller about the authentication mode again, so it sees the radio state
            // as it is at confirmation before the base OK handling runs.
            _controller.OnAuthenticationModeChanged();
            base.OnOkButton();
			
		}

		private void testAuthenticationButton_Click(object sender, System.EventArgs e)
		{
			// Starts the authentication test in the controller; the form only forwards the click.
			_controller.OnTest();
		}

		private void operations_SingleEdit(object sender, System.EventArgs e)
		{
			// Raised by the operations control for its built-in operations list; the controller
			// does the editing.
			_controller.OnSingleEdit();
		}
	}
}
