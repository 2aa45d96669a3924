/*
 * Start page where the user picks a backup or a restore, or opens the user settings editor. Each
 * choice stores a new job in Job and hands this page to the next callback. The restore job
 * captures the backup file selected in the top section at that moment. CanRestore and
 * BackupFileAvailable are re-announced when settings change or the connection flag flips.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VelsaRen.BackupUtility.Models;
using VelsaRen.BackupUtility.Utilities.Helpers;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.ViewModels.Helpers;
using VelsaRen.BackupUtility.ViewModels.SubViewModels;

namespace VelsaRen.BackupUtility.ViewModels
{
    // ReSharper disable once ClassNeverInstantiated.Global
    #pragma warning disable 169, 649
    class JobSelectionVm : PageVm
    {
        #region Public properties
        public UserSettingsEditorSubVm UserSettingsEditorSubVm { get; }
        public override bool CanChangeUserSettings { get { return true; } }
        public ICommand BackupCommand { get; set; }
        public ICommand RestoreCommand { get; set; }
        #endregion Public properties


        #region Public Constructor
        public JobSelectionVm(Action<PageVm> next) : base(next)
        {
            // updateUserSettings is handed to the settings editor as its callback.
            UserSettingsEditorSubVm = new UserSettingsEditorSubVm(updateUserSettings);
            BackupCommand = new RelayCommand(p => onBackup());
            RestoreCommand = new RelayCommand(p => onRestore());
            ChangeUserSettingsCommand = new RelayCommand(p => onChangeUserSettings());
            // Links restore availability to the connection state reported by the top section.
            TopSectionSubVm.ConnectionOkChanged += connectionOkChanged;
        }
        #endregion Public Constructor


        #region Public Methods
        /// <summary>
        /// The top section's Activate re-enables the database chooser, re-selects the backup file
        /// and refreshes the version text.
        /// </summary>
        public override void Activate()
        {
            TopSectionSubVm.Activate();
        }
        #endregion Public Methods


        #region Private Methods
        private void onBackup()
        {
            Job = new BackupJob();
            next(this);
        }
        private void onRestore()
        {
            // The restore starts from the backup file selected now; the execution page may change it
            // before the restore runs.
            Job = new RestoreJob(TopSectionSubVm.SelectedBackupFileInfo);
            next(this);
        }
        private void onChangeUserSettings()
        {
            UserSettingsEditorSubVm.ShowPopup = true;
        }

        /// <summary>
        /// Cleans up backup files, then raises CanRestore and BackupFileAvailable by name; neither
        /// is declared in this class.
        /// </summary>
        private void updateUserSettings()
        {
            BackupFileManager.CleanUp();
            OnPropertyChanged("CanRestore");
            OnPropertyChanged("BackupFileAvailable");
        }

        /// <summary>
        /// Handler for ConnectionOkChanged, which fires only when ConnectionOk actually changes
        /// value.
        /// </summary>
        private void connectionOkChanged()
        {
            OnPropertyChanged("CanRestore");
            OnPropertyChanged("BackupFileAvailable");
        }
        #endregion Private Methods
    }
    #pragma warning restore 169, 649
}
