/*
 * A user control whose code-behind only loads its XAML layout in the constructor; all content and
 * bindings live in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.MonitorControl.View.LEDScreen;

/// <summary>
/// 箱体控件
/// </summary>
public partial class CabinetControl : UserControl
{
    /// <summary>
    /// 构造方法
    /// </summary>
    public CabinetControl()
    {
        InitializeComponent();
    }
}
