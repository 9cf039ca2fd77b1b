using System;
using System.Linq;
using System.Runtime.Caching;

namespace ZALLENIX.MelnoFen.Caching
{
    /// <summary>
    /// Process-wide wrapper around MemoryCache.Default. Every entry gets an absolute expiry, 60
    /// seconds unless the caller gives one.
    /// </summary>
    public static class CommonCache
    {
        private static MemoryCache m_Cache;
        private static DateTimeOffset m_dtOffSet;

        static CommonCache()
        {
            m_Cache = MemoryCache.Default;
            m_dtOffSet = new DateTimeOffset(System.DateTime.Now.AddSeconds(60));
        }

        /// <summary>
        /// Determines whether the cache contains an item with the specified prefix
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static bool HasAnyCacheItemsWithPrefix(string prefix)
        {
            // This scans every entry in the cache, so the cost grows with the cache size.
            return m_Cache.Any(c => c.Key.StartsWith(prefix));
        }

        /// <summary>
        /// Determines whether the cache contains a specified key, suitable to query the presence of an entry
        /// after calling GetItem.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool HasCacheItem(string key) => m_Cache.Contains(key);

        /// <summary>
        /// This enumerates the cache to count it.
        /// </summary>
        public static int Count => m_Cache.Count();

        /// <summary>
        /// Retrieves an instance of T from cache for the specified key or uses the specified function factory to set it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="valueFactory"></param>
        /// <returns></returns>
        public static T GetItem<T>(string key, Func<T> valueFactory)
        {
            //cache value becomes invalid in 1 minute
            return AddOrGetExisting(key, valueFactory);
        }

        /// <summary>
        /// Retrieves an instance of T from cache for the specified key or uses the specified function factory to set it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="valueFactory"></param>
        /// <param name="dtOffSet"></param>
        /// <returns></returns>
        public static T GetItem<T>(string key, Func<T> valueFactory, DateTimeOffset dtOffSet)
        {
            //cache value becomes invalid at specified time
            return AddOrGetExisting(key, valueFactory, dtOffSet);
        }

        /// <summary>
        /// Caches the specified value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="cacheDuration">(Optional) The cache duration, defaults to 1 minute</param>
        public static void CacheInsert(string key, object value, TimeSpan cacheDuration = default(TimeSpan))
        {
            // Takes a lock on the shared default cache instance because m_dtOffSet is written
            // here.
            lock (MemoryCache.Default)
            {
                // A zero duration cannot be told apart from a missing argument, so it also means
                // 60 seconds.
                if (cacheDuration == default(TimeSpan))
                {
                    cacheDuration = TimeSpan.FromSeconds(60);
                }
                m_dtOffSet = DateTimeOffset.Now.AddSeconds(cacheDuration.TotalSeconds);
                m_Cache.Set(key, value, m_dtOffSet);
            }
        }

        /// <summary>
        /// Gets a value by providing the cache key
        /// </summary>
        /// <param name="key"></param>
        /// <returns>Must be cast to the according type after retrieval</returns>
        public static object CacheValue(string key) => m_Cache[key];

        #region private methods

        /// <summary>
        /// Uses default cache duration (60 seconds)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="valueFactory"></param>
        /// <returns></returns>
        private static T AddOrGetExisting<T>(string key, Func<T> valueFactory)
        {
            // The value is wrapped in Lazy so that the factory runs only for the entry the cache
            // actually keeps. AddOrGetExisting returns null when the new Lazy was added.
            var newValue = new Lazy<T>(valueFactory);
            var dtOffSet = new DateTimeOffset(System.DateTime.Now.AddSeconds(60));
            var value = m_Cache.AddOrGetExisting(key, newValue, dtOffSet) as Lazy<T>;
            try
            {
                // Lazy keeps the exception it threw. Removing the entry lets the next call run the
                // factory again instead of throwing the same exception every time.
                return (value ?? newValue).Value;
            }
            catch
            {
                // Handle cached lazy exception by evicting from cache.
                m_Cache.Remove(key);
                throw;
            }
        }

        /// <summary>
        /// Uses specified cache duration
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="valueFactory"></param>
        /// <param name="dtOffSet"></param>
        /// <returns></returns>
        private static T AddOrGetExisting<T>(string key, Func<T> valueFactory, DateTimeOffset dtOffSet)
        {
            // Same as the overload above, but with the caller's absolute expiry.
            var newValue = new Lazy<T>(valueFactory);
            var value = m_Cache.AddOrGetExisting(key, newValue, dtOffSet) as Lazy<T>;
            try
            {
                return (value ?? newValue).Value;
            }
            catch
            {
                // Handle cached lazy exception by evicting from cache.
                m_Cache.Remove(key);
                throw;
            }
        }

        #endregion private methods
    }
}
