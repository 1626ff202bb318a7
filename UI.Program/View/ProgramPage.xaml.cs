/*
 * Only loads its XAML; this constructor does not set the data context named above.
 */
using System.Windows.Controls;

namespace Brireria.UI.Program.View
{
    /// <summary>
    /// 节目页：左侧节目列表，右侧节目编辑；数据上下文为 ProgramPageViewModel。
    /// </summary>
    public partial class ProgramPage : Page
    {
        public ProgramPage()
        {
            InitializeComponent();
        }
    }
}
