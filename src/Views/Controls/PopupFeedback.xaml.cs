/*
 * Code-behind for the feedback popup; it only loads its XAML.
 */
namespace VelsaRen.BackupUtility.Views.Controls
{
    public partial class PopupFeedback
    {
        public PopupFeedback()
        {
            InitializeComponent();
        }
    }
}
