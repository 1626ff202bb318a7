/*
 * A named group of layout regions; each region gives position and size as percentages of the
 * program's width and height, and a new group starts with an empty region list.
 */
using System.Collections.Generic;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// 一组布局边框（默认或自定义），Name 为组名。
    /// </summary>
    public class LayoutBorderModel
    {
        public string Name { get; set; }

        public List<LayoutBorder> LayoutBorders { get; set; } = new List<LayoutBorder>();
    }

    /// <summary>
    /// 布局中的一个区域（窗口边框）。
    /// </summary>
    public class LayoutBorder
    {
        /// <summary>区域位置与大小，占节目宽/高的百分比（0-100）</summary>
        public double PercentX { get; set; }

        public double PercentY { get; set; }

        public double PercentWidth { get; set; }

        public double PercentHeight { get; set; }
    }
}
