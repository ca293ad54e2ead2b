/*
 * Wraps one configured WSDL operation so it can be called at runtime. The constructor loads
 * top-level and service constants into a namespace resolver and reads a SOAP version from the
 * registry. InitialiseOp then generates and compiles a client assembly from the stored WSDLs and
 * schemas, either through ServiceDescriptionImporter or through the System.ServiceModel
 * WsdlImporter, and wraps it in an assembly wrapper. LoadCallData builds a caller against the
 * chosen or overridden address and loads the request XML. DoCall runs the call and copies the
 * output and error XML into fields that the properties return. Each step uses state set by the one
 * before, so the order is constructor, InitialiseOp, LoadCallData, DoCall.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Discovery;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Runtime.Serialization;

using solvelio.Interfaces;

using TIAPI.StrongTypes;


using Lanrinex;

using Tool.Interfaces;
using Tool.Interfaces.Runtime;

using Binding = System.ServiceModel.Channels.Binding;
using ServiceDescription = System.Web.Services.Description.ServiceDescription;

namespace Tool.Classes.Runtime
{
	class WsdlOperationWrapper : ISendWebServiceMessage, IWebServiceOperationCall, IWebServiceRuntimeStatusInformation
	{
		//Internal Variables
		private Lanrinex.WsdlOperation _thisOperation;
		/// <summary>
		/// Parent service of the operation; it supplies the URL, constants, authentication
		/// settings, endpoint selection and embedded WSDLs.
		/// </summary>
		private Lanrinex.WsdlWebService _thisWebService;
		private Lanrinex.Lanrinex _thisLanrinex;

		private TIAPI.StrongTypes.IStoreEntry _stepData;
		private TIAPI.StrongTypes.IStoreEntry _globalData;
		private TIAPI.StrongTypes.IStatusUpdater _statusUpdater;
		private TIAPI.StrongTypes.ILogger _logger;

		IWebServiceNamespaceResolver _webServiceNamespaceResolver;

		/// <summary>
		/// Constants dictionaries taken from the resolver; the constructor writes configuration
		/// constants into them.
		/// </summary>
		Dictionary<string, string> _thisMultiServiceConstants;
		Dictionary<string, string> _thisServiceConstants;

		/// <summary>
		/// Filled only on the System.ServiceModel path by GenerateServiceReferenceAssembly, and
		/// read afterwards by the endpoint and binding selection methods.
		/// </summary>
		Collection<Binding> _bindings;
		ServiceEndpointCollection _endpoints;
		/// <summary>
		/// Created in InitialiseOp. DoCall, LoadCallData, Cookies and the authentication setup all
		/// go through it, so they need InitialiseOp to have run first.
		/// </summary>
		IWebServiceAssemblyWrapper _thisWebServiceAssemblyWrapper;

		/// <summary>
		/// Set only on the non-old-style path, where they feed ConstructCaller.
		/// </summary>
		ServiceEndpoint _chosenEndpoint;
		Binding _chosenBinding;

		string _serviceClientName;

		/// <summary>
		/// Chooses web-reference generation (true) or System.ServiceModel generation (false);
		/// InitialiseOp sets it from configuration.
		/// </summary>
		bool _useOldStyleWebReference;
		/// <summary>
		/// Copied from the assembly wrapper after every DoCall, including calls that throw.
		/// </summary>
		string _outputXml;
		string _errorXml;
		string _cookies;
		/// <summary>
		/// Stays Default unless the registry holds "1.1" or "1.2"; it reaches the caller only on
		/// the old-style path.
		/// </summary>
		SoapProtocolVersion _soapVersion = SoapProtocolVersion.Default;

        /// <summary>
        /// Prepares the resolver so that later ExpandText calls see the configured constants and
        /// the service URL.
        /// </summary>
        public WsdlOperationWrapper(Lanrinex.WsdlOperation thisOperation, Lanrinex.Lanrinex thisLanrinex, solvelio.Interfaces.IWebServiceNamespaceResolverFactory resolverFactory)
		{ 
			//Constructor (!)
			//Sets up useful internal references for later
			//Sets up constant mappings between Service Configuration and UniQueue.
			_thisOperation = thisOperation;
			_thisLanrinex = thisLanrinex;
			_thisWebService = _thisOperation.ParentWebService;
			_useOldStyleWebReference = false;
			_webServiceNamespaceResolver = resolverFactory.CreateInstance();

			//Setup the contant mappings...
			//First the service level...
			_thisMultiServiceConstants = _webServiceNamespaceResolver.ThisMultiService.Constants;
			// The indexer assignment overwrites an existing entry, so a configured constant
			// replaces a same-named one in the resolver, and a later duplicate in the list wins.
			foreach (ExportParameter c in _thisLanrinex.Constants)
			{
				_thisMultiServiceConstants[c.Name] = c.Value;
			}

			//Now the configuration level..
			_thisServiceConstants = _webServiceNamespaceResolver.ThisService.Constants;
			// Same overwrite rule at service level, kept in a separate dictionary from the
			// top-level constants.
			foreach (ExportParameter c in _thisWebService.Constants)
			{
				_thisServiceConstants[c.Name] = c.Value;
			}

			_webServiceNamespaceResolver.ThisService.URL = _thisWebService.Url.Value;

			// Read once here and reused for every call.
			_soapVersion = this.ReadSoapVersion(_thisLanrinex.Name, _thisWebService.Name);
		}

		#region ISendWebServiceMessage Members

		/// <summary>
		/// The finally block copies ErrorXml and OutputXml even when the wrapper throws, so a
		/// caller that catches the exception can still read the error XML.
		/// </summary>
		public void DoCall()
		{
			WebServiceRuntimeTracer.Tracer.InfoTrace("Pre-DoCall()");
			try
			{
				_thisWebServiceAssemblyWrapper.DoCall();
			}
			finally
			{
				_errorXml = _thisWebServiceAssemblyWrapper.ErrorXml;
				_outputXml = _thisWebServiceAssemblyWrapper.OutputXml;
			}
			WebServiceRuntimeTracer.Tracer.InfoTrace("Post-DoCall()");
		}

		/// <summary>
		/// Stores the runtime services, builds Options, generates and compiles the client assembly,
		/// creates the assembly wrapper, then applies authentication and binding defaults.
		/// </summary>
		public void InitialiseOp(TIAPI.StrongTypes.IStoreEntry stepData, TIAPI.StrongTypes.IStoreEntry globalData, TIAPI.StrongTypes.IStatusUpdater statusUpdater, TIAPI.StrongTypes.ILogger logger, XmlSchemaSet resolvedOperationSchema, IConfigurationCollectionFactory ccFactory, IWebServiceNamespaceResolverFactory resolverFactory)
		{
			_stepData = stepData;
			_globalData = globalData;
			_statusUpdater = statusUpdater;
			_logger = logger;
			// Each input schema is serialised to a string only so it can be traced.
			foreach (XmlSchema s in resolvedOperationSchema.Schemas())
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				System.IO.StringWriter writer = new System.IO.StringWriter(builder);
				s.Write(writer);
				WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising Wsdl Operation, input schema:", builder.ToString());
			}
			WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising Wsdl Operation, output schema:", _thisOperation.OutputMessageSchema.Value);

			// Validation problems while reading the output schema only reach the trace; they do
			// not stop initialisation.
			ValidationEventHandler eventHandler = new ValidationEventHandler(XSDValidationEventHandler);
			XmlSchema outputMessageSchema = new XmlSchema();
			outputMessageSchema = XmlSchema.Read(new StringReader(_thisOperation.OutputMessageSchema.Value), eventHandler);
			XmlSchemaSet outputVSchemaSet = new XmlSchemaSet();
			outputVSchemaSet.Add(outputMessageSchema);

			// Options collects the WSDLs, imported schemas and input and output schemas that both
			// generation paths read.
			Options opts = new Options(_thisOperation);

            opts.Wsdls = _thisWebService.EmbeddedWsdls;
            opts.ImportedSchemas = _thisWebService.ImportedSchemas;
			opts.InputMessageSchema = resolvedOperationSchema;
			opts.OutputMessageSchema = outputVSchemaSet;

			// Any exception while reading the flag falls back to the System.ServiceModel path.
			try
			{
				_useOldStyleWebReference = _thisWebService.UseOldStyleWrappers;
			}
			catch (Exception)
			{
				_useOldStyleWebReference = false;
			}
			if (_useOldStyleWebReference)
			{
				// Generation also sets _serviceClientName from the WSDL service name, so the
				// cleaning step must come after it.
				Assembly asm = GenerateWebReferenceAssembly(opts);
				_serviceClientName = CleanWebServiceClientName(_serviceClientName);
				_thisWebServiceAssemblyWrapper = new WebServiceOldStyleAssemblyWrapper(asm, _serviceClientName, opts);
			}
			else
			{
				// Generation fills _endpoints and _bindings, which the next two calls read, so
				// this order is needed.
				Assembly asm = GenerateServiceReferenceAssembly(opts);
				_chosenEndpoint = SelectChosenEndpoint();
				_chosenBinding = ChooseFirstMatchingBindingForChosenEndpoint();
				// For example, contract "IOrders" gives "IOrdersClient", which is then reduced to
				// word characters.
				_serviceClientName = _chosenEndpoint.Contract.Name + "Client";
				_serviceClientName = CleanWebServiceClientName(_serviceClientName);

				// The port name passed on is the contract name, not the endpoint name.
				opts.PortName = _chosenEndpoint.Contract.Name;

				try
				{
					_thisWebServiceAssemblyWrapper = new WebServiceAssemblyWrapper(asm, _serviceClientName, opts);
				}
				catch (NamedServiceClientNotFoundException e)
				{
					// XMLSpy generates web reference assemblies where the Client class does not begin wiith an 'I'
					if (_serviceClientName[0] == 'I')
					{
						WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", "Trying alternate service client name");
						_serviceClientName = _serviceClientName.Substring(1);
						_thisWebServiceAssemblyWrapper = new WebServiceAssemblyWrapper(asm, _serviceClientName, opts);
					}
					else
					{
						throw e;
					}
				}
			}
			// Both steps run last because they need the wrapper and the chosen binding.
			SetCallerAuthentication();
			SetupDefaultBindingSettings();
		}

		/// <summary>
		/// Builds a new caller on each invocation, then loads the request XML and cookies into it.
		/// </summary>
		public void LoadCallData(String xmlCallData, Stream documentStream, String documentContentType, string cookies)
		{
			_thisWebServiceAssemblyWrapper.AllowCookiesMapping = _thisWebService.AllowCookieMapping;
			if (_useOldStyleWebReference)
			{
				// An empty URI is passed when no override is configured.
				string endpointUri = "";
				if (_thisWebService.OverrideWebServiceUrl)
				{
					// The override URL goes through ExpandText, so it can refer to the constants
					// loaded in the constructor.
					endpointUri = _webServiceNamespaceResolver.ExpandText(_thisWebService.OverriddenWebServiceUrl.Value, false);
				}
				((WebServiceOldStyleAssemblyWrapper)_thisWebServiceAssemblyWrapper).ConstructCaller(endpointUri, _soapVersion);
			}
			else
			{
				// Without an override, the address imported from the WSDL for the chosen endpoint
				// is used.
				EndpointAddress endpointAddress = _chosenEndpoint.Address;
				if (_thisWebService.OverrideWebServiceUrl)
				{
					endpointAddress = new EndpointAddress(_webServiceNamespaceResolver.ExpandText(_thisWebService.OverriddenWebServiceUrl.Value, false));
				}
				((WebServiceAssemblyWrapper)_thisWebServiceAssemblyWrapper).ConstructCaller(_chosenBinding, endpointAddress);
			}
			_thisWebServiceAssemblyWrapper.LoadCallData(xmlCallData, cookies);
		}

		public string OutputXmlSchema
		{
			get
			{
				throw new System.NotImplementedException("OutputXmlSchema is not supported on the WsdlOperationWrapper. Read from the Step Configuration");
			}
		}


		public string OutputXml
		{
			get
			{
				return _outputXml;
			}
		}

		public string ErrorXml
		{
			get
			{
				return _errorXml;
			}
		}

		/// <summary>
		/// No document output is produced: the stream is null and the content type is empty.
		/// </summary>
		public Stream OutputDocumentStream
		{
			get { return null ; }
		}

		public string OutputDocumentContentType
		{
			get { return @""; }
		}

		public string InputXmlSchema
		{
			get
			{
				return _thisOperation.InputMessageSchema.Value;
			}
		}

		public bool AllowCookieMapping
		{
			get
			{
				return _thisOperation.ParentWebService.AllowCookieMapping;
			}
		}

		/// <summary>
		/// Read from the assembly wrapper, so it needs InitialiseOp to have run.
		/// </summary>
		public string Cookies
		{
			get
			{
				return _thisWebServiceAssemblyWrapper.Cookies;
			}
		}

		#endregion

		#region IWebServiceOperationCall Members

		public int TotalCalls { get ; set; }

		public int ThisCallNo { get ; set; }

		#endregion
		#region ITestWebServiceOperationCall Members

		/// <summary>
		/// Runs LoadCallData and DoCall with no cookies or document and returns the response XML;
		/// InitialiseOp must have run first.
		/// </summary>
		public string DoSampleCall(string xmlCallData)
		{
			LoadCallData(xmlCallData, null, null, null);
			DoCall();
			return _outputXml;
		}

		public string OperationName
		{
			get { return _thisOperation.Name; }
		}

		#endregion

        #region Authentication
		/// <summary>
		/// Maps the configured authentication mode onto the assembly wrapper. Credentials go
		/// through ExpandText, so they can use constants.
		/// </summary>
		private void SetCallerAuthentication()
		{
            BindingHelper helper = new BindingHelper(_chosenBinding);

			switch (_thisWebService.AuthMode)
			{
                case WsdlWebService.WsdlAuthModeEnum.NegotiateWindows:
                    helper.SetupWindowsAuthentication();
					// Named Windows credentials are chosen if any one of username, password or
					// domain is non-empty. For example, only a domain set still selects the named
					// form; with all three empty the transparent form is set.
					if (_thisWebService.Authentication.Username.Value != null && _thisWebService.Authentication.Username.Value != string.Empty
						|| _thisWebService.Authentication.Password.Value != null && _thisWebService.Authentication.Password.Value != string.Empty
						|| _thisWebService.Authentication.Domain.Value != null && _thisWebService.Authentication.Domain.Value != string.Empty)
					{
						_thisWebServiceAssemblyWrapper.SetNamedWindowsAuthentication(_webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Username.Value), _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Password.Value), _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Domain.Value));
					}
					else
					{
						_thisWebServiceAssemblyWrapper.SetTransparentWindowsAuthentication();
					}
					break;
				case WsdlWebService.WsdlAuthModeEnum.DigestBasic:
                    // The binding's credential type, as read by BindingHelper, decides the scheme;
                    // any type other than Digest gives basic.
                    if(helper.AuthenticationType == System.ServiceModel.HttpClientCredentialType.Digest)
                    {
                        _thisWebServiceAssemblyWrapper.SetDigestAuthentication(_webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Username.Value), _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Password.Value));
                    }
                    else
                    {
						_thisWebServiceAssemblyWrapper.SetBasicAuthentication(_webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Username.Value), _webServiceNamespaceResolver.ExpandText(_thisWebService.Authentication.Password.Value));
                    }
					break;
				// Modes without a case also fall out of the switch with nothing set.
				case WsdlWebService.WsdlAuthModeEnum.None:
					break;
			}
		}
        #endregion

        #region Binding

        /// <summary>
        /// Sets up the default binding settings on the choses
		/// binding to make the interop work.
        /// </summary>
        private void SetupDefaultBindingSettings()
        {
            BindingHelper helper = new BindingHelper(_chosenBinding);
            helper.SetupDefaultBindingSettings();
        }
        #endregion

        #region Web Reference

        /// <summary>
        /// A single imported endpoint is used whatever its name. Otherwise the name must equal
        /// SelectedEndPoint exactly, and with no match, or no endpoints at all, an exception is
        /// thrown.
        /// </summary>
        private ServiceEndpoint SelectChosenEndpoint()
		{
			if (_endpoints.Count == 1)
				return _endpoints[0];
			else
			{
				foreach (ServiceEndpoint se in _endpoints)
				{
					if (se.Name == _thisWebService.SelectedEndPoint)
					{
						return se;
					}
				}
				throw new Exception("the selected endpoint does not exist");
			}
		}

		/// <summary>
		/// Returns the first imported binding whose Scheme equals the chosen endpoint's binding
		/// scheme, so an https endpoint takes the first https binding. With no match the last
		/// binding is returned.
		/// </summary>
		private Binding ChooseFirstMatchingBindingForChosenEndpoint()
		{
			foreach (Binding b in _bindings)
			{
				if (b.Scheme == _chosenEndpoint.Binding.Scheme)
				{
					WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", string.Format("choosing binding {0} for endpoint {1}", b.Name, _chosenEndpoint.Name));
					return b;
				}
			}
			return _bindings[_bindings.Count - 1];
		}


		private static void XSDValidationEventHandler(object sender, ValidationEventArgs e)
		{
			WebServiceRuntimeTracer.Tracer.DebugTrace("Output Schema Validation Event", e.Message);
		}
		
		/// <summary>
		/// Removes encoded spaces first, then every non-word character. For example,
		/// "My_x0020_Service-Client" becomes "MyService-Client" and then "MyServiceClient";
		/// underscores survive because they count as word characters.
		/// </summary>
		private string CleanWebServiceClientName(string webServiceClientName)
		{
			string newName = webServiceClientName.Replace("_x0020_", "");
			return System.Text.RegularExpressions.Regex.Replace(newName, @"[^\w]", "");
		}


		/// <summary>
		/// Builds Soap client proxy code with ServiceDescriptionImporter, compiles it in memory and
		/// returns the assembly.
		/// </summary>
		private Assembly GenerateWebReferenceAssembly(Options opts)
		{
			ServiceDescriptionImporter importer = new ServiceDescriptionImporter();

            foreach (ServiceDescription wsdl in opts.ServiceDescriptions)
            {
                importer.AddServiceDescription(wsdl, null, null);
                // Each WSDL with a named first service overwrites the client name, so the last
                // such WSDL decides the class looked up later.
                if (wsdl.Services.Count > 0 && wsdl.Services[0].Name != null && wsdl.Services[0].Name != String.Empty)
                {
                    _serviceClientName = wsdl.Services[0].Name;
                }
            }
			
			foreach (XmlSchema schema in opts.XmlSchemas)
			{
				importer.Schemas.Add(schema);
			}

			importer.Style = ServiceDescriptionImportStyle.Client;
			importer.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;

			CodeNamespace code = new System.CodeDom.CodeNamespace();
			CodeCompileUnit unit = new System.CodeDom.CodeCompileUnit();
			unit.Namespaces.Add(code);

			ServiceDescriptionImportWarnings warnings = 0;
			try
			{
				importer.ProtocolName = "Soap";
				warnings = importer.Import(code, unit);
			}
			catch (ArgumentException e)
			{
				throw e;
			}
			// Any import warning at all is treated as invalid WSDL; only a result of zero warnings
			// is compiled.
			if (warnings == 0)
			{
				CodeDomProvider compiler = CodeDomProvider.CreateProvider("CSharp");

				string[] referenced_assemblies = {
												     "System.Web.Services.dll", 
												     "System.Xml.dll",
												     "System.Data.dll"
											     };
				CompilerParameters parms = new CompilerParameters(referenced_assemblies);
				CompilerResults results = compiler.CompileAssemblyFromDom(parms, unit);

				// The first entry in Errors throws. That collection holds warnings as well as
				// errors, so a warning also fails here.
				foreach (CompilerError ce in results.Errors)
				{
					throw new Exception(string.Format("Compilation Error Creating Assembly: {0}", ce.ErrorText));
				}
				return results.CompiledAssembly;
			}
			else
			{
				throw new Exception("Invalid WSDL");
			}
		}

		/// <summary>
		/// Packs every WSDL and then every schema into one MetadataSet, using one running index,
		/// and hands it to the other overload.
		/// </summary>
		private Assembly GenerateServiceReferenceAssembly(Options opts)
		{
			WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", "Generating assembly from wsdls");

            MetadataSection[] metadataSections = new MetadataSection[opts.ImportedSchemas.Count + opts.Wsdls.Count];
			int i = 0;

			foreach (ServiceDescription description in opts.ServiceDescriptions)
			{
				metadataSections[i++] = MetadataSection.CreateFromServiceDescription(description);
			}

			WebServiceRuntimeTracer.Tracer.DebugTrace("Importing Schemas", string.Format("importing {0} schemas", opts.ImportedSchemas.Count));
			foreach (XmlSchema schema in opts.XmlSchemas)
			{
				metadataSections[i++] = MetadataSection.CreateFromSchema(schema);
			}
			MetadataSet metadata = new MetadataSet(metadataSections);

            return this.GenerateServiceReferenceAssembly(metadata);
		}

        /// <summary>
        /// Imports contracts, bindings and endpoints with WsdlImporter. It then generates client
        /// code for each contract, compiles it and returns the assembly, keeping bindings and
        /// endpoints in fields for selection.
        /// </summary>
        private Assembly GenerateServiceReferenceAssembly(MetadataSet metadata)
        {
            WsdlImporter wsdlImporter = new WsdlImporter(metadata);
            
            CodeCompileUnit codeCompileUnit = new CodeCompileUnit();

            CodeDomProvider compiler = CodeDomProvider.CreateProvider("CSharp");
            // The importer state is added before any Import call so the serializer and
            // data-contract options apply to the generated types.
            AddStateXmlSerializerImportOptions(compiler, wsdlImporter, codeCompileUnit);
            AddStateXsdDataContractImporter(compiler, wsdlImporter, codeCompileUnit);

            ServiceContractGenerator generator = new ServiceContractGenerator(codeCompileUnit);
            IEnumerable<ContractDescription> contract = wsdlImporter.ImportAllContracts();

            // Stored in fields; SelectChosenEndpoint and
            // ChooseFirstMatchingBindingForChosenEndpoint read them after this returns.
            _bindings = wsdlImporter.ImportAllBindings();
            _endpoints = wsdlImporter.ImportAllEndpoints(); ;

			// Import errors throw only when they leave no endpoints or no bindings. The exception
			// text joins every error message, one per line.
			if ((_endpoints.Count == 0 || _bindings.Count == 0) && wsdlImporter.Errors.Count > 0)
			{
				System.Text.StringBuilder metadataBuilder = new System.Text.StringBuilder();
				foreach (MetadataConversionError metadataConversionError in wsdlImporter.Errors)
				{
					WebServiceRuntimeTracer.Tracer.DebugTrace("Wsdl Import Error", metadataConversionError.Message);
					metadataBuilder.AppendLine(metadataConversionError.Message);
				}
				throw new Exception(metadataBuilder.ToString());
			}

            foreach (ContractDescription operationContract in contract)
            {
                WebServiceRuntimeTracer.Tracer.DebugTrace("Initialising", string.Format("Generating code reference for contract {0}", operationContract.Name));
                generator.GenerateServiceContractType(operationContract);
            }
            // Any code generation error throws, with all messages joined one per line.
            if (generator.Errors.Count != 0)
            {
                System.Text.StringBuilder errorBuilder = new System.Text.StringBuilder();
				foreach (MetadataConversionError metadataConversionError in generator.Errors)
				{
					WebServiceRuntimeTracer.Tracer.DebugTrace("Wsdl Import Error", metadataConversionError.Message);
					errorBuilder.AppendLine(metadataConversionError.Message);
				}
                throw new Exception(errorBuilder.ToString());
            }
            CompilerParameters options = new CompilerParameters(
                    new string[] { 
                            "System.Web.Services.dll",
                            "System.Xml.dll",
                            "System.ServiceModel.dll"
                        });

            //default windows service model paths
            options.CompilerOptions = string.Format(@" /lib:{0}", @"""C:\Program Files\Reference Assemblies\Microsoft\Framework\v3.0""");
            // Every entry in Errors throws here, warnings included, with all texts joined.
            CompilerResults results = compiler.CompileAssemblyFromDom(options, generator.TargetCompileUnit);

            if (results.Errors.Count != 0)
            {
                System.Text.StringBuilder errorBuilder = new System.Text.StringBuilder();
				foreach (CompilerError compilationError in results.Errors)
				{
					WebServiceRuntimeTracer.Tracer.DebugTrace("Compile web service assembly error", compilationError.ErrorText);
					errorBuilder.AppendLine(compilationError.ErrorText);
				}
                throw new Exception(errorBuilder.ToString());
            }

            return results.CompiledAssembly;
        }

		/// <summary>
		/// Tries the subkey named after the service first and falls back to the top-level name only
		/// when that key is missing. An existing key without a usable value returns Default and
		/// does not fall back.
		/// </summary>
		private System.Web.Services.Protocols.SoapProtocolVersion ReadSoapVersion(string topLevelWebServiceConfigName, string webServiceConfigName)
		{
			System.Web.Services.Protocols.SoapProtocolVersion ver = System.Web.Services.Protocols.SoapProtocolVersion.Default;
			string keyName = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\WebServiceParameters\";

			using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(String.Format(@"{0}{1}",keyName, webServiceConfigName), false))
			{
				if (regkey == null)
				{
					using (Microsoft.Win32.RegistryKey regkey2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(String.Format(@"{0}{1}",keyName, topLevelWebServiceConfigName), false))
					{
						if (regkey2 == null)
						{
							return ver;
						}
						else
						{
							ver = this.ReadSettingsFromKey(regkey2);
						}
					}
				}
				else
				{
					ver = this.ReadSettingsFromKey(regkey);
				}
			}
			return ver;
		}

		/// <summary>
		/// Maps "1.2" to Soap12 and "1.1" to Soap11. A missing value or any other text gives
		/// Default, and so does a non-string value, because the cast throws and the catch returns
		/// Default.
		/// </summary>
		private System.Web.Services.Protocols.SoapProtocolVersion ReadSettingsFromKey(Microsoft.Win32.RegistryKey key)
		{
			System.Web.Services.Protocols.SoapProtocolVersion ver = System.Web.Services.Protocols.SoapProtocolVersion.Default;

			string tagValue = "";
			string subKeyName = @"SoapProtocolVersion";
			try
			{
				tagValue = (string)key.GetValue(subKeyName);
				if (tagValue == null)
				{
					return ver;
				}
				if (tagValue == "1.2")
				{
					ver = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
				}
				else if (tagValue == "1.1")
				{
					ver = System.Web.Services.Protocols.SoapProtocolVersion.Soap11;
				}

				return ver;
			}
			catch (Exception)
			{
				return System.Web.Services.Protocols.SoapProtocolVersion.Default;
			}
		}
		#endregion

		#region Adding State

        /// <summary>
        /// Adds state to the WsdlImporter being used to generate the assembly so that the XmlSerializer's type mappings 
        /// generate a call-level xml mapping that matches that generated by the original 'Add web reference...' VS.NET functionality:
        /// 
        /// for example, string[] parameters are called "customer-elapsed-time-seconds" rather than "ArrayOfString".
        /// 
        /// Thanks: http://msdn.microsoft.com/msdnmag/issues/06/04/MetadataToCode/
        /// </summary>
        /// <param name="importer">The WsdlImporter being used to generate the call-level assembly</param>
        /// <param name="codeCompileUnit">The CodeCompileUnit object where the call-level assembly is being stored before compilation</param>
        private static void AddStateXmlSerializerImportOptions(System.CodeDom.Compiler.CodeDomProvider compiler, WsdlImporter importer, CodeCompileUnit codeCompileUnit)
        {
            XmlSerializerImportOptions xmlSerOptions = new XmlSerializerImportOptions(codeCompileUnit);
            xmlSerOptions.WebReferenceOptions = new System.Web.Services.Description.WebReferenceOptions();

            // GenerateOrder gives generated members explicit order, so serialised element order
            // follows the schema.
            xmlSerOptions.WebReferenceOptions.CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties | System.Xml.Serialization.CodeGenerationOptions.GenerateOrder;
            // Registers the DataSet schema importer extensions so that schemas describing DataSets
            // map to DataSet types.
            xmlSerOptions.WebReferenceOptions.SchemaImporterExtensions.Add(typeof(System.Data.Design.TypedDataSetSchemaImporterExtension).AssemblyQualifiedName);
            xmlSerOptions.WebReferenceOptions.SchemaImporterExtensions.Add(typeof(System.Data.DataSetSchemaImporterExtension).AssemblyQualifiedName);
			// Uses the same provider that later compiles the unit, so the generated code suits
			// that compiler.
			xmlSerOptions.CodeProvider = compiler;
            importer.State.Add( typeof(XmlSerializerImportOptions), xmlSerOptions );
        }

        /// <summary>
        /// Adds state to the WsdlImporter being used to generate the assembly so that the XsdDataContractImporter's type mappings 
        /// it generates will match that generated by the original 'Add web reference...' VS.NET functionality:
        /// 
        /// for example, string[] parameters are called "customer-elapsed-time-seconds" rather than "ArrayOfString".
        /// 
        /// Thanks: http://msdn.microsoft.com/msdnmag/issues/06/04/MetadataToCode/
        /// </summary>
        /// <param name="importer">The WsdlImporter being used to generate the call-level assembly</param>
        /// <param name="codeCompileUnit">The CodeCompileUnit object where the call-level assembly is being stored before compilation</param>
        private static void AddStateXsdDataContractImporter(System.CodeDom.Compiler.CodeDomProvider compiler, WsdlImporter importer, CodeCompileUnit codeCompileUnit)
        {
            XsdDataContractImporter xsdImporter = new XsdDataContractImporter(codeCompileUnit);
            ImportOptions impOptions = new System.Runtime.Serialization.ImportOptions();
            // Generated types get no Serializable attribute and no data-binding change
            // notification, and they are public rather than internal.
            impOptions.GenerateSerializable = false;
            impOptions.GenerateInternal = false;
            impOptions.ImportXmlType = false;
            impOptions.EnableDataBinding = false;
			// Shares the compiling provider, as the serializer options do.
			impOptions.CodeProvider = compiler;
            xsdImporter.Options = impOptions;
            importer.State.Add( typeof(XsdDataContractImporter), xsdImporter );
        }
		#endregion
	}
}
