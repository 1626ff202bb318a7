using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.LEDScreen;

/// <summary>
/// 左侧Head部分控件
/// </summary>
public partial class LeftHeadControl : UserControl
{
    /// <summary>
    /// 构造方法
    /// </summary>
    public LeftHeadControl()
    {
        // Only loads the XAML; no code-behind logic.
        InitializeComponent();
    }
}
