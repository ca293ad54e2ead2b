/*
 * Loads the configurations kept under a global store entry into ConfigurationDetails objects and
 * lets callers look them up by name or by configuration ID.
 */
using System;
using System.Collections.Generic;
using Tool;
using Tool.Interfaces;
using TIAPI.StrongTypes;

namespace Tool.Classes
{
    internal class GlobalConfiguration : IGlobalConfiguration
    {
        public static Guid GUIDET = new Guid("{C9D3B2B1-43B1-4D34-8D19-D0F006F845F6}");
        public static string ENTRYID = "TCX2";
        public static string CFGGUID = "GUID";

        public const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER"; 

        private List<IConfigurationDetails> _configurations = new List<IConfigurationDetails>();
        public GlobalConfiguration(IStoreEntry globalEntry)
        {
            // A null store entry leaves the list empty.
            if (globalEntry != null)
            {
                var configCollection = new ConfigurationCollection(globalEntry);
                configCollection.LoadConfigFromStore();

                foreach (var entry in configCollection.Current)
                {
                    // Each entry is wrapped on its own, and an exception drops only that entry, so
                    // one entry that fails to load does not stop the rest.
                    try
                    {
                        ConfigurationDetails storeConnectionData = new ConfigurationDetails(entry);
                        this._configurations.Add(storeConnectionData);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public IList<IConfigurationDetails> Configurations
        {
            get { return this._configurations.AsReadOnly(); }
        }

        /// <summary>
        /// Returns the first configuration whose Name equals the argument exactly, or null when
        /// none does. The Guid overload works the same way on ConfigurationID.
        /// </summary>
        public IConfigurationDetails GetConfiguration(string connectionName)
        {
            return this._configurations.Find(e => e.Name == connectionName);
        }

        public IConfigurationDetails GetConfiguration(Guid connGuid)
        {
            return this._configurations.Find(e => e.ConfigurationID == connGuid);
        }
    }
}
