using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;

namespace VelsaRen.BackupUtility.Utilities.Managers
{
    /// <summary>
    /// The databases that App.config offers, one connection string each, named after its database,
    /// and which of them is current.
    /// </summary>
    public class ConnectionStringManager
    {
        public static ConnectionStringManager Instance { get; } = new ConnectionStringManager();

        /// <summary>
        /// The connection string names in App.config, in order.
        /// </summary>
        public List<string> AvailableConnections { get; }

        public string CurrentDb { get; set; }

        public string CurrentConnectionString => ConfigurationManager.ConnectionStrings[CurrentDb ?? ""]?.ConnectionString ?? "";

        /// <summary>
        /// The current connection string with Integrated Security on; empty when there is none.
        /// </summary>
        public string CurrentWindowsAuthConnectionString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(CurrentConnectionString))
                {
                    return "";
                }
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(CurrentConnectionString) { IntegratedSecurity = true };
                return builder.ConnectionString;
            }
        }

        private ConnectionStringManager()
        {
            AvailableConnections = ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>().Select(x => x.Name).ToList();
            CurrentDb = AvailableConnections.FirstOrDefault();
        }
    }
}
