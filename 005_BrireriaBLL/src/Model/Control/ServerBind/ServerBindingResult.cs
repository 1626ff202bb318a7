/*
 * Holds a server binding reply, with its stage count, current stage, status code and cloud result
 * code. It also defines a Newtonsoft converter that reads and writes ServerBindingState as its
 * integer value.
 */
using Newtonsoft.Json;
using System;

namespace Brireria.Bll.Model.Control.ServerBind
{
    /// <summary>
    /// 绑定服务返回结果
    /// </summary>
    public class ServerBindingResult
    {
        /// <summary>
        /// 请求总的阶段（固定为3次请求）
        /// </summary>
        [JsonProperty("totalStatge")]
        public int TotalStatge { get; set; }

        /// <summary>
        /// 当前请求阶段
        /// 访问后台计算阶段以便符合进度条的初始数据
        /// </summary>
        [JsonProperty("stage", ItemConverterType = typeof(ServerBindingResultConverter))]
        public ServerBindingState CurrentStage { get; set; }

        /// <summary>
        /// 当前状态码  指示客户端执行的相应操作
        /// </summary>
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        /// <summary>
        /// 绑定结果码
        /// </summary>
        [JsonProperty("cloudCode")]
        public int CloudCode { get; set; }
    }

    /// <summary>
    /// Only integer tokens map to a state. ReadJson returns null for any other token, such as a
    /// string or a JSON null, and WriteJson writes null for anything that is not a
    /// ServerBindingState.
    /// </summary>
    internal class ServerBindingResultConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is ServerBindingState state)
            {
                writer.WriteValue((int)state);
            }
            else
            {
                writer.WriteNull();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                // The cast does not check that the number names a defined ServerBindingState
                // member, so an unknown stage value passes through as a bare number.
                return (ServerBindingState)Convert.ToInt32(reader.Value);
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ServerBindingState);
        }
    }
}
