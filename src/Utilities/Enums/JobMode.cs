/*
 * Declares the three job modes, Backup, Restore and ServerStatusMonitor, as an enum.
 */
namespace VelsaRen.BackupUtility.Utilities.Enums
{
    public enum JobMode
    {
        Backup,
        Restore,
        ServerStatusMonitor
    }
}
