/*
 * View model for an add-server dialog that validates a server address through IDataErrorInfo and
 * passes the address to ConfirmCallback when saved. The indexer checks the address format and
 * whether it is a duplicate, and sets IsConfirm as a side effect, so IsConfirm tracks the most
 * recent validation. No error is reported until Address has been assigned once.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.MonitorControl.ViewModel
{
    public class AddServerViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// 确定事件
        /// </summary>
        public Action<string> ConfirmCallback { get; set; }

        /// <summary>
        /// Each read creates a new command that can always execute.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return new DelegateCommand<object>(OnSaveCommand, arg => true); }
        }

        /// <summary>
        /// Invokes the callback only when the command parameter is non-null and a callback is set.
        /// </summary>
        public void OnSaveCommand(object obj)
        {
            if (obj != null && ConfirmCallback != null)
            {
                ConfirmCallback(Address);
            }
        }

        public List<string> AddressList { get; set; } = new();
        private bool isFristIn = true;
        private string _address = string.Empty;
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                SetProperty(ref _address, value);
                isFristIn = false;
            }
        }
        private bool _isConfirm;
        public bool IsConfirm
        {
            get
            {
                return _isConfirm;
            }

            set
            {
                SetProperty(ref _isConfirm, value);
            }
        }

        /// <summary>
        /// Object-level errors are always empty; all validation is per property in the indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        public string this[string columnName]
        {
            get
            {
                // Suppresses errors until Address is first set, so an untouched form shows no
                // message.
                if (isFristIn) return string.Empty;
                if (columnName == "Address")
                {
                    if (string.IsNullOrEmpty(Address) || !Regex.IsMatch(Address, @"^(https?:\/\/)?(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)(:\d{1,5})?$|^(https?:\/\/)?(?=.{1,256}$)(?:[a-zA-Z0-9-]+\.)+[a-zA-Z]{2,}(:\d{1,5})?$", RegexOptions.None, TimeSpan.FromSeconds(3)))
                    {
                        IsConfirm = false;
                        return ResourceDictionaryManager.GetResource("Time_AddressErrTip");//提示错误
                    }
                }


                // The duplicate check runs for any column name, not only Address, and also sets
                // IsConfirm.
                if (AddressList.Contains(Address))
                {
                    IsConfirm = false;
                    return ResourceDictionaryManager.GetResource("Time_AddressErrTip1");//提示错误
                }
                IsConfirm = true;
                return string.Empty;
            }
        }
    }
}
