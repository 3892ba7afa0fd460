/*
 * Tests the embedded batch runner and the per-frame BatchProcessor. TbBatchHost drives the fixed,
 * update and late passes from Unity callbacks and starts an async pass whenever the previous one
 * has finished. Adds, removals and clears are queued and take effect during the next async pass.
 * BatchProcessor runs a set number of owner-bound actions each frame.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TbBatchHost : MonoBehaviour
    {
        /// <summary>
        /// The constructor argument 2 is the concurrency the async pass may reach, as the peak
        /// check below shows.
        /// </summary>
        public readonly BatchProcessingEmbedded<string> batch = new BatchProcessingEmbedded<string>(2);
        public Task pending;
        void FixedUpdate() => batch.BatchFixedUpdate();
        void Update()
        {
            batch.BatchUpdate();
            // A new async pass starts only once the previous task has completed, so passes never
            // overlap.
            if (pending == null || pending.IsCompleted) pending = batch.BatchAsyncUpdate();
        }
        void LateUpdate() => batch.BatchLateUpdate();
    }

    public class TypeBaseBatchTests
    {
        [Fact]
        public void EmbeddedBatchRunsEachPassAndAtMostNAsyncAtOnce()
        {
            EngineHost.Boot();
            var host = new GameObject("Batch").AddComponent<TbBatchHost>();
            int fixedRuns = 0, updates = 0, lates = 0, running = 0, peak = 0, asyncRuns = 0;
            var added = new List<string>();
            foreach (var key in new[] { "a", "b", "c", "d", "e" })
            {
                var item = new EmbeddedBP<string>(key);
                item.SetMainFixedUpdateAction(_ => fixedRuns++);
                item.SetMainUpdateAction(_ => updates++);
                item.SetMainLateUpdateAction(_ => lates++);
                item.SetAsyncUpdateAction(_ =>
                {
                    // The running counter tracks how many async callbacks are in flight, and peak
                    // records the highest value seen.
                    var now = Interlocked.Increment(ref running);
                    lock (added) peak = Math.Max(peak, now);
                    Thread.Sleep(20);
                    Interlocked.Decrement(ref running);
                    Interlocked.Increment(ref asyncRuns);
                });
                item.SetBeginAsyncAddAction(e => added.Add(e.Key));
                host.batch.Add(item);
            }

            // Items join during the async pass started from Update, after that frame's fixed and
            // update passes, so only LateUpdate sees them.
            EngineHost.Frame(0.02f);
            // The begin-add callbacks have already fired in add order before the async work is
            // awaited.
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, added);
            Assert.True(host.pending.Wait(5000));
            Assert.Equal(5, asyncRuns);
            // Five 20 ms callbacks never run more than two at once.
            Assert.InRange(peak, 1, 2);
            Assert.Equal((0, 0, 5), (fixedRuns, updates, lates));

            EngineHost.Frame(0.02f);
            // The second frame runs every pass for all five items.
            Assert.Equal((5, 5, 10), (fixedRuns, updates, lates));
            Assert.True(host.pending.Wait(5000));
            Assert.Equal(10, asyncRuns);
        }

        [Fact]
        public void ItemsWithOnlyMainThreadCallbacksJoinOnTheAsyncPass()
        {
            EngineHost.Boot();
            var host = new GameObject("Batch").AddComponent<TbBatchHost>();
            int updates = 0;
            foreach (var key in new[] { "a", null, "b" })
            {
                var item = new EmbeddedBP<string>(key);
                item.SetMainUpdateAction(_ => updates++);
                host.batch.Add(item);
            }
            // The first frame's Update runs before any item has joined, so four frames give fewer
            // than four rounds of updates.
            for (int i = 0; i < 4; i++) EngineHost.Frame(0.02f);
            Assert.Equal(6, updates);
        }

        [Fact]
        public void AddsRemovesAndClearsWaitForTheNextAsyncPass()
        {
            var batch = new BatchProcessingEmbedded<string>();
            var before = new List<string>();
            var after = new List<string>();
            var removed = new List<string>();
            int cleaned = 0;
            batch.OnClean += () => cleaned++;
            EmbeddedBP<string> Make(string key)
            {
                var e = new EmbeddedBP<string>(key);
                e.SetAsyncUpdateAction(x => { if (x.Key == "bad") throw new InvalidOperationException("boom"); });
                e.SetBeforeAsyncUpdateAction(x => before.Add(x.Key));
                e.SetAfterAsyncUpdateAction(x => after.Add(x.Key));
                e.SetBeginAsyncRemoveAction(x => removed.Add(x.Key));
                return e;
            }
            var good = Make("good");
            var bad = Make("bad");
            batch.Add(good);
            batch.Add(bad);
            // Adding an item that is already pending logs an error.
            Assert.Contains("[Error]", TestLog.Capture(() => batch.Add(good)));
            // A pending add is not visible until an async pass applies it.
            Assert.False(batch.UnsafeContains(good));

            // The exception from "bad" is logged with the item's name, and the after callback
            // still runs for both items.
            var log = TestLog.Capture(() => batch.BatchAsyncUpdate().Wait());
            Assert.Contains("EmbeddedBP+bad异步批处理更新错误", log);
            Assert.Equal(new[] { "good", "bad" }, before);
            Assert.Equal(new[] { "good", "bad" }, after);

            // The first ShutDown marks the item for removal; a second call returns false.
            Assert.True(bad.ShutDown());
            Assert.False(bad.ShutDown());
            Assert.True(batch.UnsafeContains(bad));
            // The removal is applied before updating, so only "good" gets an after call, and no
            // before call is made.
            batch.BatchAsyncUpdate(enableBeforeEvent: false).Wait();
            Assert.False(batch.UnsafeContains(bad));
            Assert.Null(bad.BatchProcessingManager);
            Assert.Equal(new[] { "bad" }, removed);
            Assert.Equal(new[] { "good", "bad" }, before);
            Assert.Equal(new[] { "good", "bad", "good" }, after);
            // An item that belongs to no batch cannot shut down: it logs an error and returns
            // false.
            Assert.Contains("[Error]", TestLog.Capture(() => Assert.False(new EmbeddedBP<string>("loose").ShutDown())));

            batch.Clear();
            // A second Clear while one is still pending logs an error.
            Assert.Contains("[Error]", TestLog.Capture(() => batch.Clear()));
            batch.BatchAsyncUpdate().Wait();
            // The clear runs the clean event once and calls begin-remove for each item it drops.
            Assert.Equal(1, cleaned);
            Assert.False(batch.UnsafeContains(good));
            Assert.Null(good.BatchProcessingManager);
            Assert.Equal(new[] { "bad", "good" }, removed);

            batch.Add(good);
            batch.Add(Make("fresh"));
            batch.Clear();
            batch.BatchAsyncUpdate().Wait();
            // A Clear queued after adds still leaves the added items in, so the clear is applied
            // before the pending adds.
            Assert.True(batch.UnsafeContains(good));
            Assert.Equal(new[] { "good", "fresh" }, after.GetRange(3, after.Count - 3));
        }

        [Fact]
        public void BatchProcessorRunsNPerFrameFromTheEnd()
        {
            EngineHost.Boot();
            var processor = BatchProcessor.Inst;
            // Two processes are allowed per frame.
            processor.ProcessorCountPerFrame = 2;
            var owner = new GameObject("Owner").AddComponent<TbPlain>();
            var order = new List<int>();
            for (int i = 0; i < 5; i++)
            {
                int n = i;
                processor.AddProcess(owner, () => order.Add(n));
            }
            EngineHost.Frames(4);
            // Processes run from the last added toward the first and then wrap back to the end:
            // seven calls over four frames.
            Assert.Equal(new[] { 4, 3, 2, 1, 0, 4, 3 }, order);
        }

        [Fact]
        public void BatchProcessorRemovesByOwnerAndAction()
        {
            EngineHost.Boot();
            var processor = BatchProcessor.Inst;
            int anon = 0, kept = 0, dead = 0;
            Action anonymous = () => anon++;
            Action keep = () => kept++;
            processor.AnonymousProcessing += anonymous;
            var keeper = new GameObject("Keeper").AddComponent<TbPlain>();
            var doomed = new GameObject("Doomed").AddComponent<TbPlain>();
            processor.AddProcess(keeper, keep);
            // The same action is registered twice for one owner, and both registrations run each
            // frame.
            processor.AddProcess(keeper, keep);
            processor.AddProcess(doomed, () => dead++);
            EngineHost.Frame();
            Assert.Equal((1, 2, 1), (anon, kept, dead));

            UnityEngine.Object.Destroy(doomed);
            EngineHost.Frames(2);
            // Two more frames raise dead from 1 to 3.
            Assert.Equal(3, dead);
            processor.RemoveProcess(keeper, keep);
            processor.AnonymousProcessing -= anonymous;
            EngineHost.Frame();
            // kept goes from 6 to 7: RemoveProcess took out one of the two registrations, and the
            // anonymous handler no longer runs.
            Assert.Equal((3, 7), (anon, kept));
        }
    }
}
