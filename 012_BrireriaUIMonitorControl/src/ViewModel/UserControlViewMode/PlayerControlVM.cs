/*
 * A device-selection view model that exposes only a bindable title with a default text and ignores
 * tree selection changes.
 */
using Newtonsoft.Json;
using Brireria.UI.Common;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    /// <summary>
    /// 播放控制ViewModel
    /// </summary>
    public class PlayerControlVM : UiDeviceSelectedViewModel
    {
        private string _titleInfo = "排期景区宣传";
        public string TitleInfo
        {
            get
            {
                return _titleInfo;
            }
            set
            {
                // SetProperty updates the field and raises change notification for bindings.
                SetProperty(ref _titleInfo, value);
            }
        }
        public PlayerControlVM() : base(false)
        {

        }

        /// <summary>
        /// Left empty, so selecting a tree item has no effect here.
        /// </summary>
        protected override void OnTreeItemSelectChanged(Brireria.Bll.Model.Device.TreeItemModel model)
        {
        }
    }
}
