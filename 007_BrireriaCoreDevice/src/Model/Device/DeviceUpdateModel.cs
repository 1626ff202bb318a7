/*
 * Carries an optional set of changes for a device: status, token, user, password, auto-login,
 * capability set and firmware version. Each constructor argument defaults to null, so a caller
 * passes only what it names. DeviceStatus and Token also have init accessors, so an object
 * initializer can override the constructor's values, while the other constructor values are fixed
 * once the object is built.
 */
using brireria.Core.Device.Model.Auth;

namespace brireria.Core.Device.Model.Device
{
    public class DeviceUpdateModel
    {
        private DeviceStatus? deviceStatus { get; init; }
        private string token { get; init; }
        private string user { get; }
        private string password { get; }

        private bool? autologin { get; }

        private SupportedFunctionConfig sfConfigInfo;
        public DeviceUpdateModel
            (DeviceStatus? deviceStatus = null, string token = null, string user = null,
            string password = null, bool? autologin = null, SupportedFunctionConfig sfConfigInfo = null, FirmwareVersionInfo firmwareVersionInfo = null, DeviceStatus? requiredCurrentStatus = null)
        {
            this.deviceStatus = deviceStatus;
            this.token = token;
            this.user = user;
            this.password = password;
            this.autologin = autologin;
            this.sfConfigInfo = sfConfigInfo;
            this.FirmwareVersionInfo = firmwareVersionInfo;
            this.RequiredCurrentStatus = requiredCurrentStatus;
        }

        public DeviceStatus? DeviceStatus
        {
            get { return deviceStatus; }
            init { deviceStatus = value; }
        }

        public string Token { get => token; init => token = value; }

        public string User => user;

        public string Password => password;

        public bool? AutoLogin => autologin;

        public SupportedFunctionConfig SfConfigInfo => sfConfigInfo;

        public FirmwareVersionInfo FirmwareVersionInfo { get; }

        /// <summary>
        /// The two connection flags are not constructor parameters; they stay null unless set
        /// afterwards and remain settable at any time.
        /// </summary>
        public bool? IsBizLogicConnected { get; set; }
        public bool? IsSyssetConnected { get; set; }

        /// <summary>
        /// 只有当设备当前状态匹配时才能执行更新操作
        /// </summary>
        public DeviceStatus? RequiredCurrentStatus { get; init; }
    }
}
