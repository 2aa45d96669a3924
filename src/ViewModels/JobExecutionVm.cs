/*
 * Runs the page that starts, confirms and reports a backup or restore held in Job. Activate locks
 * the database chooser and gives the job two callbacks: status updates toggle the progress popup,
 * and completion shows the feedback popup. A backup starts at once on OK. A restore first shows a
 * keyword confirmation and, once confirmed, is rebuilt from the currently selected backup file
 * before it runs. After completion the calling thread waits until the feedback popup is dismissed,
 * then passes this page to next; cancelling marks the job Cancelled and moves on straight away.
 */
using System;
using System.Threading;
using System.Windows.Input;
using VelsaRen.BackupUtility.Models;
using VelsaRen.BackupUtility.Utilities.Enums;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.ViewModels.Helpers;
using VelsaRen.BackupUtility.ViewModels.Helpers.MollyGuards;

namespace VelsaRen.BackupUtility.ViewModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    #pragma warning disable 169, 649
    class JobExecutionVm : PageVm
    {
        #region Private fields
        /// <summary>
        /// These flags back the three popups bound by the view; each setter notifies only on a real
        /// change.
        /// </summary>
        private bool showProgressPopup;
        private bool showMollyGuard;
        private bool showFeedback;
        #endregion Private fields


        #region Public properties
        /// <summary>
        /// Any mode other than Backup is labelled as a restore; the same test drives CancelText,
        /// ProgressPopupTitle and PleaseWaitMsg1.
        /// </summary>
        public string ActionDescription
        {
            get
            {
                if (Job.Mode != JobMode.Backup)
                {
                    return "Start restore";
                }
                return "Start backup";
            }
        }
        public override bool AllowBackupFileSelection
        {
            get { return Job.Mode == JobMode.Restore; }
        }
        public MollyGuard MollyGuard { get; }
        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand OkMollyGuardCommand { get; set; }
        public ICommand CancelMollyGuardCommand { get; set; }
        public ICommand OkFeedbackCommand { get; set; }
        public ICommand LaunchDbMigrationUtilityCommand { get; set; }
        public string CancelText
        {
            get
            {
                if (Job.Mode != JobMode.Backup)
                {
                    return "Cancel restore";
                }
                return "Cancel backup";
            }
        }
        public string ProgressPopupTitle
        {
            get
            {
                if (Job.Mode != JobMode.Backup)
                {
                    return "Restoring database from backup";
                }
                return "Backing up your database";
            }
        }
        public string PleaseWaitMsg1
        {
            get
            {
                if (Job.Mode != JobMode.Backup)
                {
                    return "Please wait while we restore your database.";
                }

                return "Please wait while we generate your database backup.";
            }
        }
        /// <summary>
        /// Inserts the lowercased mode name, so JobMode.Backup gives "the backup procedure" and
        /// JobMode.Restore "the restore procedure".
        /// </summary>
        public string PleaseWaitMsg2
        {
            get
            {
                return
                    "Depending on the database size, the "+ Job.Mode.ToString().ToLower() +" procedure " +
                    "\ncould take several minutes to finish.";
            }
        }
        public string FeedbackMsg
        {
            get { return Job.Info; }
        }
        /// <summary>
        /// The OK button appears after any backup and after a failed restore; a restore that did
        /// not fail shows the migration utility message instead.
        /// </summary>
        public bool ShowFeedbackOk
        {
            get { return Job.Mode == JobMode.Backup || JobFailed; }
        }

        public bool JobFailed
        {
            get { return Job.Status == JobStatus.Failure; }
        }

        public bool ShowDatabaseMigrationUtilityMsg
        {
            get
            {
                return Job.Mode == JobMode.Restore && !JobFailed;
            }
        }
        public string CurrentDbName
        {
            get { return ConnectionStringManager.CurrentDb; }
        }

        public bool LaunchDatabaseMigrationUtility { get; set; }
        public bool ShowProgressPopup
        {
            get { return showProgressPopup; }
            set
            {
                if (showProgressPopup == value) { return; }
                showProgressPopup = value;
                OnPropertyChanged("ShowProgressPopup");
            }
        }
        public override bool ShowMollyGuard
        {
            get { return showMollyGuard; }
            protected set
            {
                if (showMollyGuard == value) { return; }
                showMollyGuard = value;
                OnPropertyChanged("ShowMollyGuard");
            }
        }
        public bool ShowFeedback
        {
            get { return showFeedback; }
            // FeedbackMsg and the flags below are computed from Job and raise no notifications
            // themselves, so they are re-announced here each time the feedback popup opens or
            // closes.
            set
            {
                if (showFeedback == value) { return; }
                showFeedback = value;
                OnPropertyChanged("ShowFeedback");
                OnPropertyChanged("FeedbackMsg");
                OnPropertyChanged("ShowFeedbackOk");
                OnPropertyChanged("JobFailed");
                OnPropertyChanged("ShowDatabaseMigrationUtilityMsg");
                OnPropertyChanged("CurrentDbName");
            }
        }
        #endregion Public properties


        #region Constructor
        /// <summary>
        /// Every command ignores its parameter and calls the matching private handler.
        /// </summary>
        public JobExecutionVm(Action<PageVm> next) : base(next)
        {
            MollyGuard = new EnterKeywordMollyGuard();
            OkCommand = new RelayCommand(p => onOk());
            CancelCommand = new RelayCommand(p => onCancel());
            OkMollyGuardCommand = new RelayCommand(p => onOkMollyGuard());
            CancelMollyGuardCommand = new RelayCommand(p => onCancelMollyGuard());
            OkFeedbackCommand = new RelayCommand(p => onOkFeedbackCommand());
            LaunchDbMigrationUtilityCommand = new RelayCommand(p => onLaunchDbMigrationUtilityCommand());
        }
        #endregion Constructor


        #region Public methods
        public override void Activate()
        {
            Console.WriteLine("JobExecutionVm.Execute");
            // The database chooser stays locked while this page is active, until the top section's
            // Activate enables it again.
            TopSectionSubVm.CanChangeSelectedDb = false;
            // The job reports status through updateJobStatus, which drives the progress popup, and
            // completion through onDone.
            Job.Initialise(updateJobStatus, onDone);
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// A restore must pass the keyword guard first, and the guard is initialised each time
        /// before it is shown; a backup executes immediately.
        /// </summary>
        private void onOk()
        {
            if (Job.Mode == JobMode.Restore)
            {
                MollyGuard.Initialise();
                ShowMollyGuard = true;
                return;
            }

            Job.Execute();
        }
        /// <summary>
        /// Runs when the job reports completion. It opens the feedback popup, then sleeps in 10 ms
        /// steps on the calling thread until the OK or migration command clears ShowFeedback, so
        /// next is reached only after the user dismisses the feedback.
        /// </summary>
        private void onDone()
        {
            ShowFeedback = true;
            while(ShowFeedback){ Thread.Sleep(10);}
            next(this);
        }
        /// <summary>
        /// Marks the job Cancelled and leaves the page without showing feedback.
        /// </summary>
        private void onCancel()
        {
            Job.Status = JobStatus.Cancelled;
            next(this);            
        }
        private void onOkMollyGuard()
        {
            ShowMollyGuard = false;
            // This page lets the user choose another backup file, so the restore takes the one
            // chosen now.
            Job = new RestoreJob(TopSectionSubVm.SelectedBackupFileInfo);
            // The new job needs the same callbacks, or the progress popup and onDone would not
            // follow it.
            Job.Initialise(updateJobStatus, onDone);
            Job.Execute();
        }
        private void onCancelMollyGuard()
        {
            ShowMollyGuard = false;
        }
        private void onOkFeedbackCommand()
        {
            ShowFeedback = false;
        }
        /// <summary>
        /// Clearing ShowFeedback after launching the utility ends the wait in onDone.
        /// </summary>
        private void onLaunchDbMigrationUtilityCommand()
        {
            ProcessManager.LaunchDatabaseMigrationUtility();
            ShowFeedback = false;
        }
        /// <summary>
        /// The progress popup is visible only while the status is InProgress.
        /// </summary>
        private void updateJobStatus(JobStatus jobStatus)
        {
            ShowProgressPopup = jobStatus == JobStatus.InProgress;
        }
        #endregion Private methods
    }
    #pragma warning restore 169, 649
}
