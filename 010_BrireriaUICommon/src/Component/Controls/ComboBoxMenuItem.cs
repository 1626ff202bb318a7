/*
 * Item model for a menu-style combo box entry. It holds a name, a value, an attached payload and
 * flags for custom, editable, probeable and deletable entries, plus edit and delete commands. Most
 * setters go through the base class's SetProperty. CanDelete and the two commands are plain
 * auto-properties. The commands carry JsonIgnore, so Newtonsoft.Json skips them while writing the
 * other public properties.
 */
using Newtonsoft.Json;
using System.Windows.Input;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Common.Component.Controls
{
    /// <summary>
    /// 搜到的设备，ip网段类
    /// </summary>
    public class ComboBoxMenuItem : ViewModelBase
    {
        /// <summary>
        /// Both strings start empty rather than null.
        /// </summary>
        private string _name = string.Empty;
        private string _value = string.Empty;
        /// <summary>
        /// ip网段名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        /// <summary>
        /// ip网段之value，ip格式:xxx.xxx.xxx.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        /// <summary>
        /// Typed as object, so any payload can be attached. When the item is serialized, it is
        /// written in whatever shape it has at that moment.
        /// </summary>
        private object _data;
        /// <summary>
        /// 附加数据
        /// </summary>
        public object Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }

        private bool _isCustom;
        /// <summary>
        /// 是否用户界面的自定义项目
        /// </summary>
        public bool IsCustom
        {
            get { return _isCustom; }
            set { SetProperty(ref _isCustom, value); }
        }

        private bool _canEdit;
        /// <summary>
        /// 是否可以编辑
        /// </summary>
        public bool CanEdit
        {
            get { return _canEdit; }
            set { SetProperty(ref _canEdit, value); }
        }

        private bool _canProbe;
        /// <summary>
        /// 是否可以探测
        /// </summary>
        public bool CanProbe
        {
            get { return _canProbe; }
            set { SetProperty(ref _canProbe, value); }
        }

        /// <summary>
        /// 是否可以删除
        /// </summary>
        public bool CanDelete { set; get; }

        /// <summary>
        /// 编辑该项菜单命令
        /// </summary>
        [JsonIgnore]
        public ICommand EditCommand { set; get; }

        /// <summary>
        /// 删除该项菜单命令
        /// </summary>
        [JsonIgnore]
        public ICommand DeleteCommand { set; get; }
    }
}
