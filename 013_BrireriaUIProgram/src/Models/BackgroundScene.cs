using System;
using System.Linq;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Newtonsoft.Json;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// 节目中新增的一页：空白页，或复制同一节目中另一页的内容（复制出的页、区域和组件都取新的 Uuid）。
    /// </summary>
    public class BackgroundScene : SceneData
    {
        [JsonIgnore]
        private readonly PlayListData _playList;

        public BackgroundScene(PlayListData playList)
        {
            _playList = playList;
        }

        /// <summary>
        /// 复制节目中 Uuid 为 sceneUuid 的页；找不到时保持空白页
        /// </summary>
        public void CopyFromScene(Guid sceneUuid)
        {
            var source = _playList?.SceneItems.FirstOrDefault(s => s.Uuid == sceneUuid);
            if (source == null)
            {
                return;
            }

            // A JSON round trip gives a deep copy that shares nothing with the source page.
            var copy = source.CopyObject();
            Name = copy.Name;
            Type = copy.Type;
            Enable = copy.Enable;
            BackgroundColor = copy.BackgroundColor;
            BackgroundDrawable = copy.BackgroundDrawable;
            BackgroundMusic = copy.BackgroundMusic;
            Rules = copy.Rules;
            RepeatCount = copy.RepeatCount;
            Duration = copy.Duration;
            CalculatedDuration = copy.CalculatedDuration;
            Constraints = copy.Constraints;
            AudioGroup = copy.AudioGroup;

            Page = copy.Page;
            Page.Uuid = Guid.NewGuid();
            foreach (var widget in Page.Widgets)
            {
                widget.Uuid = Guid.NewGuid();
            }
            foreach (var container in Page.WidgetContainers)
            {
                container.Uuid = Guid.NewGuid();
                container.WinId = IntPtr.Zero;
                foreach (var widget in container.Contents.Widgets)
                {
                    widget.Uuid = Guid.NewGuid();
                }
            }
        }
    }
}
