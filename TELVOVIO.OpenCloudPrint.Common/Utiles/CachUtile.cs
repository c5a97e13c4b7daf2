using System;
using System.Runtime.Caching;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// The process-wide cache of settings (the dict table), templates and tokens.
    /// </summary>
    public class CachUtile
    {
        private static readonly MemoryCache cache = MemoryCache.Default;

        /// <summary>
        /// Adds or replaces a value that stays until it is replaced or deleted.
        /// </summary>
        public static void Add(string key, string value)
        {
            if (key == null) return;
            if (value == null) { Delete(key); return; }
            cache.Set(key, value, ObjectCache.InfiniteAbsoluteExpiration);
        }

        /// <summary>
        /// Adds or replaces a value that expires after the given seconds.
        /// </summary>
        public static void Add(string key, string value, int seconds)
        {
            if (key == null) return;
            if (value == null) { Delete(key); return; }
            cache.Set(key, value, DateTimeOffset.Now.AddSeconds(seconds));
        }

        /// <summary>
        /// The value, or null when the key is not cached.
        /// </summary>
        public static string GetValue(string key)
        {
            return key == null ? null : cache.Get(key) as string;
        }

        /// <summary>
        /// A dictionary value such as the comma-separated printer list; empty when not cached.
        /// </summary>
        public static string GetDic(string key)
        {
            return GetValue(key) ?? string.Empty;
        }

        public static void Delete(string key)
        {
            if (key != null) cache.Remove(key);
        }
    }
}
