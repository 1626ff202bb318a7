// Stand-in for the VirtualizingWrapPanel library (namespace WpfToolkit.Controls), which no registry
// here serves: an ItemsControl whose items virtualize, which is what VirtualizingWrapPanelGrid uses.
using System.Windows;
using System.Windows.Controls;

namespace WpfToolkit.Controls
{
    public class VirtualizingItemsControl : ItemsControl
    {
        public VirtualizingItemsControl()
        {
            VirtualizingPanel.SetIsVirtualizing(this, true);
            VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
        }

        public bool CanContentScroll
        {
            get => ScrollViewer.GetCanContentScroll(this);
            set => ScrollViewer.SetCanContentScroll(this, value);
        }
    }
}
