/*
 * Code-behind for the restore confirmation popup. Each text change copies the text box contents
 * into the MollyGuard of a JobExecutionVm data context, and the handler does nothing when either
 * the context or the sender is of another type.
 */
using System.Windows.Controls;
using VelsaRen.BackupUtility.ViewModels;
using TextBox = System.Windows.Controls.TextBox;

namespace VelsaRen.BackupUtility.Views.Controls
{
    public partial class PopupConfirmRestore 
    {
        public PopupConfirmRestore()
        {
            this.InitializeComponent();
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            JobExecutionVm vm = DataContext as JobExecutionVm;
            if (vm == null) { return; }

            TextBox textBox = sender as TextBox;
            if (textBox == null) { return; }

            vm.MollyGuard.UserAnswer = textBox.Text;
        }
    }
}
