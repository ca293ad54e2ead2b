/*
 * Runs one step that loads input data (an XML data source, a recordset, or nothing), transforms
 * it, and sends one web service call per record through a WebServiceTransformerCaller, collecting
 * the output and error XML. The host calls Initialise, then PostInitialise, then Run;
 * PostInitialise and Run return at once if the caller could not be constructed. Run drives the
 * calls itself only in active mode; otherwise the first read of OutputXML or ErrorXML starts the
 * same processing, guarded by a flag so it happens at most once per Run. The success and fail
 * counters persist across runs, so RunDriven compares against the fail count it saw at its start
 * to judge the current run.
 */
namespace Tool
{
	using System;
	using System.Windows.Forms;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Cryptography;
	using System.Runtime.InteropServices;
	using System.Xml.Schema;

	using TIAPI.StrongTypes;
	using Tool.Enums;
	using Tool.Classes.Runtime;
	
	[GuidAttribute("3F2D8C74-8840-3F33-BAD8-D0DB36CB6E69")]
	internal class ToolRuntime : 
		TIAPI.StrongTypes.IRuntimeInitialise, 
		TIAPI.StrongTypes.ISharedDatabaseConnections,
		TIAPI.StrongTypes.IResolveDynamicProperty,
		TIAPI.StrongTypes.IExposeToolVBScript
	{	
		#region Private Members
		
		/// <summary>
		/// Step configuration, read for the fail options and the input type.
		/// </summary>
		private IStoreEntry _stepData;
		private IStoreEntry _globalData;
		private IStatusUpdater _statusUpdater;
		private ILogger _logger;
		private IIterationCounter _iterationCounter;
		private INamespaceResolver _taskNamespaceResolver;
		private TIAPI.StrongTypes.StepFailOptions _stepFailOptions;
		private TIAPI.StrongTypes.TaskFailOptions _taskFailOptions;
		/// <summary>
		/// Set by RunDriven and reset by Run, so reading both OutputXML and ErrorXML processes the
		/// input only once.
		/// </summary>
		private bool _stepHasBeenTriggered;
		/// <summary>
		/// When true, Run performs the calls itself instead of waiting for an output property to be
		/// read.
		/// </summary>
		private bool _activeMode;

		/// <summary>
		/// Only one of these two inputs is used, chosen by _inputSourceType.
		/// </summary>
		private ICustomData _inputData;
		private IRecordset _inputRecordset;
		
		/// <summary>
		/// Read once in Initialise and used by InputData and RunDriven.
		/// </summary>
		private InputSourceType _inputSourceType;
		private XmlData _outputXml;
		private XmlData _errorXml;
		private ConnectionConstantsData _constants;
		
		/// <summary>
		/// Both counters are cumulative over the life of the instance; nothing here resets them
		/// between runs.
		/// </summary>
		private int _successCallCount;
		private int _failCallCount;
		/// <summary>
		/// Becomes true as soon as the transformer caller has been constructed, and gates
		/// PostInitialise, Run and RunDriven.
		/// </summary>
		private bool _initialised;
		
		private Allador.Utils.LanguageProvider _lang;
		private IToolDebugger _toolDebugger;
		
		private WebServiceTransformerCaller _transformerCaller;
		#endregion
		
		#region Interface Methods
		
		public void Initialise(
			IStoreEntry stepData, IStoreEntry globalData, IStatusUpdater statusUpdater,
			ILogger logger, IIterationCounter counter, IToolDebugger toolDebugger)
		{
			this._stepData = stepData;
			this._globalData = globalData;
			this._statusUpdater = statusUpdater;
			this._logger = logger;
			this._iterationCounter = counter;
			// The wrappers exist even if initialisation fails, so OutputXML and ErrorXML have an
			// object to return.
			this._outputXml = new XmlData();
			this._errorXml = new XmlData();
			this._stepHasBeenTriggered = false;
			this._initialised = false;
			this._toolDebugger = toolDebugger;
			GlobalSettings.Init(globalData);
			
			try {
				_lang = new Allador.Utils.LanguageProvider(
					solvelio.CodeConstants.LOCATION, "iwwct");
			} catch (Exception) {
			}
			
			// Every status text here is looked up through _lang, with the bracketed text as the
			// fallback.
			string initialising = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_INITIALISING, "<Initialising>");
			_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_INPROGRESS, initialising);
			
			// These casts read the step's configured fail behaviour and input type from the step
			// fields.
			this._stepFailOptions =  (StepFailOptions)_stepData.GetField("StepFailOption");
			this._taskFailOptions =  (TaskFailOptions)_stepData.GetField("TaskFailOption");
			this._inputSourceType =  (InputSourceType)_stepData.GetField("InputType");
			
			try {
				_transformerCaller = new WebServiceTransformerCaller(stepData, globalData, statusUpdater, logger);
				// The flag is set before the schemas are loaded, so a schema failure in the next
				// lines is reported as an error while PostInitialise and Run still proceed.
				this._initialised = true;
				_outputXml.SetXmlSchemaContents(_transformerCaller.OutputXmlSchema);
				_outputXml.SetXmlSchemaSetContents(_transformerCaller.OutputXmlSchemaSet);
				_errorXml.SetXmlSchemaContents(_transformerCaller.ErrorXmlSchema);
			}
			catch (solvelio.RuntimeX509Exception exception) {
				_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_ERROR, exception.Message);
				return;
			}
			catch (Exception exception) {
				WebServiceRuntimeTracer.Tracer.TraceException("Initialise Transformer Caller Failed", exception);
				initialising = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_EXCEPTIONRAISEDMSG_TRANSCFAILED, "<an exception was raised while initialising the operation: {0}>");
				string exMessage = String.Format(initialising, exception.Message);
				this._logger.LogEvent(LogEventType.LT_ERROR, exMessage, -1);
				initialising = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_INITIALISATIONFAILED, "<Initialisation Failed>");
				_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_ERROR, initialising);
				return;
			}
			
			// Create constants members from constants
			try {
				// A failure here sets the error status but leaves _initialised true, so the step
				// still runs.
				_constants = new ConnectionConstantsData(_transformerCaller.Constants);
				Controls.OAuth2.OAUTH2TokenManager.InitGlobalSettings(globalData);
			}
			catch(Exception exception) {
				WebServiceRuntimeTracer.Tracer.TraceException(
					"Create Connection Constants Failed", exception);
				string exMessage = String.Format(
					"an exception was raised while creating constants data: {0}", 
					exception.Message);
				this._logger.LogEvent(LogEventType.LT_ERROR, exMessage, -1);
				initialising = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_INITIALISATIONFAILED, "<Initialisation failed>");
				_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_ERROR, initialising);
			}		
		}
		
		public void PostInitialise(INamespaceResolver namespaceResolver, IToolMemoryRuntime toolMemoryRuntime)
		{
			if (!this._initialised){
				return;
			}
			this._taskNamespaceResolver = namespaceResolver;
			// The same resolver goes to the caller and to the OAuth2 token manager.
			_transformerCaller.NamespaceResolver = namespaceResolver;
			string initialised = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_INITIALISED, "<Step Initialised>");
			_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_INPROGRESS, initialised);
			Controls.OAuth2.OAUTH2TokenManager.InitResolver(namespaceResolver);
		}
		
		public void Run()
		{
			if (!this._initialised){
				return;
			}
			// The tracer is a shared static, so its settings are refreshed from the current web
			// service on every run.
			WebServiceRuntimeTracer.Tracer.ExtendedLoggingEnabled = _transformerCaller.CurrentWebService.ExtendedLoggingEnabled;
			WebServiceRuntimeTracer.Tracer.Logger = _logger;
			// Clearing the flag lets RunDriven process again, whether it is called below or
			// triggered by a property read.
			this._stepHasBeenTriggered = false;
			// Only the caller's XML is cleared; the local wrappers keep their old contents until
			// RunDriven finds non-null XML to copy.
			_transformerCaller.ClearOutputAndErrorXml();
			String stepStarted = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_STEPSTART, "<Step Started.>");
			_logger.LogEvent(LogEventType.LT_INFORMATION, stepStarted, 0);
			string status = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_CHECKINGINPUTDATA, "<Checking input data...>");
			_statusUpdater.UpdateStepProgress(status);
			
			// Any input type other than Document means the step waits to be called rather than
			// reading a document.
			if ((InputSourceType)_stepData.GetField("InputType") != InputSourceType.Document){
				status = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_WAITINGTOBECALLED, "<Waiting to be called...>");
				_statusUpdater.UpdateStepProgress(status);
			}
			
			// In passive mode nothing is sent here; the completion message is logged even though
			// processing happens later, on the first output read.
			if(_activeMode) {
				RunDriven();
			}
			
			string stepCompleted = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_COMPLETED, "<Step Completed.>");
			_logger.LogEvent(LogEventType.LT_INFORMATION, stepCompleted, 0);
		}
		
		#endregion
		
		#region Public Members
		
		public bool ActiveMode {
			get {
				return this._activeMode;
			}
			set {
				this._activeMode = value;
			}
		}
		
		/// <summary>
		/// Both accessors are keyed by _inputSourceType: for other types the getter returns null
		/// and the setter ignores the value. The setter casts, so a value of the wrong type throws.
		/// </summary>
		public Object InputData {
			get {
				if (_inputSourceType == InputSourceType.Recordset) {
					return this._inputRecordset;
				}
				else if (_inputSourceType == InputSourceType.XmlDataSource) {
					return this._inputData;
				}
				return null;
			}
			set {
				if (_inputSourceType == InputSourceType.Recordset) {
					_inputRecordset = (IRecordset)value;
				}
				else if (_inputSourceType == InputSourceType.XmlDataSource) {
					_inputData = (ICustomData)value;
				}
			}
		}
		
		public Int32 SuccessCount {
			get {
				return this._successCallCount;
			}
		}
		
		public Int32 FailCount {
			get {
				return this._failCallCount;
			}
		}
		
		/// <summary>
		/// On failure this logs the error and sets the error status; it rethrows only when the task
		/// fail option is FailTask, otherwise the property read continues and returns whatever XML
		/// is held.
		/// </summary>
		private void TriggerStepIfNotAlreadyTriggered() {
			if (!_stepHasBeenTriggered) {
				try {
					RunDriven();
				}
				catch (Exception exception){
					WebServiceRuntimeTracer.Tracer.TraceException("RunDriven Call failed while reading OutputXML Property", exception);
					string runtimeError = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_EXCEPTIONRAISEDMSG_OUTPUTXML, "<an exception was raised while generating the XML Ouput data: {0}>");
					string exMessage = String.Format(runtimeError, exception.Message);
					_logger.LogEvent(LogEventType.LT_ERROR, exMessage, -1);
					runtimeError = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_ANERROROCCURED, "<An error occured during processing>");
					_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_ERROR, runtimeError);
					if (_taskFailOptions == TaskFailOptions.FailTask)
					{
						throw exception;
					}
				}
			}
		}
		
		public ICustomData OutputXML {
			get {
				TriggerStepIfNotAlreadyTriggered();
				return this._outputXml;
			}
		}
		
		public ICustomData ErrorXML {
			get {
				TriggerStepIfNotAlreadyTriggered();
				return this._errorXml;
			}
		}
		
		/// <summary>
		/// The URL is stored in the static URLManager, not on this instance.
		/// </summary>
		public string DynamicURL {
			get {
				return solvelio.URLManager.DynamicURL;
			}
			set {
				solvelio.URLManager.DynamicURL = value;
			}
		}
		
		public String OutputXMLString {
			get {
				// Goes through OutputXML, so reading the string can also trigger processing.
				return ((XmlData)OutputXML).XmlString;
			}
		}
		
		public ICustomData Constants {
			get {
				return _constants.CustomData;
			}
		}
		
		
		#endregion
		
		#region Shared Connection Members
		
		public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
		{
			// The manager is ignored when initialisation never built the caller.
			if (_transformerCaller != null) {
				_transformerCaller.SetConnectionsManager(connectionsManager);
			}
			
		}

		#endregion
		
		#region License Members
		
		public void NotifyLicenseKey(LicenseKeyUserInformation licenseKeyInfo)
		{
		}
		#endregion
		
		#region Private Members
		
		/// <summary>
		/// Processes in four phases: load input, transform it, move to the first record, then one
		/// call per record. Each phase runs only if the previous one succeeded, and the final
		/// status depends on failures counted during this run.
		/// </summary>
		private void RunDriven() {
			System.Exception callException = null;
			bool continueCalling = true;
			int callCount = 0;
			// Snapshot used to count only the failures of this run, since _failCallCount is
			// cumulative.
			int failCountAtStart = _failCallCount;
			
			// run the driven processing code here
			if (!this._initialised)
			{
				return;
			}
			
			if ((this._stepHasBeenTriggered) == true) {
				return;
			}
			this._stepHasBeenTriggered = true;
			String readingInputs = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_TRIGGEREDREADINGINPUTS, "<Triggered, reading inputs...>");
			_statusUpdater.UpdateStepProgress(readingInputs);
			
			try {
				if (this._inputSourceType == InputSourceType.XmlDataSource) {
					// The XML data source is asked for its "XML Data" and the first returned
					// element is used as the input string.
					String inputData = (String)_inputData.DispatchCall("XML Data", null)[0];
					_transformerCaller.LoadData(inputData);
				}
				else if (this._inputSourceType == InputSourceType.Recordset) {
					_transformerCaller.LoadData(_inputRecordset);
				}
				else {
					// With no input source the caller is still loaded, with empty data, so the
					// later phases run.
					_transformerCaller.LoadEmptyData();
				}
			}
			catch (solvelio.Exceptions.WebServiceLoadDataFailedException e) {
					// not a call per se as we haven't even got the input yet!
					_failCallCount++;
					callException = e;
					continueCalling = false;				
			}
			
			if (continueCalling) {	
				readingInputs = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_TRANSFORMINGINPUTDATA, "<Transforming input data...>");
				_statusUpdater.UpdateStepProgress(readingInputs);
				try {
					_transformerCaller.Transform();
				}
				catch (solvelio.Exceptions.WebServiceTransformDataFailedException e) {
					_failCallCount++;
					// An inner InvalidOperationException is reported as a mapping problem: it is
					// logged, then wrapped in a new exception carrying that message.
					if (e.InnerException is System.InvalidOperationException)
					{
						string InvalidMappingMessage = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_TRANSFORMINGINPUTDATAFAILED, "<Transforming the input data failed. Check the mapping for this step.>");
						_logger.LogEvent(LogEventType.LT_ERROR, InvalidMappingMessage, -1);
						callException = new solvelio.Exceptions.WebServiceTransformDataFailedException(InvalidMappingMessage, e);
					}
					else
					{
						callException = e;
					}
					continueCalling = false;				
				}
			}
			
			if (continueCalling) {	
				try {
					_transformerCaller.MoveFirst();
				}
				catch(EndOfRecordsetException) {
					continueCalling = false;
				}
				catch (solvelio.Exceptions.WebServiceLoadDataFailedException e) {
					_failCallCount++;
					callException = e;
					continueCalling = false;				
				}
			}
			
			while (continueCalling) {

				// The counter shown is one-based: before the first call it reads "1 of"
				// TotalCallCount.
				readingInputs = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_SENDINGCALLNOFN, "<Sending web service call {0} of {1}>");
				_statusUpdater.UpdateStepProgress(
					String.Format(readingInputs, callCount+1, _transformerCaller.TotalCallCount));
					
				bool thisCallSucceeded = true;
				try {
					// The call runs inside the TLS helper when the web service requests it.
					// callCount rises before DoCall, so a failed call is still counted as sent.
					solvelio.TlsHelper.WithTLS12Security(()=>
						{
							thisCallSucceeded = true;
							callCount++;
							_transformerCaller.DoCall();
						},
					_transformerCaller.CurrentWebService.UseTLS12);
				}
				catch (solvelio.Exceptions.WebServiceCallFailedException callException2) {
					
					thisCallSucceeded = false;
					_failCallCount++;
					callException = callException2;
					// With StopTaskIfFailed the loop breaks at once, skipping MoveNext; otherwise
					// the failure is recorded and the next record is tried.
					if (_stepFailOptions == StepFailOptions.StopTaskIfFailed) {
						continueCalling = false;
						break;
					}
					
				}
				if (thisCallSucceeded) {
					_successCallCount++;
				}
				try {
					// Reaching the end of the records is the normal way the loop ends; a load
					// failure while moving also stops it and counts as a failure.
					_transformerCaller.MoveNext();
				}
				catch (EndOfRecordsetException) {
					continueCalling = false;
				}
				catch (solvelio.Exceptions.WebServiceLoadDataFailedException e) {
					continueCalling = false;
					callException = e;
					_failCallCount++;
				}
			}
			
			// The caller's results are copied into the wrappers even after a failure, so partial
			// output and error XML stay readable.
			if (_transformerCaller.OutputXml != null) {
				_outputXml.SetXmlContents(_transformerCaller.OutputXml);
			}
			if (_transformerCaller.ErrorXml != null) {
				_errorXml.SetXmlContents(_transformerCaller.ErrorXml);
			}
			
			// With StopTaskIfFailed and any failure in this run, the step status becomes an error.
			// Only FailTask throws, preferring the last recorded exception; otherwise the method
			// returns without a completion message.
			if (_stepFailOptions == StepFailOptions.StopTaskIfFailed && _failCallCount > failCountAtStart) {
				_statusUpdater.UpdateStepStatus(StepStatus.SS_ERROR);
				
				if (this._taskFailOptions == TaskFailOptions.FailTask) {
					readingInputs = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_STEPFAIL_NOFNWEBSVCCALLSCOMPLETE, "<Step failed, {0} calls complete {1} calls failed>");
					_logger.LogEvent(LogEventType.LT_ERROR, 
						String.Format(readingInputs, callCount, _failCallCount - failCountAtStart), 0);
					if (callException != null) {
						throw callException;
					}
					throw new System.Exception("The web service call failed");
				}
				else { 
					return;
				}
			} else {
				// Otherwise the step completes even with failures. Example: three records where
				// the second call fails and the fail option is not StopTaskIfFailed gives
				// callCount 3 and one new failure, so "3 of 3 ... 1 call(s) failed" is logged as a
				// warning with status SS_COMPLETE.
				if (_failCallCount > failCountAtStart) {
					readingInputs = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_NOFNWEBSVCCALLSCOMPLETEWITHFAILED, "<{0} of {1} web service call(s) complete, {2} call(s) failed>");
					string completeMessage = String.Format(readingInputs, 
						callCount, this._transformerCaller.TotalCallCount, this._failCallCount - failCountAtStart);
					_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_COMPLETE, completeMessage);
					_logger.LogEvent(LogEventType.LT_WARNING, 
						completeMessage, 0);
				} else {
					readingInputs = _lang.GetStringDefault(solvelio.CodeConstants.WSSRUNTIME_COMPONENT, solvelio.CodeConstants.WSSRUNTIME_NOFNWEBSVCCALLSCOMPLETE, "<{0} of {1} web service calls complete>");
					string completeMessage = String.Format(readingInputs, 
						callCount, this._transformerCaller.TotalCallCount);
					_statusUpdater.UpdateStepStatusProgress(StepStatus.SS_COMPLETE, completeMessage);
					_logger.LogEvent(LogEventType.LT_INFORMATION, 
						completeMessage, 0);
				}
			}
			
		}

		/// <summary>
		/// The dynamic property methods and VBScript forward directly to the transformer caller.
		/// </summary>
		public Object GetProperty(string propertyName)
		{
			return _transformerCaller.GetProperty(propertyName);
		}

		public bool IsPropertySupported(string propertyName)
		{
			return _transformerCaller.IsPropertySupported(propertyName);
		}
		
		public void SetProperty(string propertyName, Object value)
		{
			_transformerCaller.SetProperty(propertyName, value);
		}
		
		public string VBScript {
			get {
				return _transformerCaller.VBScript;
			}
		}

		#endregion
	}
	

}
