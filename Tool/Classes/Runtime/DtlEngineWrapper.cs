/*
 * Runs an XML-to-XML transformation through a DtlEngine. A caller sets TransformData, then
 * InputXml, then reads TransformedXml. The transform is parsed and loaded on first use, and later
 * inputs only reset the engine. The engine fetches its input through the InputContextRequired
 * callback, which returns the most recently parsed document. Dynamic property calls are routed
 * through a static wrapper that TransformedXml sets under a shared lock, so they reach whichever
 * wrapper is writing output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Dtl.Runtime;
using Dtl.Runtime.Contexts;
using Dtl.Runtime.Interfaces;
using Dtl.Shared.DataObjects;
using Dtl.Shared.Interfaces;
using TIAPI.StrongTypes;
using Tool.Helpers;

namespace Tool.Classes.Runtime
{
    public class DtlEngineWrapper : ISharedDatabaseConnections, IResolveDynamicProperty, IExposeToolVBScript
    {
        private readonly DtlEngine _dtlEngine;
        /// <summary>
        /// Context for the latest input document. The callback returns it for any id present in
        /// _dtlInputs.
        /// </summary>
        private DtlXmlContext _inputContext;
        private XmlDocument _inputXmlDoc;
        private Lanrinex.LargeString _transformXml = new Lanrinex.LargeString();
        private IDictionary<int, IDtlContext> _dtlInputs;
        /// <summary>
        /// False means the next InitialiseTransformIfNecessary parses and loads the transform again
        /// instead of only resetting the engine.
        /// </summary>
        private bool _transformInitialised;
        private bool _handlerConnected;
        /// <summary>
        /// Shared by every instance and used by GetProperty, SetProperty and IsPropertySupported.
        /// TransformedXml sets it, and it stays set after that read returns.
        /// </summary>
        private static DtlEngineWrapper _currentTransformationWrapper;
        private static readonly object _transformationLock = new object();

        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            _dtlEngine.SetConnectionsManager(connectionsManager);
        }

        public DtlEngineWrapper()
        {
            _dtlEngine = new DtlEngine();
            _dtlInputs = new Dictionary<int, IDtlContext>();
            _transformInitialised = false;
            _dtlEngine.InputContextRequired += OnInputDataRequiredCallback;
        }

        public INamespaceResolver NamespaceResolver
        {
            get { return _dtlEngine.NamespaceResolver; }
            set { _dtlEngine.NamespaceResolver = value; }
        }

        /// <summary>
        /// A new transform clears the flag, so the next input or schema request parses it and
        /// re-initialises the engine.
        /// </summary>
        public Lanrinex.LargeString TransformData
        {
            set
            {
                _transformXml.CopyFrom(value);
                _transformInitialised = false;
            }
        }

        /// <summary>
        /// Initialises or resets the engine, then returns the input schema of the first destination
        /// element, or null when there is none. Clearing the flag before returning makes the next
        /// InputXml reload the transform rather than just reset the engine.
        /// </summary>
        public XmlSchemaSet InputSchemaSet
        {
            get
            {
                XmlSchemaSet inputSchemaSet = null;
                InitialiseTransformIfNecessary();
                foreach (IDtlDestination destElem in _dtlEngine.DestinationElements)
                {
                    _transformInitialised = false;
                    return ((IDtlConfigurableConsumerConfig) destElem).InputSchemaSet;
                }
                return inputSchemaSet;
            }
        }

        private XmlSchemaSet SourceSchemaSet
        {
            get
            {
                foreach (IDtlConfigurableProducerConfig sourceElem in _dtlEngine.SourceElements)
                {
                    return sourceElem.OutputSchemaSet;
                }
                return null;
            }
        }

        /// <summary>
        /// The engine is initialised or reset before the new context is stored, and the version
        /// lookup reads the source schema, which needs a loaded engine. If LoadXml throws on
        /// malformed XML, _inputContext and the id 1 entry keep the previous document.
        /// </summary>
        public string InputXml
        {
            set
            {
                string xmlData = value;
                InitialiseTransformIfNecessary();
                WebServiceRuntimeTracer.Tracer.InfoTrace("DTL input XML :" + xmlData);
                WebServiceRuntimeTracer.Tracer.DebugTrace("DTL input XML", xmlData);
                _inputXmlDoc = new XmlDocument();
                _inputXmlDoc.LoadXml(xmlData);
                _inputContext = new DtlXmlContext
                                    {
                                        InputVersion = getDtlXmlSchemaContentVersion()
                                    };
                _inputContext.Node = _inputXmlDoc;
                // Id 1 is the only key ever added here, so the callback answers only a request for
                // input 1.
                _dtlInputs[1] = _inputContext;
            }
        }

        public string TransformedXml
        {
            get
            {
                // Locking on a shared lock serialises output across all wrappers, and it also sets the static wrapper
                // used by property callbacks during serialisation.
                lock (_transformationLock)
                {
                    _currentTransformationWrapper = this;
                    var sb = new System.Text.StringBuilder();
                    var xmlTextWriter = new XmlTextWriter(new StringWriter(sb)) {Namespaces = true};
                    // Each destination writes its data root into the same writer, one after
                    // another. When there are no destinations, the result is an empty string.
                    foreach (IDtlDestination destElem in _dtlEngine.DestinationElements)
                    {
                        ((IXmlSerializable) destElem.DataRoot).WriteXml(xmlTextWriter);
                    }
                    // Closing flushes any buffered output into the StringBuilder before it is
                    // read.
                    xmlTextWriter.Close();
                    string transformedXml = sb.ToString();
                    WebServiceRuntimeTracer.Tracer.InfoTrace("DTL Transformed XML : " + transformedXml);
                    WebServiceRuntimeTracer.Tracer.DebugTrace("Dtl Transformed Xml", transformedXml);
                    return transformedXml;
                }
            }
        }

        public int DTLVersion
        {
            get { return _dtlEngine.OutputVersion; }
            set { _dtlEngine.OutputVersion = value; }
        }

        /// <summary>
        /// The id is only checked for presence, and a match always returns the single stored
        /// context. Unknown ids return null.
        /// </summary>
        private IDtlContext OnInputDataRequiredCallback(Input input)
        {
            WebServiceRuntimeTracer.Tracer.DebugTrace("DTL input requested", string.Format("input.id={0}", input.Id));
            if (_dtlInputs.Keys.Contains(input.Id))
            {
                return _inputContext;
            }
            return null;
        }

        /// <summary>
        /// Returns 1 when no source schema has the expected target namespace. Otherwise the Version
        /// appinfo text, or an empty string when it is absent, is mapped to an input version.
        /// </summary>
        private int getDtlXmlSchemaContentVersion()
        {
            XmlSchema mainSchema = getMainSchema();
            if (mainSchema == null)
            {
                return 1;
            }
            return solvelio.VersionedCore.GetInputVersion(readCoreVersion(mainSchema));
        }

        private XmlSchema getMainSchema()
        {
            XmlSchema mainSchema = null;
            foreach (XmlSchema thisSchema in SourceSchemaSet.Schemas())
            {
                if (thisSchema.TargetNamespace == "http://www.allador-software.com/WebSvcCon")
                {
                    mainSchema = thisSchema;
                    break;
                }
            }
            return mainSchema;
        }

        private static string readCoreVersion(XmlSchema mainSchema)
        {
            var appInfoHelper = new solvelio.AppInfoHelper(mainSchema);
            string appInfo = appInfoHelper.GetAppInfoValue("http://www.allador-software.com/WebSvcCon", "Version");
            if (string.IsNullOrEmpty(appInfo))
            {
                return string.Empty;
            }
            return appInfo;
        }

        private void Validate(XmlDocument doc)
        {
            if (((doc.Schemas == null) || (doc.Schemas.Count == 0)))
            {
                return;
            }
            try
            {
                var thisValidationHandler = new ValidationEventHandler(ValidationHandler);
                doc.Validate(thisValidationHandler);
            }
            catch (XmlSchemaValidationException)
            {
            }
        }

        private void ValidationHandler(object sender, ValidationEventArgs e)
        {
        }

        /// <summary>
        /// Connects the input callback once per instance. It then either parses and loads the
        /// transform or, when it is already loaded, resets the engine so the next run starts clean.
        /// On failure the error is traced and rethrown and the flag stays false, so the next call
        /// tries parsing again.
        /// </summary>
        private void InitialiseTransformIfNecessary()
        {
            if (!_handlerConnected)
            {
                _dtlEngine.InputContextRequired += OnInputDataRequiredCallback;
                _handlerConnected = true;
            }
            if (!_transformInitialised)
            {
                try
                {
                    Transformation transformation = DtlHelper.ReadTransformation(_transformXml);
                    _dtlEngine.Initialise(transformation);
                    _transformInitialised = true;
                }
                catch (Exception ex)
                {
                    WebServiceRuntimeTracer.Tracer.TraceException("Initialising DTL", ex);
                    throw ex;
                }
            }
            else
            {
                _dtlEngine.Reset();
            }
        }

        protected object internalGetProperty(string propertyName)
        {
            return _dtlEngine.GetProperty(propertyName);
        }

        /// <summary>
        /// Ignores this instance and forwards the call to the wrapper last set by TransformedXml,
        /// so calls during serialisation reach the engine producing output. Before any
        /// TransformedXml read it throws PropertyNotFoundException, while IsPropertySupported
        /// returns false in the same case.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            if (_currentTransformationWrapper == null)
            {
                throw new PropertyNotFoundException();
            }
            return _currentTransformationWrapper.internalGetProperty(propertyName);
        }

        public bool internalIsPropertySupported(string propertyName)
        {
            return _dtlEngine.IsPropertySupported(propertyName);
        }

        public bool IsPropertySupported(string propertyName)
        {
            if (_currentTransformationWrapper == null)
            {
                return false;
            }
            return _currentTransformationWrapper.internalIsPropertySupported(propertyName);
        }

        public void internalSetProperty(string propertyName, object value)
        {
            _dtlEngine.SetProperty(propertyName, value);
        }

        public void SetProperty(string propertyName, object value)
        {
            if (_currentTransformationWrapper == null)
            {
                throw new PropertyNotFoundException();
            }
            _currentTransformationWrapper.internalSetProperty(propertyName, value);
        }

        public string VBScript { get { return _dtlEngine.VBScript; } }
    }

    /// <summary>
    /// Thrown by StepProgressUpdateHelper.UpdateStepProgress() when no status updater has been set.
    /// </summary>
    public class StepProgressUpdateHelperNotInitialisedException : ApplicationException
    {
        public StepProgressUpdateHelperNotInitialisedException()
        {
        }
    }
}
