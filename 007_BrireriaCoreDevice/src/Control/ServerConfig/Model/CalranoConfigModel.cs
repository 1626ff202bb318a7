/*
 * Observable model holding the Calrano binding state and the form fields behind it. Every setter
 * goes through ViewModelBase.SetProperty. Server responses fill it through Newtonsoft.Json using
 * the JsonProperty names. DataReset brings every value back to an empty state, so the same
 * instance can serve a new bind attempt.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    /// <summary>
    /// Vnnox配置模型
    /// </summary>
    public class CalranoConfigModel : ViewModelBase
    {
        private bool _isBind;
        private string _errorDescription;
        private string _baseUrl;
        private string _serverPlayerName;
        private string _password;
        private string _username;

        /// <summary>
        /// _dataModel and _selectedPlayer start as new objects, so a fresh instance can be read
        /// before any response arrives; the DataModel setter can still store null.
        /// </summary>
        private PlayerDataModel _dataModel = new PlayerDataModel();
        
        private PlayerModel _selectedPlayer = new PlayerModel();

        private bool _isComplete;

        private bool _isFailed;

        /// <summary>
        /// 是否已绑定
        /// </summary>
        [JsonProperty("isBind")]
        public bool IsBind
        {
            get => _isBind;
            set => SetProperty(ref _isBind, value);
        }

        /// <summary>
        /// 错误描述
        /// </summary>
        [JsonProperty("errorDescription")]
        public string? ErrorDescription
        {
            get => _errorDescription;
            set => SetProperty(ref _errorDescription, value);
        }

        /// <summary>
        /// 服务器地址
        /// </summary>
        [JsonProperty("baseUrl")]
        public string? BaseUrl
        {
            get => _baseUrl;
            set => SetProperty(ref _baseUrl, value);
        }

        /// <summary>
        /// 服务器播放器名称
        /// </summary>
        [JsonProperty("serverPlayerName")]
        public string? ServerPlayerName
        {
            get => _serverPlayerName;
            set => SetProperty(ref _serverPlayerName, value);
        }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty("password")]
        public string? Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty("username")]
        public string? UserName
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        /// <summary>
        /// 播放器列表数据
        /// </summary>
        [JsonProperty("data")]
        public PlayerDataModel? DataModel
        {
            get => _dataModel;
            set => SetProperty(ref _dataModel, value);
        }

        /// <summary>
        /// 选择的播放器
        /// </summary>
        public PlayerModel SelectedPlayer
        {
            get => _selectedPlayer;
            set => SetProperty(ref _selectedPlayer, value);
        }

        /// <summary>
        /// IsComplete and IsFailed have no JsonProperty attribute, so Newtonsoft.Json uses these
        /// property names as written.
        /// </summary>
        public bool IsComplete
        {
            get => _isComplete;
            set => SetProperty(ref _isComplete, value);
        }

        public bool IsFailed
        {
            get => _isFailed;
            set => SetProperty(ref _isFailed, value);
        }
        

        /// <summary>
        /// Works through the property setters rather than the fields, so each reset value passes
        /// through SetProperty. Strings become empty instead of null, and the player data and
        /// selection are replaced with new objects rather than cleared in place.
        /// </summary>
        public void DataReset()
        {
            IsBind = false;
            ErrorDescription = string.Empty;
            BaseUrl = string.Empty;
            ServerPlayerName = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            DataModel = new PlayerDataModel();
            SelectedPlayer = new PlayerModel();
            IsComplete = false;
            IsFailed = false;
        }
    }
}
