/*
 * Widget property panel shell: it only loads its markup, and its data context is assigned from
 * outside.
 */
using System.Windows.Controls;

namespace Brireria.UI.Program.View.RightProperty
{
    /// <summary>
    /// 组件属性面板：数据上下文为该组件类型的属性视图模型（由 RightPropertyControlManager 创建）。
    /// </summary>
    public partial class WidgetPropertyControl : UserControl
    {
        public WidgetPropertyControl()
        {
            InitializeComponent();
        }
    }
}
