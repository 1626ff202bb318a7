/*
 * JSON models for play-service control. PlayServiceSetModel names one service, and
 * PlayServiceListModel carries ServiceModel entries whose State is compared with
 * SERVICE_STATE_STOP (0) or SERVICE_STATE_START (1).
 */
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.Tools.Model
{
    public class PlayServiceSetModel : ViewModelBase
    {
        public static readonly string PLAYSERVICE_NAME = "nova.priv.terminal.player.PlayService";

        [JsonProperty("serviceName")]
        public string ServiceName { set; get; } = string.Empty;
    }

    public class PlayServiceListModel : ViewModelBase
    {
        /// <summary>
        /// This property has no initializer, so ServiceInfos stays null when the payload omits
        /// serviceInfos.
        /// </summary>
        [JsonProperty("serviceInfos")]
        public List<ServiceModel> ServiceInfos { set; get; }
    }

    public class ServiceModel : ViewModelBase
    {
        public static readonly int SERVICE_STATE_STOP = 0;
        public static readonly int SERVICE_STATE_START = 1;

        [JsonProperty("serviceName")]
        public string ServiceName { set; get; } = string.Empty;

        [JsonProperty("state")]
        public int State { set; get; }
    }
}
