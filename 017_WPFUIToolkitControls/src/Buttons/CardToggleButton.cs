/*
 * Declares a card-style toggle button that inherits its checked state from ToggleButton and adds
 * dependency properties for a style or template to bind. These cover normal, checked and error
 * icons, main and checked captions, supplementary text with a parameter, loading and error flags,
 * and a time synchronization mode icon with its tooltip text and visibility flag. They also cover
 * left and right click commands, an image position flag, a hover brush and a corner radius. Every
 * CLR property only forwards to GetValue or SetValue, and no member reacts to a change or executes
 * either command. Unlike ActionButton and IconCheckBox, this class declares no default style key
 * override, so the key inherited from ToggleButton stays in effect.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
///     カード型トグルボタンを表すコントロールとして定義しています。
///     It is defined as a control to represent a card toggle button.
/// </summary>
namespace WPF.UI.Toolkit.Controls.Buttons
{
    /// <summary>
    ///     カード型トグルボタンを表すクラス。
    /// </summary>
    public class CardToggleButton : ToggleButton
    {
        /// <summary>
        /// As a public const, the value 4 is copied at compile time into every assembly that reads
        /// it, so changing it requires rebuilding those assemblies. Here it supplies the default of
        /// CornerRadiusProperty.
        /// </summary>
        public const int DEFAULT_CORNERRADIUS = 4; // カードボタンの角丸半径の初期値。
        /// <summary>
        ///     カード型トグルボタンの通常時のアイコン。
        /// </summary>
        public static readonly DependencyProperty ToggleImagePathProperty =
            DependencyProperty.Register(nameof(ToggleImagePath), typeof(ImageSource),
                typeof(CardToggleButton), new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタン選択時のアイコン。
        /// </summary>
        public static readonly DependencyProperty ToggleImageCheckedPathProperty =
            DependencyProperty.Register(nameof(ToggleImageCheckedPath), typeof(ImageSource),
                typeof(CardToggleButton), new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンの不正入力時のアイコン。
        /// </summary>
        public static readonly DependencyProperty ErrorImagePathProperty =
            DependencyProperty.Register(nameof(ErrorImagePath), typeof(ImageSource),
                typeof(CardToggleButton), new PropertyMetadata(null));

        /// <summary>
        ///     カードボタンにマウスカーソルが乗っているときの色。
        /// </summary>
        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register(nameof(MouseOverColor), typeof(Brush),
                typeof(CardToggleButton), new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンの読み込みの状態。
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(CardToggleButton),
                new PropertyMetadata(false));

        /// <summary>
        ///     カード型トグルボタンの不正入力時の有効・無効。
        /// </summary>
        public static readonly DependencyProperty IsErrorProperty =
            DependencyProperty.Register(nameof(IsError), typeof(bool), typeof(CardToggleButton),
                new PropertyMetadata(false));

        /// <summary>
        ///     カード型トグルボタンにマウスカーソルが乗ったときに表示する文字列。
        /// </summary>
        public static readonly DependencyProperty TimeSynchronizationModeToolTipTextProperty =
            DependencyProperty.Register(nameof(TimeSynchronizationModeToolTipText), typeof(string),
                typeof(CardToggleButton), new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンのアイコンを撮像機の時刻同期方法のアイコンに設定している場合の時刻同期方法のアイコン。
        /// </summary>
        public static readonly DependencyProperty TimeSynchronizationModeImagePathProperty =
            DependencyProperty.Register(nameof(TimeSynchronizationModeImagePath), typeof(ImageSource),
                typeof(CardToggleButton), new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンに時刻同期方法のアイコンを表示するかどうかを決める。
        /// </summary>
        public static readonly DependencyProperty IsDisplayTimeSynchronizationModeImageProperty =
            DependencyProperty.Register(nameof(IsDisplayTimeSynchronizationModeImage), typeof(bool),
                typeof(CardToggleButton),new PropertyMetadata(false));

        /// <summary>
        ///     カード型トグルボタンに表示する文字列。
        /// </summary>
        public static readonly DependencyProperty MainInfoStrProperty =
            DependencyProperty.Register(nameof(MainInfoStr), typeof(string), typeof(CardToggleButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンのチェック時に表示する文字列。
        /// </summary>
        public static readonly DependencyProperty MainInfoCheckedStrProperty =
            DependencyProperty.Register(nameof(MainInfoCheckedStr), typeof(string), typeof(CardToggleButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンの下に表示する補足情報の文字列。
        /// </summary>
        public static readonly DependencyProperty InfoStrProperty =
            DependencyProperty.Register(nameof(InfoStr), typeof(string), typeof(CardToggleButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     カードボタンの下に表示する補足情報に使われる値。
        /// </summary>
        public static readonly DependencyProperty InfoParamProperty =
            DependencyProperty.Register(nameof(InfoParam), typeof(object), typeof(CardToggleButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンの左クリック時に実行する命令。
        /// </summary>
        public static readonly DependencyProperty LeftClickCommandProperty =
            DependencyProperty.Register(nameof(LeftClickCommand), typeof(ICommand), typeof(CardToggleButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンの右クリック時に実行する命令。
        /// </summary>
        public static readonly DependencyProperty RightClickCommandProperty =
            DependencyProperty.Register(nameof(RightClickCommand), typeof(ICommand), typeof(CardToggleButton),
                new PropertyMetadata(null));

        /// <summary>
        ///     カード型トグルボタンの画像の位置。
        /// </summary>
        public static readonly DependencyProperty IsRightImageProperty =
            DependencyProperty.Register(nameof(IsRightImage), typeof(bool), typeof(CardToggleButton),
                new PropertyMetadata(true));

        /// <summary>
        /// This class needs its own registration because it derives from ToggleButton, not
        /// BaseButton. new CornerRadius(DEFAULT_CORNERRADIUS) gives all four corners a radius of 4
        /// until a style or caller sets another value.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(CardToggleButton),
                new PropertyMetadata(new CornerRadius(DEFAULT_CORNERRADIUS)));
        
        /// <summary>
        ///     カード型トグルボタンの通常時のアイコン。
        /// </summary>
        public ImageSource ToggleImagePath
        {
            // Holds an ImageSource that is null by default. XAML can supply a URI string, which
            // the ImageSource type converter turns into an image. Code must assign an ImageSource,
            // because SetValue rejects a string with an ArgumentException.
            get => (ImageSource)GetValue(ToggleImagePathProperty);
            set => SetValue(ToggleImagePathProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタン選択時のアイコン。
        /// </summary>
        public ImageSource ToggleImageCheckedPath
        {
            // Read and written the same way as ToggleImagePath. No code here chooses between the
            // two icons based on IsChecked, so that choice falls to whatever binds them.
            get => (ImageSource)GetValue(ToggleImageCheckedPathProperty);
            set => SetValue(ToggleImageCheckedPathProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンの不正入力時のアイコン。
        /// </summary>
        public ImageSource ErrorImagePath
        {
            // Null by default. Nothing in the class ties this icon to IsError, so setting IsError
            // alone changes no image unless something reads both.
            get => (ImageSource)GetValue(ErrorImagePathProperty);
            set => SetValue(ErrorImagePathProperty, value);
        }

        /// <summary>
        ///     カードボタンにマウスカーソルが乗っているときの色。
        /// </summary>
        public Brush MouseOverColor
        {
            // The default is null, and a null Brush paints nothing where it is bound, so hover
            // feedback only appears once a brush is supplied.
            get => (Brush)GetValue(MouseOverColorProperty);
            set => SetValue(MouseOverColorProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンの読み込みの状態。
        /// </summary>
        public bool IsLoading
        {
            // The unboxing cast is safe for stored values because the property is registered as
            // bool with false as its default.
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンの不正入力時の有効・無効。
        /// </summary>
        public bool IsError
        {
            get => (bool)GetValue(IsErrorProperty);
            // Setting the value from code replaces a one-way binding on IsErrorProperty.
            // SetCurrentValue would change the value while keeping the binding.
            set => SetValue(IsErrorProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンにマウスカーソルが乗ったときに表示する文字列。
        /// </summary>
        public string TimeSynchronizationModeToolTipText
        {
            // Returns null until set. Casting a null object to string succeeds, so the getter does
            // not throw on the default.
            get => (string)GetValue(TimeSynchronizationModeToolTipTextProperty);
            set => SetValue(TimeSynchronizationModeToolTipTextProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンのアイコンを撮像機の時刻同期方法のアイコンに設定している場合の時刻同期方法のアイコン。
        /// </summary>
        public ImageSource TimeSynchronizationModeImagePath
        {
            get => (ImageSource)GetValue(TimeSynchronizationModeImagePathProperty);
            set => SetValue(TimeSynchronizationModeImagePathProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンに時刻同期方法のアイコンを表示するかどうかを決める。
        /// </summary>
        public bool IsDisplayTimeSynchronizationModeImage
        {
            // False by default, so the time synchronization icon stays flagged as hidden until a
            // caller sets true, whether or not TimeSynchronizationModeImagePath holds an image.
            get => (bool)GetValue(IsDisplayTimeSynchronizationModeImageProperty);
            set => SetValue(IsDisplayTimeSynchronizationModeImageProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンに表示する文字列。
        /// </summary>
        public string MainInfoStr
        {
            // Null by default. No fallback between this and MainInfoCheckedStr happens here, in
            // either direction.
            get => (string)GetValue(MainInfoStrProperty);
            set => SetValue(MainInfoStrProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンのチェック時に表示する文字列。
        /// </summary>
        public string MainInfoCheckedStr
        {
            get => (string)GetValue(MainInfoCheckedStrProperty);
            set => SetValue(MainInfoCheckedStrProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンの下に表示する補足情報の文字列。
        /// </summary>
        public string InfoStr
        {
            get => (string)GetValue(InfoStrProperty);
            set => SetValue(InfoStrProperty, value);
        }

        /// <summary>
        ///     カードボタンの下に表示する補足情報に使われる値。
        /// </summary>
        public object InfoParam
        {
            // No cast is needed because the property is registered as object. Any value, including
            // a boxed number or null, is stored and returned as given.
            get => GetValue(InfoParamProperty);
            set => SetValue(InfoParamProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンの左クリック時に実行する命令。
        /// </summary>
        public ICommand LeftClickCommand
        {
            // Only stored. No code in this class calls CanExecute or Execute. The command is also
            // separate from the Command property inherited from ButtonBase, which fires on an
            // ordinary click.
            get => (ICommand)GetValue(LeftClickCommandProperty);
            set => SetValue(LeftClickCommandProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンの右クリック時に実行する命令。
        /// </summary>
        public ICommand RightClickCommand
        {
            // Null by default and, like LeftClickCommand, never invoked by this class itself.
            get => (ICommand)GetValue(RightClickCommandProperty);
            set => SetValue(RightClickCommandProperty, value);
        }

        /// <summary>
        ///     カード型トグルボタンの画像の位置。
        /// </summary>
        public bool IsRightImage
        {
            // The only flag here that defaults to true, so when nothing is set the image is marked
            // for the right side.
            get => (bool)GetValue(IsRightImageProperty);
            set => SetValue(IsRightImageProperty, value);
        }
        
        /// <summary>
        ///     ボタンの角の丸み。
        /// </summary>
        public CornerRadius CornerRadius
        {
            // CornerRadius is a struct, so the getter returns a copy. Changing a member of that
            // copy does not affect the control, so a new value must be assigned whole through the
            // setter.
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
