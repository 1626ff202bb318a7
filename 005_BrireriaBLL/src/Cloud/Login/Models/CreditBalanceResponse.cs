/*
 * Models the JSON bodies returned by the cloud credit and watermark endpoints. Every response type
 * except the history item derives from ErrorResponse, so one deserialized object carries either
 * the payload fields or the server's error block. The file also adds a dictionary helper that
 * returns a typed value or a fallback.
 */
using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    public class CreditBalanceResponse: ErrorResponse
    {
        [JsonProperty("balance")]
        public int Balance { get; set; }
    }
    
    public class WatermarkResponse: ErrorResponse
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        [JsonProperty("watermarkPosition")]
        public int WatermarkPosition { get; set; }

        public bool IsWatermarkEnabled => Enable;
    }
    
    public class CreditDetailItem
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("uid")]
        public int Uid { get; set; }

        [JsonProperty("oid")]
        public int Oid { get; set; }

        [JsonProperty("changeType")]
        public int ChangeType { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("balanceAfter")]
        public int BalanceAfter { get; set; }

        [JsonProperty("aigcId")]
        public int AigcId { get; set; }

        [JsonProperty("operation")]
        public string Operation { get; set; } = string.Empty;

        [JsonProperty("createAt")]
        public long CreateAt { get; set; }
    }

    public class CreditDetailResponse: ErrorResponse
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("items")]
        public List<CreditDetailItem>? Items { get; set; } = new();
    }

    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the fallback when the dictionary is null, the key is missing, or the stored
        /// object is not a TValue; for example, a boxed long 5 read with an int default of 0 yields
        /// 0, because `is int` fails on a boxed long.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(
            this Dictionary<TKey, object> dictionary,
            TKey key, 
            TValue defaultValue)
        {
            if (dictionary != null && 
                dictionary.TryGetValue(key, out var value) && 
                value is TValue typedValue)
            {
                return typedValue;
            }
            return defaultValue;
        }
    }
}
