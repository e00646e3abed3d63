using System;
using System.IO;

namespace ZenviNo
{
    /// <summary>
    /// 日志
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// 把错误追加到日志文件 Error.log
        /// </summary>
        public static void SaveError(Exception ex)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.log"), DateTime.Now + " " + ex + Environment.NewLine);
        }
    }
}
