using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelsaRen.BackupUtility.Views.Controls
{
    /// <summary>
    /// Interaction logic for UserSettingsEditor.xaml
    /// </summary>
    public partial class UserSettingsEditor : UserControl
    {
        public UserSettingsEditor()
        {
            InitializeComponent();
        }

        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // check for invalid input characters
            if (Regex.IsMatch(e.Text, "[^0-9]+"))
            {
                // Any non-digit character, including a minus sign or decimal point, is blocked
                // here.
                e.Handled = true;
            }
            else
            {
                // check for super large integers
                // The typed text replaces the selection at the caret.
                var newText = sender is TextBox box ? box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text) : e.Text;
                try
                {
                    var intValue = Convert.ToInt32(newText);
                    // Setting Handled blocks the keystroke, so text "999" plus "9" (9999) is
                    // accepted, while "9999" plus "0" is rejected.
                    e.Handled = intValue > 9999;
                }
                catch (Exception)
                {
                    // Digit strings too long for Int32 make the conversion throw, so they are
                    // rejected rather than allowed through.
                    e.Handled = true;
                }
            }
        }
    }
}
