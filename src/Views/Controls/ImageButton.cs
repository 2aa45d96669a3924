/*
 * Button that adds five bindable image properties: images for the default, hover, pressed and
 * frozen states, plus a Viewbox icon. Each is registered as a WPF dependency property with a null
 * default, so styles, templates and bindings can supply it. The class itself holds no logic that
 * chooses among the images.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelsaRen.BackupUtility.Views.Controls
{
    public class ImageButton : Button
    {
        #region Public properties
        /// <summary>
        /// The registered name must match the CLR wrapper's name for XAML to resolve the property.
        /// </summary>
        public static readonly DependencyProperty DefaultImageProperty = DependencyProperty.Register(
            "DefaultImage", 
            typeof(ImageSource),
            typeof(ImageButton),
            new UIPropertyMetadata(null));
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register(
            "HoverImage", 
            typeof(ImageSource),
            typeof(ImageButton),
            new UIPropertyMetadata(null));
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register(
            "PressedImage",
            typeof(ImageSource),
            typeof(ImageButton),
            new UIPropertyMetadata(null));
        public static readonly DependencyProperty FrozenImageProperty = DependencyProperty.Register(
            "FrozenImage",
            typeof(ImageSource),
            typeof(ImageButton),
            new UIPropertyMetadata(null));
        /// <summary>
        /// Unlike the others, IconImage holds a Viewbox element, and a WPF element can have only
        /// one visual parent at a time.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty = DependencyProperty.Register(
            "IconImage",
            typeof(Viewbox),
            typeof(ImageButton),
            new UIPropertyMetadata(null));

        public ImageSource DefaultImage
        {
            // Wrappers should only call GetValue and SetValue, because XAML and bindings set the
            // value through the dependency property and bypass the wrapper.
            get { return (ImageSource)GetValue(DefaultImageProperty); }
            set { SetValue(DefaultImageProperty, value); }
        }
        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }
        public ImageSource PressedImage
        {
            get { return (ImageSource)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }
        public ImageSource FrozenImage
        {
            get { return (ImageSource)GetValue(FrozenImageProperty); }
            set { SetValue(FrozenImageProperty, value); }
        }
        public Viewbox IconImage
        {
            get { return (Viewbox)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }
        }
        #endregion
    }
}
