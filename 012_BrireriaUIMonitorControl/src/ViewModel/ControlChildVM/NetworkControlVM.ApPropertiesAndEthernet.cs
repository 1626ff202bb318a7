/*
 * Exposes the device's wireless access point settings (name, password, on/off, wall, channel,
 * power mode) and its wired Ethernet settings to WPF bindings, reads them through NetWorkService
 * callbacks, and sends Ethernet changes back. Several values come in pairs such as ApPowerMode and
 * ApPowerModeBack, where the Back member holds the value last read from or applied to the device.
 * Ethernet reads go through LoadOnLineInfo, which switches to the UI dispatcher and passes each
 * address through ValidateIPv4OrEmpty before binding it. Ethernet writes go from OnDHCPSet, which
 * validates the fields and may ask the user to confirm, to SetEthernetInfo. AP loading in
 * onLoadAPInfo builds the channel list and then counts four requests in _loadingCount; callbacks
 * call DecrementLoadingCount, and IsAPLoading clears when the count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Control.NetWork;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.Bll.Model.Device;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.Home;
using static Brireria.UI.Common.View.BatchOperationResultBox;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// 网络控制界面
    /// </summary>
    public partial class NetworkControlVM : AbsSettingControlViewModel
    {
        /// <summary>
        /// Set to false at the end of onLoadAPInfo and again by DecrementLoadingCount, so the AP
        /// apply button starts disabled after every reload.
        /// </summary>
        public bool IsAPBtnEnabled
        {
            get { return _isAPBtnEnabled; }
            set { SetProperty(ref _isAPBtnEnabled , value, true); }
        }

        /// <summary>
        /// Reset to false at the start of every onLoadAPInfo call, so the password is hidden again
        /// after each reload.
        /// </summary>
        public bool PWDVisable
        {
            get { return _pwdVisable; }
            set { SetProperty(ref _pwdVisable, value, true); }
        }

        /// <summary>
        /// The setter silently drops any value whose trimmed text is more than 32 bytes in UTF-8,
        /// so the binding keeps the previous name. For example, 10 Chinese characters at 3 bytes
        /// each make 30 bytes and are accepted, while 11 make 33 and are rejected. The stored value
        /// is the untrimmed input.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set 
            {
                //byte 数组大于32
                if (System.Text.Encoding.UTF8.GetBytes(value.Trim()).Length > 32)
                    return;
                SetProperty(ref _name, value, true); 
            }
        }

        public string NameBack
        {
            get { return _nameBack; }
            set { SetProperty(ref _nameBack, value, true); }
        }

        /// <summary>
        /// The pattern matches any character outside space to tilde (0x20–0x7E, printable ASCII).
        /// If RegexHelper reports such a match, the assignment is ignored. For example, "abc é" is
        /// rejected because of the é.
        /// </summary>
        public string PassWord
        {
            get { return _passWord; }
            set
            {
                if (RegexHelper.IsTryMatch(value, "[^\\u0020-\\u007E]"))
                    return;
                SetProperty(ref _passWord, value, true);
            }
        }
        public string PassWordBack
        {
            get { return _passWordBack; }
            set { SetProperty(ref _passWordBack, value, true); }
        }

        public bool IsAPOpen
        {
            get { return _isAPOpen; }
            set { SetProperty(ref _isAPOpen, value, true); }
            
        }
        public bool IsAPOpenBack
        {
            get { return _isAPOpenBack; }
            set { SetProperty(ref _isAPOpenBack, value, true); }
        }

        public bool IsApWallOpen
        {
            get { return _isApWallOpen; }
            set
            {
                SetProperty(ref _isApWallOpen, value, true); }
        }

        public bool IsApWallOpenBack
        {
            get { return _isApWallOpenBack; }
            set { SetProperty(ref _isApWallOpenBack, value, true); }
        }

        /// <summary>
        /// When SetProperty reports a change, both Channel and ChannelBack are reset to the first
        /// entry. For the list built from the device query, that entry is the auto-channel item.
        /// Callers must assign a non-empty collection, because First() throws on an empty one.
        /// </summary>
        public ObservableCollection<MemberValue> ChannelList
        {
            get { return _channelList; }
            set
            {
                if(SetProperty(ref _channelList, value, true))
                {
                    Channel = ChannelBack = _channelList.First();
                }
            }
        }

        /// <summary>
        /// Each non-null selection copies its Mvalue into _channelMValueRecord before it is stored.
        /// Assigning null clears the selection but leaves the recorded value unchanged.
        /// </summary>
        public MemberValue Channel
        {
            get { return _channel; }
            set 
            {
                if (value!=null && value.Mvalue != _channelMValueRecord)
                {
                    _channelMValueRecord = value.Mvalue;
                }
                
                SetProperty(ref _channel, value, true); 
            }
        }

        public MemberValue ChannelBack
        {
            get { return _channelBack; }
            set { SetProperty(ref _channelBack, value, true); }
        }

        public bool IsChannelDisplay
        {
            get { return _isChannelDisplay; }
            set { SetProperty(ref _isChannelDisplay, value, true); }
        }
        public bool IsApPowerDisplay
        {
            get { return _IsApPowerDisplay; }
            set { SetProperty(ref _IsApPowerDisplay, value, true); }
        }

        /// <summary>
        /// OnGetApPowerInfoResult looks up its selection in this list, so the list must be filled
        /// before that callback runs.
        /// </summary>
        public ObservableCollection<MemberValue> ApPowerModeList
        {
            get => _apPowerModeList;
            set => SetProperty(ref _apPowerModeList, value, true);
        }
        public MemberValue ApPowerMode
        {
            get => _apPowerMode;
            set => SetProperty(ref _apPowerMode, value, true);
        }
        public MemberValue ApPowerModeBack
        {
            get => _apPowerModeBack;
            set => SetProperty(ref _apPowerModeBack, value, true);
        }

        public bool IsAPBtnRotating
        {
            get=>_isAPBtnRotating; 
            set=>SetProperty(ref _isAPBtnRotating, value, true);
        }

        /// <summary>
        /// Set to true by onLoadAPInfo and cleared only by DecrementLoadingCount once every counted
        /// AP readback has reported.
        /// </summary>
        public bool IsAPLoading
        {
            get => _isAPLoading;
            set => SetProperty(ref _isAPLoading, value, true);
        }

        public bool IsAPError
        {
            get => _isAPError;
            set => SetProperty(ref _isAPError, value, true);
        }

        public string APErrorMsg
        {
            get => _APErrorMsg;
            set => SetProperty(ref _APErrorMsg, value, true);
        }

        //加载当网络的信息
        private void LoadOnLineInfo() 
        {
            // Does nothing when no device is selected. Otherwise it clears the previous error,
            // shows the loading state and requests the Ethernet info. The callback starts a task
            // that calls Dispatcher.Invoke, so every bound property below is set on the UI thread.
            if (DeviceModel != null)
            {
                IsOnLineError = false;
                OnLineErrorMsg = "";
                IsOnLineLoading = true;
                NetWorkService.Instance.GetEthernetInfo((result) =>
                {                    
                    Task.Factory.StartNew(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            NLogHelper.LogDebug("网络参数回读成功,tips:");
                            if (result is { IsSuccess: true })
                            {
                                // Only the first Ethernet entry is shown. If the list is empty,
                                // nothing is bound and no error is raised.
                                var first = result.Data.EthernetList.FirstOrDefault();
                                if (first != null)
                                {
                                    NLogHelper.LogDebug("网络参数回读成功，绑定界面控件");
                                    // Resets every field first. Each one is then overwritten with
                                    // its validated value, so an address that fails validation
                                    // shows as blank rather than 0.0.0.0.
                                    Ip = SubnetMask = Gateway = Dns = DnsT = "0.0.0.0";
                                    // Both properties refer to the same object, so the in-place
                                    // normalisation that follows changes EthernetConfig and
                                    // EthernetConfigBack alike.
                                    EthernetConfig=EthernetConfigBack = first;
                                    var validIp = ValidateIPv4OrEmpty(first.IpAddress, "first.IpAddress");
                                    var validMask = ValidateIPv4OrEmpty(first.SubnetMask, "first.SubnetMask");
                                    var validGateway = ValidateIPv4OrEmpty(first.DefaultGateway, "first.DefaultGateway");
                                    first.IpAddress = validIp;
                                    first.SubnetMask = validMask;
                                    first.DefaultGateway = validGateway;
                                    // lastIP records the validated address as read from the
                                    // device.
                                    Ip = lastIP = validIp;
                                    SubnetMask = validMask;
                                    Gateway = validGateway;
                                    Dns = ValidateIPv4OrEmpty(first.Dns.FirstOrDefault() ?? "", "first.Dns");
                                    DnsT = ValidateIPv4OrEmpty(first.Dns.LastOrDefault() ?? "", "first.DnsT");
                                    // DHCP maps to the first DHCPList entry and static to the
                                    // last. IsIPEnabled is true only for a non-zero Mvalue, which
                                    // in GetDHCPList's order is the static entry, so the address
                                    // boxes can be edited only in static mode.
                                    DHCPSelect = first.DHCPEnabled ? DHCPList.First() : DHCPList.Last();
                                    IsIPEnabled = DHCPSelect.Mvalue != 0;
                                }
                            }
                            else
                            {
                                IsOnLineError = true;
                                NLogHelper.LogDebug("获取有线失败");
                                // Code -1004 shows the no-response message. Every other failure,
                                // including a null result, shows the response-error message.
                                if (result?.Code == -1004)
                                {
                                    OnLineErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                                }
                                else
                                {
                                    OnLineErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                                }
                            }
                        });
                        // These run after the synchronous Dispatcher.Invoke returns. The apply
                        // button stays disabled until an edit raises IPChangedCommand.
                        IsOnLineLoading = false;
                        IsOnLineBtnEnabled = false;
                    });
                });
            }
        }

        /// <summary>
        /// 回显校验：仅当为合法 IPv4（含类 A/B/C/D/E 及回环等，排除 IPv6、域名、异常串）时返回去空白后的字符串，否则返回空字符串。
        /// </summary>
        private static string ValidateIPv4OrEmpty(string value, string fieldName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                NLogHelper.LogWarn($"IPv4 格式校验失败：{fieldName} 为空或空白");
                return "";
            }

            var trimmed = value.Trim();
            // 统一走 IPAddress.TryParse：合法 IPv4 通过；IPv6、域名、异常串视为不通过，界面显示空白
            if (!IPAddress.TryParse(trimmed, out var address)
                || address.AddressFamily != AddressFamily.InterNetwork)
            {
                NLogHelper.LogWarn($"IPv4 格式校验失败：{fieldName} 非 IPv4，value={value}");
                return "";
            }

            return trimmed;
        }
        #region DHCP
        public ICommand DHCPSet
        {
            get
            {
                // A new command is built on every get, and it can always execute.
                return new DelegateCommand<object>(OnDHCPSet, arg => true);
            }
        }
        public void OnDHCPSet(object obj)
        {
            // 如果不是开启DHCP自动获取，则检测Ip，Mask，Gateway参数是否合法
            if (DHCPSelect.Mvalue != 0)
            {
                // These checks run only in static mode (Mvalue non-zero), in the order IP, mask,
                // gateway. The first invalid field shows an error popup and stops the apply, so
                // nothing is sent.
                if (!ValidHelper.IsValidIPParam(Ip))
                {
                    NLogHelper.LogDebug("IP参数不合法");
                    BatchOperationResultManager.Instance.ShowPopup(OperationStatus.Error,
                        string.Format(ResourceDictionaryManager.GetResource("ParameterError"), ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_IP")));
                    return;
                }
                if (!ValidHelper.IsValidIPParam(SubnetMask))
                {
                    NLogHelper.LogDebug("子网掩码参数不合法");
                    BatchOperationResultManager.Instance.ShowPopup(OperationStatus.Error,
                        string.Format(ResourceDictionaryManager.GetResource("ParameterError"), ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_Mask")));
                    return;
                }
                if (!ValidHelper.IsValidIPParam(Gateway))
                {
                    NLogHelper.LogDebug("网关参数不合法");
                    BatchOperationResultManager.Instance.ShowPopup(OperationStatus.Error,
                        string.Format(ResourceDictionaryManager.GetResource("ParameterError"), ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_Gateway")));
                    return;
                }
            }

            // Both DNS slots are always sent, in DHCP mode as well as static.
            var filterDns = StringHelper.FixIPAddressEmptySegments(Dns);
            var filterDnst = StringHelper.FixIPAddressEmptySegments(DnsT);
            var ethernets = new List<EthernetConfiguration>();
            // DHCPEnabled is true when the DHCP entry (Mvalue 0) is selected. The IP, mask and
            // gateway are still sent as typed in that mode, without validation.
            ethernets.Add(new EthernetConfiguration()
            {
                DHCPEnabled = DHCPSelect.Mvalue == 0,
                SubnetMask = SubnetMask,
                IpAddress = Ip,
                DefaultGateway = Gateway,
                Dns = new string[2]
                {
                    
                    filterDns, //DNS填空时当作0.0.0.0处理
                    filterDnst
                }
            });
            var ethernetCfg = new EthernetListData(ethernets);

            // 添加终端为空的判断
            if (DeviceModel != null)
            {
                // 如果当前为WIFI连接，则弹出确认对话框
                if (IsSpecificConnection(0))
                {
                    // When the current connection is wireless, the change is applied only from the
                    // Yes callback; No only logs. The return prevents the unconditional apply
                    // below from running as well.
                    ShowDialogWindow(DialogType.YesNo, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                        () => { SetEthernetInfo(ethernetCfg); },
                       () => { NLogHelper.LogDebug("用户取消有线"); });
                    return;
                }
                SetEthernetInfo(ethernetCfg);
            }
            else
            {
                NLogHelper.LogDebug("未选中设备，无法设置网络参数");
            }

        }
        /// <summary>
        /// 设置有线信息参数
        /// </summary>
        private void SetEthernetInfo(EthernetListData ethernetCfg)
        {
            // 开始旋转
            IsOnLineBtnRotating = true;
            // The button stays disabled and spinning until the device answers. On success it stays
            // disabled, because the form now matches the device; on failure it is re-enabled so
            // the user can retry.
            IsOnLineBtnEnabled = false;
            NetWorkService.Instance.SetEthernetInfo(ethernetCfg, (result) =>
            {
                // InvokeAsync queues the result handling on the UI thread without blocking the
                // callback's thread.
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // 停止旋转
                    IsOnLineBtnRotating = false;
                    // A null result counts as a failure.
                    bool isSuccess = result != null && result.IsSuccess; 

                    //有线接口
                    DeviceModel? model = (DeviceModel as TreeDeviceItemModel)?.DeviceModel;
                    // The tracked device model is null when DeviceModel is not a
                    // TreeDeviceItemModel, and the message is empty when there is no result.
                    MonitorControlTrackingUtil
                        .TrackDeviceAction(TerminalControlOperationType.NetworkSettings, model, isSuccess, "", result?.OriginalMessage ?? String.Empty);
                    
                    if (isSuccess)
                    {
                        NLogHelper.LogDebug("设置有线成功");
                        BatchOperationResultManager.Instance.ShowPopup(OperationStatus.Success,
                            ResourceDictionaryManager.GetResource("Control_NetWire") + ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"));
                        
                        // The configuration just sent becomes the last applied one.
                        EthernetConfigBack = ethernetCfg.EthernetList.First();
                    }
                    else
                    {
                        IsOnLineBtnEnabled = true; // 重新启用按钮
                        NLogHelper.LogDebug("设置有线失败");
                        // -1004 is reported with the timeout text. Every other failure is reported
                        // with the error-code text.
                        if (result?.Code == -1004)
                        {
                            BatchOperationResultManager.Instance.ShowPopup(OperationStatus.Error,
                                ResourceDictionaryManager.GetResource("Control_NetWire") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));

                        }
                        else
                        {
                            BatchOperationResultManager.Instance.ShowPopup(OperationStatus.Error,
                                ResourceDictionaryManager.GetResource("Control_NetWire") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                        }

                    }
                });
            });
        }
        #endregion
        #region
        public ICommand IPChangedCommand
        {
            get { return new DelegateCommand<object>(OnIPChanged, arg => true); }
        }

        private void OnIPChanged(object obj)
        {
            // Any edit to an address field enables the apply button. obj is used only for the log
            // line.
            IsOnLineBtnEnabled = true;
            string newIp = obj.ToString();
            NLogHelper.LogDebug($"新的IP地址是: {newIp}");
        }
        #endregion

        #region
        public ICommand MouseEnterCommand
        {
            get { return new DelegateCommand<System.Windows.Controls.ScrollViewer>(OnMouseEnter, arg => true); }
        }

        public ICommand MouseLeaveCommand
        {
            get { return new DelegateCommand<System.Windows.Controls.ScrollViewer>(OnMouseLeave, arg => true); }
        }

        private void OnMouseEnter(System.Windows.Controls.ScrollViewer scrollViewer)
        {
        }

        private void OnMouseLeave(System.Windows.Controls.ScrollViewer scrollViewer)
        {
        }
        #endregion

        /// <summary>
        /// DHCP模式
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<MemberValue> GetDHCPList()
        {
            // The Mvalue numbers matter: 0 means DHCP and 1 means static. Other code selects DHCP
            // with Mvalue == 0 and treats any non-zero Mvalue as static.
            return new ObservableCollection<MemberValue>()
            {
                new MemberValue
                {
                    Member =ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_DHCPdynamicsIP"),
                     Mvalue = 0,
                },
                new MemberValue
                {
                   Member =ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_DHCPstaticIP"),
                    Mvalue = 1,
                }
            };

        }

        public void onLoadAPInfo()
        {
            PWDVisable = false;
            if (DeviceModel != null)
            {
                IsAPLoading = true;
                // The counter restarts at zero for each load, before the four AP requests below
                // are counted.
                _loadingCount = 0;
                // The channel list is queried from the device only when its SFConfig exists and
                // reports channel-list support. Otherwise the list from GetChannelList is used.
                if ((DeviceModel as TreeDeviceItemModel).DeviceModel.SFConfig != null && (DeviceModel as TreeDeviceItemModel).DeviceModel.SFConfig.ConfigInfo.Network.IsSupportChannelList)
                {
                    NetWorkService.Instance.GetChannelList((result) =>
                    {
                        if (result is { IsSuccess: true }&& result.Data != null)
                        {
                            NLogHelper.LogDebug("获取信道列表成功");

                            // The auto entry always comes first, with Mvalue set to the auto
                            // channel. Device channels equal to it are skipped so the value does
                            // not appear twice. Example: AutoChannel 6 with results 1, 6, 11 gives
                            // [auto(6), 1, 11].
                            var channel = new ObservableCollection<MemberValue>();
                            var memberAuto =new MemberValue
                            {
                                Member = ResourceDictionaryManager.GetResource("ScreenCtl_APauto"),
                                Svalue = result.Data.AutoChannel.ToString(),
                                Mvalue = result.Data.AutoChannel,
                            };
                            channel.Add(memberAuto);

                            if (result.Data.Result != null )
                            {
                                foreach (var t in result.Data.Result)
                                {
                                    if(t.ApChannel != result.Data.AutoChannel)
                                    {
                                        var item = new MemberValue
                                        {
                                            Member = t.ApChannel.ToString(),
                                            Svalue = t.ApChannel.ToString(),
                                            Mvalue = t.ApChannel,
                                        };
                                        channel.Add(item);
                                    }

                                }
                            }
                            // The ChannelList setter resets the selection to the auto entry. If
                            // the previous channel's Mvalue is in the new list, Channel and
                            // ChannelBack are then moved to the matching new item. Example: a
                            // previous 11 that is still offered stays selected, while a previous
                            // 13 that is gone falls back to auto.
                            if(this.Channel != null)
                            {
                                // 保存当前选中的信道值
                                var oldSelect = channel.FirstOrDefault(x => x.Mvalue == Channel?.Mvalue);
                                if (oldSelect != null)
                                {
                                    this.ChannelList = channel;
                                    var newSelect = this.ChannelList?.FirstOrDefault(x => x.Mvalue == oldSelect.Mvalue);
                                    this.ChannelBack = newSelect;
                                    this.Channel = newSelect;

                                    return;
                                }
                                else
                                {
                                    this.ChannelList = channel;
                                    return;
                                }
                            }
                            else
                            {
                                this.ChannelList = channel;
                            }
                            return;
                        }
                        else
                        {
                            NLogHelper.LogDebug("获取信道列表失败或配置为空，使用默认信道列表");
                            // 如果获取信道列表失败，使用默认的信道列表
                            this.ChannelList = new ObservableCollection<MemberValue>(GetChannelList());
                        }
                    });
                }
                else
                {
                    this.ChannelList = new ObservableCollection<MemberValue>(GetChannelList());
                }

                // The flag is read from NetWorkService.Instance.DeviceModel, not from this view
                // model's DeviceModel, and is false when any link in the chain is null.
                IsApPowerDisplay = NetWorkService.Instance.DeviceModel?.SFConfig?.ConfigInfo.Network.ApPower ?? false;
       
                // Each of the four readbacks is counted just before it is requested. Each callback
                // is expected to call DecrementLoadingCount once, as the power callback does, so
                // loading ends when all four have reported.
                IncrementLoadingCount();
                NetWorkService.Instance.GetWifiApAccount(OnGetApInfoResult);
                IncrementLoadingCount();
                NetWorkService.Instance.GetApStatu(OnGetApStatuResult);
                IncrementLoadingCount();
                NetWorkService.Instance.GetApWallStatu(OnGetApWallStatuResult);
                IncrementLoadingCount();
                NetWorkService.Instance.GetApPowerInfo(OnGetApPowerInfoResult);
                IsAPBtnEnabled = false;
               
            }
        }

        /// <summary>
        /// 增加待回读计数
        /// </summary>
        private void IncrementLoadingCount()
        {
            _loadingCount++;
        }

        /// <summary>
        /// 回读结束（成功/失败），减少计数；当所有异步都回读完毕时再关闭加载状态
        /// </summary>
        private void DecrementLoadingCount()
        {
            _loadingCount--;
            // Using <= 0 means extra decrements still end the loading state.
            if (_loadingCount <= 0)
            {
                IsAPLoading = false;
                IsAPBtnEnabled = false;
            }
        }

        /// <summary>
        /// 获取 AP 功率信息回调
        /// </summary>
        private void OnGetApPowerInfoResult(ResultData<ApPowerInfo> info)
        {
            if (info is { Data: not null })
            {
                // The device's power value selects the list entry with the same Mvalue. A value
                // with no matching entry gives a null selection.
                ApPowerModeBack = ApPowerMode = ApPowerModeList.FirstOrDefault(x => x.Mvalue == info.Data.value);
                NLogHelper.LogDebug($"获取AP功率信息成功");
            }
            else
            {
                // With no data, the entry with Mvalue 0 is selected for both the current and the
                // Back value.
                ApPowerModeBack =ApPowerMode = ApPowerModeList.FirstOrDefault(x => x.Mvalue == 0);
                NLogHelper.LogDebug($"获取AP功率信息失败");
            }
            // The counter is decremented on both paths, so a failed read still lets the loading
            // state end.
            DecrementLoadingCount();
        }
    }
}
