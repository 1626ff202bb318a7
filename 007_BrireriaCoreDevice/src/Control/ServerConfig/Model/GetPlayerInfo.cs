/*
 * Request body for the token request. The constructor fills user name, password and player type,
 * and Newtonsoft.Json writes them as username, password and playerType.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class GetPlayerInfo
    {
        /// <summary>
        /// playerType is 2 when the caller passes none.
        /// </summary>
        public GetPlayerInfo(string userName, string password, int playerType = 2)
        {
            UserName = userName;
            Password = password;
            PlayerType = playerType;
        }

        [JsonProperty("username")]
        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        [JsonProperty("password")]
        public string Password
        {
            get => _password;
            set => _password = value;
        }

        [JsonProperty("playerType")]
        public int PlayerType
        {
            get => _playerType;
            set => _playerType = value;
        }

        private string _userName;
        private string _password;
        private int _playerType;
    }
}
