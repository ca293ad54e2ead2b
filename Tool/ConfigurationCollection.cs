using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using iww.Shared;
using Lanrinex;
using TIAPI.StrongTypes;
using Tool.LanrinexCache;

namespace Tool
{
    /// <summary>
    /// The web-service configurations kept in the tool's global store entry. Each configuration has
    /// a short-info child entry (its GUID, name, service count and kind) and a child entry, of the
    /// configuration's own GUID, that holds the compressed project.
    /// The collection loaded last is the one that the static members work on.
    /// </summary>
    public class ConfigurationCollection : IConfigurationCollection
    {
        public static Guid SHORT_INFO_ENTRY_TYPE = new Guid("{FD3D0764-95B8-43EB-AB9A-23E45EF57579}");
        public static string SHORT_INFO_DEF_TYPE_GUID_FIELD_NAME = "ConfigurationGuid";
        public static string SHORT_INFO_NAME_FIELD_NAME = "ConfigurationName";
        public static string SHORT_INFO_WS_COUNT_FIELD_NAME = "WebServicesCount";
        public static string SHORT_INFO_IS_MULTIPLE_FIELD_NAME = "IsMultiple";
        public static string SHORT_INFO_WS_LANRINEX_AVAILABLE_OPERATIONS_GUID_FIELD_NAME = "AvailableOperationsCache";
        public static string SHORT_INFO_WS_LANRINEX_CONSTANTS_GUID_FIELD_NAME = "ConstantsCache";
        public static string SHORT_INFO_WS_VALUE_CACHE_FIELD_NAME = "CacheValue";

        private static ConfigurationCollection _loaded;

        private IStoreEntry _globalEntry;
        private List<LanrinexDeferrableLoadWrapper> _current = new List<LanrinexDeferrableLoadWrapper>();

        public ConfigurationCollection(IStoreEntry globalEntry)
        {
            _globalEntry = globalEntry;
        }

        public List<LanrinexDeferrableLoadWrapper> Current
        {
            get { return _current; }
        }

        public void LoadConfigFromStore()
        {
            _current.Clear();
            for (IStoreEntry shortInfo = _globalEntry.FindFirstChildEntry(SHORT_INFO_ENTRY_TYPE); shortInfo != null; shortInfo = _globalEntry.FindNextChildEntry())
            {
                _current.Add(new LanrinexDeferrableLoadWrapper(shortInfo, _globalEntry));
            }
            _loaded = this;
        }

        /// <summary>
        /// The wrapper's project was changed in place: it is written to the store.
        /// </summary>
        public void MarkAsChanged(LanrinexDeferrableLoadWrapper wrapper)
        {
            save(wrapper.Project);
        }

        /// <summary>
        /// Removes the configuration and its entries from the store.
        /// </summary>
        public void Remove(LanrinexDeferrableLoadWrapper wrapper)
        {
            Guid id = wrapper.GUID;
            IStoreEntry shortInfo = findShortInfo(id);
            if (shortInfo != null)
            {
                shortInfo.DeleteEntry();
            }
            IStoreEntry entry = _globalEntry.FindFirstChildEntry(id);
            if (entry != null)
            {
                entry.DeleteEntry();
            }
            _current.Remove(wrapper);
        }

        public static LanrinexDeferrableLoadWrapper FindConfiguration(Guid id)
        {
            return _loaded == null ? null : _loaded._current.Find(w => w.GUID == id);
        }

        /// <summary>
        /// Writes the project to the store of the collection loaded last. A failure is shown to the
        /// user, and false is returned.
        /// </summary>
        public static bool SaveLanrinexToStoreOrErrorMessage(Lanrinex.Lanrinex lanrinex)
        {
            try
            {
                _loaded.save(lanrinex);
                return true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public static object GetCachedObject(IStoreEntry shortInfoEntry, string fieldName)
        {
            IStoreEntry ownerEntry;
            return GetCachedObject(shortInfoEntry, fieldName, out ownerEntry);
        }

        /// <summary>
        /// A cache field of a short-info entry names, by GUID, the child entry that holds the cached
        /// value. No cache gives null, and the caller computes the value from the project.
        /// </summary>
        public static object GetCachedObject(IStoreEntry shortInfoEntry, string fieldName, out IStoreEntry ownerEntry)
        {
            ownerEntry = null;
            try
            {
                ownerEntry = shortInfoEntry.FindFirstChildEntry((Guid)shortInfoEntry.GetField(fieldName));
                return ownerEntry == null ? null : ownerEntry.GetField(SHORT_INFO_WS_VALUE_CACHE_FIELD_NAME);
            }
            catch (FieldNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// The available operations of every service, then the multiple operations.
        /// </summary>
        public static List<OpeartionHeaderCache> ConfigurationAvailabeOperationCache(Lanrinex.Lanrinex lanrinex)
        {
            var result = new List<OpeartionHeaderCache>();
            foreach (WebService service in lanrinex.WebServices)
            {
                if (service is HttpWebService)
                {
                    foreach (Operation operation in ((HttpWebService)service).Operations)
                    {
                        if (operation.Available) result.Add(new OpeartionHeaderCache(operation));
                    }
                }
                else if (service is WsdlWebService)
                {
                    foreach (Operation operation in ((WsdlWebService)service).Operations)
                    {
                        if (operation.Available) result.Add(new OpeartionHeaderCache(operation));
                    }
                }
            }
            foreach (MultipleOperation operation in lanrinex.MultipleOperations)
            {
                if (operation.Available) result.Add(new OpeartionHeaderCache(operation));
            }
            return result;
        }

        /// <summary>
        /// The names under which the runtime exposes the constants: a project constant by its name,
        /// a service's constant as the service name without spaces, "_" and the constant's name.
        /// </summary>
        public static List<string> ConfigurationConstants(Lanrinex.Lanrinex lanrinex)
        {
            var result = new List<string>();
            foreach (ExportParameter constant in lanrinex.Constants)
            {
                result.Add(constant.Name);
            }
            foreach (WebService service in lanrinex.WebServices)
            {
                Collection<ExportParameter> constants = service is HttpWebService ? ((HttpWebService)service).Constants
                    : service is WsdlWebService ? ((WsdlWebService)service).Constants : null;
                if (constants == null) continue;
                foreach (ExportParameter constant in constants)
                {
                    result.Add(service.Name.Replace(" ", "") + "_" + constant.Name);
                }
            }
            return result;
        }

        private IStoreEntry findShortInfo(Guid id)
        {
            for (IStoreEntry shortInfo = _globalEntry.FindFirstChildEntry(SHORT_INFO_ENTRY_TYPE); shortInfo != null; shortInfo = _globalEntry.FindNextChildEntry())
            {
                if ((Guid)shortInfo.GetField(SHORT_INFO_DEF_TYPE_GUID_FIELD_NAME) == id)
                {
                    return shortInfo;
                }
            }
            return null;
        }

        private void save(Lanrinex.Lanrinex lanrinex)
        {
            IStoreEntry shortInfo = findShortInfo(lanrinex.GUID) ?? _globalEntry.CreateChildEntry(SHORT_INFO_ENTRY_TYPE);
            shortInfo.SetField(SHORT_INFO_DEF_TYPE_GUID_FIELD_NAME, lanrinex.GUID);
            shortInfo.SetField(SHORT_INFO_NAME_FIELD_NAME, lanrinex.Name);
            shortInfo.SetField(SHORT_INFO_WS_COUNT_FIELD_NAME, lanrinex.WebServices.Count);
            shortInfo.SetField(SHORT_INFO_IS_MULTIPLE_FIELD_NAME, lanrinex.IsMultiple);

            IStoreEntry entry = _globalEntry.FindFirstChildEntry(lanrinex.GUID) ?? _globalEntry.CreateChildEntry(lanrinex.GUID);
            using (Stream compressed = lanrinex.CompressedXMLDump)
            {
                new StreamingStoreEntry(entry, LanrinexDeferrableLoadWrapper.ENCRYPTION_KEY).SetField(LanrinexDeferrableLoadWrapper.COMPRESSED_LANRINEX_FIELD_NAME, compressed);
            }

            int index = _current.FindIndex(w => w.GUID == lanrinex.GUID);
            if (index < 0)
            {
                _current.Add(new LanrinexDeferrableLoadWrapper(lanrinex));
            }
            else if (!ReferenceEquals(_current[index].Project, lanrinex))
            {
                _current[index] = new LanrinexDeferrableLoadWrapper(lanrinex);
            }
        }
    }
}
