/*
 * Appends timestamped text to daily files in a Log folder under the application's base directory,
 * through the one shared instance that GetIns returns. The file name is the log type name, or the
 * type joined to a caller's name, followed by the day as yyyyMMdd. Any failure to write is
 * swallowed, so logging never throws to its caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// 日志：按日期追加写入程序目录下Log文件夹中的文本文件
    /// </summary>
    public class Log
    {
        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LogType
        {
            LE_Default,
            ERROR,
            VISIT,
            CustomScale,
            ReadMe
        }

        private static readonly Log ins = new Log();

        /// <summary>
        /// This lock is held per instance, so threads that share the instance cannot interleave
        /// creating the folder and appending to a file.
        /// </summary>
        private readonly object locker = new object();

        public static Log GetIns()
        {
            return ins;
        }

        /// <summary>
        /// 写入错误日志
        /// </summary>
        public void WriteErrorLog(Exception ex)
        {
            WriteErrorLog(ex, LogType.ERROR);
        }

        /// <summary>
        /// 写入错误日志
        /// </summary>
        public void WriteErrorLog(Exception ex, LogType logType)
        {
            Write(logType.ToString(), ex.ToString());
        }

        /// <summary>
        /// 写入记录日志，每个元素一行
        /// </summary>
        public void WriteReadmeLog(ArrayList arrLog, LogType logType, string name)
        {
            StringBuilder text = new StringBuilder();
            foreach (object line in arrLog)
            {
                text.Append(line).Append(Environment.NewLine);
            }
            // Each element goes on its own line, giving a file such as ReadMe_name_yyyyMMdd.txt.
            // TrimEnd drops the final newline, along with any trailing whitespace of the last
            // element, because Write adds its own newline.
            Write(logType + "_" + name, text.ToString().TrimEnd());
        }

        private void Write(string fileName, string text)
        {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (locker)
                {
                    Directory.CreateDirectory(folder);
                    // The day goes into the file name and a millisecond time starts the entry.
                    // With multi-line text, only the first line carries the time.
                    File.AppendAllText(Path.Combine(folder, fileName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // 日志写入失败时不再抛出
            }
        }
    }
}
