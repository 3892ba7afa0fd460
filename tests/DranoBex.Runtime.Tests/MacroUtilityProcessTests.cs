/*
 * Runs real programs through MacroProcess.RunConsoleApplicationAsync and checks output capture,
 * argument quoting, time-out, killing by path and failure before start. IsProcessRunning and
 * KillProcess are asked with the same path the program was started with. The tests expect that
 * path to drop out once the program ends, is killed or fails to start.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DranoBex.Runtime.MacroLibrary;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class MacroUtilityProcessTests
    {
        /// <summary>
        /// Each handler skips the null Data that marks a closed stream and drops lines when its
        /// queue is null. The exit handler and the two arguments after it are passed as null.
        /// </summary>
        static Task Run(string exe, ConcurrentQueue<string> output, ConcurrentQueue<string> errors, int waitMs, params string[] args) =>
            MacroProcess.RunConsoleApplicationAsync(exe, null,
                (_, e) => { if (e.Data != null) output?.Enqueue(e.Data); },
                (_, e) => { if (e.Data != null) errors?.Enqueue(e.Data); },
                null, null, null, waitMs, args);

        [Fact]
        public async Task RunsAProgramWithArgumentsAndCapturesBothStreams()
        {
            var output = new ConcurrentQueue<string>();
            var errors = new ConcurrentQueue<string>();
            int exited = 0;
            // The exit handler may fire on another thread, so it counts with Interlocked; the test
            // expects exactly one call.
            await MacroProcess.RunConsoleApplicationAsync("/bin/sh", null,
                (_, e) => { if (e.Data != null) output.Enqueue(e.Data); },
                (_, e) => { if (e.Data != null) errors.Enqueue(e.Data); },
                (_, _) => Interlocked.Increment(ref exited), null, null, 2000,
                "-c", "echo out; echo err 1>&2");

            Assert.Equal(new[] { "out" }, output);
            Assert.Equal(new[] { "err" }, errors);
            Assert.Equal(1, exited);
            Assert.False(MacroProcess.IsProcessRunning("/bin/sh"));
        }

        [Fact]
        public async Task ArgumentsWithSpacesAreQuotedAndEmptyOnesVanish()
        {
            var output = new ConcurrentQueue<string>();
            // "a b" arrives as one argument and the empty string is dropped, so printf sees three
            // arguments and prints no newline.
            await Run("/usr/bin/printf", output, null, 2000, "[%s]", "a b", "", "c");
            Assert.Equal(new[] { "[a b][c]" }, output);
        }

        [Fact]
        public async Task AProgramIsKilledAfterTheTimeOutOrOnRequest()
        {
            var clock = Stopwatch.StartNew();
            // The 300 ms wait ends the 60 s sleep early; the 30 s bound only allows for a slow
            // machine.
            await Run("/bin/sleep", null, null, 300, "60");
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.25, 30);
            Assert.False(MacroProcess.IsProcessRunning("/bin/sleep"));

            clock.Restart();
            var output = new ConcurrentQueue<string>();
            // A wait of 0 sets no time-out here: the task stays pending until KillProcess. exec
            // leaves sleep as the process started under /bin/sh, and "up" shows that it is
            // running.
            var waiting = Run("/bin/sh", output, null, 0, "-c", "echo up; exec sleep 60");
            while (output.IsEmpty && clock.Elapsed.TotalSeconds < 20) Thread.Sleep(10);
            Assert.True(MacroProcess.IsProcessRunning("/bin/sh"));
            Assert.False(waiting.IsCompleted);
            MacroProcess.KillProcess("/bin/sh");
            Assert.False(MacroProcess.IsProcessRunning("/bin/sh"));
            await waiting;
            Assert.InRange(clock.Elapsed.TotalSeconds, 0, 40);
        }

        [Fact]
        public async Task AMissingProgramThrowsBeforeStarting()
        {
            var ex = await Assert.ThrowsAsync<Exception>(() => Run("/no/such/program", null, null, 1000));
            Assert.Equal("外部控制台程序路径为空", ex.Message);

            // A file that cannot be started is not left registered as a process.
            var plain = Path.GetTempFileName();
            try
            {
                // A file that exists but cannot be run fails to start with Win32Exception, unlike
                // the missing path above, which throws a plain Exception before any start.
                await Assert.ThrowsAsync<Win32Exception>(() => Run(plain, null, null, 1000));
                Assert.False(MacroProcess.IsProcessRunning(plain));
            }
            finally { File.Delete(plain); }
        }
    }
}
