/*
 * Backs the top section: the database chooser, the backup file chooser, the connection flags and
 * the database version text. The selected database lives in ConnectionStringManager.Instance.
 * Changing it re-reads the version, resets the server status monitor, re-selects the backup file
 * that matches the new database and notifies every dependent property. A ServerStatusMonitor
 * pushes statuses into three connection flags, and changes to ConnectionOk are forwarded through
 * ConnectionOkChanged.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using VelsaRen.BackupUtility.Models;
using VelsaRen.BackupUtility.Utilities.Enums;
using VelsaRen.BackupUtility.Utilities.Helpers;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.ViewModels.Helpers;

namespace VelsaRen.BackupUtility.ViewModels.SubViewModels
{
    public class LogoTopSectionSubVm : ObservableObject
    {
        #region Private fields
        private readonly ServerStatusMonitor serverStatusMonitor;
        private bool canChangeSelectedDb;
        private BackupFileInfo selectedBackupFileInfo;
        /// <summary>
        /// Shows "unknown" until a version is read, and again whenever the read fails or returns
        /// blank text.
        /// </summary>
        private string selectedDbVersion = "unknown";

        private bool connectionOk;
        private bool connectionFailed;
        private bool connectionTesting;
        #endregion Private fields


        #region Public properties
        public event ConnectionOkEventHandler ConnectionOkChanged;

        /// <summary>
        /// The auto-property initializer runs once, so this list is captured at construction and
        /// not re-read.
        /// </summary>
        public List<string> AvailableDbs { get; } = ConnectionStringManager.Instance.AvailableConnections;

        public string SelectedDb
        {
            get
            {
                return ConnectionStringManager.Instance.CurrentDb;
            }
            set
            {
                if (ConnectionStringManager.Instance.CurrentDb == value) { return; }
                ConnectionStringManager.Instance.CurrentDb = value;
                // The version is read before the notifications so that SelectedDbVersion is
                // announced with its new value.
                selectedDbVersion = getSelectedDbVersion();

                onPropertyChangedAll();
            }
        }
        public bool CanChangeSelectedDb
        {
            get { return canChangeSelectedDb; }
            set
            {
                if (canChangeSelectedDb == value) { return; }
                canChangeSelectedDb = value;
                OnPropertyChanged("CanChangeSelectedDb");
            }
        }
        public BackupFileInfo SelectedBackupFileInfo
        {
            get { return selectedBackupFileInfo; }
            set
            {
                // A null from the binding is ignored, so the selection is never cleared this way;
                // the constructor guarantees a non-null current value for Equals.
                if (value == null) { return; }
                if (selectedBackupFileInfo.Equals(value)) { return; }
                selectedBackupFileInfo = value;
                OnPropertyChanged("SelectedBackupFileInfo");
            }
        }
        /// <summary>
        /// Each read calls GetBackupFileInfos again, so the list is rebuilt every time it is
        /// accessed.
        /// </summary>
        public List<BackupFileInfo> BackupFileInfos => BackupFileManager.GetBackupFileInfos();
        
        public bool ConnectionOk
        {
            get { return connectionOk; }
            set
            {
                if (connectionOk == value) { return; }
                connectionOk = value;
                OnPropertyChanged("ConnectionOk");
                // Fires only after a real change, once the property notification has been raised.
                ConnectionOkChanged?.Invoke();
            }
        }
        public bool ConnectionFailed
        {
            get { return connectionFailed; }
            set
            {
                if (connectionFailed == value) { return; }
                connectionFailed = value;
                OnPropertyChanged("ConnectionFailed");
            }
        }
        public bool ConnectionTesting
        {
            get { return connectionTesting; }
            set
            {
                if (connectionTesting == value) { return; }
                connectionTesting = value;
                OnPropertyChanged("ConnectionTesting");
            }
        }

        public string SelectedDbVersion
        {
            get => selectedDbVersion;
        }

        #endregion public members


        #region Constructor
        public LogoTopSectionSubVm()
        {
            serverStatusMonitor = new ServerStatusMonitor(updateServerState);
            ConnectionTesting = true;
            // Takes the first backup file; an empty list makes the indexer throw, so at least one
            // entry is required.
            selectedBackupFileInfo = BackupFileInfos[0];
            // Any backup file cleanup re-selects the file for the current database.
            BackupFileManager.CleanUpEvent += resetSelectedBackupFile;
        }

        public void Activate()
        {
            // Undoes the lock set by the execution page.
            CanChangeSelectedDb = true;
            resetSelectedBackupFile();
            selectedDbVersion = getSelectedDbVersion();
            OnPropertyChanged("SelectedDbVersion");
        }

        #endregion constructor

        #region Private methods
        /// <summary>
        /// Exactly one of the three flags is true for Active, ConnectionFailed or Syncing; any other
        /// status clears all three.
        /// </summary>
        private void updateServerState(ServerStatus serverStatus)
        {
            ConnectionFailed = serverStatus == ServerStatus.ConnectionFailed;
            ConnectionOk = serverStatus == ServerStatus.Active;
            ConnectionTesting = serverStatus == ServerStatus.Syncing;
        }
        /// <summary>
        /// Resetting the monitor restarts status checks for the new database; the listed names are
        /// then announced together.
        /// </summary>
        private void onPropertyChangedAll()
        {
            serverStatusMonitor.Reset();
            resetSelectedBackupFile();
            OnPropertyChanged("SelectedDb", "SelectedBackupFileInfo", "BackupFileInfos", "ConnectionOk",
                "ConnectionFailed", "ConnectionTesting", "SelectedDbVersion");
        }
        /// <summary>
        /// Picks the backup file whose DbName equals SelectedDb, or the first entry if none
        /// matches. For example, with files for "Db1" and "Db2", selecting "Db2" finds index 1,
        /// while selecting "Db3" finds -1 and takes entry 0. The field is written directly,
        /// bypassing the setter's checks, so both notifications are raised here.
        /// </summary>
        private void resetSelectedBackupFile()
        {
            int index = BackupFileInfos.FindIndex(x => x.DbName == SelectedDb);
            selectedBackupFileInfo = index == -1 ? BackupFileInfos[0] : BackupFileInfos[index];
            OnPropertyChanged("SelectedBackupFileInfo");
            OnPropertyChanged("BackupFileInfos");
        }

        /// <summary>
        /// Reads the version through a DatabaseWrapper built with null; a SqlException or blank
        /// text gives "unknown".
        /// </summary>
        private string getSelectedDbVersion()
        {
            var dbWrapper = new DatabaseWrapper(null);
            string versionNumber;
            // An unreachable server has no version to show; the status monitor reports it.
            try { versionNumber = dbWrapper.GetDbVersionInfo(); }
            catch (SqlException) { return "unknown"; }
            if (!string.IsNullOrWhiteSpace(versionNumber.Trim()))
            {
                return versionNumber;
            }
            return "unknown";
        }

        #endregion Private methods


        #region events
        /// <summary>
        /// Takes no arguments, so handlers read ConnectionOk themselves.
        /// </summary>
        public delegate void ConnectionOkEventHandler();
        #endregion events
    }
}
