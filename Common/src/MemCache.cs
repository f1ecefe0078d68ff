/*
 * Keeps entries in a private dictionary as CacheItem<T> wrappers with expiry times. Expiry is
 * lazy: Get returns default(T) once an entry is past its time, but the entry stays until Set,
 * Remove or Clear replaces or drops it. No locking is done.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// 内存缓存，注意: 内存如果小于1G不建议使用该类
    /// </summary>
    public class MemCache : ICache
    {
        private Dictionary<string, object> cache;
        public MemCache()
        {
            cache = new Dictionary<string, object>();
        }
        public string Name
        {
            get
            {
                return "Memery Cache";
            }
        }

        public IEnumerable<string> AllKeys
        {
            // Returns the live key view, which also holds expired entries.
            get { return cache.Keys; }
        }
        public T Get<T>(string key)
        {
            if (cache.ContainsKey(key))
            {
                // The as cast yields null when the entry was stored with another type, so
                // Set<int>("k", 1) then Get<long>("k") returns 0.
                CacheItem<T> item = (cache[key] as CacheItem<T>);
                // Uses a strict less-than, so an entry exactly at its expiry time is still
                // returned.
                if (item == null || item.Expired < DateTime.Now)
                    return default(T);
                else
                    return item.Value;
            }
            else
                return default(T);
        }

        public void Set<T>(string key, T value, double timeout)
        {
            // Overwriting a key also resets its expiry; unlike FileCache, null values are stored
            // as they are.
            if (cache.ContainsKey(key))
                cache[key] = new CacheItem<T>()
                {
                    Value = value,
                    Expired = DateTime.Now.AddMinutes(timeout)
                };
            else
            {
                cache.Add(key, new CacheItem<T>
                    {
                        Value = value,
                        Expired = DateTime.Now.AddMinutes(timeout)
                    });
            }
        }

        public void Remove(string key)
        {
            if (cache.ContainsKey(key))
                cache.Remove(key);
        }

        public void Clear()
        {
            cache.Clear();
        }
    }
}
