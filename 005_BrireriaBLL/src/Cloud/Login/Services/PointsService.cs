/*
 * Reads and changes the account's credit balance, credit history and watermark settings on the
 * current server node. Each public method first resolves the node through
 * GetCurrentServerNodeAsync and returns null or false when there is none. The balance call first
 * tries a token refresh through a fresh CloudLoginService, then maps HTTP 401 to logout and a
 * specific 406 cloud code to removal of a user permission. The other methods report only success
 * or failure.
 */
using Config.Models;
using Newtonsoft.Json;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.UI.Cloud.request;

namespace Brireria.BLL.Cloud.Login.Services
{
    public class PointsService: AbsCloudService, IPointsService
    {
        private const string BalanceEndpoint = "v1/web-backend-service/aigc/credit/balance";
        private const string DetailEndpoint = "v1/web-backend-service/aigc/credit/detail";


        public PointsService()
        {
        }

        /// <summary>
        /// Returns the balance on success. It returns 0 after a 406 with cloud code "1001005" (the
        /// "aigc_generateImage" auth is removed first) or after a 401 (the user is logged out), and
        /// null in all other cases. When no timezone is given, an IANA id from DateTimeHelper is
        /// sent as a query parameter.
        /// </summary>
        public async Task<int?> GetBalanceAsync(string timezone = null)
        {
            var serverNode = await GetCurrentServerNodeAsync();
            if (serverNode == null) return null;
            // The refresh result is ignored; the balance request goes ahead whether or not a
            // refresh happened.
            await TryRefreshToken(serverNode);

            if (timezone == null)
                timezone = Brireria.Base.Utils.Helper.DateTimeHelper.GetCurrentIanaTimeZoneId();
            var queryParams = new Dictionary<string, object>
            {
                ["timezone"] = timezone
            };
            var result = await CloudApisRequest.Instance.UpdateServerNode(serverNode)
                .GetAsync<CreditBalanceResponse>(resourcePath: BalanceEndpoint, parameter: queryParams);
            if (result.IsSuccess && result.Data != null)
            {
                return result.Data.Balance;
            }

            if (result.Code == 406)
            {
                if (result.Data?.CloudErrorCode == "1001005")
                {
                    RemoveCloudUserAuth("aigc_generateImage");
                    return 0;
                }
            }

            if (result.Code == 401)
            {
                LogoutAsync();
                return 0;
            }

            return null;
        }

        /// <summary>
        /// Uses a new CloudLoginService each time, with the node set explicitly so its node check
        /// needs no fallback. The refresh is not forced, so CanRefreshToken decides whether it
        /// runs.
        /// </summary>
        private static Task<bool> TryRefreshToken(ServerNode serverNode)
        {
            var loginService = new CloudLoginService();
            ((ILoginService)loginService).UpdateSelectServerNode(serverNode);
            return ((ILoginService)loginService).RefreshTokenIfNeededAsync();
        }

        /// <summary>
        /// Paging follows top and skip; top 20 with skip 40 asks for the third page of 20. Returns
        /// the server's total with the items, using an empty list when items are null, or null on
        /// failure.
        /// </summary>
        public async Task<(int TotalCount, List<CreditDetailItem> Items)?> GetDetailAsync(int top = 20, int skip = 0)
        {
            var serverNode = await GetCurrentServerNodeAsync();
            if (serverNode == null) return null;
            var queryParams = new Dictionary<string, object>
            {
                ["top"] = top,
                ["skip"] = skip
            };

            var result = await CloudApisRequest.Instance.UpdateServerNode(serverNode)
                .GetAsync<CreditDetailResponse>(resourcePath: DetailEndpoint, parameter: queryParams);

            if (result.IsSuccess && result.Data != null)
            {
                return (result.Data.Total, result.Data.Items ?? new List<CreditDetailItem>());
            }
            if (result.Code == 401)
            {
                await LogoutAsync();
            }
            return null;
        }

        public async Task<WatermarkResponse?> GetWatermarkEnabledAsync()
        {
            var serverNode = await GetCurrentServerNodeAsync();
            if (serverNode == null) return null;
            var result = await CloudApisRequest.Instance.UpdateServerNode(serverNode)
                .GetAsync<WatermarkResponse>("v1/web-backend-service/aigc/watermark");

            // Null on any failure, including non-success codes that still carry a body.
            return result.IsSuccess && result.Data != null ? result.Data : null;
        }

        // 设置水印启用
        public async Task<bool> SetWatermarkEnabledAsync(bool enable, int watermarkPosition)
        {
            // Positions outside 0 to 3 are rejected before any request is made.
            if (watermarkPosition < 0 || watermarkPosition > 3) return false;

            var serverNode = await GetCurrentServerNodeAsync();
            if (serverNode == null) return false;

            // The anonymous object's property names come from the variables, so the body fields
            // are named enable and watermarkPosition.
            var body = new
            {
                enable,
                watermarkPosition
            };

            var result = await CloudApisRequest.Instance.UpdateServerNode(serverNode)
                .PutAsync<object>("v1/web-backend-service/aigc/watermark", null, content: body);

            return result.IsSuccess;
        }

        /// <summary>
        /// On Windows, the local zone's Windows id is mapped to IANA through NodaTime's primary
        /// mapping, and "Etc/UTC" is used when no mapping exists. On other platforms the local id
        /// is returned unchanged.
        /// </summary>
        private string GetCurrentIanaTimeZoneId() // 获取当前时区的IANA时区ID
        {
            var tz = TimeZoneInfo.Local;
            var id = tz.Id;

            // 如果运行在 Windows，需要把 Windows ID 映射为 IANA ID（NodaTime 的 DateTimeZoneProviders.Tzdb 包含反向映射）
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                // NodaTime.DateTimeZoneProviders.Tzdb supports Windows -> IANA mapping
                if (NodaTime.TimeZones.TzdbDateTimeZoneSource.Default.WindowsMapping.PrimaryMapping.TryGetValue(id, out var ianaId))
                {
                    return ianaId; // e.g. "Asia/Shanghai"
                }
                else
                {
                    // fallback to UTC
                    return "Etc/UTC";
                }
            }
            else
            {
                // Linux/macOS 的 Id 通常就是 IANA id（例如 Asia/Shanghai）
                return id;
            }
        }
    }
}
