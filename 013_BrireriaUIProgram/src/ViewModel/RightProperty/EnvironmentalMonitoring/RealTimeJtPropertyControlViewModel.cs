/*
 * Real-time widget property view model that sets IsJt and exposes a command syncing the value and
 * unit font sizes to the main text size.
 */
using Brireria.Core.Program.Model.Data;
using System.Globalization;
using System.Windows.Input;

namespace Brireria.UI.Program.ViewModel.RightProperty.EnvironmentalMonitoring;

/// <summary>
/// 实时时钟 控件属性界面
/// </summary>
public class RealTimeJtPropertyControlViewModel : RealTimePropertyControlViewModel
{
    public RealTimeJtPropertyControlViewModel()
    {
        IsJt = true;
    }

    /// <summary>
    /// Built anew on every read; it can always execute and does nothing while MediaInfo is null.
    /// </summary>
    public ICommand JtFontSizeChangeCommand => new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(res =>
    {
        if (MediaInfo == null) { return; }
        //对媒体再进行一次修改
        MediaInfo.ValueTextInfo.Font.Size = MediaInfo.TextInfo.Font.Size;
        MediaInfo.UnitTextInfo.Font.Size = MediaInfo.TextInfo.Font.Size;
    }, (arg) =>
    {
        return true;
    });
}
