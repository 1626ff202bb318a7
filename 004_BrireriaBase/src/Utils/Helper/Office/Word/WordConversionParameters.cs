/*
 * Settings object passed to conversions through IOfficeConversionParameters: a target width and
 * height plus flags for automatic typesetting and for documents with page margins.
 */
namespace Brireria.Base.Utils.Helper.Office.Word
{
    public class WordConversionParameters : IOfficeConversionParameters
    {
        /// <summary>
        /// Both flags default to false when omitted.
        /// </summary>
        public WordConversionParameters(int width, int height, bool isAutomaticTypesetting = false, bool isHasMargin = false)
        {
            this.Width = width;
            this.Height = height;
            this.IsAutomaticTypesetting = isAutomaticTypesetting;
            this.IsHasMargin = isHasMargin;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// word文档是否进行自动排版
        /// </summary>
        public bool IsAutomaticTypesetting { get; set; }

        /// <summary>
        /// 是否为带页边距的word文档
        /// </summary>
        public bool IsHasMargin { get; set; }
    }
}
