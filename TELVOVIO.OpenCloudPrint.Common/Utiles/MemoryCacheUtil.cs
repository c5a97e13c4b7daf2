using System.Runtime.Caching;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Typed values in the process-wide cache, such as each printer's options under
    /// "&lt;printer&gt;-&lt;option&gt;".
    /// </summary>
    public class MemoryCacheUtil<T>
    {
        private static readonly MemoryCache cache = MemoryCache.Default;

        /// <summary>
        /// The cached value, or the type's default (0 for numbers) when the key is not cached.
        /// </summary>
        public static T Get(string key)
        {
            return cache.Get(key) is T value ? value : default(T);
        }

        /// <summary>
        /// Adds or replaces a value that stays until it is replaced.
        /// </summary>
        public static void Set(string key, T value)
        {
            cache.Set(key, value, ObjectCache.InfiniteAbsoluteExpiration);
        }
    }
}
