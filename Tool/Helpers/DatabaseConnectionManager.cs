/*
 * Keeps one database connections manager in a static, settable property shared by the whole
 * process.
 */
namespace Tool.Helpers
{
    public class DatabaseConnectionManager
    {
        public static TIAPI.StrongTypes.IDatabaseConnectionsManager DbConnections { get; set; }

        public DatabaseConnectionManager()
        {
        }
    }
}
