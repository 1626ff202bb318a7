/*
 * Bindable list entry for one program, holding its identity, resolution, timestamps, size,
 * duration and flags for selection, renaming, device relation, JT id, search visibility and device
 * import. The context-menu and rename commands do no work themselves: they forward the program's
 * Uuid and name to RightButtonAction and RenameSaveAction, which the list's owner must set.
 * TextBoxForeground is read from the application resources and re-read only after
 * UpdateTextBoxForeground is called.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.Core.ProgramImport.Model;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// 节目列表中的一项（本地节目、JT 节目），由 PlayListData 的元数据生成。
    /// </summary>
    public class ProgramModel : ViewModelBase
    {
        private string _name;
        private bool _isSelected;
        private bool _isEdit;
        private bool _isRelatedPrograms;
        private long _totalDuration;
        private int _jtProgramId;
        private string _size;
        private DateTime _desktopUpdatetime;
        /// <summary>
        /// Entries start visible until a search filter hides them.
        /// </summary>
        private Visibility _visibility = Visibility.Visible;
        private ProgramImportFromDeviceTask? _importTask;

        /// <summary>
        /// Fields are set directly, so construction raises no change notifications; Width, Height,
        /// Uuid and DesktopCreatetime are plain properties.
        /// </summary>
        public ProgramModel(string name, DateTime desktopUpdatetime, int width, int height, string uuid, DateTime desktopCreatetime, string size)
        {
            _name = name;
            _desktopUpdatetime = desktopUpdatetime;
            Width = width;
            Height = height;
            Uuid = uuid;
            DesktopCreatetime = desktopCreatetime;
            _size = size;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Uuid { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>分辨率文本，如 1920*1080</summary>
        public string Resolution => $"{Width}*{Height}";

        public DateTime DesktopCreatetime { get; set; }

        public DateTime DesktopUpdatetime
        {
            get => _desktopUpdatetime;
            set => SetProperty(ref _desktopUpdatetime, value);
        }

        public string Size
        {
            get => _size;
            set => SetProperty(ref _size, value);
        }

        /// <summary>总播放时长（ms）</summary>
        public long TotalDuration
        {
            get => _totalDuration;
            set => SetProperty(ref _totalDuration, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>名称处于重命名编辑状态</summary>
        public bool IsEdit
        {
            get => _isEdit;
            set => SetProperty(ref _isEdit, value);
        }

        /// <summary>是当前设备关联（正在播放）的节目</summary>
        public bool IsRelatedPrograms
        {
            get => _isRelatedPrograms;
            set => SetProperty(ref _isRelatedPrograms, value);
        }

        public bool IsJTProgram { get; set; }

        public int JTProgramId
        {
            get => _jtProgramId;
            set => SetProperty(ref _jtProgramId, value);
        }

        /// <summary>搜索过滤后是否显示</summary>
        public Visibility Visibility
        {
            get => _visibility;
            set => SetProperty(ref _visibility, value);
        }

        /// <summary>正在从设备导入此节目的任务，没有则为 null</summary>
        public ProgramImportFromDeviceTask? ImportTask
        {
            get => _importTask;
            set => SetProperty(ref _importTask, value);
        }

        public ObservableCollection<PageInfo> Pages { get; set; } = new ObservableCollection<PageInfo>();

        /// <summary>右键菜单：参数为 uuid、菜单项类型、名称</summary>
        public Func<string, int, string, Task> RightButtonAction { get; set; }

        /// <summary>重命名确认：参数为 uuid、新名称</summary>
        public Action<string, string> RenameSaveAction { get; set; }

        /// <summary>右键菜单项：参数为菜单项类型（0 复制、1 删除、2 重命名、3 JT 节目 ID、4 导出、5 U 盘播放）</summary>
        public ICommand RightButtonCommand => _rightButtonCommand ??= new DelegateCommand<object>(type => RightButtonAction?.Invoke(Uuid, System.Convert.ToInt32(type), Name));

        /// <summary>重命名编辑结束：以编辑后的名称确认</summary>
        public ICommand RenameSaveCommand => _renameSaveCommand ??= new DelegateCommand<object>(_ =>
        {
            // Edit mode ends first, then the name bound to the box is reported; with no
            // RenameSaveAction set, the command only ends editing.
            IsEdit = false;
            RenameSaveAction?.Invoke(Uuid, Name);
        });

        /// <summary>
        /// Backing fields for the commands, each created on first read through ??= and reused
        /// afterwards, so bindings always get the same instance.
        /// </summary>
        private ICommand? _rightButtonCommand;
        private ICommand? _renameSaveCommand;

        /// <summary>名称文字颜色，随主题取 DefaultForeground</summary>
        public Brush? TextBoxForeground => Application.Current?.TryFindResource("DefaultForeground") as Brush;

        /// <summary>
        /// Call after a theme switch so bindings read TextBoxForeground again; it is null when
        /// there is no application, the key is missing or the resource is not a Brush.
        /// </summary>
        public void UpdateTextBoxForeground()
        {
            RaisePropertyChanged(nameof(TextBoxForeground));
        }
    }
}
