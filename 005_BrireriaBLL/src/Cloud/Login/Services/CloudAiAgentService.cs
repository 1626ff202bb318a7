/*
 * Calls the cloud AIGC queue endpoints for the current user. Each method resolves the server node,
 * points the shared CloudApisRequest at it and sends one request. Both methods react to failures
 * the same way: a 406 whose CloudErrorCode is 1001005 drops the local "aigc_generateImage"
 * permission, and a 401 logs the user out.
 */
using Config;
using Brireria.Base.Network.Http.Interface;
using Brireria.BLL.Cloud.Login.Models;
using brireria.Core.Device.Protocol;
using Brireria.UI.Cloud.request;
using System;
using System.Threading.Tasks;

namespace Brireria.BLL.Cloud.Login.Services
{
    public class CloudAiAgentService : AbsCloudService, ICloudAiAgentService
    {
        public CloudAiAgentService()
        {
        }

        public async Task<QueryWaitAigcStatusResponse?> QueryAigcWaitStatus()
        {
            var currentServerNode = await GetCurrentServerNodeAsync();
            if (currentServerNode == null)
            {
                return null;
            }
            // Sends a GET with a 5 second timeout; the path travels Base64 encoded in the calrano
            // query value.
            var responseResult = await CloudApisRequest.Instance.UpdateServerNode(currentServerNode).GetAsync<QueryWaitAigcStatusResponse>("v1/web-backend-service/aigc/queue-status", timeout: TimeSpan.FromSeconds(5));

            if (responseResult.IsSuccess && responseResult.Data != null)
            {
                return responseResult.Data;
            }
            else if (responseResult.Code == 406)
            {
                //暂时先解析判断，错误码是  "code":1001005,"msg":"用户没有权限",
                if (responseResult.Data?.CloudErrorCode == "1001005")
                {
                    RemoveCloudUserAuth("aigc_generateImage");
                    return responseResult.Data;
                }
            }
            else if (responseResult.Code == 401)
            {
                LogoutAsync();
            }
            // Data is returned in every case after the node check, so a failed call still yields
            // whatever body was parsed, or null.
            return responseResult.Data;
        }

        public async Task<bool?> CancelWaitAgicTask()
        {
            var currentServerNode = await GetCurrentServerNodeAsync();
            if (currentServerNode == null)
            {
                return null;
            }
            // Returns null without a node, true only when the POST succeeds with a parsed body,
            // and false otherwise, including a success with no body.
            var result = await CloudApisRequest.Instance.UpdateServerNode(currentServerNode).PostAsync<ErrorResponse>("v1/web-backend-service/aigc/cancel");

            if (result.IsSuccess && result.Data != null)
            {
                return result.IsSuccess;
            }
            else if (result.Code == 406)
            {
                //暂时先解析判断，错误码是  "code":1001005,"msg":"用户没有权限",
                if (result.Data?.CloudErrorCode == "1001005")
                {
                    RemoveCloudUserAuth("aigc_generateImage");
                    return false;
                }
            }
            else if (result.Code == 401)
            {
                LogoutAsync();
            }
            return false;
        }
    }
}
