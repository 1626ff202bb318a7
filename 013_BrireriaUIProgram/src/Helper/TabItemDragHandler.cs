/*
 * Acts as the drag source for material-library items. StartDrag tags each drag with a trace id and
 * marks the pressed item as checked. It then hands media-store items to OnDragFileOver and
 * built-in item data to OnDragItemOver. Both helpers build a WidgetList through WidgetDataManager,
 * serialize it into Data and DataObject, and set a Move effect. Sizes come from ProgramWidth,
 * ProgramHeight and ProgramType, which must be set before a drag starts. CanStartDrag decides
 * which items may be dragged, and the later callbacks log the trace id.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;
using Brireria.UI.Program.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Brireria.UI.Program.Helper
{
    /// <summary>
    /// 节目编辑器-素材库素材项拖拽处理
    /// </summary>
    public class TabItemDragHandler : IDragSource
    {
        /// <summary>
        /// The counter is static, so it is shared by every handler instance; Interlocked.Increment
        /// keeps ids distinct even across instances.
        /// </summary>
        private static long _dragSequence;
        /// <summary>
        /// Each StartDrag overwrites this id, so the Dropped, Finished and Cancelled logs show the
        /// id of the most recent drag on this instance.
        /// </summary>
        private string _currentDragOpId = string.Empty;
        public ProgramType ProgramType { get; set; }
        /// <summary>
        /// The program canvas size feeds the default widget size, the smaller side passed to
        /// CreateWidgetData, and the half-size payload of file drags. If left at 0, every payload
        /// size is 0.
        /// </summary>
        public int ProgramWidth;
        public int ProgramHeight;
        public void StartDrag(IDragInfo dragInfo)
        {
            try
            {
                // For example, the seventh drag started at 14:30:05.123 gets the id
                // "drag-143005.123-7".
                _currentDragOpId = $"drag-{DateTime.Now:HHmmss.fff}-{Interlocked.Increment(ref _dragSequence)}";
                NLogHelper.LogInfo($"[DragTrace] StartDrag begin, opId={_currentDragOpId}");
                if (dragInfo.SourceItem is not AbsDragWidgetItem item)
                {
                    NLogHelper.LogWarn($"[DragTrace] StartDrag sourceItem is null, opId={_currentDragOpId}");
                    return;
                }
                if (dragInfo.SourceCollection == null)
                {
                    NLogHelper.LogWarn($"[DragTrace] StartDrag sourceCollection is null, opId={_currentDragOpId}");
                    return;
                }
                // This must run before OnDragFileOver, which collects checked rows; it guarantees
                // the pressed row is part of the dragged set even if the user never ticked it.
                item.IsChecked = true;
                NLogHelper.LogInfo($"[DragTrace] StartDrag sourceType={item.GetType().Name}, opId={_currentDragOpId}");
                // Any other AbsDragWidgetItem subtype falls through both branches, so no payload
                // is set for it.
                if (item is DragWidgetItem<WidgetMediaStore> dragWidgetItem)
                {
                    OnDragFileOver(dragInfo, dragWidgetItem);
                }
                else if (item is DragWidgetItem<DragItemData> dragWidgetItem1)
                {
                    OnDragItemOver(dragInfo, dragWidgetItem1);
                }              
                // hasData=False here means one of the helper methods returned early without
                // building a payload.
                NLogHelper.LogInfo($"[DragTrace] StartDrag prepared effects={dragInfo.Effects}, hasData={dragInfo.Data != null}, opId={_currentDragOpId}");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "MediumDropSource.StartDrag", ex);
            }
        }
        /// <summary>
        /// Builds a one-widget payload for a built-in item. It stops without setting data when the
        /// item data is missing or disabled, or when CreateWidgetData returns null.
        /// </summary>
        private void OnDragItemOver(IDragInfo dragInfo, DragWidgetItem<DragItemData> dragItem)
        {
            WidgetList widgetList = new WidgetList(new List<WidgetData>());
            if (dragItem == null || dragItem.ItemData == null || !dragItem.ItemData.IsEnable)
            {
                return;
            }
            (int width, int height) = WidgetDataManager.Instance.GetWidgetWidthAndHeight(dragItem.ItemData.MediaType, ProgramWidth, ProgramHeight);
            widgetList.Width = width;
            widgetList.Height = height;
            WidgetData widget = WidgetDataManager.Instance.CreateWidgetData(dragItem, Math.Min(ProgramWidth, ProgramHeight), ProgramType, widgetList.Height);

            if (widget == null)
            {
                return;
            }

            // For an analog clock in a program where IsJtProgram() is true, the object returned by
            // CopyObject is edited instead of widget. If that object or its AnalogClock metadata
            // is null, the unmodified widget is used.
            if (ProgramType.IsJtProgram() && dragItem.ItemData.MediaType == MediaTypeEnum.ANALOG_CLOCK)
            {
                //如果是模拟栏目中模拟时钟素材，直接使用默认配置
                WidgetData widgetData = iJsonConvert.CopyObject<WidgetData>(widget);
                AnalogClock? analogClock = widgetData?.GetMetadata<AnalogClock>();
                if (widgetData != null && analogClock != null)
                {
                    //模拟时钟，所有素材是组合的素材，配置路径就是素材库的路径
                    analogClock.HourHand.Drawable = $"{AnalogClock.BackgroundImgPath}\\{analogClock.HourHand.Drawable}";
                    analogClock.MinuteHand.Drawable = $"{AnalogClock.BackgroundImgPath}\\{analogClock.MinuteHand.Drawable}";
                    analogClock.SecondHand.Drawable = $"{AnalogClock.BackgroundImgPath}\\{analogClock.SecondHand.Drawable}";
                    analogClock.Background.Drawable = $"{AnalogClock.BackgroundImgPath}\\{analogClock.Background.Drawable}";
                    widgetList.WidgetDataList.Add(widgetData);
                }
                else
                {
                    widgetList.WidgetDataList.Add(widget);
                }
            }
            else
            {
                widgetList.WidgetDataList.Add(widget);
            }

            if (widgetList.WidgetDataList.Count == 0)
            {
                return;
            }


            string jsonStr = iJsonConvert.SerializeObject(widgetList);
            dragInfo.Data = jsonStr;
            dragInfo.DataObject = jsonStr;
            // Move is used for material drags, while schedule rows are dragged with Copy.
            dragInfo.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Builds a payload from media-store rows. It collects the rows of that type from the
        /// source collection and keeps the checked ones; an Empty-type pressed row drags all of
        /// those checked rows, while any other type drags only the pressed row.
        /// </summary>
        private void OnDragFileOver(IDragInfo dragInfo, DragWidgetItem<WidgetMediaStore> mediaItem)
        {
            if (dragInfo.SourceCollection == null)
            {
                return;
            }
            List<DragWidgetItem<WidgetMediaStore>> sourceItems = [];
            foreach (var row in dragInfo.SourceCollection)
            {
                if (row is DragWidgetItem<WidgetMediaStore> fileWidget)
                {
                    sourceItems.Add(fileWidget);
                }
            }
            if (sourceItems.Count == 0)
            {
                return;
            }
            // Because StartDrag checks the pressed row first, this list includes that row whenever
            // it belongs to the source collection.
            List<DragWidgetItem<WidgetMediaStore>> dragItems = sourceItems.Where(n => n.IsChecked).ToList();
            if (dragItems.Count == 0)
            {
                return;
            }
            WidgetList widgetList = new WidgetList(new List<WidgetData>());
            // Items of the Empty authorize type are dragged together as every checked row. Any
            // other type drags just the pressed row.
            List<DragWidgetItem<WidgetMediaStore>> dragItemList = mediaItem.Type == AuthorizeTypeEnum.Empty
                ? dragItems
                : new List<DragWidgetItem<WidgetMediaStore>> { mediaItem }.Where(x => x != null).ToList();
            // Rows with null ItemData, or for which CreateWidgetData returns null, are skipped
            // instead of cancelling the whole drag.
            foreach (var dragItem in dragItemList)
            {
                if (dragItem is not { ItemData: not null })
                {
                    continue;
                }
                var widget = WidgetDataManager.Instance.CreateWidgetData(dragItem);
                if (widget == null)
                {
                    continue;
                }
                widgetList.WidgetDataList.Add(widget);
            }

            if (widgetList.WidgetDataList.Count == 0)
            {
                return;
            }
            // The payload size is half the program size, rounded down by integer division; for
            // example, 1920x1080 gives 960x540, and 1921 gives 960.
            widgetList.Width = this.ProgramWidth / 2;
            widgetList.Height = this.ProgramHeight / 2;
            string jsonStr = iJsonConvert.SerializeObject(widgetList);
            dragInfo.Data = jsonStr;
            dragInfo.DataObject = jsonStr;
            dragInfo.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Items that are not AbsDragWidgetItem are refused, and non-media items are always
        /// allowed. Media items of a type other than Empty are always allowed. Empty-type media
        /// items need IsLoadcompleted and IsExist both true; null counts as false.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.SourceItem is AbsDragWidgetItem item)
            {
                // 素材库素材项拖拽
                if (item is DragWidgetItem<WidgetMediaStore> dragWidgetItem)
                {
                    if (dragWidgetItem.Type != AuthorizeTypeEnum.Empty)
                    {
                        return true;
                    }
                    // With the null-conditional operator, a null ItemData makes both checks null,
                    // so the item is refused.
                    if (dragWidgetItem.ItemData?.IsLoadcompleted == null || dragWidgetItem.ItemData?.IsLoadcompleted == false)
                    {
                        return false;
                    }
                    if (dragWidgetItem.ItemData?.IsExist == null || dragWidgetItem.ItemData?.IsExist == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            NLogHelper.LogInfo($"[DragTrace] Source Dropped, opId={_currentDragOpId}, targetItemType={dropInfo.TargetItem?.GetType().Name ?? "null"}");
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
            NLogHelper.LogInfo($"[DragTrace] DragDropOperationFinished, opId={_currentDragOpId}, operationResult={operationResult}, hasData={dragInfo?.Data != null}");
            // After the operation ends, Effects is reset to None on the drag info this handler was
            // given.
            dragInfo.Effects = DragDropEffects.None;
        }

        public void DragCancelled()
        {
            NLogHelper.LogInfo($"[DragTrace] DragCancelled, opId={_currentDragOpId}");
        }

        /// <summary>
        /// Returning false reports the exception as not handled by this source.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The serialized drag payload; its JSON keys are "widgets", "width" and "height".
    /// </summary>
    internal class WidgetList
    {

        /// <summary>
        /// The constructor keeps the list reference it is given; every caller here passes a new
        /// empty list and then adds to it.
        /// </summary>
        public WidgetList(List<WidgetData> widgetDatas)
        {
            WidgetDataList = widgetDatas;
        }
        [JsonProperty("widgets")]
        public List<WidgetData> WidgetDataList { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }
    }
}
