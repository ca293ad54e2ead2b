using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.ComponentModel;
using Lanrinex.Exceptions;
using System.IO;
using IWNTServerTypeDescription;
using System.Reflection;
using System.IO.Compression;
using Lanrinex.Helpers;
using System.Diagnostics;
using Iwd.Util;
using System.Xml.Schema;
using Lanrinex.Attributes;

namespace Lanrinex
{
    // the root node for the lanrinex xml tree	
    public class Lanrinex : LanrinexObject
    {
        public static string NAMESPACE = "http://www.allador-software.com/LANRINEX";
        public static List<string> NonDataProperties = new List<string>()
		{ 
			"XmlMode",
			"Project",
			"XmlDoc", 
			"XMLString", 
			"CompressedXMLDump", 
			"XMLDump",
			"XMLDumpStream",
			"Item",
			"XSDString"
		};

        internal enum XmlMode
        {
            ImportExport,
            Dump
        }

        internal XmlMode CurrentXmlMode { get; set; }

        private Type _selfType = MethodBase.GetCurrentMethod().DeclaringType;

        // I realise that this is a bit confussing because there is already an src DOC but this class will eventually just 
        // use it to produce the string rep
        private XmlDocument _doc = new XmlDocument();

        private Dictionary<Guid, LanrinexObject> _guidToObjects;
        private Collection<MultipleOperation> _multipleOperations;
        private Collection<WebService> _webServices;
        private Collection<ExportParameter> _constants;

        private Dictionary<string, Operation> _operationNames;

        private bool _remapGuids;

        public bool ForceReadAsDecompressedString;

        public Lanrinex()
        {
            _guidToObjects = new Dictionary<Guid, LanrinexObject>();//need to do this before init object because it calls addobject
            Project = this;
            CoreVersion = CurrentCoreVersion; // default

            CreateCollection(out _multipleOperations, new Type[] { typeof(MultipleOperation) },
                    new ObjectConstructor[] { (lanrinex => lanrinex.CreateMultipleOperation(Guid.Empty)) }, Guid.Empty);

            CreateCollection(out _webServices, new Type[] { typeof(WsdlWebService), typeof(HttpWebService) },
                    new ObjectConstructor[] { (lanrinex => lanrinex.CreateWsdlWebService(Guid.Empty)),
                                              (lanrinex => lanrinex.CreateHttpWebService(Guid.Empty))}, Guid.Empty);

            CreateCollection(out _constants, new Type[] { typeof(ExportParameter) },
                    new ObjectConstructor[] { lanrinex => lanrinex.CreateExportParameter(Guid.Empty) }, Guid.Empty);

            _operationNames = new Dictionary<string, Operation>();
        }

        private List<Func<object>> _deferrableTasks;

        public void AddDeferrableTask(Func<object> task)
        {
            _deferrableTasks.Add(task);
        }

        public void CopyFrom(Lanrinex sourceLanrinex)
        {
            using (var stream = sourceLanrinex.XMLDumpStream)
            {
                XMLDumpStream = stream;
            }
        }

        public void CreateCollection<T>(out Collection<T> collection, Type[] allowedTypes, Guid parent)
        {
            collection = InitObject(new Collection<T>(allowedTypes), parent);
        }

        public void CreateCollection<T>(out Collection<T> collection, Type[] allowedTypes, ObjectConstructor[] constructors, Guid parent)
        {
            if (allowedTypes.Length != constructors.Length)
            {
                throw new ApplicationException(LangaugeConstants.GetStringDefault(4, "<Invalid lenghts for CreateCollections, type {0}>", new Object[] { typeof(T).Name }));
            }
            collection = InitObject(new Collection<T>(), parent);
            for (int i = 0; i < allowedTypes.Length; i++)
            {
                collection.AddTypeConstraint(allowedTypes[i], constructors[i]);
            }
        }

        public AuthenticationParameters CreateAuthenticationParameters(Guid parent)
        {
            return this.InitObject(new AuthenticationParameters(), parent);
        }

        public Header CreateHeader(Guid parent)
        {
            return this.InitObject(new Header(), parent);
        }

        public HttpOperation CreateHttpOperation(HttpWebService parentWebService, Guid parent)
        {
            if (parentWebService == null)
            {
                throw new System.ArgumentException("Cannot be null");
            }
            HttpOperation op = this.InitObject(new HttpOperation(parentWebService), parent);
            op.OnNameChanging += OnOperationNameChanging; // must be last
            return op;
        }

        public HttpOperation.RequestSettings CreateRequestSettings(Guid parent)
        {
            return this.InitObject(new HttpOperation.RequestSettings(), parent);
        }

        public HttpOperation.ResponseSettings CreateResponseSettings(Guid parent)
        {
            return this.InitObject(new HttpOperation.ResponseSettings(), parent);
        }

        public ChangeSetDesign CreateChangeSetDesign(Guid parent)
        {
            return this.InitObject(new ChangeSetDesign(), parent);
        }

        public MultipleOperationDesignRoot CreateMultipleOperationDesignRoot(Guid parent)
        {
            return this.InitObject(new MultipleOperationDesignRoot(), parent);
        }

        public MultipleMessageErrorData CreateMultipleMessageErrorData(Guid parent)
        {
            return this.InitObject(new MultipleMessageErrorData(), parent);
        }
        public MultipleMessageInputData CreateMultipleMessageInputData(Guid parent)
        {
            return this.InitObject(new MultipleMessageInputData(), parent);
        }
        public MultipleMessageOutputData CreateMultipleMessageOutputData(Guid parent)
        {
            return this.InitObject(new MultipleMessageOutputData(), parent);
        }

        public BatchDesign CreateBatchDesign(Guid parent)
        {
            return this.InitObject(new BatchDesign(), parent);
        }

        public OperationDesign CreateOperationDesign(Guid parent)
        {
            return this.InitObject(new OperationDesign(), parent);
        }

        public Function CreateFunction(Guid parent)
        {
            return this.InitObject(new Function(), parent);
        }

        public HttpWebService CreateHttpWebService(Guid parent)
        {
            HttpWebService hws = this.InitObject(new HttpWebService(), parent);
            hws.Operations.OnItemRemoving += OnOperationRemoving;// Must be last
            return hws;
        }

        public MultipleOperation CreateMultipleOperation(Guid parent)
        {
            MultipleOperation mop = this.InitObject(new MultipleOperation(), parent);
            mop.OnNameChanging += OnOperationNameChanging; // must be last
            return mop;
        }

        public Parameter CreateParameter(Guid parent)
        {
            return this.InitObject(new Parameter(), parent);
        }

        public SimpleParameter CreateSimpleParameter(Guid parent)
        {
            return this.InitObject(new SimpleParameter(), parent);
        }

        public WsdlWebService CreateWsdlWebService(Guid parent)
        {
            WsdlWebService wws = this.InitObject(new WsdlWebService(), parent);
            wws.Operations.OnItemRemoving += OnOperationRemoving; // must be last
            return wws;
        }

        public WsdlOperation CreateWsdlOperation(WsdlWebService parentWebService, Guid parent)
        {
            if (parentWebService == null)
            {
                throw new System.ArgumentException("Cannot be null");
            }
            WsdlOperation op = this.InitObject(new WsdlOperation(parentWebService), parent);
            op.OnNameChanging += OnOperationNameChanging; // must be last
            return op;
        }

        public NonExportableField CreateNonExportableField(Guid parent)
        {
            return this.InitObject(new NonExportableField(), parent);
        }

        public ExportParameter CreateExportParameter(Guid parent)
        {
            return this.InitObject(new ExportParameter(), parent);
        }

        public PortOperationCollection CreatePortOperationCollection(Guid parent, WsdlWebService service)
        {
            return this.InitObject(new PortOperationCollection(service), parent);
        }

        public LanrinexLargeString CreateLargeString(Guid parent)
        {
            return InitObject(new LanrinexLargeString(), parent);
        }

        public OperationSchemaInfo CreateOperationSchemaInfo(Guid parent)
        {
            return InitObject(new OperationSchemaInfo(), parent);
        }

        public void Load(string filePath, bool remapGuids)
        {
            LargeString largeString = null;
            TextReader reader = new StreamReader(filePath);
            try
            {
                largeString = LargeString.Create(reader);
            }
            finally
            {
                reader.Close();
            }
            try
            {
                _remapGuids = remapGuids;
                XMLLargeString = largeString;
            }
            finally
            {
                _remapGuids = false;
            }
        }

        public void Save(string filePath)
        {
            var writer = new StreamWriter(filePath, false, Encoding.UTF8);
            int read = 0;
            char[] buffer = new char[4096];
            try
            {
                using (var input = this.getXmlStreamSax(XmlMode.Dump))
                {
                    using (var streamReader = new StreamReader(input))
                    {
                        while ((read = streamReader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            writer.Write(buffer, 0, read);
                        }
                    }
                }
            }
            finally
            {
                writer.Flush();
                writer.Close();
            }
        }

        // intialise not as a constructor as it may be a delayed instanciation
        internal T InitObject<T>(T obj, Guid parent) where T : LanrinexObject
        {
            obj.Parent = parent;
            obj.Project = this;
            obj.Initialize(); // NOTE: Do this last as it may rely on some of the things above
            return obj;
        }

        // 
        // PRIVATE AREA //////////////////////////////
        //
        // each time a lanrinex is loaded, this will be recalled
        private void purgeDataFields()
        {
            _guidToObjects.Clear();
            Project = this;
            _multipleOperations.Purge();
            _webServices.Purge();
            _constants.Purge();
            _operationNames.Clear();
        }

        private void setXmlString(string xmlValue, XmlMode mode)
        {
            try
            {
                CompressedString = true;
                purgeDataFields();
                CurrentXmlMode = mode; // must come after PurgeDataFields
                XmlDoc.LoadXml(xmlValue);
                if (_remapGuids)
                {
                    //do the remap here
                    XmlHelper.RemapGuid(XmlDoc);
                }
                //do the upgrade here
                LanrinexUpgradeHelper.UpgradeToCurrentVersion(XmlDoc);
                xmlValue = XmlDoc.OuterXml;
                using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(xmlValue)))
                {
                    XMLDumpStream = stream;
                }
            }
            finally
            {
                CompressedString = false;
            }
        }

        private void setXmlLargeString(LargeString xmlValue, XmlMode mode)
        {
            try
            {
                Stream input = null;
                CompressedString = true;
                purgeDataFields();
                CurrentXmlMode = mode; // must come after PurgeDataFields

                if (_remapGuids)
                {
                    input = XmlHelper.RemapGuidSax(xmlValue.NonClosableRewindedStream);
                    xmlValue = LargeString.Create( new StreamReader( input ) );
                }

                input = LanrinexUpgradeHelper.UpgradeToCurrentVersionSax(xmlValue.NonClosableRewindedStream);
                _skipVersionCheck = true;
                XMLDumpStream = input;
                _skipVersionCheck = false;
                input.Close();
            }
            finally
            {
                CompressedString = false;
            }
        }

		internal XmlReader XmlStreamReader
		{
			get { return _xmlStreamReader; }
		}

        private void setXmlStreamSax(Stream input, XmlMode mode)
        {
            input.Seek(0, SeekOrigin.Begin);
            CompressedString = true;
            purgeDataFields();

            try
            {
            var setting = new XmlReaderSettings();
            setting.CloseInput = false;
            setting.IgnoreComments = true;
                if ( !_skipVersionCheck )
                {
                    using( _xmlStreamReader = XmlReader.Create(new StreamReader(input, Encoding.Unicode), setting ) )
                    {
                        if ( !LanrinexUpgradeHelper.UpgradeToCurrentVersionSax( _xmlStreamReader ) )
                        {
                            input.Seek( 0, SeekOrigin.Begin );
                            using ( var streamReader = new StreamReader(input) )
                            {
                                _skipVersionCheck = true;
                                setXmlLargeString(LargeString.Create(streamReader), XmlMode.Dump);
                                _skipVersionCheck = false;
                                return;
                            }
                        }
                    }
                }

                input.Seek(0, SeekOrigin.Begin);
                using( _xmlStreamReader = XmlReader.Create( new StreamReader( input, Encoding.Unicode ), setting ) )
                {
                    while( _xmlStreamReader.Read() )
                    {
                        XmlNodeType nType = _xmlStreamReader.NodeType;
                        //dump other items
                        if ( nType == XmlNodeType.Element && _xmlStreamReader.Name == "lanrinex" )
                        {
                            ReadFromReaderSax();
                            return;
                        }
                    }
                }
                throw new ApplicationException("<lanrinex element not found>");
            }
            finally
            {
                CompressedString = false;
            }
        }

        protected override void OnElementSax(string name)
        {
            if ( !this.AssignPropertyFromReaderSax(_selfType, name) )
            {
                base.OnElementSax(name);
            }
        }

        protected override void OnAttributeSax(string name, string value)
        {
            if ( !this.AssignPropertyFromAttributeSax(_selfType, name, value) )
            {
                base.OnAttributeSax(name, value);
            }
        }

        internal bool WasLastElementEmpty { get; set; }
        private XmlReader _xmlStreamReader;
        private bool _skipVersionCheck;

        private class LanrinexXmlReader : IDisposable
        {
            private Lanrinex _lanrinex;
            private XmlWriter _writer;
            private IEnumerator<LanrinexObject.LanrinexObjectProperty> _e;
            private bool _eof;
            public LanrinexXmlReader( Lanrinex lanrinex, XmlWriter writer )
            {
                _lanrinex = lanrinex;
                _writer = writer;
                _writer.WriteStartDocument();
                _writer.WriteStartElement( "lanrinex", NAMESPACE );
                _e = _lanrinex.WriteXmlElementSax().GetEnumerator();
            }
            public bool Read()
            {
                if ( _eof )
                {
                    return false;
                }
                if ( _e.MoveNext() )
                {
                    _writer.Flush();
                }
                else
                {
                    _writer.WriteEndElement();
                    _writer.WriteEndDocument();
                    _writer.Flush();
                    _eof = true;
                }
                return true;
            }
            #region IDisposable Members

            public void Dispose()
            {
                _e.Dispose();
                _writer.Close();
            }

            #endregion
        }

        internal bool CompressedString;

        private class LanrinexXmlStream : Stream
        {
            private Lanrinex _lanrinex;
            private LanrinexXmlReader _reader;
            private Stream _stream;
            bool _compressed;
            long _readsize;
            #region IDisposable override Members

            protected override void Dispose( bool disposing )
            {
                base.Dispose( disposing );
                close();
            }
            #endregion

            public LanrinexXmlStream(Lanrinex lanrinex)
            {
                _lanrinex = lanrinex;
                _compressed = _lanrinex.CompressedString;
                init();
            }

            private void reset()
            {
                close();
                init();
            }

            private void init()
            {
                _stream = new MemoryStream(4096);
                _lanrinex.ThisXmlWriter = XmlWriter.Create(_stream);
                _reader = new LanrinexXmlReader(_lanrinex, _lanrinex.ThisXmlWriter);
            }

            private void close()
            {
                if (_reader != null)
                {
                    _reader.Dispose();
                    _reader = null;
                }
                if (_stream != null)
                {
                    _stream.Close();
                    _stream = null;
                }
                if (_lanrinex.ThisXmlWriter != null)
                {
                    _lanrinex.ThisXmlWriter.Close();
                    _lanrinex.ThisXmlWriter = null;
                }
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override void Flush()
            {
                throw new NotImplementedException();
            }

            public override long Length
            {
                get { return _readsize; }
            }

            public override long Position
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                bool old = _lanrinex.CompressedString;
                _lanrinex.CompressedString = _compressed;
                try
                {
                    if (_stream.Position != _stream.Length)
                    {
                        _readsize += count;
                        return _stream.Read(buffer, offset, count);
                    }
                    _stream.Seek(0, SeekOrigin.Begin);
                    _stream.SetLength(0);
                    if (_reader.Read())
                    {
                        _stream.Seek(0, SeekOrigin.Begin);
                        return _stream.Read(buffer, offset, count);
                    }
                    return 0;
                }
                finally
                {
                    _lanrinex.CompressedString = old;
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                if (origin == SeekOrigin.Begin && offset == 0)
                {
                    reset();
                    return 0;
                }
                throw new NotImplementedException();
            }

            public override void SetLength(long value)
            {
                throw new NotImplementedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotImplementedException();
            }
        }

        private Stream getXmlStreamSax(XmlMode mode)
        {
            try
            {
                CompressedString = true;
                CurrentXmlMode = mode;    // This has to come after the step above    
                return new LanrinexXmlStream(this);
            }
            finally
            {
                CompressedString = false;
            }
        }

        private string getXmlString(XmlMode mode)
        {
            try
            {
                CompressedString = true;
                CurrentXmlMode = mode;    // This has to come after the step above
                string s = "";
                using (var strm = getXmlStreamSax(mode))
                {
                    using (var sr = new StreamReader(strm))
                    {
                        s = sr.ReadToEnd();
                    }
                }
                return s;
            }
            finally
            {
                CompressedString = false;
            }
        }
        //
        // END PRIVATE AREA ///////////////////////////
        //

        //
        // PUBLIC AREA ////////////////////
        //
        internal Dictionary<Guid, LanrinexObject> GuidToObject
        {
            get { return _guidToObjects; }
        }

        internal XmlDocument XmlDoc
        {
            get { return _doc; }
        }

        public bool ConfigFromOldVersionDisplayed { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsMultiple { get; set; }

        public string CoreVersion { get; set; }

        public string LastEditedVersion { get; set; }

        public static string CurrentCoreVersion
        {
            get
            {
                return "110";
            }
        }

        [TypeConstraint(typeof(ExportParameter))]
        public Collection<ExportParameter> Constants
        {
            get
            {
                return _constants;
            }
        }

        [TypeConstraint(typeof(HttpWebService))]
        [TypeConstraint(typeof(WsdlWebService))]
        [MinOccurs(1)]
        public Collection<WebService> WebServices
        {
            get
            {
                return _webServices;
            }
        }

        [TypeConstraint( typeof( MultipleOperation ) )]
        public Collection<MultipleOperation> MultipleOperations
        {
            get
            {
                return _multipleOperations;
            }
        }

        public Stream XMLDumpStream
        {
            get
            {
                return getXmlStreamSax(XmlMode.Dump);
            }
            private set
            {
                _deferrableTasks = new List<Func<object>>();
                try
                {
                    setXmlStreamSax(value, XmlMode.Dump);
                    foreach (Func<object> func in _deferrableTasks)
                    {
                        func();
                    }
                }
                finally
                {
                    _deferrableTasks = new List<Func<object>>();
                }
            }
        }

        public string XMLDump
        {
            get
            {
                using (var stream = getXmlStreamSax(XmlMode.Dump))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        CompressedString = true;
                        string result = reader.ReadToEnd();
                        CompressedString = false;
                        return result;
                    }
                }                    
            }
            set
            {
                setXmlString(value, XmlMode.Dump);
            }     
        }

        public Stream CompressedXMLDump
        {
            get
            {
                // 1. dump the xml to disk in file uncompressed
                // 2. compress the file in chunks 
                // 3. open the compressed file for reading
                //quick and dirty, get a temp file first
                // 1.
                string outFile = Path.GetTempFileName();
                string outFile2 = outFile + ".gz";
                using (var output = XMLDumpStream)
                {
                    using (var outStream = new FileStream(outFile, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[4096];
                        int count;
                        while ((count = output.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, count);
                        }
                    }
                }
                // 2.
                compressFile(new FileInfo(outFile));
                // 3.
                GC.Collect();
                File.Delete(outFile);
                // must use fileshare.None on all the following streams as they will not be complete if compressed (System.IO.Compression.GZipStream is the cause)
                return new FileStream(outFile2, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose); 
            }
            set
            {
                string xmlFilePath = null;
                string compressedFilePath = null;
                try
                {
                    // Need to wipe out the core version for pre-1.1.2 compatibility where it was stored in the 
                    // lanrinex itself and the converter might have inferred a lower version
                    CoreVersion = null;

                    xmlFilePath = Path.GetTempFileName();
                    compressedFilePath = xmlFilePath + ".gz";
                    using (var outStream = new FileStream(compressedFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        copyStream(value, outStream);
                    }
                    decompressFile(new FileInfo(compressedFilePath));
                    using (var inStream = new FileStream(xmlFilePath, FileMode.Open))
                    {
                        XMLDumpStream = inStream;
                    }
                    // Make sure we assign the Core version here
                    SetCoreVersion();
                }
                finally
                {
                    if (!String.IsNullOrEmpty(compressedFilePath))
                    {
                        File.Delete(compressedFilePath);
                    }
                    if (!String.IsNullOrEmpty(xmlFilePath))
                    {
                        File.Delete(xmlFilePath);
                    }
                }
            }
        }

        private void SetCoreVersion()
        {
            if (CoreVersion == null)
            {
                CoreVersion = "10";
            }
        }

        public string XMLString
        {
            get
            {
                return getXmlString(XmlMode.ImportExport);
            }
            set
            {
                setXmlString(value, XmlMode.ImportExport);
            }
        }

        // for performance but requires infra-structure change for import
        public LargeString XMLLargeString
        {
            set
            {
                setXmlLargeString(value, XmlMode.ImportExport);
            }
        }

        public string Version
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString(); }
        }

        // gets the underlying object that the guid references
        public LanrinexObject GetRefObject(Guid guid)
        {
            if (Project.GuidToObject.ContainsKey(guid))
            {
                return Project.GuidToObject[guid];
            }
            return null;
        }

        /// <summary>
        /// Merges a LANRINEX file with the current one
        /// </summary>
        public void IncorporateLanrinex(Lanrinex lanrinex)
        {
            LanrinexHelper.IncorporateLanrinex(this, lanrinex);
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            // The boolean values have been swapped between top and here. That was as a result of placing CoreVersion first when
            // Core version was stored in the lanrinex xml before 1.1. The fix results in that the elements are written out in the right
            // order in all cases. 
            foreach ( bool writeAttributes in new bool[]{ true, false } )
            {
                WriteAttributes = writeAttributes;
                foreach (var value in base.WriteXmlElementSax())
                {
                    yield return value;
                }
                foreach (var value in writePublicPropertiesSax(_selfType))
                {
                    yield return value;
                }
            }

            yield return new LanrinexObjectProperty(null, null);
        }

        public override string ToString()
        {
            return Name ?? "";
        }
#if TRACE
        internal static int MinOccurs(PropertyInfo prop)
        {
            foreach (var attr in prop.GetCustomAttributes(true))
            {
                MinOccursAttribute minoccr = attr as MinOccursAttribute;
                Trace.WriteLine(attr.GetType().Name);
                if (minoccr != null)
                {
                    return minoccr.MinOccurs;
                }
            }
            return 0;
        }
#endif
        #region checking things

        // we will perform som validations on creation, parent assignments, names etc...
        private void OnOperationNameChanging(Operation operation, string newName)
        {
            WsdlOperation wsdlOp = operation as WsdlOperation;
            HttpOperation httpOp = operation as HttpOperation;
            if (wsdlOp != null)
            {
                checkUniqueness(wsdlOp.ParentWebService.Operations, operation, newName);
                checkUniquenessByNameOnly(wsdlOp.ParentWebService.Project.MultipleOperations, operation, newName);
            }

            if (httpOp != null)
            {
                checkUniqueness(httpOp.ParentWebService.Operations, operation, newName);
                checkUniquenessByNameOnly(httpOp.ParentWebService.Project.MultipleOperations, operation, newName);
            }
        }

        private void checkUniqueness<T>(Collection<T> operaions, Operation changingOperation, string newName) where T : Operation
        {
            foreach (T op in operaions)
            {
                if (!Object.ReferenceEquals(op, changingOperation))
                {
                    if (typeof(T).FullName == typeof(HttpOperation).FullName)
                    { //just (T).Name would fail here with WsdlOperation or MulpleOperations being this altogether
                        if (op.Name == newName)
                        {
                            throw new OperationNameInUse(newName);
                        }
                    }
                }
            }
        }

        private void checkUniquenessByNameOnly<T>(Collection<T> operations, Operation changingOperation, string newName) where T : Operation
        {
            foreach (T op in operations)
            {
                if (!Object.ReferenceEquals(op, changingOperation))
                {
                    if (op.Name == newName)
                    {
                        throw new OperationNameInUse(newName);
                    }
                }
            }
        }
        #endregion
        // all objects that might be deleted from a child must be mentioned here		

        private void OnOperationRemoving(Operation item)
        {
            foreach (MultipleOperation multipleOperation in MultipleOperations)
            {
                checkOperation(multipleOperation.DesignRoot, multipleOperation, item);                
            }           
        }

        private void checkOperation(LanrinexObject lanrinexObject, MultipleOperation multipleOperation, Operation item)
        {
            OperationDesign operationDesign = lanrinexObject as OperationDesign;
            ChangeSetDesign changeSetDesign = lanrinexObject as ChangeSetDesign;
            BatchDesign batchDesign = lanrinexObject as BatchDesign;
            MultipleOperationDesignRoot multipleOperationDesignRoot = lanrinexObject as MultipleOperationDesignRoot;
            Collection<LanrinexObject> sequence = null;

            if (operationDesign != null)
            {
                if (Object.ReferenceEquals(operationDesign.Operation, item))
                {
                    throw new OperationInUse(multipleOperation.Name);
                }
            }
            else if (changeSetDesign != null)
            {
                sequence = changeSetDesign.Sequence;
            }
            else if (batchDesign != null)
            {
                sequence = batchDesign.Sequence;
            }
            else if (multipleOperationDesignRoot != null)
            {
                sequence = multipleOperationDesignRoot.Sequence;
            }

            if (sequence != null)
            {
                foreach (var child in sequence)
                {
                    checkOperation(child, multipleOperation, item);
                }
            }
        }


        #region compression
        public static void compressFile(FileInfo fi)
        {
            // Get the stream of the source file.
            using (FileStream inFile = fi.OpenRead())
            {
                // Prevent compressing hidden and already compressed files.
                if (!(((File.GetAttributes(fi.FullName) & FileAttributes.Hidden)
                    == FileAttributes.Hidden) | (fi.Extension == ".gz")))
                {

                    // Create the compressed file.
                    using (FileStream outFile = File.Create(fi.FullName + ".gz"))
                    {
                        using (GZipStream Compress =
                           new GZipStream(outFile, CompressionMode.Compress))
                        {
                            copyStream(inFile, Compress);
                            Console.WriteLine("Compressed {0} from {1} to {2} bytes.",
                                fi.Name, fi.Length.ToString(), outFile.Length.ToString());
                        }
                    }
                }
            }
        }

        private static void copyStream( Stream input, Stream output )
        {
            byte[] buffer = new byte[32768];
            while( true )
            {
                int read = input.Read( buffer, 0, buffer.Length );
                if( read <= 0 )
                {
                    return;
                }
                output.Write( buffer, 0, read );
            }
        }

        private static void decompressFile(FileInfo fi)
        {
            // Get the stream of the source file.
            using (FileStream inFile = fi.OpenRead())
            {
                // Get original file extension, for example
                // "doc" from report.doc.gz.
                string curFile = fi.FullName;

                //Create the decompressed file.
                using (FileStream outFile = File.Create(curFile.Remove(curFile.Length - fi.Extension.Length)))
                {
                    using (GZipStream Decompress = new GZipStream(inFile,
                            CompressionMode.Decompress))
                    {
                        copyStream(Decompress, outFile);                        
                    }
                }
            }
        }

        #endregion

        //need to remove all the children - its for when we replace an entier subtree in the gui with others
        internal void RemoveCompletely(LanrinexObject obj)
        {
            _guidToObjects.Remove(obj.GUID);
            List<LanrinexObject> toRemove = new List<LanrinexObject>();
            CollectChildren(obj, toRemove);
            foreach (LanrinexObject child in toRemove)
            {
                _guidToObjects.Remove(child.GUID);
            }
        }

        private void CollectChildren(LanrinexObject parent, List<LanrinexObject> toRemove)
        {
            foreach (KeyValuePair<Guid, LanrinexObject> entry in _guidToObjects)
            {
                if (entry.Value.Parent == parent.GUID)
                {
                    toRemove.Add(entry.Value);
                    CollectChildren(entry.Value, toRemove);
                }
            }
        }
    }
}
