/*
 * Defines the three asynchronous OTA operations that every repository variant implements, plus a
 * shared builder for the query parameters they send.
 */
using System;
using System.Collections.Generic;
using static System.Environment;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Core.Device.Control.Upgrade.Online
{
    public interface IOtaUpgradeRespository
    {
        /// <summary>
        /// 向机器检测当前版本是否有升级
        /// </summary>
        void DetectVersion(Action<ResultData<VersionResult>> onResult);

        /// <summary>
        /// 发送升级
        /// </summary>
        void SendOtaUpgrade(string pageUrl, Action<ResultData<SendOtaUpgradeResult>> onResult);

        /// <summary>
        /// 获取升级状态
        /// </summary>
        void GetUpgradeState(Action<ResultData<OtaUpgradeState>> action);

        /// <summary>
        /// Returns a new dictionary on each call, holding a fixed trigger source, the current OTA
        /// language and the machine name as userId. It is protected static, so implementers call it
        /// through the interface name.
        /// </summary>
        protected static Dictionary<string, string> GetDefaultParameter()
        {
            var dic = new Dictionary<string, string>();
            dic.Add("triggerSource", "19");
            //获取当前语言
            dic.Add("language", LanguageHelper.GetOtaUpgradeLanguage());
            dic.Add("userId", MachineName);

            return dic;
        }
    }
}
