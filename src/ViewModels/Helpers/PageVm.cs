/*
 * Base view model for pages, holding the current job, the navigation callback and settings and
 * restore flags. Subclasses implement Activate and may override the virtual flags.
 */
using System;
using System.Windows.Input;
using VelsaRen.BackupUtility.Models;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.ViewModels.SubViewModels;

namespace VelsaRen.BackupUtility.ViewModels.Helpers
{
    public abstract class PageVm : ObservableObject
    {
        #region Protected members

        /// <summary>
        /// The callback a page invokes with itself to move to the next page.
        /// </summary>
        protected readonly Action<PageVm> next;
        #endregion

        #region Public properties

        public abstract void Activate();

        public IJob Job { get; set; }

        public ConnectionStringManager ConnectionStringManager => ConnectionStringManager.Instance;

        /// <summary>
        /// Created once in the static constructor and shared by every page, so connection state is
        /// the same on each.
        /// </summary>
        public static LogoTopSectionSubVm TopSectionSubVm { get; }

        public virtual bool CanChangeUserSettings => false;
        public bool BackupFileAvailable => !string.IsNullOrWhiteSpace(BackupFileManager.LatestBackupFileName);
        /// <summary>
        /// A restore needs a working connection and a latest backup file name that is not blank.
        /// </summary>
        public bool CanRestore => TopSectionSubVm.ConnectionOk && this.BackupFileAvailable;

        public virtual bool AllowBackupFileSelection => false;

        public virtual bool ShowMollyGuard
        {
            get => false;
            // The base setter discards values; overriding pages decide whether the guard is shown.
            protected set { }
        }

        #endregion

        #region Commands

        public ICommand ChangeUserSettingsCommand { get; set; }

        #endregion

        static PageVm()
        {
            TopSectionSubVm = new LogoTopSectionSubVm();
        }
        protected PageVm(Action<PageVm> next)
        {
            this.next = next;
        }

    }
}
