/*
 * Appends a timestamped line to ZwUpdHost.log in the user's temp folder, opening the file anew on
 * each call.
 */
using System;
using System.IO;

namespace ZwUpdateHost.Model
{
    public static class Logger
    {
        public static void Log(string message)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "ZwUpdHost.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
            catch
            {
                // 日志写入失败时忽略
            }
        }
    }
}
