/*
 * Hands out shared cache instances taken from MonoState: one MemCache and a registry of FileCache
 * objects keyed by a name the caller chooses. Clear empties all of them and then forces a garbage
 * collection.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public class CacheManager
    {
        public static Dictionary<string, FileCache> FileCaches
        {
            get
            {
                return MonoState.Get<Dictionary<string, FileCache>>();
            }
        }
        public static FileCache FileCache(string key, string baseDir)
        {
            // baseDir is used only the first time a key is seen; a later call with the same key
            // returns the existing cache even if it passes a different directory.
            if (FileCaches.ContainsKey(key))
                return FileCaches[key];

            FileCache cache = MonoState.Get<FileCache>(key, baseDir);
            FileCaches.Add(key, cache);
            return cache;
        }

        public static MemCache MemCache()
        {
            return MonoState.Get<MemCache>();
        }

        public static void Clear()
        {
            MemCache().Clear();
            foreach (var cache in FileCaches.Values)
            {
                cache.Clear();
            }
            GC.Collect();
        }
    }
}
