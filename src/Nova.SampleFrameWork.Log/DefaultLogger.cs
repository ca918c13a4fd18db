/*
 * A single shared instance appends one line per call to a log file in the application's base
 * directory. The two-argument overload logs at Info. Writes inside the process are serialized by a
 * lock, and any I/O exception is swallowed, so callers never see logging failures.
 */
using System;
using System.IO;
using Singleton;

namespace Nova.SampleFrameWork.Log
{
    /// <summary>
    /// 默认日志：每行 时间 级别 标签 内容，写入程序目录下的日志文件
    /// </summary>
    public class DefaultLogger : NormalSingleton<DefaultLogger>
    {
        private readonly object _lock = new object();

        private readonly string _logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SI.ControllerNetworkLayer.log");

        /// <summary>
        /// 记录一条 Info 日志
        /// </summary>
        public void Log(string tag, string text)
        {
            Log("Info", tag, text);
        }

        /// <summary>
        /// 记录一条指定级别的日志
        /// </summary>
        public void Log(string level, string tag, string text)
        {
            try
            {
                lock (_lock)
                {
                    // Each line holds local time to milliseconds, then level, tag and text
                    // separated by spaces. Text containing newlines spans several lines.
                    File.AppendAllText(_logPath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}{4}", DateTime.Now, level, tag, text, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                // 日志失败不影响业务
            }
        }
    }
}
