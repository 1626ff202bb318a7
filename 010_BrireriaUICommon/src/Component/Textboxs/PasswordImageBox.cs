/*
 * A password entry that keeps the real text in Password and shows either mask characters or plain
 * text. Typing, space, Backspace, Delete and paste are all intercepted, and Edit applies them to
 * Password. Password's change callback then rebuilds Text through ShowPassword. Text is therefore
 * always derived from Password and is never the source of it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Textboxs
{
    /// <summary>
    /// 密码框：Password 保存真实内容，框里只显示掩码；IsPasswordVisible 为 true（点小眼睛）时显示明文。
    /// 文本变化照常发 TextChanged，供调用方校验。
    /// </summary>
    public class PasswordImageBox : TextBox
    {
        private const char MaskChar = '●';

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(nameof(Password), typeof(string), typeof(PasswordImageBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((PasswordImageBox)d).ShowPassword()));

        public static readonly DependencyProperty IsPasswordVisibleProperty =
            DependencyProperty.Register(nameof(IsPasswordVisible), typeof(bool), typeof(PasswordImageBox),
                new PropertyMetadata(false, (d, _) => ((PasswordImageBox)d).ShowPassword()));

        /// <summary>
        /// Set while ShowPassword writes Text, so a nested call during that write returns at once.
        /// </summary>
        private bool _updating;

        public PasswordImageBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            // Pasting goes into Password; copy and cut are refused, so the shown text never gets
            // out of step with Password.
            DataObject.AddPastingHandler(this, OnPasting);
            CommandManager.AddPreviewCanExecuteHandler(this, (_, e) =>
            {
                if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Copy)
                {
                    e.CanExecute = false;
                    e.Handled = true;
                }
            });
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public bool IsPasswordVisible
        {
            get => (bool)GetValue(IsPasswordVisibleProperty);
            set => SetValue(IsPasswordVisibleProperty, value);
        }

        private void ShowPassword()
        {
            if (_updating)
            {
                return;
            }

            _updating = true;
            var caret = CaretIndex;
            // Password "abc" shows as "●●●" when hidden and as "abc" when visible.
            Text = IsPasswordVisible ? Password : new string(MaskChar, Password.Length);
            // Replacing Text moves the caret, so the earlier position is restored, capped at the
            // new length.
            CaretIndex = System.Math.Min(caret, Text.Length);
            _updating = false;
        }

        /// <summary>
        /// Replaces the selection (or inserts at the caret) in Password and shows the result.
        /// </summary>
        private void Edit(int start, int length, string insert)
        {
            var password = Password;
            // Start and length come from Text, so both are capped at Password's length; a start
            // past the end becomes the end.
            start = System.Math.Min(start, password.Length);
            length = System.Math.Min(length, password.Length - start);
            // Setting Password fires its callback, which rebuilds Text before the caret is placed.
            Password = password.Remove(start, length).Insert(start, insert);
            // Password "abcd" with selection start 1, length 2 and insert "x" becomes "axd", with
            // the caret at 2.
            CaretIndex = start + insert.Length;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Marked handled so TextBox never inserts the text itself; only Password receives it.
            e.Handled = true;
            Edit(SelectionStart, SelectionLength, e.Text);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Base runs first; a key it already handled skips the edits below.
            base.OnPreviewKeyDown(e);
            if (e.Handled)
            {
                return;
            }

            // Space raises no text input, so it is inserted here.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                Edit(SelectionStart, SelectionLength, " ");
            }
            else if (e.Key == Key.Back && (SelectionLength > 0 || SelectionStart > 0))
            {
                // Without a selection this removes the character before the caret. At position 0
                // with no selection, the key is left to TextBox.
                e.Handled = true;
                if (SelectionLength > 0) Edit(SelectionStart, SelectionLength, string.Empty);
                else Edit(SelectionStart - 1, 1, string.Empty);
            }
            else if (e.Key == Key.Delete)
            {
                e.Handled = true;
                // Without a selection this removes the character after the caret. At the end, Edit
                // caps the length at 0 and nothing is removed.
                Edit(SelectionStart, System.Math.Max(SelectionLength, 1), string.Empty);
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // The default paste is always cancelled; data that isn't text inserts nothing.
            e.CancelCommand();
            if (e.DataObject.GetData(DataFormats.UnicodeText) is string text)
            {
                Edit(SelectionStart, SelectionLength, text);
            }
        }
    }
}
