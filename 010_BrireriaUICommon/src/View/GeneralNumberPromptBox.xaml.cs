/*
 * A numeric prompt window with its own GeneralNumberPromptBoxViewModel that optionally takes an
 * owner's rendered size.
 */
using System.Windows;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    public partial class GeneralNumberPromptBox
    {
        public GeneralNumberPromptBox(Window? owner =null)
        {
            this.InitializeComponent();
            // Without an owner, no owner, resize mode or size is set here.
            if (owner != null)
            {
                Owner = owner;
                ResizeMode = ResizeMode.CanResize;
                Width = owner.ActualWidth;
                Height = owner.ActualHeight;
            }
            this.DataContext = new GeneralNumberPromptBoxViewModel();
        }
    }
} 
