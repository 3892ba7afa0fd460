/*
 * Routes Unity log output through a replacement ILogHandler that passes each call on, by
 * reflection, to Unity's internal DebugLogHandler methods on the captured default handler;
 * formatted messages lose their stack trace on the way. RalneviaLogger installs and removes that
 * handler in the editor only, and offers colour-tagged helpers that go through it whether or not
 * it is installed.
 */
#define UNITY_ASSERTIONS
using static DranoBex.Runtime.MacroLibrary.MacroFile;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Internal;
using Object = UnityEngine.Object;

namespace DranoBex.Runtime.MacroLibrary
{
	using Type = System.Type;
	/// <summary>
	/// 从这个调试器转发，用于更替unity的默认Debuger的输出方式，并且添加新的功能
	/// </summary>
	sealed class MacroDebug : ILogHandler
	{
		public static MacroDebug logHandler;
		public static ILogHandler defaultHandler;
		/// <summary>
		/// Reflection lookups are cached after the first successful find; a failed find is retried
		/// on the next call.
		/// </summary>
		static MethodInfo logFormatInfo;
		static MethodInfo LogExceptionInfo;
		/// <summary>
		/// Captures Unity's handler before RalneviaLogger swaps it out, so forwarding never calls back
		/// into this class.
		/// </summary>
		static MacroDebug()
		{
			logHandler = new MacroDebug();
			defaultHandler = Debug.unityLogger.logHandler;
		}
		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			string message = string.Format(format, args);
			SourceLogFormat(logType, LogOption.NoStacktrace, context, format, args);
		}
		public void LogException(Exception exception, Object context)
		{
			SourceLogException(exception, context);
		}
		static void SourceLogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args)
		{
			if (logFormatInfo == null)
			{
				var methodInfos = GetLogType().GetMethods();
				// The five-parameter overload also takes the LogOption. The args array is placed
				// as one element of the parameter array so that it arrives as the params argument
				// rather than being spread out.
				logFormatInfo = methodInfos.Where(a => string.Equals(a.Name, "LogFormat")).FirstOrDefault(a => a.GetParameters().Length == 5);
			}
			if (logFormatInfo != null)
			{
				object[] parameters = new object[] { logType, logOptions, context, format, args };
				/*https://stackoverflow.com/questions/29090438/problems-invoking-a-method-taking-params-object-via-reflection
						 * 传参注意事项，新版本略有不同且进行了调整，多了logoption。*/
				logFormatInfo.Invoke(defaultHandler, parameters);
			}
		}
		private static void SourceLogException(Exception exception, Object context)
		{
			if (LogExceptionInfo == null)
			{
				LogExceptionInfo = GetLogType().GetMethods().FirstOrDefault(a => string.Equals(a.Name, "LogException"));
			}
			if (LogExceptionInfo != null)
			{
				object[] parameters = new object[] { exception, context };
				LogExceptionInfo.Invoke(defaultHandler, parameters);
			}
		}
		static Type GetLogType()
		{
			Assembly assembly = typeof(Object).Assembly;
			// Finds the internal handler class by name in the assembly that defines
			// UnityEngine.Object; if it is absent the result is null and neither forwarder logs
			// anything.
			return assembly.GetType("UnityEngine.DebugLogHandler");
		}
	}

	public static class RalneviaLogger
	{
		public static void BegineRalneviaDebug()
		{
			// Outside the editor both methods do nothing, so player builds keep Unity's own
			// handler.
			if (Application.isEditor)
			{
				Debug.unityLogger.logHandler = MacroDebug.logHandler;
			}
		}
		public static void EndRalneviaDebug()
		{
			if (Application.isEditor)
			{
				if (MacroDebug.defaultHandler != null) Debug.unityLogger.logHandler = MacroDebug.defaultHandler;
			}
		}
		static string GetCCColor(LogType type)
		{
			switch (type)
			{
				case LogType.Error: return "#FF534A";
				case LogType.Assert: return "#C4C4C4";
				case LogType.Warning: return "#FFC107";
				case LogType.Log: return "#F0F0F0";
				case LogType.Exception: return "#FF534A";
				default: return "white";
			}
		}
		/// <summary>
		/// Every entry is logged at LogType.Log, and the type only picks the rich-text colour. For
		/// example, CCWarning("x") emits "&lt;color=#FFC107&gt;x&lt;/color&gt;" as a plain log
		/// line, and even errors carry no stack trace.
		/// </summary>
		public static void CCLog(LogType type, string message, Object context)
		{
			MacroDebug.logHandler.LogFormat(LogType.Log, context, "<color={0}>{1}</color>", GetCCColor(type), message);
		}
		public static void CCLog(string message, Object context = null) => CCLog(LogType.Log, message, context);
		public static void CCWarning(string message, Object context = null) => CCLog(LogType.Warning, message, context);
		public static void CCException(string message, Object context = null) => CCLog(LogType.Exception, message, context);
		/// <summary>
		/// The exception's source goes on a second line in white; its stack trace is not included.
		/// </summary>
		public static void CCException(Exception message, Object context = null) => CCLog(LogType.Exception, message.Message + "\n<color=white>" + message.Source + "</color>", context);
		public static void CCAssertion(string message, Object context = null) => CCLog(LogType.Assert, message, context);
		public static void CCError(string message, Object context = null) => CCLog(LogType.Error, message, context);
	}

}
