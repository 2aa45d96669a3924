/*
 * Code-behind for the progress popup. It exposes a bindable Title dependency property for its
 * XAML, and because the property is registered without metadata, Title stays null until set.
 */
using System.Windows;

namespace VelsaRen.BackupUtility.Views.Controls
{
    public partial class PopupProgressBar 
    {
        #region Public properties
        public static DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(PopupProgressBar));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region Constructor
        public PopupProgressBar()
        {
            InitializeComponent();
        }
        #endregion
    }
}
