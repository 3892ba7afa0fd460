#if UNITY_EDITOR || UNITY_STANDALONE
#define UNITY
#elif SERVER
#define CONSOLE
#endif

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityLog = UnityEngine.Debug;

#pragma warning disable

#if UNITY
namespace CentralizeLog.Log
{
    /// <summary>
    /// 日志自动转发管理类
    /// </summary>
    public class CentralizeLoggerManager : MonoBehaviour
    {
        private static CentralizeLoggerManager instance;
        public static CentralizeLoggerManager Instance => instance;
        public CentralizeLogger Logger => logger;
        CentralizeLogger logger = new();
        public bool AutoSendMessage = true;

        void Awake() => instance = this;

        void Update()
        {
            if (!AutoSendMessage) return;
            if (logger.Count > 0)
            {
                logger.AsyncSendUnityLogs(false);
                logger.ClearMessages();
            }
        }
    }


    /// <summary>
    /// 集中化日志
    /// </summary>
    public class CentralizeLogger
    {
        List<UCLog> uCLogs;
        public int Count => uCLogs.Count;
        public UCLog this[int index] => uCLogs[index];

        public CentralizeLogger()
        {
            uCLogs = new List<UCLog>();
        }

        public void Log(string context) => BaseLog(context, LogType.Log);
        public void WarnLog(string context) => BaseLog(context, LogType.Warning);
        public void ErrorLog(string context) => BaseLog(context, LogType.Error);

        internal void BaseLog(string context, LogType type)
        {
            uCLogs.Add(new UCLog(context, type));
        }

        public static async Task AsyncSendUnityLog(UCLog log)
        {
            await Task.Run(() => log.SendMessageToUnity(true));
        }

        public void SendUnityLogs(bool thenClean = true)
        {
            foreach (var log in uCLogs) log.SendMessageToUnity();
            if (thenClean) ClearMessages();
        }

        public async Task AsyncSendUnityLogs(bool thenClean = false)
        {
            // Cleaned when the logs are taken, so logs added while these are sent stay queued.
            var logs = uCLogs.ToArray();
            if (thenClean) ClearMessages();
            foreach (var log in logs)
                await AsyncSendUnityLog(log);
        }

        public void ClearMessages()
        {
            uCLogs.Clear();
        }
    }
}
#endif
namespace CentralizeLog.Log
{
    /// <summary>
    /// 一个日志元件
    /// </summary>
    public struct UCLog
    {
        public static UCLog DefaultLog = new("func:true", LogType.Log);
        public static UCLog DefaultErrorLog = new("func:false", LogType.Error);
        public LogType LogType;
        public string Context;
        public DateTime GenTime;

        public UCLog(string context, LogType type)
        {
            LogType = type;
            Context = context;
            GenTime = DateTime.Now;
        }

        public static UCLog Log(string context) => new UCLog(context, LogType.Log);
        public static UCLog WarnLog(string context) => new UCLog(context, LogType.Warning);
        public static UCLog ErrorLog(string context) => new UCLog(context, LogType.Error);
        public string GetMessageWithTime() => "[" + GenTime.ToString("yyyy-MM-dd HH:mm:ss") + "]:" + Context;

        public void SendMessageToUnity(bool simple = false)
        {
#if UNITY
            switch (LogType)
            {
                case LogType.Error: if (simple) UnityLog.LogError(GetMessageWithTime()); else LRCErrorLog(GetMessageWithTime()); break;
                case LogType.Warning: UnityLog.LogWarning(GetMessageWithTime()); break;
                default: UnityLog.Log(GetMessageWithTime()); break;
            }
#endif
        }

        void LRCErrorLog(string message)
        {

            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                UnityLog.LogError(message); //输出错误信息    
            }

        }

        public static implicit operator bool(UCLog log) => log.LogType != LogType.Error;
        public static implicit operator UCLog(bool value) => value ? DefaultLog : DefaultErrorLog;

    }
}
