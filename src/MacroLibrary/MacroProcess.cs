/*
 * Runs an external console program asynchronously with stdout and stderr redirected, passes each
 * output line to caller-supplied handlers, and waits on a pool thread up to a time limit before
 * killing the program. Running processes are kept in a static concurrent dictionary keyed by
 * executable path; KillProcess and IsProcessRunning read it, and each run removes its entry when
 * its wait ends. WaitForExitTime sets the limit used by the short overload.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DranoBex.Runtime.MacroLibrary
{
    /// <summary>
    /// Process相关
    /// </summary>
    public static class MacroProcess
    {
        /// <summary>
        /// Keyed by the exact exePath string given, so two runs of the same program share one
        /// entry.
        /// </summary>
        static ConcurrentDictionary<string, Process> ProcessDictionary = new ConcurrentDictionary<string, Process>();
        /// <summary>
        /// In milliseconds, so 100000 is 100 seconds.
        /// </summary>
        private static int DefaultExitTime = 100000;
        /// <summary>
        /// 默认的Process启动设置
        /// </summary>
        public static ProcessStartInfo DefaultProcessStartInfo => new ProcessStartInfo
        {
            CreateNoWindow = true,                // 不创建窗口
            UseShellExecute = false,               // 不使用操作系统Shell启动
        };

        /// <summary>
        /// 配置 程序的最大等待时间
        /// </summary>
        /// <param name="milliseconds">等待时间，单位毫秒</param>
        public static void WaitForExitTime(int milliseconds = 100000)
        {
            // Affects only later calls of the short overload; zero or less means waiting with no
            // limit.
            DefaultExitTime = milliseconds;
        }

        /// <summary>
        /// 启动外部应用程序
        /// </summary>
        /// <param name="exePath">文件的路径</param>
        /// <param name="workPath">工作文件路径</param>
        /// <param name="outputReceived">输出事件</param>
        /// <param name="errorReceived">错误输出</param>
        /// <param name="exitReceived">退出事件</param>
        /// <param name="disposedReceived">关闭事件</param>
        /// <param name="argumentString">附加参数</param>
        /// <exception cref="Exception">文件路径为空时抛出</exception>
        public static async Task RunConsoleApplicationAsync(string exePath, string workPath,
            DataReceivedEventHandler outputReceived,
            DataReceivedEventHandler errorReceived,
            EventHandler exitReceived,
            EventHandler disposedReceived,
            params string[] argumentString)
        {
            await RunConsoleApplicationAsync(exePath, workPath, outputReceived, errorReceived, exitReceived, disposedReceived, DefaultProcessStartInfo, DefaultExitTime, argumentString);
        }
        /// <summary>
        /// 启动外部应用程序
        /// </summary>
        /// <param name="exePath">文件的路径</param>
        /// <param name="workPath">工作文件路径</param>
        /// <param name="outputReceived">输出事件</param>
        /// <param name="errorReceived">错误输出</param>
        /// <param name="exitReceived">退出事件</param>
        /// <param name="disposedReceived">关闭事件</param>
        /// <param name="customInfo">自定义Process设置</param>
        /// <param name="waitForExitTime">最大等待时间，单位毫秒，小于等于零时等待至程序退出</param>
        /// <param name="argumentString">附加参数</param>
        /// <exception cref="Exception">文件路径为空时抛出</exception>
        public static async Task RunConsoleApplicationAsync(string exePath, string workPath,
            DataReceivedEventHandler outputReceived,
            DataReceivedEventHandler errorReceived,
            EventHandler exitReceived,
            EventHandler disposedReceived,
            ProcessStartInfo customInfo, int waitForExitTime,
            params string[] argumentString)
        {
            // A missing file, an empty string and null all fail this check and throw.
            if (!File.Exists(exePath))
                throw new Exception("外部控制台程序路径为空");

            string argument = MacroMath.Join(argumentString, QuoteArgument, "", "", " ");

            Debug.Log("外部程序开始执行 " + argument + "\r\n" + exePath);

            // A supplied customInfo is changed in place: its FileName, Arguments, redirection
            // flags and, when workPath is given, WorkingDirectory are overwritten, so values carry
            // over if the object is reused.
            if (customInfo == null) customInfo = DefaultProcessStartInfo;
            if (!string.IsNullOrEmpty(workPath))
                customInfo.WorkingDirectory = workPath;
            customInfo.FileName = exePath;
            // BeginOutputReadLine and BeginErrorReadLine require redirection, and redirection
            // requires UseShellExecute to be false, so a custom info with shell execute enabled
            // makes Start throw.
            customInfo.RedirectStandardOutput = true;
            customInfo.RedirectStandardError = true;
            customInfo.Arguments = argument;

            DateTime startTime = DateTime.Now;
            // EnableRaisingEvents is needed for Exited to fire, and disposing the process at the
            // end of the using block raises Disposed.
            using (Process process = new Process() { StartInfo = customInfo, EnableRaisingEvents = true })
            {
                // 注册事件处理程序
                if (outputReceived != null)
                    process.OutputDataReceived += outputReceived;
                if (errorReceived != null)
                    process.ErrorDataReceived += errorReceived;
                if (exitReceived != null)
                    process.Exited += exitReceived;
                if (disposedReceived != null)
                    process.Disposed += disposedReceived;


                // 启动程序
                process.Start();

                // 将进程对象添加到字典中
                ProcessDictionary.GetOrAdd(exePath, process);
                // 开始异步读取输出和错误输出
                process.BeginOutputReadLine();
                // Output and error handlers run on pool threads, not Unity's main thread, and a
                // null Data marks the end of each stream.
                process.BeginErrorReadLine();

                // The blocking waits run on a pool thread so the awaiting caller is not blocked,
                // and the using block keeps the process alive until they finish.
                await Task.Run(() =>
                {
                    if (waitForExitTime <= 0)//冻结至程序执行完成退出
                    {
                        process.WaitForExit();
                    }
                    else//冻结至指定时间后
                    {
                        //若未执行完成 关闭程序
                        // After a timed wait the redirected output may still be in flight; the
                        // untimed wait drains it.
                        if (!process.WaitForExit(waitForExitTime)) process.Kill(); else process.WaitForExit();
                    }

                    // This removes the path's entry even if another run of the same path added it,
                    // since GetOrAdd keeps the first process stored.
                    ProcessDictionary.TryRemove(exePath, out _);
                });
            }
            TimeSpan passTime = DateTime.Now - startTime;
            Debug.Log($"外部程序执行完毕，耗时{passTime.TotalSeconds}s\r\n" + exePath);
        }
        /// <summary>
        /// 关闭指定文件的进程
        /// </summary>
        /// <param name="exePath">文件路径</param>
        public static void KillProcess(string exePath)
        {
            // Removing the entry first means the pending run's own TryRemove finds nothing; its
            // wait returns once the process has ended.
            if (ProcessDictionary.TryRemove(exePath, out Process process))
            {
                process.Kill();
            }
        }
        /// <summary>
        /// 判断指定路径文件的程序是否执行中
        /// </summary>
        /// <param name="exePath"></param>
        /// <returns></returns>
        public static bool IsProcessRunning(string exePath)
        {
            // Only processes started here and not yet removed are visible, so an unknown path
            // returns false.
            if (ProcessDictionary.TryGetValue(exePath, out Process process))
            {
                return !process.HasExited;
            }
            return false;
        }

        internal static string QuoteArgument(string arg)
        {
            // Null or empty becomes a single space; an argument with a space is wrapped in double
            // quotes, e.g. my file.txt becomes "my file.txt", and others pass through unchanged.
            if (string.IsNullOrEmpty(arg))
                return " ";
            else if (arg.Contains(" "))
                return "\"" + arg + "\"";
            else
                return arg;
        }
    }
}
