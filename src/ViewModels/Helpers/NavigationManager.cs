/*
 * Switches between the job selection page and the job execution page. Each page holds Next as its
 * callback, and Next hands the current job to the other page, notifies the owner and activates the
 * new page.
 */
using System;

namespace VelsaRen.BackupUtility.ViewModels.Helpers
{
    public class NavigationManager
    {
        #region Public members

        public PageVm CurrentPage { get; private set; }

        #endregion

        #region Private members

        private PageVm jobSelectionVm;
        private PageVm jobExecutionVm;
        private bool isInitialised;
        private readonly Action changePageAction;

        #endregion

        #region Constructor

        public NavigationManager(Action changePage)
        {
            this.changePageAction = changePage;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// This must run before Next, because Next uses both pages; it starts on the selection page
        /// and activates it.
        /// </summary>
        internal void Initialise()
        {
            this.jobSelectionVm = new JobSelectionVm(this.Next);
            this.jobExecutionVm = new JobExecutionVm(this.Next);

            this.CurrentPage = jobSelectionVm;

            this.CurrentPage.Activate();

            this.isInitialised = true;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Any page other than JobSelectionVm sends the user back to selection, so the two pages
        /// alternate and the job is carried across.
        /// </summary>
        public void Next(PageVm pageVm)
        {
            if (pageVm is JobSelectionVm)
            {
                jobExecutionVm.Job = pageVm.Job;
                this.CurrentPage = jobExecutionVm;
            }
            else
            {
                jobSelectionVm.Job = pageVm.Job;
                this.CurrentPage = jobSelectionVm;
            }

            // The owner is told about the page change before Activate runs on the new page.
            changePageAction();

            this.CurrentPage.Activate();
        }

        #endregion
        
    }
}
