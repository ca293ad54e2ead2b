// The designer's stand-in: its manager of the shared database connections that a task's steps use (the tool's
// mappings use them for lookups). A plain object: this host keeps no database connections.
using TIAPI.StrongTypes;

namespace Host
{
    public class ConnectionsManager : IDatabaseConnectionsManager
    {
    }
}
