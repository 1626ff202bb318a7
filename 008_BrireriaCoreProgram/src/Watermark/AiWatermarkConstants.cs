namespace Brireria.Core.Program.Watermark {
    /// <summary>AI 水印相关常量。</summary>
    public static class AiWatermarkConstants {
        /// <summary>水印窗口名。</summary>
        public const string WindowName = "ai-watermark-window";
        /// <summary>水印图标文件名。</summary>
        public const string IconFileName = "AiWatermark.png";
        /// <summary>水印尺寸占打印区比例（中间值）。</summary>
        public const double SizeRatio = 0.03;
        /// <summary>最小水印尺寸（像素）。</summary>
        public const int MinWatermarkSizePx = 1;
        /// <summary>偏移比例。</summary>
        public const double OffsetRatio = 0.5;
        /// <summary>图标原生宽（高度缩放基准）。</summary>
        public const double IconNativeWidth = 88;
        /// <summary>图标原生高。</summary>
        public const double IconNativeHeight = 60;
    }
}
