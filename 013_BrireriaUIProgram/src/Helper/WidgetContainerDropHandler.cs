/*
 * Accepts drops on the window list: only string data is allowed, and it is read as a widget list
 * whose widgets go to Dropped together with the target window, or null when dropped on blank
 * space.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Program.Helper
{
    /// <summary>
    /// 节目编辑器-窗口列表拖入：素材库、编辑器素材列表或组件栏拖出的组件（TabItemDragHandler 的 JSON）
    /// 放进落点所在的窗口，落在空白处时放进一个新窗口。
    /// </summary>
    public class WidgetContainerDropHandler : IDropTarget
    {
        /// <summary>参数为落点窗口（空白处为 null）与拖入的组件</summary>
        public Action<WidgetContainerData?, List<WidgetData>>? Dropped { get; set; }

        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = dropInfo.Data is string ? DragDropEffects.Move : DragDropEffects.None;
        }

        public void Drop(IDropInfo dropInfo)
        {
            // A null result or an empty widget list ends the drop without calling Dropped.
            if (dropInfo.Data is string json && iJsonConvert.DeserializeObject<WidgetList>(json)?.WidgetDataList is { Count: > 0 } widgets)
            {
                Dropped?.Invoke(dropInfo.TargetItem as WidgetContainerData, widgets);
            }
        }
    }
}
