/*
 * Drag source for the editor's media list: a row that is a WidgetMediaStore is dragged out as one
 * serialized media widget, and any other item is handed to the drag handling inherited from
 * TabItemDragHandler.
 */
using System.Collections.ObjectModel;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.Helper
{
    /// <summary>
    /// 节目编辑器-素材区拖出：与素材库列表相同的拖拽处理，另持有编辑器当前的素材列表。
    /// 素材列表的行是素材库记录本身（不是列表项），拖出时带出它的媒体组件。
    /// </summary>
    public class MediumDragHandler : TabItemDragHandler, IDragSource
    {
        public ObservableCollection<WidgetMediaStore> AllFileItems { get; set; }

        void IDragSource.StartDrag(IDragInfo dragInfo)
        {
            // Items that are not library records go through the inherited drag unchanged.
            if (dragInfo.SourceItem is not WidgetMediaStore store)
            {
                StartDrag(dragInfo);
                return;
            }
            var widget = WidgetDataManager.Instance.CreateWidgetData(new DragWidgetItem<WidgetMediaStore>(WidgetTabType.Media, store));
            if (widget == null)
            {
                return;
            }
            // The widget is wrapped in a WidgetList sized at half the program, for example 960 by
            // 540 for a 1920 by 1080 program.
            dragInfo.Data = dragInfo.DataObject = iJsonConvert.SerializeObject(new WidgetList([widget]) { Width = ProgramWidth / 2, Height = ProgramHeight / 2 });
            dragInfo.Effects = DragDropEffects.Move;
        }

        bool IDragSource.CanStartDrag(IDragInfo dragInfo)
        {
            return dragInfo.SourceItem is WidgetMediaStore store ? store.IsExist : CanStartDrag(dragInfo);
        }
    }
}
