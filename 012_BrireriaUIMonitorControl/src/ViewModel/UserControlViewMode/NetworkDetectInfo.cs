/*
 * Holds one network-detection entry as a bindable view model. Setting Address re-runs IsValidURL
 * and stores the inverse in ValidError. IsValidURL checks the format only while IsURLEdit is true.
 * DeepClone copies every property into a new instance, and EqualsByAddressAndEnable compares only
 * Address and Enable.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Linq;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class NetworkDetectInfo: ViewModelBase
    {

        /// <summary>
        /// Starts empty rather than null. Empty text counts as invalid only once IsURLEdit is true
        /// and the address is set again.
        /// </summary>
        private string _address = "";
        public string Address
        {
            get => _address;
            set
            {
                // Validation runs only when the value actually changes. Toggling IsURLEdit
                // afterwards does not refresh ValidError.
                if (SetProperty(ref _address, value))
                {
                    ValidError = !IsValidURL(value);
                }
            }
        }
        private bool _enable;
        public bool Enable
        {
            get => _enable;
            set => SetProperty(ref _enable, value);
        }
        private int _type;
        public int Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        private bool _isEdit;
        public bool IsEdit
        {
            get => _isEdit;
            set => SetProperty(ref _isEdit, value);
        }

        private bool _isDelete;
        public bool IsDelete
        {
            get => _isDelete;
            set => SetProperty(ref _isDelete, value);
        }

        private bool _isURLEdit;
        public bool IsURLEdit
        {
            get => _isURLEdit;
            set => SetProperty(ref _isURLEdit, value);
        }
        private Guid _uuid;
        public Guid UUID
        {
            get => _uuid;
            set => SetProperty(ref _uuid, value);
        }
        private int _index;
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        private bool _validError = false;
        public bool ValidError
        {
            get => _validError;
            set => SetProperty(ref _validError, value);
        }
        /// <summary>
        /// When IsURLEdit is false, any input returns true, null included. When it is true, null or
        /// empty input returns false, and anything else must match the IpOrDomain pattern of the IP
        /// address control.
        /// </summary>
        public bool IsValidURL(string url)
        {
            if (IsURLEdit)
            {
                if (string.IsNullOrEmpty(url))
                {
                    NLogHelper.LogDebug("URL为空:" + url);
                    return false;
                }
                if (Common.Component.Controls.IpAddressControl.IpOrDomain.IsMatch(url))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                NLogHelper.LogDebug("URL不可编辑:" + url);
                return true;
            }
        }

        

        /// <summary>
        /// 深克隆
        /// </summary>
        public NetworkDetectInfo DeepClone()
        {
            // Address is assigned while the new instance's IsURLEdit is still false, so validation
            // during the clone always passes. ValidError is assigned last, so the source's flag is
            // the one that survives.
            return new NetworkDetectInfo
            {
                Address = this.Address,
                Enable = this.Enable,
                Type = this.Type,
                IsEdit = this.IsEdit,
                IsDelete = this.IsDelete,
                IsURLEdit = this.IsURLEdit,
                UUID = this.UUID,
                Index = this.Index,
                ValidError = this.ValidError,
            };
        }

        /// <summary>
        /// 按 Address + Enable 判定相等（与克隆出的对象互为相等样本）
        /// </summary>
        public bool EqualsByAddressAndEnable(NetworkDetectInfo other)
        {
            // Null gives false. Other fields are ignored, so entries that differ only in Index,
            // Type or UUID still count as equal.
            if (other == null) return false;
            return Address == other.Address
                && Enable == other.Enable;
        }
    }
}
