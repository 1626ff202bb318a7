/*
 * A user control exposing a template name that binds two-way by default; when its text box gains
 * keyboard focus, the current name is saved as the name at edit start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 电源定时策略模板按钮：显示并可改名的模板名称；开始编辑时记下原名，改名不合法时据此恢复
    /// </summary>
    public partial class TemplateButtonControl : UserControl
    {
        /// <summary>
        /// The default is an empty string, and the binding is two-way without asking for it, so
        /// edits in the text box flow back to the bound source.
        /// </summary>
        public static readonly DependencyProperty TemplateNameProperty =
            DependencyProperty.Register("TemplateName", typeof(string), typeof(TemplateButtonControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string TemplateName
        {
            get { return (string)GetValue(TemplateNameProperty); }
            set { SetValue(TemplateNameProperty, value); }
        }

        /// <summary>
        /// 开始编辑时的名称
        /// </summary>
        public string _originalTemplateName = string.Empty;

        public TemplateButtonControl()
        {
            InitializeComponent();
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _originalTemplateName = TemplateName;
        }
    }
}
