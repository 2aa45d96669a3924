// Stand-in for System.Data.SqlClient, working on the stand-in server's files (see
// StandInServer.cs): not the real library. It answers only the statements that the backup utility
// sends and refuses any other.
extern alias sysdata;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;
using DbConnectionStringBuilder = sysdata::System.Data.Common.DbConnectionStringBuilder;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Carries only a message here; the real SqlException also has error numbers and an Errors
    /// collection.
    /// </summary>
    public class SqlException : Exception
    {
        internal SqlException(string message) : base(message)
        {
        }
    }

    public class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Only the key 'Data Source' is read, so a string written with Server gives empty here;
        /// the real builder takes both.
        /// </summary>
        public string DataSource => TryGetValue("Data Source", out object value) ? (string)value : "";

        public string InitialCatalog => TryGetValue("Initial Catalog", out object value) ? (string)value : "";

        public bool IntegratedSecurity
        {
            get => TryGetValue("Integrated Security", out object value) && Convert.ToBoolean(value);
            set => this["Integrated Security"] = value;
        }
    }

    public class SqlConnection : IDisposable
    {
        private readonly SqlConnectionStringBuilder builder;

        public SqlConnection(string connectionString)
        {
            builder = new SqlConnectionStringBuilder(connectionString);
        }

        internal string ServerFolder { get; private set; }

        public void Open()
        {
            ServerFolder = StandInServer.Connect(builder.DataSource);
        }

        public void Dispose()
        {
            ServerFolder = null;
        }
    }

    public class SqlParameterCollection : Dictionary<string, object>
    {
        public void AddWithValue(string parameterName, object value)
        {
            this[parameterName] = value;
        }
    }

    public class SqlCommand : IDisposable
    {
        private const string databaseName = @"\[((?:[^\]]|\]\])+)\]";

        private readonly string commandText;
        private readonly SqlConnection connection;

        public SqlCommand(string commandText, SqlConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        /// <summary>
        /// Stored but never used; the real command stops after this many seconds.
        /// </summary>
        public int CommandTimeout { get; set; }

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        /// <summary>
        /// Answers the serverproperty queries from the stand-in's product version and edition.
        /// </summary>
        public object ExecuteScalar()
        {
            openServerFolder();
            if (Regex.IsMatch(commandText, @"^\s*select\s+serverproperty\('Edition'\)\s*$", RegexOptions.IgnoreCase))
            {
                return StandInServer.Edition;
            }

            // The version query: the first WHEN whose LIKE pattern fits the product version, else
            // the ELSE value.
            Match caseExpression = Regex.Match(commandText, @"^\s*select\s+case\s+(.*)\s+else\s+'([^']*)'\s+end\s+as\s+\w+\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (caseExpression.Success)
            {
                foreach (Match when in Regex.Matches(caseExpression.Groups[1].Value,
                             @"when\s+convert\(varchar\(128\),\s*serverproperty\('productversion'\)\)\s+like\s+'([^']*)'\s+then\s+'([^']*)'",
                             RegexOptions.IgnoreCase))
                {
                    // Turns a LIKE pattern into a regex: '14.0%' becomes ^14\.0.*$, which fits
                    // 14.0.1000.169; unlike SQL Server, brackets are matched literally.
                    string pattern = "^" + Regex.Escape(when.Groups[1].Value).Replace("%", ".*").Replace("_", ".") + "$";
                    if (Regex.IsMatch(StandInServer.ProductVersion, pattern))
                    {
                        return when.Groups[2].Value;
                    }
                }
                return caseExpression.Groups[2].Value;
            }
            throw refused();
        }

        public int ExecuteNonQuery()
        {
            string serverFolder = openServerFolder();
            string statement = Regex.Replace(commandText, @"^\s*USE\s+(master|" + databaseName + @")\s*;\s*", "", RegexOptions.IgnoreCase);

            Match alter = Regex.Match(statement, @"^ALTER\s+DATABASE\s+" + databaseName + @"\s+SET\s+(SINGLE_USER|MULTI_USER)\b",
                RegexOptions.IgnoreCase);
            if (alter.Success)
            {
                string databaseFile = StandInServer.ExistingDatabaseFile(serverFolder, alter.Groups[1].Value.Replace("]]", "]"));
                lock (StandInServer.SingleUserDatabases)
                {
                    if (alter.Groups[2].Value.Equals("SINGLE_USER", StringComparison.OrdinalIgnoreCase))
                    {
                        StandInServer.SingleUserDatabases[databaseFile] = connection;
                    }
                    else
                    {
                        StandInServer.SingleUserDatabases.Remove(databaseFile);
                    }
                }
                return -1;
            }

            // RESTORE replaces the database file with the backup's bytes, only from the connection
            // that holds the database in single-user mode.
            Match restore = Regex.Match(statement, @"^RESTORE\s+DATABASE\s+" + databaseName + @"\s+FROM\s+DISK\s*=\s*@filePath\b",
                RegexOptions.IgnoreCase);
            if (restore.Success)
            {
                string databaseFile = StandInServer.DatabaseFile(serverFolder, restore.Groups[1].Value.Replace("]]", "]"));
                lock (StandInServer.SingleUserDatabases)
                {
                    // Demands single-user mode held by this very connection object; SQL Server
                    // only needs no other connection on the database.
                    if (!StandInServer.SingleUserDatabases.TryGetValue(databaseFile, out SqlConnection holder) || holder != connection)
                    {
                        throw new SqlException("Exclusive access could not be obtained because the database is in use. RESTORE DATABASE is terminating abnormally.");
                    }
                }
                string backupFile = Parameters.TryGetValue("@filePath", out object filePath) ? filePath as string : null;
                if (!File.Exists(backupFile))
                {
                    throw new SqlException("Cannot open backup device '" + backupFile + "'. RESTORE DATABASE is terminating abnormally.");
                }
                // Copies the file as it is, with no check that it holds a backup, unlike a real
                // RESTORE.
                File.Copy(backupFile, databaseFile, true);
                return -1;
            }

            // The stand-in keeps no logins, so there is nothing to fix.
            if (Regex.IsMatch(statement, @"^EXEC\s+sp_change_users_login\s+'AUTO_FIX',\s*@userName\s*$", RegexOptions.IgnoreCase))
            {
                return -1;
            }
            throw refused();
        }

        public void Dispose()
        {
        }

        private string openServerFolder()
        {
            if (connection?.ServerFolder == null)
            {
                throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
            }
            return connection.ServerFolder;
        }

        private Exception refused()
        {
            return new SqlException("The SQL Server stand-in does not run this statement: " + commandText);
        }
    }
}
