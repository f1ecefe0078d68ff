using System;
using System.Collections.Generic;

namespace SuperXBlackBox.Lib
{
    public interface IBlackBox
    {
        /// <summary>
        /// 唯一标识 一般是文件名 不包括扩展名
        /// </summary>
        string id { get; set; }

        /// <summary>
        /// Controller identity built from three header words, joined with "-".
        /// </summary>
        string fcid { get; set; }
        /// <summary>
        /// Logger type, read from the header by the file reader.
        /// </summary>
        uint Type { get; set; }
        string HardwareVersion { get; set; }
        string SoftwareVersion { get; set; }
        string LoggerVersion { get; set; }
        TimeSpan FlightTime { get; set; }

        /// <summary>
        /// 解释文件
        /// </summary>
        /// <param name="file"></param>
        /// <param name="outputOriginal">输出原始数据 不进行排序 </param>
        void LoadFile(string file, bool outputOriginal);

        /// <summary>
        /// 保存文件
        /// </summary>
        void SaveFiles();

        /// <summary>
        /// 导出原始数据
        /// </summary>
        /// <param name="toFile"></param>
        void ExportCSV(string toFile);



        /// <summary>
        /// 获取日志记录 返回List<A>,A = 飞控记录的不同版本类型
        /// </summary>
        /// <returns></returns>
        List<Object> GetRecords();

    }
}
