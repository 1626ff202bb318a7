/*
 * Answers the server-configuration repository calls with results built locally, so the device code
 * can run without a configuration server behind it. Most methods return a fixed answer or fresh,
 * empty models made from their arguments. GetPlayerExist is the only one that goes over the
 * network: it posts the player name, with the token as a header, through the shared HttpsProtocol
 * instance. No state is kept between calls, so they may come in any order.
 */
using System;
using System.Collections.Generic;
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Device.Control.ServerConfig.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.ServerConfig
{
    public class DemoServerConfigRepository : BaseRepository, IServerConfigRepository
    {
        /// <summary>
        /// Passes the device model on to BaseRepository; this class adds no state of its own.
        /// </summary>
        public DemoServerConfigRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// Reports every url as usable without contacting it, so callers that check reachability
        /// first always go on.
        /// </summary>
        public bool CheckServerEnable(string url)
        {
            return true;
        }

        public ResultData<string> GetPlayerToken(string url, GetPlayerInfo info)
        {
            // Always fails with code -1002, so a caller asking for a token takes its error path.
            return ResultData<string>.Error(-1002, " request error");
        }

        public HttpResponseData<StandardStatus> GetPlayerExist(string url, string payerName, string token)
        {
            var headerParameters = new Dictionary<string, string>
            {
                { "token", token }
            };
            var bodyParameters = new Dictionary<string, string>
            {
                { "playerName", payerName }
            };
            // The url is used as a base with no separator added before "/Rest/playerExist", so a
            // url ending in a slash gives a double slash in the request path.
            return HttpsProtocol.Instance.Post<StandardStatus>(url + "/Rest/playerExist", headerParameters, bodyParameters);
        }

        public HttpResponseData<PlayerIdentifierData> GetPlayerIdentifierList(string url, string token,
            int number = 1)
        {
            // Returns status 200 with a new, empty PlayerIdentifierData whatever token and number
            // are passed.
            return HttpResponseData<PlayerIdentifierData>.Create(200, new PlayerIdentifierData());
        }

        public ResultData<CalranoConfigModel> GetBindStatus()
        {
            return ResultData<CalranoConfigModel>.Success(new CalranoConfigModel());
        }

        public ResultData<CareConfigInfo> GetCareBindStatus()
        {
            return ResultData<CareConfigInfo>.Success(new CareConfigInfo());
        }

        public ResultData<MessData.PlayerListData> BindServer(MessData info)
        {
            // Echoes the caller's player list back as the bound result; info and info.data must be
            // non-null, or reading info.data.playerList throws.
            return ResultData<MessData.PlayerListData>.Success(new MessData.PlayerListData() { playerList = info.data.playerList });
        }

        public HttpResponseData<CareServerData> GetBoosServers()
        {
            // Returns a default-constructed response rather than one made by Create, so its status
            // is whatever the HttpResponseData constructor sets.
            return new HttpResponseData<CareServerData>();
        }

        public ResultData<string> BindCareServer(CareBindRequest info)
        {
            return ResultData<string>.Success(string.Empty);
        }

        public void BindCareServer(CareBindRequest info, Action<ResultData<CareBindResponse>> onResult)
        {

        }

        public void GetBoosServers(Action<HttpResponseData<CareServerData>> onResult)
        {

        }
    }
}
