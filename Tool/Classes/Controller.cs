/*
 * Holds the editable state of one web-service call step and builds the XML schemas that its DTL
 * mapping works between. Every property reads and writes the StepConfigurationData passed to the
 * constructor. Load copies a persisted StepConfiguration into that state and Save copies it back,
 * so Load must run before any member that touches _stepConfig, _globalConfig or _mappableObjects.
 * Picking input data sets the DTL source schema (DataInputs), and picking an operation sets the
 * destination schema (OperationInputSchemas); both schemas are shaped by the input object type and
 * the operation type (HTTP, WSDL or MULTIOP). Setters that raise PropertyChanged also mark the
 * step modified, and CheckValid runs ordered checks and returns the first failure or warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Allador.Utils;
using TIAPI.StrongTypes;
using Dtl.Config;
using Dtl.Shared.DataObjects;
using Lanrinex;
using Tool.Classes.Helpers;
using Tool.Enums;
using Tool.Helpers;
using Tool.Interfaces;
using Dtl.Config.Interfaces;
using System.Windows.Forms;
using solvelio;


namespace Tool.Classes
{
    /// <summary>
    ///
    /// </summary>
    public class Controller : INotifyPropertyChanged, ISharedDatabaseConnections
    {
        /// <summary>
        ///
        /// </summary>
        private StepConfigurationData _state;

        /// <summary>
        ///
        /// </summary>
        private StepConfiguration _stepConfig;

        /// <summary>
        ///
        /// </summary>
        private IGlobalConfiguration _globalConfig;

        /// <summary>
        ///
        /// </summary>
        private ICustomMappableObjects _mappableObjects;

        /// <summary>
        ///
        /// </summary>
        private LanguageProvider _lang;

        /// <summary>
        ///
        /// </summary>
        private bool _modified;

        /// <summary>
        ///
        /// </summary>
        private string _formatLayoutSettingsKey;

        /// <summary>
        ///
        /// </summary>
        private SharedDatabaseConnectionsHelper _dbConnectionsHelper;

        /// <summary>
        /// Cache for the operation's error schema set, built from the current DTL destination
        /// schema. internalSetOperation and RefreshOperation set it back to null whenever the
        /// operation is replaced, so the next Save or IsValidErrorSchema call builds it again for
        /// the new operation.
        /// </summary>
        private XmlSchemaSet _errorSchemaSet;
        /// <summary>
        ///
        /// </summary>
        public Controller(StepConfigurationData stepdata, LanguageProvider lang, IStoreEntryDatabaseConnections storeDbConnections)
        {
            // Each property of this class reads or writes this object rather than a copy held
            // here. _stepConfig, _globalConfig and _mappableObjects stay unset until Load is
            // called.
            _state = stepdata;
            _lang = lang;

            // A new controller starts unmodified. NotifyPropertyChanged and IsModified are what
            // later set this flag.
            _modified = false;

            // The helper wraps the store's connection list. Save later passes it the connections
            // the DTL configuration uses.
            _dbConnectionsHelper = new SharedDatabaseConnectionsHelper(storeDbConnections);

            // The key has to exist before Load, because GetLayoutSettings uses it to pick this
            // user's saved form layout.
            GetFormatLayoutSettingsKey();
        }

        /// <summary>
        /// Builds the per-user layout key as machine, domain and user joined by backslashes, for
        /// example "HOST\DOMAIN\USER". Each machine and account combination therefore keeps its own
        /// entry in the step's layout dictionary.
        /// </summary>
        private void GetFormatLayoutSettingsKey()
        {
            try
            {
                _formatLayoutSettingsKey = String.Format("{0}\\{1}\\{2}",
                    System.Environment.MachineName, System.Environment.UserDomainName,
                    System.Environment.UserName);
            }
            catch (System.Exception)
            {
                // If any Environment lookup throws, the key becomes empty. SaveLayoutSettings then
                // skips persisting, and GetLayoutSettings falls back to default settings unless an
                // entry exists under the empty key.
                _formatLayoutSettingsKey = String.Empty;
            }
        }

        /// <summary>
        /// Passes straight through to the state without raising PropertyChanged, so a layout change
        /// alone does not mark the step modified.
        /// </summary>
        public ToolConfigLayoutSettings FormLayoutSettings
        {
            get { return _state.FormLayoutSettings; }
            set { _state.FormLayoutSettings = value; }
        }

        /// <summary>
        /// True exactly when the source type is AnotherStep. The setter maps false to FromFile and
        /// does nothing if the value already matches, so a PropertyChanged event (and the modified
        /// flag) comes only from a real change.
        /// </summary>
        private bool UsesDocumentsFromAnotherStep
        {
            get { return (_state.SourceType == DocumentSourceType.AnotherStep); }
            set
            {
                if (value != this.UsesDocumentsFromAnotherStep)
                {
                    _state.SourceType = (value) ? DocumentSourceType.AnotherStep : DocumentSourceType.FromFile;
                    NotifyPropertyChanged("UsesDocumentsFromAnotherStep");
                }
            }
        }

        public bool UsesDocumentsFromFilePath
        {
            get { return (_state.SourceType == DocumentSourceType.FromFile); }
            // Mirror of UsesDocumentsFromAnotherStep, where false maps to AnotherStep. This setter
            // raises no notification, so switching the source through it does not set _modified.
            set { if (value != this.UsesDocumentsFromFilePath) { _state.SourceType = (value) ? DocumentSourceType.FromFile : DocumentSourceType.AnotherStep; } }
        }

        /// <summary>
        /// Name and Description notify only when the text actually changes, so assigning the
        /// current value keeps the step unmodified.
        /// </summary>
        public string Name
        {
            get { return _state.Name; }
            set
            {
                if (_state.Name != value)
                {
                    _state.Name = value;

                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get { return _state.Description; }
            set
            {
                if (_state.Description != value)
                {
                    _state.Description = value;

                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Clearing happens before the assignment, so the InputData setter then rebuilds the source
        /// schema against an empty mapping. When clearDtl is false the existing mappings are kept,
        /// even if they refer to nodes of the previous input.
        /// </summary>
        public void SetInputData(IMappableObject data, bool clearDtl)
        {
            if (clearDtl)
            {
                _state.DtlConfiguration.Clear();
            }
            InputData = data;
        }

        /// <summary>
        /// The setter derives the input type and the document source type from the new object, and
        /// rebuilds the DTL source schema only when the input is considered new.
        /// </summary>
        public IMappableObject InputData
        {
            get { return _state.InputData; }
            set
            {
                bool newData = false;

                // The input counts as new when either side is null or the display names differ.
                // Replacing an object with another whose ParameterSourceDisplayName is equal, for
                // example two objects both shown as "Orders", keeps the current source schema.
                if(value == null || _state.InputData == null ||
                    _state.InputData.ParameterSourceDisplayName.CompareTo(value.ParameterSourceDisplayName) != 0)
                {
                    newData = true;
                }

                // The type is reset first, so object types not listed below (and null) leave
                // InputType as None. RecordSource maps to Document, Recordset to Recordset and
                // CustomObject to XmlDataSource.
                _state.InputType = InputSourceType.None;
                _state.InputData = value;
                if (value != null)
                {
                    if (value.Type == ObjectType.RecordSource)
                    {
                        _state.InputType = InputSourceType.Document;
                    }
                    else if (value.Type == ObjectType.Recordset)
                    {
                        _state.InputType = InputSourceType.Recordset;
                    }
                    else if (value.Type == ObjectType.CustomObject)
                    {
                        _state.InputType = InputSourceType.XmlDataSource;
                    }
                }
                else
                {
                    _state.InputType = InputSourceType.None;
                }

                // A Document input forces the AnotherStep source. Every other input type, None
                // included, forces FromFile through the private setter, which raises
                // PropertyChanged when the value changes.
                if (_state.InputType == InputSourceType.Document)
                {
                    this.UsesDocumentsFromAnotherStep = true;
                }
                else
                {
                    this.UsesDocumentsFromFilePath = true;
                }

                // DataInputSchemas is read after _state.InputData has been replaced, so the schema
                // is built from the new input object.
                if (newData)
                {
                    DTLSchemaSetSource = DataInputSchemas;
                }
            }
        }

        /// <summary>
        /// Write-only. It stores the given set as the DTL source schema and, as a side step,
        /// records the text form of the input schema.
        /// </summary>
        public XmlSchemaSet DTLSchemaSetSource
        {
            set
            {
                // When the input schema set holds exactly one schema, its text is written into a
                // LargeString and kept as the unresolved input schema. The loop stops after that
                // schema. With zero or several schemas the previous text stays. DataInputSchemas
                // is read here, which rebuilds the set from InputData, rather than reusing value.
                if (DataInputSchemas != null && DataInputSchemas.Count == 1)
                {
                    foreach (XmlSchema schema in DataInputSchemas.Schemas())
                    {
                        LargeString output = new LargeString();
                        using (TextWriter textWriter = output.CreateWriter())
                        {
                            schema.Write(textWriter);
                        }

                        _state.InputSchemaUnresolved = output;
                        break;
                    }
                }
                // Whatever the value is, it always becomes the DTL source schema set, including
                // when the text capture above was skipped.
                _state.DtlConfiguration.SourceSchemaSet = value;
            }
        }

        /// <summary>
        /// These lists come from the mappable-object provider given to Load, so reading them before
        /// Load dereferences an unset field.
        /// </summary>
        public IList<IMappableObject> RecordsetInputs
        {
            get { return _mappableObjects.GetObjects(ObjectType.Recordset); }
        }

        public IList<IMappableObject> XmlInputs
        {
            // Custom objects are filtered by a fixed identifier passed to GetObjects, so only
            // custom objects matching it are offered as XML inputs.
            get { return _mappableObjects.GetObjects(ObjectType.CustomObject, new Guid("{A9777EF8-B96B-4536-A292-6BFE6F60492B}")); }
        }

        public IList<IMappableObject> AnotherStepInputs
        {
            get { return _mappableObjects.GetObjects(ObjectType.RecordSource); }
        }

        /// <summary>
        /// Returns a fresh list on each read, in the order recordsets, then other-step sources,
        /// then XML inputs. Changing the returned list does not affect the provider.
        /// </summary>
        public IList<IMappableObject> AllInputs
        {
            get
            {
                List<IMappableObject> allInputs = new List<IMappableObject>();
                IList<IMappableObject> recordset = this.RecordsetInputs;
                IList<IMappableObject> another = this.AnotherStepInputs;
                IList<IMappableObject> xml = this.XmlInputs;

                foreach (IMappableObject recordsetItem in recordset)
                {
                    allInputs.Add(recordsetItem);
                }
                foreach (IMappableObject anotherItem in another)
                {
                    allInputs.Add(anotherItem);
                }
                foreach (IMappableObject xmlItem in xml)
                {
                    allInputs.Add(xmlItem);
                }
                return allInputs;
            }
        }

        public IList<IConfigurationDetails> Configurations
        {
            get { return _globalConfig.Configurations; }
        }

        /// <summary>
        /// Built and sorted anew on each read from the global configuration list.
        /// </summary>
        public List<string> ConfigurationNames
        {
            get { return GetSortedConfigurationNames(); }
        }

        public List<IOperationDetails> Operations
        {
            // Returns an empty list rather than null when the configuration is invalid, so
            // bindings to this property always get a list.
            get { return IsConfigurationValid ? Configuration.Operations : new List<IOperationDetails>(); }
        }

        public IList<string> ConfigurationConstants
        {
            // Null when no configuration is selected. Otherwise it is the configuration's own
            // constants list.
            get { return Configuration == null ? null : Configuration.Constants; }
        }

        public IConfigurationDetails Configuration
        {
            get { return _state.Configuration; }
        }

        public IDtlConfiguration LoadedDtlConfiguration
        {
            get { return _state.DtlConfiguration; }
        }

        public string ConfigurationName
        {
            // The getter dereferences the configuration directly, unlike ConfigurationConstants,
            // which checks for null.
            get { return _state.Configuration.Name; }
            set
            {
                // A new name looks the configuration up by name and clears the operation, because
                // operations are looked up through the selected configuration. The DTL mappings
                // and the destination schema are left unchanged here.
                if (_state.Configuration == null || value != _state.Configuration.Name)
                {
                    _state.Configuration = _globalConfig.GetConfiguration(value);
                    _state.Operation = null;

                    NotifyPropertyChanged("ConfigurationName");
                }
            }
        }

        /// <summary>
        /// Prefers the schema text stored in the step configuration. When that text is empty, it
        /// generates the output schema set and writes its schemas into a new LargeString, which is
        /// returned without being stored.
        /// </summary>
        public LargeString OutputSchema
        {
            get
            {
                if (_stepConfig.OutputSchema.Empty)
                {
                    XmlSchemaSet schemaSet = GenerateOutputSchemaSet();
                    LargeString outputSchema = new LargeString();

                    foreach (XmlSchema schema in schemaSet.Schemas())
                    {
                        using (TextWriter textWriter = outputSchema.CreateWriter())
                        {
                            schema.Write(textWriter);
                        }
                    }
                    return outputSchema;
                }

                return _stepConfig.OutputSchema;
            }
        }

        /// <summary>
        /// Regenerates when nothing is stored, or when the stored set is empty while the operation
        /// now has output schemas. For example, a stored count of 0 against an operation output
        /// count of 2 regenerates; otherwise the stored set is returned.
        /// </summary>
        public XmlSchemaSet OutputSchemaSet
        {
            get
            {
                if (_stepConfig.OutputSchemaSet == null ||
                    (_stepConfig.OutputSchemaSet.Count == 0 && Operation.OutputSchemaSet.Count > 0))
                    return GenerateOutputSchemaSet();
                return _stepConfig.OutputSchemaSet;
            }
        }

        /// <summary>
        /// Both error-schema properties return what the last Save stored in the step configuration,
        /// not the _errorSchemaSet cache.
        /// </summary>
        public LargeString ErrorSchema
        {
            get { return _stepConfig.ErrorSchema; }
        }

        public XmlSchemaSet ErrorSchemaSet
        {
            get { return _stepConfig.ErrorSchemaSet; }
        }

        /// <summary>
        /// Public entry points that choose whether the DTL mapping is cleared. The Operation and
        /// OperationID setters go through the same internal methods with clearDtl set to false.
        /// </summary>
        public void SetOperationID(Guid operationId, bool clearDtl)
        {
            internalSetOperationId(operationId, clearDtl);
        }

        public void SetOperation(IOperationDetails operation, bool clearDtl)
        {
            internalSetOperation(operation, clearDtl);
        }

        /// <summary>
        /// Reads the live state. Assigning never clears the mapping (see internalSetOperation).
        /// </summary>
        public IOperationDetails Operation
        {
            get { return _state.Operation; }
            set
            {
                internalSetOperation(value, false);
            }
        }
        /// <summary>
        /// Replaces the operation and rebuilds everything that depends on it: the error-schema
        /// cache, the document source type and the DTL destination schema.
        /// </summary>
        private void internalSetOperation(IOperationDetails value, bool clearDtl)
        {
            // The change is applied when there is no current operation, or when a non-null value
            // has a different OperationID. Assigning null while an operation is set, or assigning
            // an operation with the same ID, does nothing. With both current and new null, it
            // proceeds and sets the destination schema to null.
            if (_state.Operation == null || (value != null && _state.Operation.OperationID != value.OperationID))
            {
                _state.Operation = value;
                // The error schema depends on the operation, so the cached set is discarded and
                // built again on the next Save or IsValidErrorSchema.
                _errorSchemaSet = null;
                // When the new operation accepts document input, the source type is re-aligned
                // with the input: Document inputs use another step's documents, and any other
                // input uses a file.
                if (this.IsDocumentSourceAllowed)
                {
                    if (_state.InputType == InputSourceType.Document)
                    {
                        this.UsesDocumentsFromFilePath = false;
                    }
                    else
                    {
                        this.UsesDocumentsFromFilePath = true;
                    }
                }

                // The mapping is cleared before the new destination schema is set, so nothing is
                // left mapped to nodes of the old operation.
                if (clearDtl)
                {
                    _state.DtlConfiguration.Clear();
                }

                // Any exception thrown while building OperationInputSchemas is swallowed, and the
                // destination is left null. Callers see a failed build only as a missing
                // destination schema.
                try
                {
                    _state.DtlConfiguration.DestinationSchemaSet = _state.Operation == null ? null : OperationInputSchemas;
                }
                catch (Exception)
                {
                    _state.DtlConfiguration.DestinationSchemaSet = null;
                }
            }
        }

        public Guid OperationID
        {
            // Guid.Empty stands for no valid operation, so callers can compare against it instead
            // of checking for null.
            get { return IsOperationValid ? _state.Operation.OperationID : Guid.Empty; }
            set
            {
                internalSetOperationId(value, false);
            }
        }

        /// <summary>
        /// Looks the ID up in the selected configuration and forwards when the lookup finds
        /// nothing, when there is no current operation, or when the IDs differ. A null lookup
        /// result with a current operation set still reaches internalSetOperation, which then
        /// ignores it.
        /// </summary>
        private void internalSetOperationId(Guid value, bool clearDtl)
        {
            IOperationDetails operation = Configuration.GetOperationDetails(value);

            if (operation == null || this.Operation == null || operation.OperationID != this.Operation.OperationID)
            {
                SetOperation(operation, clearDtl);
            }
        }

        /// <summary>
        /// Same steps as internalSetOperation, but with no change check and no clearing. It
        /// rebuilds the destination schema even when the operation ID is unchanged, which Load
        /// relies on to pick up renamed parameters.
        /// </summary>
        public void RefreshOperation(Guid value)
        {
            IOperationDetails operation = Configuration.GetOperationDetails(value);

            // Assigned unconditionally, so an ID the configuration no longer knows leaves
            // Operation null and the destination schema null.
            _state.Operation = operation;
            _errorSchemaSet = null;
            if (this.IsDocumentSourceAllowed)
            {
                if (_state.InputType == InputSourceType.Document)
                {
                    this.UsesDocumentsFromFilePath = false;
                }
                else
                {
                    this.UsesDocumentsFromFilePath = true;
                }
            }

            try
            {
                _state.DtlConfiguration.DestinationSchemaSet = _state.Operation == null ? null : OperationInputSchemas;
            }
            catch (Exception)
            {
                _state.DtlConfiguration.DestinationSchemaSet = null;
            }
        }

        public String OperationName
        {
            // Empty string rather than null when no valid operation is selected.
            get { return IsOperationValid ? _state.Operation.Name : string.Empty; }
            set
            {
                // Looks the operation up by name and assigns it through the Operation setter, so
                // the mapping is kept. A name not found yields null, which internalSetOperation
                // ignores while an operation is set.
                IOperationDetails operation = Configuration.GetOperationDetails(value);
                if (operation == null || this.Operation == null || operation.OperationID != this.Operation.OperationID)
                {
                    this.Operation = operation;
                }
            }
        }

        public String OutputContentType
        {
            // Null-safe on both the state and the operation, unlike most members here.
            get { return this._state != null && this._state.Operation != null ? _state.Operation.ResponseContentType : null; }
        }

        public bool CallFreqPerHighestObjLevel
        {
            get { return _state.CallFreqPerHighestObjLevel; }
            // Notifies only on a real change, which also marks the step modified.
            set
            {
                if (value != _state.CallFreqPerHighestObjLevel)
                {
                    _state.CallFreqPerHighestObjLevel = value;

                    NotifyPropertyChanged("CallFreqPerHighestObjLevel");
                }
            }
        }

        public TaskFailOptions TaskFailOption
        {
            get { return _state.TaskFailOption; }
            // Values rejected by Validations.IsTaskFailOptionValid are dropped silently. The old
            // value stays and no notification is raised. StepFailOption below follows the same
            // rule.
            set
            {
                if (value != _state.TaskFailOption)
                {
                    if (Validations.IsTaskFailOptionValid(value))
                    {
                        _state.TaskFailOption = value;
                        NotifyPropertyChanged("TaskFailOption");
                    }
                }
            }
        }

        public StepFailOptions StepFailOption
        {
            get { return _state.StepFailOption; }
            set
            {
                if (value != _state.StepFailOption)
                {
                    if (Validations.IsStepFailOptionValid(value))
                    {
                        _state.StepFailOption = value;
                        NotifyPropertyChanged("StepFailOption");
                    }
                }
            }
        }

        /// <summary>
        /// The text captured by DTLSchemaSetSource when the input set held a single schema, or
        /// restored by Load.
        /// </summary>
        public LargeString InputUnresolvedSchema
        {
            get
            {
                return _state.InputSchemaUnresolved;
            }
            
        }

        public String InputSchema
        {
            // InputSchema and InputSchemaSet come from the operation and are null when no valid
            // operation is selected.
            get { return IsOperationValid ? Operation.InputSchema : null; }
        }

        public XmlSchemaSet InputSchemaSet
        {
            get { return IsOperationValid ? Operation.InputSchemaSet : null; }
        }

        public String ParametersHeadersSchema
        {
            get 
            {
                // Generated anew on each read from the operation's parameter lists.
                // OperationInputSchemas parses this text for HTTP operations.
                return IsOperationValid ? GenerateParametersHeadersSchema(Operation.ParametersHeaders, Operation.GlobalParametersHeaders) : null; 
            }
        }

        public String FileDocumentContentType
        {
            get { return _state.FileDocumentContentType; }
            set
            {
                // FileDocumentContentType and FileDocumentPath compare against the current value
                // and notify only when it differs.
                if (FileDocumentContentType != value)
                {
                    _state.FileDocumentContentType = value;

                    NotifyPropertyChanged("FileDocumentContentType");
                }
            }
        }

        public String FileDocumentPath
        {
            get { return _state.FileDocumentPath; }
            set
            {
                if (FileDocumentPath != value)
                {
                    _state.FileDocumentPath = value;

                    NotifyPropertyChanged("FileDocumentPath");
                }
            }
        }

        /// <summary>
        /// Once the flag is set it stays true until Load or Save resets it. While it is false, the
        /// current DTL transformation is serialized and compared with the stored DtlConfig, so
        /// mapping edits that bypass the property setters are still detected.
        /// </summary>
        public bool IsModified
        {
            get
            {
                if (!_modified)
                {
                    using (LargeString largeString = new LargeString())
                    {
                        using (TextWriter textWriter = largeString.CreateWriter())
                        {
                            _state.DtlConfiguration.Transformation.ToXml(textWriter);
                            // The comparison uses LargeString's inequality operator. A difference
                            // latches _modified to true for later reads.
                            _modified = (_stepConfig.DtlConfig != largeString);
                        }
                    }
                }

                return _modified;
            }
        }

        #region SchemaGeneration

        /// <summary>
        /// Rebuilt on each read, so two reads return two separate schema sets.
        /// </summary>
        public XmlSchemaSet DataInputSchemas
        {
            get { return DataInputs; }
        }

        /// <summary>
        /// Returns the particle of an inline complex type. Any other element, including one that
        /// refers to a named type, gets an empty sequence, so callers can iterate its Items without
        /// a null check on that case.
        /// </summary>
        protected XmlSchemaParticle GetComplexTypeElementSchemaParticle(XmlSchemaElement element)
        {
            XmlSchemaComplexType cSchemaType = element.SchemaType as XmlSchemaComplexType;
            if (cSchemaType != null)
            {
                return cSchemaType.Particle;
            }
            return new XmlSchemaSequence();
        }

        public XmlSchemaSet OperationInputSchemas
        {
            get
            {   // Build a schema for the data entry form.
                // The schema built here becomes the DTL destination schema: a WebService root
                // whose content depends on the operation type, with the operation's input schemas
                // brought in at the end.
                XmlSchema schema = new XmlSchema();
                XmlSchemaSet schemaSet = new XmlSchemaSet();

                // Elements are namespace-qualified and attributes are not. The target namespace is
                // the same service namespace used by the parameter/header and output schemas, so
                // types copied between them resolve.
                schema.ElementFormDefault = XmlSchemaForm.Qualified;
                schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
                schema.TargetNamespace = "http://www.allador-software.com/WebSvcCon";
                schema.Version = "1.0";

                // Registers a prefix for the service namespace and "dtl" for the DTL namespace, so
                // the dtl:root and dtl:force attributes are written with a readable prefix.
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add("lanreLia", "http://www.allador-software.com/WebSvcCon");
                namespaces.Add("dtl", "http://allador-software.com/Schemas/DTL");
                schema.Namespaces = namespaces;

                // The root is added to the schema before its type is known, and gets a
                // dtl:root="true" attribute. Without an operation the root stays without a type.
                XmlSchemaElement topElement = new XmlSchemaElement();
                schema.Items.Add(topElement);
                topElement.Name = "WebService";
                AddMainElementAttribute(topElement);

                XmlSchemaComplexType outerType = new XmlSchemaComplexType();
                XmlSchemaSequence outerSequence = new XmlSchemaSequence();

                if (Operation != null)
                {
                    // HTTP and WSDL operations get a wrapper named after the operation:
                    // WebService, then a sequence, then an element named for the operation, whose
                    // content is outerSequence. Later steps fill outerSequence.
                    if (Operation.OperationType == OperationType.HTTP ||
                        Operation.OperationType == OperationType.WSDL)
                    {
                        XmlSchemaElement operationElement = new XmlSchemaElement();
                        operationElement.Name = Operation.Name;

                        XmlSchemaComplexType operationComplexType = new XmlSchemaComplexType();
                        XmlSchemaSequence operationSeq = new XmlSchemaSequence();

                        // for Operation add this to the main rootElement as we need it before the driven operation
                        operationComplexType.Particle = operationSeq;
                        topElement.SchemaType = operationComplexType;

                        // The operation wrapper is marked with dtl:force and
                        // dtl:AllowFurtherMappingCheck, both set to "true".
                        AddDtlForceAttribute(operationElement);
                        AddAllowFurtherMappingCheckAttribute(operationElement);

                        operationSeq.Items.Add(operationElement);

                        outerType.Particle = outerSequence;
                        operationElement.SchemaType = outerType;
                    }
                    else if (Operation.OperationType == OperationType.MULTIOP)
                    {   // ... a bit ugly.
                        // MULTIOP has no operation wrapper. outerSequence sits directly under
                        // WebService, and the operation schemas' own top-level items become its
                        // children.
                        outerType.Particle = outerSequence;
                        topElement.SchemaType = outerType;
                    }

                    if (Operation.OperationType == OperationType.HTTP)
                    {
                        // The generated parameter/header text is parsed and compiled. Compiling
                        // fills ElementSchemaType, which AddParametersAndHeaders and the
                        // simple-type check below depend on; without it those checks would find no
                        // types.
                        XmlSchema schemaParamsHead = System.Xml.Schema.XmlSchema.Read(new StringReader(this.ParametersHeadersSchema), null);
                        XmlSchemaSet paramsHeadSet = new XmlSchemaSet();
                        paramsHeadSet.Add(schemaParamsHead);
                        paramsHeadSet.Compile();

                        // Named types from the parameter schema are copied into the generated
                        // schema. Both use the same target namespace, so the ParametersAndHeaders
                        // type references still resolve.
                        foreach (XmlSchemaObject it in schemaParamsHead.Items)
                        {
                            if (it is XmlSchemaType)
                            {
                                schema.Items.Add(it);
                            }
                        }
                         
                        // The children of ParametersAndHeadersType (GlobalHeaders, Headers,
                        // Parameters, whichever exist) become direct children of the operation
                        // element, ahead of InputSchema.
                        AddParametersAndHeaders(outerSequence, schemaParamsHead); 
                        // Top-level elements of the parameter schema whose compiled type is not
                        // complex are also added directly to the operation's content.
                        foreach (XmlSchemaObject it in schemaParamsHead.Items)
                        {
                            if (it is XmlSchemaElement)
                            {
                                XmlSchemaElement schemaParamsElement = it as XmlSchemaElement;
                                if (!(schemaParamsElement.ElementSchemaType is XmlSchemaComplexType))
                                {
                                    outerSequence.Items.Add(schemaParamsElement);
                                }
                            }
                        }
                        
                        // The operation's own input elements go under a separate InputSchema
                        // child. Each entry is a reference to a global element, so the element
                        // definitions must come in with the incorporated schemas at the end.
                        XmlSchemaElement el = new XmlSchemaElement();
                        outerSequence.Items.Add(el);
                        el.Name = "InputSchema";
                        XmlSchemaComplexType comp = new XmlSchemaComplexType();
                        el.SchemaType = comp;
                        XmlSchemaSequence seq = new XmlSchemaSequence();
                        comp.Particle = seq;
                        if (this.InputSchemaSet != null && this.InputSchemaSet.Count > 0)
                        {
                            foreach (XmlSchema sch in this.InputSchemaSet.Schemas())
                            {
                                // Every input schema with a non-empty target namespace registers
                                // it under the prefix "tnp" in the generated schema's namespace
                                // map.
                                if (TargetNamespaceExists(sch))
                                {
                                    string schemaNamespace = GetTargetNamespaceForSchema(sch);
                                    schema.Namespaces.Add("tnp", schemaNamespace);
                                }
                            }
                            foreach (XmlSchema sch in this.InputSchemaSet.Schemas())
                            {
                                foreach (XmlSchemaObject item in sch.Items)
                                {
                                    if (item is XmlSchemaElement)
                                    {
                                        XmlSchemaElement element = item as XmlSchemaElement;
                                        // Abstract global elements are skipped, because they
                                        // cannot appear in an instance document and would only be
                                        // valid through substitution.
                                        if (!element.IsAbstract)
                                        {
                                            XmlSchemaElement refElement = new XmlSchemaElement();
                                            refElement.RefName = new XmlQualifiedName(element.QualifiedName.Name, element.QualifiedName.Namespace);
                                            seq.Items.Add(refElement);
                                        }
                                    }
                                }
                            }
                        }
                        
                        // SupplementaryReferenceDecorator is applied to the InputSchema element
                        // after all references are in place.
                        SupplementaryReferenceDecorator referenceDecorator = new SupplementaryReferenceDecorator(el);
                        referenceDecorator.Decorate();
                    }

                    // For non-HTTP operations, only named types from input schemas in the service
                    // namespace are copied. They share the generated schema's target namespace;
                    // schemas in other namespaces are not copied here.
                    if (Operation.OperationType != OperationType.HTTP && 
                        this.InputSchemaSet != null && this.InputSchemaSet.Count > 0)
                    {   // only add the WSC namespace types
                        foreach (XmlSchema sch in this.InputSchemaSet.Schemas())
                        {
                            if (sch.TargetNamespace == "http://www.allador-software.com/WebSvcCon")
                            {
                                foreach (XmlSchemaObject theobj in sch.Items)
                                {
                                    if (theobj is XmlSchemaType)
                                    {
                                        schema.Items.Add(theobj);
                                    }
                                }
                            }
                        }
                    }

                    // For WSDL, the children of the first global element's inline sequence are
                    // moved into outerSequence, each with dtl:force. These are the same objects,
                    // so the attribute is also set on the operation's own schema objects.
                    if (Operation.OperationType == OperationType.WSDL)
                    {
                        if (this.InputSchemaSet != null && this.InputSchemaSet.Count > 0)
                        {
                            // GetMainElement picks the first global element the set enumerates. If
                            // its particle is not a sequence, the cast yields null.
                            foreach (XmlSchemaObject it in (GetComplexTypeElementSchemaParticle(GetMainElement(this.InputSchemaSet)) as XmlSchemaSequence).Items)
                            {
                                if ( !(it is XmlSchemaType) )
                                {
                                    if (it is XmlSchemaAnnotated)
                                    {
                                        AddDtlForceAttribute(it as XmlSchemaAnnotated);
                                    }
                                    outerSequence.Items.Add(it);
                                }
                            }
                        }
                    }
                    else if (Operation.OperationType == OperationType.MULTIOP)
                    {
                        if (this.InputSchemaSet != null && this.InputSchemaSet.Count > 0)
                        {
                            // When cookie mapping is allowed, a Cookie element goes first in the
                            // MULTIOP content, before the operation items.
                            if (this.Operation.AllowCookieMapping)
                            {
                                XmlSchemaElement cookieElement = new XmlSchemaElement();
                                cookieElement.Name = "Cookie";
                                outerSequence.Items.Add(cookieElement);
                            }

                            // Only the first schema the set enumerates supplies items to the root.
                            // Every later schema is added to schemaSet and brought in whole by
                            // IncorporateSchemas after the loop.
                            int i = 0;
                            foreach (XmlSchema schemaIs in this.InputSchemaSet.Schemas())
                            {
                                if (i++ == 0)
                                {
                                    foreach (XmlSchemaObject itemIs in schemaIs.Items)
                                    {
                                        // Named types are skipped here. Elements and other
                                        // top-level items are decorated and then appended to the
                                        // root sequence.
                                        if (!(itemIs is XmlSchemaType) )
                                        {
                                            if (itemIs is XmlSchemaAnnotated)
                                            {
                                                AddDtlForceAttribute(itemIs as XmlSchemaAnnotated);
                                            }
                                            // The as-casts give null for non-element items such as
                                            // top-level attributes. InjectHttpHeaders and
                                            // InjectGlobalHttpHeaders return early on null.
                                            InjectSupplementaryReference(itemIs as XmlSchemaElement);
                                            
                                            // Both header groups are inserted at index 0, so
                                            // global headers end up first. For example, [a, b]
                                            // becomes [HttpHeaders, a, b] and then
                                            // [GlobalHttpHeaders, HttpHeaders, a, b].
                                            if (this.Operation.ParametersHeaders.Count > 0)
                                            {
                                                InjectHttpHeaders(itemIs as XmlSchemaElement);
                                            }
                                            if (this.Operation.GlobalParametersHeaders.Count > 0)
                                            {
                                                InjectGlobalHttpHeaders(itemIs as XmlSchemaElement);
                                            }
                                            outerSequence.Items.Add(itemIs);
                                        }
                                    }
                                }
                                else
                                {
                                    schemaSet.Add(schemaIs);
                                }
                            }
                        }
                    }
                }
                // The Unique Particle Attribution check is switched off for the result set, so
                // content models that a validator could not match deterministically do not fail
                // compilation.
                XmlSchemaSet result = new XmlSchemaSet();
                result.CompilationSettings.EnableUpaCheck = false;
                result.Add(schema);
                // incorporate all imported/included schemas in the output schemaset
                if (Operation.OperationType != OperationType.HTTP)
                {
                    // Non-HTTP operations bring in schemaSet, which is empty except for the later
                    // MULTIOP schemas. The branch reads Operation.OperationType, so it is reached
                    // with a non-null operation.
                    SchemaLoader.IncorporateSchemas(result, schemaSet);
                }
                else if ( InputSchemaSet != null)
                {
                    // HTTP operations bring in the whole input schema set, which holds the element
                    // definitions that the InputSchema references point to.
                    SchemaLoader.IncorporateSchemas(result, this.InputSchemaSet);
                }

                return result;
            }
        }

        /// <summary>
        /// Applies the decorator to a single element. The MULTIOP loop calls it once for each
        /// top-level item of the first operation schema.
        /// </summary>
        private void InjectSupplementaryReference(XmlSchemaElement element)
        {
            SupplementaryReferenceDecorator referenceDecorator =
                new SupplementaryReferenceDecorator(element);
            referenceDecorator.Decorate();
        }

        /// <summary>
        /// Returns the first global element in enumeration order across all schemas, or null when
        /// no schema has a global element.
        /// </summary>
        private XmlSchemaElement GetMainElement(XmlSchemaSet set)
        {
            foreach (XmlSchema schema in set.Schemas())
            {
                foreach (XmlSchemaObject schemaObject in schema.Items)
                {
                    if (schemaObject is XmlSchemaElement)
                    {
                        return schemaObject as XmlSchemaElement;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces any existing unhandled attributes with the single dtl:root attribute, so it
        /// must be called on a freshly created root.
        /// </summary>
        private static void AddMainElementAttribute(XmlSchemaElement rootElement)
        {
            rootElement.UnhandledAttributes = CreateRootAttribute();
        }

        /// <summary>
        /// The attribute is created in a throwaway XmlDocument. Its prefix is chosen when the
        /// schema is written, from the schema's namespace map.
        /// </summary>
        private static XmlAttribute[] CreateRootAttribute()
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlAttribute rootAttribute = xmlDoc.CreateAttribute("root", "http://allador-software.com/Schemas/DTL");

            rootAttribute.Value = "true";

            return new XmlAttribute[] {rootAttribute};
        }

        /// <summary>
        /// Adds an HttpHeaders block as the first child of an element's content. It finds the
        /// content group either as the complex type's own particle or as the particle of a
        /// complex-content extension.
        /// </summary>
        private void InjectHttpHeaders(XmlSchemaElement element)
        {
            if (element == null)
                return;

            XmlSchemaElement httpParams = BuildHttpHeadersForWSDL();

            // Only elements with an inline complex type are changed. An element that names its
            // type through SchemaTypeName has a null SchemaType and is left as it is.
            if (element.SchemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = element.SchemaType as XmlSchemaComplexType;
                XmlSchemaGroupBase core = complexType.Particle as XmlSchemaGroupBase;

                if (core == null)
                {
                    XmlSchemaComplexContent complexContent = complexType.ContentModel as XmlSchemaComplexContent;

                    if (complexContent != null)
                    {
                        XmlSchemaComplexContentExtension extension = complexContent.Content as XmlSchemaComplexContentExtension;

                        if (extension != null)
                        {
                            core = extension.Particle as XmlSchemaGroupBase;                            
                        }
                    }
                }

                if (core != null)
                {
                    // Inserting at index 0 puts the headers before the element's own content.
                    core.Items.Insert(0, httpParams);
                }
                else
                {
                    // With no group found, a new sequence holding only the headers becomes the
                    // type's particle.
                    XmlSchemaSequence newGroup = new XmlSchemaSequence();

                    complexType.Particle = newGroup;
                    newGroup.Items.Add(httpParams);
                }
            }
        }

        /// <summary>
        /// Same steps as InjectHttpHeaders, but for the operation's global headers, under a
        /// GlobalHttpHeaders element.
        /// </summary>
        private void InjectGlobalHttpHeaders(XmlSchemaElement element)
        {
            if (element == null)
                return;

            XmlSchemaElement httpParams = BuildGlobalHttpHeadersForWSDL();

            if (element.SchemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = element.SchemaType as XmlSchemaComplexType;
                XmlSchemaGroupBase core = complexType.Particle as XmlSchemaGroupBase;

                if (core == null)
                {
                    XmlSchemaComplexContent complexContent = complexType.ContentModel as XmlSchemaComplexContent;

                    if (complexContent != null)
                    {
                        XmlSchemaComplexContentExtension extension = complexContent.Content as XmlSchemaComplexContentExtension;

                        if (extension != null)
                        {
                            core = extension.Particle as XmlSchemaGroupBase;
                        }
                    }
                }

                if (core != null)
                {
                    core.Items.Insert(0, httpParams);
                }
                else
                {
                    XmlSchemaSequence newGroup = new XmlSchemaSequence();

                    complexType.Particle = newGroup;
                    newGroup.Items.Add(httpParams);
                }
            }
        }



        /// <summary>
        /// Builds an HttpHeaders element with one child per operation parameter, named by Name
        /// rather than FriendlyName. The children get no type, so they default to anyType.
        /// </summary>
        private XmlSchemaElement BuildHttpHeadersForWSDL()
        {
            XmlSchemaElement schemaHttpHeaders = new XmlSchemaElement();

            schemaHttpHeaders.Name = "HttpHeaders";

            XmlSchemaComplexType complexHttpHeaders = new XmlSchemaComplexType();

            XmlSchemaSequence sequenceHttpHeaders = new XmlSchemaSequence();

            complexHttpHeaders.Particle = sequenceHttpHeaders;
            schemaHttpHeaders.SchemaType = complexHttpHeaders;

            foreach (IParameterDetails param in this.Operation.ParametersHeaders)
            {
                XmlSchemaElement head = new XmlSchemaElement();

                head.Name = param.Name;
                sequenceHttpHeaders.Items.Add(head);
            }
            return schemaHttpHeaders;
        }

        /// <summary>
        /// Same shape as BuildHttpHeadersForWSDL, built from GlobalParametersHeaders under the name
        /// GlobalHttpHeaders.
        /// </summary>
        private XmlSchemaElement BuildGlobalHttpHeadersForWSDL()
        {
            XmlSchemaElement schemaHttpHeaders = new XmlSchemaElement();

            schemaHttpHeaders.Name = "GlobalHttpHeaders";

            XmlSchemaComplexType complexHttpHeaders = new XmlSchemaComplexType();

            XmlSchemaSequence sequenceHttpHeaders = new XmlSchemaSequence();

            complexHttpHeaders.Particle = sequenceHttpHeaders;
            schemaHttpHeaders.SchemaType = complexHttpHeaders;

            foreach (IParameterDetails param in this.Operation.GlobalParametersHeaders)
            {
                XmlSchemaElement head = new XmlSchemaElement();

                head.Name = param.Name;
                sequenceHttpHeaders.Items.Add(head);
            }
            return schemaHttpHeaders;
        }

        /// <summary>
        /// Turns any parse failure into null instead of letting the exception reach the caller.
        /// </summary>
        private System.Xml.Schema.XmlSchema CreateSchemaObjectFromString(string schema)
        {
            try
            {
                return System.Xml.Schema.XmlSchema.Read(new StringReader(schema), null);
            }
            catch
            {
                return null;
            }
        }

        private string GetTargetNamespaceForSchema(XmlSchema schema)
        {
            return schema.TargetNamespace;
        }

        /// <summary>
        /// Both null and an empty target namespace count as having none.
        /// </summary>
        private bool TargetNamespaceExists(XmlSchema schema)
        {
            return !String.IsNullOrEmpty(schema.TargetNamespace);
        }

        /// <summary>
        /// Adds dtl:force="true" unless an attribute with that local name and namespace is already
        /// present, so calling it twice adds only one attribute.
        /// </summary>
        private static void AddDtlForceAttribute(XmlSchemaAnnotated annotated)
        {
            XmlDocument xmlDoc = new XmlDocument();
            
            if (annotated.UnhandledAttributes != null)
            {
                foreach (XmlAttribute attribute in annotated.UnhandledAttributes)
                {
                    if (attribute.NamespaceURI == "http://allador-software.com/Schemas/DTL" && attribute.LocalName == "force")
                    {
                        return;
                    }
                }
            }

            // The array grows by one and keeps the existing attributes. For example, two existing
            // attributes give a new array of 3, with force placed at index 2.
            int attributes = annotated.UnhandledAttributes == null ? 1 : annotated.UnhandledAttributes.Length + 1;

            XmlAttribute[] newAttributes = new XmlAttribute[attributes];

            if (annotated.UnhandledAttributes != null)
            {
                Array.Copy(annotated.UnhandledAttributes, newAttributes, annotated.UnhandledAttributes.Length);
            }

            XmlAttribute dtlForce = xmlDoc.CreateAttribute("dtl", "force", "http://allador-software.com/Schemas/DTL");

            dtlForce.Value = "true";

            newAttributes[attributes - 1] = dtlForce;

            annotated.UnhandledAttributes = newAttributes;
        }

        /// <summary>
        /// Same copy-and-append steps as AddDtlForceAttribute, for
        /// dtl:AllowFurtherMappingCheck="true".
        /// </summary>
        private void AddAllowFurtherMappingCheckAttribute(XmlSchemaAnnotated annotated)
        {
            XmlDocument xmlDoc = new XmlDocument();

            if (annotated.UnhandledAttributes != null)
            {
                foreach (XmlAttribute attribute in annotated.UnhandledAttributes)
                {
                    if (attribute.NamespaceURI == "http://allador-software.com/Schemas/DTL" && attribute.LocalName == "AllowFurtherMappingCheck")
                    {
                        return;
                    }
                }
            }

            int attributes = annotated.UnhandledAttributes == null ? 1 : annotated.UnhandledAttributes.Length + 1;

            XmlAttribute[] newAttributes = new XmlAttribute[attributes];

            if (annotated.UnhandledAttributes != null)
            {
                Array.Copy(annotated.UnhandledAttributes, newAttributes, annotated.UnhandledAttributes.Length);
            }

            XmlAttribute cont = xmlDoc.CreateAttribute(
                "dtl", "AllowFurtherMappingCheck",
                    "http://allador-software.com/Schemas/DTL");

            cont.Value = "true";

            newAttributes[attributes - 1] = cont;

            annotated.UnhandledAttributes = newAttributes;
        }

        /// <summary>
        /// Finds the top-level element typed ParametersAndHeadersType and appends the element
        /// children of its sequence to the given sequence. It reads ElementSchemaType, so the
        /// schema must already be compiled or nothing is found.
        /// </summary>
        private void AddParametersAndHeaders(XmlSchemaSequence sequence, XmlSchema schemaParamsHead)
        {
            string schemaParamName = "ParametersAndHeadersType";

            foreach (XmlSchemaObject obj in schemaParamsHead.Items)
            {
                XmlSchemaElement el = obj as XmlSchemaElement;
                if (el != null && schemaParamName == el.SchemaTypeName.Name)
                {
                    XmlSchemaComplexType cplx = el.ElementSchemaType as XmlSchemaComplexType;
                    if (cplx != null)
                    {
                        XmlSchemaSequence seq = cplx.Particle as XmlSchemaSequence;
                        if (seq != null)
                        {
                            foreach (XmlSchemaObject elem in seq.Items)
                            {
                                if (elem is XmlSchemaElement)
                                {
                                    sequence.Items.Add(elem);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches on the local type name only, ignoring the namespace.
        /// </summary>
        private bool ContainsType(string[] allowedTypeNames, XmlQualifiedName typeName)
        {
            foreach (string allowedName in allowedTypeNames)
            {
                if (allowedName == typeName.Name)
                    return true;
            }
            return false;
        }

        #region Data Inputs
        public XmlSchemaSet DataInputs
        {
            get
            {
                // Null when no input is selected. DTLSchemaSetSource then skips the
                // unresolved-text capture.
                if (InputData == null)
                    return null;

                return readInputSchemaSet();
            }
        }
        
        /// <summary>
        /// RecordSource and Recordset inputs get a generated row schema, and CustomObject inputs
        /// read XSD text stored in the object's configuration. Any other type yields null.
        /// </summary>
        private XmlSchemaSet readInputSchemaSet()
        {            
            switch (InputData.Type)
            {
                case ObjectType.RecordSource:
                case ObjectType.Recordset:
                    return readOtherInputSchemaSet();
                case ObjectType.CustomObject:
                    return readCustomInputSchemaSet();
            }
            return null;
        }                

        private XmlSchemaSet readCustomInputSchemaSet()
        {
            // The cast throws InvalidCastException if the input object does not implement
            // IObjectInformationAccessor.
            ICustomObjectInformation coi = ((IObjectInformationAccessor)InputData).CustomObjectInformation;
            if (coi != null)
            {
                // A stored list of schemas is tried first, and a single XSD text is the fallback
                // when no list is stored.
                XmlSchemaSet set = readInputSchemaSet(coi);
                if (set == null)
                    set = readInputSchemaAsSchemaSet(coi);
                return set;
            }
            return null;
        }

        private XmlSchemaSet readOtherInputSchemaSet()
        {
            XmlSchema schema = readOtherInputSchema();
            if (schema == null)
            {
                return null;
            }
            XmlSchemaSet set = new XmlSchemaSet();
            set.Add(schema);

            return set;
        }

        private XmlSchemaSet readInputSchemaAsSchemaSet(ICustomObjectInformation customObjectInformation)
        {
            XmlSchema schema = readXSDSchemaInput(customObjectInformation);
            if (schema == null)
                return null;
            XmlSchemaSet set = new XmlSchemaSet();
            set.Add(schema);
            return set;
        }

        /// <summary>
        /// The key combines the parameter name, for example ParameterName "Order" gives
        /// "XSD_Schema_Order_Set". A missing or empty list returns null so that the caller uses the
        /// fallback.
        /// </summary>
        private XmlSchemaSet readInputSchemaSet(ICustomObjectInformation customObjectInformation)
        {
            List<string> allXsdSchemas = GetConfigField(customObjectInformation, "XSD_Schema_" + InputData.ParameterName + "_Set") as List<string>;            
            if (allXsdSchemas == null || allXsdSchemas.Count == 0)
                return null;            
            return SchemaLoader.RestoreSchemaSet(allXsdSchemas);            
        }

        /// <summary>
        /// Builds a schema in the service namespace for table-shaped input: a RecordSource element
        /// holding any number of Row elements, each with one child per column.
        /// </summary>
        private XmlSchema readOtherInputSchema()
        {
            XmlSchema schema = new XmlSchema();
            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
            schema.Version = "1.0";
            
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("lanreLia", "http://www.allador-software.com/WebSvcCon");
            schema.Namespaces = namespaces;
            schema.TargetNamespace = "http://www.allador-software.com/WebSvcCon";
            XmlSchemaSequence formatSequence = null;

            // Document inputs from another step get a FormatData element that wraps RecordSource.
            // A recordset input puts RecordSource at the top level instead.
            if (InputData != null && InputData.Type == ObjectType.RecordSource)
            {
                // <xs:element name="FormatData" 
                XmlSchemaElement formatElement = new XmlSchemaElement();
                schema.Items.Add(formatElement);
                formatElement.Name = "FormatData";

                // <xs:complexType>
                XmlSchemaComplexType formatComplexType = new XmlSchemaComplexType();
                formatElement.SchemaType = formatComplexType;

                // <xs:sequence>

                formatSequence = new XmlSchemaSequence();
                formatComplexType.Particle = formatSequence;

            }
            // <xs:element name="RecordSource" >
            XmlSchemaElement element = new XmlSchemaElement();

			if(formatSequence != null)
			{
				formatSequence.Items.Add(element);
			}
			else
			{
				schema.Items.Add(element);
			}
            
            // The element is only named when InputData is set. The callers reach this method only
            // with InputData already set.
            if (InputData != null) 
            {
                element.Name = "RecordSource";
            }

            // <xs:complexType>
            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            element.SchemaType = complexType;

            // <xs:choice minOccurs="0" maxOccurs="unbounded">
            XmlSchemaChoice rowElement = new XmlSchemaChoice();
            // The choice has minOccurs 0 and maxOccurs unbounded, so a RecordSource with no rows
            // is valid, and so is one with any number of rows.
            rowElement.MinOccurs = 0;
            rowElement.MaxOccursString = "unbounded";
            complexType.Particle = rowElement;

            // <xs:element name="Row" >
            XmlSchemaElement recordsetRowCount = new XmlSchemaElement();
            recordsetRowCount.Name = "Row";
            rowElement.Items.Add(recordsetRowCount);

            // <xs:complexType>
            XmlSchemaComplexType recordsetRowCountComplexType = new XmlSchemaComplexType();
            recordsetRowCount.SchemaType = recordsetRowCountComplexType;

            // <xs:sequence>
            XmlSchemaSequence recordsetRowCountSequence = new XmlSchemaSequence();
            recordsetRowCountComplexType.Particle = recordsetRowCountSequence;

            // Column elements are added only when the input's ObjectConfig is an
            // IRecordsetInformation. Otherwise Row gets an empty sequence.
            if (_state.InputData != null && _state.InputData.ObjectConfig != null && _state.InputData.ObjectConfig is IRecordsetInformation)
            {                
                foreach (ColumnDescriptor colDec in (_state.InputData.ObjectConfig as IRecordsetInformation).ColumnSchema)
                {
                    //   <xs:element name="Column1" type="xs:string"/>
                    XmlSchemaElement columnElem = new XmlSchemaElement();
                    recordsetRowCountSequence.Items.Add(columnElem);
                    // Column names are encoded into valid XML names. For example, "Order Id"
                    // becomes "Order_x0020_Id".
                    columnElem.Name = XmlConvert.EncodeName(colDec.ColumnName);
                    // GUID columns map to xs:string and Float columns to xs:decimal. A data type
                    // not listed here leaves the element untyped, which means xs:anyType.
                    switch (colDec.DataType)
                    {
                        case ColumnDataType.Text:
                            columnElem.SchemaTypeName = new XmlQualifiedName("string", "http://www.w3.org/2001/XMLSchema");
                            break;                        
                        case ColumnDataType.Bool:
                            columnElem.SchemaTypeName = new XmlQualifiedName("boolean", "http://www.w3.org/2001/XMLSchema");
                            break;
                        case ColumnDataType.Binary:
                            columnElem.SchemaTypeName = new XmlQualifiedName("hexBinary", "http://www.w3.org/2001/XMLSchema");
                            break;
                        case ColumnDataType.DateTime:
                            columnElem.SchemaTypeName = new XmlQualifiedName("dateTime", "http://www.w3.org/2001/XMLSchema");
                            break;
                        case ColumnDataType.GUID:
                            columnElem.SchemaTypeName = new XmlQualifiedName("string", "http://www.w3.org/2001/XMLSchema");
                            break;
                        case ColumnDataType.Int:
                            columnElem.SchemaTypeName = new XmlQualifiedName("int", "http://www.w3.org/2001/XMLSchema");
                            break;
                        case ColumnDataType.Float:
                            columnElem.SchemaTypeName = new XmlQualifiedName("decimal", "http://www.w3.org/2001/XMLSchema");
                            break;
                    }
                }
            }

            return schema;
        }

        /// <summary>
        /// Tries the parameter-specific key "XSD_Schema_" followed by the parameter name, then the
        /// generic "XSD Schema" key. It returns null when both are empty. XmlSchema.Read with a
        /// null handler throws on malformed text.
        /// </summary>
        private XmlSchema readXSDSchemaInput(ICustomObjectInformation customObjectInformation)
        {
            string xsdSchema = GetConfigField(customObjectInformation, "XSD_Schema_" + InputData.ParameterName) as string;
            if (string.IsNullOrEmpty(xsdSchema))
            {
                xsdSchema = GetConfigField(customObjectInformation, "XSD Schema") as string;
            }
            if (string.IsNullOrEmpty(xsdSchema))
                return null;

            using (StringReader sr = new StringReader(xsdSchema))
            {
                return XmlSchema.Read(sr, null);
            }
        }
        
        /// <summary>
        /// Writes the requested field name and the returned value to the trace listeners around
        /// each configuration lookup.
        /// </summary>
        private static object GetConfigField(ICustomObjectInformation coi, string name)
        {
            // this method was added to help track down a little derp where, occasionally, XML documents are genreated that have no XSD Schema elemnts
            // it is very hard to reproduce in other scenarios, which this trace measurements might help expsoe
            System.Diagnostics.Trace.WriteLine("GetConfigField: " + name);
            System.Object result = coi.GetConfigField(name);
            System.Diagnostics.Trace.WriteLine(result);
            return result;
        }
        
        #endregion

		/// <summary>
		/// Must be called before Save, IsModified, the input lists and the configuration members,
		/// because it sets the fields they read. Values are written straight to _state, so no
		/// setter runs: there is no notification, no source-type forcing and no schema rebuild.
		/// </summary>
		public void Load(StepConfiguration stepConfig, IGlobalConfiguration globalConfig, ICustomMappableObjects mappableObjects)
		{
			_mappableObjects = mappableObjects;

			_globalConfig = globalConfig;
			_stepConfig = stepConfig;

			_state.Name = stepConfig.Name;
			_state.Description = stepConfig.Description;
			// The configuration is restored before the operation, because the operation lookup
			// below depends on IsConfigurationValid.
			_state.Configuration = _globalConfig.GetConfiguration(stepConfig.WebServiceID);
			_state.FileDocumentPath = stepConfig.FileDocumentPath;
			_state.FileDocumentContentType = stepConfig.FileDocumentContentType;
			// InputData is assigned to the field, bypassing the setter. The stored InputType and
			// SourceType are then restored as saved rather than derived again.
			_state.InputData = stepConfig.InputData;
			_state.InputType = stepConfig.InputType;
			_state.Operation = IsConfigurationValid ? Configuration.GetOperationDetails(stepConfig.OperationID) : null;
			_state.SourceType = stepConfig.SourceType;
			_state.CallFreqPerHighestObjLevel = stepConfig.CallFreqPerHighestObjLevel;
			_state.InputSchemaUnresolved = stepConfig.InputSchemaUnresolved;
			// The transformation is parsed only when stored DTL text exists. A step saved without
			// mappings keeps whatever transformation the state already holds.
			if (_state.DtlConfiguration != null && !stepConfig.DtlConfig.Empty)
			{
				using (TextReader textReader = stepConfig.DtlConfig.CreateReader())
				{
					_state.DtlConfiguration.Transformation = Transformation.FromXml(textReader);
				}
			}
			_state.StepFailOption = stepConfig.StepFailOption;
			_state.TaskFailOption = stepConfig.TaskFailOption;

			// Picks the layout saved under the current machine, domain and user key, or defaults.
			_state.FormLayoutSettings = GetLayoutSettings(stepConfig);

			//Tweak: we need to refresh the operation if friendly names for global and operation headers needs to be revalidated
			if (_state.DtlConfiguration != null && Operation != null)
			{
				// Rebuilds the destination schema when the parameter names it was built with no
				// longer match the operation's current lists.
				RefreshFriendlyParameterNamesIfNeeded();
			}
			// Reset last, after any rebuild, so a freshly loaded step reads as unmodified.
			_modified = false;
		}

        /// <summary>
        /// The validator compares the current destination schema with the operation's parameter and
        /// global header lists. When they differ, RefreshOperation builds the schema again under
        /// the same operation ID, keeping the mappings.
        /// </summary>
        private void RefreshFriendlyParameterNamesIfNeeded()
        {
            IFriendlyParameterValidator friendlyParamValidator = new FriendlyParameterValidator(_state.DtlConfiguration.DestinationSchemaSet, Operation.ParametersHeaders, Operation.GlobalParametersHeaders);
            if (!friendlyParamValidator.AreTheSame())
            {//refresh
                RefreshOperation(Operation.OperationID);
            }
        }

        /// <summary>
        /// A missing entry yields a new default settings object, never null.
        /// </summary>
        private ToolConfigLayoutSettings GetLayoutSettings(StepConfiguration stepConfig)
        {
            ToolConfigLayoutSettings settings = null;

            stepConfig.FormLayoutSettingsDictionary.TryGetValue(_formatLayoutSettingsKey, out settings);

            return (settings == null) ? new ToolConfigLayoutSettings() : settings;
        }

		/// <summary>
		/// Writes the state back into the step configuration. If serializing the transformation or
		/// building the error schema throws, a message box is shown and Save returns early: the
		/// fields after it are not written and _modified stays as it was.
		/// </summary>
		public void Save()
		{
			_stepConfig.Name = _state.Name;
			_stepConfig.Description = _state.Description;
			_stepConfig.FileDocumentContentType = _state.FileDocumentContentType;
			_stepConfig.FileDocumentPath = _state.FileDocumentPath;
			_stepConfig.InputData = _state.InputData;
			_stepConfig.InputType = _state.InputType;
			try
			{
				if (_state.DtlConfiguration != null)
				{
					using (LargeString largeString = new LargeString())
					{
						using (TextWriter textWriter = largeString.CreateWriter())
						{
							// The transformation is serialized into a fresh LargeString, which
							// becomes the stored DTL text that IsModified later compares against.
							_state.DtlConfiguration.Transformation.ToXml(textWriter);
						}
						_stepConfig.DtlConfig = largeString;
					}

                    // The error schema set is built once and then reused until the operation
                    // changes. IsValidErrorSchema fills the same field, so whichever of the two
                    // runs first builds it.
                    if (_errorSchemaSet == null)
                    {
                        // Builds the error schema from the current destination schema when the
                        // cache is empty. A null result leaves the stored error schema unchanged.
                        _errorSchemaSet = Operation.GetErrorSchemaSet(_state.DtlConfiguration.DestinationSchemaSet);
                    }
                    if (_errorSchemaSet != null)
                    {
                        _stepConfig.ErrorSchemaSet = _errorSchemaSet;
                    }

				}
			}
			catch (System.Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message,
						Language.Text(LanguageConstants.CaptionError), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

            // The output schema set is generated again from the current operation on every
            // successful save.
            _stepConfig.OutputSchemaSet = GenerateOutputSchemaSet();

			// Dereferences the operation and the configuration, so both must be set. CheckValid
			// requires both before a step can count as valid.
			_stepConfig.OperationID = _state.Operation.OperationID;
			_stepConfig.SourceType = _state.SourceType;
			_stepConfig.CallFreqPerHighestObjLevel = _state.CallFreqPerHighestObjLevel;
			_stepConfig.WebServiceID = _state.Configuration.ConfigurationID;
			_stepConfig.InputSchemaUnresolved = _state.InputSchemaUnresolved;

            // Layout is persisted under the current user key, unless that key is empty.
            SaveLayoutSettings();

			_stepConfig.StepFailOption = _state.StepFailOption;
			_stepConfig.TaskFailOption = _state.TaskFailOption;

			// Hands the connections used by the DTL configuration to the shared-connections
			// helper.
			_dbConnectionsHelper.SaveConnections(_state.DtlConfiguration.UsedConnectionsList);

			_modified = false;
		}

        /// <summary>
        /// Replaces any existing entry for this user's key with the current layout. The dictionary
        /// is then assigned back through the property.
        /// </summary>
        private void SaveLayoutSettings()
        {
            if (string.IsNullOrEmpty(_formatLayoutSettingsKey))
            {
                return;
            }

            Dictionary<string, ToolConfigLayoutSettings> layoutSettings = _stepConfig.FormLayoutSettingsDictionary;

            if (layoutSettings.ContainsKey(_formatLayoutSettingsKey))
            {
                layoutSettings.Remove(_formatLayoutSettingsKey);
            }
            layoutSettings.Add(_formatLayoutSettingsKey, _state.FormLayoutSettings);

            ///we need to re-assign to persist changes
            _stepConfig.FormLayoutSettingsDictionary = layoutSettings;
        }

        /// <summary>
        /// Builds and caches the error schema. Once the cache is filled, later calls return Ok
        /// without building it again. On failure, the localized message is formatted with the
        /// operation name, a newline and the exception message.
        /// </summary>
        public ValidationResult IsValidErrorSchema()
        {
            try
            {
                if (_errorSchemaSet == null)
                {
                    _errorSchemaSet = Operation.GetErrorSchemaSet(_state.DtlConfiguration.DestinationSchemaSet);
                }
                return ValidationResult.Ok();
            }
            catch (System.Exception e)
            {
                return ValidationResult.Fail(
                    String.Format(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_DTL_InValidErrorSchema,
                            "<The operation called: {0} has an invalid Error Schema {1} Problem description: {2}>"),
                            Operation.Name, System.Environment.NewLine, e.Message));
            }
        }

        /// <summary>
        /// Builds the output schema set only to see whether it throws. The result is discarded.
        /// </summary>
        public ValidationResult IsValidOutputSchema()
        {
            try
            {
                GenerateOutputSchemaSet();
                return ValidationResult.Ok();
            }
            catch (System.Exception e)
            {
                return ValidationResult.Fail(
                    String.Format(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_DTL_InValidOutputSchema,
                            "<The operation called: {0} has an invalid Output Schema {1} Problem description: {2}>"),
                            Operation.Name, System.Environment.NewLine, e.Message));
            }
        }

        #endregion

        /// <summary>
        /// Runs checks in a fixed order: name, configuration, operation, document source, DTL
        /// mapping, fail options, error schema, output schema. It returns the first non-Ok result,
        /// so a mapping warning skips every check after it.
        /// </summary>
        public ValidationResult CheckValid()
        {
            if (!Validations.IsNameValid(_state.Name))
            {
                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVSTEPANME, "<Invalid step name>"));
            }

            if (!IsConfigurationValid)
            {
                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVCONFIG, "<Invalid configuration>"));
            }

            if (!IsOperationValid)
            {
                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVOPER, "<Invalid operation>"));
            }

            // Document-source checks apply only when the operation accepts document input.
            // Another-step sources need input data, and file sources need a valid path and a
            // non-empty content type.
            if (IsDocumentSourceAllowed)
            {
                switch (_state.SourceType)
                {
                    case DocumentSourceType.AnotherStep:
                        {
                            if (_state.InputData == null)
                            {
                                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_NODOCSRC, "<Missing another step document source>"));
                            }

                            break;
                        }

                    case DocumentSourceType.FromFile:
                        {
                            if (!Validations.IsFilePathValid(_state.FileDocumentPath))
                            {
                                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVFILEPATH, "<Invalid file path>"));
                            }

                            if (FileDocumentContentType == null || FileDocumentContentType.Length == 0)
                            {
                                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVDOCSRC, "<Missing document source>"));
                            }

                            break;
                        }

                    // Any other source type counts as a missing document source.
                    default:
                        {
                            return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVDOCSRC, "<Missing document source>"));
                        }
                }
            }

            // A valid configuration with unsatisfied consumers returns Warn. An invalid
            // configuration returns Fail whether or not consumers are satisfied.
            bool consumersSatisfied = _state.DtlConfiguration.AreConsumersSatisfied;
            bool validConfig = _state.DtlConfiguration.IsConfigurationValid;

            bool valid = consumersSatisfied && validConfig;
            if (_state.DtlConfiguration != null && validConfig && !consumersSatisfied)
            {
                return ValidationResult.Warn(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_NOTALLNODESMAPPED, "<Not all required nodes are mapped. Proceed?>"));
            }

            if (_state.DtlConfiguration != null && !valid)
            {
                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVDTLCONF, "<Invalid DTL configuration>"));
            }

            if (!Validations.IsStepFailOptionValid(_state.StepFailOption))
            {
                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVSTEPFAIL, "<Invalid step fail option>"));
            }

            if (!Validations.IsTaskFailOptionValid(_state.TaskFailOption))
            {
                return ValidationResult.Fail(_lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_INVTASKFAIL, "<Invalid task fail option>"));
            }

            ValidationResult result = this.IsValidErrorSchema();
            if (!result.IsValid)
            {
                return result;
            }

            result = this.IsValidOutputSchema();
            if (!result.IsValid)
            {
                return result;
            }

            return ValidationResult.Ok();
        }

        public bool IsDocumentSourceAllowed
        {
            // Requires a valid operation that accepts document input.
            get { return IsOperationValid && _state.Operation.AllowsDocumentInput; }
        }

        public bool IsDocumentSourceAvailable
        {
            // True only when document input is allowed and the current input is not already a
            // document from another step.
            get { return IsDocumentSourceAllowed && _state.InputType != InputSourceType.Document; }
        }

        private bool IsOperationValid
        {
            // The operation is checked against the selected configuration, not on its own.
            get { return Validations.IsOperationValid(_state.Operation, Configuration); }
        }

        public bool IsConfigurationValid
        {
            get { return Validations.IsConfigurationValid(Configuration); }
        }


        #region IMappableObjectBase Members

        /// <summary>
        /// Forwards the manager to the DTL configuration, which uses it for the database
        /// connections in its mappings.
        /// </summary>
        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            _state.DtlConfiguration.SetConnectionsManager(connectionsManager);
        }

        #endregion

        #region Schema Generation
        /// <summary>
        /// Produces schema text with four named complex types (query parameters, global headers,
        /// headers, input parameters), a ParametersAndHeadersType that wraps them, and a top-level
        /// ParametersAndHeaders element. On a write failure it shows the exception and returns an
        /// empty string.
        /// </summary>
        private String GenerateParametersHeadersSchema(IList<IParameterDetails> items, IList<IParameterDetails> globalItems)
        {
            XmlSchema schema = new XmlSchema();
            MemoryStream ms = new MemoryStream(1024);

            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
            schema.Version = "1.0";

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("lanreLia", "http://www.allador-software.com/WebSvcCon");
            schema.Namespaces = namespaces;

            // QueryParameterType            
            XmlSchemaComplexType queryParametersType = new XmlSchemaComplexType();
            queryParametersType.Name = "QueryParametersType";
            schema.Items.Add(queryParametersType);

            // GlobalHTTPHeaderParameters

            XmlSchemaComplexType globalHeaderParametersTypeType = new XmlSchemaComplexType();
            globalHeaderParametersTypeType.Name = "GlobalHTTPHeaderParametersType";
            schema.Items.Add(globalHeaderParametersTypeType);

            // HTTPHeaderParameters

            XmlSchemaComplexType headerParametersTypeType = new XmlSchemaComplexType();
            headerParametersTypeType.Name = "HTTPHeaderParametersType";
            schema.Items.Add(headerParametersTypeType);

            // InputParameters

            XmlSchemaComplexType inputParametersTypeType = new XmlSchemaComplexType();
            inputParametersTypeType.Name = "InputParametersType";
            schema.Items.Add(inputParametersTypeType);

            // QueryParameterTypeSequence
            XmlSchemaSequence queryTypeSequence = new XmlSchemaSequence();
            // Each wrapper sequence occurs exactly once inside its named type. Its items are the
            // individual parameter elements added below.
            queryParametersType.Particle = queryTypeSequence;
            queryTypeSequence.MinOccurs = 1;
            queryTypeSequence.MaxOccurs = 1;


            // HTTPHeaderParametersTypeSequence

            XmlSchemaSequence headerTypeSequence = new XmlSchemaSequence();
            headerParametersTypeType.Particle = headerTypeSequence;
            headerTypeSequence.MinOccurs = 1;
            headerTypeSequence.MaxOccurs = 1;

            // GlobalHTTPHeaderParametersTypeSequence

            XmlSchemaSequence globalHeaderTypeSequence = new XmlSchemaSequence();
            globalHeaderParametersTypeType.Particle = globalHeaderTypeSequence;
            globalHeaderTypeSequence.MinOccurs = 1;
            globalHeaderTypeSequence.MaxOccurs = 1;


            // InputParametersSequence

            XmlSchemaSequence inputTypeSequence = new XmlSchemaSequence();
            inputParametersTypeType.Particle = inputTypeSequence;
            inputTypeSequence.MinOccurs = 1;
            inputTypeSequence.MaxOccurs = 1;


            if (items != null)
            {
                foreach (IParameterDetails param in items)
                {
                    XmlSchemaElement singleParam = new XmlSchemaElement();

                    // HTTPHeader parameters go to Headers, and HTTPQuery and Input parameters go
                    // to Parameters. Parameters of any other type are placed in neither sequence.
                    if (param.Type == ParameterType.HTTPHeader)
                    {
                        headerTypeSequence.Items.Add(singleParam);
                    }
                    else if (param.Type == ParameterType.HTTPQuery || param.Type == ParameterType.Input)
                    {
                        queryTypeSequence.Items.Add(singleParam);
                    }
                    
                    // The friendly name wins when set. For example, Name "x-key" with FriendlyName
                    // "ApiKey" gives an element named "ApiKey".
                    singleParam.Name = String.IsNullOrEmpty(param.FriendlyName) ? param.Name : param.FriendlyName;
                    // No xs:id: the element is shown (and its type inlined) in more than one place, and an id must be unique.
                    // Optional parameters can be passed as void
                    singleParam.IsNillable = param.Optional;
                    // Optional parameters are both nillable and allowed to be absent (minOccurs
                    // 0). Required ones must appear once. All values are typed as xs:string.
                    singleParam.MinOccurs = param.Optional ? 0 : 1;
                    singleParam.SchemaTypeName = new XmlQualifiedName("string", "http://www.w3.org/2001/XMLSchema");
                }

            }

            if (globalItems != null)
            {    
                // Global header parameters all go into the global header sequence, whatever their
                // type, with the same naming and optional-parameter rules as above.
                foreach (IParameterDetails param in globalItems)
                {
                    XmlSchemaElement singleParam = new XmlSchemaElement();

                    globalHeaderTypeSequence.Items.Add(singleParam);
                    
                    singleParam.Name = String.IsNullOrEmpty(param.FriendlyName) ? param.Name : param.FriendlyName;
                    // Optional parameters can be passed as void
                    singleParam.IsNillable = param.Optional;
                    singleParam.MinOccurs = param.Optional ? 0 : 1;
                    singleParam.SchemaTypeName = new XmlQualifiedName("string", "http://www.w3.org/2001/XMLSchema");
                }
            }


            // ParametersAndHeaders
            XmlSchemaComplexType parametersAndHeadersType = new XmlSchemaComplexType();
            parametersAndHeadersType.Name = "ParametersAndHeadersType";
            schema.Items.Add(parametersAndHeadersType);

            // The target namespace is set here, before the references below name types in that
            // namespace.
            schema.TargetNamespace = "http://www.allador-software.com/WebSvcCon";
            XmlSchemaSequence parametersAndHeadersSequence = new XmlSchemaSequence();

            parametersAndHeadersType.Particle = parametersAndHeadersSequence;
            parametersAndHeadersSequence.MinOccurs = 1;
            parametersAndHeadersSequence.MaxOccurs = 1;

            // Each wrapper element is added only when its sequence has items, in the order
            // GlobalHeaders, Headers, Parameters. For example, one header and two query parameters
            // give Headers followed by Parameters.
            XmlSchemaElement globalHeadersElem = new XmlSchemaElement();
            if (globalHeaderTypeSequence.Items.Count > 0)
                parametersAndHeadersSequence.Items.Add(globalHeadersElem);
            globalHeadersElem.Name = "GlobalHeaders";
            globalHeadersElem.SchemaTypeName = new System.Xml.XmlQualifiedName("GlobalHTTPHeaderParametersType", "http://www.allador-software.com/WebSvcCon");

            XmlSchemaElement headersElem = new XmlSchemaElement();
            if (headerTypeSequence.Items.Count > 0)
                parametersAndHeadersSequence.Items.Add(headersElem);
            headersElem.Name = "Headers";
            headersElem.SchemaTypeName = new System.Xml.XmlQualifiedName("HTTPHeaderParametersType", "http://www.allador-software.com/WebSvcCon");

            XmlSchemaElement parametersElem = new XmlSchemaElement();
            if (queryTypeSequence.Items.Count > 0)
              parametersAndHeadersSequence.Items.Add(parametersElem);
            parametersElem.Name = "Parameters";
            parametersElem.SchemaTypeName = new System.Xml.XmlQualifiedName("QueryParametersType", "http://www.allador-software.com/WebSvcCon");

            XmlSchemaElement inputParamsElem = new XmlSchemaElement();
            inputParamsElem.Name = "InputParameters";
            inputParamsElem.SchemaTypeName = new System.Xml.XmlQualifiedName("InputParametersType", "http://www.allador-software.com/WebSvcCon");

            
            // The single top-level element. OperationInputSchemas finds it by its type name,
            // ParametersAndHeadersType.
            XmlSchemaElement top = new XmlSchemaElement();
            schema.Items.Add(top);
            top.Name = "ParametersAndHeaders";
            top.SchemaTypeName = new System.Xml.XmlQualifiedName("ParametersAndHeadersType",
                "http://www.allador-software.com/WebSvcCon");
            
            try
            {
                // The schema is written to the memory stream, which is then rewound to the start
                // so the reader returns the whole text.
                schema.Write(ms);
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(ms))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString(), _lang.GetStringDefault(CodeConstants.WSSCFG_COMPONENT, CodeConstants.WSSCFG_STEPCFG, "Step configuration>"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return "";
        }

        /// <summary>
        /// Builds the output schema under a WebService root marked dtl:root. MULTIOP moves the
        /// first operation schema's items under the root. HTTP and WSDL wrap response headers and
        /// output elements in an element named after the operation. Requires a non-null operation.
        /// </summary>
        private XmlSchemaSet GenerateOutputSchemaSet()
        {
            XmlSchema schema = new XmlSchema();

            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
            schema.TargetNamespace = "http://www.allador-software.com/WebSvcCon";

            XmlSchemaElement rootElement = new XmlSchemaElement();
            rootElement.Name = "WebService";
            XmlSchemaComplexType rootComplexType = new XmlSchemaComplexType();
            XmlSchemaSequence rootSequence = new XmlSchemaSequence();

            AddMainElementAttribute(rootElement);

            XmlSchemaSet restSchemaSet = new XmlSchemaSet();
            // For MULTIOP, the first schema the set enumerates supplies its namespace prefixes,
            // its non-type items (added to the root sequence) and its named types (copied into the
            // generated schema). Later schemas are added to the result unchanged.
            if (Operation.OperationType == OperationType.MULTIOP)
            {
                XmlSchemaSet tempSet = Operation.OutputSchemaSet;
                int i = 0;
                foreach (XmlSchema schemaIs in tempSet.Schemas())
                {
                    if (i++ == 0)
                    {
                        foreach (XmlQualifiedName nsSch in schemaIs.Namespaces.ToArray())
                        {
                            schema.Namespaces.Add(nsSch.Name, nsSch.Namespace);
                        }
                        bool injected = false;
                        foreach (XmlSchemaObject itemIs in schemaIs.Items)
                        {
                            if (!(itemIs is XmlSchemaType))
                            {
                                rootSequence.Items.Add(itemIs);
                            }

                            // Only the first element of that schema is decorated. Named types are
                            // copied into the generated schema by the loop that follows.
                            if (itemIs is XmlSchemaElement && !injected)
                            {
                                SupplementaryReferenceDecorator referenceDecorator =
                                    new SupplementaryReferenceDecorator(itemIs as XmlSchemaElement);
                                referenceDecorator.Decorate();
                                injected = true;
                            }
                        }

                        foreach (XmlSchemaObject itemIs in schemaIs.Items)
                        {
                            XmlSchemaType type = itemIs as XmlSchemaType;
                            if (type != null)
                            {
                                schema.Items.Add(type);
                            }
                        }
                    }
                    else
                    {
                        restSchemaSet.Add(schemaIs);
                    }
                }

                if (this.Operation.AllowCookieMapping)
                {
                    XmlSchemaElement cookieElement = new XmlSchemaElement();

                    cookieElement.Name = "SetCookie";
                    // For MULTIOP, SetCookie is inserted ahead of all operation items.
                    rootSequence.Items.Insert(0, cookieElement);
                }
            }
            else if (Operation.OperationType == OperationType.HTTP ||
                Operation.OperationType == OperationType.WSDL)
            {
                // HTTP and WSDL responses are wrapped in an element named after the operation,
                // which may repeat without limit. When cookie mapping is allowed, SetCookie comes
                // before it.
                XmlSchemaElement operationElement = new XmlSchemaElement();
                operationElement.Name = Operation.Name;

                XmlSchemaComplexType operationComplexType = new XmlSchemaComplexType();
                XmlSchemaSequence operationSeq = new XmlSchemaSequence();
                operationComplexType.Particle = operationSeq;
                operationElement.SchemaType = operationComplexType;

                operationElement.MaxOccursString = "unbounded";

                if (this.Operation.AllowCookieMapping)
                {
                    XmlSchemaElement cookieElement = new XmlSchemaElement();

                    cookieElement.Name = "SetCookie";
                    rootSequence.Items.Add(cookieElement);
                }

                rootSequence.Items.Add(operationElement);

                // One untyped child is created per response header name. The Headers block is
                // attached only when at least one header name exists.
                if (Operation.ResponseHeadersAvailable)
                {
                    XmlSchemaElement headersElement = new XmlSchemaElement();

                    headersElement.Name = "Headers";

                    XmlSchemaComplexType headerComplexType = new XmlSchemaComplexType();
                    XmlSchemaSequence headerSequence = new XmlSchemaSequence();
                    headerComplexType.Particle = headerSequence;
                    headersElement.SchemaType = headerComplexType;
                    foreach (string headerName in Operation.ResponseHeaders)
                    {
                        XmlSchemaElement el = new XmlSchemaElement();
                        el.Name = headerName;
                        headerSequence.Items.Add(el);
                    }
                    if (Operation.ResponseHeaders.Count > 0)
                        operationSeq.Items.Add(headersElement);
                }

                // Only when the operation has output schemas is an OutputSchema element built and
                // the early-return path taken. Otherwise the root is completed below without it.
                if (Operation.OutputSchemaSet != null && Operation.OutputSchemaSet.Count > 0)
                {
                    XmlSchemaElement outputSchemaElement = new XmlSchemaElement();

                    outputSchemaElement.Name = "OutputSchema";

                    XmlSchemaComplexType outputSchemaType = new XmlSchemaComplexType();
                    XmlSchemaSequence outputSchemaSequence = new XmlSchemaSequence();

                    outputSchemaType.Particle = outputSchemaSequence;
                    outputSchemaElement.SchemaType = outputSchemaType;

                    // WSDL copies the output elements themselves into OutputSchema, while HTTP
                    // adds references to them.
                    combineWithOperationSchema(outputSchemaSequence);
                    XmlSchemaSet tmpSet = Operation.OutputSchemaSet;

                    operationSeq.Items.Add(outputSchemaElement);

                    SupplementaryReferenceDecorator referenceDecorator =
                                new SupplementaryReferenceDecorator(operationElement);
                    referenceDecorator.Decorate();
                    rootComplexType.Particle = rootSequence;
                    rootElement.SchemaType = rootComplexType;
                    schema.Items.Add(rootElement);
                    // The generated schema is added to the set returned by
                    // Operation.OutputSchemaSet, and that same set is returned instead of a new
                    // one.
                    tmpSet.Add(schema);

                    setCoreVersionAnnotation(schema);
                    return tmpSet;
                }
            }

            // Reached for MULTIOP, and for HTTP or WSDL operations with no output schemas. It
            // builds a new set holding the generated schema plus any remaining MULTIOP schemas.
            rootComplexType.Particle = rootSequence;
            rootElement.SchemaType = rootComplexType;
            schema.Items.Add(rootElement);

            setCoreVersionAnnotation(schema);

            XmlSchemaSet newSet = new XmlSchemaSet();            
            newSet.Add(schema);
            foreach (XmlSchema sch in restSchemaSet.Schemas())
            {
                newSet.Add(sch);
            }
             
            return newSet;
        }

        /// <summary>
        /// Stamps the generated schema with the selected configuration's core version through the
        /// helper's annotation method.
        /// </summary>
        private void setCoreVersionAnnotation(XmlSchema schema)
        {
            solvelio.WsctAppInfoHelper.SetCoreVersionAnnotation(schema, Configuration.CoreVersion);
        }

        /// <summary>
        /// WSDL operations go to combineWithMultiOpSchema, which copies elements. Every other type
        /// goes to combineWithNonMultiopSchema, which adds references.
        /// </summary>
        private void combineWithOperationSchema(XmlSchemaSequence outputSchemaSequence)
        {
            if (Operation.OperationType == OperationType.WSDL)
            {
                combineWithMultiOpSchema(outputSchemaSequence);
            }
            else
            {
                combineWithNonMultiopSchema(outputSchemaSequence);
            }
        }

        /// <summary>
        /// Adds a reference for each non-abstract global output element. For example, a global
        /// element Order in namespace N becomes a ref to N:Order, so its definition must stay in
        /// the returned set.
        /// </summary>
        private void combineWithNonMultiopSchema(XmlSchemaSequence outputSchemaSequence)
        {
            foreach (XmlSchemaElement item in globalNonAbstractElements(Operation.OutputSchemaSet))
            {
                XmlSchemaElement refElement = new XmlSchemaElement();
                refElement.RefName = new XmlQualifiedName(item.QualifiedName.Name, item.QualifiedName.Namespace);
                outputSchemaSequence.Items.Add(refElement);
            }
        }

        /// <summary>
        /// Lazy iterator over each schema's top-level non-abstract elements, in enumeration order.
        /// Nothing is read until the caller iterates.
        /// </summary>
        private IEnumerable<XmlSchemaElement> globalNonAbstractElements(XmlSchemaSet set)
        {
            foreach (XmlSchema schema in set.Schemas())
            {
                foreach (XmlSchemaObject obj in schema.Items)
                {
                    XmlSchemaElement element = obj as XmlSchemaElement;
                    if (element != null && !element.IsAbstract)
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the global element objects themselves, not references, to the OutputSchema
        /// sequence.
        /// </summary>
        private void combineWithMultiOpSchema(XmlSchemaSequence outputSchemaSequence)
        {
            foreach (XmlSchemaElement item in globalNonAbstractElements(Operation.OutputSchemaSet))
            {
                outputSchemaSequence.Items.Add(item);
            }
        }
        #endregion

        #region Service Config Stuff

        /// <summary>
        /// Collects every configuration name and sorts with the default string comparer. Duplicate
        /// names stay in the list.
        /// </summary>
        private List<string> GetSortedConfigurationNames()
        {
            List<string> names = new List<string>();

            foreach (IConfigurationDetails configurationDetail in _globalConfig.Configurations)
            {
                names.Add(configurationDetail.Name);
            }

            names.Sort();

            return names;
        }

        #endregion

        /// <summary>
        /// Marks the step modified before raising the event, so a change counts even when no
        /// handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            _modified = true;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Raised by the setters through NotifyPropertyChanged, with the name of the property that
        /// changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
