/*
 * Fills the bottom tab's asset list from MediaStoreManager, one DragWidgetItem per non-null store
 * whose type is in StoreTypes, and handles checking, deleting and newly imported assets. An import
 * reported through UpdateMediaStoreInfo finds or adds the item, makes it the only checked one and
 * asks the view to scroll to it. A delete removes the item from the list only when the manager
 * reports that the store was removed. DocumentWidgetListControlViewModel reuses all of this with
 * document store types, tab type and extensions, and exposes the same collection under a second
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Utils.Models.Enum;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.ViewModel.BottomTab
{
    /// <summary>
    /// 底部素材库列表（图片、视频、GIF）：从素材库加载、导入、勾选、删除。
    /// </summary>
    public class MediaListControlViewModel : AbsTabWidgetListControlViewModel
    {
        /// <summary>
        /// OnRefreshList replaces this collection as a whole, and the setter raises the change.
        /// Inserts and removals made elsewhere rely on the collection's own notifications.
        /// </summary>
        private ObservableCollection<DragWidgetItem<WidgetMediaStore>> _mediaItems = new();
        private ICommand _deleteItemCommand;
        private ICommand _mediumResolutionsCommand;

        public ObservableCollection<DragWidgetItem<WidgetMediaStore>> MediaItems
        {
            get => _mediaItems;
            set => SetProperty(ref _mediaItems, value);
        }

        /// <summary>列表请视图滚动到第一个勾选项（由视图设置）</summary>
        public Action OnScrollToSelectedItem { get; set; }

        /// <summary>分辨率筛选项被点过；筛选弹窗关闭时据此重新筛选</summary>
        public bool IsClickRes { get; set; }

        /// <summary>
        /// Overridden by the document list; each item is created with this tab type.
        /// </summary>
        protected virtual WidgetTabType TabType => WidgetTabType.Media;

        /// <summary>
        /// A new list is built on each read, and the document subclass overrides it.
        /// </summary>
        protected virtual List<MediaStoreType> StoreTypes => new() { MediaStoreType.PICTURE, MediaStoreType.VIDEO, MediaStoreType.GIF };

        protected override List<string> GetCheckFileExtensions()
        {
            return new List<string> { "jpg", "jpeg", "png", "bmp", "webp", "gif", "mp4", "avi", "mkv", "mov", "wmv", "flv", "ts" };
        }

        public override void OnRefreshList()
        {
            // Only the store types chosen by StoreTypes are fetched; null entries are dropped on
            // the next line.
            var stores = MediaStoreManager.GetInstance().GetAllWidgetMediaStores(StoreTypes);
            MediaItems = new ObservableCollection<DragWidgetItem<WidgetMediaStore>>(
                stores.Where(x => x != null).Select(x => new DragWidgetItem<WidgetMediaStore>(TabType, x)));
        }

        /// <summary>导入完成的素材加入列表并勾选，视图随后滚动到它</summary>
        protected override void UpdateMediaStoreInfo(WidgetMediaStore mediaStoreSource, WidgetMediaStore newInfo)
        {
            base.UpdateMediaStoreInfo(mediaStoreSource, newInfo);
            // The base update always runs. The list is touched only when there is a source store.
            if (mediaStoreSource == null)
            {
                return;
            }
            // Items are matched by GuidStr. An unknown store goes to index 0, so the new import
            // appears at the top.
            var item = MediaItems.FirstOrDefault(x => x.ItemData.GuidStr == mediaStoreSource.GuidStr);
            if (item == null)
            {
                item = new DragWidgetItem<WidgetMediaStore>(TabType, mediaStoreSource);
                MediaItems.Insert(0, item);
            }
            // Clearing every check before checking this item leaves it as the only checked item.
            InitFileItemChecked();
            item.IsChecked = true;
            OnScrollToSelectedItem?.Invoke();
        }

        public void InitFileItemChecked()
        {
            foreach (var item in MediaItems)
            {
                item.IsChecked = false;
            }
        }

        /// <summary>勾选状态与列表中的选中项一致</summary>
        public void SetFileItemValue(List<AbsDragWidgetItem> selectedItems)
        {
            foreach (var item in MediaItems)
            {
                // An item stays checked only if it is in selectedItems; an empty list unchecks
                // everything. selectedItems must not be null.
                item.IsChecked = selectedItems.Contains(item);
            }
        }

        public void SelectAll()
        {
            foreach (var item in MediaItems)
            {
                item.IsChecked = true;
            }
        }

        /// <summary>Delete 键：删除所有勾选的素材</summary>
        public void DeleteKey()
        {
            // ToList takes a snapshot first, because DeleteItem removes from MediaItems and the
            // live collection cannot change while it is being enumerated.
            foreach (var item in MediaItems.Where(x => x.IsChecked).ToList())
            {
                DeleteItem(item);
            }
        }

        /// <summary>删除一项素材（参数为列表项）：从素材库和列表中移除</summary>
        public ICommand DeleteItemCommand => _deleteItemCommand ??= new DelegateCommand<object>(obj =>
        {
            // A parameter that is not a media item is ignored.
            if (obj is DragWidgetItem<WidgetMediaStore> item)
            {
                DeleteItem(item);
            }
        });

        /// <summary>分辨率筛选弹窗关闭：点过筛选项时重新加载列表</summary>
        public ICommand MediumResolutionsCommand => _mediumResolutionsCommand ??= new DelegateCommand<object>(_ =>
        {
            // Closing the filter popup without having clicked a resolution option does not reload.
            // The flag is cleared before the reload, so the next close needs a new click.
            if (!IsClickRes)
            {
                return;
            }
            IsClickRes = false;
            OnRefreshList();
        });

        private void DeleteItem(DragWidgetItem<WidgetMediaStore> item)
        {
            // If the manager fails to remove the store, the item stays in the list.
            if (MediaStoreManager.GetInstance().RemoveMediaStore(item.ItemData))
            {
                MediaItems.Remove(item);
            }
        }
    }

    /// <summary>
    /// 底部文档列表（Word、Excel、PPT）。
    /// </summary>
    public class DocumentWidgetListControlViewModel : MediaListControlViewModel
    {
        /// <summary>
        /// This is the same collection object as MediaItems, not a copy.
        /// </summary>
        public ObservableCollection<DragWidgetItem<WidgetMediaStore>> DocumentItems => MediaItems;

        protected override WidgetTabType TabType => WidgetTabType.Document;

        public override void OnRefreshList()
        {
            base.OnRefreshList();
            // DocumentItems is computed from MediaItems, so replacing MediaItems raises a change
            // only for MediaItems. Raising DocumentItems here makes its bindings pick up the new
            // collection.
            RaisePropertyChanged(nameof(DocumentItems));
        }

        protected override List<MediaStoreType> StoreTypes => new() { MediaStoreType.WORD, MediaStoreType.EXCEL, MediaStoreType.PPT };

        protected override List<string> GetCheckFileExtensions()
        {
            return new List<string> { "doc", "docx", "pdf", "xls", "xlsx", "ppt", "pptx" };
        }
    }
}
