using System.Windows.Controls;

namespace VelsaRen.BackupUtility.Views.Controls
{
    /// <summary>
    /// Interaction logic for LogoTopSection.xaml
    /// </summary>
    public partial class LogoTopSection : UserControl
    {
        public LogoTopSection()
        {
            // Builds the three connection-state images declared in the XAML.
            InitializeComponent();
        }
    }
}
