using System.Collections.ObjectModel;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.Helper
{
    /// <summary>
    /// 节目编辑器-素材区拖出：与素材库列表相同的拖拽处理，另持有编辑器当前的素材列表。
    /// </summary>
    public class MediumDragHandler : TabItemDragHandler
    {
        public ObservableCollection<WidgetMediaStore> AllFileItems { get; set; }
    }
}
