/*
 * Builds and sends requests to the cloud gateway through one shared instance. UpdateServerNode
 * must be called first, because it sets the gateway URL and the Domain header. Each verb method
 * then merges caller headers over the defaults and folds the API path and its parameters into one
 * Base64 "calrano" value. It then hands the URL, headers, that query and a body to HttpsProtocol.
 * Node state lives on the singleton, so the node from the latest UpdateServerNode call applies to
 * every later request.
 */
using Config;
using Newtonsoft.Json.Linq;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Brireria.BLL.Cloud.Login.Models;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Brireria.UI.Cloud.request
{
    public class CloudApisRequest
    {
        /// <summary>
        /// Created lazily on first access to Instance; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static CloudApisRequest _instance;
        private static readonly object instanceLock = new object();
        public static CloudApisRequest Instance
        {
            get
            {
                // Double-checked locking: the unlocked read skips the lock once the instance
                // exists, and the check inside the lock stops two racing threads from each
                // building one.
                if (_instance != null)
                    return _instance;
                lock (instanceLock)
                {
                    if (_instance == null)
                        _instance = new CloudApisRequest();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Empty until UpdateServerNode receives a non-null node; the URL is every request's target
        /// and the node's Node value becomes the Domain header.
        /// </summary>
        private string _baseUrl = string.Empty;
        private ServerNode? _serverNode;

        private CloudApisRequest() { }
        /// <summary>
        /// A null node is ignored, so the earlier node and URL stay in use; returning this allows
        /// chaining, as in Instance.UpdateServerNode(node).GetAsync(...).
        /// </summary>
        public CloudApisRequest UpdateServerNode(ServerNode serverNode)
        {
            if (serverNode != null)
            {
                _serverNode = serverNode;
                // Every request targets "{PlatformHost}/apis"; the real API path travels inside
                // the encoded "calrano" query value.
                _baseUrl = CommonRequestUrl.Rebase(serverNode?.PlatformHost) + "/apis";
            }
            return this;
        }

        private Dictionary<string, string> GetHeader()
        {
            // A new dictionary is built per call, so one request's header overrides never reach
            // another. A missing node, token or user becomes an empty string. With VersionCode 12
            // and VersionName 1.2.0, XTags reads {"versionCode":"12","version":"1.2.0"}.
            var headerData = new Dictionary<string, string>
            {
                {"Domain",_serverNode?.Node??""},
                {"Source","brireria-pc" },
                {"language", LanguageHelper.GetCurrentCloudLanguageTag()},
                {"SourceApp","brireria-pc" },
                {"authorization",CommonAppConfig.CloudUserInfo?.UserToken?.AccessToken??"" },
                {"Content-Type","application/json" },
                {"XTags",$"{{\"versionCode\":\"{CommonAppConfig.VersionCode}\",\"version\":\"{CommonAppConfig.VersionName}\"}}" },
            };
            return headerData;
        }
        /// <summary>
        /// 构建请求参数
        /// </summary>
        /// <param name="queryParameters">请求参数</param>
        /// <param name="api">请求接口</param>
        /// <returns>请求参数字符串</returns>
        private string JoinCalranoParams(Dictionary<string, object>? queryParameters, string api)
        {
            // Keys and values are joined as written, with no URL escaping, and the whole string is
            // Base64 encoded afterwards. For api "v1/x" and {a=1, b=2} the result is
            // "v1/x?a=1&b=2", and with no parameters it is just "v1/x".
            if (queryParameters == null || queryParameters.Count == 0)
                return api;

            var queryString = string.Join("&", queryParameters.Select(kvp =>
                $"{kvp.Key}={kvp.Value}"
            ));
            return api + "?" + queryString;
        }

        private Dictionary<string, string> GetCommonQueryParams(Dictionary<string, object>? queryParameters, string api)
        {
            var calranoParams = JoinCalranoParams(queryParameters, api);
            return GetBase64QueryParams(calranoParams);
        }
        private Dictionary<string, string> GetBase64QueryParams(string calranoParams)
        {
            // The whole path plus query is UTF-8 encoded, then Base64 encoded, and sent as the
            // single query parameter "calrano".
            var paramsToBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(calranoParams));
            var queryParamters = new Dictionary<string, string>
            {
                {"calrano",paramsToBase64}
            };
            return queryParamters;
        }

        public Task<HttpResponseData<T>?> GetAsync<T>(string resourcePath, Dictionary<string, string>? headers = null, Dictionary<string, object>? parameter = null, object? content = null, TimeSpan? timeout = null)
        {
            var requestHeader = GetHeader();
            if (headers != null)
            {
                // The default Dictionary comparer is case-sensitive, so an override replaces a
                // default only when the case matches (for example "authorization"); otherwise it
                // is added as a second header.
                foreach (var header in headers) requestHeader[header.Key] = header.Value;
            }
            var commonQueryParam = GetCommonQueryParams(parameter, resourcePath);


            // A missing body becomes an empty dictionary, so the transport always receives a body
            // object; only GET forwards a timeout.
            content ??= new Dictionary<string, object>();
            return HttpsProtocol.Instance.GetAsyncTask<T>(_baseUrl, requestHeader, commonQueryParam, content, timeout);
        }
        public Task<HttpResponseData<T>?> PostAsync<T>(string resourcePath, Dictionary<string, string>? headers = null, Dictionary<string, object>? parameter = null, object? content = null)
        {
            var requestHeader = GetHeader();
            if (headers != null)
            {
                foreach (var header in headers) requestHeader[header.Key] = header.Value;
            }
            var commonQueryParam = GetCommonQueryParams(parameter, resourcePath);

            content ??= new Dictionary<string, object>();
            return HttpsProtocol.Instance.PostAsyncTask<T>(_baseUrl, requestHeader, commonQueryParam, content);
        }
        public Task<HttpResponseData<T>?> PutAsync<T>(string resourcePath, Dictionary<string, string> headers, Dictionary<string, object>? parameter = null, object? content = null)
        {
            var requestHeader = GetHeader();
            if (headers != null)
            {
                foreach (var header in headers) requestHeader[header.Key] = header.Value;
            }
            var commonQueryParam = GetCommonQueryParams(parameter, resourcePath);

            content ??= new Dictionary<string, object>();
            return HttpsProtocol.Instance.PutAsyncTask<T>(_baseUrl, requestHeader, commonQueryParam, content);
        }
    }
}
