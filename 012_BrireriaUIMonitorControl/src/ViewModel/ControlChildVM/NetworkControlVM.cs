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
        private volatile int _wifiLoopVersion = 0;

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
            int loopVersion = ++_wifiLoopVersion;


            TaskAsyncHelper.Run(() =>
            {
                while (IsTimerrunning == true && loopVersion == _wifiLoopVersion)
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
    }
}
