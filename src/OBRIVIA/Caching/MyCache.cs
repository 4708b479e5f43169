using Microsoft.Extensions.Caching.Memory;

namespace OBRIVIA.Caching
{
    /// <summary>
    /// The application's cache of values by key.
    /// </summary>
    public static class MyCache
    {
        private static readonly MemoryCache cache = new(new MemoryCacheOptions());

        public static object GetItem(string key) => cache.Get(key);

        public static void AddItem(string key, object value) => cache.Set(key, value, TimeSpan.FromMinutes(20));

        public static void RemoveItem(string key) => cache.Remove(key);
    }
}
