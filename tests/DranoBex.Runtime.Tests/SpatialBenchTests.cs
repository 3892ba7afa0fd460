/*
 * Covers BenchMarker.RunTest, which calls the CodeSnippet event the serialized number of times,
 * times the whole run in milliseconds, and logs the count, the total and the average.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using DranoBex.Runtime.Type.SpatialAlgorithm;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class SpatialBenchTests
    {
        [Fact]
        public void RunTestInvokesTheSnippetTheSetNumberOfTimesAndLogsTheAverage()
        {
            EngineHost.Boot();
            var marker = new GameObject("bench").AddComponent<BenchMarker>();
            // The Inspector sets the serialized iteration count.
            typeof(BenchMarker).GetField("m_Iterations", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(marker, 5);
            int calls = 0;
            marker.CodeSnippet = new UnityEvent();
            // Each call sleeps 2 ms, so five calls take at least 10 ms.
            marker.CodeSnippet.AddListener(() => { calls++; Thread.Sleep(2); });

            // The log line gives the run count, the total time and the average time, in that
            // order.
            var m = Regex.Match(TestLog.Capture(marker.RunTest).Trim(), @"^\[Log\] 本次测试执行5次，共耗时(\d+)ms，平均耗时(\d+)ms$");
            Assert.True(m.Success);
            Assert.Equal(5, calls);
            long total = long.Parse(m.Groups[1].Value);
            Assert.True(total >= 10);
            // The average is the total divided by 5 in whole milliseconds; for example, a total of
            // 12 ms gives 2.
            Assert.Equal(total / 5, long.Parse(m.Groups[2].Value));

            // With no snippet and the default count the loop still runs once.
            var bare = new GameObject("bare").AddComponent<BenchMarker>();
            Assert.Matches(@"^\[Log\] 本次测试执行1次，共耗时\d+ms，平均耗时\d+ms$", TestLog.Capture(bare.RunTest).Trim());
        }
    }
}
