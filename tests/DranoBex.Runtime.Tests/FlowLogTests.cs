/*
 * Checks the centralized logger. A CentralizeLogger queues messages, and SendUnityLogs writes them
 * to the console in order, either clearing the queue or leaving it. CentralizeLoggerManager
 * forwards its logger's queue each frame while AutoSendMessage is on. Console output goes to a
 * StringWriter, and Stamp replaces the time prefix so lines can be compared exactly.
 */
using System;
using System.IO;
using System.Linq;
using CentralizeLog.Log;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class FlowLogTests
    {
        static string Read(StringWriter sw) { lock (Console.Out) return sw.ToString(); }

        static string[] Lines(string text) => text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();

        /// <summary>
        /// Replaces the [yyyy-MM-dd HH:mm:ss]: prefix with [T]: so output from any moment compares
        /// equal.
        /// </summary>
        static string Stamp(string line) => System.Text.RegularExpressions.Regex.Replace(line, @"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\]:", "[T]:");

        [Fact]
        public void TheManagerForwardsQueuedLogsEachFrame()
        {
            EngineHost.Boot();
            var manager = new GameObject("Logs").AddComponent<CentralizeLoggerManager>();
            Assert.Same(manager, CentralizeLoggerManager.Instance);

            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                manager.Logger.Log("one");
                manager.Logger.WarnLog("two");
                manager.Logger.ErrorLog("three");
                EngineHost.Frame();
                // One frame empties the queue, but the console lines may appear later, so up to 5
                // frames are allowed for all three.
                Assert.Equal(0, manager.Logger.Count);
                Assert.True(EngineHost.FramesUntil(() => Lines(Read(sw)).Length >= 3, 5));

                // With automatic sending off the message stays queued across frames.
                manager.AutoSendMessage = false;
                manager.Logger.Log("held");
                EngineHost.Frames(3);
                Assert.Equal(1, manager.Logger.Count);
            }
            finally { Console.SetOut(old); }

            Assert.Equal(new[] { "[Log] [T]:one", "[Warning] [T]:two", "[Error] [T]:three" }, Lines(sw.ToString()).Select(Stamp));
        }

        [Fact]
        public void TheLoggerSendsInOrderAndCleansWhenAsked()
        {
            var logger = new CentralizeLogger();
            logger.Log("a");
            logger.ErrorLog("b");

            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                // false writes the logs but keeps them queued; the default call writes them again
                // and clears, which is why a and b appear twice below.
                logger.SendUnityLogs(false);
                Assert.Equal(2, logger.Count);
                logger.SendUnityLogs();
                Assert.Equal(0, logger.Count);

                logger.WarnLog("c");
                // true clears after sending; d, added after the send began, is the one left in the
                // queue.
                var sending = logger.AsyncSendUnityLogs(true);
                logger.Log("d");
                Assert.True(sending.Wait(5000));
                Assert.Equal(1, logger.Count);
                Assert.Equal("d", logger[0].Context);
            }
            finally { Console.SetOut(old); }

            Assert.Equal(new[] { "[Log] [T]:a", "[Error] [T]:b", "[Log] [T]:a", "[Error] [T]:b", "[Warning] [T]:c" }, Lines(sw.ToString()).Select(Stamp));
        }

        [Fact]
        public void ALogIsTrueUnlessItIsAnError()
        {
            var log = UCLog.WarnLog("w");
            // A fixed time makes the formatted prefix predictable.
            log.GenTime = new DateTime(2024, 1, 2, 15, 4, 5);
            Assert.Equal("[2024-01-02 15:04:05]:w", log.GetMessageWithTime());
            // Converted to bool, a log is true unless its type is Error.
            Assert.True(log);
            Assert.False(UCLog.ErrorLog("e"));

            // A bool converts to a log with the text func:true or func:false and the type Log or
            // Error.
            UCLog fromTrue = true, fromFalse = false;
            Assert.Equal(("func:true", LogType.Log), (fromTrue.Context, fromTrue.LogType));
            Assert.Equal(("func:false", LogType.Error), (fromFalse.Context, fromFalse.LogType));
            Assert.True(fromTrue);
            Assert.False(fromFalse);
        }
    }
}
