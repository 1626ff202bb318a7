/*
 * Loads a Base64-encoded JSON file that maps product or model names to firmware version and
 * supported-function data, caches it, and resolves one entry per device. Lookups go from an exact
 * product name to a model name to a required "Def" entry. TU4 and TV4 products are all redirected
 * to the "TU40" model key.
 */
using Config;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using System.Collections.Generic;
using brireria.Core.Device.Model.Auth;

namespace Brireria.Core.Device.Util
{
    /// <summary>
    /// 产品规格数据帮助类
    /// </summary>
    public static class ProductVersionAndSupportDataHelper
    {
        /// <summary>
        /// 产品规格文件名
        /// </summary>
        private static readonly string ProductModelsPath = CommonFolderHelper.GetStartupPath("ProductVersionAndSupport.json", "Config");

        /// <summary>
        /// 读取产品设备版本信息和功能支持
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, ProductInfoData> GetProductInfoData()
        {
            // An empty dictionary counts as not loaded and triggers a re-read, the same as null.
            if (_productInfoDataDic == null || _productInfoDataDic.Count == 0)
            {
                lock (dataLock)
                {
                    // A null result from the file read is stored as an empty dictionary.
                    _productInfoDataDic = FileManager.ObjectFromFileByBase64<Dictionary<string, ProductInfoData>>(ProductModelsPath) ?? new Dictionary<string, ProductInfoData>();
                }
            }
            return _productInfoDataDic;
        }

        /// <summary>
        /// 获取终端产品信息
        /// </summary>
        /// <param name="modeName">产品型号</param>
        /// <param name="productName">产品名称</param>
        /// <returns></returns>
        public static ProductInfoData GetProductInfoData(string modeName, string productName)
        {
            // productName must be non-null because StartsWith is called on it. A name such as
            // "TV4K" or "TU4KPro" replaces whatever model was passed with "TU40".
            if (productName.StartsWith("TU4", System.StringComparison.OrdinalIgnoreCase) || productName.StartsWith("TV4", System.StringComparison.OrdinalIgnoreCase))
            {
                modeName = "TU40";
            }
            var dataDic = GetProductInfoData() ?? new Dictionary<string, ProductInfoData>();
            ProductInfoData result = null;
            // The exact product name wins over the model; a key that maps to a null value also
            // falls through to the next step.
            if (dataDic.ContainsKey(productName))
            {
                result = dataDic[productName];
            }
            if (result == null && dataDic.ContainsKey(modeName))
            {
                result = dataDic[modeName];
            }
            if (result == null)
            {
                // Uses the indexer, so a file without a "Def" entry throws KeyNotFoundException
                // when neither name matches.
                result = dataDic["Def"];
            }
            return result;
        }

        /// <summary>
        /// 数据锁
        /// </summary>
        public static object dataLock = new object();

        /// <summary>
        /// 产品规格型号数据列表
        /// </summary>
        private static Dictionary<string, ProductInfoData> _productInfoDataDic = new Dictionary<string, ProductInfoData>();
    }

    /// <summary>
    /// 产品信息
    /// </summary>
    public class ProductInfoData
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "version")]
        public FirmwareVersionInfo Version { get; set; }

        /// <summary>
        /// 支持的功能
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "supportConfig")]
        public SupportedFunctionConfig SupportConfig { get; set; }
    }
}
