/*
 * Code-behind for the dialog where the user picks or types a custom input resolution, which is
 * then fitted to the HDMI limits of the current input source. When a width or height box loses
 * focus, its value is compared with the one captured when it gained focus. If the value changed
 * and no entry in the resolution list matches, CalculateFrameRate clamps the edited side and trims
 * the refresh-rate list. The two before-focus fields are the only state the window keeps itself;
 * everything else is read from and written to the InputSourceControlVM held in DataContext.
 */
using Brireria.Base.Log;
using Base.TimingCalculations;
using brireria.Core.Device.Control.VideoSource.Model;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 在主界面左下角设置各个信号输入的分辨率（输入源列表的分辨率选择下拉框的【自定义】选项打开的分辨率设置窗口View）
    /// </summary>
    public partial class ResolutionSetView : MaskWindow
    {
        /// <summary>
        /// 宽度输入框获取焦点前的值（用于检测是否有改变）
        /// </summary>
        private int? _widthValueBeforeFocus = null;

        /// <summary>
        /// 高度输入框获取焦点前的值（用于检测是否有改变）
        /// </summary>
        private int? _heightValueBeforeFocus = null;

        public ResolutionSetView()
        {
            InitializeComponent();
            // 每次构造 View 时输出一次当前 DataContext 身份
            if (DataContext is InputSourceControlVM hintVm)
            {
                // The DataContext may not be assigned yet at construction, so both branches only
                // log and nothing else depends on it here.
                NLogHelper.LogInfo($"[ResolutionSetDialog][Ctor] session={hintVm.ResolutionSetDialogSessionId}, isInner={hintVm.IsInner}");
            }
            else
            {
                NLogHelper.LogInfo("[ResolutionSetDialog][Ctor] session=<null-DataContext-yet>");
            }

            if (comboBox_resolution != null)
            {
                // Choosing the top item in the combo box calls OnTopItemSelected, which puts the
                // stored custom resolution back as the selection.
                comboBox_resolution.TopItemSelected += OnTopItemSelected;
            }
        }

        /// <summary>
        /// 点击确认按钮 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is InputSourceControlVM inputSourceConfigViewModel)
            {
                NLogHelper.LogInfo($"[ResolutionSetDialog][ConfirmClick] session={inputSourceConfigViewModel.ResolutionSetDialogSessionId}, isInner={inputSourceConfigViewModel.IsInner}, selectSourceIndex={inputSourceConfigViewModel.InputSourceInfo.SelectSourceModel?.Index}, selectResolution={inputSourceConfigViewModel.InputSourceInfo.SelectResolution}, frameRate={inputSourceConfigViewModel.InputSourceInfo.FrameRateStr}");
                // Confirm does not close the window itself; it stores OnCloseDialogAction on
                // InputSourceInfo, leaving the closing to whoever invokes CloseDialogAction.
                inputSourceConfigViewModel.InputSourceInfo.CloseDialogAction = OnCloseDialogAction;
            }
        }
        /// <summary>
        /// 点击取消按钮 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is InputSourceControlVM inputSourceConfigViewModel)
            {
                NLogHelper.LogInfo($"[ResolutionSetDialog][CloseClick] session={inputSourceConfigViewModel.ResolutionSetDialogSessionId}, isInner={inputSourceConfigViewModel.IsInner}");
            }
            // Cancel closes at once through the same method the confirm callback uses, so every
            // close writes one CloseDialogAction log entry.
            OnCloseDialogAction();
        }

        //右上角 × 关闭窗口
        private void OnCloseDialogAction()
        {
            if (DataContext is InputSourceControlVM inputSourceConfigViewModel)
            {
                NLogHelper.LogInfo($"[ResolutionSetDialog][CloseDialogAction] session={inputSourceConfigViewModel.ResolutionSetDialogSessionId}, isInner={inputSourceConfigViewModel.IsInner}");
            }
            // 普通关闭
            Close();
        }

        private void OnTopItemSelected(object? sender, EventArgs e)
        {
            // With no stored custom resolution the selection is left unchanged.
            if (DataContext is InputSourceControlVM vm && vm.InputSourceInfo.CustomResolution != null)
            {
                vm.InputSourceInfo.SelectResolution = vm.InputSourceInfo.CustomResolution;
            }
        }

        #region 窗口的显示与隐藏
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement)?.Focus();
            // A mouse-down on the outer grid closes the dialog even if the focus move before it
            // does not succeed.
            Close();
        }
        private void ContentGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on a focusable control keeps that control's own focus handling; only clicks
            // on non-focusable parts of the content try to move focus onto the content grid.
            if (e.OriginalSource is UIElement uielement && uielement.Focusable)
            {
                return;
            }
            (sender as UIElement)?.Focus();
        }
        #endregion

        #region 自定义宽高分辨率
        /// <summary>
        /// 宽度输入框(自定义分辨率)失去焦点时的事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputSourceInfo_WidthLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is not InputSourceControlVM inputSourceConfigViewModel)
            {
                return;
            }

            // 如果获取焦点后没变化则不走后面逻辑
            if (_widthValueBeforeFocus != null && _widthValueBeforeFocus!.Value == inputSourceConfigViewModel.InputSourceInfo.CustomerWidth)
            {
                return;
            }

            // 先检查分辨率是否存在
            if (IsExsitResolution())
            {
                return;
            }

            // Passing true makes CalculateFrameRate write back only the width.
            CalculateFrameRate(true);
        }

        /// <summary>
        /// 高度输入框(自定义分辨率)失去焦点时的事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputSourceInfo_HeightLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is not InputSourceControlVM inputSourceConfigViewModel)
            {
                return;
            }

            // 如果获取焦点后没变化则不走后面逻辑
            if (_heightValueBeforeFocus != null && _heightValueBeforeFocus!.Value == inputSourceConfigViewModel.InputSourceInfo.CustomerHeight)
            {
                return;
            }

            // 先检查分辨率是否存在
            if (IsExsitResolution())
            {
                return;
            }

            // Passing false makes CalculateFrameRate write back only the height.
            CalculateFrameRate(false);
        }

        /// <summary>
        /// 宽度输入框获取焦点时记录宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputSourceInfo_WidthGotFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is InputSourceControlVM inputSourceConfigViewModel)
            {
                // This snapshot is what the LostFocus handler compares against to tell whether the
                // width really changed.
                _widthValueBeforeFocus = inputSourceConfigViewModel.InputSourceInfo.CustomerWidth;
            }
        }

        /// <summary>
        /// 高度输入框获取焦点时记录高度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputSourceInfo_HeightGotFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is InputSourceControlVM inputSourceConfigViewModel)
            {
                // This snapshot is what the LostFocus handler compares against to tell whether the
                // height really changed.
                _heightValueBeforeFocus = inputSourceConfigViewModel.InputSourceInfo.CustomerHeight;
            }
        }

        /// <summary>
        /// Casts DataContext directly, so it must be an InputSourceControlVM. For a V1 capability
        /// set, a source whose IsInside is false returns false at once, while a null
        /// SelectSourceModel does not. For 1920 and 1080 the pattern accepts "1920x1080@60" but
        /// rejects "11920x1080" and "1920x10800".
        /// </summary>
        public bool IsExsitResolution()
        {
            var vm = (InputSourceControlVM)DataContext;
            // 判断是否是输入源版本能力集
            if (vm.InputSourceInfo.Version == InputSourceVersion.V1)
            {
                // 判断是否是内插输入源
                if (!vm.InputSourceInfo.SelectSourceModel?.IsInside ?? false)
                {
                    return false;
                }
            }

            // Match on digit boundaries: 1920x1080 also matches any entry containing that text, such
            // as one with a suffix; the first match wins.
            var resolution = vm.InputSourceInfo.InResolutionsList.FirstOrDefault(x => Regex.IsMatch(x, $@"(?<!\d){vm.InputSourceInfo.CustomerWidth}x{vm.InputSourceInfo.CustomerHeight}(?!\d)"));

            if (resolution != null)
            {
                // The matched list text becomes the selection, so any suffix in that entry is kept
                // rather than the bare typed size.
                vm.InputSourceInfo.SelectResolution = resolution;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检测用户输入的宽高分辨率是否合理，如果不合理则修改以后展示到页面输入框
        /// </summary>
        /// <param name="isWidth">true代表改变的是宽度(width)，false代表改变的是高度（height）</param>
        private void CalculateFrameRate(bool isWidth = false)
        {
            if (DataContext is not InputSourceControlVM inputSourceConfigViewModel)
            {
                return;
            }

            // Clamping runs only for a V2 capability set in custom resolution mode; in every other
            // case the typed value stays as entered.
            if (inputSourceConfigViewModel.InputSourceInfo.Version != InputSourceVersion.V2
                || !inputSourceConfigViewModel.InputSourceInfo.IsCustomResolution)
            {
                return;
            }

            try
            {
                var inputSource = inputSourceConfigViewModel.CurrentInputSourceModel;

                if (inputSource == null)
                {
                    NLogHelper.LogInfo("当前输入源为空");
                    return;
                }
                if (inputSourceConfigViewModel.InputSourceInfo.Version != InputSourceVersion.V2)
                {
                    NLogHelper.LogInfo("当前输入源版本能力集 false");
                    return;
                }
                // 获取输入源的视频信息
                VideoSourceInfo videoSourceInfo = inputSource.VideoSourceInfo;
                // Without HDMI information there are no limits to apply, so the typed size is
                // kept.
                if (videoSourceInfo.HdmiInfo == null)
                {
                    NLogHelper.LogInfo("当前输入源信息为空");
                    return;
                }
                // 是否是内插输入源
                var isInside = inputSourceConfigViewModel.InputSourceInfo.SelectSourceModel?.IsInside;
                var hdmiInfo = videoSourceInfo.HdmiInfo;
                int width = inputSourceConfigViewModel.InputSourceInfo.CustomerWidth;
                int height = inputSourceConfigViewModel.InputSourceInfo.CustomerHeight;
                if (string.IsNullOrEmpty(inputSourceConfigViewModel.InputSourceInfo.FrameRateStr))
                {
                    // The default is written back to the view model so that the parse below and
                    // later calls have a value, taking the first listed rate if there is one and
                    // "60Hz" otherwise.
                    inputSourceConfigViewModel.InputSourceInfo.FrameRateStr = inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList.FirstOrDefault() ?? "60Hz";
                }
                // "59.94Hz" becomes 59.94 and is truncated to 59; text that does not parse throws
                // and is caught below.
                int rate = (int)double.Parse(inputSourceConfigViewModel.InputSourceInfo.FrameRateStr.Replace("Hz", string.Empty));
                // MaxBandWidth is used in CheckResolution as a cap on width times height, a pixel
                // count.
                int bandWidth = hdmiInfo.MaxBandWidth;
                // 根据HDMI信息中的最大像素时钟 & 刷新率计算MAX分辨率 & 刷新率，宽高合理性调整，然后赋值显示在下拉框和输入框中
                CheckResolution(hdmiInfo, bandWidth, isWidth, ref width, ref height);
                // 根据算法，整除像素时钟，刷新率 算MAX分辨率，刷新率，宽高合理性调整，然后赋值显示在下拉框和输入框中
                CheckPixelUpperLimit(hdmiInfo, videoSourceInfo, ref width, ref height, rate, inputSourceConfigViewModel, isWidth);
                // 根据当前输入源的缩放状态（是否开启缩放）调整宽度和高度以符合缩放边界
                var isZoom = inputSourceConfigViewModel.InputSourceInfo.ZoomState;

                // The scale boundary is applied after the size and pixel-clock limits, and only
                // the even rounding follows it.
                ScaleBoundaryHelper.ClampToScaleBoundary(hdmiInfo, ref width, ref height, isZoom);
                // Only the edited side is written back; any change the checks made to the other
                // side is dropped, for example a height clamped while the width was being edited.
                if (isWidth)
                {
                    // CheckEvenNumber rounds an odd value down, so 1921 becomes 1920.
                    inputSourceConfigViewModel.InputSourceInfo.CustomerWidth = CheckEvenNumber(width);
                }
                else
                {
                    inputSourceConfigViewModel.InputSourceInfo.CustomerHeight = CheckEvenNumber(height);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and view-model fields not yet written keep their
                // previous values; FrameRateStr may already have been filled in.
                NLogHelper.LogError("CalculateFrameRate Exception " + ex.Message + "\n" + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// 算法检测像素频率，宽高合理调整
        /// </summary>
        /// <param name="hdmiInfo">HDMI输入信息</param>
        /// <param name="videoSourceInfo">视频源信息</param>
        /// <param name="width">视频源宽度（输入视频分辨率WIDTH）</param>
        /// <param name="height">视频源高度（输入视频分辨率HEIGHT）</param>
        /// <param name="rate">帧率(freq)</param>
        /// <param name="inputSourceConfigViewModel">输入源配置视图模型（界面窗口展示的下拉框等信息）</param>
        /// <param name="isWidth">true表示宽度，false表示高度</param>
        private static void CheckPixelUpperLimit(HdmiInfo hdmiInfo, VideoSourceInfo videoSourceInfo, ref int width, ref int height, int rate
            , InputSourceControlVM inputSourceConfigViewModel, bool isWidth)
        {
            string algorithmType = hdmiInfo.AlgorithmType;
            // A PixelUpperLimit of 0 means no limit was reported, so int.MaxValue is used and in
            // practice no clamping happens.
            int maxPixelClock = hdmiInfo.PixelUpperLimit == 0 ? int.MaxValue : hdmiInfo.PixelUpperLimit;
            int bandWidth = hdmiInfo.MaxBandWidth;
            // 根据分辨率和帧率 计算像素时钟频率
            double pixClock = TimingCalculationsHelper.GetPixClock(width, height, rate, algorithmType);

            // A non-positive pixel clock means the calculation gave no usable result, so sizes and
            // the refresh list are left alone.
            if (pixClock > 0)
            {
                int maxVFreq;
                // When over the limit, the edited side is reduced to the largest value the helper
                // allows for the other side and rate, and a non-positive helper result leaves it
                // unchanged. The maximum refresh rate is then worked out from the adjusted size.
                if (pixClock > maxPixelClock)   // 如果设定的分辨率超过底层像素最大，需要调整宽高和刷新率
                {
                    if (isWidth)    // 修改宽度
                    {
                        var widthTemp = TimingCalculationsHelper.GetMaxHPixs(height, rate, maxPixelClock, bandWidth, algorithmType);
                        if (widthTemp > 0)
                        {
                            width = widthTemp;
                        }
                    }
                    else    // 修改高度
                    {
                        var heightTemp = TimingCalculationsHelper.GetMaxVPixs(width, rate, maxPixelClock, bandWidth, algorithmType);

                        if (heightTemp > 0)
                        {
                            height = heightTemp;
                        }
                    }
                    // 根据宽高信息 计算最大刷新率
                    maxVFreq = TimingCalculationsHelper.GetMaxVFreq(width, height, maxPixelClock, bandWidth, algorithmType);
                }
                else
                {
                    // 根据底层的像素时钟上限计算最大刷新率
                    maxVFreq = TimingCalculationsHelper.GetMaxVFreq(width, height, maxPixelClock, bandWidth, algorithmType);
                }

                // 刷新下拉帧率列表
                UpdateRatePfs(inputSourceConfigViewModel, maxVFreq);
            }
        }

        /// <summary>
        /// 检测宽高分辨率是否在支持范围内
        /// </summary>
        /// <param name="hdmiInfo">指定的 HDMI 信息对象，用于获取最大宽度和高度的限制</param>
        /// <param name="bandWidth">底层的最大像素频率</param>
        /// <param name="isWidth">true表示宽度，false表示高度</param>
        /// <param name="width">输入为视频源宽度（输入视频分辨率WIDTH），输出为满足硬件指标&&目标重传宽度</param>
        /// <param name="height">输入为视频源高度（输入视频分辨率HEIGHT），输出为满足硬件指标&&目标重传高度</param>
        private static void CheckResolution(HdmiInfo hdmiInfo, int bandWidth, bool isWidth, ref int width, ref int height)
        {
            // A zero bound from HDMI counts as unspecified and falls back to the 16 to 4096 range;
            // for example a width of 5000 becomes 4096 and a width of 8 becomes 16.
            int maxHorizonResolution = hdmiInfo.MaxWidth == 0 ? 4096 : hdmiInfo.MaxWidth;
            width = width > maxHorizonResolution ? maxHorizonResolution : width;
            int minHorizonResolution = hdmiInfo.MinWidth == 0 ? 16 : hdmiInfo.MinWidth;
            width = width < minHorizonResolution ? minHorizonResolution : width;
            int maxVerticalResolution = hdmiInfo.MaxHeight == 0 ? 4096 : hdmiInfo.MaxHeight;
            height = height > maxVerticalResolution ? maxVerticalResolution : height;
            int minVerticalResolution = hdmiInfo.MinHeight == 0 ? 16 : hdmiInfo.MinHeight;
            height = height < minVerticalResolution ? minVerticalResolution : height;

            if (isWidth)
            {
                // Integer division floors the result: with a bandWidth of 8294400 and a height of
                // 2160, a width of 4096 gives 8847360 pixels, which is over the cap, so the width
                // becomes 3840.
                if(width * height > bandWidth)
                {
                    width = bandWidth / height;
                }
            }
            else
            {
                // The same cap applied to the height: with a width of 3840 and the cap above, a
                // height of 2400 becomes 2160.
                if(width * height > bandWidth)
                {
                    height = bandWidth / width;
                }
            }
        }

        /// <summary>
        /// 奇数调整偶数方法
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private static int CheckEvenNumber(int number)
        {
            // Odd values are rounded down, so 1081 becomes 1080.
            if (number % 2 == 0)
            {
                return number;
            }
            else
            {
                return number - 1;
            }
        }

        /// <summary>
        /// 刷新下拉帧率列表方法
        /// </summary>
        /// <param name="inputSourceConfigViewModel">输入源选择界面的VM</param>
        /// <param name="maxVFreq">算出的当前分辨率对应的最大刷新率</param>
        private static void UpdateRatePfs(InputSourceControlVM inputSourceConfigViewModel, int maxVFreq)
        {
            List<string> itemRefreshRemove = [];
            // The first call stores a copy of the full list in InRefreshRateListTemp and filters
            // the live list directly. Later calls rebuild the list from that copy, so rates
            // dropped for a large size come back when the size shrinks.
            if (inputSourceConfigViewModel.InputSourceInfo.InRefreshRateListTemp.Count == 0)
            {
                inputSourceConfigViewModel.InputSourceInfo.InRefreshRateListTemp = [.. inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList];
            }
            else
            {
                inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList = [];
                foreach (var item in inputSourceConfigViewModel.InputSourceInfo.InRefreshRateListTemp)
                {
                    inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList.Add(item);
                }
            }
            // Rates are collected first and removed afterwards, so the list is not changed while
            // it is being walked; for example, with a maxVFreq of 60 the list 30Hz, 60Hz, 120Hz
            // loses 120Hz.
            for (int i = inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList.Count - 1; i >= 0; i--)
            {
                string item = inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList[i];
                if ((int)double.Parse(item.Replace("Hz", "")) > maxVFreq)
                {
                    itemRefreshRemove.Add(item);
                }
            }
            foreach (var item in itemRefreshRemove)
            {
                inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList.Remove(item);
            }
            // If the current rate was removed, the first remaining rate is selected, or an empty
            // string if none remain, and the next CalculateFrameRate then fills it in again.
            if (!inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList.Contains(inputSourceConfigViewModel.InputSourceInfo.FrameRateStr))
            {
                inputSourceConfigViewModel.InputSourceInfo.FrameRateStr = inputSourceConfigViewModel.InputSourceInfo.InRefreshRateList.FirstOrDefault() ?? "";
            }
        }
        #endregion
    }
}
