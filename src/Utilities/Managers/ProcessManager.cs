using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace VelsaRen.BackupUtility.Utilities.Managers
{
    public static class ProcessManager
    {
        /// <summary>
        /// Starts the database migration utility that App.config names, found from the program's
        /// own folder.
        /// </summary>
        public static void LaunchDatabaseMigrationUtility()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["databaseMigrationUtilityPath"]);
            Process.Start(new ProcessStartInfo(path)
            {
                WorkingDirectory = Path.GetDirectoryName(path),
                UseShellExecute = false
            });
        }
    }
}
