/*
 * Multi-binding converter that picks a button style by job mode: values[0] holds the mode, and
 * values[1] and values[2] hold the backup and restore styles. The mode is parsed from its string
 * form. Any other mode, or a value that does not parse, leaves the target unchanged by returning
 * Binding.DoNothing. Only one-way binding is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using VelsaRen.BackupUtility.Utilities.Enums;

namespace VelsaRen.BackupUtility.Views.ValueConverters
{
    [SuppressMessage("ReSharper", "BitwiseOperatorOnEnumWithoutFlags")]
    public class BackupRestoreStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than three bound values leaves the target style unchanged.
            if (values.Length < 3)
            {
                return Binding.DoNothing;
            }

            // Parsing the string form accepts either a JobMode value or its name, e.g. "Restore";
            // ServerStatusMonitor parses but matches neither branch.
            if (Enum.TryParse(values[0].ToString(), out JobMode jobMode))
            {
                Style backupButtonStyleTemplate = (Style)values[1];
                Style restoreButtonStyleTemplate = (Style)values[2];

                if (jobMode == JobMode.Backup)
                {
                    // If we are doing backup style, return it
                    return backupButtonStyleTemplate;
                }
                else if (jobMode == JobMode.Restore)
                {
                    // If we are doing restore style, return it
                    return restoreButtonStyleTemplate;
                }
            }
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(); // Does not support two-way
        }
    }
}
