/*
 * Backs the user settings popup, holding editable copies of the backup folder and the number of
 * backup files to keep. Values load from BackupFileManager at construction and on Cancel. OK
 * writes them back, runs the supplied callback, hides the popup and saves. Reset to defaults and
 * Browse only change the editable copies.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.ViewModels.Helpers;

namespace VelsaRen.BackupUtility.ViewModels.SubViewModels
{
    public class UserSettingsEditorSubVm : ObservableObject
    {
        #region Public properties

        public string BackupFileLocation
        {
            get => backupFileLocation;
            set
            {
                if (backupFileLocation == value)
                {
                    return;
                }

                backupFileLocation = value;
                OnPropertyChanged(new[] {nameof(this.BackupFileLocation)});
            }
        }

        /// <summary>
        /// Kept as text so the bound field accepts any input; it is converted to a number only in
        /// onOk.
        /// </summary>
        public string NumBackupFilesToKeep
        {
            get => numBackupFilesToKeep;
            set
            {
                if (numBackupFilesToKeep == value)
                {
                    return;
                }

                numBackupFilesToKeep = value;
                OnPropertyChanged(new[] {nameof(this.NumBackupFilesToKeep)});
            }
        }

        public bool ShowPopup
        {
            get => showPopup;
            set
            {
                if (showPopup == value)
                {
                    return;
                }
                showPopup = value;
                OnPropertyChanged(new[] {nameof(this.ShowPopup)});
            }
        }

        #endregion

        #region Commands

        public ICommand ResetToDefaultsCommand { get; set; }
        public ICommand BrowseBackupFileLocationCommand { get; set; }
        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        #endregion

        #region Private fields

        private readonly Action updateUserSettingsAction;
        private string backupFileLocation;
        private string numBackupFilesToKeep;
        /// <summary>
        /// One dialog instance is kept and reused for every Browse.
        /// </summary>
        private readonly FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
        private bool showPopup;

        #endregion

        #region Constructor

        public UserSettingsEditorSubVm(Action updateUserSettings)
        {
            // Loads the stored settings through the properties, which raise change notifications.
            this.reset();
            this.updateUserSettingsAction = updateUserSettings;

            folderBrowserDialog.Description = "Select backup file location";

            this.ResetToDefaultsCommand = new RelayCommand(x => this.onResetToDefaults());
            this.BrowseBackupFileLocationCommand = new RelayCommand(x => this.onBrowseBackupFileLocation());
            this.OkCommand = new RelayCommand(x => this.onOk());
            this.CancelCommand = new RelayCommand(x => this.onCancel());
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Defaults only fill the editable fields; nothing is stored until OK.
        /// </summary>
        private void onResetToDefaults()
        {
            this.BackupFileLocation = BackupFileManager.GetDefaultBackupFolder();
            this.NumBackupFilesToKeep = BackupFileManager.GetDefaultNumBackupFilesToKeep().ToString();
        }

        private void reset()
        {
            this.BackupFileLocation = BackupFileManager.GetBackupFolder();
            this.NumBackupFilesToKeep = BackupFileManager.GetNumBackupFilesToKeep().ToString();
        }

        private void onBrowseBackupFileLocation()
        {
            // The dialog opens at the current folder, and a cancelled dialog leaves the field
            // unchanged.
            this.folderBrowserDialog.SelectedPath = this.BackupFileLocation;

            if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.BackupFileLocation = this.folderBrowserDialog.SelectedPath;
            }
        }
        

        /// <summary>
        /// The folder is saved before the number is parsed, so it is stored even when the number is
        /// invalid.
        /// </summary>
        private void onOk()
        {
            BackupFileManager.SetBackupFolder(this.BackupFileLocation);

            try
            {
                // Convert.ToInt32 returns 0 for null. It throws for text such as "" or "abc" and
                // for values outside the int range, such as "99999999999".
                var newNumber = Convert.ToInt32(this.NumBackupFilesToKeep);
                // Values below 1 are raised to 1, e.g. "0" or "-3" stores 1; "5" stores 5.
                BackupFileManager.SetNumBackupFilesToKeep(newNumber < 1 ? 1 : newNumber);
            }
            catch
            {
                // ignored
            }

            // The callback is optional, so a null action skips the update notification.
            if (this.updateUserSettingsAction != null)
            {
                this.updateUserSettingsAction();
            }

            // The popup is hidden before the settings are saved.
            this.ShowPopup = false;

            ScriptManager.Save();
        }

        private void onCancel()
        {
            this.ShowPopup = false;

            // Unsaved edits are discarded by reloading the stored settings, so the next opening
            // shows the saved values.
            this.reset();
        }

        #endregion
    }
}
