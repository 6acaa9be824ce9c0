/*
 * Appends lines tagged with a timestamp and a kind to one file per day in a Logs folder under the
 * application's base directory. Both public writers go through a single locked append.
 */
using System;
using System.IO;

namespace Evlabex.Logs
{
    /// <summary>
    /// 日志:程序目录下Logs文件夹,每天一个文件
    /// </summary>
    public static class LogManager
    {
        private static readonly object locker = new object();

        public static void WriterNormalLog(string message)
        {
            Write("Normal", message);
        }

        public static void WriterExceptionLog(string message)
        {
            Write("Exception", message);
        }

        private static void Write(string kind, string message)
        {
            DateTime now = DateTime.Now;
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            // The lock stops appends from this process's threads from interleaving. Both the file
            // name and the line's stamp come from the same now, so a line never lands in another
            // day's file.
            lock (locker)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, now.ToString("yyyyMMdd") + ".log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", now, kind, message, Environment.NewLine));
            }
        }
    }
}
