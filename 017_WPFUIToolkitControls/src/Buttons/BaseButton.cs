using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
///     ボタンの基本的な機能を提供するコントロールとして定義しています。
///     It is defined as a control that provides the basic functionality of a button.
/// </summary>
namespace WPF.UI.Toolkit.Controls.Buttons
{
    /// <summary>
    ///     ボタンの基本を表す文脈を保持するクラス。
    /// </summary>
    public abstract class BaseButton : Button
    {
        /// <summary>
        ///     マウスカーソルが乗った時の色。
        /// </summary>
        public static readonly DependencyProperty HoverColorProperty =
            DependencyProperty.Register(nameof(HoverColor), typeof(Brush), typeof(BaseButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     クリックした時の色。
        /// </summary>
        public static readonly DependencyProperty PressedColorProperty =
            DependencyProperty.Register(nameof(PressedColor), typeof(Brush), typeof(BaseButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     無効化された時の色。
        /// </summary>
        public static readonly DependencyProperty DisabledColorProperty =
            DependencyProperty.Register(nameof(DisabledColor), typeof(Brush), typeof(BaseButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     ボタンの角の丸み。
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(BaseButton),
                new PropertyMetadata(new CornerRadius(4)));

        /// <summary>
        ///     BaseButton のコンストラクタ。
        ///     Constructor for BaseButton.
        /// </summary>
        protected BaseButton()
        {
            // コンストラクタには処理がない。
            // The constructor has no processing.
        }

        /// <summary>
        ///     マウスカーソルが乗った時の色。
        /// </summary>
        public Brush HoverColor
        {
            // HoverColor defaults to null; how a null brush looks depends on the control template.
            get => (Brush)GetValue(HoverColorProperty);
            set => SetValue(HoverColorProperty, value);
        }

        /// <summary>
        ///     クリックした時の色。
        /// </summary>
        public Brush PressedColor
        {
            // PressedColor defaults to null; how a null brush looks depends on the control
            // template.
            get => (Brush)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }

        /// <summary>
        ///     無効化された時の色。
        /// </summary>
        public Brush DisabledColor
        {
            // DisabledColor defaults to null; how a null brush looks depends on the control
            // template.
            get => (Brush)GetValue(DisabledColorProperty);
            set => SetValue(DisabledColorProperty, value);
        }

        /// <summary>
        ///     ボタンの角の丸み。
        /// </summary>
        public CornerRadius CornerRadius
        {
            // When no value is set, the corner radius is 4 on every corner.
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
