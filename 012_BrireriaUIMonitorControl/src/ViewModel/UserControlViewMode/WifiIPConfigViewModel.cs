/*
 * Backs a Wi-Fi IP settings dialog with bindable credentials, address, mask, gateway and two DNS
 * entries, which raise change notification through SetProperty. The DHCP flag drives
 * IsParamEnabled through UpdateUIEnabled, so the static fields are editable only while DHCP is
 * off, and the DHCP command resizes the passed window to match. Apply requires an Sn and, for
 * static addressing, an IP and mask that pass IsValidNetParam before packing the values into a
 * WifiIPConfigInfo. The read callbacks fill the fields from a WifiIPConfigInfo result, or blank
 * them on error.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Utils.Helper;
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using static System.Collections.Specialized.BitVector32;
using Timer = System.Threading.Timer;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class WifiIPConfigViewModel : ViewModelBase
    {


        public bool ShowPassword
        {
            get
            {
                return _showPassword;
            }
            set
            {
                SetProperty(ref _showPassword, value, true);
            }
        }
        public string WiFiAccount { get => _wifiAccount; set => SetProperty(ref (_wifiAccount), value, true); }

        public string WiFiPassword { get => _wifiPassword; set => SetProperty(ref (_wifiPassword), value, true); }
        /// <summary>
        /// Setting the flag also recomputes IsParamEnabled, so turning DHCP on disables the static
        /// address fields and turning it off enables them.
        /// </summary>
        public bool IsDHCPChecked
        {
            get { return _enableDHCP; }
            set
            { SetProperty(ref (_enableDHCP), value, true); UpdateUIEnabled(); }
        }

        public bool IsParamEnabled
        {
            get
            {
                return _isParamEnabled;
            }
            set
            {
                SetProperty(ref (_isParamEnabled), value, true);
            }
        }

        public string Ip
        {
            get
            {
                return _ip;
            }
            set
            {
                SetProperty(ref (_ip), value, true);
            }
        }

        public string SubnetMask
        {
            get
            {
                return _subnetMask;
            }
            set
            {
                SetProperty(ref (_subnetMask), value, true);
            }
        }

        public string Gateway
        {
            get
            {
                return _gateway;
            }
            set
            {
                SetProperty(ref (_gateway), value, true);
            }
        }
        public string Dns
        {
            get
            {
                return _dns;
            }
            set
            {
                SetProperty(ref (_dns), value, true);
            }
        }
        public string DnsT
        {
            get
            {
                return _dnsT;
            }
            set
            {
                SetProperty(ref (_dnsT), value, true);
            }
        }
        public bool IsSupportMultiDns
        {
            get
            {
                return _isSupportMultiDns;
            }
            set
            {
                SetProperty(ref (_isSupportMultiDns), value, true);
            }
        }
        /// <summary>
        /// Assigned without SetProperty, so unlike the address fields it raises no change
        /// notification; OnApply does nothing while it is null or empty.
        /// </summary>
        public string Sn
        {
            get => _sn; set
            {
                _sn = value;

            }
        }
        /// <summary>
        /// DHCP starts on and _isParamEnabled starts false, so the static fields begin disabled,
        /// which matches what UpdateUIEnabled would compute.
        /// </summary>
        private bool _enableDHCP = true;
        private bool _showPassword = true;
        private bool _isParamEnabled;

        /// <summary>
        /// These four wrap plain fields that start as empty strings and raise no change
        /// notification; Ssid and Security are copied into the request in OnApply.
        /// </summary>
        public string Ssid { get => ssid; set => ssid = value; }
        public string HiddenSSID { get => hiddenSSID; set => hiddenSSID = value; }
        public string Password { get => password; set => password = value; }
        public string Security { get => security; set => security = value; }

        private string _sn;
        private string ssid = "";
        private string hiddenSSID = "";
        private string password = "";
        private string security = "";
        private string _ip;
        private string _subnetMask;
        private string _gateway;
        private string _dns;
        private Action<bool, bool> _onGetResult = null;
        private string _wifiAccount;
        private string _wifiPassword;
        private string _dnsT;
        private bool _isSupportMultiDns;
        /// <summary>
        /// Holds the last window handed to OnDHCPOpra.
        /// </summary>
        System.Windows.Window win = null;

        public WifiIPConfigViewModel() { }
        public ICommand Loaded { get; set; }
        public void OnLoaded(object obj)
        {
            if (obj == null)
            {
                return;
            }
            this.GetWifiIPConfigInfo();
        }

        public void GetWifiIPConfigInfo()
        {
        }
        /// <summary>
        /// Blanks every address field and disables editing; the read-error path uses this to clear
        /// values left from an earlier read.
        /// </summary>
        public void SetDefaultParameter()
        {
            Ip = "";
            SubnetMask = "";
            Gateway = "";
            Dns = "";
            DnsT = "";
            IsParamEnabled = false;
        }
        public ICommand DHCPOpra
        {
            get { return new DelegateCommand<object>(OnDHCPOpra, (arg) => true); }
        }
        /// <summary>
        /// Expects the parameter to be a Window and changes its height by 200 per toggle: it
        /// shrinks with DHCP checked and grows otherwise, so two toggles restore the height. It
        /// reads IsDHCPChecked when it runs, so the checkbox binding must already have updated the
        /// flag for the direction to match.
        /// </summary>
        public void OnDHCPOpra(object obj)
        {
            win = (System.Windows.Window)obj;
            if (IsDHCPChecked)
            {
                win.Height = win.Height - 200;
            }
            else
            {
                win.Height = win.Height + 200;
            }
        }
        public ICommand Apply
        {
            get { return new DelegateCommand<object>(OnApply, (arg) => true); }
        }
        /// <summary>
        /// With DHCP off, IP and mask must pass IsValidNetParam; gateway and DNS are not checked
        /// here. With DHCP on, the address fields are copied as they stand.
        /// </summary>
        public void OnApply(object obj)
        {
            if (string.IsNullOrEmpty(this._sn))
            {
                return;
            }
            if (!IsDHCPChecked && !IsValidNetParam(_ip))
            {
                ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_IllegalIP");
                return;
            }

            if (!IsDHCPChecked && !IsValidNetParam(_subnetMask))
            {
                ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_IllegalMask");
                return;
            }


            WifiIPConfigInfo wifiIPConfig = new WifiIPConfigInfo();
            wifiIPConfig.ssid = this.Ssid;
            wifiIPConfig.security = Security;
            // isStaticIp is the inverse of the DHCP checkbox.
            wifiIPConfig.isStaticIp = !IsDHCPChecked;
            wifiIPConfig.ip = Ip;
            wifiIPConfig.mask = SubnetMask;
            wifiIPConfig.gateWay = Gateway;
            // Both DNS slots are always filled, DnsT second, even when it is empty or null.
            wifiIPConfig.dns = new string[] { Dns, DnsT };

        }
        /// <summary>
        /// Fills the fields only for a non-null successful result; whatever the outcome,
        /// UpdateUIEnabled then reapplies the DHCP-based enabled state.
        /// </summary>
        private void OnGetWifiIPConfigInfoSuccess(ResultData<WifiIPConfigInfo> obj)
        {
            if (obj != null && obj.IsSuccess)
            {
                Ip = SubnetMask = Gateway = Dns = DnsT = "0.0.0.0";
                Ip = obj.Data.ip;
                SubnetMask = obj.Data.mask;
                Gateway = obj.Data.gateWay;
                // ElementAtOrDefault yields null when the dns array is null or too short, so a
                // one-entry array leaves DnsT null.
                Dns = obj.Data.dns?.ElementAtOrDefault(0);
                DnsT = obj.Data.dns?.ElementAtOrDefault(1);
            }
            UpdateUIEnabled();
        }
        private void OnGetWifiIPConfigError(ResultData<object> obj)
        {
            // _onGetResult is never assigned here, so it is called only when set.
            _onGetResult?.Invoke(false, false);
            SetDefaultParameter();
        }
        private void OnSetWifiIPConfigInfoSuccess(ResultData<object> obj)
        {
        }
        private void OnSetWifiIPConfigError(ResultData<object> obj)
        {
        }
        private bool IsValidIpAddress(string ipAddr)
        {
            IPAddress address;
            return IPAddress.TryParse(ipAddr, out address);
        }
        private void UpdateUIEnabled()
        {
            if (IsDHCPChecked == true)
            {
                IsParamEnabled = false;
            }
            else
            {
                IsParamEnabled = true;
            }
        }
        private bool IsValidGatewayDns(string str)
        {
            if (str == string.Empty)
            {
                return true;
            }
            return IsValidNetParam(str);
        }

        private bool IsValidNetParam(string str)
        {
            // Null input gives a null array, but TryParse returns false for null first, so strs is
            // never read in that case.
            string[] strs = str?.Split('.');
            if (IPAddress.TryParse(str, out var v))
            {
                if (strs.Count() != 4 || strs[0] == "0")
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
