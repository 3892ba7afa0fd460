/*
 * Drives the flow-control helpers on the EngineHost frame loop. ProgramFlowSecurity keeps start
 * flags and do-once flags. ProgramFlowSecurityExtend keeps a guarded delegate list,
 * ProgramFlowLinear a queue of coroutines in which each step starts the next, and a custom async
 * operation lets a coroutine wait on it. Tests that need the engine call EngineHost.Boot and then
 * advance it with Frame or Frames, so each check on a log list fixes what has run after a known
 * number of frames. Capture collects what the code logs so error lines can be matched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DranoBex;
using DranoBex.Runtime.Security;
using UnityEngine;
using Xunit;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// Flags, so that sites can be combined into one argument.
    /// </summary>
    [Flags]
    public enum FlowSite { Load = 1, Save = 2, Quit = 4 }

    public class FlowHost : MonoBehaviour { }

    /// <summary>
    /// Finish sets progress to 1, after which a coroutine waiting on the operation resumes.
    /// </summary>
    public class FlowOperation : DranoBex.Runtime.Coroutine.MyCustomAsyncOperation { public void Finish() => progress = 1f; }

    public class FlowControlTests
    {
        [Fact]
        public void FlowFlagsLetASiteStartOnceUntilFinishedOrReset()
        {
            var flow = new ProgramFlowSecurity();
            Assert.True(flow.TryStart(FlowSite.Load));
            Assert.False(flow.TryStart(FlowSite.Load));
            flow.Finish(FlowSite.Load);
            Assert.True(flow.TryStart(FlowSite.Load));

            // A combined site counts as started when any of its bits is.
            flow.Finish(FlowSite.Load | FlowSite.Save);
            // Finish cleared both bits, so only Save is started now.
            flow.Start(FlowSite.Save);
            // Load | Save overlaps the started Save and is refused; Load | Quit overlaps nothing
            // started and is accepted.
            Assert.False(flow.TryStart(FlowSite.Load | FlowSite.Save));
            Assert.True(flow.TryStart(FlowSite.Load | FlowSite.Quit));

            // Do-once marks are their own set of bits.
            Assert.True(flow.DoOnceStart(FlowSite.Load));
            Assert.False(flow.DoOnceStart(FlowSite.Load));
            Assert.True(flow.DoOnceStart(FlowSite.Save));
            // ResetDoOnce clears only Load; Save stays marked.
            flow.ResetDoOnce(FlowSite.Load);
            Assert.True(flow.DoOnceStart(FlowSite.Load));
            Assert.False(flow.DoOnceStart(FlowSite.Save));
        }

        [Fact]
        public void ADelegateThatThrowsOrRanOnceIsSkippedFromThenOn()
        {
            var calls = new List<string>();
            Action a = () => calls.Add("a");
            Action bad = () => { calls.Add("bad"); throw new InvalidOperationException("boom"); };
            Action c = () => calls.Add("c");
            var ext = new ProgramFlowSecurityExtend();
            ext.ExtensibleDelegation += a;
            ext.ExtensibleDelegation += bad;
            ext.ExtensibleDelegation += a;
            ext.ExtensibleDelegation += c;
            // true makes this delegate run only on the first call.
            ext.DelegateAdd(() => calls.Add("once"), true);

            string log = Capture(() => { ext.InvokedAllDelegate(); ext.InvokedAllDelegate(); });
            // Adding a twice registers it once; bad runs once, throws, and is skipped on the
            // second pass, as is the run-once delegate.
            Assert.Equal(new[] { "a", "bad", "c", "once", "a", "c" }, calls);
            Assert.Contains("[Error] System.InvalidOperationException: boom", log);
            // The failing delegate stays in the list, and its entry has Conservate set.
            Assert.True(ext.DelegateFind(bad).Conservate);

            // Removing a with -= takes it out, so DelegateRemove then has nothing to remove and
            // returns false.
            ext.ExtensibleDelegation -= a;
            Assert.False(ext.DelegateContains(a));
            Assert.False(ext.DelegateRemove(a));
            calls.Clear();
            ext.InvokedAllDelegate();
            Assert.Equal(new[] { "c" }, calls);
        }

        /// <summary>
        /// Each step logs its start, waits one frame, logs its end and then asks the flow for the
        /// next step; the flow is read through a delegate because it does not exist yet when the
        /// steps are built.
        /// </summary>
        IEnumerator Step(List<string> log, string name, Func<ProgramFlowLinear> flow)
        {
            log.Add(name + "+");
            yield return null;
            log.Add(name + "-");
            flow().NextCoroutine();
        }

        (ProgramFlowLinear, List<string>, Func<int>) Linear(bool loop)
        {
            ProgramFlowLinear flow = null;
            var log = new List<string>();
            int recovered = 0;
            var host = new GameObject("Flow").AddComponent<FlowHost>();
            // The callback fills the queue with A then B and counts each time the flow calls it.
            flow = new ProgramFlowLinear(() =>
            {
                recovered++;
                flow.AddCoroutine(Step(log, "A", () => flow));
                flow.AddCoroutine(Step(log, "B", () => flow));
            }, host, false, loop);
            return (flow, log, () => recovered);
        }

        [Fact]
        public void QueuedCoroutinesRunOneAfterAnother()
        {
            EngineHost.Boot();
            var (flow, log, recovered) = Linear(false);
            // Starting runs A up to its first yield; a second start while A is running adds
            // nothing.
            flow.StartCoroutine();
            Assert.Equal(new[] { "A+" }, log);
            flow.StartCoroutine();
            Assert.Equal(new[] { "A+" }, log);

            string errors = Capture(() =>
            {
                // Changing the loop mode while a step runs is refused with an error, so the mode
                // stays false.
                flow.LoopProgramFlow = true;
                // One frame ends A, whose NextCoroutine starts B up to its yield.
                EngineHost.Frame();
                Assert.Equal(new[] { "A+", "A-", "B+" }, log);
                // The next frame ends B; with the queue empty and no loop, B's NextCoroutine finds
                // no step and logs the second error.
                EngineHost.Frame();
                EngineHost.Frames(3);
            });
            Assert.Equal(new[] { "A+", "A-", "B+", "B-" }, log);
            // The refill callback ran only once in the whole non-looping run.
            Assert.Equal(1, recovered());
            Assert.False(flow.LoopProgramFlow);
            Assert.Contains("[Error] 不允许在协程运行中进行处理流程模式的切换", errors);
            Assert.Contains("[Error] 协程步骤为空，可能是并非初始，或复位栈为空", errors);

            // Once the last step ends, nothing runs, so the mode may change again.
            flow.LoopProgramFlow = true;
            Assert.True(flow.LoopProgramFlow);
        }

        [Fact]
        public void LoopModeRefillsTheQueueAndStartsOver()
        {
            EngineHost.Boot();
            var (flow, log, recovered) = Linear(true);
            flow.StartCoroutine();
            EngineHost.Frames(4);
            // In loop mode an emptied queue is refilled and runs again: two full passes of A and B
            // plus the start of a third, with three refills.
            Assert.Equal(new[] { "A+", "A-", "B+", "B-", "A+", "A-", "B+", "B-", "A+" }, log);
            Assert.Equal(3, recovered());
        }

        IEnumerator WaitFor(object operation, List<string> log)
        {
            yield return operation;
            log.Add("done");
        }

        [Fact]
        public void ACoroutineWaitsUntilACustomOperationIsDone()
        {
            EngineHost.Boot();
            var operation = new FlowOperation();
            var log = new List<string>();
            new GameObject("Operation").AddComponent<FlowHost>().StartCoroutine(WaitFor(operation, log));
            // Two frames with progress below 1 leave the coroutine waiting.
            EngineHost.Frames(2);
            Assert.Empty(log);
            operation.Finish();
            EngineHost.Frames(2);
            Assert.Equal(new[] { "done" }, log);
        }

        [Fact]
        public void NextWithoutARunningStepStillStartsAndEmbeddedCountsRollOver()
        {
            EngineHost.Boot();
            var (flow, log, _) = Linear(false);
            // NextCoroutine before any start logs an error but still starts A.
            string errors = Capture(() => flow.NextCoroutine());
            Assert.Contains("[Error] 执行的协程步骤来自初始？", errors);
            Assert.Equal(new[] { "A+" }, log);

            // With a limit of 2, every third call returns true and the count starts again.
            flow.MaxEmbeddedLoopCount = 2;
            Assert.Equal(new[] { false, false, true, false, false, true },
                Enumerable.Range(0, 6).Select(_ => flow.TryPromoteEmbedded()));
        }
    }
}
