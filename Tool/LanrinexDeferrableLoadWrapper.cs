using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;


using IwwRes = Tool.Resources;

using iww.Shared;
using Lanrinex;


using Tool.BCL;

namespace Tool
{
    /// <summary>
    /// This class allows us to defer loading of a LANRINEX object until such time as it's absolutely required.  This is to avoid pulling back large amounts
    /// of data from the database when populating the project explorer with header information
    /// </summary>
    public class LanrinexDeferrableLoadWrapper : ILanrinexDeferrableLoadWrapper
    {
        /// <summary>
        /// This key is passed to every StreamingStoreEntry opened by loadLanrinex, so changing it stops
        /// previously stored configurations from being read.
        /// </summary>
        public const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        public static string COMPRESSED_LANRINEX_FIELD_NAME = "TCX2";

        private Guid _configurationGuid;

        //The root store entry
        private TIAPI.StrongTypes.IStoreEntry _rootEntry;

        //The Lanrinex
        private Lanrinex.Lanrinex _lanrinex;

        //The name of this configuration
        private string _name;

        /// <summary>
        /// -1 marks "count not known from the short info"; WebServicesCount then forces a full
        /// load.
        /// </summary>
        private int _webServicesCount = -1;

        /// <summary>
        /// Null means the short info had no value; IsMultiple then forces a full load.
        /// </summary>
        private bool? _isMultiple;

        //Cached value of constants
        private List<string> _configurationConstants;

        //Cached value of available operations
        private List<Tool.LanrinexCache.OpeartionHeaderCache> _configurationAvailableOperations;

        //Ctor
        public LanrinexDeferrableLoadWrapper(Lanrinex.Lanrinex lanrinex)
        {
            // Going through the Project setter also fills the cached GUID and name, so no store
            // lookup is ever needed for this instance.
            Project = lanrinex;
        }

        //Ctor
        public LanrinexDeferrableLoadWrapper(TIAPI.StrongTypes.IStoreEntry shortInfoEntry, TIAPI.StrongTypes.IStoreEntry rootEntry)
        {
            _rootEntry = rootEntry;
            // Unboxing null to Guid throws, so a short info entry without the GUID field fails
            // here rather than defaulting.
            _configurationGuid = (Guid)getFieldSafe(shortInfoEntry, ConfigurationCollection.SHORT_INFO_DEF_TYPE_GUID_FIELD_NAME, null);
            
            //Use the name from the short info routine
            _name = (string)getFieldSafe(shortInfoEntry, ConfigurationCollection.SHORT_INFO_NAME_FIELD_NAME, null);
            // Unboxing to int throws if the field holds null; a missing field yields -1, meaning
            // "unknown".
            _webServicesCount = (int)getFieldSafe(shortInfoEntry, ConfigurationCollection.SHORT_INFO_WS_COUNT_FIELD_NAME, -1);

            _isMultiple = (bool?)getFieldSafe(shortInfoEntry, ConfigurationCollection.SHORT_INFO_IS_MULTIPLE_FIELD_NAME, null);

            //Load the constants from the cache if there is one
            loadConstantsFromCache(shortInfoEntry);
            // Either cache may be absent; the matching property then computes the list from the
            // full Lanrinex on first access.
            loadAvailableOperationsFromCache(shortInfoEntry);
        }

        /// <summary>
        /// Gets the name of this configuration
        /// </summary>
        public string Name
        {
            // Prefers the loaded Lanrinex so a rename made after loading is reported, and falls back
            // to the short info name otherwise.
            get
            {
                //If we don't have the lanrinex, we have to load it in order to get the value
                if (_lanrinex == null && _name == null)
                {
                    loadLanrinex();
                }
                
                //If we have the lanrinex loaded, use that
                if (_lanrinex != null)
                {
                    return _lanrinex.Name;
                }
                else
                {
                    return _name;
                }
            }
        }

        /// <summary>
        /// Gets the computed available operations
        /// </summary>
        public List<LanrinexCache.OpeartionHeaderCache> ConstantAvailableOperations
        {
            get
            {
                //Load the data if we don't already have it
                if (_configurationAvailableOperations == null)
                {
                    loadAvailableOperations();
                }

                return _configurationAvailableOperations;
            }
        }

        /// <summary>
        /// Gets the constants defined in this configuration
        /// </summary>
        public List<string> ConstantNames
        {
            get
            {
                //If the constants are not computer, load the data
                if (_configurationConstants == null)
                {
                    loadConstants();
                }

                return _configurationConstants;
            }
        }

        /// <summary>
        /// Gets the guid of this configuration
        /// </summary>
        public System.Guid GUID
        {
            // A Guid is a value type and never equals null, so this property never triggers a
            // load; without a loaded Lanrinex it returns the short info GUID, or Guid.Empty when the
            // wrapper was built from a Lanrinex whose GUID is empty.
            get
            {
                //If we don't have the lanrinex, we have to load it in order to get the value
                if (_lanrinex == null && _configurationGuid == null)
                {
                    loadLanrinex();
                }

                //If we have the lanrinex loaded, use that
                if (_lanrinex != null)
                {
                    return _lanrinex.GUID;
                }
                else
                {
                    return _configurationGuid;
                }
            }
        }

        /// <summary>
        /// Gets the number of web services defined in this configuration
        /// </summary>
        public int WebServicesCount
        {
            get
            {
                //If we don't have the lanrinex, we have to load it in order to get the value
                if (_lanrinex == null && _webServicesCount == -1)
                {
                    loadLanrinex();
                }

                //If we have the lanrinex loaded, use that
                if (_lanrinex != null)
                {
                    // Once loaded, the live collection count wins over the cached count, so added
                    // or removed services are reflected.
                    return _lanrinex.WebServices.Count;
                }
                else
                {
                    return _webServicesCount;
                }
            }
        }

        public bool IsMultiple
        {
            get
            {
                //If we don't have the lanrinex, we have to load it in order to get the value
                if (_lanrinex == null && _isMultiple == null)
                {
                    loadLanrinex();
                }

                //If we have the lanrinex loaded, use that
                if (_lanrinex != null)
                {
                    return _lanrinex.IsMultiple;
                }
                else
                {
                    // Only reached when loading did not set _lanrinex; a missing value reads as false.
                    return (_isMultiple == null ? false : _isMultiple.GetValueOrDefault());
                }
            }
        }

        public Lanrinex.Lanrinex Project
        {
            get
            {
                if (_lanrinex == null)
                {
                    //Load the actual lanrinex
                    loadLanrinex();
                }

                return _lanrinex;
            }
            set
            {
                // Value must not be null; GUID and name are copied so they stay available even if
                // _lanrinex is later cleared.
                _configurationGuid = value.GUID;
                _name = value.Name;
                _lanrinex = value;
            }
        }

        /// <summary>
        /// Loads the Lanrinex binding object from the database
        /// </summary>
        private void loadLanrinex()
        {
            //Attempt to load the configuration entry
            TIAPI.StrongTypes.IStoreEntry entry = _rootEntry.FindFirstChildEntry(_configurationGuid);
            // The entry and root cleanup in finally run even if decompression or the field read
            // throws, so store handles are not left open.
            try
            {
                //Load the configuration from the entry
                using (System.IO.Stream compressedLanrinexStream = new StreamingStoreEntry(entry, ENCRYPTION_KEY).GetField(LanrinexDeferrableLoadWrapper.COMPRESSED_LANRINEX_FIELD_NAME, LanrinexDeferrableLoadWrapper.COMPRESSED_LANRINEX_FIELD_NAME))
                {
                    //Create the lanrinex
                    Lanrinex.Lanrinex lanrinex = new Lanrinex.Lanrinex()
                    {
                        CompressedXMLDump = compressedLanrinexStream
                    };

                    // Assigned only after the stream was consumed, so a failed load leaves _lanrinex
                    // null and the next access retries.
                    _lanrinex = lanrinex;
                }
            }
            finally
            {
                if(entry != null)
                {
                    ((IDisposable)entry).Dispose();
                    entry = null;
                }

                // Cleanup is optional: only roots that implement IStoreEntryCleanup get it.
                TIAPI.StrongTypes.IStoreEntryCleanup rootEntryCleanup = _rootEntry as TIAPI.StrongTypes.IStoreEntryCleanup;
                if (rootEntryCleanup != null)
                {
                    rootEntryCleanup.Cleanup();
                }
            }
        }

        //Load the available operations from the specified shortInfoEntry cache
        private void loadAvailableOperationsFromCache(TIAPI.StrongTypes.IStoreEntry shortInfoEntry)
        {
            TIAPI.StrongTypes.IStoreEntry tmpEntry;
            object data = ConfigurationCollection.GetCachedObject(shortInfoEntry, ConfigurationCollection.SHORT_INFO_WS_LANRINEX_AVAILABLE_OPERATIONS_GUID_FIELD_NAME, out tmpEntry);
            if (data != null)
            {
                _configurationAvailableOperations = new List<Tool.LanrinexCache.OpeartionHeaderCache>();
                foreach (Tool.LanrinexCache.OpeartionHeaderCache aCache in (List<Tool.LanrinexCache.OpeartionHeaderCache>)data)
                {
                    // Cached headers come back detached from the store, so each is given the root
                    // entry before use.
                    aCache.SetRoot(_rootEntry);
                    _configurationAvailableOperations.Add(aCache);
                }
            }
        }

        //Load the available operations from the lanrinex
        private void loadAvailableOperations()
        {
            //Make sure the _lanrinex is not null
            if (_lanrinex == null)
            {
                loadLanrinex();
            }

            // Computed from the full Lanrinex and kept for later calls; later edits to the Lanrinex are
            // not reflected.
            _configurationAvailableOperations = ConfigurationCollection.ConfigurationAvailabeOperationCache(_lanrinex);
        }

        //Load the constants from the db cache
        private void loadConstantsFromCache(TIAPI.StrongTypes.IStoreEntry shortInfoEntry)
        {
            object data = ConfigurationCollection.GetCachedObject(shortInfoEntry, ConfigurationCollection.SHORT_INFO_WS_LANRINEX_CONSTANTS_GUID_FIELD_NAME);
            if (data != null)
            {
                // Null data leaves the field null so ConstantNames falls back to computing from
                // the Lanrinex.
                _configurationConstants = (List<string>)data;
            }
        }

        //Load the constants from the lanrinex
        private void loadConstants()
        {
            //Make sure the _lanrinex is not null
            if (_lanrinex == null)
            {
                loadLanrinex();
            }

            _configurationConstants = ConfigurationCollection.ConfigurationConstants(_lanrinex);
        }

        //Gets the field from the current object, if it is not found the default value is returned
        private object getFieldSafe(TIAPI.StrongTypes.IStoreEntry entry, string fieldName, object defaultValue)
        {
            // Only a missing field maps to the default; any other store exception propagates to
            // the caller.
            try
            {
                return entry.GetField(fieldName);
            }
            catch(TIAPI.StrongTypes.FieldNotFoundException)
            {
                return defaultValue;
            }
        }
    }
}
