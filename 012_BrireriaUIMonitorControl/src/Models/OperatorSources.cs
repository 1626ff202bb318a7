/*
 * Builds a fixed, single-choice list of operation-source filters and reports the chosen item's
 * integer keys to the callback given at construction. Every item shares one delegate pointing at
 * OnChange. Checking any item therefore unchecks the others and forwards that item's EnumKey.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using System.Collections.ObjectModel;

namespace Brireria.UI.MonitorControl.Models
{
    public class OperatorSources:ViewModelBase
    {

        private Action<OperatorSourceItem> changeAction;
        private Action<List<int>> itemChangeAction;

        private ObservableCollection<OperatorSourceItem> _items;

        public ObservableCollection<OperatorSourceItem> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }


        public OperatorSources(Action<List<int>> itemChangeAction)
        {
            this.itemChangeAction = itemChangeAction;
            // The delegate is created before the items because each item's constructor stores it.
            changeAction =new Action<OperatorSourceItem>(OnChange);
            // The first entry starts checked and has null keys, so selecting it passes null to
            // itemChangeAction. Each other entry carries the integer codes grouped under its
            // label.
            _items = new ObservableCollection<OperatorSourceItem>
            {
                new OperatorSourceItem(ResourceDictionaryManager.GetResource("All", "All"),null,changeAction,true),
                new OperatorSourceItem(ResourceDictionaryManager.GetResource("RunRecord_Source_Unknown", "未知"),new List<int>{ 0, 3, 5, 6, 7, 8, 12, 14, 15, 16, 21 },changeAction),
                new OperatorSourceItem(ResourceDictionaryManager.GetResource("RunRecord_Source_ViPlexHandy", "屏精灵移动端"),new List<int>{ 1, 18 },changeAction),
                new OperatorSourceItem(ResourceDictionaryManager.GetResource("RunRecord_Source_ViPlexExpress", "屏精灵桌面端"),new List<int>{ 2 },changeAction),
                new OperatorSourceItem(ResourceDictionaryManager.GetResource("RunRecord_Source_CALRANO", "屏精灵网页端"),new List<int>{ 4 },changeAction),
                new OperatorSourceItem(ResourceDictionaryManager.GetResource("RunRecord_Source_Terminal", "终端"),new List<int>{ 9, 10, 13 },changeAction),
                new OperatorSourceItem(ResourceDictionaryManager.GetResource("RunRecord_Source_UDisk", "U盘"),new List<int>{ 11 },changeAction),
            };
        }

        /// <summary>
        /// Clearing the other items assigns false, which never invokes an item callback, so this
        /// method does not re-enter itself. itemChangeAction runs once per true assignment, after
        /// the other items are cleared.
        /// </summary>
        private void OnChange(OperatorSourceItem operatorSourceItem)
        {
            foreach (var item in _items)
            {
                if (item != operatorSourceItem)
                {
                    item.IsChecked = false;
                }
            }
            itemChangeAction.Invoke(operatorSourceItem.EnumKey);
        }

    }
}
