/*
 * Keeps a service collection with the HttpClient factory already registered, so callers can add
 * named clients before they first read HttpClientFactory. That first read builds a provider and
 * caches the factory for all later reads.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;

namespace Brireria.Base.Network.Http
{
    /// <summary>
    /// 命名HttpClient的注册与创建：先在ServiceCollection上AddHttpClient，再由HttpClientFactory创建
    /// </summary>
    public class HttpClientServices
    {
        private IHttpClientFactory _httpClientFactory;

        public HttpClientServices()
        {
            ServiceCollection = new ServiceCollection();
            // Registers IHttpClientFactory, so HttpClientFactory resolves even when nothing else
            // is added.
            ServiceCollection.AddHttpClient();
        }

        public IServiceCollection ServiceCollection { get; }

        /// <summary>
        /// 首次取用时按已有注册建立，之后的注册不再生效
        /// </summary>
        public IHttpClientFactory HttpClientFactory =>
            _httpClientFactory ??= ServiceCollection.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
    }
}
