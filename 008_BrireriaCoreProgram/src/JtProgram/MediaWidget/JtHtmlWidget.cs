/*
 * Writes a webview protocol line from the widget's DataSource and an optional refresh period taken
 * from HtmlMediaInfo metadata.
 */
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel.HtmlMedia;

namespace Brireria.Core.Program.JtProgram.MediaWidget;

/// <summary>
/// Html容器
/// </summary>
public class JtHtmlWidget : JtWidgetContainer
{
    private string _url { get; set; } = "https://www.baidu.com/";

    /// <summary>
    /// 刷新时间，单位： 百毫秒
    /// </summary>
    public long? RefreshPeriod { get; set; }

    public override JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        if (translateData is not WidgetData params_)
        {
            NLogHelper.LogInfo("JtHtmlWidget ToTrafficModel is not WidgetData");
            return JtTranslatorCode.IsNotWidgetData;
        }

        // DataSource replaces the initial address with no blank check, unlike the image and gif
        // widgets.
        _url = params_.DataSource;

        // Missing or unreadable metadata is not an error: Success is still returned and
        // RefreshPeriod stays null.
        if (params_.Metadata != null)
        {
            HtmlMediaInfo? htmlMedia = params_.Metadata as HtmlMediaInfo ?? params_.GetMetadata<HtmlMediaInfo>();

            if (htmlMedia != null)
            {
                RefreshPeriod = htmlMedia.RefreshPeriod;
            }
        }

        return JtTranslatorCode.Success;
    }

    public override string ToTrafficProtocol()
    {
        // A null period is written as 0.
        long refreshPeriod = RefreshPeriod ?? 0;
        return $"webview{Z}={X},{Y},{_url},{refreshPeriod},{W},{H}\r\n";
    }
}
