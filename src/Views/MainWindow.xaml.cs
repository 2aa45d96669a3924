/*
 * InitializeComponent loads the window's XAML; the code-behind holds no logic.
 */
using System.Windows;

namespace VelsaRen.BackupUtility.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
