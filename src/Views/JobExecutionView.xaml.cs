/*
 * InitializeComponent loads the page's XAML; the code-behind holds no logic.
 */
using System.Windows.Controls;

namespace VelsaRen.BackupUtility.Views
{
    public partial class JobExecutionView : UserControl
    {
        public JobExecutionView()
        {
            InitializeComponent();
        }
    }
}
