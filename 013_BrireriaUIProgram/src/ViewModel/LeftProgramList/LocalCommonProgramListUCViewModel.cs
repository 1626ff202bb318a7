/*
 * Shows local programs of the common type. The constructor marks the view as not JT and preloads
 * Common programs, and the database lookup always asks for ProgramType.Common whatever type it
 * receives. On load, it ensures the play-list refresh subscription is in place before the base
 * load runs.
 */
using Brireria.Base.Utils.Models;
using BLL.Program;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.Bll.Model.Device;
using Brireria.Core.Program.Models.JsonModel;
using System.Collections.Generic;

namespace Brireria.UI.Program.ViewModel.LeftProgramList
{
    //本地普通节目界面（菜单栏中）
    public class LocalCommonProgramListUCViewModel : LocalProgramListUCViewModel
    {

        public LocalCommonProgramListUCViewModel()
        {
            IsJT = false;
            PreloadProgramListDataCore(ProgramType.Common);
        }

        protected override List<PlayListData> GetPlayListMetaFromDB(ProgramType programType)
        {
            return NormalSingleton<PlayListService>.Instance.GetPlayListMetaListByProgramType(ProgramType.Common);
        }

        public override void OnLoaded(TreeDeviceItemModel deviceItemModel)
        {
            EnsurePlayListRefreshSubscription();
            base.OnLoaded(deviceItemModel);
        }
    }
}
