/*
 * Drives a network-check panel and binds its title, message, image and image geometry to the view.
 * The host supplies the request parameters through SetNetworkCheckInfo and a connection-type code
 * through SetStatus or CurrentStatusAction. When the control loads, or when ReCheckUrlCommand
 * runs, the stored parameters go to NetWorkService, and its callback turns the result into visuals
 * through SetImage. The success or failure artwork comes from _currentUiStatus, which only
 * SetStatus assigns, so SetStatus should run before a result arrives. Otherwise the callback sees
 * the enum's default value.
 */
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.MonitorControl.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Windows;
using System.Windows.Media;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class NetworkCheckViewModel: LifecycleViewModelBase
    {
        /// <summary>
        /// Raw connection-type code last received from the host. OnReCheckUrl replays it through
        /// SetStatus.
        /// </summary>
        private int _currentStatus;
        /// <summary>
        /// Chosen by SetStatus from the raw code. The check callback reads it to decide which
        /// artwork family to show.
        /// </summary>
        private NetworkCheckStatus _currentUiStatus;
        /// <summary>
        /// Stays null until SetNetworkCheckInfo runs. It is passed to the service as is, even when
        /// null.
        /// </summary>
        private NetworkCheckInfo networkCheckInfo;

        /// <summary>
        /// Set to ChangeStatus in the constructor, so invoking it only records the code and does
        /// not touch Title.
        /// </summary>
        public Action<int> CurrentStatusAction { get;  set; }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _info;
        public string Info
        {
            get => _info;
            set => SetProperty(ref _info, value);
        }

        /// <summary>
        /// Starts true so the view shows loading until the first callback, and every callback path
        /// clears it.
        /// </summary>
        private bool _isLoading = true;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        /// <summary>
        /// 42 is the width of the Error layout. SetImage switches between 42 and 48.
        /// </summary>
        private double _imageWdith = 42d;
        public double ImageWdith
        {
            get => _imageWdith;
            set => SetProperty(ref _imageWdith, value);
        }
        private Thickness _imageMargin = new Thickness(0d);
        public Thickness ImageMargin
        {
            get => _imageMargin;
            set => SetProperty(ref _imageMargin, value);
        }

        private ImageSource _infoImageSource;
        public ImageSource InfoImageSource
        {
            get => _infoImageSource;
            set => SetProperty(ref _infoImageSource, value);
        }

        /// <summary>
        /// Each read builds a new DelegateCommand, and the string argument is never used.
        /// </summary>
        public System.Windows.Input.ICommand ReCheckUrlCommand => new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<string>(OnReCheckUrl);

        /// <summary>
        /// Before re-running the check with the stored parameters, this re-applies the stored code
        /// via SetStatus. That way a code pushed earlier through CurrentStatusAction finally
        /// updates Title and _currentUiStatus.
        /// </summary>
        private void OnReCheckUrl(string obj)
        {
            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-重新检测: uiStatus={_currentUiStatus}, type={networkCheckInfo?.Type}, address={networkCheckInfo?.Address}");
            IsLoading = true;
            SetStatus(_currentStatus);
            CheckNetDetectionInfo(networkCheckInfo);
        }

        public NetworkCheckViewModel() {
            CurrentStatusAction = ChangeStatus;        
        }

        /// <summary>
        /// The request uses whatever SetNetworkCheckInfo stored before load. If nothing was stored,
        /// it uses null.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();
            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-控件加载触发检测: uiStatus={_currentUiStatus}, type={networkCheckInfo?.Type}, address={networkCheckInfo?.Address}");
            CheckNetDetectionInfo(networkCheckInfo);
        }
        /// <summary>
        /// Replaces the stored parameters with a new object but does not start a check.
        /// </summary>
        public void SetNetworkCheckInfo(int type, string address)
        {
            networkCheckInfo = new NetworkCheckInfo();
            networkCheckInfo.Type= type;
            networkCheckInfo.Address = address;
            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-设置检测参数: type={type}, address={address}");
        }
        /// <summary>
        /// Example: with IsSuccess true, StateCode 3 and _currentUiStatus WiFi, the callback calls
        /// SetImage(WiFi, false), which shows the WiFi failure image, the Network_CheckFail text
        /// and width 48. A null result or IsSuccess false shows the Error layout. When Data is
        /// null, only a warning is logged and the visuals keep their previous values.
        /// </summary>
        private void CheckNetDetectionInfo(NetworkCheckInfo networkCheckInfo)
        {
            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-发起请求: uiStatus={_currentUiStatus}, type={networkCheckInfo?.Type}, address={networkCheckInfo?.Address}");
            // The parameter hides the field. The callback reads _currentUiStatus when it runs, not
            // when the request was sent.
            NetWorkService.Instance.CheckNetDetectionInfo(networkCheckInfo, async (result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    if (result.Data != null)
                    {
                        if (result.Data.StateCode == 0)
                        {
                            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-通过: StateCode=0, uiStatus={_currentUiStatus}");
                            SetImage(_currentUiStatus, true);
                        }
                        else
                        {
                            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-未通过: StateCode={result.Data.StateCode}, uiStatus={_currentUiStatus}");
                            SetImage(_currentUiStatus, false);
                        }
                    }
                    else
                    {
                        NLogHelper.LogWarn(LogModuleType.MonitorScreen, "网络检测-接口成功但 Data 为空: " + result.Message);
                    }
                }
                else
                {
                    NLogHelper.LogWarn(LogModuleType.MonitorScreen, "网络检测-请求失败: " + (result == null ? "回调结果为 null" : result.Message));
                    // The Error case in SetImage ignores isSuccess, so true here does not matter.
                    SetImage(NetworkCheckStatus.Error, true);
                }
                IsLoading = false;
            });
        }

        

        /// <summary>
        /// Only records the code and logs it. Title and _currentUiStatus wait for the next
        /// SetStatus call.
        /// </summary>
        private void ChangeStatus(int status)
        {
            _currentStatus = status;
            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-ChangeStatus: status={status}");
        }
        /// <summary>
        /// Maps the code 0 to wired-disconnected, 1 to online, 2 to WiFi and 5 to 4G. Any other
        /// code, for example 3 or 4, falls back to wired-disconnected.
        /// </summary>
        public void SetStatus(int status)
        {
            _currentStatus = status;
            NLogHelper.LogInfo(LogModuleType.MonitorScreen, $"网络检测-更新连接类型状态: status={status}");
            switch (status)
            {
                case 0:
                    Title = ResourceDictionaryManager.GetResource("Monitor_WireDisConnected");
                    _currentUiStatus = NetworkCheckStatus.WireDisConnected;
                    break;
                case 1:
                    Title = ResourceDictionaryManager.GetResource("Control_OnLine");
                    _currentUiStatus = NetworkCheckStatus.OnLine;
                    break;
                case 2:
                    Title = ResourceDictionaryManager.GetResource("Control_WiFi");
                    _currentUiStatus = NetworkCheckStatus.WiFi;
                    break;
                case 5:
                    Title = ResourceDictionaryManager.GetResource("Control_4GNetwork");
                    _currentUiStatus = NetworkCheckStatus.FourG;
                    break;
                default:
                    Title = ResourceDictionaryManager.GetResource("Monitor_WireDisConnected");
                    _currentUiStatus = NetworkCheckStatus.WireDisConnected;
                    break;
            }
        }




        /// <summary>
        /// WireDisConnected always shows the failure text and Error always shows the error text,
        /// whatever isSuccess is. Only OnLine, WiFi and FourG choose between success and failure
        /// artwork.
        /// </summary>
        private void SetImage(NetworkCheckStatus networkCheckStatus,bool isSuccess = true)
        {
            switch (networkCheckStatus)
            {
                case NetworkCheckStatus.WireDisConnected:
                    InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_WireDisConnected");
                    Info=ResourceDictionaryManager.GetResource("Network_CheckFail");
                    break;
                case NetworkCheckStatus.OnLine:
                    if (isSuccess)
                    {
                        InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_OnLineSuccess");
                        Info = ResourceDictionaryManager.GetResource("Network_CheckSuccess");
                    }
                    else
                    {
                        Info = ResourceDictionaryManager.GetResource("Network_CheckFail");
                        InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_OnLineFail");
                    }
                    break;
                case NetworkCheckStatus.WiFi:
                    if (isSuccess)
                    {
                        InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_WiFiSuccess");
                        Info = ResourceDictionaryManager.GetResource("Network_CheckSuccess");
                    }
                    else
                    {
                        Info = ResourceDictionaryManager.GetResource("Network_CheckFail");
                        InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_WiFiFail");
                    }
                    break;
                case NetworkCheckStatus.FourG:
                    if (isSuccess)
                    {
                        InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_FourGSuccess");
                        Info = ResourceDictionaryManager.GetResource("Network_CheckSuccess");
                    }
                    else
                    {
                        Info = ResourceDictionaryManager.GetResource("Network_CheckFail");
                        InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_FourGFail");
                    }
                    break;
                case NetworkCheckStatus.Error:
                    InfoImageSource = ResourceDictionaryManager.GetResourceObj<ImageSource>("CheckNetwork_Error");
                    Info=ResourceDictionaryManager.GetResource("Network_CheckError");
                    break;
            }
            // Runs after the switch for every status, including values that no case matched. Error
            // gets width 42 with zero margin, and every other status gets width 48 with margins of
            // 5 on the left and bottom.
            if(networkCheckStatus== NetworkCheckStatus.Error)
            {
                ImageWdith= 42d;
                ImageMargin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                ImageWdith = 48d;
                ImageMargin = new Thickness(5, 0, 0, 5);
            }
        }
    }
}
