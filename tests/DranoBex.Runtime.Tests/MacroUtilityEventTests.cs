/*
 * Checks InvokeConservative, which runs a delegate unless a run of the same delegate is already
 * under way. It tracks this with a flag per delegate in the static MacroEvent.DelegateFlagSet, or
 * with a bit of the caller's int in the register overloads.
 */
using System;
using DranoBex.Runtime.MacroLibrary;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class MacroUtilityEventTests
    {
        [Fact]
        public void ConservativeInvokeRunsEveryHandlerOnceAndRefusesReentry()
        {
            int first = 0, second = 0;
            bool? reentered = null, other = null;
            Action onEvent = null;
            // The handler calls its own delegate in the middle of the run: that call returns
            // false, and both handlers still run once.
            onEvent = () => { first++; reentered = onEvent.InvokeConservative(); };
            onEvent += () => { second++; other = new Action(() => second += 100).InvokeConservative(); };

            Assert.True(onEvent.InvokeConservative());
            Assert.Equal((1, 101), (first, second));
            Assert.False(reentered);
            Assert.True(other); // each delegate has its own flag: another Action runs inside this one
            Assert.False(MacroEvent.DelegateFlagSet[onEvent.GetDelegateFullName()]);

            Assert.True(onEvent.InvokeConservative());
            Assert.Equal((2, 202), (first, second));
            // A null delegate returns false instead of throwing.
            Assert.False(((Action)null).InvokeConservative());
        }

        [Fact]
        public void AThrowingHandlerLeavesTheFlagSetUntilFixed()
        {
            int runs = 0;
            Action failing = () => { runs++; throw new InvalidOperationException("boom"); };
            try
            {
                Assert.Throws<InvalidOperationException>(() => failing.InvokeConservative());
                // The exception left the flag set, so this call refuses without running.
                // FixDelegateFlag clears the flag, and the finally clears it too, because the flag
                // set outlives the test.
                Assert.False(failing.InvokeConservative());
                Assert.Equal(1, runs);
                failing.FixDelegateFlag();
                Assert.Throws<InvalidOperationException>(() => failing.InvokeConservative());
                Assert.Equal(2, runs);
            }
            finally { failing.FixDelegateFlag(); }
        }

        [Fact]
        public void RegisterBitGuardsTheEventWhileItRuns()
        {
            int register = 0b100, runs = 0, seen = -1;
            bool? reentered = null;
            Action guarded = null;
            // Bit 2 of 0b100 is set, so index 2 refuses. Index 0 is free: it is set to 0b101
            // during the run, refuses the nested call and is cleared afterwards.
            guarded = () => { runs++; seen = register; reentered = guarded.InvokeConservative(0, ref register); };

            Assert.False(guarded.InvokeConservative(2, ref register));
            Assert.Equal(0, runs);
            Assert.True(guarded.InvokeConservative(0, ref register));
            Assert.Equal((1, 0b101, false, 0b100), (runs, seen, reentered.Value, register));

            string got = null;
            Action<string> typed = s => got = s;
            Assert.True(typed.InvokeConservative("x", 3, ref register));
            Assert.Equal(("x", 0b100), (got, register));
            // Setting bit 3 by hand blocks the typed overload, and its argument never arrives.
            register |= 1 << 3;
            Assert.False(typed.InvokeConservative("y", 3, ref register));
            Assert.Equal("x", got);
        }
    }
}
