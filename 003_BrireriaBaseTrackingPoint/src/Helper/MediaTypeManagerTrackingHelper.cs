/*
 * Sends tracking events for media-type operations on the program edit page and for program
 * publishing. ProgramEditTrackingHelper keeps two static name resolvers that the caller installs
 * with SetProgramContext and removes with ClearProgramContext. Track consults a resolver only when
 * the matching argument is blank. PublishMediaTypeTrackingHelper sends one event per
 * PublishPageMediaTrackItem. Both helpers pass TrackingPointManager a delegate that builds the
 * properties rather than a built object.
 */
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Base.TrackingPoint.Helper;

/// <summary>
/// 节目编辑页埋点辅助类（节目名称、页面名称存放在业务方上下文中，只传操作类型和 value）
/// </summary>
public static class ProgramEditTrackingHelper
{
    /// <summary>
    /// Process-wide state holding one context at a time and read on every Track call, so setting a
    /// new context replaces the previous one.
    /// </summary>
    private static Func<string>? _programNameResolver;
    private static Func<string>? _pageNameResolver;

    /// <summary>
    /// 设置当前节目编辑页上下文（由业务方在打开节目页时设置）
    /// </summary>
    public static void SetProgramContext(Func<string> programNameResolver, Func<string>? pageNameResolver = null)
    {
        _programNameResolver = programNameResolver;
        _pageNameResolver = pageNameResolver;
    }

    /// <summary>
    /// 清空节目编辑页上下文（随业务方在关闭节目页时调用）
    /// </summary>
    public static void ClearProgramContext()
    {
        _programNameResolver = null;
        _pageNameResolver = null;
    }

    /// <summary>
    /// 媒体类型管理操作埋点（节目页面，使用当前上下文的节目名称/页面名称）
    /// </summary>
    public static void Track(MediaTypeManagerOperationType operationType, string programName = "", string pageName = "", string value = "")
    {
        // An explicit program name wins; otherwise the resolver is invoked now, so it reports the
        // name current at tracking time. With no resolver and a blank argument this is empty and
        // nothing is tracked.
        var resolvedProgramName = string.IsNullOrWhiteSpace(programName) ? _programNameResolver?.Invoke() ?? string.Empty : programName;
        if (string.IsNullOrWhiteSpace(resolvedProgramName))
        {
            return;
        }

        // Unlike the program name, an empty page name does not stop tracking.
        var resolvedPageName = string.IsNullOrWhiteSpace(pageName) ? _pageNameResolver?.Invoke() ?? string.Empty : pageName;
        TrackingPointManager.Instance.TryTrackMediaTypeManager(operationType, () => TrackingPointBuilder.BuildMediaTypeManagerProperties(operationType, resolvedProgramName, resolvedPageName, value));
    }
}

/// <summary>
/// 发布时按节目页面埋点辅助类（节目名称、页面名称、媒体类型列表）
/// </summary>
public static class PublishMediaTypeTrackingHelper
{
    /// <summary>
    /// 节目发布时，按页面逐条上报埋点
    /// </summary>
    public static void TrackOnPublish(string programName, IReadOnlyList<PublishPageMediaTrackItem> pages)
    {
        // A blank program name, a null list or an empty list all return without sending any event.
        if (string.IsNullOrWhiteSpace(programName) || pages is null || pages.Count == 0)
        {
            return;
        }

        // In C# each iteration gets its own page variable, so every delegate captures its own
        // item.
        foreach (var page in pages)
        {
            // 逐条上报
            TrackingPointManager.Instance.TryTrackPublishMediaType(
                () => TrackingPointBuilder.BuildPublishMediaTypeProperties(
                    programName,
                    page.PageName,
                    page.Value,
                    page.WidgetVar,
                    page.MediaVar,
                    page.TextVar,
                    page.PlugVar,
                    page.TableVar,
                    page.DocVar));
        }
    }
}

/// <summary>
/// 发布埋点页面项（每个页面对应有序 Value：切换+组件+图片+文字+插件+表格+文档）
/// </summary>
public class PublishPageMediaTrackItem
{
    public string PageName { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string WidgetVar { get; set; } = string.Empty;
    public string MediaVar { get; set; } = string.Empty;
    public string TextVar { get; set; } = string.Empty;
    public string PlugVar { get; set; } = string.Empty;
    public string TableVar { get; set; } = string.Empty;
    public string DocVar { get; set; } = string.Empty;
}
