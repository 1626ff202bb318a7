/*
 * Holds one backup-and-recover capability flag whose getter returns true only when both the stored
 * value and the global capability gate in CommonAppConfig are true.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Config;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class ConfigParam
    {
        private bool _isSupportBackAndRecover = false;

        [JsonProperty("IsSupportBackAndRecover")]
        public bool IsSupportBackAndRecover
        {
            get => _isSupportBackAndRecover && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
            set => _isSupportBackAndRecover = value;
        }
    }
}
