/*
 * Small file-system helpers that return empty results instead of throwing when a file is missing,
 * a directory check that can also create the directory, and a file name sanitizer.
 */
using System;
using System.IO;
using System.Web;

namespace Common
{
    public class IO
    {
        //文件/目录 是否存在
        public static bool DirectoryExists(string path, bool createIfNotExists)
        { 
            if (Directory.Exists(path))
                return true;

            if (createIfNotExists)
            {
                try
                {
                    // A failed creation, such as a denied permission or an invalid path, returns
                    // false instead of throwing.
                    if (Directory.CreateDirectory(path) != null)
                       return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }
        public static bool FileExists(string filepath)
        {
            return File.Exists(filepath);
        }
        public static byte[] FileReadAllBytes(string filepath)
        {
            // A missing file gives an empty array, but read errors on a file that exists still
            // propagate.
            if (!File.Exists(filepath)) return new byte[0];
            return File.ReadAllBytes(filepath);
        }
        public static string[] FileReadAllLines(string filepath)
        {
            if (!File.Exists(filepath)) return new string[0];
            return File.ReadAllLines(filepath);
        }
        public static string FileReadAllText(string filepath)
        {
            if (!File.Exists(filepath)) return "";
            return File.ReadAllText(filepath);
        }
        public static string FileNameFilter(string filename)
        {
            // Each of these nine characters becomes an underscore: "a:b?c" gives "a_b_c".
            // Different names can collide, since "a/b" and "a\b" both give "a_b".
            return filename.Replace(@"\", "_").Replace(@"/", "_").Replace(@":", "_").Replace(@"*", "_").Replace(@"?", "_").Replace("\"", "_").Replace(@"|", "_").Replace(@">", "_").Replace(@"<", "_");
        }
    }
}
