using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Base.Network.Tcp;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Bll;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Model.Device;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Helper;
using static Brireria.UI.Common.View.BatchOperationResultBox;
using System.Text.RegularExpressions;
using System.Text;
using Brireria.UI.MonitorControl.View.UserControlView;
using Brireria.UI.Device.View;
using Brireria.UI.Device.ViewModel;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// 网络控制界面显示
    /// </summary>
    public partial class NetworkControlVM : AbsSettingControlViewModel
    {
        private const string WsHandlerTag = nameof(NetworkControlVM);
        #region 联网

        private int _currentStatus = -1;

        private System.Action<int> _currentStatusAction;

        private int _selectIndex;

        private bool _isWireConnectedNoWeb = false;
        private bool _isSupportDetection = false;
        private bool _isWireConnected = false;
        private bool _isSupportWireConnected = false;
        private bool _isWifiConnected = false;
        private bool _isSupportWifiConnected = false;
        private bool _is4GConnected = false;

        public int SelectTabIndex
        {
            get => _selectIndex; set
            {
                _selectIndex = value;
                RaisePropertyChanged(nameof(SelectTabIndex));
            }
        }

        public bool IsWireConnectedNoWeb
        {
            get => _isWireConnectedNoWeb;
            set
            {
                _isWireConnectedNoWeb = value;
                RaisePropertyChanged(nameof(IsWireConnectedNoWeb));
            }
        }
        public bool IsSupportDetection
        {
            get => _isSupportDetection;
            set
            {
                _isSupportDetection = value;
                RaisePropertyChanged(nameof(IsSupportDetection));
            }
        }
        public bool IsWireConnected
        {
            get => _isWireConnected;
            set
            {
                _isWireConnected = value;
                RaisePropertyChanged(nameof(IsWireConnected));
            }
        }

        public bool IsSupportWireConnected
        {
            get => _isSupportWireConnected;
            set
            {
                _isSupportWireConnected = value;
                RaisePropertyChanged(nameof(IsSupportWireConnected));
            }
        }
        public bool IsWifiConnected
        {
            get => _isWifiConnected;
            set
            {
                _isWifiConnected = value;
                RaisePropertyChanged(nameof(IsWifiConnected));
            }
        }
        public bool IsSupportWifiConnected
        {
            get => _isSupportWifiConnected;
            set
            {
                _isSupportWifiConnected = value;
                RaisePropertyChanged(nameof(IsSupportWifiConnected));
            }
        }
        public bool Is4GConnected
        {
            get => _is4GConnected;
            set
            {
                _is4GConnected = value;
                RaisePropertyChanged(nameof(Is4GConnected));
            }
        }

        public bool IsNetworkPageVisible = false;// 是否有网络界面显示


        private bool _isOnLineBtnEnabled = true;//联机设置：应用按钮﻿状态

        #endregion


        private bool _isAPOpen = true;//当前AP是否打开
        private bool _isAPOpenBack = true;


        private int _DHCPSelectRecordMValue = 0;//记录生成列表的语言和当前选择的索引
        //联机设置——DHCP值列表默认值
        private MemberValue _DHCPSelect;
        public MemberValue DHCPSelect
        {
            get => _DHCPSelect;
            set
            {
                if (value != null && _DHCPSelectRecordMValue != value.Mvalue)
                {
                    _DHCPSelectRecordMValue = value.Mvalue;
                }

                SetProperty(ref _DHCPSelect, value);
            }
        }
        //联机设置——DHCP值列表
        private ObservableCollection<MemberValue> _DHCPList;
        public ObservableCollection<MemberValue> DHCPList
        {
            get { return _DHCPList; }
            set { SetProperty(ref _DHCPList, value); }
        }
        private int _channelMValueRecord = -1;//记录生成列表的语言和当前选择的信道索引
        private bool _isChannelDisplay = false;
        public bool _isSettingPassword = false;

        TreeItemModel _deviceModel;
        public TreeItemModel DeviceModel
        {
            get => _deviceModel;
            set => SetProperty(ref _deviceModel, value);
        }

        public bool IsTimerrunning = false;

        public FourGViewModel FourGVM { get; set; } = new FourGViewModel();

        #region 联网
        private bool _isParamEnabled = false;
        private string _ip;
        private string _subnetMask;
        private string _gateway;
        private string _dns;
        private bool _isIPEnabled;
        private string lastIP;
        private string _dnsT;//多DNS的后一个参数
        private bool _isSupportMultiDns = false;

        public bool IsParamEnabled { get => _isParamEnabled; set => SetProperty(ref _isParamEnabled, value); }
        public string Ip
        {
            get { return _ip; }
            set { SetProperty(ref _ip, value); }
        }

        public string SubnetMask
        {
            get { return _subnetMask; }
            set { SetProperty(ref _subnetMask, value); }
        }

        public string Gateway
        {
            get { return _gateway; }
            set { SetProperty(ref _gateway, value); }
        }

        public string Dns
        {
            get { return _dns; }
            set { SetProperty(ref _dns, value); }
        }

        public bool IsIPEnabled
        {
            get { return _isIPEnabled; }
            set { SetProperty(ref _isIPEnabled, value); }
        }


        public string DnsT
        {
            get { return _dnsT; }
            set { SetProperty(ref _dnsT, value); }
        }
        public bool IsSupportMultiDns
        {
            get => _isSupportMultiDns;
            set => SetProperty(ref _isSupportMultiDns, value);
        }

        public bool IsOnLineBtnEnabled { get => _isOnLineBtnEnabled; set => SetProperty(ref _isOnLineBtnEnabled, value); }//联机设置：应用按钮
        private bool _isOnLineBtnRotating;
        public bool IsOnLineBtnRotating { get => _isOnLineBtnRotating; set => SetProperty(ref _isOnLineBtnRotating, value); }
        private bool _isOnLineLoading;
        public bool IsOnLineLoading { get => _isOnLineLoading; set => SetProperty(ref _isOnLineLoading, value); }

        private bool _isOnLineError;
        public bool IsOnLineError { get => _isOnLineError; set => SetProperty(ref _isOnLineError, value); }
        private string _OnLineErrorMsg;
        public string OnLineErrorMsg { get => _OnLineErrorMsg; set => SetProperty(ref _OnLineErrorMsg, value); }

        private EthernetConfiguration _ethernetConfig;//联机设置——ip地址配置
        public EthernetConfiguration EthernetConfig { get => _ethernetConfig; set => SetProperty(ref _ethernetConfig, value); }
        private EthernetConfiguration _ethernetConfigBack;//联机设置——ip地址配置备份用于对比
        public EthernetConfiguration EthernetConfigBack { get => _ethernetConfigBack; set => SetProperty(ref _ethernetConfigBack, value); }



        /// <summary>
        /// DHCP复选框点击时，使用该命令去执行获取设备的本机Ip、子掩码、网关、DNS1、DNS2，然后设置的对应参数的值为获取得到的值(逻辑为跟PC返回的一致)
        /// </summary>
        public ICommand DHCPGet => new DelegateCommand<object>(OnDHCPGet, (arg) => true);

        public void OnDHCPGet(object obj)
        {
            LoadOnLineInfo();
        }


        #endregion

        #region AP热点

        WifiApDescription _apInfo;
        private string _suffix;
        private bool _pwdVisable = false;//破密码是否均为*
        private string _name;//热点名称
        private string _nameBack;//热点名称备份用于对比
        private string _passWord;//热点密码
        private string _passWordBack;//热点密码
        private bool _isApWallOpen;//热点穿墙是否开启
        private bool _isApWallOpenBack;//热点穿墙是否开启备份用于对比

        private ObservableCollection<MemberValue> _channelList;//热点信道
        private MemberValue _channel;//热点信道
        private MemberValue _channelBack;//热点信道备份用于对比
        private ObservableCollection<MemberValue> _apPowerModeList;//热点功率
        private MemberValue _apPowerMode;//热点功率
        private MemberValue _apPowerModeBack;//热点功率备份用于对比


        private bool _isAPBtnEnabled = true;//应用按钮

        private bool _isAPLoading;
        private bool _isAPBtnRotating;
        private bool _IsApPowerDisplay;

        private bool _isAPError;
        private string _APErrorMsg;

        private int _loadingCount = 0;//当设置多个参数时记录接口请求的次数，直到次数与设置的次数相同起到页面刷新

        #endregion

        #region 移动网络
        bool _isShow4G = false;

        #endregion

        #region GPS

        private bool _isGPSExsit = false;
        private bool _isGPSReading = false;

        private WSGpsInfo _wsGpsModel;

        #endregion
        #region WIFI
        private bool _isWifiOpen;
        private Visibility _isVisible;
        private PostChannel _terminalPostChannel;
        private Visibility _connectVisibleValue;
        private Visibility _disConnectVisibleValue;
        private Visibility _forgetPWVisibleValue;
        private ObservableCollection<WifiConfigInfo> _wifiListConnect;//终端已连接的wifi列表
        private ObservableCollection<WifiConfigInfo> _wifiList;//附近的wifi列表
        private WifiConfigInfo _wifiConfigInfo = new WifiConfigInfo();//选中的某个wifi
        private string _wifiFilter;
        private bool _iswifilistempty;//wifi列表是否为空
        private bool _iswifilistConnectempty = true;//wifi列表是否为空

        private bool _isWIFIBtnEnabled;
        private bool _isWIFIBtnRotating;
        private bool _isWIFILoading;
        private bool _isWIFIError;
        private string _WIFIErrorMsg;
        private string selectedWifi;

        #endregion

        #region 网络诊断
        private NetworkDetectInfo _selectedNDInfo;//当前选中的网络诊断信息
        private int _newRowIndex;
        private bool _isNDAddEnable = true;//用于限制添加按钮的可用性,限制值设置为10

        private ObservableCollection<NetworkDetectInfo> _networkDetectInfoList = new ObservableCollection<NetworkDetectInfo>();//从设备获取的网络诊断能力
        private ObservableCollection<NetworkDetectInfo> _networkDetectInfoListBack = new ObservableCollection<NetworkDetectInfo>();//用于对比内容一致性
        private bool _isDetectionBtnEnabled;
        private bool _isDetectionBtnRotating;
        private bool _isDetectionLoading;
        private bool _isDetectionError;
        private string _DetectionErrorMsg;
        #endregion



        /// <summary>
        /// 构造
        /// </summary>
        public NetworkControlVM()
        {
            NLogHelper.LogDebug($"网络控制VM构造");
            DHCPList = new ObservableCollection<MemberValue>(GetDHCPList());//数据初始化-DHCP
            ChannelList = new ObservableCollection<MemberValue>(GetChannelList());//取得的信道列表
            ApPowerModeList = new ObservableCollection<MemberValue>(GetApPowerModeType());//取得的发射功率列表
            WSGpsModel = new WSGpsInfo();
            CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            CommonAppConfig.AppLanguageChanged += LanguageChanged;

            CommonAppConfig.AppThemeTypeChanged -= ThemeTypeChanged;
            CommonAppConfig.AppThemeTypeChanged += ThemeTypeChanged;

        }

        private void ThemeTypeChanged(object sender, Config.AppThemeType e)
        {
            LoadOnLineInfo(); //重新获取，否则logo会显示错误
        }

        private void LanguageChanged(object sender, Config.LanguageType e)
        {
            DHCPList = new ObservableCollection<MemberValue>(GetDHCPList());
            ChannelList = new ObservableCollection<MemberValue>(GetChannelList());

            DHCPSelect = DHCPList.FirstOrDefault(x => x.Mvalue == _DHCPSelectRecordMValue) ?? DHCPList[0];
            Channel = ChannelList.FirstOrDefault(x => x.Mvalue == _channelMValueRecord) ?? ChannelList[0];
            var model4G = NetworkDetectInfoList.FirstOrDefault(x => x.Type == 2);//4G的LED0节点
            if (model4G != null)
            {
                model4G.Address = ResourceDictionaryManager.GetResource("CloudPlatform");//"云平台";
            }

            OnLoadFourG();

        }

        /// <summary>
        /// 网络设置界面可见，加载数据
        /// </summary>
        public void LoadData()
        {
            NLogHelper.LogDebug($"网络控制初始化加载数据");
            LoadOnLineInfo();
            OnLoadFourG();
            onLoadAPInfo();
            OnLoadWIFI();
            OnTimeGetWifiList();
            LoadNetworkDetectInfo();
            LoadGPSInfo();
        }




        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_Network");
        }

        /// <summary>
        /// 应用当前页签的设置，网络诊断有变化时一并应用
        /// </summary>
        public override Task<bool> OnApply()
        {
            switch (SelectTabIndex)
            {
                case 0:
                    if (IsOnLineBtnEnabled)
                    {
                        OnDHCPSet(null);
                    }
                    break;
                case 2:
                    FourGVM.ApplyDeviceKeyCommand.Execute(null);
                    break;
                case 3:
                    if (IsAPBtnEnabled)
                    {
                        OnApply(null);
                    }
                    break;
            }

            if (IsDetectionBtnEnabled)
            {
                OnApplyND(null);
            }
            return Task.FromResult(false);
        }

        public override Task<bool> OnReadBack()
        {
            LoadSingleData();
            return Task.FromResult(false);
        }

        /// <summary>
        /// 只重新读取当前页签的数据以及网络诊断
        /// </summary>
        public void LoadSingleData()
        {
            switch (SelectTabIndex)
            {
                case 0:
                    LoadOnLineInfo();
                    break;
                case 1:
                    OnLoadWIFI();
                    break;
                case 2:
                    FourGVM.LoadedCommand.Execute(null);
                    break;
                case 3:
                    onLoadAPInfo();
                    break;
            }
            LoadNetworkDetectInfo();
        }

        /// <summary>
        /// 网络控制，界面选中变更时调用
        /// </summary>
        /// <param name="model"></param>
        public override void OnTreeItemModelChanged(TreeItemModel model)
        {
            var previousSn = (DeviceModel as TreeDeviceItemModel)?.DeviceModel.Sn;
            base.OnTreeItemModelChanged(model);
            UnregisterDeviceNetAndGpsTopics(previousSn);

            //有网设备有没网的情况均为fasle
            IsWifiConnected = false;
            IsWireConnected = false;
            NLogHelper.LogDebug("选中变更了，网络控制，当前选中是:" + model?.Name);
            if (model is TreeDeviceItemModel modelForDevice)
            {
                DeviceModel = modelForDevice;
                IsSupportWireConnected = modelForDevice.DeviceModel?.SFConfig?.ConfigInfo?.VideoSource?.VideoVersion2 == true;
                IsSupportWifiConnected = IsSupportWireConnected;
                NetWorkService.Instance.SetDeviceModel(modelForDevice.DeviceModel);//与当前选中设备关联起来
                if (modelForDevice.DeviceModel?.SFConfig != null)
                    IsSupportDetection = modelForDevice.DeviceModel?.SFConfig.ConfigInfo?.Network.IsSupportDetection ?? false;
                LoadData();
                NetWorkService.Instance.SetDeviceModel(modelForDevice.DeviceModel);//再次与当前选中设备关联起来，否则，当没页面可见时，调不到设备的
                Subcribe();
            }
            else
            {
                NLogHelper.LogDebug("选中分组，网络控制，不处理:" + model?.Name);
                DeviceModel = null;
                IsTimerrunning = false;

                IsSupportWireConnected = false;
                IsSupportWifiConnected = false;
            }
        }
        public void Subcribe()
        {
            TreeDeviceItemModel dItem = DeviceModel as TreeDeviceItemModel;

            if (dItem == null || string.IsNullOrEmpty(dItem.DeviceModel.Sn))
                return;

            WebSocketManager.Instance.RegisterTopicHandler(
                dItem.DeviceModel?.Sn,
                MessageTopic.device_net,
                true,
                (topic, sn, data) =>
                {
                    if (topic == MessageTopic.device_net.ToString())
                    {
                        IsSupportWifiConnected = true;
                        IsSupportWireConnected = true;
                        WSMessage<WSNetworkState> WSResult_NetworkState = iJsonConvert.DeserializeObject<WSMessage<WSNetworkState>>(
                            System.Text.Encoding.UTF8.GetString(data.Span));

                        NLogHelper.LogDebug($"收到消息:{WSResult_NetworkState}");

                        var state = WSResult_NetworkState?.data;
                        if (state != null)
                        {
                            NLogHelper.LogDebug($"收到消息device_net:{iJsonConvert.SerializeObject(state, Formatting.Indented)}");
                            IsWireConnectedNoWeb = (state.NetworkType == 0);
                            IsWireConnected = (state.NetworkType == 1);
                            Is4GConnected = (state.NetworkType == 3);
                            _currentStatus = state.NetworkType;
                            _currentStatusAction?.Invoke(_currentStatus);
                        }
                    }
                },
                tag: WsHandlerTag);
        }

        private void UnregisterDeviceNetAndGpsTopics(string sn)
        {
            if (string.IsNullOrEmpty(sn))
                return;

            var manager = WebSocketManager.Instance;
            manager.UnregisterTopicHandler(sn, MessageTopic.device_net, WsHandlerTag);
            manager.UnregisterTopicHandler(sn, MessageTopic.monitor_gps_data, WsHandlerTag);
        }

        public override void OnUnLoad()
        {
            base.OnUnLoad();
            NLogHelper.LogDebug($"网络控制VM，卸载");
            IsTimerrunning = false;

            if (DeviceModel is TreeDeviceItemModel dItem && !string.IsNullOrEmpty(dItem.DeviceModel.Sn))
            {
                UnregisterDeviceNetAndGpsTopics(dItem.DeviceModel.Sn);
            }
        }


        /// <summary>
        /// 不停的读取WIFI的，界面可见时，才读
        /// </summary>
        private void OnTimeGetWifiList()
        {
            if (IsTimerrunning == true) return;

            IsTimerrunning = true;


            TaskAsyncHelper.Run(() =>
            {
                while (IsTimerrunning == true)
                {
                    DateTime start = DateTime.Now;
                    ResultData<WifiDescriptionList> wifiData = NetWorkService.Instance.GetWifiListSync();
                    if (wifiData?.IsSuccess == true)
                    {
                        UpdateWiFiList(wifiData.Data.WifiList);
                        NLogHelper.LogDebug($"获取WIFI列表接口返回【成功】:数量{wifiData.Data.WifiList.Count}");
                    }
                    else
                    {
                        NLogHelper.LogDebug($"获取WIFI列表接口返回【失败】{wifiData}");
                    }

                    try
                    {
                        double seconds = DateTime.Now.Subtract(start).TotalSeconds;
                        if (seconds < _timersyscle)
                        {
                            Task.Delay((int)Math.Round((_timersyscle - seconds) * 1000)).Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        Task.Delay(_timersyscle * 1000).Wait();
                    }
                }
                return true;
            }, null, false, DispatcherPriority.Normal, null);

        }



        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            //当ip参数有变化的时候，判断要不要实施按钮可用状态
            if (IsOnLineLoading == false)
            {

                switch (e.PropertyName)
                {
                    case nameof(DHCPSelect):
                    case nameof(Ip):
                    case nameof(SubnetMask):
                    case nameof(Gateway):
                    case nameof(Dns):
                    case nameof(DnsT):
                        if (EthernetConfigBack != null)
                        {
                            if (IsIPEnabled != EthernetConfigBack.DHCPEnabled ||
                                        Ip != EthernetConfigBack.IpAddress ||
                                        SubnetMask != EthernetConfigBack.SubnetMask ||
                                        Gateway != EthernetConfigBack.DefaultGateway ||
                                        Dns != EthernetConfigBack.Dns.First() ||
                                        DnsT != EthernetConfigBack.Dns.Last()
                                        )
                            {
                                IsOnLineBtnEnabled = true;//参数有变化，按钮可用
                            }
                            else
                            {
                                IsOnLineBtnEnabled = false;
                            }
                        }
                        else
                        {
                            IsOnLineBtnEnabled = false;
                        }
                        break;
                }
            }

            //当各参数有变化的时候，判断要不要实施按钮可用状态
            if (IsAPLoading == false)//不处于加载状态
            {
                switch (e.PropertyName)
                {
                    case nameof(Name):
                    case nameof(PassWord):
                    case nameof(IsApWallOpen):
                    case nameof(IsAPOpen):
                    case nameof(Channel):
                    case nameof(ApPowerMode):
                        if (this.Name != NameBack || this.PassWord != PassWordBack || this.IsApWallOpen != IsApWallOpenBack || this.IsAPOpen != IsAPOpenBack
                            || this.Channel != ChannelBack || this.ApPowerMode != ApPowerModeBack)
                        {
                            IsAPBtnEnabled = true;
                            NLogHelper.LogDebug("网络>>>AP属性变化,AP配置可应用");
                        }
                        else
                        {
                            IsAPBtnEnabled = false;
                            NLogHelper.LogDebug("网络>>>AP属性未变化或不正确,AP配置不可应用");
                        }
                        break;


                }
            }
        }

        public bool IsAPBtnEnabled
        {
            get { return _isAPBtnEnabled; }
            set { SetProperty(ref _isAPBtnEnabled , value, true); }
        }

        public bool PWDVisable
        {
            get { return _pwdVisable; }
            set { SetProperty(ref _pwdVisable, value, true); }
        }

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

        public string PassWord
        {
            get { return _passWord; }
            set
            {
                // Any character outside printable ASCII (space through tilde) makes the whole
                // input be rejected, leaving the old password in place.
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

        public ObservableCollection<MemberValue> ChannelList
        {
            get { return _channelList; }
            set
            {
                // Replacing the list always resets both the selection and its back copy to the
                // first entry. Callers that want to keep a selection must set it again afterwards,
                // as onLoadAPInfo does.
                if(SetProperty(ref _channelList, value, true))
                {
                    Channel = ChannelBack = _channelList.First();
                }
            }
        }

        public MemberValue Channel
        {
            get { return _channel; }
            set 
            {
                // The last non-null channel value is kept in _channelMValueRecord. A null
                // assignment clears the selection but keeps that record.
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

        /// <summary>
        /// 网络诊断地址列表（从设备读取，可编辑）
        /// </summary>
        public ObservableCollection<NetworkDetectInfo> NetworkDetectInfoList
        {
            get => _networkDetectInfoList;
            set => SetProperty(ref _networkDetectInfoList, value, true);
        }

        /// <summary>
        /// 上次从设备读取或下发成功的网络诊断列表，用于判断是否有修改
        /// </summary>
        public ObservableCollection<NetworkDetectInfo> NetworkDetectInfoListBack
        {
            get => _networkDetectInfoListBack;
            set => SetProperty(ref _networkDetectInfoListBack, value, true);
        }

        public bool IsNDAddEnable
        {
            get => _isNDAddEnable;
            set => SetProperty(ref _isNDAddEnable, value, true);
        }

        public int NewRowIndex
        {
            get => _newRowIndex;
            set => SetProperty(ref _newRowIndex, value, true);
        }

        public bool IsDetectionBtnEnabled
        {
            get => _isDetectionBtnEnabled;
            set => SetProperty(ref _isDetectionBtnEnabled, value, true);
        }

        public bool IsDetectionBtnRotating
        {
            get => _isDetectionBtnRotating;
            set => SetProperty(ref _isDetectionBtnRotating, value, true);
        }

        public bool IsDetectionLoading
        {
            get => _isDetectionLoading;
            set => SetProperty(ref _isDetectionLoading, value, true);
        }

        public bool IsDetectionError
        {
            get => _isDetectionError;
            set => SetProperty(ref _isDetectionError, value, true);
        }

        public string DetectionErrorMsg
        {
            get => _DetectionErrorMsg;
            set => SetProperty(ref _DetectionErrorMsg, value, true);
        }

        /// <summary>
        /// 应用网络诊断地址
        /// </summary>
        private void OnApplyND(object obj)
        {
            SetNetDetectionInfo();
        }

        /// <summary>
        /// 无线AP的信道或发射功率菜单项被选中
        /// </summary>
        private void OnMenuItemSelectedCommand(object obj)
        {
            if (obj is not MemberValue item)
            {
                return;
            }
            if (ChannelList != null && ChannelList.Contains(item))
            {
                Channel = item;
            }
            else if (ApPowerModeList != null && ApPowerModeList.Contains(item))
            {
                ApPowerMode = item;
            }
        }

        public bool IsAPBtnRotating
        {
            get=>_isAPBtnRotating; 
            set=>SetProperty(ref _isAPBtnRotating, value, true);
        }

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
            if (DeviceModel != null)
            {
                IsOnLineError = false;
                OnLineErrorMsg = "";
                IsOnLineLoading = true;
                NetWorkService.Instance.GetEthernetInfo((result) =>
                {                    
                    // The callback may arrive on a worker thread. The bound fields are set inside
                    // Dispatcher.Invoke, which blocks until the UI thread finishes.
                    Task.Factory.StartNew(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            NLogHelper.LogDebug("网络参数回读成功,tips:");
                            if (result is { IsSuccess: true })
                            {
                                var first = result.Data.EthernetList.FirstOrDefault();
                                if (first != null)
                                {
                                    NLogHelper.LogDebug("网络参数回读成功，绑定界面控件");
                                    Ip = SubnetMask = Gateway = Dns = DnsT = "0.0.0.0";
                                    // EthernetConfig and EthernetConfigBack are the same object,
                                    // `first`. The cleaned addresses written to `first` below
                                    // therefore also show up in the back copy.
                                    EthernetConfig=EthernetConfigBack = first;
                                    var validIp = ValidateIPv4OrEmpty(first.IpAddress, "first.IpAddress");
                                    var validMask = ValidateIPv4OrEmpty(first.SubnetMask, "first.SubnetMask");
                                    var validGateway = ValidateIPv4OrEmpty(first.DefaultGateway, "first.DefaultGateway");
                                    first.IpAddress = validIp;
                                    first.SubnetMask = validMask;
                                    first.DefaultGateway = validGateway;
                                    Ip = lastIP = validIp;
                                    SubnetMask = validMask;
                                    Gateway = validGateway;
                                    // With a single name server, FirstOrDefault and LastOrDefault
                                    // return the same entry, so Dns and DnsT show the same
                                    // address. With no entries both are empty.
                                    Dns = ValidateIPv4OrEmpty(first.Dns.FirstOrDefault() ?? "", "first.Dns");
                                    DnsT = ValidateIPv4OrEmpty(first.Dns.LastOrDefault() ?? "", "first.DnsT");
                                    // Static vs automatic comes from the position in DHCPList, not
                                    // from Mvalue: the first entry means automatic and the last
                                    // means fixed. GetDHCPList puts automatic (0) first, so the
                                    // two agree only while that order holds.
                                    DHCPSelect = first.DHCPEnabled ? DHCPList.First() : DHCPList.Last();
                                    // The address fields can be edited only in fixed mode (Mvalue
                                    // 1). Automatic mode (0) leaves them read-only.
                                    IsIPEnabled = DHCPSelect.Mvalue != 0;
                                }
                            }
                            else
                            {
                                IsOnLineError = true;
                                NLogHelper.LogDebug("获取有线失败");
                                // A result of null, or code -1004, is reported as no response. Any
                                // other failure is reported as an error in the response.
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
                        // These two flags are set after the Invoke returns, on the worker thread,
                        // not inside the dispatcher block. They are cleared on success and on
                        // failure alike.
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
                return new DelegateCommand<object>(OnDHCPSet, arg => true);
            }
        }
        public void OnDHCPSet(object obj)
        {
            // 如果不是开启DHCP自动获取，则检测Ip，Mask，Gateway参数是否合法
            if (DHCPSelect.Mvalue != 0)
            {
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

            // Name servers are not validated here. They only pass through
            // FixIPAddressEmptySegments, in both modes.
            var filterDns = StringHelper.FixIPAddressEmptySegments(Dns);
            var filterDnst = StringHelper.FixIPAddressEmptySegments(DnsT);
            var ethernets = new List<EthernetConfiguration>();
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
                    ShowDialogWindow(DialogType.YesNo, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                        () => { SetEthernetInfo(ethernetCfg); },
                       () => { NLogHelper.LogDebug("用户取消有线"); });
                    // The return stops the change from being applied twice: once by the dialog
                    // callback and once by the call below.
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
            // The button stays disabled after a success. It is enabled again only on failure, or
            // when the address is edited through IPChangedCommand.
            IsOnLineBtnEnabled = false;
            NetWorkService.Instance.SetEthernetInfo(ethernetCfg, (result) =>
            {
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // 停止旋转
                    IsOnLineBtnRotating = false;
                    bool isSuccess = result != null && result.IsSuccess; 

                    //有线接口
                    DeviceModel? model = (DeviceModel as TreeDeviceItemModel)?.DeviceModel;
                    MonitorControlTrackingUtil
                        .TrackDeviceAction(TerminalControlOperationType.NetworkSettings, model, isSuccess, "", result?.OriginalMessage ?? String.Empty);
                    
                    if (isSuccess)
                    {
                        NLogHelper.LogDebug("设置有线成功");
                        BatchOperationResultManager.Instance.ShowPopup(OperationStatus.Success,
                            ResourceDictionaryManager.GetResource("Control_NetWire") + ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"));
                        
                        // The back copy is updated only on success, so after a failure it still
                        // holds the last configuration the terminal accepted.
                        EthernetConfigBack = ethernetCfg.EthernetList.First();
                    }
                    else
                    {
                        IsOnLineBtnEnabled = true; // 重新启用按钮
                        NLogHelper.LogDebug("设置有线失败");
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
            IsOnLineBtnEnabled = true;
            // obj must not be null, because ToString is called on it directly.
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
                // The pending count starts from zero for each load. Exactly four requests are
                // counted below, and each callback must decrement once. If a callback never runs,
                // loading never ends.
                _loadingCount = 0;
                if ((DeviceModel as TreeDeviceItemModel).DeviceModel.SFConfig != null && (DeviceModel as TreeDeviceItemModel).DeviceModel.SFConfig.ConfigInfo.Network.IsSupportChannelList)
                {
                    // The channel list is requested separately and is not part of the loading
                    // count. It may arrive before or after the four hotspot reads.
                    NetWorkService.Instance.GetChannelList((result) =>
                    {
                        if (result is { IsSuccess: true }&& result.Data != null)
                        {
                            NLogHelper.LogDebug("获取信道列表成功");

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
                                    // The automatic channel is already the first entry, so a
                                    // device channel equal to it is skipped to avoid a duplicate.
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
                            if(this.Channel != null)
                            {
                                // 保存当前选中的信道值
                                var oldSelect = channel.FirstOrDefault(x => x.Mvalue == Channel?.Mvalue);
                                if (oldSelect != null)
                                {
                                    // The list is assigned first because that setter resets the
                                    // selection. The old choice is then restored from the new
                                    // items, so the selection points to an object inside the bound
                                    // list.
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

                // The power display is read from NetWorkService's device model, not from this
                // view's DeviceModel, and it is hidden when that value is missing.
                var isApPower = (bool?)NetWorkService.Instance.DeviceModel?.SFConfig?.ConfigInfo.Network.ApPower;               
                IsApPowerDisplay = isApPower ?? false;
       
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
            // The check uses <= rather than ==, so extra decrements still end loading. Because the
            // button is always left disabled, it is enabled only by later edits.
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
                // If the reported power value is not in ApPowerModeList, both selections become
                // null.
                ApPowerModeBack = ApPowerMode = ApPowerModeList.FirstOrDefault(x => x.Mvalue == info.Data.value);
                NLogHelper.LogDebug($"获取AP功率信息成功");
            }
            else
            {
                // When the read fails, the entry with value 0 is selected as the default.
                ApPowerModeBack =ApPowerMode = ApPowerModeList.FirstOrDefault(x => x.Mvalue == 0);
                NLogHelper.LogDebug($"获取AP功率信息失败");
            }
            DecrementLoadingCount();
        }

        #region 方法

        void OnGetApWallStatuResult(ResultData<ApWallStatu> obj)
        {
            if (obj != null && obj.IsSuccess)
            {
                // Both the shown value and its Back copy are set, so they start equal. A failed
                // read leaves both false.
                IsApWallOpenBack = IsApWallOpen = obj.Data.state;
                NLogHelper.LogDebug("获取AP隔离状态成功");
            }
            else
            {
                IsApWallOpenBack = IsApWallOpen = false;
                NLogHelper.LogDebug("获取AP隔离状态失败");
            }
            // Each load callback decrements exactly once, whatever the outcome, so the loading
            // count stays balanced.
            DecrementLoadingCount();

        }

        void OnGetApStatuResult(ResultData<APStatu> info)
        {
            if (info != null && info.IsSuccess)
            {
                // Both the shown value and its Back copy are set, so they start equal. A failed
                // read leaves both false.
                IsAPOpenBack = IsAPOpen = info.Data.enable;
                NLogHelper.LogDebug("获取AP状态成功:" + IsAPOpen.ToString());
            }
            else
            {
                IsAPOpenBack = IsAPOpen = false;
                NLogHelper.LogDebug("获取AP状态失败");
            }
            DecrementLoadingCount();
        }

        void OnGetApInfoResult(ResultData<WifiApDescription> info)
        {
            if (info != null && info.IsSuccess)
            {
                // This flag is raised only while the loaded values are copied into Name, PassWord
                // and Channel, then lowered again.
                _isSettingPassword = true;
                _apInfo = info.Data;

                NameBack = Name = _apInfo.AliasName;
                PassWordBack = PassWord = _apInfo.Password;
                // If the device channel id is not in the list, the first entry is used. The result
                // is null when the list is null or empty.
                Channel = ChannelBack = ChannelList?.FirstOrDefault(x => x.Mvalue == info.Data.ChannelId) ?? ChannelList?.FirstOrDefault();
                _suffix = _apInfo.Suffix;
                NLogHelper.LogDebug("获取AP信息成功");
                _isSettingPassword = false;
            }
            else
            {
                // On failure only the AP switch is cleared. Name, password and channel keep
                // whatever they held before.
                IsAPOpen = false;
                NLogHelper.LogDebug("获取AP信息解析失败");
            }

            DecrementLoadingCount();
        }

        /// <summary>
        /// 设置
        /// </summary>
        public ICommand APStatuOper
        {
            get
            {
                // A new command object is created on every read of the property.
                return new DelegateCommand<object>(OnAPStatuOper, arg => true);
            }
        }

        private async void OnAPStatuOper(object obj)
        {
            if (DeviceModel != null)
            {
                // When IsSpecificConnection(1) holds, the change may drop the current link, so the
                // user confirms first.
                if (IsSpecificConnection(1))
                {
                    ShowDialogWindow(DialogType.WarningTips,
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), async () =>
                        {
                            NLogHelper.LogDebug($"用户确认更改Wi-Fi");
                            // The mode switch is awaited before the enable state is sent.
                            await SetWifiApStatusAsync();
                            await SetApStatusAsync();
                        }, () =>
                        {
                            NLogHelper.LogDebug($"用户取消更改Wi-Fi");
                            // The binding has already flipped IsAPOpen before the command runs, so
                            // cancelling inverts it back to the shown state.
                            IsAPOpen = !IsAPOpen;
                        });
                }
                else
                {
                    await SetWifiApStatusAsync();
                    await SetApStatusAsync();
                }
            }
            else
            {
                NLogHelper.LogDebug($"未选中设备，无法设置AP开关");
            }
        }

        /// <summary>
        /// 设置是否开启WiFi
        /// </summary>
        /// <param name="isAp"></param>
        private async Task SetWifiApStatusAsync(bool isAp = true)
        {
            // 如果当前模式不支持WiFi换AP功能，则不设置
            var stationAp = NetWorkService.Instance.DeviceModel?.SFConfig?.ConfigInfo.Network.WiFiApSwitch;
            // Nothing is sent unless the device config reports WiFiApSwitch as true. A null
            // anywhere in the chain also returns early.
            if (stationAp != true)
                return;

            // Station and AP are exclusive on this path. Requesting AP clears the Wi-Fi switch,
            // and requesting station clears the AP switch.
            if (isAp)
                IsWifiOpen = false;
            else
                IsAPOpen = false;

            // 使用 TaskCompletionSource 等待异步回调完成
            var tcs = new TaskCompletionSource();
            // State 0 requests AP mode and 1 requests station mode.
            NetWorkService.Instance.SetWifiApState(new WiFiAPStationState { state = isAp ? 0 : 1 }, (data) =>
            {
                // 此回调可能是UDP线程返回的，不能使用UI线程上下文
                // 完成等待任务
                tcs.TrySetResult();
                NLogHelper.LogInfo($"用户设置Station-AP状态: {data.IsSuccess} ");
            });
            // This await completes only once the callback has run, so the AP enable request that
            // follows is sent after the mode change has answered.
            await tcs.Task;
        }

        /// <summary>
        /// 设置AP状态
        /// </summary>
        private async Task SetApStatusAsync()
        {
            // 使用 TaskCompletionSource 等待异步回调完成
            var tcs = new TaskCompletionSource();
            // The value of IsAPOpen at the time of the call is what gets sent.
            NetWorkService.Instance.SetApStatu(new APStatu { enable = IsAPOpen }, (result) =>
            {
                OnSetAPStatuResult(result);
                // 此回调可能是UDP线程返回的，不能使用UI线程上下文
                // 完成等待任务
                tcs.TrySetResult();
            });
            await tcs.Task;
        }

        private void OnSetAPStatuResult(ResultData<APStatu> obj)
        {
            if (obj != null && obj.IsSuccess)
            {
                NLogHelper.LogDebug("设置AP开关成功:" + IsAPOpen.ToString());
                // Back tracks only values the device has accepted.
                IsAPOpenBack = IsAPOpen;
            }
            else
            {
                NLogHelper.LogDebug("设置AP开关失败");
                // On failure the switch is flipped back, so it shows the state the device kept.
                IsAPOpen = !IsAPOpen;
                // Code -1004 gets the timeout message. Every other failure gets the generic
                // error-code message.
                if (obj?.Code == -1004)
                {

                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                }
                else
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                }
            }
        }

        /// <summary>
        /// 设置AP隔离状态
        /// </summary>
        public ICommand ApWallStatuOper
        {
            get
            {
                return new DelegateCommand<object>(OnApWallStatuOper, arg => true);
            }
        }

        /// <summary>
        /// 设置AP隔离状态
        /// </summary>
        /// <param name="obj"></param>
        private void OnApWallStatuOper(object obj)
        {
            if (IsSpecificConnection(1))
            {
                ShowDialogWindow(DialogType.WarningTips, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), () =>
                 {
                     NLogHelper.LogDebug($"用户确认更改AP隔离状态");
                     NetWorkService.Instance.SetApWallStatu(new ApWallStatu { state = IsApWallOpen }, new Action<ResultData<ApWallStatu>>(OnSetAPWallStatuResult));
                 }, () =>
                 {
                     NLogHelper.LogDebug($"用户取消更改AP隔离状态");
                     // Same as for the AP switch: cancelling undoes the toggle the binding already
                     // applied.
                     IsApWallOpen = !IsApWallOpen;
                 }
                 );
            }
            else
                NetWorkService.Instance.SetApWallStatu(new ApWallStatu { state = IsApWallOpen }, new Action<ResultData<ApWallStatu>>(OnSetAPWallStatuResult));
        }

        private void OnSetAPWallStatuResult(ResultData<ApWallStatu> obj)
        {
            if (obj != null && obj.IsSuccess)
            {
                NLogHelper.LogDebug("设置AP隔离状态成功:" + IsApWallOpen.ToString());
                IsApWallOpenBack = IsApWallOpen;
            }
            else
            {
                NLogHelper.LogDebug("设置AP隔离状态失败");
                // On failure the switch is flipped back, so it shows the state the device kept.
                IsApWallOpen = !IsApWallOpen;
                if (obj?.Code == -1004)
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                }
                else
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                }
            }
        }

        /// <summary>
        /// 确认设置
        /// </summary>
        public ICommand Apply
        {
            get
            {
                return new DelegateCommand<object>(OnApply, arg => true);
            }
        }

        /// <summary>
        /// 设置按钮
        /// </summary>
        public void OnApply(object obj)
        {
            // This list is used only to fill in the password-rule message.
            string supportedCharacters = "~ ! @ # $ % ^ & * - _ + =";
            if (DeviceModel != null)
            {
                // A whitespace-only name counts as empty.
                if (string.IsNullOrWhiteSpace(Name.Trim()))
                {
                    NLogHelper.LogError($"AP名称校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Common_RenameEmpty"));
                    return;
                }
                else if (!RegexExtension.IsTryMatch(new Regex(@"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]+$", RegexOptions.None, TimeSpan.FromSeconds(1)), Name.Trim()))
                {
                    NLogHelper.LogError($"AP名称校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("CommonRenameFailed4"));
                    return;
                }

                if (string.IsNullOrWhiteSpace(PassWord))
                {
                    NLogHelper.LogError($"AP密码长度校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("ChangePwdNotNull"));
                    return;
                }
                else if (!RegexExtension.IsTryMatch(new Regex(@"^.{8,24}$", RegexOptions.None, TimeSpan.FromSeconds(1)), PassWord))
                {
                    NLogHelper.LogError($"AP密码长度校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("ScreenCtl_APPWDLength"));
                    return;
                }
                else if (!RegexExtension.IsTryMatch(new Regex($@"^(?=.*[A-Za-z])(?=.*\d)(?=.*[~!@#$%^&*\-_+=])[A-Za-z\d~!@#$%^&*\-_+=]{{8,24}}$", RegexOptions.None, TimeSpan.FromSeconds(1)), PassWord))
                {
                    NLogHelper.LogError($"AP密码数据校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, string.Format(ResourceDictionaryManager.GetResource("ScreenCtl_APPWDrule"), supportedCharacters));
                    return;
                }

                // The trimmed name is written back before the symbol check and before the
                // description is built.
                Name = Name.Trim();

                // 检查是否为纯标点符号
                if (RegexHelper.IsTryMatch(Name, @"^[\p{P}\p{S}]+$"))
                {
                    Name = DeviceModel.Name;
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("PureSymbolsNotAllowed"));
                    return;
                }

                // The power dialog appears only when both modes are set and their values differ.
                if (ApPowerModeBack != null && ApPowerMode != null && ApPowerModeBack.Mvalue != ApPowerMode.Mvalue)
                {
                    bool isSetApPower = false;
                    ShowDialogWindow(DialogType.SaveTips, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("APPowerSwitchWarningTips"),
                        () =>
                        {
                            isSetApPower = true;
                            NLogHelper.LogInfo(DeviceModel.SN + ":用户确认更改AP功率");
                            // Power is sent as soon as the user confirms. Its result does not
                            // affect whether the AP info is sent afterwards.
                            NetWorkService.Instance.SetApPowerInfo(new ApPowerInfo(ApPowerMode.Mvalue), result =>
                            {
                                if (result.IsSuccess)
                                {
                                    NLogHelper.LogDebug($"{DeviceModel.SN}:设置AP功率成功:");
                                    return;
                                }

                                NLogHelper.LogDebug($"{DeviceModel.SN}:设置AP功率失败");
                                if (result.Code == -1004)
                                {
                                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                                }
                                else
                                {
                                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                                }
                            });
                        }, () =>
                        {
                            isSetApPower = false;
                            NLogHelper.LogDebug($"{DeviceModel.SN}:用户取消更改AP功率");
                        });
                    // Apply goes on past this point only if the confirm callback has already set
                    // isSetApPower by the time ShowDialogWindow returns. Cancelling the power
                    // dialog stops the whole apply, so the name, password and channel are not sent
                    // either.
                    if (!isSetApPower)
                    {
                        return;
                    }
                }

                // The description is rebuilt on every apply from the current name and password.
                // Only the channel and the suffix kept from the last load are copied onto it.
                _apInfo = new WifiApDescription(_name, _passWord);
                if (Channel != null)
                {
                    _apInfo.ChannelId = Channel.Mvalue;
                }
                if (_suffix != null)
                {
                    _apInfo.Suffix = _suffix;
                }

                if (IsSpecificConnection(1))
                {
                    ShowDialogWindow(DialogType.WarningTips, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                        () =>
                        {
                            SetAPInfo();
                        },
                        () =>
                        {
                            NLogHelper.LogDebug($"用户取消更改Wi-Fi");
                        });
                }
                else
                {
                    SetAPInfo();
                }
            }
        }

        /// <summary>
        /// WiFi按钮开关、AP信息都设置
        /// </summary>
        private void SetAPInfo()
        {
            // The spinner stops on any result. The button stays disabled until a failure
            // re-enables it.
            IsAPBtnRotating = true;
            IsAPBtnEnabled = false;
            NLogHelper.LogDebug("用户确认更改AP");
            // The AP enable state and the account are sent one after the other without waiting for
            // the first result, so their callbacks are handled independently.
            NetWorkService.Instance.SetApStatu(new APStatu { enable = IsAPOpen }, (result) => OnSetAPStatuResult(result));
            NetWorkService.Instance.SetWifiApAccount(_apInfo, (result) =>
             {
                 IsAPBtnRotating = false;

                 if (result != null && result.IsSuccess)
                 {
                     NLogHelper.LogDebug("设置AP信息成功");
                     BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"));
                     // The Back copies are updated only after the device accepts the account.
                     NameBack = Name;
                     PassWordBack = PassWord;
                     ChannelBack = Channel;
                 }
                 else
                 {
                     // The button is re-enabled only on failure. After a success it stays disabled
                     // here.
                     IsAPBtnEnabled = true;
                     NLogHelper.LogDebug("设置AP信息失败");
                     // A null result falls through to the default branch.
                     switch (result?.Code)
                     {
                         // For codes 3 and 72 only Name is reverted to the last confirmed value.
                         // The edited password and channel stay on screen.
                         case 3:
                             Name = NameBack;
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ApNameLengthExceedsLimit"));
                             break;
                         case 72:
                             Name = NameBack;
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("PureSymbolsNotAllowed"));
                             break;
                         case -1004:
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                             break;
                         default:
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                             break;
                     }
                 }
             });
        }


        #endregion

        #region External Field

        public ObservableCollection<MemberValue> GetChannelList()
        {
            // The automatic entry comes first and carries 13, which lies outside the fixed channels 1
            // to 11 listed after it.
            var askScreenChannelType = new ObservableCollection<MemberValue>
            {
                new() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_APauto"), Svalue = "13", Mvalue = 13 },
                new() { Member = "1", Svalue = "1", Mvalue = 1 },
                new() { Member = "2", Svalue = "2", Mvalue = 2 },
                new() { Member = "3", Svalue = "3", Mvalue = 3 },
                new() { Member = "4", Svalue = "4", Mvalue = 4 },
                new() { Member = "5", Svalue = "5", Mvalue = 5 },
                new() { Member = "6", Svalue = "6", Mvalue = 6 },
                new() { Member = "7", Svalue = "7", Mvalue = 7 },
                new() { Member = "8", Svalue = "8", Mvalue = 8 },
                new() { Member = "9", Svalue = "9", Mvalue = 9 },
                new() { Member = "10", Svalue = "10", Mvalue = 10 },
                new() { Member = "11", Svalue = "11", Mvalue = 11 }
            };
            return askScreenChannelType;
        }
        // AP Power on Mode
        public ObservableCollection<MemberValue> GetApPowerModeType()
        {
            // Power modes map to Mvalue 0 and 1; Svalue is left unset here, unlike the channel list.
            var askScreenChannelType = new ObservableCollection<MemberValue>
            {
                new() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_APgeneral"), Mvalue = 0 },
                new() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_APJIS"), Mvalue = 1 }
            };

            return askScreenChannelType;
        }

        #endregion

        #region General Function

        private void OnLoadFourG()
        {
            var device = DeviceModel as TreeDeviceItemModel;
            if (device != null && device.DeviceModel.SFConfig != null)
            {
                IsShow4G = device.DeviceModel.SFConfig.ConfigInfo.Network.Mobile;
                // The mobile-data child view model is loaded only when the device config enables it.
                if (IsShow4G && FourGVM is not null)
                {
                    FourGVM.LoadedCommand.Execute(null);
                }

                // Tab index 2 is only valid while the mobile-data tab is shown, so the selection falls
                // back to tab 0 when it is hidden.
                if (SelectTabIndex == 2 && !IsShow4G)
                {
                    SelectTabIndex = 0;
                }
            }
            else
            {
                // Without a TreeDeviceItemModel or SFConfig, the mobile-data tab is hidden.
                IsShow4G = false;
                if (SelectTabIndex == 2 && !IsShow4G)
                {
                    SelectTabIndex = 0;
                }
            }
        }

        #endregion
        #region 
        public bool IsShow4G
        {
            get => _isShow4G;
            set => SetProperty(ref _isShow4G, value);
        }
        //网络控制

        //GPS

        public bool IsGPSExsit
        {
            get => _isGPSExsit;
            set => SetProperty(ref _isGPSExsit, value);
        }
        public bool IsGPSReading
        {
            get => _isGPSReading;
            set => SetProperty(ref _isGPSReading, value);
        }
        public Core.Device.WebSocketChannel.Model.Network.WSGpsInfo WSGpsModel
        {
            get => _wsGpsModel;
            set => SetProperty(ref _wsGpsModel, value);
        }

        /// <summary>
        /// 该终端是否支持GPS
        /// </summary>
        /// <returns></returns>
        private bool IsGPSSupport()
        {
            // Support comes only from a TreeDeviceItemModel whose SFConfig is present; anything else
            // counts as unsupported.
            if (DeviceModel != null)
            {
                var model = DeviceModel as TreeDeviceItemModel;
                if (model != null)
                {
                    var sfc = model.DeviceModel.SFConfig;
                    if (sfc is not null)
                        return sfc.ConfigInfo.TimeControl.GPS;
                }
            }
            return false;

        }

        private void LoadGPSInfo()
        {
            IsGPSExsit = IsGPSSupport();
            if (!IsGPSExsit)
            {
                return;
            }
            IsGPSReading = true;
            // A fresh empty model clears values from a previous device before the read returns.
            WSGpsModel = new Core.Device.WebSocketChannel.Model.Network.WSGpsInfo();
            // Not awaited. IsGPSReading stays true until the first read finishes.
            GetGPSDataSync();
        }
        //内部调用 
        private async Task GetGPSDataSync()
        {
            // Live updates are subscribed only after a successful read. A failed read clears
            // IsGPSReading and returns without subscribing.
            if (IsGPSExsit && !await GetGPSInfo())
            {
                NLogHelper.LogError("GetGPSInfo Failed！");
                IsGPSReading = false;
                return;
            }
            NLogHelper.LogDebug("GetGPSInfo Success");
            IsGPSReading = false;
            SubscribeGPSData();
        }
        private Task<bool> GetGPSInfo()
        {
            // Bridges the callback API to a Task that completes when the service calls back. A null,
            // failed or data-less result gives false.
            var tcs = new TaskCompletionSource<bool>();
            NetWorkService.Instance.GetGPSInfo((result) =>
            {
                if (result is not null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug("回读GPS数据成功！");
                    WSGpsModel = result.Data;
                    tcs.SetResult(true);
                    return;
                }
                NLogHelper.LogError("回读GPS数据失败");
                tcs.SetResult(false);
            });
            return tcs.Task;
        }

        private void SubscribeGPSData()
        {
            // Support is checked again here because subscribing also needs a TreeDeviceItemModel with
            // a non-empty Sn.
            IsGPSExsit = IsGPSSupport();
            if (!IsGPSExsit)
            {
                return;
            }
            var device = DeviceModel as TreeDeviceItemModel;
            if (device is null || string.IsNullOrEmpty(device.DeviceModel.Sn))
            {
                return;
            }
            //监听GPS数据
            WebSocketManager.Instance.RegisterTopicHandler(device.DeviceModel?.Sn, MessageTopic.monitor_gps_data, true,
                            (topic, sn, data) =>
                            {
                                // The handler can outlive a device switch, so messages whose SN
                                // differs from the current DeviceModel are dropped.
                                if (DeviceModel?.SN != sn)
                                {
                                    NLogHelper.LogDebug($"收到消息:GPS message，DeviceModel?.SN != sn");
                                    return;
                                }
                                if (topic == MessageTopic.monitor_gps_data.ToString())
                                {
                                    // The payload is UTF-8 JSON wrapping WSGpsInfo. A null message or
                                    // null data is logged and leaves WSGpsModel unchanged.
                                    var jsonStr = Encoding.UTF8.GetString(data.ToArray());
                                    NLogHelper.LogDebug($"收到消息:GPS message={jsonStr}");
                                    var message = iJsonConvert.DeserializeObject<WSMessage<Brireria.Core.Device.WebSocketChannel.Model.Network.WSGpsInfo>>(jsonStr);
                                    if (message is not null)
                                    {
                                        var wsGpsInfo = message.data;
                                        if (wsGpsInfo is not null)
                                        {
                                            WSGpsModel = wsGpsInfo;
                                        }
                                        else
                                        {
                                            NLogHelper.LogError("GPS wsGpsInfo == null");
                                        }
                                    }
                                    else
                                    {
                                        NLogHelper.LogError("GPS message == null");
                                    }
                                }
                            }, WsHandlerTag);
        }

        #endregion

        #region Wifi Function

        public bool IsWifiOpen
        {
            get => _isWifiOpen;
            set => SetProperty(ref _isWifiOpen, value);
        }

        public bool IsWifiListConnectEmpty
        {
            get => _iswifilistConnectempty;
            set => SetProperty(ref _iswifilistConnectempty, value);
        }

        public ObservableCollection<WifiConfigInfo> WifiListConnect
        {
            get => _wifiListConnect;
            set => SetProperty(ref _wifiListConnect, value);
        }

        public ObservableCollection<WifiConfigInfo> WifiList
        {
            get => _wifiList;
            set => SetProperty(ref _wifiList, value);
        }

        public static event EventHandler<List<WifiConfigInfo>> WifiListChanged;

        public WifiConfigInfo WifiConfigInfo
        {
            get => _wifiConfigInfo;
            set
            {
                // Logs only when the selection actually changes.
                if (SetProperty(ref _wifiConfigInfo, value))
                {
                    NLogHelper.LogDebug("当前选中wifi信息通知" + _wifiConfigInfo?.ToString());
                }
            }
        }

        public Visibility IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public PostChannel TerminalPostChannel
        {
            get => _terminalPostChannel;
            set => SetProperty(ref _terminalPostChannel, value);
        }

        public Visibility ConnectVisibleValue
        {
            get => _connectVisibleValue;
            set => SetProperty(ref _connectVisibleValue, value);
        }

        public Visibility DisConnectVisibleValue
        {
            get => _disConnectVisibleValue;
            set => SetProperty(ref _disConnectVisibleValue, value);
        }

        public Visibility ForgetPWVisibleValue
        {
            get => _forgetPWVisibleValue;
            set => SetProperty(ref _forgetPWVisibleValue, value);
        }

        public string WIFIFilter
        {
            get => _wifiFilter;
            set
            {
                // A changed filter fetches the list from the device again, and UpdateWiFiList applies
                // the filter to the result.
                if (SetProperty(ref _wifiFilter, value))
                {

                    NetWorkService.Instance.GetWifiList((result) =>
                    {
                        if (result is not null && result.IsSuccess)
                        {
                            UpdateWiFiList(result.Data.WifiList);
                            NLogHelper.LogDebug("获取WIFI列表成功:" + result.Data.WifiList.Count);
                        }
                        else
                        {
                            NLogHelper.LogDebug("获取WIFI列表失败");
                        }
                    });
                }
            }
        }
        public bool IsWifiListEmpty
        {
            get => _iswifilistempty;
            set => SetProperty(ref _iswifilistempty, value);
        }

        public void SetWIFIFilter(string filter)
        {
            this.WIFIFilter = filter;
        }

        public bool IsWIFIBtnEnabled
        {
            get => _isWIFIBtnEnabled;
            set => SetProperty(ref _isWIFIBtnEnabled, value);

        }
        public bool IsWIFIBtnRotating
        {
            get => _isWIFIBtnRotating;
            set => SetProperty(ref _isWIFIBtnRotating, value);

        }

        public bool IsWIFILoading
        {
            get => _isWIFILoading;
            set => SetProperty(ref _isWIFILoading, value);
        }
        public bool IsWIFIError
        {
            get => _isWIFIError;
            set => SetProperty(ref _isWIFIError, value);
        }
        public string WIFIErrorMsg
        {
            get => _WIFIErrorMsg;
            set => SetProperty(ref _WIFIErrorMsg, value);
        }


        public void OnLoadWIFI()
        {
            if (DeviceModel != null)
            {
                IsWIFIError = false;
                IsWIFILoading = true;

                NetWorkService.Instance.GetWifiEnabled((result) =>
                {
                    IsWIFILoading = false;
                    if (result is not null && result.IsSuccess)
                    {
                        IsWIFIError = false;
                        NLogHelper.LogDebug("获取WIFI状态成功");
                        // OpenState 1 means open; any other value reads as closed.
                        IsWifiOpen = result.Data.OpenState == 1;
                        RefreshWifiListAfterOpenStateKnown();
                    }
                    else
                    {
                        IsWIFIError = true;
                        NLogHelper.LogDebug($"获取WIFI状态失败");

                        // A failed status read treats Wi-Fi as closed but still refreshes the list, so
                        // no entry shows as connected. Code -1004 gets the no-response message and any
                        // other failure gets the generic one.
                        IsWifiOpen = false;
                        RefreshWifiListAfterOpenStateKnown();
                        if (result?.Code == -1004)
                        {
                            WIFIErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                        }
                        else
                        {
                            WIFIErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                        }
                    }
                });
            }
        }

        private void RefreshWifiListAfterOpenStateKnown()
        {
            NetWorkService.Instance.GetWifiList((wifiResult) =>
            {
                if (wifiResult is not null && wifiResult.IsSuccess && wifiResult.Data != null)
                {
                    UpdateWiFiList(wifiResult.Data.WifiList);
                    NLogHelper.LogDebug("获取WIFI列表成功-刷新显示:" + wifiResult.Data.WifiList.Count);
                }
                else
                {
                    NLogHelper.LogDebug("获取WIFI列表失败");
                }
            });
        }

        private void UpdateWiFiList(List<brireria.Core.Device.Control.NetWork.WifiDescription> wifiListInfo)
        {
            // Runs on the UI dispatcher because it replaces collections and flags that the view binds
            // to.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ObservableCollection<WifiConfigInfo> wifiList = new ObservableCollection<WifiConfigInfo>();
                ObservableCollection<WifiConfigInfo> wifiListconnect = new ObservableCollection<WifiConfigInfo>();
                List<WifiConfigInfo> wifisinfolist = new List<WifiConfigInfo>();
                IsWifiConnected = false;
                // Networks are walked in SSID order, but each connected one is inserted at index 0, so
                // connected entries end up on top in reverse SSID order. For example, A (connected),
                // B, C (connected) gives C, A, B.
                foreach (var x in wifiListInfo.OrderBy(X => X.SSID))
                {
                    var config = new WifiConfigInfo(x.SSID, x.Security, x.Level, x.Security, x.State);
                    wifisinfolist.Add(config);
                    // A network counts as connected only while Wi-Fi is reported open, so a closed
                    // switch lists every entry as not connected.
                    if (config.State == brireria.Core.Device.Control.NetWork.AccessPointState.Connected && IsWifiOpen)
                    {
                        IsWifiConnected = true;
                        NLogHelper.LogDebug("WIFI:" + x.SSID + ";WIFI状态:" + x.State);
                        wifiListconnect.Add(config);
                        wifiList.Insert(0, config);
                    }
                    else
                    {
                        if (config.State == brireria.Core.Device.Control.NetWork.AccessPointState.Disabled)
                        {
                            NLogHelper.LogDebug("WIFI:" + x.SSID + ";WIFI状态:" + x.State);
                        }
                        wifiList.Add(config);
                    }
                }
                // Listeners get the full, unfiltered list in SSID order, with a null sender because
                // the event is static.
                WifiListChanged?.Invoke(null, wifisinfolist);
                if (wifiListconnect.Count > 0)
                {
                    if (string.IsNullOrEmpty(this.WIFIFilter))
                    {
                        this.WifiListConnect = wifiListconnect;
                    }
                    else
                    {
                        // The filter is a case-insensitive substring match on Name.
                        WifiListConnect = new ObservableCollection<WifiConfigInfo>(wifiListconnect.Where(x => x.Name.ToLower().Contains(WIFIFilter.ToLower())));
                    }
                }
                IsWifiListConnectEmpty = WifiListConnect == null || !(WifiListConnect.Count > 0);
                NLogHelper.LogDebug("WIFI已连接是否为空>>>:" + IsWifiListConnectEmpty.ToString());
                if (wifiList.Count > 0)
                {
                    if (string.IsNullOrEmpty(this.WIFIFilter))
                    {
                        this.WifiList = wifiList;
                    }
                    else
                    {
                        WifiList = new ObservableCollection<WifiConfigInfo>(wifiList.Where(x => x.Name.ToLower().Contains(WIFIFilter.ToLower())));
                    }
                }
                // True when WifiList is null or has no items.
                IsWifiListEmpty = WifiList == null || !(WifiList.Count > 0);
            });
        }

        public ICommand LoadWIFI => new DelegateCommand<object>(OnLoadWIFI, (arg) => { return true; });
        public void OnLoadWIFI(object obj)
        {
            this.OnLoadWIFI();
        }

        public ICommand ApplyWIFI => new DelegateCommand<object>(OnApplyWIFI, (arg) => { return true; });

        /// <summary>
        /// This is async void because it is the command handler; exceptions from SetWifiEnabled are
        /// caught inside it.
        /// </summary>
        public async void OnApplyWIFI(object obj)
        {
            if (DeviceModel != null)
            {
                // The warning dialog appears only when IsSpecificConnection(2) holds; otherwise the
                // change is sent at once.
                if (IsSpecificConnection(2))
                {
                    ShowDialogWindow(Brireria.UI.Common.Enum.DialogType.Warning, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), 
                        async () => {
                            await SetWifiEnabled();
                        }, () => {
                            NLogHelper.LogDebug("用户取消更改Wi-Fi开关");
                            // Cancelling negates IsWifiOpen to undo the toggle, because the device was
                            // never told about it.
                            IsWifiOpen = !IsWifiOpen;
                        });
                }
                else
                {
                    await SetWifiEnabled();
                }
            }
        }

        private async Task SetWifiEnabled()
        {
            try
            {
                NLogHelper.LogDebug("用户确认更改Wi-Fi开关");
                IsWIFILoading = true;
                IsWIFIBtnRotating = true;
                // The AP status is set to false before Wi-Fi is switched. If either call throws, the
                // busy flags are cleared and IsWifiOpen is negated back.
                await SetWifiApStatusAsync(false);
                await this.SetWifiEnabledAsync();
            }
            catch (Exception ex)
            {
                IsWIFILoading = false;
                IsWIFIBtnRotating = false;
                IsWifiOpen = !IsWifiOpen;
                NLogHelper.LogError("设置WiFi失败" + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Turns the callback-based SetWifiEnabled into a task. It sends the current IsWifiOpen as
        /// the requested state and yields true on success, false on any failure. Awaiting callers
        /// wait until the service calls back.
        /// </summary>
        private async Task<bool> SetWifiEnabledAsync()
        {
            // TrySetResult is used below so that a second call of the callback does nothing
            // instead of throwing.
            var tsc = new TaskCompletionSource<bool>();
            NetWorkService.Instance.SetWifiEnabled(IsWifiOpen, (resultData) =>
            {
                // The loading flags are cleared before the branch so that both success and failure
                // stop the spinner.
                IsWIFILoading = false;
                IsWIFIBtnRotating = false;
                if (resultData != null && resultData.IsSuccess)
                {
                    NLogHelper.LogDebug("设置WIFI开关成功");
                    // WIFI开关设置成功
                    // 若AP开关是开着的，则关闭AP开关
                    if (NetWorkService.Instance.DeviceModel?.SFConfig?.ConfigInfo.Network.WiFiApSwitch == true)
                    {
                        // When the device config reports the AP switch as on, a successful Wi-Fi
                        // change also shows AP as off.
                        IsAPOpen = false;
                    }

                    tsc.TrySetResult(true);
                }
                else
                {
                    // IsWifiOpen already holds the requested state, so flipping it back makes the
                    // switch show the device's actual state again.
                    NLogHelper.LogDebug("设置WIFI开关失败");
                    // WIFI开关设置失败，则取反状态
                    IsWifiOpen = !IsWifiOpen;
                    //提示设置变更失败
                    if (resultData?.Code == -1004)
                    {
                        // Code -1004 gets the timeout message. Every other failure, including a
                        // null result, gets the generic error-code message.
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                    }
                    else
                    {
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                    }
                    tsc.TrySetResult(false);
                }
            });
            return await tsc.Task;
        }

        /// <summary>
        /// WIFI开关
        /// </summary>
        public ICommand IsCheckedClick => new DelegateCommand<object>(OnDisplayWifiNetwork, (arg) => { return true; });

        /// <summary>
        /// 开启关闭WIFI功能
        /// </summary>
        /// <param name="arg"></param>
        public  void OnDisplayWifiNetwork(object arg)
        {
            // The arg is ignored and this only ever asks for Wi-Fi off. IsWifiOpen changes only
            // after the device confirms. Without a device model nothing is sent.
            if (DeviceModel != null)
            {
                NetWorkService.Instance.SetWifiEnabled(false, (resultData) =>
                {
                    if (resultData != null && resultData.IsSuccess)
                    {
                        NLogHelper.LogDebug("关闭WIFI成功");
                        IsWifiOpen = false;
                    }
                    else
                    {
                        NLogHelper.LogDebug("关闭WIFI失败");
                        if (resultData?.Code == -1004)
                        {
                            BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                        }
                        else
                        {
                            BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 点击列表切换按钮
        /// </summary>
        public ICommand DataGridSelectionChanged => new DelegateCommand<object>(OnDataGridSelectionChanged, (arg) => { return true; });

        /// <summary>
        /// Handles a new row selection. Connected rows show Disconnect. Disconnected rows show
        /// Connect and reconnect at once, without the login dialog. Any other state joins or logs
        /// in depending on security. With no selection or an empty list, nothing changes.
        /// </summary>
        private void OnDataGridSelectionChanged(object obj)
        {
            if (WifiConfigInfo == null || WifiList.Count <= 0) return;

            if (WifiConfigInfo.State == AccessPointState.Connected)
            {
                DisConnectVisibleValue = Visibility.Visible;
                ConnectVisibleValue = Visibility.Collapsed;
            }
            else if (WifiConfigInfo.State == AccessPointState.Disconnected)
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;

                if (WifiConfigInfo != null)
                {
                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                    NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, WifiConfigInfo.Name, false, "", (resultData) =>
                    {
                        if (resultData != null && resultData.IsSuccess)
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】成功");
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】失败");
                        }
                    });
                }
            }
            else
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;
                if (WifiConfigInfo != null)
                {
                    // Any security string containing NONE counts as an open network and is joined
                    // directly. All others go through WIFILogin for credentials.
                    if (WifiConfigInfo.Security.Contains("NONE"))
                    {
                        // When IsSpecificConnection(2) holds, the change may cut the current link,
                        // so a two-button warning comes first. The connect runs only on confirm,
                        // and cancel only writes a log line.
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                                ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                            () =>
                            {
                                NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                                NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, WifiConfigInfo.Security, (resultData) =>
                                {
                                    if (resultData != null && resultData.IsSuccess)
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】成功");
                                    }
                                    else
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】失败");
                                    }
                                });
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                            return;
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                            NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, WifiConfigInfo.Security, (resultData) =>
                            {
                                if (resultData != null && resultData.IsSuccess)
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】成功");
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】失败");
                                }
                            });
                        }
                    }
                    else
                    {
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), () =>
                            {
                                WIFILogin();
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                            return;
                        }
                        else
                        {
                            WIFILogin();
                        }
                    }
                }
            }
        }

        public ICommand DataGridContextMenuCommand => new DelegateCommand<object>(OnDataGridContextMenuCommand, (arg) => { return true; });

        /// <summary>
        /// Context-menu version of the selection handler, with the same branches. The Disconnected
        /// and open-network paths pass different arguments to TryConnect than the selection handler
        /// does.
        /// </summary>
        private void OnDataGridContextMenuCommand(object obj)
        {
            if (WifiConfigInfo == null || WifiList.Count <= 0) return;

            if (WifiConfigInfo.State == AccessPointState.Connected)
            {
                DisConnectVisibleValue = Visibility.Visible;
                ConnectVisibleValue = Visibility.Collapsed;
            }
            else if (WifiConfigInfo.State == AccessPointState.Disconnected)
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;

                if (WifiConfigInfo != null)
                {
                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                    NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, WifiConfigInfo.Security, (resultData) =>
                    {
                        if (resultData != null && resultData.IsSuccess)
                        {
                            // This callback reads WifiConfigInfo when the result arrives, not when
                            // the connect started, so the log shows the network selected at that
                            // time, which may differ from the one attempted.
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】失败");
                        }
                    });
                }
            }
            else
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;
                if (WifiConfigInfo != null)
                {
                    if (WifiConfigInfo.Security.Contains("NONE"))
                    {
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                                ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                            () =>
                            {
                                NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】开始");
                                NetWorkService.Instance.TryConnect(WifiConfigInfo?.Name, "", false, "", (resultData) =>
                                {
                                    if (resultData != null && resultData.IsSuccess)
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                                    }
                                    else
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】失败");
                                    }
                                });
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                            NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, "", (resultData) =>
                            {
                                if (resultData != null && resultData.IsSuccess)
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】失败");
                                }
                            });
                        }
                    }
                    else
                    {
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), () =>
                            {
                                WIFILogin();
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                            return;
                        }
                        else
                        {
                            WIFILogin();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// WIFI登录
        /// </summary>
        private void WIFILogin()
        {
            // This check runs again because WIFILogin may run from a warning-dialog confirm, after
            // the selection could have changed or the network could have connected.
            if (WifiConfigInfo != null && WifiConfigInfo.State != AccessPointState.Connected)
            {
                // The name is captured now because WifiConfigInfo is read again whenever the
                // callbacks below run, and the selection may have changed by then; the callbacks
                // must keep marking the network the dialog was opened for.
                string name = WifiConfigInfo.Name;
                NLogHelper.LogDebug($"用户确认登录");
                // The login window is sized to the main window and owned by it, so it covers and
                // centres on the app.
                var m = new WifiLogin()
                {
                    Owner = Application.Current.MainWindow,
                    ResizeMode = ResizeMode.CanResize,
                    Width = Application.Current.MainWindow.ActualWidth,
                    Height = Application.Current.MainWindow.ActualHeight,
                };
                // The view's DataContext must be a WifiLoginViewModel, otherwise the cast throws.
                var vm = (WifiLoginViewModel)m.DataContext;
                vm.UpdateScreenInfo(WifiConfigInfo);
                // The connect-state subscription is registered only when the device model is a
                // TreeDeviceItemModel, because it needs that model's Sn.
                if ((this.DeviceModel as TreeDeviceItemModel) is { } deviceModel)
                {
                    vm.RegisterWifiConnectStateSubscription(deviceModel.DeviceModel.Sn);
                }
                vm.StartConnAction = () =>
                {
                    // The entry is looked up by name on each call instead of being held, so the
                    // spinner goes on whatever item WifiList holds at that moment. If several
                    // entries share the name, only the first is marked, and if none matches,
                    // nothing is marked.
                    var curwifi = WifiList.FirstOrDefault(r => name.Equals(r.Name));
                    if (curwifi != null)
                    {
                        curwifi.ConnectingVisibility = true;
                    }

                };
                vm.EndConnAction = () =>
                {
                    var curwifi = WifiList.FirstOrDefault(r => name.Equals(r.Name));
                    if (curwifi != null)
                    {
                        curwifi.ConnectingVisibility = false;
                    }
                };
                m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the login window closes, so this method returns only
                // after the user finishes or cancels.
                m.ShowDialog();
            }
            else
            {
                NLogHelper.LogDebug("WIFI未选中或已连接");
            }
        }

        /// <summary>
        /// 无线AP
        /// </summary>
        public ICommand MenuItemSelectedCommand => new DelegateCommand<object>(OnMenuItemSelectedCommand, (arg) => { return true; });

        /// <summary>
        /// 获取网络检测信息
        /// </summary>
        private void LoadNetworkDetectInfo()
        {
            // The previous error state is reset before the request, so a past failure is not shown
            // while loading.
            IsDetectionBtnRotating = false;
            IsDetectionError = false;
            IsDetectionLoading = true;

            // 发送消息到硬件
            NetWorkService.Instance.GetNetDetectionInfo((brireria.Core.Device.Model.Protocol.ResultData<Brireria.Core.Device.Control.NetWork.model.NetworkDetection> result) =>
            {
                // Loading is cleared for both outcomes, before the result is checked.
                IsDetectionLoading = false;

                // A null result is treated the same as a failed one. Code -1004 marks a timeout,
                // and every other failure shows the returned-error message.
                if (result != null && result.IsSuccess)
                {
                    IsDetectionError = false;
                    // After a fresh load nothing differs from the device, so Apply starts
                    // disabled. CheckBtnEnable recomputes it once the rows are rebuilt.
                    IsDetectionBtnEnabled = false;
                    NLogHelper.LogDebug($"获取网络检测成功");

                    if (result.Data != null)
                    {
                        GetNDValue(result.Data);
                    }
                }
                else
                {
                    IsDetectionError = true;
                    NLogHelper.LogDebug($"获取网络检测失败");

                    // 处理错误
                    if (result?.Code == -1004)
                    {
                        // 设备操作失败,超时无响应
                        DetectionErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse")?.ToString()!;
                    }
                    else
                    {
                        // 设备操作失败,返回错误码
                        DetectionErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError")?.ToString()!;
                    }
                }
            });
        }

        /// <summary>
        /// 获取网络检测信息值
        /// </summary>
        private void GetNDValue(NetworkDetection nd)
        {
            // Invoke runs the rebuild on the UI dispatcher and waits for it to finish, so the
            // backup copy below is taken from the new rows.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (NetworkDetectInfoList == null)
                {
                    NetworkDetectInfoList = new ObservableCollection<NetworkDetectInfo>();
                }

                NetworkDetectInfoList?.Clear();

                foreach (NetworkConfig networkConfig in nd.networkConfigs)
                {
                    // Count is read before Add, so indexes start at 1. The third config gets Index
                    // 3.
                    NetworkDetectInfoList.Add(new NetworkDetectInfo()
                    {
                        Address = networkConfig.address,
                        Enable = networkConfig.enable,
                        Type = networkConfig.type,
                        IsDelete = false,
                        IsEdit = false,
                        IsURLEdit = false,
                        UUID = Guid.NewGuid(),
                        Index = NetworkDetectInfoList.Count + 1
                    });
                }

                foreach (NetworkDetectInfo networkDetectInfo in NetworkDetectInfoList)
                {
                    // Only type 0 rows can be edited or deleted. Type 2 shows the localized cloud
                    // platform name in place of its address.
                    if (networkDetectInfo.Type == 0)
                    {
                        networkDetectInfo.IsDelete = true;
                        networkDetectInfo.IsEdit = true;
                    }
                    else if (networkDetectInfo.Type == 2)
                    {
                        networkDetectInfo.Address = ResourceDictionaryManager.GetResource("CloudPlatform")?.ToString();
                    }
                }

                NewRowIndex = -1; // 初始化新行索引，避免选中添加空行
            });

            // Deep copies keep edits to the live rows from also changing the baseline that
            // CheckUsingBtnEnable compares against.
            NetworkDetectInfoListBack = new ObservableCollection<NetworkDetectInfo>(
                NetworkDetectInfoList.Select(item => item.DeepClone()).ToList()
            );

            //检测添加及应用按钮的可用性
            CheckBtnEnable();
        }

        /// <summary>
        /// 设置网络检测信息
        /// </summary>
        private void SetNetDetectionInfo()
        {
            // The spinner runs and Apply stays disabled until the device answers, which keeps a
            // second write from being sent meanwhile.
            IsDetectionBtnRotating = true;
            IsDetectionBtnEnabled = false;

            NetworkDetection networkDetection = new NetworkDetection();
            // Blank rows are removed from NetworkDetectInfoList while looping over this separate
            // copy. Removing from a collection inside its own foreach would throw.
            ObservableCollection<NetworkDetectInfo> newObservable = new ObservableCollection<NetworkDetectInfo>();
            foreach (NetworkDetectInfo networkDetectInfo in NetworkDetectInfoList)
            {
                newObservable.Add(networkDetectInfo);
            }


            foreach (NetworkDetectInfo networkDetectInfo in newObservable)
            {
                // Rows with an empty or whitespace address are dropped rather than sent, and
                // removing one re-enables Add.
                if (string.IsNullOrWhiteSpace(networkDetectInfo.Address))
                {
                    NetworkDetectInfoList.Remove(networkDetectInfo);
                    IsNDAddEnable = true;
                }
            }

            //设置值
            foreach (NetworkDetectInfo networkDetectInfo in NetworkDetectInfoList)
            {
                networkDetection.networkConfigs.Add(new NetworkConfig()
                {
                    address = networkDetectInfo.Address,
                    enable = networkDetectInfo.Enable,
                    type = networkDetectInfo.Type
                });
            }

            // Type 2 rows hold a localized cloud platform label in Address, not a real address, so
            // the address is blanked before sending. The backup list and the on-screen list keep
            // the label.
            foreach (var networkConfig in networkDetection.networkConfigs)
            {
                if (networkConfig.type == 2)
                {
                    networkConfig.address = "";
                }
            }

            // 发送消息到硬件
            NetWorkService.Instance.SetNetDetectionInfo(networkDetection, async (brireria.Core.Device.Model.Protocol.ResultData<Brireria.Core.Device.Control.NetWork.model.NetworkDetection> result) =>
            {
                IsDetectionBtnRotating = false;

                if (result != null && result.IsSuccess)
                {
                    // The baseline is replaced only after the device accepts the write. On failure
                    // the old baseline stays, so the edits still count as pending and Apply is
                    // re-enabled to retry.
                    NetworkDetectInfoListBack = new ObservableCollection<NetworkDetectInfo>(
                        NetworkDetectInfoList.Select(item => item.DeepClone()).ToList()
                    );

                    NLogHelper.LogDebug($"设置网络检测成功");

                    //设备默认应用成功
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, ResourceDictionaryManager.GetResource("ScreenCtl_Detection")?.ToString() + ResourceDictionaryManager.GetResource("Debug_SetSuccessTip")?.ToString());
                }
                else
                {
                    // Only the failure path re-enables Apply here. The success path leaves it
                    // disabled, because the list now matches the new baseline.
                    IsDetectionBtnEnabled = true;
                    NLogHelper.LogDebug($"设置网络检测失败");

                    // 处理特定错误码
                    if (result?.Code == -1004)
                    {
                        // 设备操作失败,超时无响应
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failed, ResourceDictionaryManager.GetResource("ScreenCtl_Detection")?.ToString() + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout")?.ToString());
                    }
                    else
                    {
                        // 设备操作失败,返回错误码
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failed, ResourceDictionaryManager.GetResource("ScreenCtl_Detection")?.ToString() + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode")?.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// 检测添加与应用按钮的可用性
        /// </summary>
        public void CheckBtnEnable()
        {
            CheckUsingBtnEnable();
            CheckAddBtnEnable();
        }

        /// <summary>
        /// 检测应用按钮的可用性
        /// </summary>
        private void CheckUsingBtnEnable()
        {
            bool validError = NetworkDetectInfoList.Any(item => item.ValidError || string.IsNullOrEmpty(item.Address) || item.IsURLEdit);
            // Zip pairs rows by position and stops at the shorter list. The count check catches
            // added or removed rows, and a reordered list counts as changed. Apply is enabled only
            // when nothing is invalid or mid-edit and something differs from the last state read
            // or written.
            bool diffValue = NetworkDetectInfoList.Count != NetworkDetectInfoListBack.Count ||
                 NetworkDetectInfoList.Zip(NetworkDetectInfoListBack, (a, b) => a.EqualsByAddressAndEnable(b)).Any(diff => !diff);

            IsDetectionBtnEnabled = !validError && diffValue;
            NLogHelper.LogDebug($"更新网络检测应用可用性：{IsDetectionBtnEnabled}");
        }

        /// <summary>
        /// 检测添加开关可用性
        /// </summary>
        private void CheckAddBtnEnable()
        {
            bool validError = NetworkDetectInfoList.Any(item => item.ValidError || string.IsNullOrEmpty(item.Address) || item.IsURLEdit);
            // At most three type 0 entries are allowed. Add is enabled only while there are fewer
            // than three and no row is invalid, empty or being edited.
            bool addBtnEnable = NetworkDetectInfoList.Where(x => x.Type == 0).ToList().Count < 3;
            IsNDAddEnable = addBtnEnable && !validError;
            NLogHelper.LogDebug($"更新网络检测添加可用性：{IsNDAddEnable}");
        }

        /// <summary>
        /// 通用的二次确认弹窗
        /// </summary>
        private void ShowDialogWindow(DialogType dialogType, string content = "", string contentTip = "", Action confirmCallback = null, Action cancelCallback = null)
        {
            DialogWindow dialogWindow = new DialogWindow(true);
            DialogBoxViewModel vm = dialogWindow.DataContext as DialogBoxViewModel;
            // If the window's DataContext is not a DialogBoxViewModel, no dialog is shown and
            // neither callback ever runs.
            if (vm != null)
            {
                vm.SetDialogType(dialogType); // 设置弹窗类型
                // Empty content or tip falls back to the common warning texts.
                if (string.IsNullOrEmpty(content))
                {
                    content = ResourceDictionaryManager.GetResource("ScreenCtl_CommonWarning").ToString(); // 默认内容
                }

                if (string.IsNullOrEmpty(contentTip))
                {
                    contentTip = ResourceDictionaryManager.GetResource("ScreenCtl_CommonWarningmsg").ToString(); // 提示内容
                }
                vm.Content = content;
                vm.ContentTip = contentTip;
                vm.TipsVisibility = System.Windows.Visibility.Visible;
                // 设置取消按钮操作
                vm.CancelCallback = cancelCallback;
                // 设置确认按钮操作
                vm.ConfirmCallback = confirmCallback;
                // 显示窗口
                dialogWindow.ShowDialog();
            }
        }

        /// <summary>
        /// 二次确认IP地址是否符合特定连接方式
        /// <para>0  局域网连接</para>
        /// <para>1  AP连接: 192.168.41/192.168.42</para> 
        /// <para>2  WIFI局域网连接</para>
        /// </summary>
        private bool IsSpecificConnection(int connectionType)
        {
            // This returns false when DeviceModel is not a TreeDeviceItemModel or the type is not
            // 0 to 2. When the device reports IpBeans, the match is decided by the bean whose ip
            // equals the current address.
            bool flag = false;
            // 指定连接方式
            if (DeviceModel is TreeDeviceItemModel deviceItemVM)
            {
                switch (connectionType)
                {
                    case 0:
                        if (deviceItemVM.DeviceModel.IpBeans != null)
                        {
                            var beam = deviceItemVM.DeviceModel.IpBeans.Find(x => x.ip == DeviceModel.IpAddress);
                            if (beam?.type == DeviceConnectType.ETH0)
                            {
                                NLogHelper.LogDebug("二次确认-有线-匹配成功");
                                flag = true;
                            }
                        }
                        else
                        {
                            NLogHelper.LogWarn("二次确认-有线-设备回包IpBeans为空");
                            // Without IpBeans, a wired connection is assumed only when the address
                            // equals lastIP.
                            if (DeviceModel.IpAddress == lastIP)
                            {
                                flag = true;
                            }
                        }
                        break;

                    case 1:
                        if (deviceItemVM.DeviceModel.IpBeans != null)
                        {
                            var beam = deviceItemVM.DeviceModel.IpBeans.Find(x => x.ip == DeviceModel.IpAddress);
                            if (beam?.type == DeviceConnectType.AP)
                            {
                                NLogHelper.LogDebug("二次确认-AP-匹配成功");
                                flag = true;
                            }
                        }
                        else
                        {
                            NLogHelper.LogWarn("二次确认-AP-设备回包IpBeans为空");
                            if (DeviceModel.IpAddress != lastIP && (DeviceModel.IpAddress.IndexOf("192.168.41") != -1 || DeviceModel.IpAddress.IndexOf("192.168.42") != -1))
                            {
                                flag = true;
                            }
                        }
                        break;

                    case 2:
                        if (deviceItemVM.DeviceModel.IpBeans != null)
                        {
                            var beam = deviceItemVM.DeviceModel.IpBeans.Find(x => x.ip == DeviceModel.IpAddress);
                            if (beam?.type == DeviceConnectType.WLAN)
                            {
                                NLogHelper.LogDebug("二次确认-WIFI-匹配成功");
                                flag = true;
                            }
                        }
                        else
                        {
                            NLogHelper.LogWarn("二次确认-WIFI-设备回包IpBeans为空");
                            // This is the complement of the AP fallback. It requires an address
                            // that differs from lastIP and contains neither AP prefix, so the
                            // three fallbacks never all match the same address.
                            if (DeviceModel.IpAddress != lastIP && DeviceModel.IpAddress.IndexOf("192.168.41") == -1 && DeviceModel.IpAddress.IndexOf("192.168.42") == -1)
                            {
                                flag = true;
                            }
                        }
                        break;

                    default:
                        flag = false;
                        break;
                }
            }
            NLogHelper.LogDebug($"当前连接类型：{connectionType}，是否二次确认：{flag}");
            return flag;
        }

        private static int _timersyscle = 5;
        
        
        public class MemberValue
        {
            private string _member;
            private int _mvalue;
            private string _sValue;

            /// <summary>
            /// 成员
            /// </summary>
            public string Member
            {
                get
                {
                    return _member;
                }
                set
                {
                    _member = value;
                }
            }

            /// <summary>
            /// 对应的数值
            /// </summary>
            public int Mvalue
            {
                get
                {
                    return _mvalue;
                }
                set
                {
                    this._mvalue = value;
                }
            }

            /// <summary>
            /// 对应的字符串
            /// </summary>
            public string Svalue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    _sValue = value;
                }
            }
        }
    }
}
