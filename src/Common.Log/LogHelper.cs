/*
 * Every message ends in a single DefaultLogger.Log call, with the level's enum name as the level
 * text and Caption as the tag. The string overloads build a MsgInfo first, and the exception
 * overload logs the full ex.ToString() at Error level.
 */
using System;
using Nova.SampleFrameWork.Log;

namespace Common.Log
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum ErrLevel
    {
        Info,
        Error
    }

    /// <summary>
    /// 一条日志消息
    /// </summary>
    public class MsgInfo
    {
        public string Caption { get; set; }

        public string Content { get; set; }

        public ErrLevel ErrLevel { get; set; } = ErrLevel.Info;
    }

    /// <summary>
    /// 日志帮助类，与 DefaultLogger 写入同一日志
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(MsgInfo msgInfo)
        {
            DefaultLogger.Instance.Log(msgInfo.ErrLevel.ToString(), msgInfo.Caption, msgInfo.Content);
        }

        public static void WriteLog(string caption, string content, ErrLevel errLevel = ErrLevel.Info)
        {
            WriteLog(new MsgInfo { Caption = caption, Content = content, ErrLevel = errLevel });
        }

        public static void WriteLog(string caption, Exception ex)
        {
            // A null ex throws NullReferenceException here before anything is logged.
            WriteLog(caption, ex.ToString(), ErrLevel.Error);
        }
    }
}
