/*
 * Declares a button that derives from Button directly rather than from BaseButton, adding a normal
 * icon, a loading icon, a loading flag and an icon width and height as dependency properties for a
 * style or template to bind. There is no default style key override, so the theme lookup keeps the
 * key inherited from Button. Both icon properties are typed DrawingImage, not ImageSource, so only
 * drawing-based images can be stored in them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
///     決定ボタンを表すコントロールとして定義しています。
///     It is defined as a control to represent an apply button.
/// </summary>
namespace WPF.UI.Toolkit.Controls.Buttons
{
    /// <summary>
    ///     決定ボタンを表すクラス。
    /// </summary>
    public class ApplyButton : Button
    {
        /// <summary>
        ///     決定ボタンのアイコン。
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register(nameof(IconSource), typeof(DrawingImage), typeof(ApplyButton),
                new PropertyMetadata());

        /// <summary>
        ///     決定ボタンがロード中のアイコン。
        /// </summary>
        public static readonly DependencyProperty LoadingIconSourceProperty =
            DependencyProperty.Register(nameof(LoadingIconSource), typeof(DrawingImage), typeof(ApplyButton),
                new PropertyMetadata());

        /// <summary>
        ///     決定ボタンがロード中かどうかを表す値。
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(ApplyButton),
                new PropertyMetadata(false));

        /// <summary>
        ///     決定ボタンのアイコンの幅。
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register(nameof(ImageWidth), typeof(double), typeof(ApplyButton),
                new PropertyMetadata(16.0));

        /// <summary>
        ///     決定ボタンのアイコンの高さ。
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(ApplyButton),
                new PropertyMetadata(16.0));

        /// <summary>
        ///     決定ボタンのアイコン。
        /// </summary>
        public DrawingImage IconSource
        {
            // Returns null until an icon is set, because the metadata is created without a default
            // value and the property type is a reference type.
            get => (DrawingImage)GetValue(IconSourceProperty);
            // SetValue checks the type, so assigning another kind of ImageSource, such as a bitmap
            // image, throws an ArgumentException instead of storing it.
            set => SetValue(IconSourceProperty, value);
        }

        /// <summary>
        ///     決定ボタンがロード中のアイコン。
        /// </summary>
        public DrawingImage LoadingIconSource
        {
            get => (DrawingImage)GetValue(LoadingIconSourceProperty);
            set => SetValue(LoadingIconSourceProperty, value);
        }

        /// <summary>
        ///     決定ボタンがロード中かどうかを表す値。
        /// </summary>
        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        ///     決定ボタンのアイコンの幅。
        /// </summary>
        public double ImageWidth
        {
            // The default of 16.0 is a double literal. Registering this double property with an
            // int default such as 16 would make the registration throw when the type is first
            // initialised.
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        /// <summary>
        ///     決定ボタンのアイコンの高さ。
        /// </summary>
        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }
    }
}
