// Stand-in for the VirtualizingWrapPanel library (namespace WpfToolkit.Controls), which no registry
// here serves: an ItemsControl that lays its items out in wrapping rows, which is what
// VirtualizingWrapPanelGrid uses (the real panel also virtualizes; this one lays out every item).
using System.Windows;
using System.Windows.Controls;

namespace WpfToolkit.Controls
{
    public class VirtualizingItemsControl : ItemsControl
    {
        public VirtualizingItemsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }

        public bool CanContentScroll
        {
            get => ScrollViewer.GetCanContentScroll(this);
            set => ScrollViewer.SetCanContentScroll(this, value);
        }
    }
}
