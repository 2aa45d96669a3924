using System;
using System.IO;

namespace VelsaRen.BackupUtility.Utilities.Managers
{
    /// <summary>
    /// Keeps the user's backup settings in a small per-user file that BackupFileManager reads at
    /// start.
    /// </summary>
    public static class ScriptManager
    {
        internal static readonly string SettingsFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelsaRen", "BackupUtility", "settings.txt");

        /// <summary>
        /// Writes the stored backup folder and number of files to keep.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            File.WriteAllLines(SettingsFilePath, new[]
            {
                BackupFileManager.GetBackupFolder(),
                BackupFileManager.GetNumBackupFilesToKeep().ToString()
            });
        }
    }
}
