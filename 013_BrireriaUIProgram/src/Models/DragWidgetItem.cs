/*
 * Items of the bottom media and widget lists that can be dragged into a program: a base class
 * holds the owning tab, the authorization type and a bindable check state, and a generic subclass
 * carries the item's payload, such as a widget-bar entry.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// 底部素材/组件列表中可拖入节目的一项。
    /// </summary>
    public abstract class AbsDragWidgetItem : ViewModelBase
    {
        private bool _isChecked;

        protected AbsDragWidgetItem(WidgetTabType tabType)
        {
            TabType = tabType;
        }

        public WidgetTabType TabType { get; }

        /// <summary>授权类型；Empty（无授权限制）的素材可多选一起拖入</summary>
        public AuthorizeTypeEnum Type { get; set; } = AuthorizeTypeEnum.Empty;

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }
    }

    public class DragWidgetItem<T> : AbsDragWidgetItem
    {
        public DragWidgetItem(WidgetTabType tabType, T itemData) : base(tabType)
        {
            ItemData = itemData;
        }

        public T ItemData { get; set; }
    }

    /// <summary>
    /// 组件栏（文本、时钟、天气…）中的一项：要创建的组件类型及是否可用。
    /// </summary>
    public class DragItemData
    {
        public MediaTypeEnum MediaType { get; set; }

        /// <summary>
        /// New widget-bar entries are enabled unless set otherwise.
        /// </summary>
        public bool IsEnable { get; set; } = true;
    }

    public enum AuthorizeTypeEnum
    {
        Empty
    }
}
