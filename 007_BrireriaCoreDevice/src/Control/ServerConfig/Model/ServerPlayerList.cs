/*
 * A token plus a list of PlayerInfo records; ServerInfo.ServerMessage holds one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class ServerPlayerList
    {
        public ServerPlayerList()
        {
        }

        public ServerPlayerList(string token, List<PlayerInfo> playerList)
        {
            Token = token;
            PlayerList = playerList;
        }

        public string Token
        {
            get => _token;
            set => _token = value;
        }

        public List<PlayerInfo> PlayerList
        {
            get => _playerList;
            set => _playerList = value;
        }

        private string _token;

        /// <summary>
        /// The list starts empty; the two-argument constructor replaces it with whatever list the
        /// caller passes.
        /// </summary>
        private List<PlayerInfo> _playerList = new List<PlayerInfo>();
    }
}
