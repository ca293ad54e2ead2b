// Stand-in for the host program's strong-typed tool API (TIAPI.StrongTypes): the interfaces the host
// hands to a tool and the ones a tool implements, the enums and small data classes they pass.
// Written from the tool's calls only; the host (stubs/Host) supplies the working objects.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TIAPI.StrongTypes
{
    public enum ColumnDataType { Text, Bool, Binary, DateTime, GUID, Int, Float }

    /// <summary>DTIME_TEXT is the host's value for a column that is none of the binary kinds the tool tests for.</summary>
    public enum ColumnType { DTIME_TEXT, DTIME_VARBINARY, DTIME_BLOB, DTIME_ENHANCED_LOB }

    public enum IconType { Size_16x16_32bit, Size_24x24_32bit, Size_32x32_32bit, Size_48x48_32bit }

    /// <summary>The tool's calls name each kind twice (two API versions); the names of a kind share one value.</summary>
    public enum LogEventType
    {
        LT_INFORMATION,
        LT_WARNING,
        LT_ERROR,
        Info = LT_INFORMATION,
        Warning = LT_WARNING,
        LOG_ERROR = LT_ERROR
    }

    public enum ObjectType { TextFile, CustomObject, CustomMemoryObject, Recordset, RecordSource }

    /// <summary>The step editor and the runtime name the stopping option each in their own words; they are one value.</summary>
    public enum StepFailOptions { FailOnError, StepContinueOnError, StopTaskIfFailed = FailOnError }

    /// <summary>Likewise the option that fails the task.</summary>
    public enum TaskFailOptions { FailOnUserActionOf, TaskContinueOnError, FailTask = FailOnUserActionOf }

    public enum StepStatus { SS_INPROGRESS, SS_COMPLETE, SS_ERROR }

    public class FieldNotFoundException : Exception
    {
        public FieldNotFoundException() { }
        public FieldNotFoundException(string fieldName) : base(fieldName) { }
    }

    public class EndOfRecordsetException : Exception
    {
        public EndOfRecordsetException() { }
    }

    /// <summary>User data of the licence key the host read; the host fills it, the tool only reads it.</summary>
    public class LicenseKeyUserInformation
    {
        public int userData8;
        public int userData9;
    }

    public class ColumnDescriptor
    {
        public string ColumnName { get; set; }
        public ColumnDataType DataType { get; set; }
    }

    /// <summary>A shared database connection kept in a store entry.</summary>
    public class ConnectionInfo
    {
    }

    public class CustomObjectInformation
    {
        public CustomObjectInformation() { }
        public CustomObjectInformation(string typeName, Guid typeId)
        {
            TypeName = typeName;
            TypeId = typeId;
        }
        public string TypeName { get; private set; }
        public Guid TypeId { get; private set; }
    }

    public class StepEntryInformation
    {
        public int ParentTaskId { get; set; }
        public string ParentTaskName { get; set; }
        public IStoreEntry StepStoreEntry { get; set; }
    }

    // ---- objects the host hands to the tool ----

    public interface IEntryData
    {
        string Name { get; set; }
        /// <summary>Throws FieldNotFoundException when the entry has no such field.</summary>
        object GetField(string fieldName);
        void SetField(string fieldName, object value);
        IObjectMap GetObjectMapField();
        void SetObjectMapField(IObjectMap objectMap);
    }

    public interface IStoreEntry : IEntryData
    {
        void SaveEntry();
        IStoreEntry FindFirstChildEntry(Guid entryType);
        IStoreEntry FindNextChildEntry();
        /// <summary>Adds a child entry of the given type (the tool keeps its configurations in children of its global entry).</summary>
        IStoreEntry CreateChildEntry(Guid entryType);
        /// <summary>Removes this entry, with its children, from its parent.</summary>
        void DeleteEntry();
    }

    public interface IStoreEntryCleanup
    {
        void Cleanup();
    }

    public interface IStoreEntryDatabaseConnections
    {
        ConnectionInfo GetDatabaseConnectionField(string fieldName);
        void SetDatabaseConnectionField(string fieldName, ConnectionInfo connection);
        void ClearDatabaseConnectionField(string fieldName);
    }

    public interface IDatabaseConnectionsManager
    {
    }

    public interface IStatusUpdater
    {
        void UpdateStepProgress(string progress);
        void UpdateStepStatus(StepStatus status);
        void UpdateStepStatusProgress(StepStatus status, string progress);
    }

    public interface ILogger
    {
        void LogEvent(LogEventType eventType, string message, int messageId = 0);
    }

    public interface IIterationCounter
    {
    }

    public interface IToolDebugger
    {
    }

    public interface IToolMemoryRuntime
    {
    }

    public interface IToolMemoryConfig
    {
        bool MemorySupport { set; }
    }

    public interface IToolUtilities
    {
    }

    /// <summary>Resolves a "{marker}" or "{=expression}" of the running task.</summary>
    public interface INamespaceResolver
    {
        object ResolveMarker(string markerString);
    }

    public interface IStepEntryAccessor
    {
        IList<StepEntryInformation> GetToolStepEntries();
    }

    public interface IExposedObjectsList
    {
        void AddObject(ObjectType objectType, string name, string description);
    }

    public interface IExposedPropertiesList
    {
        void AddProperty(string propertyName);
    }

    public interface IMappableObject
    {
        ObjectType Type { get; }
        string ParameterName { get; }
        string ParameterSourceDisplayName { get; }
        object ObjectConfig { get; }
    }

    public interface IMappableObjects
    {
    }

    public interface ICustomMappableObjects : IMappableObjects
    {
        IList<IMappableObject> GetObjects(ObjectType objectType);
        IList<IMappableObject> GetObjects(ObjectType objectType, Guid customObjectType);
    }

    public interface IObjectMap
    {
        IMappableObject Item(string name);
        void Add(string name, IMappableObject mappableObject);
        void Clear();
    }

    public interface ICustomObjectInformation
    {
        object GetConfigField(string fieldName);
    }

    public interface IObjectInformationAccessor
    {
        ICustomObjectInformation CustomObjectInformation { get; }
    }

    public interface IRecordsetInformation
    {
        IList<ColumnDescriptor> ColumnSchema { get; }
    }

    public interface IColumn
    {
        string Name { get; }
        ColumnType DataType { get; }
        object Value { get; }
    }

    public interface IRecordset
    {
        IList<IColumn> Columns { get; }
        int RowCount { get; }
        void MoveFirst();
        void MoveNext();
    }

    public interface ICustomData
    {
        object[] DispatchCall(string callName, object[] inParams);
    }


    // ---- interfaces the tool implements, called by the host ----

    public interface ISharedDatabaseConnections
    {
        void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager);
    }

    public interface IToolConfig
    {
        void SetStoreEntries(IStoreEntry stepEntry, IStoreEntry globalSettings);
        void GetIcon(IconType iconType, ref Icon toolIcon);
        void GetOutputs(IExposedObjectsList objectsList, IExposedPropertiesList propertiesList);
        void InitMemory(IToolMemoryConfig toolMemoryConfig);
        void ShowStepEditor(IWin32Window parentWnd, bool newStep, IToolUtilities toolUtilities, IMappableObjects mappableObjects, IToolMemoryConfig toolMemoryConfig, ref IntPtr newWindowHandle);
        void NotifyEntrySaved(IStoreEntry stepEntry);
        void GetSelectedSources(IObjectMap selectedSources);
    }

    public interface IDocumentInformation
    {
        string ContentType { get; }
        string Format { get; }
    }

    public interface ICustomObjectInformationMulti
    {
        object GetCustomObjectConfigField(string propertyName, string fieldName);
        CustomObjectInformation GetCustomObjectInformation(string propertyName);
        void GetCustomObjectPropertiesList(string propertyName, IExposedPropertiesList propertiesList);
    }

    public interface IToolGlobal
    {
        void GetIcon(IconType iconType, ref Icon toolIcon);
        void GetToolCategoryIcon(IconType iconType, ref Icon toolIcon);
        void GetToolCategoryInfo(ref string toolCategory, ref int categoryPosition);
        int GetToolPosition();
        void ShowGlobalSettingsEditor(IStoreEntry globalSettings, IToolUtilities toolUtilities);
    }

    public interface ILicenseInformation
    {
        string GetLicenseDetails(bool shortVersion, LicenseKeyUserInformation licenseKeyInformation);
        string GetLicenseKeyTypeCode();
    }

    public interface IToolGlobalStepAccess
    {
        void SetStepEntryAccessor(IStepEntryAccessor stepEntryAccessor);
    }

    public interface IRuntimeInitialise
    {
        void Initialise(IStoreEntry stepData, IStoreEntry globalData, IStatusUpdater statusUpdater, ILogger logger, IIterationCounter counter, IToolDebugger toolDebugger);
        void PostInitialise(INamespaceResolver namespaceResolver, IToolMemoryRuntime toolMemoryRuntime);
        void Run();
        void NotifyLicenseKey(LicenseKeyUserInformation licenseKeyInfo);
    }

    public interface IResolveDynamicProperty
    {
        object GetProperty(string propertyName);
        bool IsPropertySupported(string propertyName);
        void SetProperty(string propertyName, object value);
    }

    public interface IExposeToolVBScript
    {
        string VBScript { get; }
    }
}
