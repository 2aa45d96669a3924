// Stand-in for SQL Server, used where no SQL Server can be had: not the real product. A server is
// a folder named after its Data Source under the folder that SQLSERVER_STANDIN_ROOT names (by
// default one in the temp folder); a database is <name>.mdf in it.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace Microsoft.SqlServer.Management.Common
{
    internal static class StandInServer
    {
        internal const string ProductVersion = "14.0.1000.169";
        internal const string Edition = "Express Edition (64-bit)";

        /// <summary>
        /// Database files in single-user mode, with the connection that holds each.
        /// </summary>
        internal static readonly Dictionary<string, SqlConnection> SingleUserDatabases = new Dictionary<string, SqlConnection>();

        /// <summary>
        /// The server's folder; fails as a connection to a missing server does.
        /// </summary>
        internal static string Connect(string dataSource)
        {
            string root = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "SqlServerStandIn");
            }
            string folder = Path.Combine(root, dataSource.Replace('\\', '_').Replace('/', '_'));
            if (!Directory.Exists(folder))
            {
                throw new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. " +
                                       "The server was not found or was not accessible: '" + dataSource + "'.");
            }
            return folder;
        }

        internal static string DatabaseFile(string serverFolder, string database)
        {
            return Path.Combine(serverFolder, database + ".mdf");
        }

        internal static string ExistingDatabaseFile(string serverFolder, string database)
        {
            string file = DatabaseFile(serverFolder, database);
            if (!File.Exists(file))
            {
                throw new SqlException("Database '" + database + "' does not exist. Make sure that the name is entered correctly.");
            }
            return file;
        }
    }

    /// <summary>
    /// Stand-in: names the server that SMO talks to.
    /// </summary>
    public class ServerConnection
    {
        public ServerConnection(string serverInstance)
        {
            ServerInstance = serverInstance;
        }

        internal string ServerInstance { get; }
    }
}
