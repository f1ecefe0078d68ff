/*
 * Stores cache entries as one file per key under a base directory, each file holding a
 * binary-serialized CacheItem with the value and its expiry time. Keys are passed through
 * IO.FileNameFilter and get ".cache" appended, so AllKeys returns keys in their filtered form, not
 * as first given. Get treats a missing file, an expired entry or any exception as a miss and
 * returns default(T), without deleting expired files. Set with a null value removes the key
 * instead of storing it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Common
{
    /// <summary>
    /// 文件缓存
    /// </summary>
    public class FileCache : ICache
    {
        //缓存的扩展名
        private const string ext = ".cache";
        //缓存路径
        private string _BaseDir;
        private string name;
        /// <summary>
        /// 返回缓存的基目录
        /// </summary>
        public string BaseDir
        {
            get { return _BaseDir; }
        }

        public FileCache(string baseDir)
        {
            // Paths are built by string concatenation, so a trailing backslash is added:
            // "C:\cache" becomes "C:\cache\".
            if (!baseDir.EndsWith(@"\"))
                baseDir += @"\";
            _BaseDir = baseDir;
            name = "File Cache: " + baseDir;
        }
        public string Name
        {
            get { return name; }
        }
        public IEnumerable<string> AllKeys
        {
            get
            {
                if (!IO.DirectoryExists(_BaseDir, false))
                    return new string[0];

                // Lists every file in the directory whatever its extension and strips the
                // extension from each name.
                string[] keys = Directory.GetFiles(_BaseDir);
                for (int i = 0; i < keys.Length; i++)
                {
                    keys[i] = Path.GetFileNameWithoutExtension(keys[i]);
                }
                return keys;
            }
        }
        public T Get<T>(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                    return default(T);

                // A key "a/b" maps to the file "a_b.cache" under the base directory.
                FileInfo file = new FileInfo(_BaseDir + IO.FileNameFilter(key) + ext);
                if (!file.Exists)
                    return default(T);

                CacheItem<T> cache = Serialize.BinaryDeSerialize<CacheItem<T>>(IO.FileReadAllBytes(file.FullName));
                // Compared with the local clock; a stored expiry that is not strictly later than
                // now counts as expired.
                if (cache.Expired > DateTime.Now)
                    return Common.Data.To<T>(cache.Value);
                else
                    return default(T);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        public void Set<T>(string key, T value, double timeout)
        {
            //文件缓存里面，不支持空值
            if (value == null)
            {
                Remove(key);
                return;
            }

            // Creates the directory if needed. Its result is not checked, so a directory that
            // cannot be created surfaces as an exception from the write below.
            IO.DirectoryExists(_BaseDir, true);

            FileInfo file = new FileInfo(_BaseDir + IO.FileNameFilter(key) + ext);
            string filepath = file.FullName;

            CacheItem<T> cache = new CacheItem<T>();
            cache.Value = value;
            // timeout is in minutes: 30 expires half an hour after the write, and zero or a
            // negative value makes the entry already expired.
            cache.Expired = DateTime.Now.AddMinutes(timeout);

            File.WriteAllBytes(filepath, Serialize.BinarySerialize(cache));
        }
        public void Remove(string key)
        {
            FileInfo file = new FileInfo(_BaseDir + IO.FileNameFilter(key) + ext);
            if (file.Exists)
                file.Delete();
            GC.Collect();
        }
        public void Clear()
        {
            if (IO.DirectoryExists(_BaseDir, false))
                Directory.Delete(_BaseDir, true);
            GC.Collect();
        }
    }
}
