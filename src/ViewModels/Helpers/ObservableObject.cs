using System.ComponentModel;

namespace VelsaRen.BackupUtility.ViewModels.Helpers
{
    /// <summary>
    /// Base for the view models: raises PropertyChanged for each name given.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
