using System;

namespace VelsaRen.BackupUtility.Utilities.Helpers
{
    /// <summary>
    /// One backup file: its path, the database it belongs to and when it was made. Two entries are
    /// equal when they name the same file.
    /// </summary>
    public class BackupFileInfo
    {
        public string FilePath { get; set; } = "";

        public string DbName { get; set; } = "";

        public DateTime Time { get; set; }

        public bool IsValid { get; set; }

        public override bool Equals(object obj)
        {
            return obj is BackupFileInfo other && FilePath == other.FilePath;
        }

        public override int GetHashCode()
        {
            return FilePath?.GetHashCode() ?? 0;
        }
    }
}
