/*
 * A generic JSON response wrapper that maps "statusCode" and "data", with Success, Error and
 * Create factories that all go through the constructor. Success always uses status code 10000;
 * Error always leaves the data at its default value. The other classes are small payload shapes:
 * one wraps a "calrano" object with four string keys, and one keeps its "data" node untyped.
 */
using Newtonsoft.Json;

namespace brireria.Core.Program.Protocol
{
    public class NodeResultData<T>
    {
        /// <summary>
        /// The only code that IsSuccess accepts; Success passes it to Create, and any other code
        /// counts as a failure.
        /// </summary>
        private const int SUCCESS_CODE = 10000;

        /// <summary>响应结果构造函数</summary>
        /// <param name="code">响应状态码</param>
        /// <param name="data">响应结果数据</param>
        /// <param name="originalMessage">响应状态消息和响应结果数据的原始报文信息</param>
        /// <param name="originalData">原始数据</param>
        /// <param name="sn">请求主体</param>
        public NodeResultData(int code, T? data = default, string? originalMessage = null, string? originalData = null, string? sn = null)
        {
            // The constructor keeps only the code and the data on the instance.
            StatusCode = code;
            Data = data;
        }

        /// <summary>反序列化成功响应结果</summary>
        /// <param name="data">响应结果数据</param>
        /// <param name="originalMessage">响应状态消息和响应结果数据的原始报文信息</param>
        /// <param name="originalData">原始数据</param>
        /// <param name="sn">请求主体</param>
        /// <returns></returns>
        public static NodeResultData<T> Success(T? data = default, string? originalMessage = null, string? originalData = null, string? sn = null) => Create(SUCCESS_CODE, data, originalMessage, originalData, sn);

        /// <summary>反序列化失败响应结果</summary>
        /// <param name="code">响应状态码</param>
        /// <param name="originalMessage">响应状态消息和响应结果数据的原始报文信息</param>
        /// <param name="originalData">原始数据</param>
        /// <param name="sn">请求主体</param>
        /// <returns></returns>
        public static NodeResultData<T> Error(int code, string? originalMessage = null, string? originalData = null, string? sn = null) => Create(code, default, originalMessage, originalData, sn);

        /// <summary>反序列化响应结果</summary>
        /// <param name="code">响应状态码</param>
        /// <param name="data">响应结果数据</param>
        /// <param name="originalMessage">响应状态消息和响应结果数据的原始报文信息</param>
        /// <param name="originalData">原始数据</param>
        /// <param name="sn">请求主体</param>
        /// <returns></returns>
        public static NodeResultData<T> Create(int code, T? data = default, string? originalMessage = null, string? originalData = null, string? sn = null)
            => new(code, data, originalMessage, originalData, sn);

        /// <summary>
        /// The property names are fixed to camelCase keys by JsonProperty, so renaming these
        /// properties does not change the JSON.
        /// </summary>
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("data")]
        public T? Data { get; set; }

        /// <summary>
        /// True only when StatusCode is exactly SUCCESS_CODE, 10000, the code the node server sends.
        /// </summary>
        public bool IsSuccess => StatusCode == SUCCESS_CODE;
    }

    public class Data
    {
        /// <summary>
        /// Left null when the JSON has no "calrano" key, because Newtonsoft only sets properties
        /// whose keys are present.
        /// </summary>
        [JsonProperty("calrano")]
        public Calrano? Calrano { get; set; }
    }

    public class Calrano
    {
        /// <summary>
        /// The empty-string defaults keep every property non-null when a key is missing from the
        /// JSON; keys that are present overwrite them during deserialization.
        /// </summary>
        public Calrano()
        {
            Manager = "";
            Key = "";
            Domain = "";
            Oss = "";
        }

        [JsonProperty("manager")]
        public required string Manager { get; set; }

        [JsonProperty("key")]
        public required string Key { get; set; }

        [JsonProperty("domain")]
        public required string Domain { get; set; }

        [JsonProperty("oss")]
        public required string Oss { get; set; }
    }

    public class OverSpecDB
    {
        /// <summary>
        /// Typed as object, so Newtonsoft stores a JSON object or array here as a JToken and a
        /// scalar as a primitive value.
        /// </summary>
        [JsonProperty("data")]
        public object Data { get; set; }
    }

}
