/*
 * Pairs a cached value with the time at which it expires.
 */
namespace Common
{
    using System;

    [Serializable]
    public class CacheItem<T>
    {
        public T Value;
        public DateTime Expired;
    }
}
