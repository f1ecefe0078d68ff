/*
 * Appends error and information text to files named in Config, on thread-pool threads started by a
 * delegate's BeginInvoke, so callers do not wait on file I/O. One static lock serializes the
 * appends. When an append fails, the text goes to the Windows event log named in Config, if one is
 * set.
 */
namespace Common
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public class Log
    {
        private delegate void LogWriter(string filePath, string content);

        /// <summary>
        /// Gives the time, source and message on one line, then the stack trace, then a blank line.
        /// </summary>
        private const string ErrorLogFormat = "{0} {1} {2}\r\n{3}\r\n\r\n";

        private static readonly object _FileLocker = new object();

        public static void Write(Exception ex)
        {
            // An empty or missing error-log path turns error logging off.
            if (string.IsNullOrEmpty(Config.ErrorLogFile))
                return;

            new LogWriter(WriteLog).BeginInvoke(Config.ErrorLogFile,
                string.Format(ErrorLogFormat, DateTime.Now, ex.Source, ex.Message, ex.StackTrace),
                new AsyncCallback(EndWrite), new object());

        }

        public static void Write(string info)
        {
            if (string.IsNullOrEmpty(Config.LogFile) || string.IsNullOrEmpty(info))
                return;
            // Information text is written exactly as given, with no timestamp or line break added.
            new LogWriter(WriteLog).BeginInvoke(Config.LogFile, info, new AsyncCallback(EndWrite),
                                                new object());
        }

        private static void WriteLog(string filePath, string content)
        {
            try
            {
                // Pool threads append one at a time, so none finds the file held by another.
                lock (_FileLocker)
                {
                    File.AppendAllText(filePath, content);
                }
            }
            catch(Exception ex)
            {
                try
                {
                    // Without an event-log name, the failed entry is dropped.
                    if (string.IsNullOrEmpty(Config.WindowsEventLogName))
                        return;
                    using (EventLog rlog = new EventLog(Config.WindowsEventLogName))
                    {
                        // Any failure in the event-log write is swallowed, so a logging error
                        // never escapes the pool thread.
                        rlog.WriteEntry(ex.Message + "\r\n\r\n" + content, EventLogEntryType.Error);
                    }
                }
                catch { }//donothing
            }
        }

        private static void EndWrite(IAsyncResult result)
        {
        }

    }
}
