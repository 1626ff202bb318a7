/*
 * Decides how duration values read from an older database are converted on import. Versions at or
 * after a threshold already store milliseconds; older ones store seconds and are multiplied by
 * 1000. Versions are ranked by their index in DataMigrationService's legacy version list, not
 * compared as text. The rich-text helpers first repair a legacy page-switch structure, then test
 * for page-switch mode, and FillWidgetTotalDurationIfZero chains both before deriving a widget's
 * total duration as per-page time times page count.
 */
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.Bll.OldVersionUpgrade;

/// <summary>
/// PageSwitch 等旧库导入时 <see cref="PageSwitchAttributes.RemainDuration"/>、Widget.Duration 的迁移规则（秒→毫秒）。
/// 版本字符串含非数字、带后缀，须用 <see cref="DataMigrationService.IndexOfLegacyDatabaseVersion"/> 解析后再比较。
/// </summary>
public static class OldDbDurationMigrationPolicy {
    /// <summary>
    /// Threshold version: a database whose index in the legacy list is at or after this one already
    /// holds milliseconds.
    /// </summary>
    public const string ArchTextPageSwitchRemainDurationMillisecondsSinceVersion = "V1.2.0.S3.M10";

    public static int GetVersionIndex(string databaseVersion) {
        // Blank and unknown versions both map to index 0, the lowest rank, so they count as
        // seconds unless the threshold itself sits at index 0.
        if (string.IsNullOrWhiteSpace(databaseVersion)) {
            return 0;
        }

        int idx = DataMigrationService.IndexOfLegacyDatabaseVersion(databaseVersion);
        return idx >= 0 ? idx : 0;
    }

    public static bool ArchTextPageSwitchRemainDurationAlreadyMilliseconds(string databaseVersion) {
        int since = DataMigrationService.IndexOfLegacyDatabaseVersion(ArchTextPageSwitchRemainDurationMillisecondsSinceVersion);
        // If the threshold isn't in the legacy list, every version is treated as seconds.
        if (since < 0) {
            return false;
        }

        return GetVersionIndex(databaseVersion) >= since;
    }

    public static int NormalizeArchTextPageSwitchRemainDurationMillis(long rawFromJson, string databaseVersion) {
        if (ArchTextPageSwitchRemainDurationAlreadyMilliseconds(databaseVersion)) {
            NLogHelper.LogDebug(LogModuleType.Program,
                $"ARCH_TEXT migration: RemainDuration treated as ms (dbVersion={databaseVersion}), raw={rawFromJson}");

            // Clamping turns negatives into 0 and caps values above int.MaxValue before the
            // narrowing cast.
            return (int)Math.Clamp(rawFromJson, 0, int.MaxValue);
        }

        // 压力测试库（≤ V1.2.0.S2.M8）单张耗时按秒配置，迁到新模型需 ×1000
        // V1.2.0.S2.M8、V1.2.0.S2.M9 也在此
        long ms = rawFromJson * 1000L;
        NLogHelper.LogDebug(LogModuleType.Program,
            $"ARCH_TEXT migration: RemainDuration seconds→ms (dbVersion={databaseVersion}), raw={rawFromJson} → {ms}ms");
        // Example: raw 5 becomes 5000 ms; raw 3000000 becomes 3,000,000,000, which exceeds
        // int.MaxValue and clamps to 2147483647.
        return (int)Math.Clamp(ms, 0, int.MaxValue);
    }

    public static long NormalizeArchTextWidgetTableDurationMillis(long rawFromDb, string databaseVersion) {
        if (ArchTextPageSwitchRemainDurationAlreadyMilliseconds(databaseVersion)) {
            NLogHelper.LogDebug(LogModuleType.Program,
                $"ARCH_TEXT migration: widget.duration treated as ms (dbVersion={databaseVersion}), raw={rawFromDb}");

            // Unlike the page-switch variant, this returns a long and neither clamps nor narrows.
            return rawFromDb;
        }

        // 与 PageSwitchAttributes.RemainDuration 一样视为“每页耗时（旧库秒）”，迁到新库前 ×1000。
        long ms = rawFromDb * 1000L;
        NLogHelper.LogDebug(LogModuleType.Program,
            $"ARCH_TEXT migration: widget.duration seconds→ms (dbVersion={databaseVersion}), raw={rawFromDb} → {ms}ms");
        // Example: raw 8 seconds returns 8000.
        return ms;
    }

    /// <summary>
    /// 与 <see cref="ConvertRichTextToArchTextPageSwitch"/> 一致：旧库无 DisplayStyle.Type 时仍按 PageSwitch 处理。
    /// </summary>
    public static bool IsRichTextPageSwitchMode(RichTextInfo? richText) {
        if (richText == null) {
            return false;
        }

        if (richText.Content?.DisplayStyle?.Type == SwitchingType.PAGE_SWITCH) {
            return true;
        }

        // Reached whenever DisplayStyle.Type isn't PAGE_SWITCH, including when it is set to
        // another mode, so a top-level PAGE_SWITCH still counts here.
        return richText.Type == SwitchingType.PAGE_SWITCH;
    }

    /// <summary>
    /// 旧库经 SwitchAndDeal 返回 null 时 <see cref="RichTextInfo.Content"/> 为空，业务层读 PageSwitch 会 NRE。
    /// 需在 <see cref="ConvertRichTextToArchTextPageSwitch"/> 前调用。
    /// </summary>
    public static void EnsureLegacyPageSwitchRichTextStructure(RichTextInfo? richText) {
        if (richText == null) {
            return;
        }

        bool hasDisplayStylePayload = richText.Content?.DisplayStyle != null;
        // An explicit style of another mode is left untouched.
        if (hasDisplayStylePayload && richText.Content!.DisplayStyle!.Type != SwitchingType.PAGE_SWITCH) {
            return;
        }

        bool legacyPageSwitchWithoutExplicitType =
            !hasDisplayStylePayload && richText.Type == SwitchingType.PAGE_SWITCH;

        // Two cases get repaired: a style already set to PAGE_SWITCH (missing attributes get
        // filled in), and no style at all with a top-level PAGE_SWITCH (the style is created and
        // its type set).
        bool needsDefaultPageSwitch =
            richText.Content?.DisplayStyle?.Type == SwitchingType.PAGE_SWITCH
            || legacyPageSwitchWithoutExplicitType;

        if (!needsDefaultPageSwitch) {
            return;
        }

        // Each ??= creates only a missing piece, so existing content, style and attributes are
        // kept; a newly created DisplayStyle starts with IsPlayShow false.
        richText.Content ??= new RichTextContent();
        richText.Content.DisplayStyle ??= new DisplayStyle { IsPlayShow = false };
        // The type is written only in the legacy case, because an existing style already says
        // PAGE_SWITCH at this point.
        if (!hasDisplayStylePayload && legacyPageSwitchWithoutExplicitType) {
            richText.Content.DisplayStyle.Type = SwitchingType.PAGE_SWITCH;
        }

        richText.Content.DisplayStyle.PageSwitchAttributes ??= new PageSwitchAttributes();
    }

    /// <summary>
    /// 旧库翻页文本常把 <see cref="WidgetData.Duration"/> 写成 0，只在 TEXT2 的 PageSwitchAttributes.RemainDuration 上配置每页毫秒，
    /// 亮度等统计会把该文本忽略。PageSwitch 时：RemainDuration 为「每页毫秒」→ Duration = RemainDuration×页数。
    /// </summary>
    public static void FillWidgetTotalDurationIfZero(WidgetData? widget, RichTextInfo? richText) {
        if (widget == null || richText == null) {
            return;
        }

        // Repair must run first, so that a legacy top-level PAGE_SWITCH then also has a
        // DisplayStyle with attributes to read.
        EnsureLegacyPageSwitchRichTextStructure(richText);
        if (!IsRichTextPageSwitchMode(richText)) {
            return;
        }

        var attrs = richText.Content?.DisplayStyle?.PageSwitchAttributes;
        if (attrs == null) {
            return;
        }

        int perPageMs = attrs.RemainDuration;
        // 勿按 PlayCount 再 ×：实测与播放反馈一致为「纯每页 ms × 快照页数」，偏小时再单独审计字段。

        if (perPageMs <= 0) {
            // A zero or negative per-page time leaves Duration unchanged.
            return;
        }

        int pageTake = 1;
        // Pages are the paragraph count, at least 1, and missing Content or Paragraphs counts as
        // one page. Example: 3000 ms per page with 4 paragraphs gives 12000 ms.
        int pages = Math.Max(pageTake, richText.Content?.Paragraphs?.Count ?? 1);
        try {
            // The checked block throws OverflowException instead of wrapping; the catch below logs
            // a warning and leaves Duration as it was.
            long sum = checked((long)perPageMs * (long)pages);
            long legacy = widget.Duration;
            // An existing positive Duration at least as large as the sum is kept; a zero or
            // smaller one is replaced. Example: legacy 15000 against sum 12000 stays 15000, while
            // legacy 0 becomes 12000.
            if (legacy > 0 && legacy >= sum) {
                return;
            }

            widget.Duration = sum;
            NLogHelper.LogDebug(LogModuleType.Program,
                $"ARCH_TEXT migration: Duration corrected {legacy}ms -> {sum}ms (perPage={perPageMs}ms × pages={pages})");
        }
        catch (OverflowException) {
            NLogHelper.LogWarn(LogModuleType.Program,
                $"ARCH_TEXT migration: Duration fill overflow (perPage={perPageMs}, pages={pages}), skip");
        }
    }
}
