/*
 * Carries two optional flags for whether the read-back and apply buttons can be used. They are
 * public nullable fields, so each starts null.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.MonitorControl.Models
{
    public class MonitorHomeSettingUpdateInfo
    {
        /// <summary>
        /// 是否可以使用读回按钮
        /// </summary>
        public bool? IsShowReadBackBtn;
        /// <summary>
        /// 是否可以使用应用按钮
        /// </summary>
        public bool? IsShowApplyBtn;
    }
}
