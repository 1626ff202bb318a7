/*
 * Caches a boolean validation result per address string for a fixed time to live, 60 seconds
 * unless the constructor gets another span. Expired entries are not swept; TryGet removes one when
 * it finds it stale.
 */
using System;
using System.Collections.Concurrent;

namespace brireria.Core.Device.Discovery
{
    /// <summary>
    /// 验证结果缓存（用于IP验证结果的缓存管理）
    /// </summary>
    public class ValidationResultCache
    {
        private readonly ConcurrentDictionary<string, CacheEntry> _cache;
        private readonly TimeSpan _ttl;

        private readonly record struct CacheEntry(bool IsValid, DateTime ExpireAt);

        /// <summary>
        /// 创建验证结果缓存
        /// </summary>
        public ValidationResultCache(TimeSpan? ttl = null)
        {
            _cache = new ConcurrentDictionary<string, CacheEntry>();
            _ttl = ttl ?? TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// 尝试获取缓存结果
        /// </summary>
        public bool TryGet(string ipAddress, out bool isValid)
        {
            isValid = false;

            if (!_cache.TryGetValue(ipAddress, out var entry))
            {
                return false;
            }

            // Expiry is inclusive: with the default TTL, an entry set at time t is returned until
            // just before t+60s and dropped at t+60s.
            if (DateTime.UtcNow >= entry.ExpireAt)
            {
                _cache.TryRemove(ipAddress, out _);
                return false;
            }

            isValid = entry.IsValid;
            return true;
        }

        /// <summary>
        /// 设置缓存结果
        /// </summary>
        public void Set(string ipAddress, bool isValid)
        {
            // Setting an address again replaces its result and restarts its expiry from now.
            _cache[ipAddress] = new CacheEntry
            {
                IsValid = isValid,
                ExpireAt = DateTime.UtcNow.Add(_ttl)
            };
        }

        /// <summary>
        /// 移除验证结果
        /// </summary>
        public bool Remove(string ipAddress)
        {
            // Returns false when the address had no entry.
            return _cache.TryRemove(ipAddress, out _);
        }

        /// <summary>
        /// 清空所有缓存
        /// </summary>
        public void Clear()
        {
            _cache.Clear();
        }
    }
}
