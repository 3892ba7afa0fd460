/*
 * Tests the string message bus in MacroMessage. SendEntryMessage wraps a payload and its event
 * name as JSON text and raises RedirectMessage. RedirectReceiverMessage queues incoming text, and
 * MainThreadProcessingMessage dispatches queued entries to the receivers registered by name with
 * RedirectReceiver. Other tests cover unwrapping entries with ReceiveExitMessage, GetSafetyMessage
 * on payloads that cannot be serialized, and a registry of CallableTarget methods looked up by
 * method name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using Xunit;
using static DranoBex.Runtime.MacroLibrary.MacroMessage;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    public class MsgPayload { public string who; public int score; }
    /// <summary>
    /// Refers to itself, so serializing it cannot end.
    /// </summary>
    public class MsgLoop { public string name = "loop"; public MsgLoop self; }

    public class MsgCalc
    {
        public int Add(int a, int b) => a + b;
        public string Name() => "calc";
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public class MacroLibraryMessageTests
    {
        [Fact]
        public void SentEntryIsQueuedAndDispatchedToItsReceiverOnTheMainThread()
        {
            var got = new List<MsgPayload>();
            ReceiverObject<MsgPayload> onScore = p => got.Add(p);
            int pings = 0;
            Action onPing = () => pings++;
            // Subscribing RedirectReceiverMessage to the outgoing event loops each sent message
            // back into the incoming queue, while spy keeps the last sent text.
            StringMessage loopback = RedirectReceiverMessage;
            string sent = null;
            StringMessage spy = m => sent = m;
            RedirectMessage += spy;
            RedirectMessage += loopback;
            try
            {
                Capture(() => { onScore.RedirectReceiver("i4a.score"); onPing.RedirectReceiver("i4a.ping"); });

                new MsgPayload { who = "ann", score = 3 }.SendEntryMessage("i4a.score");
                // The sent entry is compact JSON with no spaces.
                Assert.Contains("\"EventName\":\"i4a.score\"", sent);
                Assert.Contains("\"EventData\":{\"who\":\"ann\",\"score\":3}", sent);
                // Nothing is delivered until the queue is processed.
                Assert.Empty(got);
                // An Action receiver ignores the payload, so any value will do.
                0.SendEntryMessage("i4a.ping");

                MainThreadProcessingMessage();
                Assert.Equal("ann:3", string.Join(",", got.Select(p => $"{p.who}:{p.score}")));
                Assert.Equal(1, pings);
            }
            finally { RedirectMessage -= spy; RedirectMessage -= loopback; }
        }

        [Fact]
        public void DispatchStopsAtUnreadableTextAndLogsMissingOrFailingReceivers()
        {
            var order = new List<string>();
            ReceiverObject<MsgPayload> first = p => order.Add("first:" + p.who);
            ReceiverObject<MsgPayload> broken = p => throw new InvalidOperationException("receiver broke");
            ReceiverObject<MsgPayload> last = p => order.Add("last:" + p.who);
            Capture(() => { first.RedirectReceiver("i4a.multi"); broken.RedirectReceiver("i4a.multi"); last.RedirectReceiver("i4a.multi"); });

            RedirectReceiverMessage("not json at all");
            RedirectReceiverMessage(new MsgPayload { who = "bo" }.MakeObjectEntry("i4a.multi"));
            // The first call hits the unreadable text, logs an error and stops before the valid
            // entry, which stays queued.
            string log = Capture(MainThreadProcessingMessage);
            Assert.Contains("[Error]", log);
            Assert.Empty(order);

            // The second call delivers the entry. The throwing receiver's error is logged, and it
            // does not stop the receiver after it.
            log = Capture(MainThreadProcessingMessage);
            Assert.Equal(new[] { "first:bo", "last:bo" }, order);
            Assert.Contains("receiver broke", log);

            order.Clear();
            RedirectReceiverMessage(((MsgPayload)null).MakeObjectEntry("i4a.multi"));
            RedirectReceiverMessage("{\"EventName\":\"i4a.nobody\"}");
            log = Capture(MainThreadProcessingMessage);
            Assert.Empty(order);
            // The null-payload entry and the entry for an unregistered name together log four
            // error lines, one naming that event.
            Assert.Equal(4, log.Split('\n').Count(l => l.StartsWith("[Error]")));
            Assert.Contains("i4a.nobody", log);
        }

        [Fact]
        public void ExitAndSafetyMessagesUnwrapEntriesOrExplainFailures()
        {
            var entry = new MsgPayload { who = "cy", score = 9 }.MakeObjectEntry("i4a.t");
            // ReceiveExitMessage can return the event name, the typed payload, or, given a Type,
            // an Entry of that type as object.
            Assert.True(entry.ReceiveExitMessage(out string name));
            Assert.Equal("i4a.t", name);
            Assert.True(entry.ReceiveExitMessage(out MsgPayload payload));
            Assert.Equal(9, payload.score);
            Assert.True(entry.ReceiveExitMessage(typeof(MsgPayload), out object wrapper));
            Assert.Equal("cy", Assert.IsType<Entry<MsgPayload>>(wrapper).EventData.who);

            string log = Capture(() =>
            {
                Assert.False("null".ReceiveExitMessage(out string none));
                Assert.Equal("", none);
                Assert.False("[1,2]".ReceiveExitMessage(typeof(MsgPayload), out object nothing));
                Assert.Null(nothing);
            });
            // Each failed unwrap above logs one error line.
            Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("[Error]")));
            // With the trailing true, a failed unwrap logs nothing.
            Assert.Equal("", Capture(() => Assert.False("{\"EventName\":\"x\"}".ReceiveExitMessage(out MsgPayload _, true))));

            // GetSafetyMessage gives indented JSON, and for a self-referencing object it returns
            // text starting with a fixed prefix and the object's ToString.
            Assert.Contains("\"who\": \"cy\"", payload.GetSafetyMessage());
            var loop = new MsgLoop();
            loop.self = loop;
            Assert.StartsWith("对象 " + loop, loop.GetSafetyMessage());
        }

        [Fact]
        public void CallableTargetsAreRegisteredByMethodNameAndInvokedWithTheirValues()
        {
            var calc = new MsgCalc();
            try
            {
                // A target keeps its arguments for Invoke, TrySetParameters replaces them, and a
                // second registration under the same method name throws.
                AddCallableFunction(new CallableTarget(calc, "Add", 2, 3));
                Assert.Equal(5, Evocation("Add").Invoke());
                Assert.True(Evocation("Add").TrySetParameters(10, 1));
                Assert.Equal(11, Evocation("Add").Invoke());
                Assert.Throws<ArgumentException>(() => AddCallableFunction(new CallableTarget(calc, "Add", 1, 1)));

                // A Type target lets a static method be registered.
                AddCallableFunction(new CallableTarget(typeof(MsgCalc), "Max", 4, 9));
                Assert.Equal(9, Evocation("Max").Invoke());

                var named = new CallableTarget(calc, "Name");
                Assert.Equal("calc", named.Invoke());
                // Name takes no arguments, so one argument is refused.
                Assert.False(named.TrySetParameters("x"));
                // Given types instead of values, the target calls with their defaults, here 0+0.
                Assert.Equal(0, new CallableTarget(calc, "Add", typeof(int), typeof(int)).Invoke());

                Assert.True(RemoveEvocation("Add"));
                Assert.Null(Evocation("Add"));
                Assert.False(TryEvocation("Add", out _));
            }
            finally { RemoveEvocation("Add"); RemoveEvocation("Max"); }
        }
    }
}
