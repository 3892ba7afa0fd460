/*
 * Tests the per-frame key state machine in MacroKey. Each call feeds this frame's key state into a
 * KfsStyle, which holds the press history and returns a KeyFlippingStampSheet of flags and events.
 * Long press and double click are measured in real elapsed time, so the tests sleep Hold
 * milliseconds to cross the 0.4 s long-press limit. The position and offset variants also track
 * movement and turn it into drag and drop. Styles are cached per key, and each style keeps its own
 * history.
 */
using System.Collections.Generic;
using System.Threading;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;
using static DranoBex.Runtime.MacroLibrary.MacroKey;

namespace DranoBex.Runtime.Tests
{
    public class MacroLibraryKeyTests
    {
        // Long press after 0.4 s, double click within 0.8 s; quick steps take far less.
        static KfsStyle Style() => new KfsStyle { LongPressedTime = 0.4f, DoubleClickTime = 0.8f };
        /// <summary>
        /// 500 ms is past the 0.4 s long-press time but inside the 0.8 s double-click window.
        /// </summary>
        const int Hold = 500;

        /// <summary>
        /// Lists the set flags in a fixed order joined with "+", so one string check covers every
        /// flag. An empty string means none is set.
        /// </summary>
        static string Flags(KeyFlippingStampSheet s)
        {
            var f = new List<string>();
            if (s.IsPressed) f.Add("Pressed");
            if (s.IsReleased) f.Add("Released");
            if (s.IsDoubleClick) f.Add("Double");
            if (s.IsFirstLongPressed) f.Add("FirstLong");
            if (s.IsLongPressedState) f.Add("Long");
            if (s.IsLongReleased) f.Add("LongReleased");
            if (s.IsChangeDraggingFromLongPressed) f.Add("LongToDrag");
            if (s.IsBeginDragging) f.Add("BeginDrag");
            if (s.IsDragging) f.Add("Drag");
            if (s.IsDropping) f.Add("Drop");
            return string.Join("+", f);
        }

        static string Step(bool key, KfsStyle style) => Flags(key.InsertKeyStateByCrossMotionExtraTime(style));
        /// <summary>
        /// Movement is given on the X axis only.
        /// </summary>
        static string Step(bool key, KfsStyle style, float x) => Flags(key.InsertKeyStateByCrossMotionWithPositionTriggle(style, new Vector3(x, 0, 0)));

        [Fact]
        public void PerFrameKeyStateGivesClickDoubleClickLongPressAndRelease()
        {
            var style = Style();
            var events = new List<string>();
            // Handlers added to this first sheet fire on later steps, so every step for a style
            // returns the same sheet.
            var sheet = false.InsertKeyStateByCrossMotionExtraTime(style);
            sheet.OnKeyPressed += () => events.Add("press");
            sheet.OnKeyDoubleClick += () => events.Add("double");
            sheet.OnKeyFirstLongPressed += () => events.Add("long");
            sheet.OnKeyLongReleased += () => events.Add("long-up");

            // Trace: press, hold briefly, release, then press again within the double window. The
            // second press shows Double, not Pressed, and raises only the double event.
            Assert.Equal("Pressed", Step(true, style));
            Assert.Equal("", Step(true, style));
            Assert.Equal("Released", Step(false, style));
            Assert.Equal("Double", Step(true, style));
            Assert.Equal("Released", Step(false, style));

            // Idle past the shorter window drops the history, so the next press is a fresh one.
            Thread.Sleep(Hold);
            // After the idle step, the next press counts as a first press again.
            Assert.Equal("", Step(false, style));
            Assert.Equal("Pressed", Step(true, style));
            Thread.Sleep(Hold);
            // Held past 0.4 s, the first frame over the limit flags FirstLong and Long, and later
            // frames flag only Long. Release then gives LongReleased instead of Released.
            Assert.Equal("FirstLong+Long", Step(true, style));
            Assert.Equal("Long", Step(true, style));
            Assert.Equal("LongReleased", Step(false, style));
            Assert.Equal("Pressed", Step(true, style));

            // No handler is attached for plain release, so releases add nothing here.
            Assert.Equal(new[] { "press", "double", "press", "long", "long-up", "press" }, events);
        }

        [Fact]
        public void PositionModeTurnsMovementIntoDragAndDrop()
        {
            var quick = Style();
            Assert.Equal("Pressed", Step(true, quick, 0));
            // A move of 0.5 stays under the drag threshold; the move to 5 starts dragging and sets
            // Long even before the hold time.
            Assert.Equal("", Step(true, quick, 0.5f));
            Assert.Equal("Long+BeginDrag+Drag", Step(true, quick, 5));
            Assert.Equal("Long+Drag", Step(true, quick, 6));
            // Released before the hold time, a drag still drops.
            Assert.Equal("Drop", Step(false, quick, 6));

            // A drag that goes on past the hold time is not restarted.
            var slow = Style();
            Assert.Equal("Pressed", Step(true, slow, 0));
            Assert.Equal("Long+BeginDrag+Drag", Step(true, slow, 5));
            Thread.Sleep(Hold);
            // Once dragging, passing the hold time does not add FirstLong.
            Assert.Equal("Long+Drag", Step(true, slow, 6));
            Assert.Equal("Drop", Step(false, slow, 6));

            var held = Style();
            Assert.Equal("Pressed", Step(true, held, 0));
            Thread.Sleep(Hold);
            Assert.Equal("FirstLong+Long", Step(true, held, 0));
            // After a long press, the first move only flags LongToDrag, and dragging begins on the
            // next move.
            Assert.Equal("Long+LongToDrag", Step(true, held, 5));
            Assert.Equal("Long+LongToDrag+BeginDrag+Drag", Step(true, held, 6));
            Assert.Equal("Long+LongToDrag+Drag", Step(true, held, 7));
            // Release ends both states at once, and the frame after shows nothing.
            Assert.Equal("LongReleased+Drop", Step(false, held, 7));
            Assert.Equal("", Step(false, held, 7));

            // Offsets add up: three moves of 0.4 pass a threshold of 1 on the third.
            var offset = Style();
            var sheet = true.InsertKeyStateByCrossMotionWithOffsetTriggle(offset, Vector3.zero, 1f);
            Assert.True(sheet.IsPressed);
            Assert.Equal("", Flags(true.InsertKeyStateByCrossMotionWithOffsetTriggle(offset, new Vector3(0.4f, 0, 0), 1f)));
            Assert.Equal("", Flags(true.InsertKeyStateByCrossMotionWithOffsetTriggle(offset, new Vector3(0.4f, 0, 0), 1f)));
            Assert.Equal("Long+BeginDrag+Drag", Flags(true.InsertKeyStateByCrossMotionWithOffsetTriggle(offset, new Vector3(0.4f, 0, 0), 1f)));
            // PointPosition adds up the offsets to 1.2, while PointOffset keeps only the last one.
            Assert.Equal(new Vector3(1.2f, 0, 0), sheet.PointPosition);
            Assert.Equal(new Vector3(0.4f, 0, 0), sheet.PointOffset);
        }

        [Fact]
        public void StylesAreSharedPerKeyAndEachStyleKeepsItsOwnHistory()
        {
            // AsKfsStyle gives back the same cached style for a key, named after the key or after
            // the string it was made from.
            var style = KeyCode.Q.AsKfsStyle();
            Assert.Same(style, KeyCode.Q.AsKfsStyle());
            Assert.Equal("Q", style.DebugMessageName);
            Assert.Equal("custom-key", "custom-key".AsKfsStyle().DebugMessageName);

            var a = Style();
            var b = Style();
            Assert.Equal("Pressed", Step(true, a));
            // b has its own history, so a's press does not show up when b releases.
            Assert.Equal("", Step(false, b));
            Assert.Equal("Released", Step(false, a));
            Assert.Throws<System.ArgumentNullException>(() => true.InsertKeyStateByCrossMotionExtraTime(null));
        }

        [Fact]
        public void ImguiChecksReadTheCurrentEventAndPointsAreRelativeToARect()
        {
            EngineHost.Boot();
            var previous = Event.current;
            try
            {
                // These checks read only the type, button or key code of Event.current, which the
                // finally block restores.
                Event.current = new Event { type = EventType.MouseDown, button = 1 };
                Assert.True(GetMouseDown(1));
                Assert.False(GetMouseDown(0));
                Assert.False(GetMouseUp(1));
                Event.current = new Event { type = EventType.KeyUp, keyCode = KeyCode.Space };
                Assert.True(GetKeyUp(KeyCode.Space));
                Assert.False(GetKeyDown(KeyCode.Space));
                Assert.False(GetKeyUp(KeyCode.E));
            }
            finally { Event.current = previous; }

            var rect = new GameObject("Panel", typeof(RectTransform)).GetComponent<RectTransform>();
            // With the default centred pivot, the 200 by 100 rect spans from the origin to
            // (200,100). The point (130,70) lies (30,20) from the centre. The normalized value
            // divides by the size: 30/200=0.15 and 20/100=0.2.
            rect.sizeDelta = new Vector2(200, 100);
            rect.position = new Vector3(100, 50, 0);
            Assert.True(rect.GetRectangleRelativelyPoint(new Vector3(130, 70, 0), out var local));
            Assert.Equal(new Vector2(30, 20), local);
            Assert.True(rect.GetRectangleRelativelyPointNormalized(new Vector3(130, 70, 0), out var normalized));
            Assert.Equal(new Vector2(0.15f, 0.2f), normalized);
            // Measured from the lower-left corner, which here sits at the origin, the origin maps
            // to zero.
            Assert.True(rect.GetRectangleRelativelyPointOnZero(Vector3.zero, null, out var fromCorner));
            Assert.Equal(Vector2.zero, fromCorner);

            // Turned 90 degrees about Y, the rect is seen edge-on, so the point cannot be mapped:
            // the call returns false with zero.
            rect.rotation = Quaternion.Euler(0, 90, 0);
            Assert.False(rect.GetRectangleRelativelyPointNormalized(new Vector3(130, 70, 0), out normalized));
            Assert.Equal(Vector2.zero, normalized);
        }
    }
}
