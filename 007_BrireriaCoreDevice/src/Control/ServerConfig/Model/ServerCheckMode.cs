/*
 * Response of the host check; CheckServerEnable compares the first status entry with RequestOk.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class ServerCheckMode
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
