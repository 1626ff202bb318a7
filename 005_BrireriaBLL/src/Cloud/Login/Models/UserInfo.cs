/*
 * Represents the user record returned by the cloud login, read with Newtonsoft.Json into nested
 * identity, login-protection, status and token models, plus the error fields inherited from
 * ErrorResponse. Nested models start as empty instances, so the computed shortcuts (token value,
 * phone, email, user name, id string) work unless the JSON sets them to null. ToCloudUserInfo
 * flattens the record for a chosen server node, merging per-module resource lists into one
 * permission list and copying the access token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config.Models;
using Newtonsoft.Json;
using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 用户信息响应数据
    /// </summary>
    public class UserInfo:ErrorResponse
    {
         /// <summary>
       /// FastCloudToken（只有登录情况下才有值 没有登录情况下为空）
       /// </summary>
       [JsonProperty("fastCloudToken")]
        public string FastCloudToken {  get; set; }

        /// <summary>
        /// Flag（默认为true）
        /// </summary>
        [JsonProperty("flag")]
        public bool Flag { get; set; } = true;

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("createAt")]
        public DateTime? CreateAt { get; set; }

        /// <summary>
        /// 是否开启设备保护
        /// </summary>
        [JsonProperty("deviceProtect")]
        public bool DeviceProtect { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// 身份信息
        /// </summary>
        [JsonProperty("identifyInfo")]
        public IdentifyInfo IdentifyInfo { get; set; } = new IdentifyInfo();

        /// <summary>
        /// 是否已初始化
        /// </summary>
        [JsonProperty("initialized")]
        public bool Initialized { get; set; }

        /// <summary>
        /// 语言
        /// </summary>
        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;

        /// <summary>
        /// 最后登录时间
        /// </summary>
        [JsonProperty("lastLoginAt")]
        public DateTime? LastLoginAt { get; set; }

        /// <summary>
        /// 登录ID
        /// </summary>
        [JsonProperty("loginId")]
        public string LoginId { get; set; } = string.Empty;

        /// <summary>
        /// 登录保护
        /// </summary>
        [JsonProperty("loginProtect")]
        public LoginProtect LoginProtect { get; set; } = new LoginProtect();

        /// <summary>
        /// 登录系统
        /// </summary>
        [JsonProperty("loginSystem")]
        public string LoginSystem { get; set; } = string.Empty;

        /// <summary>
        /// 姓名
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 账号的OID
        /// </summary>
        [JsonProperty("oid")]
        public int Oid { get; set; }

        /// <summary>
        /// 平台类型
        /// </summary>
        [JsonProperty("platformType")]
        public int PlatformType { get; set; }

        /// <summary>
        /// 账号状态信息
        /// </summary>
        [JsonProperty("statusInfo")]
        public StatusInfo StatusInfo { get; set; } = new StatusInfo();

        /// <summary>
        /// 令牌信息
        /// </summary>
        [JsonProperty("token")]
        public Token Token { get; set; } = new Token();

        /// <summary>
        /// 用户类型
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty("updateAt")]
        public DateTime? UpdateAt { get; set; }

        /// <summary>
        /// WID
        /// </summary>
        [JsonProperty("wid")]
        public int Wid { get; set; }

        /// <summary>
        /// 请求的token
        /// </summary>
        public string RequestToken=>Token.TokenValue;

        /// <summary>
        /// 手机号
        /// </summary>
        public string PhoneNumber => IdentifyInfo.MobilePhone;

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email => IdentifyInfo.Email;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName => IdentifyInfo.Name;

        /// <summary>
        /// 用户ID字符串
        /// </summary>
        public string UserId => Id.ToString();

        /// <summary>
        /// 账户权限列表（只有登录情况下才有值 没有登录情况下为空）
        /// </summary>
        [JsonProperty("modules")]
        public List<string> Modules { get; set; }

        /// <summary>
        /// 用户数据管理（只有登录情况下才有值 没有登录情况下为空）
        /// </summary>
        [JsonProperty("resourceData")]
        public Dictionary<string, List<string>> ResourceData { get; set; }

        /// <summary>
        /// 根据服务器节点信息转换为CloudUserInfo
        /// </summary>
        /// <param name="serverNode">服务器节点信息</param>
        /// <returns>云用户信息</returns>
        public CloudUserInfo ToCloudUserInfo(ServerNode serverNode)
        {
            // A HashSet drops resources granted by more than one module, so each permission
            // appears once in AuthList.
            var authList = new System.Collections.Generic.HashSet<string>();
            // Modules and ResourceData arrive only for a logged-in user. If either is null, the
            // permission list stays empty instead of throwing.
            if (Modules != null && ResourceData != null)
            {
                foreach (var module in Modules)
                {
                    // Modules with no entry in ResourceData are skipped. For example, modules [a,
                    // b] with ResourceData {a: [x, y], c: [z]} give permissions x and y only.
                    if (ResourceData.TryGetValue(module, out var resourceList))
                    {
                        // A module mapped to a null list contributes nothing instead of making
                        // UnionWith throw.
                        authList.UnionWith(resourceList ?? new List<string>());
                    }
                }
            }
            
            // With no server node, the record falls back to the cn node and its host and platform
            // URL. Each ?? only covers a missing node: a node whose Key, Node or PlatformHost is
            // null passes that null through. The ?? on Mobile, Email and UserId only covers null
            // property values, and PhoneNumber and Email throw if the JSON set identifyInfo to
            // null.
            var userInfo = new CloudUserInfo
            {
                NodeName = serverNode?.Key ?? "cn",
                NodeHost = serverNode?.Node ?? "cn.calrano.com",
                NodePlatformUrl = serverNode?.PlatformHost ?? "https://cn.calrano.com",
                Username = UserName,
                Name = Name,
                Mobile = this?.PhoneNumber??"",
                Email = this?.Email??"",
                UserId = this?.UserId??"",
                UserType = Type,
                Oid = Oid,
                Wid = Wid
            };
            
            // 更新用户的令牌
            userInfo.UserToken ??= new UserTokenModel();
            // A response without a token object leaves Token as the empty default, giving an empty
            // access token. If the JSON sets token to null, RequestToken throws before ?? is
            // reached.
            userInfo.UserToken.AccessToken = RequestToken ?? "";
            
            // 将权限集合转换为列表
            userInfo.AuthList = authList.ToList();
            
            // AuthList comes from HashSet enumeration, whose order is not guaranteed, so
            // permission order carries no meaning.
            return userInfo;
        }
    }
}
