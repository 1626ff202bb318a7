/*
 * Drop-target adorners for the device tree that differ only in the pen they assign after the base
 * constructor runs: a solid pen 2 units wide. Both dark variants use the same colour, and the
 * light insertion line uses another. DarkInsideDropTargetAdorner derives from the light inside
 * adorner, so it keeps that class's drawing and replaces only the pen.
 */
using System.Windows;
using System.Windows.Media;
using Brireria.Bll.Model.Device;
using GongSolutions.Wpf.DragDrop;

namespace Brireria.UI.Device.Models
{
    // 设备树拖放时的目标提示，按主题取线条颜色：Inside 框住目标分组（拖入；浅色主题即 BLL 的 LightInsideDropTargetAdorner），BeforeAfter 在目标前后画插入线。

    public class DarkInsideDropTargetAdorner : LightInsideDropTargetAdorner
    {
        public DarkInsideDropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
            // Assigned after base(...), so this pen is the one in place once construction ends.
            Pen = new Pen(new SolidColorBrush(Color.FromRgb(0x5C, 0x9D, 0xFF)), 2);
        }
    }

    public class LightBeforeAfterDropTargetAdorner : DropTargetInsertionAdorner
    {
        public LightBeforeAfterDropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
            Pen = new Pen(new SolidColorBrush(Color.FromRgb(0x1E, 0x6F, 0xFF)), 2);
        }
    }

    public class DarkBeforeAfterDropTargetAdorner : DropTargetInsertionAdorner
    {
        public DarkBeforeAfterDropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
            Pen = new Pen(new SolidColorBrush(Color.FromRgb(0x5C, 0x9D, 0xFF)), 2);
        }
    }
}
