/*
 * Tracks an access token with its expiry in local time and answers whether the token is usable and
 * whether a refresh is allowed.
 */
using System;
using Newtonsoft.Json;

namespace Config.Models
{
    public class UserTokenModel
    {
        [JsonProperty("accessToken")] public string AccessToken { get; set; } = string.Empty;
        [JsonProperty("expiresIn")] public int ExpiresIn { get; set; } = 86400;
        /// <summary>
        /// Defaults to 24 hours after construction, matching the 86400-second ExpiresIn default.
        /// </summary>
        [JsonProperty("expiresDateTime")] public DateTime ExpiresDateTime { get; set; } = DateTime.Now.AddHours(24);
        [JsonProperty("tokenType")] public string TokenType { get; set; } = string.Empty;
        [JsonProperty("scope")] public string Scope { get; set; } = string.Empty;
        [JsonProperty("lastRefreshDate")] public DateTime LastRefreshDate { get; set; } = DateTime.MinValue;

        public bool IsTokenValid
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(AccessToken))
                {
                    return ExpiresDateTime.CompareTo(DateTime.Now) > 0;
                }
                return false;
            }
        }

        public void UpdateExpiresDate(int expiresInSeconds)
        {
            ExpiresIn = expiresInSeconds;
            // Expiry counts from the moment of this call.
            ExpiresDateTime = DateTime.Now.AddSeconds(expiresInSeconds);
        }

        public bool CanRefreshToken
        {
            get
            {
                // Requires both a different calendar day and over an hour elapsed. A refresh at
                // 23:30 yesterday blocks until 00:31, and the MinValue default passes at once.
                if(LastRefreshDate.Date!= DateTime.Today)
                {
                    return (DateTime.Now - LastRefreshDate).TotalHours > 1d;
                }
                return false; 
            }
        }
    }
}
