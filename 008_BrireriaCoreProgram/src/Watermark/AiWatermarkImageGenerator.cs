/*
 * Finds the AI watermark icon file and works out where to place the icon on a canvas.
 * CreateOverlayLayout sizes the icon from the canvas's shorter side and scales its width to the
 * icon's native proportions. It then insets the icon from a chosen corner through
 * CalculatePosition and returns each measure as a percent string of the canvas. Failures in either
 * method are logged and returned as null.
 */
using System;
using Brireria.Base.Log;
using Brireria.Core.Program.Models.JsonModel;

namespace Brireria.Core.Program.Watermark
{
	public static class AiWatermarkImageGenerator
	{
		public static string GetWatermarkIconPath()
		{
			try
			{
				// A missing file and a lookup exception both yield null, so callers must handle
				// having no icon.
				string watermarkIconPath = Config.CommonFolderHelper.GetStartupPath("AiWatermark.png", "Images");
				if (System.IO.File.Exists(watermarkIconPath))
				{
					return watermarkIconPath;
				}
				NLogHelper.LogDebug(LogModuleType.VcpVplayer_Core, "【AI水印】水印 icon 不存在 path=" + watermarkIconPath, "GetWatermarkIconPath");
			}
			catch (Exception ex)
			{
				NLogHelper.LogError(LogModuleType.VcpVplayer_Core, "【AI水印】获取水印 icon 路径失败", ex, "GetWatermarkIconPath");
			}

			return null;
		}

		public static Layout CreateOverlayLayout(int canvasWidth, int canvasHeight, int position)
		{
			if (canvasWidth <= 0 || canvasHeight <= 0)
			{
				return null;
			}

			if (position < 0 || position > 3)
			{
				return null;
			}

			try
			{
				// Height is the shorter canvas side times SizeRatio, rounded up, but never below
				// MinWatermarkSizePx; width follows the icon's native width-to-height ratio.
				int textHeight = Math.Max((int)Math.Ceiling(Math.Min(canvasWidth, canvasHeight) * AiWatermarkConstants.SizeRatio), AiWatermarkConstants.MinWatermarkSizePx);
				double scale = textHeight / AiWatermarkConstants.IconNativeHeight;

				int iconWidth = (int)Math.Ceiling(AiWatermarkConstants.IconNativeWidth * scale);
				int offset = (int)Math.Ceiling(textHeight * AiWatermarkConstants.OffsetRatio);
				WatermarkPosition pos = (WatermarkPosition)position;
				var (x, y) = CalculatePosition(
					canvasWidth,
					canvasHeight,
					iconWidth,
					textHeight,
					offset,
					pos
				);

				return new Layout
				{
					x = ToPercent(x, canvasWidth),
					y = ToPercent(y, canvasHeight),
					width = ToPercent(iconWidth, canvasWidth),
					height = ToPercent(textHeight, canvasHeight),
					screenWidth = canvasWidth,
					screenHeight = canvasHeight
				};
			}
			catch (Exception ex)
			{
				NLogHelper.LogError(LogModuleType.VcpVplayer_Core, "【AI水印】计算水印布局失败", ex, "CreateOverlayLayout");
				return null;
			}
		}

		public static Layout CloneLayout(Layout source)
		{
			return new Layout
			{
				x = source.x,
				y = source.y,
				width = source.width,
				height = source.height,
				screenWidth = source.screenWidth,
				screenHeight = source.screenHeight
			};
		}

		private static string ToPercent(int pixels, int dimension)
		{
			// Formats with the invariant culture and up to four decimals, so 100px on a 1920px
			// side gives "5.2083%" and 96px gives "5%". dimension is positive here because
			// CreateOverlayLayout rejects non-positive canvases.
			return ((pixels * 100.0) / dimension).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + "%";
		}

		private static (int x, int y) CalculatePosition(int canvasW, int canvasH, int width, int height, int offset, WatermarkPosition pos)
		{
			// Each corner is inset by offset on both axes, and an unlisted enum value falls back
			// to the top-left placement.
			switch (pos)
			{
				case WatermarkPosition.TopLeft:
					return (offset, offset);
				case WatermarkPosition.TopRight:
					return (canvasW - width - offset, offset);
				case WatermarkPosition.BottomRight:
					return (canvasW - width - offset, canvasH - height - offset);
				case WatermarkPosition.BottomLeft:
					return (offset, canvasH - height - offset);
				default:
					return (offset, offset);
			}
		}
	}
}
