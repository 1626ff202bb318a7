/*
 * A button whose ImagePath dependency property fills its Content with a uniformly stretched Image,
 * tagged with the button so a later change can tell that image from content the caller set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brireria.UI.Common.Component.Buttons
{
    /// <summary>
    /// 图片按钮：没有其它内容时显示 ImagePath 的图片。
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        /// The default of null raises no change callback, so a button whose ImagePath is never set
        /// gets no Image.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register(nameof(ImagePath), typeof(ImageSource), typeof(ImageButton),
                new PropertyMetadata(null, OnImagePathChanged));

        public ImageSource? ImagePath
        {
            get => (ImageSource?)GetValue(ImagePathProperty);
            set => SetValue(ImagePathProperty, value);
        }

        private static void OnImagePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ImageButton)d;
            // Content set by the caller wins; only an empty button or our own image is replaced.
            if (button.Content is null or Image { Tag: ImageButton })
            {
                // Setting ImagePath to null clears the button's own image and leaves the button
                // empty.
                button.Content = e.NewValue is ImageSource source ? new Image { Source = source, Stretch = Stretch.Uniform, Tag = button } : null;
            }
        }
    }
}
