using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel.USBProgram
{
    /// <summary>
    /// USB节目JSON模型类
    /// 用于存储USB节目下指定的节目信息和认证信息
    /// </summary>
    public class USBProgramJsonModel
    {
        /// <summary>
        /// 构造函数
        /// 初始化USB节目信息
        /// </summary>
        public USBProgramJsonModel()
        {
            // Both lists start empty so a fresh model serializes as empty arrays and callers can
            // add without null checks.
            ProgramInfos = [];
            AuthenticUserInfos = [];
        }

        /// <summary>
        /// 节目信息列表
        /// 包含USB节目的所有节目信息
        /// </summary>
        [JsonProperty("programInfos")]
        public List<ProgramInfo> ProgramInfos { get; set; }

        /// <summary>
        /// 认证用户信息列表
        /// USB节目认证列表，用于存储认证用户信息
        /// </summary>
        [JsonProperty("authenticUserInfos")]
        public List<AuthenticUserInfo> AuthenticUserInfos { get; set; }
    }
}
