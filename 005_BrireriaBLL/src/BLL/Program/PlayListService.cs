using Brireria.Base.Utils.Models;
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;

namespace BLL.Program
{
    /// <summary>
    /// 节目单业务入口：增删查节目单、页面重名检查、设备关联节目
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
    }
}
