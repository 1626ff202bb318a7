/*
 * A view model for the static IP notice page that switches between a text view and an image view
 * through IsMainContentVisible, which starts true and so shows the text first. Running
 * IKnowCommand sets it to false to show the image. Any later single-item tree selection sets it
 * back to true, whatever was selected, null included. A list selection leaves it as it is, logs
 * the current value and hands on to the base class. Each path logs the view model's hash code, so
 * logs from separate instances can be told apart.
 */
namespace Brireria.UI.Device.ViewModel
{
    using Brireria.Base.Log;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Brireria.UI.Common.ViewModel;
    using Brireria.Bll.Model.Device;


    /// <summary>
    /// 静态IP通知页面VM
    /// </summary>
    public class StaticIPNoticeViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// 静态IP通知我知道了
        /// </summary>
        public ICommand IKnowCommand { get; }

        /// <summary>
        /// 是否显示主要内容（提示文案）
        /// false为显示页面图片，true为页面文案
        /// </summary>
        public bool IsMainContentVisible
        {
            get { return _isMainContentVisible; }
            set
            {
                SetProperty(ref _isMainContentVisible, value);
            }
        }
        private bool _isMainContentVisible = true;

        /// <summary>
        /// ctor
        /// </summary>
        public StaticIPNoticeViewModel() : base(false)
        {
            // 静态IP通知页面我知道了
            IKnowCommand = new DelegateCommand<object>(OnIKnow, (arg) => true);
        }

        /// <summary>
        /// 静态IP通知页面我知道了
        /// </summary>
        /// <param name="obj"></param>
        private void OnIKnow(object obj)
        {
            // The old value is read before the assignment below, so the log shows the real
            // transition, e.g. "True->false".
            var prevVisible = IsMainContentVisible;
            // The as-cast gives null when the selection is not a TreeItemModel, and the log then
            // shows an empty selectedSn instead of throwing.
            var sn = (SelectedTreeItemModel as TreeItemModel)?.SN;
            string msg = $"[StaticIPNotice] OnIKnow vmHash={GetHashCode()} selectedSn={sn} IsMainContentVisible {prevVisible}->false";
            NLogHelper.LogInfo(LogModuleType.UI, msg);
            NLogHelper.LogInfo(LogModuleType.UI, "用户点击我知道了，系统继续等待自动IP分配");
            // 切换到图片视图
            IsMainContentVisible = false;
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            var prevVisible = IsMainContentVisible;
            if (model is TreeDeviceItemModel deviceItem)
            {
                var device = deviceItem.DeviceModel;
                string msg = $"[StaticIPNotice] OnTreeItemSelectChanged(单选路径) vmHash={GetHashCode()} sn={deviceItem.SN} status={device?.Status} IsMainContentVisible {prevVisible}->true";
                NLogHelper.LogInfo(LogModuleType.UI, msg);
            }
            else
            {
                string msg = $"[StaticIPNotice] OnTreeItemSelectChanged(单选路径) vmHash={GetHashCode()} model={(model == null ? "null" : model.GetType().Name)} IsMainContentVisible {prevVisible}->true";
                NLogHelper.LogInfo(LogModuleType.UI, msg);
            }
            // This runs on both branches, even for a null model, so the text view always comes
            // back here.
            IsMainContentVisible = true;
        }

        protected override void OnTreeDeviceItemListSelectChanged(List<TreeDeviceItemModel> treeDeviceModelList)
        {
            // A null list counts as zero, and the empty-string branch below then keeps Select from
            // running on null.
            int count = treeDeviceModelList?.Count ?? 0;
            string sns = count == 0 ? "" : string.Join(",", treeDeviceModelList.Select(x => x.SN));
            string msg = $"[StaticIPNotice] OnTreeDeviceItemListSelectChanged(列表路径) vmHash={GetHashCode()} count={count} sns=[{sns}] IsMainContentVisible={IsMainContentVisible}(列表路径不会在此处自动恢复主体可见性)";
            NLogHelper.LogInfo(LogModuleType.UI, msg);
            // The base handler runs after logging, and visibility is left untouched on this path.
            base.OnTreeDeviceItemListSelectChanged(treeDeviceModelList);
        }
    }
}
