/*
 * Keeps a snapshot of the bounds of one canvas's hit-testable children, taken at construction and
 * on each UpdateAllPositions call, and answers point lookups from it. The snapshot does not follow
 * later moves, resizes or additions, so it must be refreshed after the canvas changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.LEDScreen
{
    /// <summary>
    /// 画布子控件位置缓存：记录画布上每个可点中的控件（箱体）所占的矩形，
    /// 拖动绘制时按鼠标坐标直接查出其下的箱体，不必每次移动都做可视树命中测试
    /// </summary>
    public class ControlPositionCache
    {
        private readonly Canvas _canvas;
        private readonly List<KeyValuePair<FrameworkElement, Rect>> _positions = new List<KeyValuePair<FrameworkElement, Rect>>();

        public ControlPositionCache(Canvas canvas)
        {
            _canvas = canvas;
            UpdateAllPositions();
        }

        /// <summary>
        /// 重新读取所有子控件的位置；连线等不可点中的元素不记录
        /// </summary>
        public void UpdateAllPositions()
        {
            _positions.Clear();
            // A null canvas leaves the cache empty, so every lookup then returns null.
            if (_canvas == null)
            {
                return;
            }

            foreach (object child in _canvas.Children)
            {
                if (child is not FrameworkElement element || !element.IsHitTestVisible)
                {
                    continue;
                }

                // Canvas.GetLeft and GetTop return NaN when no position was set; such an element
                // is recorded at 0,0.
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);
                // A control added in this pass has no ActualWidth yet, so the width it was given is used.
                double width = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
                double height = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;
                _positions.Add(new KeyValuePair<FrameworkElement, Rect>(element,
                    new Rect(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, width, height)));
            }
        }

        /// <summary>
        /// 画布坐标处的控件，后加入（位于上层）的优先；没有则返回 null
        /// </summary>
        public FrameworkElement? GetControlAt(Point point)
        {
            // Later children come later in the list, so scanning backwards returns the topmost of
            // overlapping elements. Rect.Contains counts points on an edge as inside.
            for (int i = _positions.Count - 1; i >= 0; i--)
            {
                if (_positions[i].Value.Contains(point))
                {
                    return _positions[i].Key;
                }
            }
            return null;
        }
    }
}
