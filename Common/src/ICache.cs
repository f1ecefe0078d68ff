/*
 * Contract for a named key-value cache with per-entry timeouts, key listing, removal and clearing.
 */
namespace Common
{
    using System.Collections.Generic;

    public interface ICache
    {
        string Name { get; }
        IEnumerable<string> AllKeys { get; }
        T Get<T>(string key);
        void Set<T>(string key, T value, double timeout);
        void Remove(string key);
        void Clear();
    }
}
