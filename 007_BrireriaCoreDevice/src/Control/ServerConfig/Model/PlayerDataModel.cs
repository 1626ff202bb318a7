/*
 * Observable token and player list read from the server. Both setters go through
 * ViewModelBase.SetProperty, and the JSON names are token and playerList.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    
    public class PlayerDataModel:ViewModelBase
    {
        private string _token;

        /// <summary>
        /// The list starts empty, so a default instance has zero players instead of null.
        /// </summary>
        private List<PlayerModel> _playerList = new List<PlayerModel>();

        [JsonProperty("token")]
        public string Token
        {
            get => _token;
            set => SetProperty(ref _token, value);
        }

        [JsonProperty("playerList")]
        public List<PlayerModel> PlayerList
        {
            get => _playerList;
            set => SetProperty(ref _playerList, value);
        }

        public PlayerDataModel()
        {
        
        }

        /// <summary>
        /// Assigns through the setters; a null list passed here replaces the empty default.
        /// </summary>
        public PlayerDataModel(string token, List<PlayerModel> playerList)
        {
            Token = token;
            PlayerList = playerList;
        }
    }
}
