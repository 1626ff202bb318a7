/*
 * Plain holder for a server address, credentials and a ServerPlayerList, with properties that only
 * read and write private fields.
 */
using System.Xml.Serialization;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class ServerInfo
    {
        public string BaseUrl
        {
            get => baseUrl;
            set => baseUrl = value;
        }

        public string Password
        {
            get => password;
            set => password = value;
        }

        public string Username
        {
            get => username;
            set => username = value;
        }

        public ServerPlayerList ServerMessage
        {
            get => _serverMessage;
            set => _serverMessage = value;
        }

        /// <summary>
        /// ServerMessage starts as an empty ServerPlayerList, so it is not null on a new instance.
        /// </summary>
        private ServerPlayerList _serverMessage = new ServerPlayerList();
        private string baseUrl;
        private string password;
        private string username;
    }
}
