using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Device.DAL.DBModel;
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.ProgramCheck;
using brireria.Core.Device.Model.Device;

namespace BLL.Program
{
    /// <summary>
    /// 节目单业务入口：增删查改节目单与页面、页面重名检查、设备关联节目
    /// </summary>
    public class PlayListService : NormalSingleton<PlayListService>
    {
        /// <summary>
        /// 请求界面跳转到节目页
        /// </summary>
        public event Action? NavigateToProgram;

        public bool AddPlayList(PlayListData playListData)
        {
            return NormalSingleton<PlayListManager>.Instance.AddPlayList(playListData);
        }

        public bool DeletePlayList(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
                return false;
            return NormalSingleton<PlayListManager>.Instance.DeletePlayList(uuid);
        }

        public PlayListData? GetPlayListDataByUuid(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
                return null;
            return NormalSingleton<PlayListManager>.Instance.QueryPlayList(uuid);
        }

        /// <summary>
        /// 节目单内是否已有同名页面
        /// </summary>
        public bool CheckPageNameIsExists(string? playListUuid, string pageName)
        {
            var playList = GetPlayListDataByUuid(playListUuid);
            return playList?.SceneItems?.Any(scene => scene?.Page?.Name == pageName) ?? false;
        }

        public bool UpdateDeviceRelatedProgram(string sn, string programId, int programType = 0)
        {
            return NormalSingleton<PlayListManager>.Instance.UpdateDeviceRelatedProgram(sn, programId, programType);
        }

        /// <summary>
        /// 当前操作的设备（新建节目按它判断是否超宽屏）
        /// </summary>
        private DeviceModel? _deviceModel;

        public void SetDeviceModel(DeviceModel? deviceModel)
        {
            _deviceModel = deviceModel;
        }

        public DeviceRelatedProgramsEntity? QueryDeviceRelatedProgram(string sn)
        {
            return NormalSingleton<PlayListManager>.Instance.QueryDeviceRelatedProgram(sn);
        }

        public List<PlayListData> GetPlayListDatas()
        {
            return NormalSingleton<PlayListManager>.Instance.QueryPlayLists();
        }

        public List<PlayListData> GetPlayListMetaListByProgramType(ProgramType programType)
        {
            return NormalSingleton<PlayListManager>.Instance.QueryPlayListMetaList(programType);
        }

        /// <summary>
        /// 保存节目单，更新时间取当前时间
        /// </summary>
        public bool UpdatePlayList(PlayListData playListData)
        {
            if (playListData == null)
                return false;
            playListData.DesktopUpdatetime = DateTime.Now;
            return NormalSingleton<PlayListManager>.Instance.ModifyPlayList(playListData);
        }

        /// <summary>
        /// 同类型节目中是否已有同名节目
        /// </summary>
        public bool CheckProgramNameIsExists(ProgramType programType, string name)
        {
            return GetPlayListMetaListByProgramType(programType).Any(p => p.Name == name);
        }

        /// <summary>
        /// 节目是否为空（没有任何控件），不存在的节目也算空
        /// </summary>
        public bool CheckProgramIsNull(string uuid)
        {
            return ProgramCheckManager.GetInstance().IsPlayListEmpty(GetPlayListDataByUuid(uuid));
        }

        /// <summary>
        /// 新建带一个空页面的节目并存库；名称为“节目”加同类型节目中最大序号加一
        /// </summary>
        public bool CreateDefaultPlayList(int width, int height, out PlayListData? playListData, out Guid id, bool isJT = false)
        {
            var programType = isJT ? ProgramType.JtProgram : ProgramType.Common;
            string prefix = ResourceDictionaryManager.GetResource("Text_Program");
            int next = GetPlayListMetaListByProgramType(programType)
                .Select(p => p.Name != null && p.Name.StartsWith(prefix) && int.TryParse(p.Name.Substring(prefix.Length), out int n) ? n : 0)
                .DefaultIfEmpty(0).Max() + 1;

            playListData = isJT ? new JtPlayListData() : new PlayListData();
            playListData.Name = prefix + next;
            playListData.Width = width;
            playListData.Height = height;
            playListData.ProgramType = programType;
            playListData.IsSuperWideScreen = NormalSingleton<PlayListManager>.Instance.IsSupportSuperWideScreen(_deviceModel);
            playListData.SceneItems.Add(CreateScene(ResourceDictionaryManager.GetResource("Program_Page") + 1, 0));
            id = Guid.Parse(playListData.Uuid);
            return AddPlayList(playListData);
        }

        /// <summary>
        /// 复制节目：从库中读取后整体拷贝，换新的节目、页面、窗口、控件 Uuid，名称后加 (n) 避免重名。
        /// 成功时 playListData 指向新节目。
        /// </summary>
        public bool CopyPlayList(ref PlayListData playListData)
        {
            var source = GetPlayListDataByUuid(playListData?.Uuid);
            if (source == null)
                return false;
            var copy = (PlayListData)iJsonConvert.DeserializeObject(source.SerializeObject(), source.GetType());
            if (copy == null)
                return false;
            copy.Uuid = Guid.NewGuid().ToString();
            int n = 1;
            while (CheckProgramNameIsExists(source.ProgramType, $"{source.Name}({n})"))
                n++;
            copy.Name = $"{source.Name}({n})";
            copy.DesktopCreatetime = copy.DesktopUpdatetime = DateTime.Now;
            foreach (var scene in copy.SceneItems)
                RenewUuids(scene);
            if (!AddPlayList(copy))
                return false;
            playListData = copy;
            return true;
        }

        /// <summary>
        /// 页面（场景）是否没有任何控件
        /// </summary>
        public bool CheckProgramPageIsNull(Guid pageUuid, string playListUuid)
        {
            var page = GetPlayListDataByUuid(playListUuid)?.SceneItems.FirstOrDefault(s => s.Uuid == pageUuid)?.Page;
            return page == null
                || !(page.Widgets?.Any(w => w != null) ?? false)
                && !(page.WidgetContainers?.Any(c => c?.Contents?.Widgets?.Any(w => w != null) ?? false) ?? false);
        }

        /// <summary>
        /// 在节目末尾加一个空页面并存库，返回新页面的 Uuid 与序号（从 0 起）
        /// </summary>
        public bool AddNewPage(string pageName, string playListUuid, ref Guid pageUuid, ref int pageOrder)
        {
            var playList = GetPlayListDataByUuid(playListUuid);
            if (playList == null)
                return false;
            var scene = CreateScene(pageName, playList.SceneItems.Count);
            playList.SceneItems.Add(scene);
            if (!UpdatePlayList(playList))
                return false;
            pageUuid = scene.Uuid;
            pageOrder = scene.OrderNumber;
            return true;
        }

        /// <summary>
        /// 删除页面并存库，其余页面重新编号
        /// </summary>
        public bool DeletePage(Guid pageUuid, string playListUuid)
        {
            var playList = GetPlayListDataByUuid(playListUuid);
            var scene = playList?.SceneItems.FirstOrDefault(s => s.Uuid == pageUuid);
            if (scene == null)
                return false;
            playList.SceneItems.Remove(scene);
            Renumber(playList);
            return UpdatePlayList(playList);
        }

        /// <summary>
        /// 复制页面到其后，新页面用新名称与新 Uuid，存库
        /// </summary>
        public bool CopyPage(Guid pageUuid, string newName, string playListUuid, ref Guid newPageUuid)
        {
            var playList = GetPlayListDataByUuid(playListUuid);
            var scene = playList?.SceneItems.FirstOrDefault(s => s.Uuid == pageUuid);
            var copy = scene?.CopyObject();
            if (copy == null)
                return false;
            RenewUuids(copy);
            copy.Page.Name = newName;
            playList.SceneItems.Insert(playList.SceneItems.IndexOf(scene) + 1, copy);
            Renumber(playList);
            if (!UpdatePlayList(playList))
                return false;
            newPageUuid = copy.Uuid;
            return true;
        }

        private static SceneData CreateScene(string pageName, int order)
        {
            var scene = new SceneData { Name = pageName, OrderNumber = order };
            scene.Page.Name = pageName;
            scene.Page.ViewOrder = order;
            scene.Page.Border = new Brireria.Core.Program.Models.JsonModel.Border();
            return scene;
        }

        private static void Renumber(PlayListData playList)
        {
            for (int i = 0; i < playList.SceneItems.Count; i++)
            {
                playList.SceneItems[i].OrderNumber = i;
                if (playList.SceneItems[i].Page != null)
                    playList.SceneItems[i].Page.ViewOrder = i;
            }
        }

        private static void RenewUuids(SceneData scene)
        {
            scene.Uuid = Guid.NewGuid();
            if (scene.Page == null)
                return;
            scene.Page.Uuid = Guid.NewGuid();
            foreach (var widget in scene.Page.Widgets ?? [])
                widget.Uuid = Guid.NewGuid();
            foreach (var container in scene.Page.WidgetContainers ?? [])
            {
                container.Uuid = Guid.NewGuid();
                foreach (var widget in container.Contents?.Widgets ?? [])
                    widget.Uuid = Guid.NewGuid();
            }
        }
    }
}
