/*
 * Gives one shared settings object, created on first access, whose connection timeout is read once
 * from the store entry passed to Init; if reading fails, it uses 60.
 */
using System;
using TIAPI.StrongTypes;

namespace Tool.Classes.Runtime
{
    public class GlobalSettings
    {
        private const int DEFAULT_TIMEOUT = 60;   
        private static GlobalSettings _instance;
        private static IStoreEntry _globalSettings;
        /// <summary>
        /// -1 means the timeout has not been read yet, so the first call to ConnectionTimeout does
        /// the read.
        /// </summary>
        private int _timeout = -1;

        private GlobalSettings() { }

        public static void Init(IStoreEntry entry)
        {
            _globalSettings = entry;
        }

        public static GlobalSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GlobalSettings();
                }
                return _instance;
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                if (_timeout == -1)
                {
                    try
                    {
                        // Any exception here, including one thrown when Init was never called,
                        // stores the default. After that, the field is never read again.
                        _timeout = (int) ((IEntryData)_globalSettings).GetField("ConnectionTimeoutTime");
                    }
                    catch (Exception)
                    {

                        _timeout = DEFAULT_TIMEOUT;
                    }
                }
                return _timeout;
            }
        }
    }
}
