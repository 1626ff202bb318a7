/*
 * Declares a button, derived from BaseButton, that carries a loading flag, a normal icon, a
 * loading-state icon and an icon width and height as dependency properties, so a style or template
 * can bind, style and animate them. The static constructor points the default style key at
 * ActionButton, so the theme style keyed by this type is looked up instead of the base button's
 * one. The CLR properties only forward to GetValue and SetValue. Nothing in the class reacts when
 * a value changes, so any visual switching on IsLoading has to come from whatever reads these
 * properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
///     アクションボタンを表すコントロールとして定義しています。
///     It is defined as a control to represent an action button.
/// </summary>
namespace WPF.UI.Toolkit.Controls.Buttons
{
    /// <summary>
    ///     アクションボタンを表す文脈を保持するクラス。
    /// </summary>
    public class ActionButton : BaseButton
    {
        /// <summary>
        ///     アクションボタンの読み込みの状態。
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(ActionButton),
            new PropertyMetadata(false));

        /// <summary>
        ///     アクションボタンのアイコン。
        /// </summary>
        public static readonly DependencyProperty DefaultIconSourceProperty =
            DependencyProperty.Register(nameof(DefaultIconSource), typeof(ImageSource), typeof(ActionButton),
            new PropertyMetadata(null));

        /// <summary>
        ///     アクションボタンが読み込み処理中の時のアイコン。
        /// </summary>
        public static readonly DependencyProperty RunningIconSourceProperty =
            DependencyProperty.Register(nameof(RunningIconSource), typeof(ImageSource), typeof(ActionButton),
            new PropertyMetadata(null));

        /// <summary>
        ///     アクションボタンで表示するアイコンの幅。
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(ActionButton),
            new PropertyMetadata(16.0));

        /// <summary>
        ///     アクションボタンで表示するアイコンの高さ。
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register(nameof(IconHeight), typeof(double), typeof(ActionButton),
            new PropertyMetadata(16.0));

        /// <summary>
        ///     ActionButton の静的コンストラクタ。
        /// </summary>
        static ActionButton()
        {
            // 既定スタイルキーのオーバーライド
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ActionButton),
                new FrameworkPropertyMetadata(typeof(ActionButton)));
        }

        /// <summary>
        ///     アクションボタンの読み込みの状態。
        /// </summary>
        public bool IsLoading
        {
            // The cast cannot fail on a stored value, because the property is registered as bool
            // with a false default. The result is the effective value, which can come from a local
            // value, a style or a binding.
            get => (bool)GetValue(IsLoadingProperty);
            // XAML and bindings call SetValue on IsLoadingProperty directly, so extra logic placed
            // in this setter would not run for them. Setting the value from code replaces a
            // one-way binding on the property.
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        ///     アクションボタンのアイコン。
        /// </summary>
        public ImageSource DefaultIconSource
        {
            get => (ImageSource)GetValue(DefaultIconSourceProperty);
            set => SetValue(DefaultIconSourceProperty, value);
        }

        /// <summary>
        ///     アクションボタンが読み込み処理中の時のアイコン。
        /// </summary>
        public ImageSource RunningIconSource
        {
            get => (ImageSource)GetValue(RunningIconSourceProperty);
            set => SetValue(RunningIconSourceProperty, value);
        }

        /// <summary>
        ///     アクションボタンで表示するアイコンの幅。
        /// </summary>
        public double IconWidth
        {
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        /// <summary>
        ///     アクションボタンで表示するアイコンの高さ。
        /// </summary>
        public double IconHeight
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }
    }
}
