/*
 * One part of an IP address entry that also accepts dots and raises PreviewTextChanged before the
 * ordinary TextChanged.
 */
using System.Windows.Controls;

namespace Brireria.UI.Common.Component.Textboxs
{
    /// <summary>
    /// IP 地址控件里的一段：数字之外还接受点号，使整段地址可以粘贴进来；
    /// 文本变化时先发 PreviewTextChanged，让 IP 控件把整段地址分到后面的框里。
    /// </summary>
    public class IPNumbericTextBox : NumbiricTextBox
    {
        public event TextChangedEventHandler? PreviewTextChanged;

        protected override bool IsAllowedChar(char c) => char.IsDigit(c) || c == '.';

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Raised first, so listeners can spread pasted text before TextChanged handlers see
            // it.
            PreviewTextChanged?.Invoke(this, e);
            base.OnTextChanged(e);
        }
    }
}
