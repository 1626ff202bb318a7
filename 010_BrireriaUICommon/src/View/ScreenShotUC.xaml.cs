/*
 * Lays out screenshot tiles and handles the controls of a single screenshot view. DynamicGridPanel
 * places up to nine children in fixed patterns picked by the child count. ScreenShotUC handles the
 * volume, brightness and color temperature buttons. Each one switches the
 * SingleScreenShotViewModel into the matching mode, loads the current value into a slider and
 * opens one shared popup positioned from the clicked button. Releasing a slider pushes its value
 * back to the view model. Clicking a tile publishes its Sn through MessageCenter, and the screen
 * control button navigates to MonitorHomeSettingDetails and closes the popup.
 */
using Base.MessageCenter;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.Helper;
using Brireria.UI.Common.ViewModel.Child;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using Panel = System.Windows.Controls.Panel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// A panel that divides its whole area among its children in rows of equal height, with the
    /// pattern chosen by how many children there are. Counts 1 to 9 have their own layouts.
    /// </summary>
    public class DynamicGridPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            if (InternalChildren.Count == 0)
            {
                return new(0, 0);
            }

            // Children are never measured here. The panel asks for the whole available size
            // whenever it has any children and leaves sizing to ArrangeOverride.
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (InternalChildren.Count == 0)
            {
                return finalSize;
            }

            // Every child is arranged using the same total count, so adding or removing one child
            // moves all the others.
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                SetRect(i, child, InternalChildren.Count, finalSize.Width, finalSize.Height);
            }

            return finalSize;
        }

        /// <summary>
        /// Computes one child's rectangle from its index and the child count. A cell starts as the
        /// full panel at the origin. A count above 9 matches no case, so every child gets that full
        /// rectangle and they overlap.
        /// </summary>
        private static void SetRect(int index, UIElement uIElement, int count, double width, double height)
        {
            double left = 0;
            double top = 0;
            double childWidth = width;
            double childHeight = height;

            switch (count)
            {
                case 1:
                    break;
                // Two children stack as the top and bottom halves.
                case 2:
                    childHeight = height / 2;
                    if (index == 0)
                    {

                    }
                    else if (index == 1)
                    {
                        top = height / 2;
                    }

                    break;
                // Three children: the first spans the whole top half, and the other two split the
                // bottom half into left and right.
                case 3:
                    childWidth = width / 2;
                    childHeight = height / 2;
                    if (index == 0)
                    {
                        childWidth = width;
                    }
                    else if (index == 1)
                    {
                        top = height / 2;
                    }
                    else if (index == 2)
                    {
                        left = width / 2;
                        top = height / 2;
                    }

                    break;
                // Four children form a 2 by 2 grid in reading order.
                case 4:
                    childWidth = width / 2;
                    childHeight = height / 2;
                    if (index == 0)
                    {

                    }
                    else if (index == 1)
                    {
                        left = width / 2;
                    }
                    else if (index == 2)
                    {
                        top = height / 2;
                    }
                    else if (index == 3)
                    {
                        left = width / 2;
                        top = height / 2;
                    }

                    break;
                // Five children: two halves on top and three thirds on the bottom. For a 1200 by
                // 600 panel, index 3 gets left 400, top 300 and size 400 by 300.
                case 5:
                    childWidth = width / 3;
                    childHeight = height / 2;

                    switch (index)
                    {
                        case 0:
                            childWidth = width / 2;
                            break;
                        case 1:
                            left = width / 2;
                            childWidth = width / 2;
                            break;
                        case 2:
                            top = height / 2;
                            break;
                        case 3:
                            left = width / 3;
                            top = height / 2;
                            break;
                        case 4:
                            left = width / 3 * 2;
                            top = height / 2;
                            break;
                    }

                    break;
                // Six children form a 3 by 2 grid, with left offsets that are multiples of the
                // cell width.
                case 6:
                    childWidth = width / 3;
                    childHeight = height / 2;

                    switch (index)
                    {
                        case 0:

                            break;
                        case 1:
                            left = childWidth;
                            break;
                        case 2:
                            left = childWidth * 2;
                            break;
                        case 3:
                            top = height / 2;
                            break;
                        case 4:
                            left = childWidth;
                            top = height / 2;
                            break;
                        case 5:
                            left = childWidth * 2;
                            top = height / 2;
                            break;
                    }

                    break;
                // Seven children: three thirds on top and four quarters below. Index 6 starts at
                // three quarters of the width.
                case 7:
                    childWidth = width / 4;
                    childHeight = height / 2;

                    switch (index)
                    {
                        case 0:
                            childWidth = width / 3;
                            break;
                        case 1:
                            left = width / 3;
                            childWidth = width / 3;
                            break;
                        case 2:
                            left = width / 3 * 2;
                            childWidth = width / 3;
                            break;
                        case 3:
                            top = height / 2;
                            break;
                        case 4:
                            left = width / 4;
                            top = height / 2;
                            break;
                        case 5:
                            left = width / 2;
                            top = height / 2;
                            break;
                        case 6:
                            left = width / 4 * 3;
                            top = height / 2;
                            break;
                    }

                    break;
                // Eight children form a 4 by 2 grid in reading order.
                case 8:
                    childWidth = width / 4;
                    childHeight = height / 2;

                    switch (index)
                    {
                        case 0:

                            break;
                        case 1:
                            left = childWidth;
                            break;
                        case 2:
                            left = childWidth * 2;
                            break;
                        case 3:
                            left = childWidth * 3;
                            break;
                        case 4:
                            top = height / 2;
                            break;
                        case 5:
                            left = childWidth;
                            top = height / 2;
                            break;
                        case 6:
                            left = childWidth * 2;
                            top = height / 2;
                            break;
                        case 7:
                            left = childWidth * 3;
                            top = height / 2;
                            break;
                    }

                    break;
                // Nine children form a 3 by 3 grid, with offsets that are multiples of the cell
                // width and height.
                case 9:
                    childWidth = width / 3;
                    childHeight = height / 3;

                    switch (index)
                    {
                        case 0:

                            break;
                        case 1:
                            left = childWidth;
                            break;
                        case 2:
                            left = childWidth * 2;
                            break;
                        case 3:
                            top = childHeight;
                            break;
                        case 4:
                            left = childWidth;
                            top = childHeight;
                            break;
                        case 5:
                            left = childWidth * 2;
                            top = childHeight;
                            break;
                        case 6:
                            top = childHeight * 2;
                            break;
                        case 7:
                            left = childWidth;
                            top = childHeight * 2;
                            break;
                        case 8:
                            left = childWidth * 2;
                            top = childHeight * 2;
                            break;
                    }

                    break;
            }

            // Cells are placed at absolute positions inside the panel, with no gaps or margins
            // between them.
            uIElement.Arrange(new(left, top, childWidth, childHeight));
        }
    }

    /// <summary>
    /// ScreenShotUC.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenShotUC : LifecycleUserControl
    {
        public ScreenShotUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The volume mode flags are set before the slider value is copied from AudioValue,
        /// truncated to int. RefreshBrightnessSliderEnabled runs after both, so it sees volume
        /// mode.
        /// </summary>
        private void VolumeImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ImageButton imageButton)
            {
                if (DataContext is SingleScreenShotViewModel viewModel)
                {
                    viewModel.IsSetVolume = true;
                    viewModel.IsColorTemperature = false;
                    viewModel.SliderValue = (int)viewModel.AudioValue;
                    viewModel.RefreshBrightnessSliderEnabled();

                    // An icon is replaced only when its resource exists. Otherwise the slider
                    // keeps the icons set by the previous mode.
                    if (ResourceDictionaryManager.GetResourceObj<ImageSource>("VolumeIconDrawingImage") is { } volumeSource)
                    {
                        myImageSlider.DefaultLeftIcon = volumeSource;
                    }
                    if (ResourceDictionaryManager.GetResourceObj<ImageSource>("MinVolumeIconDrawingImage") is { } minVolumeSource)
                    {
                        myImageSlider.MinThumbImage = minVolumeSource;
                    }

                    textBlock_ScreenShot.Text = ResourceDictionaryManager.GetResource("ScreenShotText_Volume");
                    toolTipPopup.PlacementTarget = imageButton;
                    // Horizontal offset for the placement callback. It starts at -103 for volume,
                    // and each unsupported feature (audio, color temperature) subtracts another
                    // 32. With neither supported it is -167.
                    double offsetX = -70d - 33;
                    if (!viewModel.IsSupportAudio)
                    {
                        offsetX += -32;
                    }
                    if (!viewModel.IsSupportColorTemperature)
                    {
                        offsetX += -32;
                    }
                    // Custom placement uses the callback built by PopupPlacementHelper with this
                    // control as reference. Setting IsOpen keeps an already open popup open but
                    // moves it to the new button.
                    toolTipPopup.Placement = PlacementMode.Custom;
                    toolTipPopup.CustomPopupPlacementCallback = PopupPlacementHelper.CreatePositionAboveCallback(offsetX, 0d, this);
                    toolTipPopup.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Brightness mode is the state with both flags false. The slider is loaded from
        /// BrightnessValue, truncated to int.
        /// </summary>
        private void BrightnessImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ImageButton imageButton)
            {
                if (DataContext is SingleScreenShotViewModel viewModel)
                {
                    viewModel.IsSetVolume = false;
                    viewModel.IsColorTemperature = false;
                    viewModel.SliderValue = (int)viewModel.BrightnessValue;
                    viewModel.RefreshBrightnessSliderEnabled();

                    if (ResourceDictionaryManager.GetResourceObj<ImageSource>("BrightnessIconDrawingImage") is { } brightnessSource)
                    {
                        myImageSlider.DefaultLeftIcon = brightnessSource;
                    }
                    if (ResourceDictionaryManager.GetResourceObj<ImageSource>("MinBrightnessIconDrawingImage") is { } minBrightnessSource)
                    {
                        myImageSlider.MinThumbImage = minBrightnessSource;
                    }

                    textBlock_ScreenShot.Text = ResourceDictionaryManager.GetResource("Control_Light");
                    toolTipPopup.PlacementTarget = imageButton;
                    // Base offset -138. With audio unsupported and color temperature supported it
                    // becomes -170.
                    double offsetX = -105d - 33;
                    if (!viewModel.IsSupportAudio)
                    {
                        offsetX += -32;
                    }
                    if (!viewModel.IsSupportColorTemperature)
                    {
                        offsetX += -32;
                    }
                    toolTipPopup.Placement = PlacementMode.Custom;
                    toolTipPopup.CustomPopupPlacementCallback = PopupPlacementHelper.CreatePositionAboveCallback(offsetX, 0d, this);
                    toolTipPopup.IsOpen = true;
                }
            }

        }

        /// <summary>
        /// Color temperature mode uses its own slider and the ColorTemperature property instead of
        /// SliderValue. The shared slider's icons and RefreshBrightnessSliderEnabled are not
        /// touched here.
        /// </summary>
        private void ColorTemperatureImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ImageButton imageButton)
            {
                if (DataContext is SingleScreenShotViewModel viewModel)
                {
                    viewModel.IsSetVolume = false;
                    viewModel.IsColorTemperature = true;
                    viewModel.ColorTemperature = viewModel.ColorTemperatureValue;

                    // The slider is disabled while the view model reports adaptive mode. This is
                    // checked only when the button is clicked.
                    colorTemperatureSlider.IsEnabled = !viewModel.IsAdaptiveMode;

                    textBlock_ScreenShot.Text = ResourceDictionaryManager.GetResource("Control_ColorTemperature");
                    toolTipPopup.PlacementTarget = imageButton;
                    // Base offset -170, lowered by 32 for each unsupported feature.
                    double offsetX = -137d - 33;
                    if (!viewModel.IsSupportAudio)
                    {
                        offsetX += -32;
                    }
                    if (!viewModel.IsSupportColorTemperature)
                    {
                        offsetX += -32;
                    }
                    toolTipPopup.Placement = PlacementMode.Custom;
                    toolTipPopup.CustomPopupPlacementCallback = PopupPlacementHelper.CreatePositionAboveCallback(offsetX, 0d, this);
                    toolTipPopup.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Commits the slider on mouse release: one SetSliderValue call per mouse-up, not one per
        /// value change while dragging.
        /// </summary>
        private void Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is SingleScreenShotViewModel viewModel)
            {
                viewModel.SetSliderValue();
            }
        }

        /// <summary>
        /// Same release-time commit for the color temperature slider, through
        /// SetColorTemperatureValue.
        /// </summary>
        private void ColorSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is SingleScreenShotViewModel viewModel)
            {
                viewModel.SetColorTemperatureValue();
            }
        }

        /// <summary>
        /// Only a Border whose data is a DeviceModelScreenShotInfo reacts. The event is not marked
        /// handled, so the click still reaches the tile's own handlers.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is DeviceModelScreenShotInfo deviceInfo)
            {
                // The tile's Sn is published under "ScreenShotSelectDevice" at DataBind priority.
                MessageCenter.Instance.Publish("ScreenShotSelectDevice", new MessageEventArgs("ScreenShotSelectDevice", deviceInfo.Sn), DispatcherPriority.DataBind);
            }
        }

        private void GoScreenControl_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<string, object> pageParams = new Dictionary<string, object>()
            {
                { "ViewType", MonitorHomeSettingDetailsViewType.ScreenState },
            };
            // When MonitorHomeSettingRouter is null nothing navigates, but the popup is still
            // closed below.
            RouterManager.Instance.MonitorHomeSettingRouter?.NavigateTo(MonitorHomeSettingNavigationRouterName.MonitorHomeSettingDetails, pageParams);

            toolTipPopup.IsOpen = false;
        }
    }
}
