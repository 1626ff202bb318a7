/*
 * Acts as the drag source for rows of the program schedule list. CanStartDrag lets a row be
 * dragged only when its IsProgramCheckPass flag is true. StartDrag then serializes that row into a
 * string and offers it with a Copy effect. StartDrag sets nothing when AllFileItems is null or
 * empty, so that property must be filled before a drag. The remaining callbacks only write debug
 * logs.
 */
using GongSolutions.Wpf.DragDrop;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Brireria.UI.Program.Helper
{
    /// <summary>
    /// 节目编辑器-节目表拖拽处理
    /// </summary>
    public class ScheduleDragHandler : IDragSource
    {

        /// <summary>
        /// This collection only gates dragging: StartDrag checks that it is non-null and non-empty
        /// but never reads its contents.
        /// </summary>
        public ObservableCollection<PlayListData> AllFileItems { get; set; }
        public void StartDrag(IDragInfo dragInfo)
        {
            try
            {
                if (AllFileItems == null || AllFileItems.Count == 0)
                {
                    return;
                }
                if (dragInfo.SourceItem is not PlayListData data)
                {
                    return;
                }

                // The same serialized row goes into both Data and DataObject, so a drop target
                // reading either one gets an identical string.
                string jsonStr = iJsonConvert.SerializeObject(data);
                dragInfo.Data = jsonStr;
                dragInfo.DataObject = jsonStr;
                // Copy leaves the schedule row in place; the target receives only the serialized
                // description.
                dragInfo.Effects = DragDropEffects.Copy;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed serialization just leaves
                // the drag without a payload.
                NLogHelper.LogError(LogModuleType.UI, "MediumDropSource.StartDrag", ex);
            }
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.SourceItem is PlayListData data)
            {
                return data.IsProgramCheckPass; // 只有通过检查的节目才能拖拽
            }
            return false;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            NLogHelper.LogDebug("MediumDropSource.Dropped", "Dropped");
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
            NLogHelper.LogDebug("MediumDropSource.DragDropOperationFinished", "DragDropOperationFinished");
        }

        public void DragCancelled()
        {
            NLogHelper.LogDebug("MediumDropSource.DragCancelled", "DragCancelled");
        }

        /// <summary>
        /// Returning false tells the drag library that this handler did not deal with the
        /// exception.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            return false;
        }
    }
}
