/*
 * Backs the cloud server card. It localizes its title, hides itself when the device model's config
 * lacks the Calrano flag, and keeps the selected device model in amt. Private helpers read the
 * bind state through CloudServerConfigService for amt and map it to a resource key for the status
 * text.
 */
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Log;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Control.ServerConfig.Model;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    public class CloudServerSettingItemViewModel : AbsSettingItemViewModel
    {
        private const string TitleResourceName = "Control_CloudServer";
        /// <summary>
        /// This holds the resource key of the last computed bind state. It starts as the bound key
        /// and is replaced by SetBindStatus.
        /// </summary>
        private string currentStatisNameKey = "CloudServer_BeBind";
        /// <summary>
        /// V云服务状态
        /// </summary>
        private string _bindStatus;
        public string BindStatus
        {
            get => _bindStatus;
            set
            {
                base.SetProperty<string>(ref _bindStatus, value);
            }
        }

        /// <summary>
        /// 是否显示V箱云配置
        /// </summary>
        private bool _isDisplayCloudServer = true;
        public bool IsDisplayCloudServer
        {
            get => _isDisplayCloudServer;
            set
            {
                base.SetProperty<bool>(ref _isDisplayCloudServer, value);
            }
        }

        public CloudServerSettingItemViewModel() : base()
        {
            IsSingleZoneButton = true;
            CurrentStatusDesc = string.Empty;
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
            // Title and status text are refreshed whenever the UI language changes.
            base.RegisterLanguageChangedHandler(LanguageChanged);
        }

        private void LanguageChanged(object sender, Config.LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
            CurrentStatusDesc = string.Empty;
        }
        
        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return MonitorHomeSettingDetailsViewType.CloudServer;
        }

        /// <summary>
        /// Device model updates are ignored here, and the card takes its device from
        /// OnTreeItemModelChanged instead.
        /// </summary>
        protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            
        }
        
        public override void OnTreeItemModelChanged(TreeItemModel model)
        {
            base.OnTreeItemModelChanged(model);
            TreeDeviceItemModel treeDeviceItemModel = model as TreeDeviceItemModel;
            if (treeDeviceItemModel != null)
            {
                // V箱机型不显示V云服务器配置
                IsDisplayCloudServer = treeDeviceItemModel.DeviceModel?.SFConfig?.ConfigInfo.Calrano ?? false;
                
                // amt receives the device model used by GetBindInfo and by the base class's
                // tracking call.
                amt = treeDeviceItemModel.DeviceModel;
                IsLoading = true;
                CurrentStatusDesc = string.Empty;
                IsLoading = false;
            }
        }

        /// <summary>
        /// This returns null when no device is selected. Otherwise it builds a new service for amt
        /// and returns its bind status.
        /// </summary>
        private CalranoConfigModel GetBindInfo()
        {
            if (amt == null)
            {
                return null;
            }
            CloudServerConfigService service = new CloudServerConfigService(amt);
            return service.GetBindStatus();
        }

        /// <summary>
        /// 设置绑定后的状态
        /// </summary>
        /// <param name="info"></param>
        private void SetBindStatus(CalranoConfigModel info)
        {
            currentStatisNameKey = GetBindStatusString(info);
            CurrentStatusDesc = ResourceDictionaryManager.GetResource(currentStatisNameKey);
        }

        /// <summary>
        /// IsBind takes priority. Otherwise, a missing URL, user name or password gives
        /// CloudServer_NotBind, and all three present gives CloudServer_Bind_Saved. A null info
        /// reaches CloudServer_NotBind because info?.BaseUrl is null.
        /// </summary>
        private string GetBindStatusString(CalranoConfigModel info)
        {
            if (info?.IsBind ?? false)
            {
                return "CloudServer_BeBind";
            }
            else if (string.IsNullOrEmpty(info?.BaseUrl) || string.IsNullOrEmpty(info?.UserName) || string.IsNullOrEmpty(info?.Password))
            {
                return "CloudServer_NotBind";
            }
            else
            {
                return "CloudServer_Bind_Saved";
            }
        }        
    }
}
