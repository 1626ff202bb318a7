/*
 * Serves server configuration for one real device along two paths. The host check, token, player
 * name and identifier requests go over direct HTTPS to the given server address. Reading and
 * setting the Calrano and Care bind state goes through the device gateway with this DeviceModel.
 * GetPlayerToken turns the raw response into a ResultData holding either a token or an error code
 * and message. The other methods return the protocol result as it stands or pass it to a callback.
 */
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Device.Control.ScreenConfig;
using Brireria.Core.Device.Control.ServerConfig.Model;
using Brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Config;

namespace Brireria.Core.Device.Control.ServerConfig
{
    public class ServerConfigRepository : BaseRepository, IServerConfigRepository
    {
        public ServerConfigRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        #region IServerConfigRepository

        /// <summary>
        /// 检查服务器地址是否可用
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool CheckServerEnable(string url)
        {
            //返回数据,获取数据
            int? serverStatus = HttpsProtocol.Instance.Post<ServerCheckMode>($"{url}/Rest/Host", null, null, null).Data?.Status?[0];
            
            // The host check posts to {url}/Rest/Host with no headers or body. Only a first status
            // entry equal to RequestOk counts as available. A null Data or Status leaves
            // serverStatus null, which never equals RequestOk, so the result is false.
            return serverStatus == IServerConfigRepository.RequestOk;
        }

        /// <summary>
        /// 请求服务器 token 值
        /// </summary>
        public ResultData<string> GetPlayerToken(string url, GetPlayerInfo info)
        {
            // Posts the credentials object to url plus PlayersUrl with no headers.
            HttpResponseData<PlayerToken> result = HttpsProtocol.Instance.Post<PlayerToken>(url + UrlResourceConstant.PlayersUrl, null, null, info);
            // Success needs a non-null, successful response whose first status is RequestOk and
            // which carries a data model; the returned token itself may still be null.
            if (result != null && result.IsSuccess && result.Data != null && result.Data.Status?.FirstOrDefault() == (int)ResultServer.RequestOk 
                && result.Data.DataModel != null)
            {
                return ResultData<string>.Success(result.Data.DataModel.Token);
            }
            else if (result?.Code == 513)
            {
                // Reached only after the success test fails; a response code of 513 then maps to
                // the timeout error, whatever the body holds.
                return ResultData<string>.Error((int)ResultServer.GetTokenFail_TimeOut, WarningMsgExportUtil.GetTokenTimeOut);
            }
            else
            {
                // A successful response whose first status is RequestFail_PwdFail or
                // RequestFail_OrgFail is reported with the RequestFail_PwdFail code. For example,
                // an org failure status still returns RequestFail_PwdFail with the GetTokenFail
                // message.
                if (result?.IsSuccess == true && result.Data?.Status is { Count: > 0 } status
                    && (status[0] == (int)ResultServer.RequestFail_PwdFail || status[0] == (int)ResultServer.RequestFail_OrgFail))
                    return ResultData<string>.Error((int)ResultServer.RequestFail_PwdFail, WarningMsgExportUtil.GetTokenFail);
                
                // Any other case, a null response included, ends as the unknown token error with
                // the general request failure message.
                return ResultData<string>.Error((int)ResultServer.GetTokenFail_Unknown, WarningMsgExportUtil.RequestFail);
            }
        }

        /// <summary>
        /// 更换播放器同步服务器播放器名称
        /// </summary>
        public HttpResponseData<StandardStatus> GetPlayerExist(string url, string payerName, string token)
        {
            // The token travels in a header named token, and the player name is sent as a
            // one-entry string dictionary.
            Dictionary<string, string> head = new Dictionary<string, string>   { { "token", token } };
            Dictionary<string, string> jsonDictionary = new Dictionary<string, string>{{ "playerName", payerName } };
            string requestUrl = $"{url}/Rest/playerExist";
            
            return HttpsProtocol.Instance.Post<StandardStatus>(requestUrl, head, jsonDictionary, null);
        }

        /// <summary>
        /// 请求服务器播放器唯一id列表
        /// </summary>
        public HttpResponseData<PlayerIdentifierData> GetPlayerIdentifierList(string url, string token, int number = 1)
        {
            Dictionary<string, string> head = new Dictionary<string, string>   { { "token", token } };
            // number defaults to 1 and is sent as a one-entry integer dictionary, with the token
            // in the same header as GetPlayerExist.
            Dictionary<string, int> jsonDictionary = new Dictionary<string, int> { { "number", number } };
            string requestUrl = $"{url}/Rest/playerIdentifier";
            
            return HttpsProtocol.Instance.Post<PlayerIdentifierData>(requestUrl, head, null, jsonDictionary);
        }

        /// <summary>
        /// 请求 Care 服务节点获取列表，用于切换服务选择框
        /// </summary>
        public void GetBoosServers(Action<HttpResponseData<CareServerData>> onResult)
        {
            // The body carries the language code of the current app language and a zero timestamp.
            var jsonData = new { lang = GetLanguageCode(), timestamp = 0 };
            // Runs asynchronously: the raw response, successful or not, goes to onResult, and a
            // null onResult is ignored. The endpoint address passes through
            // CommonRequestUrl.Rebase first.
            HttpsProtocol.Instance.PostAsync<CareServerData>((result) => { onResult?.Invoke(result); },
                CommonRequestUrl.Rebase("http://care.service-host.example/api/service/nodes"), null, null, jsonData);
        }

        /// <summary>
        ///  获取 Calrano 服务器绑定状态
        /// </summary>
        /// <returns></returns>
        public ResultData<CalranoConfigModel> GetBindStatus()
        {
            // Reads from the same gateway path that BindServer posts to, so GET returns the state
            // and POST changes it.
            return GatewayProtocol.Instance.Get<CalranoConfigModel>(DeviceModel, "/terminal/core/v1/calrano/bind");
        }
        
        /// <summary>
        /// 获取 PlayerCare 服务器绑定状态
        /// </summary>
        /// <returns></returns>
        public ResultData<CareConfigInfo> GetCareBindStatus()
        {
            // GET on the care bind path; BindCareServer posts to the same path.
            return GatewayProtocol.Instance.Get<CareConfigInfo>(DeviceModel, "/terminal/core/v1/care/bind");
        }

        /// <summary>
        /// 通过网关绑定服务器
        /// </summary>
        public ResultData<MessData.PlayerListData> BindServer(MessData info)
        {
            // Posts the MessData payload through the gateway and returns a result typed as
            // MessData.PlayerListData, the same shape as the payload's data field.
            return GatewayProtocol.Instance.Post<MessData.PlayerListData>(DeviceModel, "/terminal/core/v1/calrano/bind", null, info);
        }

        /// <summary>
        /// 请求绑定vnnox care服务器
        /// </summary>
        public void BindCareServer(CareBindRequest info,Action<ResultData<CareBindResponse>> onResult)
        {
            // Asynchronous post to the care bind path; the gateway result goes to onResult
            // unchanged, and a null onResult is ignored.
            GatewayProtocol.Instance.PostAsync<CareBindResponse>(result => {
                    onResult?.Invoke(result);
                }, DeviceModel, "/terminal/core/v1/care/bind", null, info);
        }

        /// <summary>
        /// 获取云服务的语言编码
        /// </summary>
        private string GetLanguageCode()
        {
            // Maps the app language to the code sent with the node list request. Codes do not
            // always match the enum names: TW maps to zh-hk and KO to kr. Any language outside the
            // nine listed falls back to en.
            return CommonAppConfig.AppCurrentLanguage switch
            {
                LanguageType.ZH => "zh-cn",
                LanguageType.TW => "zh-hk",
                LanguageType.EN => "en",
                LanguageType.JP => "jp",
                LanguageType.KO => "kr",
                LanguageType.ES => "es",
                LanguageType.FR => "fr",
                LanguageType.DE => "de",
                LanguageType.TR => "tr",
                _ => "en" //暂不支持的语言，默认使用英文
            };
        }

        #endregion
    }
}
