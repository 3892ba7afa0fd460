// Stand-in for the Unity engine (no Unity here): Debug, the logger, and the internal console log handler.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum LogOption { None = 0, NoStacktrace = 1 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public partial class Logger
    {
        public ILogHandler logHandler { get; set; }
        public Logger(ILogHandler logHandler) => this.logHandler = logHandler;
        /// <summary>
        /// Every message is always forwarded; Unity's Logger first drops a message when logEnabled
        /// is false or when filterLogType excludes its type.
        /// </summary>
        public void Log(LogType logType, object message, Object context = null)
        {
            logHandler.LogFormat(logType, context, "{0}", message is null ? "Null" : message.ToString());
        }
        public void LogException(Exception exception, Object context = null) => logHandler.LogException(exception, context);
    }

    /// <summary>The engine's own handler: writes each message to the console.</summary>
    internal sealed partial class DebugLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args) => LogFormat(logType, LogOption.None, context, format, args);
        public void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.WriteLine(context is null ? $"[{logType}] {text}" : $"[{logType}] {text} ({context.name})");
        }
        /// <summary>
        /// Only the exception type and message are printed, without the stack trace Unity logs, and
        /// the context is ignored.
        /// </summary>
        public void LogException(Exception exception, Object context) => Console.WriteLine($"[Exception] {exception.GetType().Name}: {exception.Message}");
    }

    public static partial class Debug
    {
        public static Logger unityLogger { get; } = new Logger(new DebugLogHandler());
        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message, context);
        public static void LogException(Exception exception, Object context = null) => unityLogger.LogException(exception, context);
        /// <summary>No renderer here: lines are not drawn.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
