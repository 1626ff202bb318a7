/*
 * Holds one line's pixel height and its number, which is kept as text and empty by default.
 */
namespace Brireria.Base.Utils.Models
{
    public class LineInfo
    {
        /// <summary>
        /// 行高，单位像素px
        /// </summary>
        public double LineHeight { get; set; }

        public string LineNumber { get; set; } = string.Empty;
    }
}
