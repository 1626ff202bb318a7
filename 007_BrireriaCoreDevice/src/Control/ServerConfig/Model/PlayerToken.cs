/*
 * Response of the players request. GetPlayerToken checks the first entry of Status and reads the
 * token from the PlayerDataModel under "data".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class PlayerToken
    {
        private List<int> _status;

        private PlayerDataModel _dataModel;

        [JsonProperty("status")]
        public List<int> Status
        {
            get => _status;
            set => _status = value;
        }

        [JsonProperty("data")]
        public PlayerDataModel DataModel
        {
            get => _dataModel;
            set => _dataModel = value;
        }
    }
}
