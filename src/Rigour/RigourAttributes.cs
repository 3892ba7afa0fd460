/*
 * Defines marker attributes: LogWhenNull carries a log level and message for a field or property,
 * and SeriousAttribute is a base that SeriousMustCallBase narrows to methods.
 */
using System;
using System.Linq;
using UnityEngine;

namespace DranoBex.Runtime.Rigour
{
    /// <summary>
    /// 当这个成员被证明是null的时候打印消息
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class LogWhenNull : Attribute
    {
        public string Message;
        public LogType LogType;

        public LogWhenNull(LogType type = LogType.Error, string message = "")
        {
            Message = message;
            LogType = type;
        }

        /// <summary>
        /// Shorthand that keeps the Error level and sets only the message.
        /// </summary>
        public LogWhenNull(string message) : this(LogType.Error, message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class SeriousAttribute : Attribute
    {

    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SeriousMustCallBase : SeriousAttribute
    {
    }
}
