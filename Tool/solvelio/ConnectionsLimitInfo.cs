/*
 * Resolves the maximum connection count from a license-derived limit, else a value stored in a
 * global entry, else a fixed default; SaveInfo writes the license limit into that entry so
 * store-only instances can read it later.
 */
using TIAPI.StrongTypes;

namespace solvelio
{
    public class ConnectionsLimitInfo
    {
        private const string MAX_CONNECTIONS_COUNT_ENTRY = "MaximumConnectionsCount";
        private const int DEFAULT_CONNECTIONS_COUNT = 32767;

        private IStoreEntry _global;
        private int _limit;

        public int MaximumConnectionsCount
        {
            get
            {
                try
                {
                    int limit = DEFAULT_CONNECTIONS_COUNT;
                    // Only a positive limit counts; zero, the value left by the store-only
                    // constructor, falls through to the stored field.
                    if (_limit > 0)
                    {
                        limit = _limit;
                    }
                    else
                    {
                        int value = (int)((IEntryData)_global).GetField(MAX_CONNECTIONS_COUNT_ENTRY);
                        // A stored 0 or negative value also yields 32767.
                        if (value > 0)
                        {
                            limit = value;
                        }
                    }
                    return limit;
                }
                catch (FieldNotFoundException)
                {
                    return DEFAULT_CONNECTIONS_COUNT;
                }
            }
        }

        public ConnectionsLimitInfo(IStoreEntry global)
        {
            _global = global;
        }

        public ConnectionsLimitInfo(LicenseKeyUserInformation licenseInfo, IStoreEntry global) : this(global)
        {
            _limit = licenseInfo.GetConnectionsLimit();
        }

        public void SaveInfo()
        {
            ((IEntryData)_global).SetField(MAX_CONNECTIONS_COUNT_ENTRY, _limit);
            _global.SaveEntry();
        }
    }
}
