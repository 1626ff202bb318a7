using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Device.Control.NetWork.model;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.FourG
{
    /// <summary>
    /// The add/edit dialog of one APN of the 4G module. Confirm hands the entered APN to
    /// ConfirmAction, whose callback reports whether the device took it; the dialog then closes.
    /// </summary>
    public class ApnInfoViewModel : ViewModelBase
    {
        private readonly ApnInfo? _source;

        /// <param name="isAdd">true: a new APN; false: edit <paramref name="apnInfo"/></param>
        /// <param name="apns">the APN names already configured</param>
        public ApnInfoViewModel(bool isAdd, List<string> apns, ApnInfo? apnInfo)
        {
            IsAdd = isAdd;
            Apns = apns ?? new List<string>();
            _source = apnInfo;
            if (apnInfo != null)
            {
                // The APN being edited may keep its own name.
                Apns.Remove(apnInfo.Apn);
                CarrierName = apnInfo.CarrierName;
                Apn = apnInfo.Apn;
                Proxy = apnInfo.Proxy;
                Port = apnInfo.Port;
                User = apnInfo.User;
                Password = apnInfo.Password;
                Server = apnInfo.Server;
                Mmsc = apnInfo.Mmsc;
                Mmsproxy = apnInfo.Mmsproxy;
                MmsPort = apnInfo.MmsPort;
                Mcc = apnInfo.Mcc;
                Mnc = apnInfo.Mnc;
                Authtype = apnInfo.Authtype;
                Type = apnInfo.Type;
                Protocol = apnInfo.Protocol;
                ApnroamingProtocol = apnInfo.ApnroamingProtocol;
            }
        }

        public bool IsAdd { get; }

        /// <summary>
        /// APN names in use; a new name must not be one of them.
        /// </summary>
        public List<string> Apns { get; }

        /// <summary>
        /// Receives the entered APN and a callback for the device's answer.
        /// </summary>
        public Action<ApnInfo, Action<bool>> ConfirmAction { get; set; }

        public string CarrierName { get; set; } = string.Empty;
        public string Apn { get; set; } = string.Empty;
        public string Proxy { get; set; } = string.Empty;
        public string Port { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Server { get; set; } = string.Empty;
        public string Mmsc { get; set; } = string.Empty;
        public string Mmsproxy { get; set; } = string.Empty;
        public string MmsPort { get; set; } = string.Empty;
        public string Mcc { get; set; } = string.Empty;
        public string Mnc { get; set; } = string.Empty;
        public string Authtype { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string Protocol { get; set; } = string.Empty;
        public string ApnroamingProtocol { get; set; } = string.Empty;

        private bool _isShowCarrierNameError;
        public bool IsShowCarrierNameError
        {
            get => _isShowCarrierNameError;
            set => SetProperty(ref _isShowCarrierNameError, value);
        }

        private bool _isShowApnError;
        public bool IsShowApnError
        {
            get => _isShowApnError;
            set => SetProperty(ref _isShowApnError, value);
        }

        private bool _isShowMccError;
        public bool IsShowMccError
        {
            get => _isShowMccError;
            set => SetProperty(ref _isShowMccError, value);
        }

        private bool _isShowMncError;
        public bool IsShowMncError
        {
            get => _isShowMncError;
            set => SetProperty(ref _isShowMncError, value);
        }

        private ICommand _confirmCommand;
        /// <summary>
        /// The command parameter is the dialog, closed once the device took the APN.
        /// </summary>
        public ICommand ConfirmCommand => _confirmCommand ??= new DelegateCommand<object>(OnConfirm, _ => true);

        /// <summary>
        /// Same rules as the fields' checks: a carrier name, an unused APN name, an MCC of at
        /// least 3 and an MNC of at least 2 characters.
        /// </summary>
        public bool Validate()
        {
            IsShowCarrierNameError = string.IsNullOrEmpty(CarrierName);
            IsShowApnError = string.IsNullOrEmpty(Apn) || Apns.Contains(Apn);
            IsShowMccError = (Mcc ?? string.Empty).Length < 3;
            IsShowMncError = (Mnc ?? string.Empty).Length < 2;
            return !(IsShowCarrierNameError || IsShowApnError || IsShowMccError || IsShowMncError);
        }

        /// <summary>
        /// The entered values as an APN; an edit keeps the edited entry's id and flags.
        /// </summary>
        public ApnInfo ToApnInfo()
        {
            return new ApnInfo
            {
                Id = _source?.Id,
                IsUserDefined = _source?.IsUserDefined ?? true,
                IsUsed = _source?.IsUsed ?? false,
                CarrierName = CarrierName,
                Apn = Apn,
                Proxy = Proxy,
                Port = Port,
                User = User,
                Password = Password,
                Server = Server,
                Mmsc = Mmsc,
                Mmsproxy = Mmsproxy,
                MmsPort = MmsPort,
                Mcc = Mcc,
                Mnc = Mnc,
                Authtype = Authtype,
                Type = Type,
                Protocol = Protocol,
                ApnroamingProtocol = ApnroamingProtocol
            };
        }

        private void OnConfirm(object obj)
        {
            if (!Validate())
            {
                return;
            }
            var window = obj as Window;
            ConfirmAction?.Invoke(ToApnInfo(), ok =>
            {
                if (ok && window != null)
                {
                    window.Dispatcher.BeginInvoke(new Action(window.Close));
                }
            });
        }
    }
}
