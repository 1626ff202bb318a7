/*
 * One line of protocol text on the JT protocol debug page, with a bindable line index, content and
 * selection flag, each raising a change notification through SetProperty when set.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// JT 协议调试页中协议文本的一行：行号、内容，以及是否属于当前选中的组件。
    /// </summary>
    public class JtProtocolModel : ViewModelBase
    {
        private int _index;
        private string _context = string.Empty;
        private bool _isSelected;

        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        public string Context
        {
            get => _context;
            set => SetProperty(ref _context, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
