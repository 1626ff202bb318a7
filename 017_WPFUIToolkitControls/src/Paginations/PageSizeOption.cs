/*
 * One page-size choice. Its Text is also what ToString returns: format "{0} / page" with 20 gives
 * "20 / page", and no format gives "20".
 */
namespace WPF.UI.Toolkit.Controls.Paginations
{
    /// <summary>
    /// 每页条数选项：数值与按 PageSizeFormat 格式化后的显示文字
    /// </summary>
    public class PageSizeOption
    {
        public PageSizeOption(int value, string format)
        {
            Value = value;
            Text = string.IsNullOrEmpty(format) ? value.ToString() : string.Format(format, value);
        }

        public int Value { get; }

        public string Text { get; }

        public override string ToString() => Text;
    }
}
