/*
 * Checks and applies the scaling size limits carried on an HdmiInfo. HasValidScaleBoundary decides
 * whether the four limits are usable, and every other method consults it first, so missing or
 * non-positive limits mean "no restriction". IsWithinScaleBoundary tests a size against inclusive
 * ranges, ClampToScaleBoundary pulls a size into range only while zoom is on, and
 * ShouldShowScaleBoundaryTip uses the range test to decide whether to show the localized hint that
 * GetScaleBoundaryTipText builds. No state is kept between calls, and decisions are written to the
 * log.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Control.VideoSource.Model;
using System;
using System.Linq;

namespace Brireria.UI.MonitorControl.DataConvert
{
    /// <summary>
    /// 显示缩放倍率边界帮助类
    /// </summary>
    public static class ScaleBoundaryHelper
    {
        /// <summary>
        /// 检查 HdmiInfo 是否包含有效的缩放倍率边界数据
        /// </summary>
        /// <param name="hdmiInfo">HDMI信号信息</param>
        /// <returns>true-有效边界数据, false-无效或为空</returns>
        public static bool HasValidScaleBoundary(HdmiInfo hdmiInfo)
        {
            // A null info counts as "no boundary", so callers can pass null without checking
            // first.
            if (hdmiInfo == null) return false;

            // All four limits must be present and strictly positive. A single missing or zero
            // value makes the whole boundary invalid. Min is not compared against max here.
            bool result = hdmiInfo.MinScaleWidth.HasValue && hdmiInfo.MaxScaleWidth.HasValue &&
                         hdmiInfo.MinScaleHeight.HasValue && hdmiInfo.MaxScaleHeight.HasValue &&
                         hdmiInfo.MinScaleWidth.Value > 0 && hdmiInfo.MaxScaleWidth.Value > 0 &&
                         hdmiInfo.MinScaleHeight.Value > 0 && hdmiInfo.MaxScaleHeight.Value > 0;

            NLogHelper.LogDebug($"[ScaleBoundary] HasValidScaleBoundary: {result}, " +
                $"MinScaleWidth={hdmiInfo.MinScaleWidth}, MaxScaleWidth={hdmiInfo.MaxScaleWidth}, " +
                $"MinScaleHeight={hdmiInfo.MinScaleHeight}, MaxScaleHeight={hdmiInfo.MaxScaleHeight}");

            return result;
        }

        /// <summary>
        /// 检查指定宽高是否在缩放倍率边界内
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="hdmiInfo">HDMI信号信息（包含边界数据）</param>
        /// <returns>true-在边界内, false-超出边界</returns>
        public static bool IsWithinScaleBoundary(int width, int height, HdmiInfo hdmiInfo)
        {
            // Missing limits mean "no restriction", so any size passes, including zero or negative
            // sizes.
            if (!HasValidScaleBoundary(hdmiInfo))
            {
                // 无边界数据时，不做限制
                return true;
            }

            // The null-forgiving operators rely on the validity check above, which guarantees that
            // all four values exist.
            int minW = hdmiInfo.MinScaleWidth!.Value;
            int maxW = hdmiInfo.MaxScaleWidth!.Value;
            int minH = hdmiInfo.MinScaleHeight!.Value;
            int maxH = hdmiInfo.MaxScaleHeight!.Value;

            // Both ends are inclusive. With W 100-4000 and H 70-2160, a size of 3840x2160 is
            // inside, but 4096x2160 fails on width alone.
            bool widthInBounds = width >= minW && width <= maxW;
            bool heightInBounds = height >= minH && height <= maxH;

            NLogHelper.LogDebug($"[ScaleBoundary] IsWithinScaleBoundary: width={width}, height={height}, " +
                $"withinWidth={widthInBounds}, withinHeight={heightInBounds}");

            return widthInBounds && heightInBounds;
        }

        /// <summary>
        /// 将宽高钳制到缩放倍率边界内
        /// </summary>
        /// <param name="hdmiInfo">HDMI信号信息（包含边界数据）</param>
        /// <param name="width">宽度（会被修改）</param>
        /// <param name="height">高度（会被修改）</param>
        /// <param name="isZoomEnabled">分辨率调节功能是否开启</param>
        public static void ClampToScaleBoundary(HdmiInfo hdmiInfo, ref int width, ref int height, bool isZoomEnabled)
        {
            // Clamping happens only when zoom is enabled and the limits are valid. Otherwise the
            // ref values are left exactly as passed in.
            if (!isZoomEnabled || !HasValidScaleBoundary(hdmiInfo))
            {
                return;
            }

            // The original values are kept so that the summary log at the end can show the before
            // and after sizes.
            int origW = width;
            int origH = height;

            int minW = hdmiInfo.MinScaleWidth!.Value;
            int maxW = hdmiInfo.MaxScaleWidth!.Value;
            int minH = hdmiInfo.MinScaleHeight!.Value;
            int maxH = hdmiInfo.MaxScaleHeight!.Value;

            // Each axis is clamped on its own. With W 100-4000 and H 70-2160, an input of 50x3000
            // becomes 100x2160.
            if (width < minW)
            {
                width = minW;
                NLogHelper.LogInfo($"[ScaleBoundary] Width clamped from {origW} to minScaleWidth {width}");
            }
            else if (width > maxW)
            {
                width = maxW;
                NLogHelper.LogInfo($"[ScaleBoundary] Width clamped from {origW} to maxScaleWidth {width}");
            }

            if (height < minH)
            {
                height = minH;
                NLogHelper.LogInfo($"[ScaleBoundary] Height clamped from {origH} to minScaleHeight {height}");
            }
            else if (height > maxH)
            {
                height = maxH;
                NLogHelper.LogInfo($"[ScaleBoundary] Height clamped from {origH} to maxScaleHeight {height}");
            }

            // The summary is logged only if at least one axis actually changed.
            if (width != origW || height != origH)
            {
                NLogHelper.LogInfo($"[ScaleBoundary] ClampToScaleBoundary: ({origW}x{origH}) -> ({width}x{height}), " +
                    $"Range: W[{minW}-{maxW}], H[{minH}-{maxH}]");
            }
        }

        /// <summary>
        /// 获取边界范围的提示文案
        /// </summary>
        /// <param name="hdmiInfo">HDMI信号信息</param>
        /// <returns>提示文本，如 "宽范围:100-4000 高范围:70-2160"</returns>
        public static string GetScaleBoundaryTipText(HdmiInfo? hdmiInfo)
        {
            // Returns an empty string when there is no usable boundary, so the hint text can be
            // bound without a null check.
            if (hdmiInfo == null || !HasValidScaleBoundary(hdmiInfo))
            {
                return string.Empty;
            }

            // The resource string must hold four format placeholders, in the order min width, max
            // width, min height, max height.
            return string.Format(
                ResourceDictionaryManager.GetResource("Control_ScaleBoundaryTip"),
                hdmiInfo.MinScaleWidth, hdmiInfo.MaxScaleWidth,
                hdmiInfo.MinScaleHeight, hdmiInfo.MaxScaleHeight);
        }

        /// <summary>
        /// 判断是否应该显示缩放边界提示
        /// 条件：分辨率有效 && 分辨率调节功能未开启 && 有边界数据 && 默认分辨率超出边界
        /// </summary>
        /// <param name="isZoomEnabled">分辨率调节功能是否开启</param>
        /// <param name="hasValidScaleBoundary">是否有有效的边界数据</param>
        /// <param name="customerWidth">视频流宽度</param>
        /// <param name="customerHeight">视频流高度</param>
        /// <param name="hdmiInfo">HDMI信号信息</param>
        /// <returns>true-应该显示提示, false-不应该显示</returns>
        public static bool ShouldShowScaleBoundaryTip(
            bool isZoomEnabled,
            bool hasValidScaleBoundary,
            int customerWidth,
            int customerHeight,
            HdmiInfo? hdmiInfo)
        {
            // A non-positive stream size is treated as "no resolution yet", and no hint is shown.
            if (customerWidth <= 0 || customerHeight <= 0)
            {
                NLogHelper.LogDebug($"[ScaleBoundary] ShouldShowScaleBoundaryTip: false, invalid resolution ({customerWidth}x{customerHeight})");
                return false;
            }

            // When zoom is on, out-of-range sizes are clamped rather than reported, so no hint is
            // needed.
            if (isZoomEnabled)
            {
                return false;
            }

            if (!hasValidScaleBoundary)
            {
                return false;
            }

            // IsWithinScaleBoundary checks hdmiInfo again. If the flag says valid but hdmiInfo
            // lacks limits, that call returns true, and so the hint stays hidden.
            bool result = !IsWithinScaleBoundary(customerWidth, customerHeight, hdmiInfo);
            NLogHelper.LogDebug($"[ScaleBoundary] ShouldShowScaleBoundaryTip: {result}, isZoomEnabled={isZoomEnabled}, " +
                $"hasValidScaleBoundary={hasValidScaleBoundary}, resolution=({customerWidth}x{customerHeight})");

            return result;
        }
    }
}
