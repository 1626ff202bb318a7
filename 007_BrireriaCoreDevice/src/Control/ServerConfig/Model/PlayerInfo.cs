/*
 * Plain player record with identifier, in-use flag, name and player identifier;
 * ServerPlayerList.PlayerList holds these.
 */
namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class PlayerInfo
    {
        public string Identifier
        {
            get => _identifier;
            set => _identifier = value;
        }

        public bool IsUsed
        {
            get => _isUsed;
            set => _isUsed = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string PlayerIdentifier
        {
            get => _playerIdentifier;
            set => _playerIdentifier = value;
        }

        /// <summary>
        /// The properties above only read and write these fields, with no checks or notifications.
        /// </summary>
        private string _identifier;
        private bool _isUsed;
        private string _name;
        private string _playerIdentifier;

        public PlayerInfo()
        {
        }

        /// <summary>
        /// Sets all four values through the properties; the parameterless constructor leaves the
        /// strings null and IsUsed false.
        /// </summary>
        public PlayerInfo(string identifier, bool isUsed, string name, string playerIdentifier)
        {
            Identifier = identifier;
            IsUsed = isUsed;
            Name = name;
            PlayerIdentifier = playerIdentifier;
        }
    }
}
