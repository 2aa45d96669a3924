/*
 * Button subclass adding five styleable dependency properties, all null by default: icon brushes
 * for the normal, hover and pressed states, and brushes for the hover and pressed colours. The
 * class itself never reads them. A style or control template can bind to them to swap the icon and
 * colour as the button's state changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace VelsaRen.BackupUtility.Views.Controls
{
    public class IconButton : Button
    {
        /// <summary>
        /// Registered with IconButton as owner, so only IconButton and its subclasses expose these
        /// properties to styles, triggers and bindings.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register(nameof(IconImage), typeof(VisualBrush), typeof(IconButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty HoverIconImageProperty =
            DependencyProperty.Register(nameof(HoverIconImage), typeof(VisualBrush), typeof(IconButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty PressedIconImageProperty =
            DependencyProperty.Register(nameof(PressedIconImage), typeof(VisualBrush), typeof(IconButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty HoverColorProperty =
            DependencyProperty.Register(nameof(HoverColor), typeof(Brush), typeof(IconButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty PressedColorProperty =
            DependencyProperty.Register(nameof(PressedColor), typeof(Brush), typeof(IconButton), new UIPropertyMetadata(null));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; XAML and bindings set the dependency
        /// property directly, so logic placed here would be bypassed.
        /// </summary>
        public VisualBrush IconImage
        {
            get => (VisualBrush)GetValue(IconImageProperty);
            set => SetValue(IconImageProperty, value);
        }

        public VisualBrush HoverIconImage
        {
            get => (VisualBrush)GetValue(HoverIconImageProperty);
            set => SetValue(HoverIconImageProperty, value);
        }

        public VisualBrush PressedIconImage
        {
            get => (VisualBrush)GetValue(PressedIconImageProperty);
            set => SetValue(PressedIconImageProperty, value);
        }

        public Brush HoverColor
        {
            get => (Brush)GetValue(HoverColorProperty);
            set => SetValue(HoverColorProperty, value);
        }

        public Brush PressedColor
        {
            get => (Brush)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }
    }
}
