/*
 * Declares a checkbox that keeps CheckBox's checked-state behavior and adds dependency properties
 * for a style or template to bind. These are an icon with its width and height, an info text with
 * a visibility flag, a hover brush, a checked border brush and a corner radius. The static
 * constructor overrides the default style key with IconCheckBox, so the theme style keyed by this
 * type is used instead of the CheckBox one. The CLR properties only forward to GetValue and
 * SetValue, and nothing in the class reacts when they change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
///  アイコン付きチェックボックスを表すコントロールとして定義しています。
///  It is defined as a control to represent a checkbox with an icon。
/// </summary>
namespace WPF.UI.Toolkit.Controls.CheckBoxes
{
    /// <summary>
    ///     カスタムアイコン付きのチェックボックスを表す文脈を保持するクラス。
    /// </summary>
    public class IconCheckBox : CheckBox
    {
        /// <summary>
        ///     CheckBox に表示するアイコン。
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(IconCheckBox),
            new PropertyMetadata(null));

        /// <summary>
        ///     CheckBox の目印に表示されるアイコンの幅。
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.Register(nameof(IconWidth), typeof(double), typeof(IconCheckBox),
            new PropertyMetadata(16.0));

        /// <summary>
        ///     CheckBox の目印に表示されるアイコンの高さ。
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register(nameof(IconHeight), typeof(double), typeof(IconCheckBox),
            new PropertyMetadata(16.0));

        /// <summary>
        ///     CheckBox に表示する説明文。
        /// </summary>
        public static readonly DependencyProperty InfoProperty =
            DependencyProperty.Register(nameof(Info), typeof(string), typeof(IconCheckBox),
            new PropertyMetadata(string.Empty));

        /// <summary>
        ///     説明文の表示および非表示。
        /// </summary>
        public static readonly DependencyProperty ShowInfoProperty =
            DependencyProperty.Register(nameof(ShowInfo), typeof(bool), typeof(IconCheckBox),
            new PropertyMetadata(false));

        /// <summary>
        ///     ホバー時の背景色。
        /// </summary>
        public static readonly DependencyProperty HoverColorProperty =
            DependencyProperty.Register(nameof(HoverColor), typeof(Brush), typeof(IconCheckBox),
            new PropertyMetadata(null));

        /// <summary>
        ///     チェック時の枠線の色。
        /// </summary>
        public static readonly DependencyProperty CheckedBorderBrushProperty =
            DependencyProperty.Register(nameof(CheckedBorderBrush), typeof(Brush), typeof(IconCheckBox),
            new PropertyMetadata(new SolidColorBrush(Colors.Blue)));

        /// <summary>
        ///     枠とチェック印の角の丸み。
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(IconCheckBox),
            new PropertyMetadata(new CornerRadius(4)));

        /// <summary>
        ///     IconCheckBox の静的コンストラクタ。
        /// </summary>
        static IconCheckBox()
        {
            // 既定スタイルキーのオーバーライド
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconCheckBox),
                new FrameworkPropertyMetadata(typeof(IconCheckBox)));
        }

        /// <summary>
        ///     CheckBox に表示するアイコン。
        /// </summary>
        public ImageSource IconSource
        {
            // Null by default. The property accepts any ImageSource, so both bitmaps and drawing
            // images can be stored.
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        /// <summary>
        ///     CheckBox の目印に表示されるアイコンの幅。
        /// </summary>
        public double IconWidth
        {
            // 16.0 is the default for both width and height. The literal must be a double, because
            // an int default would make the registration throw when the type is first used.
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        /// <summary>
        ///     CheckBox の目印に表示されるアイコンの高さ。
        /// </summary>
        public double IconHeight
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }

        /// <summary>
        ///     CheckBox に表示する説明文。
        /// </summary>
        public string Info
        {
            // Info defaults to string.Empty rather than null, so code reading it can call string
            // members without a null check until someone assigns null.
            get => (string)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        /// <summary>
        ///     説明文の表示および非表示。
        /// </summary>
        public bool ShowInfo
        {
            // False by default, so Info stays flagged as hidden even when it holds text. The two
            // values are independent here.
            get => (bool)GetValue(ShowInfoProperty);
            set => SetValue(ShowInfoProperty, value);
        }

        /// <summary>
        ///     ホバー時の背景色。
        /// </summary>
        public Brush HoverColor
        {
            get => (Brush)GetValue(HoverColorProperty);
            set => SetValue(HoverColorProperty, value);
        }

        /// <summary>
        ///     チェック時の枠線の色。
        /// </summary>
        public Brush CheckedBorderBrush
        {
            // Unlike HoverColor, which is null by default, this falls back to a solid blue brush.
            // The metadata holds a single such brush object as the default for every instance.
            get => (Brush)GetValue(CheckedBorderBrushProperty);
            set => SetValue(CheckedBorderBrushProperty, value);
        }

        /// <summary>
        ///     枠とチェック印の角の丸み。
        /// </summary>
        public CornerRadius CornerRadius
        {
            // Defaults to a uniform radius of 4 on all four corners. CornerRadius is a struct, so
            // the getter returns a copy and any change must be assigned as a whole value.
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
