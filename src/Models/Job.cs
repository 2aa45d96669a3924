/*
 * Wraps DatabaseWrapper operations as jobs with status reporting. Each job's constructor creates
 * the wrapper with onExecuteDone as its callback. Initialise stores the caller's status and
 * completion callbacks, and Execute starts the operation. When the wrapper finishes, onExecuteDone
 * turns its Ok and Message into Info and a final Status, then calls the caller's doneAction.
 * Backup and restore jobs end in Success or Failure, while ServerStatusMonitorJob ends in
 * ConnectionSuccess or ConnectionFailure.
 */
using System;
using System.Text;
using VelsaRen.BackupUtility.Utilities.Enums;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.Utilities.Helpers;

namespace VelsaRen.BackupUtility.Models
{
    public abstract class Job : IJob
    {
        #region Instance level variables and props

        private JobStatus jobStatus;

        /// <summary>
        /// One wrapper per job: its Ok and Message carry over between Execute calls on the same
        /// job.
        /// </summary>
        protected readonly DatabaseWrapper database;

        protected Action<JobStatus> updateJobStatusAction;
        protected Action doneAction;
        protected Action<bool> onShowMollyGuard;

        #endregion

        #region IJob Props

        public JobMode Mode { get; }

        public JobStatus Status
        {
            get
            {
                return jobStatus;
            }
            set
            {
                jobStatus = value;
                // Runs on whichever thread sets Status; for backup and restore completion that is
                // a thread-pool thread.
                updateJobStatusAction?.Invoke(value);
            }
        }

        public string Info { get; set; }

        #endregion

        #region Constructor/Destructor

        protected Job(JobMode mode)
        {
            Mode = mode;
            // The method group binds to the abstract method, so the wrapper's callback reaches the
            // subclass override.
            database = new DatabaseWrapper(onExecuteDone);
            Info = @"";
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Call before Execute; otherwise status changes and completion still happen but no
        /// callback is notified.
        /// </summary>
        public void Initialise(Action<JobStatus> updateJobStatusAction, Action doneAction)
        {
            // Only both null is rejected; either callback may be null alone.
            if (updateJobStatusAction == null && doneAction == null)
            {
                // Do not allow DBC to be broken.
                throw new ArgumentException("One of the arguments " +
                    nameof(updateJobStatusAction) + " or " +
                    nameof(doneAction) + " must not be null");
            }
            this.updateJobStatusAction = updateJobStatusAction;
            this.doneAction = doneAction;
        }

        public abstract void Execute();

        #endregion

        #region Private methods

        protected abstract void onExecuteDone();

        // MollyGuard actions.
        public virtual void CancelMollyGuard()
        {

        }

        #endregion
    }

    public abstract class DatabaseJob : Job
    {
        protected DatabaseJob(JobMode mode) : base(mode)
        {
        }

        /// <summary>
        /// Backup cleans up through BackupFileManager first. Info is then built from the mode name,
        /// e.g. Mode Restore with Ok false gives "Restore has FAILED!", a blank line and the
        /// wrapper's message. Status is set before doneAction, so listeners see the final state
        /// first.
        /// </summary>
        protected override void onExecuteDone()
        {
            if (Mode == JobMode.Backup)
            {
                BackupFileManager.CleanUp();
            }

            Info = database.Ok ? $@"{Mode} was SUCCESSFUL!" : $@"{Mode} has FAILED!";

            if (!string.IsNullOrWhiteSpace(database.Message))
            {
                Info += Environment.NewLine + Environment.NewLine + database.Message;
            }

            Status = database.Ok ? JobStatus.Success : JobStatus.Failure;

            doneAction?.Invoke();
        }

        /// <summary>
        /// Reached only for exceptions thrown synchronously by OnBackup or OnRestore before their
        /// first await; later failures come back through onExecuteDone.
        /// </summary>
        protected void processExecuteException(Exception e)
        {
            Info = $@"{Mode} has FAILED!";
            Info += Environment.NewLine + Environment.NewLine + "An exception occured - " + getExceptionMsg(e);
            Status = JobStatus.Failure;

            doneAction?.Invoke();
        }

        private static string getExceptionMsg(Exception e)
        {
            if (e == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(e.Message);

            if (e.InnerException != null)
            {
                sb.AppendLine();
                sb.AppendLine(getExceptionMsg(e.InnerException));
            }
            return sb.ToString();
        }
    }

    public class BackupJob : DatabaseJob
    {
        public BackupJob() : base(JobMode.Backup)
        {
            if (Mode != JobMode.Backup)
            {
                throw new ArgumentException();
            }
        }

        public override void Execute()
        {
            // InProgress is reported before the backup starts; the final Status arrives later from
            // onExecuteDone on a pool thread.
            Status = JobStatus.InProgress;
            try
            {
                database.OnBackup();
            }
            catch (Exception e)
            {
                processExecuteException(e);
            }
        }
    }

    public class RestoreJob : DatabaseJob
    {
        private BackupFileInfo backupFileInfo;

        public RestoreJob(BackupFileInfo backupFileInfo) : base(JobMode.Restore)
        {
            if (Mode != JobMode.Restore)
            {
                throw new ArgumentException();
            }

            // The file is only checked for validity when OnRestore runs.
            this.backupFileInfo = backupFileInfo;
        }

        public override void Execute()
        {
            try
            {
                Status = JobStatus.InProgress;
                database.OnRestore(backupFileInfo);
            }
            catch (Exception e)
            {
                processExecuteException(e);
            }
        }
    }

    public class ServerStatusMonitorJob : Job
    {
        public ServerStatusMonitorJob() : base(JobMode.ServerStatusMonitor)
        {
            if (Mode != JobMode.ServerStatusMonitor)
            {
                throw new ArgumentException();
            }
        }
        public override void Execute()
        {
            // Status never passes through InProgress here; onExecuteDone has already set the
            // result by the time this returns.
            database.ConnectToServer();
        }

        protected override void onExecuteDone()
        {
            Status = database.Ok ? JobStatus.ConnectionSuccess : JobStatus.ConnectionFailure;
            doneAction?.Invoke();
        }
    }
}
