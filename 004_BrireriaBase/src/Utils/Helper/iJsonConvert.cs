/*
 * Extension helpers around Newtonsoft.Json that share one lazily created settings object, which
 * omits null properties and replaces, rather than merges into, existing objects and collections
 * when deserializing. They serialize, deserialize, deep-copy by round-tripping, test whether text
 * looks like JSON, minify JSON, and overwrite the value of an existing top-level key.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper
{
    public static class iJsonConvert
    {
        /// <summary>
        /// Created on first use by InitSettings and reused by every later call.
        /// </summary>
        private static Newtonsoft.Json.JsonSerializerSettings jsetting;
        /// <summary>
        /// Only the Indented value produces indented output; any other integer serializes on one
        /// line. A null object returns an empty string rather than "null".
        /// </summary>
        public static string SerializeObject(this object obj, int formatting = (int)Formatting.Indented)
        {
            if (obj == null) return string.Empty;
            InitSettings();
            if (formatting == (int)Formatting.Indented)
            {
                return JsonConvert.SerializeObject(obj, Formatting.Indented, jsetting);
            }
            return JsonConvert.SerializeObject(obj, Formatting.None, jsetting);
        }
        public static string SerializeObject(this object obj, Formatting formatting) => SerializeObject(obj, (int)formatting);
        /// <summary>
        /// Unlike the generic overload, this one neither checks for empty input nor catches parse
        /// errors, so exceptions reach the caller.
        /// </summary>
        public static object DeserializeObject(string json, Type type)
        {
            InitSettings();
            return JsonConvert.DeserializeObject(json, type, jsetting);
        }

        public static T DeserializeObject<T>(this string json)
        {
            try
            {
                // A string target returns the input as is, without parsing it as a JSON string
                // literal.
                if (string.IsNullOrEmpty(json))
                    return default(T);
                else if (typeof(T) == typeof(string))
                    return (T)(object)json;

                InitSettings();
                return JsonConvert.DeserializeObject<T>(json, jsetting);
            }
            catch (Exception e)
            {
                // Invalid JSON is logged and yields default(T), so callers cannot tell it apart
                // from empty input.
                NLogHelper.LogError($"iJsonConvert DeserializeObject Exception", e);
                return default(T);
            }
        }

        /// <summary>
        /// 拷贝对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="originalT"></param>
        /// <returns></returns>
        public static T CopyObject<T>(this T originalT)
        {
            try
            {
                // The copy contains only members the serializer writes, and null members are
                // dropped. A null original becomes an empty string and so comes back as
                // default(T).
                return DeserializeObject<T>(SerializeObject(originalT));
            }
            catch (Exception e)
            {
                NLogHelper.LogError($"CopyObject Exception", e);
                return default(T);
            }
        }

        /// <summary>
        /// NullValueHandling is assigned on every call, outside the null check.
        /// </summary>
        private static void InitSettings()
        {
            if (jsetting == null)
            {
                jsetting = new Newtonsoft.Json.JsonSerializerSettings();
                //解决没有无参构造函数Sql赋值报错问题
                jsetting.ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace;
            }
            //null不序列化
            jsetting.NullValueHandling = NullValueHandling.Ignore;
        }

        /// <summary>
        /// 判断是否是JSON格式
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static bool IsJson(string json)
        {
            if (string.IsNullOrEmpty(json)) return false;
            json = json.Trim();
            // Only the outer brackets after trimming are checked, and Singleline lets "." match
            // newlines. So "{abc}" passes even though it is not valid JSON.
            string reg = @"^(\[.*\]$|\{.*\}$)";
            return RegexHelper.IsTryMatch(json, reg, System.Text.RegularExpressions.RegexOptions.Singleline);
        }
        /// <summary>
        /// 已JsonConvert.DeserializeObject，JsonConvert.SerializeObject 压缩到一行 推荐方式
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string MinifyJsonWithConvert(string json, bool escapedQuotes = false)
        {
            // 使用 JsonConvert 解析 JSON 字符串为 JObject 对象
            var jObject = JsonConvert.DeserializeObject(json);

            // 使用 Formatting.None 参数将 JObject 对象转换为压缩后的 JSON 字符串
            var jsonResult = JsonConvert.SerializeObject(jObject, Formatting.None);

            // 如果需要转义双引号，则将 JSON 字符串中的双引号替换为两个连续的反斜杠和一个双引号
            if (escapedQuotes)
            {
                // First each existing \" becomes \\", then every " becomes \". Example:
                // {"a":"x\"y"} becomes {\"a\":\"x\\\"y\"}.
                jsonResult = jsonResult.Replace(@"\""", @"\\""").Replace(@"""", @"\""");
            }

            return jsonResult;
        }
        /// <summary>
        /// Linq to Json 解析 JSON 字符串为 JToken 对象→压缩到一行
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string MinifyJsonWithConvertV2(string json)
        {
            // 使用 Linq to Json 解析 JSON 字符串为 JToken 对象
            JToken jObject = JToken.Parse(json);

            // 使用 ToString() 方法和 Formatting.None 参数将 JToken 对象压缩成一行 JSON 字符串
            return jObject.ToString(Formatting.None);
        }

        /// <summary>
        /// 设置JSON的值
        /// </summary>
        /// <param name="jsonStr">JSON字符串</param>
        /// <param name="jsonKey">需要赋值的键</param>
        /// <param name="jsonVluae">键的值</param>
        /// <returns></returns>
        public static string SetJsonValue(string jsonStr, string jsonKey, string jsonVluae)
        {
            // Throws if the text is not a JSON object.
            var jsonObj = JObject.Parse(jsonStr);
            // A missing key is not added, and the JSON comes back unchanged apart from formatting.
            // A matched key gets the value as a JSON string.
            if (jsonObj.ContainsKey(jsonKey))
            {
                jsonObj[jsonKey] = jsonVluae;
            }
            // ToString() with no arguments returns indented output, not minified output.
            return jsonObj.ToString();
        }
    }
}
