/*
 * Abstract base for setting panels: it adds a title, a read-back step and an apply step, both
 * async and returning bool, on top of the inherited tree-selection tracking, plus a callback slot
 * for reporting updates to the parent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.MonitorControl.ViewModel.Home
{
    public abstract class AbsSettingControlViewModel : AbsSettingViewModel, ISettingControlViewModel
    {
        /// <summary>
        /// Stays null until SetOnUpdateParentHandle is called.
        /// </summary>
        protected Action<MonitorHomeSettingUpdateInfo> OnUpdateParentHandle;
        
        public abstract string GetTitle();
        public abstract Task<bool> OnReadBack();

        public abstract Task<bool> OnApply();

        public virtual bool OnAttached(TreeItemModel treeItemModel, Dictionary<string,object> parameter)
        {
            return true;
        }
        public virtual void SetOnUpdateParentHandle(Action<MonitorHomeSettingUpdateInfo> onUpdateParentHandle)
        {
            OnUpdateParentHandle = onUpdateParentHandle;
        }
    }
}
