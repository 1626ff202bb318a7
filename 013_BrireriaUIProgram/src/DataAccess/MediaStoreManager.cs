/*
 * Media library service for the UI. Add, update and remove pass straight through to MediaStoreDB,
 * and the two queries also refresh each item's IsExist flag against the file system. Each
 * single-item call catches exceptions, logs them at debug level and returns false or null, so
 * callers get a result instead of an exception. GetAllWidgetMediaStores has no catch and returns
 * an empty collection when the database gives null.
 */
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Models.Enum;
using Brireria.UI.Program.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brireria.UI.Program.DataAccess
{

    public class MediaStoreManager
    {
        /// <summary>
        /// Created along with the manager; every database call in this class goes through this
        /// instance.
        /// </summary>
        private readonly MediaStoreDB _mediaStoreDB = new MediaStoreDB();
        private static MediaStoreManager? _instance;

        /// <summary>
        /// Creates the manager on the first call and hands back the same one afterwards.
        /// </summary>
        public static MediaStoreManager GetInstance()
        {
            _instance ??= new MediaStoreManager();
            return _instance;
        }

        /// <summary>
        /// 增加多媒体到媒体库
        /// </summary>
        /// <param name="widgetMediaStore"></param>
        public bool AddMediaStore(WidgetMediaStore widgetMediaStore)
        {
            try
            {
                // False when the database call throws or reports that the record was not added.
                return _mediaStoreDB.AddMediaStore(widgetMediaStore);
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug($"{ex}");
                return false;
            }
        }

        /// <summary>
        /// 更新媒体库
        /// </summary>
        /// <param name="widgetMediaStore"></param>
        public bool UpdateMediaStore(WidgetMediaStore widgetMediaStore)
        {
            try
            {
                // As with add, false when the call throws or no row changed.
                return _mediaStoreDB.ModifyMediaStore(widgetMediaStore);
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug($"{ex}");
                return false;
            }
        }

        /// <summary>
        /// 从媒体库移除
        /// </summary>
        /// <param name="widgetMediaStore"></param>
        public bool RemoveMediaStore(WidgetMediaStore widgetMediaStore)
        {
            try
            {
                // As with add, false when the call throws or the database reports a failure.
                return _mediaStoreDB.DeleteMediaStore(widgetMediaStore);
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug($"{ex}");
                return false;
            }
        }

        /// <summary>
        /// 查询媒体库存在性
        /// </summary>
        /// <param name="widgetMediaStore"></param>
        /// <returns></returns>
        public WidgetMediaStore? QueryMediaStore(WidgetMediaStore widgetMediaStore)
        {
            try
            {

                // Looks the record up by GuidStr alone and ignores the widget's other fields. The
                // result is a new object built from the stored record.
                var resultMediaStore = _mediaStoreDB.QueryMediaStoreList(widgetMediaStore.GuidStr);
                if (resultMediaStore != null)
                {
                    // A stored record can outlive its file, so existence is checked again here. A
                    // null result is returned as it is.
                    resultMediaStore.IsExist = FileHelper.IsExistFile(resultMediaStore.FilePath);
                }
                return resultMediaStore;
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug($"{ex}");
                return null;
            }
        }

        public ObservableCollection<WidgetMediaStore> GetAllWidgetMediaStores(List<MediaStoreType> mediaStoreTypes)
        {
            var widgetMediaStores = new List<WidgetMediaStore>();
            // A null result, which the database gives when its entity set is unavailable, leaves
            // the collection empty.
            var widgets = _mediaStoreDB.QueryMediaStoreListsByType(mediaStoreTypes);
            if (widgets != null)
            {
                foreach (var widgetMediaStore in widgets)
                {
                    // Each item gets IsExist refreshed from disk before it reaches the view.
                    widgetMediaStore.IsExist = FileHelper.IsExistFile(widgetMediaStore.FilePath);
                    widgetMediaStores.Add(widgetMediaStore);
                }
            }
            // Each call returns a new ObservableCollection that the caller owns.
            return new ObservableCollection<WidgetMediaStore>(widgetMediaStores);
        }
    }
}
