/*
 * Three server states as an enum: Active, Syncing and ConnectionFailed.
 */
namespace VelsaRen.BackupUtility.Utilities.Enums
{
    public enum ServerStatus
    {
        Active,
        Syncing,
        ConnectionFailed
    }
}
