using System;
using System.Collections.Generic;
using ScriptIsol.Tool.Shared.Services.Logging;
using TIAPI.StrongTypes;
using Dtl.Shared.Logging;

namespace Tool.Classes.Helpers
{

    /// <summary>
    /// Shared connections are stored in numbered fields "WSTConn00000", "WSTConn00001" and so on,
    /// with no gaps. Reading stops at the first missing field.
    /// </summary>
    public class SharedDatabaseConnectionsHelper
    {
        private IStoreEntryDatabaseConnections _storeEntryDbConnections;
        private List<ConnectionInfo> _storedConnections;
        private const int MaxConnections = 1000;
        private const string ConnectionPrefix = "WSTConn";
        private const string formatString = "00000";

        public SharedDatabaseConnectionsHelper(IStoreEntryDatabaseConnections sharedConnectionsStore)
        {
            _storeEntryDbConnections = sharedConnectionsStore;
            _storedConnections = new List<ConnectionInfo>();
            // The connections that already exist are counted when the object is built and again after each save.
            // deleteUnusedConnections relies on this count to clear leftover fields.
            getConnections();
        }

        public void SaveConnections(List<ConnectionInfo> newConnectoionsList)
        {
            if (_storeEntryDbConnections == null)
                return;
            saveNewConnections(newConnectoionsList);
        }

        private void getConnections()
        {
            if (_storeEntryDbConnections == null)
            {
                return;
            }

            //We have no other way to find count of connectioms so we try to read all possible
            for (int i = 0; i < MaxConnections; i++)
            {
                try
                {
                    ConnectionInfo cInfo = _storeEntryDbConnections.GetDatabaseConnectionField(string.Format("{0}{1}", ConnectionPrefix, i.ToString(formatString)));
                    _storedConnections.Add(cInfo);
                }
                catch (FieldNotFoundException)
                {
                    //It's normal if it's not defined yet.
                    break;
                }
                catch (Exception)
                {
                    DtlLogger.Error("Unexpected error happened while reading database connections");
                    break;
                }
            }
        }

		/// <summary>
		/// Writes the list from index 0 and then clears the higher indexes that held old entries.
		/// For example, 5 stored entries and 3 new ones give writes to 00000 to 00002 and clears of
		/// 00003 and 00004. If a write fails, the fields from that point on are cleared.
		/// </summary>
		private void saveNewConnections(List<ConnectionInfo> newConnectoionsList)
        {
            int lastConnection = 0;
            //Store all new 
            if (newConnectoionsList != null && newConnectoionsList.Count > 0)
            {
                foreach (ConnectionInfo connection in newConnectoionsList)
                {
                    try
                    {
                        _storeEntryDbConnections.SetDatabaseConnectionField(string.Format("{0}{1}", ConnectionPrefix, lastConnection.ToString(formatString)), connection);
                        lastConnection++;
                    }
                    catch (Exception ex)
                    {
                        DtlLogger.Error(string.Format("Unexpected error happened while saving database connections. {0}", ex.Message));
                        break;
                    }
                }
            }
            deleteUnusedConnections(lastConnection);
            _storedConnections.Clear();
            getConnections();
        }

        /// <summary>
        /// _storedConnections is refreshed after each save, so each save uses
        /// the count of fields currently stored.
        /// </summary>
        private void deleteUnusedConnections(int counter)
        {
            //Delete all unsed connections from previous step configuration
            if (_storedConnections.Count > counter)
            {
                for (; counter < _storedConnections.Count; counter++)
                {
                    try
                    {
                        _storeEntryDbConnections.ClearDatabaseConnectionField(string.Format("{0}{1}", ConnectionPrefix, counter.ToString(formatString)));
                    }
                    catch (Exception ex)
                    {
                        DtlLogger.Error(string.Format("Unexpected error happened while deleting database connections. {0}", ex.Message));
                        break;
                    }
                }
            }
        }
    }
}
