/*
 * Static, process-wide settings; TimeZone is the whole-hour offset that Utility.UtcToLocal adds to
 * UTC times.
 */
using System;

namespace Common
{
    public class Config
    {
        public static int TimeZone { get; set; }
        public static string ErrorLogFile { get; set; }
        public static string LogFile { get; set; }
        public static string WindowsEventLogName { get; set; }
    }
}
