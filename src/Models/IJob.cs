/*
 * Contract for a job that is initialised with status and completion callbacks, then executed,
 * exposing its mode, status and info.
 */
using System;
using VelsaRen.BackupUtility.Utilities.Enums;

namespace VelsaRen.BackupUtility.Models
{
    public interface IJob
    {
        JobMode Mode { get; }
        JobStatus Status { get; set; }
        string Info { get; set; }

        void Initialise(Action<JobStatus> updateJobStatusAction, Action doneAction);
        void Execute();
    }
}
