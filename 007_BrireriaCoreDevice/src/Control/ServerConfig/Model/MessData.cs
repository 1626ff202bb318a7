/*
 * Field-based payload for BindServer. The outer fields carry the server address and credentials.
 * PlayerListData is both the type of the data field and the type that BindServer returns.
 */
using System.Collections.Generic;
using Brireria.Base.Uitls;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class MessData
    {
        public string baseUrl;
        public string password;
        public string username;
        public PlayerListData data;

        public class PlayerListData
        {
            /// <summary>
            /// playerList starts empty rather than null.
            /// </summary>
            public List<PlayerData> playerList = new List<PlayerData>();

            public string token;
        }

        public class PlayerData
        {
            public string identifier;

            public bool isUsed;

            public string name;

            public string playerIdentifier;
        }
    }
}
