// Stand-in for the PingBoss cloud client library (not served here): plain HTTP GET of a JSON
// object and of a file, the two calls Brireria.Bll.PingBoss.PingBossServer makes.
using Newtonsoft.Json;

namespace PingBoss
{
    public class CouldHttpHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// GETs <paramref name="url"/> (with <paramref name="query"/> appended when not empty) and
        /// reads the body as JSON; null when the request fails or the body is not a T.
        /// </summary>
        public T? GetObjectResponse<T>(string url, string query) where T : class
        {
            try
            {
                string requestUrl = string.IsNullOrEmpty(query) ? url : url + (url.Contains('?') ? "&" : "?") + query;
                using var response = Client.GetAsync(requestUrl).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or UriFormatException or InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads <paramref name="url"/> to <paramref name="desFilePath"/>; false on any failure.
        /// </summary>
        public bool DownLoadResponse(string desFilePath, string url)
        {
            try
            {
                using var response = Client.GetAsync(url).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                string? directory = Path.GetDirectoryName(desFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                using var file = File.Create(desFilePath);
                response.Content.ReadAsStream().CopyTo(file);
                return true;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException or UnauthorizedAccessException or UriFormatException or InvalidOperationException)
            {
                return false;
            }
        }
    }
}
