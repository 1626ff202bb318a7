/*
 * A named power timing template. Newtonsoft.Json skips IsSelected because of JsonIgnore, so a
 * saved template keeps only its name and policy list, and a loaded one starts unselected.
 */
using System.Collections.Generic;
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 电源定时策略模板：名称与其中的定时策略，保存在本地模板文件中
    /// </summary>
    public class TemplateModel : ViewModelBase
    {
        /// <summary>
        /// Starts empty rather than null, so a new template has a usable name value before one is
        /// typed.
        /// </summary>
        private string _name = string.Empty;
        /// <summary>
        /// 模板名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private bool _isSelected;
        /// <summary>
        /// 是否为当前选中的模板（界面状态，不保存）
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// 模板中的定时策略
        /// </summary>
        public List<PowerTimingPolicyModel> PowerTimingPolicyList { get; set; } = new List<PowerTimingPolicyModel>();
    }
}
