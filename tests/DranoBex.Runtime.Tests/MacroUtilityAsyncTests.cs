/*
 * Runs MacroAsync.WaitUntil against a condition that turns true later and against one that never
 * does, timing each wait and capturing its log. The helper passes the fixed context "ctx", which
 * appears at the end of the timeout warning.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DranoBex.Runtime.MacroLibrary;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class MacroUtilityAsyncTests
    {
        /// <summary>
        /// Returns the captured log together with the seconds the wait took.
        /// </summary>
        static async Task<(string log, double seconds)> Wait(Func<bool> condition, float timeout)
        {
            var clock = Stopwatch.StartNew();
            var log = await TestLog.CaptureAsync(() => MacroAsync.WaitUntil(condition, () => "ctx", timeout));
            return (log, clock.Elapsed.TotalSeconds);
        }

        [Fact]
        public async Task WaitUntilReturnsOnceTheConditionHolds()
        {
            bool done = false;
            // A background task sets done after about 300 ms, so the wait ends by itself, well
            // before the 5 s timeout and without a warning.
            _ = Task.Delay(300).ContinueWith(_ => done = true);

            var (log, seconds) = await Wait(() => done, 5f);

            Assert.True(done);
            Assert.True(seconds >= 0.1);
            Assert.DoesNotContain("[Warning]", log);
        }

        [Fact]
        public async Task WaitUntilWarnsWhenTheTimeOutPasses()
        {
            var (log, seconds) = await Wait(() => false, 0.4f);

            // The wait lasts until about the 0.4 s timeout and then logs a warning that ends with
            // the context.
            Assert.True(seconds >= 0.35);
            Assert.Contains("[Warning] 文件操作等待超时 ctx", log);
        }
    }
}
