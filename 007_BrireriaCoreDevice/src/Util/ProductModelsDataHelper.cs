/*
 * Reads the product specification list from ProductModels.json once, caches it, and filters it by
 * language to the models that should be displayed. GetProductModelDataList narrows the cached list
 * from GetProductModelsDataList to a fixed set of short model names, so models absent from the
 * file simply do not appear. ProductModelData is the JSON row shape, with "-" or "0" defaults for
 * fields the file omits.
 */
using Config;
using Brireria.Base.Utils.Helper;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brireria.Core.Device.Util
{
    /// <summary>
    /// 产品规格数据帮助类
    /// </summary>
    public static class ProductModelsDataHelper
    {
        /// <summary>
        /// 产品规格文件名
        /// </summary>
        private static readonly string ProductModelsPath = CommonFolderHelper.GetStartupPath("ProductModels.json", "Config");

        // 私有锁对象
        private static readonly object _dataLock = new object();

        /// <summary>
        /// 产品规格型号数据列表
        /// </summary>
        private static List<ProductModelData> _productModelSpecificationDataList = new List<ProductModelData>();

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <returns>产品规格数据对象</returns>
        public static List<ProductModelData> GetProductModelDataList(LanguageType language)
        {
            // Both simplified (ZH) and traditional (TW) Chinese use the Chinese model list; every
            // other language uses the alternate one.
            return GetProductModelDataList(language == LanguageType.ZH || language == LanguageType.TW);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <returns>产品规格数据对象</returns>
        public static List<ProductModelData> GetProductModelDataList(bool isZh = true)
        {
            // The empty list is replaced in either branch before it is used.
            List<string> displayProductModelList = new List<string>();
            //声明用于控制是否显示的型号集合
            if (isZh)//如果是中文
            {
                // Chinese display set, matched exactly against SmallModelName.
                displayProductModelList = ["JT50Plus", "JT200", "TB10", "TB20", "TB30", "TB40", "TB50", "TB60", "TN65", "LCB4K", "TCC160", "TU15", "TU15Pro", "TU20", "TU20Pro", "TU40Pro", "TU4K", "TU4KPro"];
            }
            else//其他语言不显示“JT50Plus”,“JT200”
            {
                // Non-Chinese display set. It omits the JT models and lists several Plus/Pro
                // variants instead of the base TB and TU names, so for example a "TB10" row is
                // hidden here while "TB10Plus" is shown.
                displayProductModelList = ["TB10Plus", "TB20Plus", "TB30", "TB50", "TB60", "TN65", "LCB4K", "TCC160", "TU15Pro", "TU20Pro", "TU4KPro"];
            }
            //返回过滤后的制定规则的型号数据集合
            return GetProductModelsDataList().Where(x => displayProductModelList.Contains(x.SmallModelName)).ToList();
        }

        /// <summary>
        /// 获取产品规格数据列表
        /// </summary>
        /// <returns>产品规格数据列表</returns>
        public static List<ProductModelData> GetProductModelsDataList()
        {
            // An empty list counts as not loaded, so a missing or empty file causes a new read
            // attempt on each call.
            if (_productModelSpecificationDataList == null || _productModelSpecificationDataList.Count == 0)
            {
                string str = "";
                // Without the file, the empty string is what gets deserialized.
                if (File.Exists(ProductModelsPath))
                {
                    // The file is read outside the lock; only the assignment of the parsed list is
                    // guarded.
                    using (FileStream fileStream = new FileStream(ProductModelsPath, FileMode.Open, FileAccess.Read))
                    {
                        StreamReader streamReader = new StreamReader(fileStream);
                        str = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                }

                lock (_dataLock)
                {
                    // A null deserialization result is stored as an empty list so callers never
                    // receive null.
                    _productModelSpecificationDataList = iJsonConvert.DeserializeObject<List<ProductModelData>>(str) ?? new List<ProductModelData>();
                }
            }
            return _productModelSpecificationDataList ?? new List<ProductModelData>();
        }
    }

    /// <summary>
    /// 产品规格数据对象属性
    /// </summary>
    public class ProductModelData
    {
        /// <summary>
        /// 型号简称
        /// </summary>
        public string SmallModelName { get; set; } = "-";

        /// <summary>
        /// 终端型号
        /// </summary>
        public string TerminalName { get; set; } = "-";

        /// <summary>
        /// 型号名称
        /// </summary>
        public string ModelName { get; set; } = "-";

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; } = "-";

        /// <summary>
        /// 半径
        /// </summary>
        public string Radius { get; set; } = "-";

        /// <summary>
        /// 灰度等级
        /// </summary>
        public string GrayLevel { get; set; } = "-";

        /// <summary>
        /// 产品最大宽度（px）
        /// </summary>
        public string MaxWidth { get; set; } = "0";

        /// <summary>
        /// 产品最大宽度（px） V2
        /// </summary>
        public string MaxWidthV2 { get; set; } = "0";

        /// <summary>
        /// 产品最大高度（px）
        /// </summary>
        public string MaxHeight { get; set; } = "0";

        /// <summary>
        /// 通信方式传输能力
        /// </summary>
        public string Communication { get; set; } = "-";

        /// <summary>
        /// 通信方式传输能力
        /// </summary>
        public string Capacity { get; set; } = "-";

        /// <summary>
        /// 返回描述
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns ModelName, which stays "-" when the JSON did not supply it.
            return this.ModelName.ToString();
        }
    }
}
