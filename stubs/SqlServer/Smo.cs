// Stand-in for SQL Server Management Objects (SMO), working on the stand-in server's files (see
// StandInServer.cs): not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum BackupActionType
    {
        Database
    }

    public enum BackupTruncateLogType
    {
        Truncate
    }

    public enum DeviceType
    {
        File
    }

    public class Server
    {
        private readonly ServerConnection connection;

        public Server(ServerConnection connection)
        {
            this.connection = connection;
        }

        internal string Folder => StandInServer.Connect(connection.ServerInstance);

        public DatabaseCollection Databases => new DatabaseCollection(this);
    }

    public class DatabaseCollection
    {
        private readonly Server server;

        internal DatabaseCollection(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Null for a database that is not on the server.
        /// </summary>
        public Database this[string name] =>
            File.Exists(StandInServer.DatabaseFile(server.Folder, name)) ? new Database() : null;
    }

    public class Database
    {
        /// <summary>
        /// Always true here; SMO gives false for a database it cannot reach, such as an offline
        /// one.
        /// </summary>
        public bool IsAccessible => true;
    }

    public class BackupDeviceItem
    {
        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Backup
    {
        public BackupActionType Action { get; set; }
        public string BackupSetDescription { get; set; }
        public string BackupSetName { get; set; }
        public string Database { get; set; }
        public bool Incremental { get; set; }
        public DateTime ExpirationDate { get; set; }
        public BackupTruncateLogType LogTruncation { get; set; }
        public List<BackupDeviceItem> Devices { get; } = new List<BackupDeviceItem>();

        /// <summary>
        /// Copies the database's file to each device file.
        /// </summary>
        public void SqlBackup(Server server)
        {
            // Copies the .mdf byte for byte and ignores the options above, where SMO writes a real
            // backup set.
            string databaseFile = StandInServer.ExistingDatabaseFile(server.Folder, Database);
            foreach (BackupDeviceItem device in Devices)
            {
                File.Copy(databaseFile, device.Name, true);
            }
        }
    }
}
