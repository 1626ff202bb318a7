/*
 * Player entry read from the server's player list and used as a selectable item in
 * CalranoConfigModel. Newtonsoft.Json maps its five properties through their JsonProperty names.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class PlayerModel : ViewModelBase
    {
        private string _identifier;
        private bool _isUsed;
        private string _name;
        private string _playerIdentifier;

        [JsonProperty("identifier")]
        public string Identifier
        {
            get => _identifier;
            set => _identifier = value;
        }

        [JsonProperty("isUsed")]
        public bool IsUsed
        {
            get => _isUsed;
            set => _isUsed = value;
        }

        /// <summary>
        /// Only Name goes through SetProperty. Identifier, IsUsed and PlayerIdentifier write their
        /// fields directly and so bypass SetProperty.
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        [JsonProperty("playerIdentifier")]
        public string PlayerIdentifier
        {
            get => _playerIdentifier;
            set => _playerIdentifier = value;
        }
        
        [JsonProperty("litePlayerRegister")]
        public bool LitePlayerRegister { get; set; }

        public PlayerModel()
        {
        }

        /// <summary>
        /// Sets four of the five values; LitePlayerRegister stays false.
        /// </summary>
        public PlayerModel(string identifier, bool isUsed, string name, string playerIdentifier)
        {
            Identifier = identifier;
            IsUsed = isUsed;
            Name = name;
            PlayerIdentifier = playerIdentifier;
        }
    }
}
