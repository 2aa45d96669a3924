using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using VelsaRen.BackupUtility.Utilities.Helpers;

namespace VelsaRen.BackupUtility.Utilities.Managers
{
    /// <summary>
    /// Backup files are named &lt;database&gt;_&lt;timestamp&gt;.bak and kept in one backup folder; the folder
    /// and the number of files to keep per database start from the saved user settings, else from
    /// App.config.
    /// </summary>
    public static class BackupFileManager
    {
        private const string timestampFormat = "yyyyMMddHHmmssfff";

        private static string backupFolder;
        private static int numBackupFilesToKeep;

        /// <summary>
        /// Raised after old backup files are deleted.
        /// </summary>
        public static event Action CleanUpEvent;

        static BackupFileManager()
        {
            backupFolder = GetDefaultBackupFolder();
            numBackupFilesToKeep = GetDefaultNumBackupFilesToKeep();

            // The settings that ScriptManager.Save wrote: the folder, then the number to keep.
            if (File.Exists(ScriptManager.SettingsFilePath))
            {
                string[] lines = File.ReadAllLines(ScriptManager.SettingsFilePath);
                if (lines.Length > 1 && int.TryParse(lines[1], out int number))
                {
                    backupFolder = lines[0];
                    numBackupFilesToKeep = number;
                }
            }
        }

        /// <summary>
        /// The current database's newest backup file, or empty when it has none.
        /// </summary>
        public static string LatestBackupFileName =>
            GetBackupFileInfos().FirstOrDefault(x => x.IsValid && x.DbName == ConnectionStringManager.Instance.CurrentDb)?.FilePath ?? "";

        public static string GetNewBackupFileName()
        {
            Directory.CreateDirectory(backupFolder);
            string fileName = ConnectionStringManager.Instance.CurrentDb + "_" + DateTime.Now.ToString(timestampFormat) + ".bak";
            return Path.Combine(backupFolder, fileName);
        }

        /// <summary>
        /// Every database's backup files, newest first; where there are none, one entry that is not
        /// valid.
        /// </summary>
        public static List<BackupFileInfo> GetBackupFileInfos()
        {
            List<BackupFileInfo> backupFileInfos = new List<BackupFileInfo>();
            if (Directory.Exists(backupFolder))
            {
                foreach (string filePath in Directory.GetFiles(backupFolder, "*.bak"))
                {
                    string name = Path.GetFileNameWithoutExtension(filePath);
                    int separator = name.LastIndexOf('_');
                    if (separator > 0 && DateTime.TryParseExact(name.Substring(separator + 1), timestampFormat,
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                    {
                        backupFileInfos.Add(new BackupFileInfo { FilePath = filePath, DbName = name.Substring(0, separator), Time = time, IsValid = true });
                    }
                }
            }

            if (backupFileInfos.Count == 0)
            {
                backupFileInfos.Add(new BackupFileInfo { IsValid = false });
            }
            return backupFileInfos.OrderByDescending(x => x.Time).ToList();
        }

        /// <summary>
        /// Deletes, for each database, its backup files beyond the number to keep, oldest first.
        /// </summary>
        public static void CleanUp()
        {
            foreach (var dbFiles in GetBackupFileInfos().Where(x => x.IsValid).GroupBy(x => x.DbName))
            {
                foreach (BackupFileInfo oldFile in dbFiles.Skip(numBackupFilesToKeep))
                {
                    File.Delete(oldFile.FilePath);
                }
            }
            CleanUpEvent?.Invoke();
        }

        public static string GetBackupFolder()
        {
            return backupFolder;
        }

        public static void SetBackupFolder(string folder)
        {
            backupFolder = folder;
        }

        public static int GetNumBackupFilesToKeep()
        {
            return numBackupFilesToKeep;
        }

        public static void SetNumBackupFilesToKeep(int number)
        {
            numBackupFilesToKeep = number;
        }

        /// <summary>
        /// App.config's folder; a relative one is taken from the program's own folder.
        /// </summary>
        public static string GetDefaultBackupFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["defaultBackupFolder"]);
        }

        public static int GetDefaultNumBackupFilesToKeep()
        {
            return int.Parse(ConfigurationManager.AppSettings["defaultNumBackupFilesToKeep"], CultureInfo.InvariantCulture);
        }
    }
}
