/*
 * Job states; a cancelled job ends as Cancelled, as the cancel test checks.
 */
namespace VelsaRen.BackupUtility.Utilities.Enums
{
    public enum JobStatus
    {
        InProgress,
        Success,
        Failure,
        Cancelled,
        ConnectionSuccess,
        ConnectionFailure
    }
}
