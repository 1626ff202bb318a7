/*
 * Response body that carries only a status list, returned by GetPlayerExist.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class StandardStatus
    {
        private List<int> _status;

        [JsonProperty("status")]
        public List<int> Status
        {
            get => _status;
            set => _status = value;
        }
    }
}
