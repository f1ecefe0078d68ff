using System;
using System.Web;
using Common;

namespace SuperXBlackBox.Lib
{
    //总设置类
    public class Settings{

        /// <summary>
        /// 数据的缓存目录
        /// </summary>
        public static string DataDirectory { get; set; }

        /// <summary>
        /// 导出CSV文件是使用的分割符 常用的有空格,制表符,逗号
        /// </summary>
        public static string CSVSeparator { get; set; }


        /// <summary>
        /// 返回数据缓存目录
        /// </summary>
        /// <returns></returns>
        internal static string GetDir()
        {
            // The folder is created on each call, so callers can write below it straight away.
            IO.DirectoryExists(DataDirectory, true);
            return DataDirectory;
        }

        /// <summary>
        /// 返回对应数据对应的文件夹 为了更好的分类，文件夹的格式是飞控ID的下划线格式 将下划线替换成斜杠
        /// 
        /// 比如飞控ID是 3100_269_12_29 对应的文件夹应是  3100/269/12/29
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal static string GetFolder(string id)
        {
            // Every underscore becomes a level of folders, so an id with no underscore maps to a
            // single name.
            return id.Replace("_", "/");
        }


        
    }
}
