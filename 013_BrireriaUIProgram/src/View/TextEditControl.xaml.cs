/*
 * Hosts the rich-text editor for a text widget and sends the edited text back through a callback.
 * InitTextEditControl must run first: it stores the RichTextInfo, the single-line flag and the
 * confirm callback, then loads the text into Editor as a FlowDocument. On confirm, the editor's
 * document is saved as XAML onto that same RichTextInfo, converted back into it, and handed to the
 * callback. The alignment buttons skip the confirm path and call their alignment actions at once.
 * ExitWidget drops the stored text and callback, so any later confirm does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.ViewModel.RightProperty.Text;

namespace Brireria.UI.Program.View
{
    /// <summary>
    /// 文本组件的编辑区：富文本载入 RichTextBox，确定时转回 RichTextInfo 交给属性面板保存；
    /// 对齐按钮直接经属性面板写回组件。
    /// </summary>
    public partial class TextEditControl : UserControl
    {
        /// <summary>
        /// The same converter builds the FlowDocument on load and parses the saved XAML back on
        /// confirm.
        /// </summary>
        private readonly RichTextInfoAndFlowDocConverter _converter = new();
        private TextPropertyBaseViewModel? _owner;
        private RichTextInfo? _textInfo;
        private bool _isSingleLine;
        private Action<RichTextInfo>? _onConfirm;

        public TextEditControl()
        {
            InitializeComponent();
        }

        public VTextAlignment VerticalAliment { get; set; }

        public Action<VTextAlignment>? VerticalAlimentAction { get; set; }

        public string? HorizontalAliment { get; set; }

        public Action<string>? HorizontalAlimentAction { get; set; }

        /// <summary>是否为 JT 节目（JT 文本不支持多行时由调用方传单行）</summary>
        public bool IsJT { get; private set; }

        public void InitTextEditControl(TextPropertyBaseViewModel owner, RichTextInfo? textInfo, bool isSingleLine, bool isJT,
            Brush background, Action<RichTextInfo> onConfirm)
        {
            _owner = owner;
            _textInfo = textInfo;
            _isSingleLine = isSingleLine;
            _onConfirm = onConfirm;
            IsJT = isJT;
            Editor.Background = background;
            // With AcceptsReturn off, Enter adds no new paragraph, so a single-line widget gets no
            // line breaks typed into it.
            Editor.AcceptsReturn = !isSingleLine;
            // A null textInfo opens an empty document, and confirm then returns early because
            // _textInfo is null.
            Editor.Document = textInfo != null ? _converter.ConvertToFlowDocument(textInfo) : new System.Windows.Documents.FlowDocument();
        }

        /// <summary>离开当前组件：不保存，清空编辑内容</summary>
        public void ExitWidget()
        {
            _owner = null;
            _textInfo = null;
            _onConfirm = null;
            // A fresh empty document replaces the old one, so the previous widget's text is not
            // left showing.
            Editor.Document = new System.Windows.Documents.FlowDocument();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirm saves nothing before InitTextEditControl has run or after ExitWidget has
            // run.
            if (_textInfo == null || _onConfirm == null)
            {
                return;
            }
            // RichText keeps the editor's flow document; the lines and attributes are rebuilt from it.
            var flowDocumentText = XamlWriter.Save(Editor.Document);
            _textInfo.RichText = flowDocumentText;
            // This updates _textInfo in place, with RichText already set. The callback then
            // receives the same object that was passed to InitTextEditControl.
            _converter.ConvertToRichTextInfo(flowDocumentText, _textInfo, _isSingleLine);
            _onConfirm(_textInfo);
        }

        private void HorizontalButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a string Tag is used; a button with any other Tag is ignored.
            if ((sender as FrameworkElement)?.Tag is string alignment)
            {
                HorizontalAliment = alignment;
                HorizontalAlimentAction?.Invoke(alignment);
            }
        }

        private void VerticalButton_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must parse as a VTextAlignment; Enum.TryParse also accepts a numeric string.
            // A tag that fails to parse changes nothing.
            if ((sender as FrameworkElement)?.Tag is string tag && Enum.TryParse<VTextAlignment>(tag, out var alignment))
            {
                VerticalAliment = alignment;
                VerticalAlimentAction?.Invoke(alignment);
            }
        }
    }
}
