/*
 * Builds the program page from two child view models, a local program list (normal or JT, chosen
 * in the constructor) and a playlist editor, and wires callbacks between them so each can drive
 * the other. ActivateDevice loads the page and editor each time, but reloads the list only on
 * first activation or when clear is set. OnUnLoad passes the unload on to both children.
 */
using System;
using System.Threading.Tasks;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Model.Device;
using Brireria.UI.Program.ViewModel.LeftProgramList;

namespace Brireria.UI.Program.ViewModel
{
    /// <summary>
    /// 节目页（/UI.Program;component/View/ProgramPage.xaml）的视图模型：
    /// 左侧本地节目列表（普通或 JT），右侧节目编辑。ScreenOnlinePageViewModel 为普通与 JT 各缓存一个实例。
    /// </summary>
    public class ProgramPageViewModel : LifecycleViewModelBase
    {
        private bool _isListLoaded;

        public ProgramPageViewModel(bool isJtProgram)
        {
            IsJtProgram = isJtProgram;
            // The JT flag picks which list view model is built and cannot change afterwards.
            ProgramListViewModel = isJtProgram ? new LocalJTProgramListUCViewModel() : new LocalCommonProgramListUCViewModel();
            PlayListEditViewModel = new PlayListEditViewModel();

            // 列表选中节目后在编辑区打开；编辑区截图供列表刷新缩略图
            ProgramListViewModel.LoadEditPageAction = (data, action, index, _) => PlayListEditViewModel.LoadParams(data, index, action);
            ProgramListViewModel.UpdatePlayListModelAction = PlayListEditViewModel.UpdatePlayListModel;
            ProgramListViewModel.RenamePlayListNameAction = PlayListEditViewModel.LoadPlayListName;
            ProgramListViewModel.CheckResolutionIsAdaptiveAction = PlayListEditViewModel.CheckResolutionIsAdaptive;
            ProgramListViewModel.OnScreenShot = PlayListEditViewModel.OnScreenShot;
            // The editor reports program changes to the list through an event; the other links are
            // single delegates that replace any earlier value.
            PlayListEditViewModel.ProgramChanged += ProgramListViewModel.ProgramChanged;
            PlayListEditViewModel.ClearRelatedProgramsAction = ProgramListViewModel.ClearRelatedPrograms;
        }

        public bool IsJtProgram { get; }

        public LocalProgramListUCViewModel ProgramListViewModel { get; }

        public PlayListEditViewModel PlayListEditViewModel { get; }

        /// <summary>
        /// 设备离线等需要登录时的回调（列表与编辑区共用）
        /// </summary>
        public void SetAction(Action showLogin)
        {
            // List and editor share the same login callback.
            ProgramListViewModel.LoginAction = showLogin;
            PlayListEditViewModel.LoginAction = showLogin;
        }

        public void UpdateUI()
        {
            // IsJT is copied to the list on every UpdateUI call.
            ProgramListViewModel.IsJT = IsJtProgram;
            RaisePropertyChanged(nameof(ProgramListViewModel));
            RaisePropertyChanged(nameof(PlayListEditViewModel));
        }

        /// <summary>
        /// 页面显示后激活设备：编辑区订阅设备选中消息；换了设备（clear）或首次进入时重新加载节目列表。
        /// </summary>
        public void ActivateDevice(TreeDeviceItemModel treeDeviceItemModel, bool clear)
        {
            OnLoaded();
            PlayListEditViewModel.OnLoaded();
            // OnUnLoad leaves _isListLoaded set, so activating again after an unload reloads the
            // list only when clear is true.
            if (clear || !_isListLoaded)
            {
                _isListLoaded = true;
                ProgramListViewModel.OnLoaded(treeDeviceItemModel);
            }
        }

        public Task OnScreenShot()
        {
            return PlayListEditViewModel.OnScreenShot();
        }

        public override void OnUnLoad()
        {
            // The base unload runs first, then the list's, then the editor's.
            base.OnUnLoad();
            ProgramListViewModel.OnUnLoad();
            PlayListEditViewModel.OnUnLoad();
        }
    }
}
