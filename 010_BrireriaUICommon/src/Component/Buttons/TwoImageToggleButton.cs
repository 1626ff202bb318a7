/*
 * A toggle button that shows one image when unchecked and another when checked. Changes to either
 * image property and the Checked and Unchecked events all lead to UpdateImage. UpdateImage picks
 * the image for the current state and sets it on one private Image element. That element becomes
 * the button's content only while Content is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Brireria.UI.Common.Component.Buttons
{
    /// <summary>
    /// 双图切换按钮：未选中时显示 ImagePath，选中时显示 ToggleImagePath（未设则仍显示 ImagePath）。
    /// </summary>
    public class TwoImageToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register(nameof(ImagePath), typeof(ImageSource), typeof(TwoImageToggleButton),
                new PropertyMetadata(null, OnImageChanged));

        public static readonly DependencyProperty ToggleImagePathProperty =
            DependencyProperty.Register(nameof(ToggleImagePath), typeof(ImageSource), typeof(TwoImageToggleButton),
                new PropertyMetadata(null, OnImageChanged));

        /// <summary>
        /// The one Image reused for every state; only its Source changes, so switching state never
        /// rebuilds the content.
        /// </summary>
        private readonly Image _image = new() { Stretch = Stretch.Uniform };

        public TwoImageToggleButton()
        {
            Checked += (_, _) => UpdateImage();
            Unchecked += (_, _) => UpdateImage();
        }

        public ImageSource? ImagePath
        {
            get => (ImageSource?)GetValue(ImagePathProperty);
            set => SetValue(ImagePathProperty, value);
        }

        public ImageSource? ToggleImagePath
        {
            get => (ImageSource?)GetValue(ToggleImagePathProperty);
            set => SetValue(ToggleImagePathProperty, value);
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TwoImageToggleButton)d).UpdateImage();
        }

        /// <summary>
        /// Shows the image for the current state; content the caller set is left alone.
        /// </summary>
        protected void UpdateImage()
        {
            // Each state falls back to the other image: unchecked with only ToggleImagePath set
            // still shows it. IsChecked null (indeterminate) counts as unchecked.
            var source = IsChecked == true ? ToggleImagePath ?? ImagePath : ImagePath ?? ToggleImagePath;
            _image.Source = source;
            // Content is filled only when empty, so content the caller set stays. If the source
            // later becomes null, the Image stays in place with no picture.
            if (Content == null && source != null)
            {
                Content = _image;
            }
        }
    }
}
