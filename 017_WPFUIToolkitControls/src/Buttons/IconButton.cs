/// <summary>
///     アイコンだけを表示するボタンとして定義しています。
///     It is defined as a button that shows only an icon (the pagination's previous, next and ellipsis buttons).
/// </summary>
namespace WPF.UI.Toolkit.Controls.Buttons
{
    public class IconButton : BaseButton
    {
    }
}
