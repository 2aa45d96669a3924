/*
 * Holds the page shown by the application window and keeps it in step with a NavigationManager.
 * The constructor gives the manager a callback, initialises it and copies its current page. After
 * that, each callback copies the page again. The CurrentPageViewModel setter raises a change
 * notification only when a different page object arrives.
 */
using VelsaRen.BackupUtility.ViewModels.Helpers;

namespace VelsaRen.BackupUtility.ViewModels
{
    public class ApplicationVm : ObservableObject
    {
        #region private fields
        private PageVm currentPageViewModel;
        private readonly NavigationManager navigationManager;
        #endregion 

        #region Public properties
        public PageVm CurrentPageViewModel
        {
            get { return currentPageViewModel; }
            set
            {
                if (currentPageViewModel == value) { return; }
                currentPageViewModel = value;
                OnPropertyChanged("CurrentPageViewModel");
            }
        }
        public string WindowTitle
        {
            get { return "VelsaRen Backup Utility"; }
        }
        #endregion Public properties


        #region Constructor
        public ApplicationVm()
        {
            // The callback is passed before Initialise, so any page change made during
            // initialisation already reaches changeViewModel.
            navigationManager = new NavigationManager(changeViewModel);
            navigationManager.Initialise();
            CurrentPageViewModel = navigationManager.CurrentPage;
        }
        #endregion Constructor


        #region Private methods
        /// <summary>
        /// This is the callback given to the navigation manager. It takes no argument, so it
        /// re-reads the manager's CurrentPage.
        /// </summary>
        private void changeViewModel()
        {
            CurrentPageViewModel = navigationManager.CurrentPage;
        }
        #endregion Private methods
    }
}
