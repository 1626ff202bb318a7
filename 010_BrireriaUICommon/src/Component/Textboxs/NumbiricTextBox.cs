using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Textboxs
{
    /// <summary>
    /// 只能输入数字的文本框：键入、粘贴的非数字字符都不会进入文本。
    /// </summary>
    public class NumbiricTextBox : TextBox
    {
        public NumbiricTextBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            DataObject.AddPastingHandler(this, OnPasting);
        }

        /// <summary>
        /// Characters other than digits that this box also accepts.
        /// </summary>
        protected virtual bool IsAllowedChar(char c) => char.IsDigit(c);

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!e.Text.All(IsAllowedChar))
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The space bar does not raise text input, so it is refused here.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetData(DataFormats.UnicodeText) is not string text || !text.All(IsAllowedChar))
            {
                e.CancelCommand();
            }
        }
    }
}
