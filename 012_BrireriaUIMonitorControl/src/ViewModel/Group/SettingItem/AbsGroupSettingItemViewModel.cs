using System.Collections.Generic;
using System.Windows.Input;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.Home;

namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem
{
    /// <summary>
    /// Base for the setting cards on the group control page. A card click and the "more" action
    /// both open the group details page named by GetDetailsPageViewType, for the devices of the
    /// selected group.
    /// </summary>
    public abstract class AbsGroupSettingItemViewModel : AbsSettingViewModel
    {
        private bool _isSingleZoneButton = true;
        /// <summary>
        /// 是否单个按钮
        /// </summary>
        public bool IsSingleZoneButton
        {
            get { return _isSingleZoneButton; }
            set { SetProperty(ref _isSingleZoneButton, value); }
        }

        private string _title = string.Empty;
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _currentStatusDesc = string.Empty;
        /// <summary>
        /// 当前状态描述
        /// </summary>
        public string CurrentStatusDesc
        {
            get { return _currentStatusDesc; }
            set { SetProperty(ref _currentStatusDesc, value); }
        }

        private ICommand _cardClickCommand;
        /// <summary>
        /// 卡片点击事件
        /// </summary>
        public ICommand CardClickCommand => _cardClickCommand ??= new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnCardClickAction, arg => true);

        private ICommand _moreClickCommand;
        /// <summary>
        /// 进入子页面
        /// </summary>
        public ICommand MoreClickCommand => _moreClickCommand ??= new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnMoreClickAction, arg => true);

        protected abstract GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType();

        protected virtual void OnCardClickAction(object obj)
        {
            OnMoreClickAction(obj);
        }

        protected virtual void OnMoreClickAction(object obj)
        {
            var viewType = GetDetailsPageViewType();
            MonitorControlTrackingUtil.TrackGroupNavigationClick(viewType, TrackedDeviceModels);
            var para = new Dictionary<string, object>()
            {
                { "ViewType", viewType }
            };
            RouterManager.Instance.GroupMonitorHomeSettingRouter?.NavigateTo(MonitorHomeSettingNavigationRouterName.SettingDetails, para);
        }
    }
}
