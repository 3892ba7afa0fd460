/*
 * Checks MacroCecil.CallsBaseMethod, which looks at whether an override calls its base version.
 * The step classes cover an override that calls base, one that calls another method instead, one
 * whose base is inherited through a middle class, and a nested type. One overload takes a Type;
 * the other takes an assembly path and a full type name.
 */
using DranoBex.Runtime.MacroLibrary;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class UtilityBaseStep
    {
        public int calls;
        public virtual void Run() => calls++;
        public virtual void Other() => calls += 10;
    }

    public class UtilityCallingStep : UtilityBaseStep
    {
        public override void Run() { base.Run(); calls++; }
    }

    /// <summary>
    /// Run does not call base.Run, but Other does call base.Other.
    /// </summary>
    public class UtilitySkippingStep : UtilityBaseStep
    {
        public override void Run() { Other(); }
        public override void Other() { base.Other(); }
    }

    /// <summary>
    /// Declares no members, so UtilityLeafStep's base.Run reaches UtilityBaseStep.Run through this
    /// class.
    /// </summary>
    public class UtilityMiddleStep : UtilityBaseStep { }

    public class UtilityLeafStep : UtilityMiddleStep
    {
        public override void Run() { base.Run(); }
    }

    public class MacroUtilityCecilTests
    {
        /// <summary>
        /// Nested inside the test class; the check below returns false for it even though its Run
        /// calls base.
        /// </summary>
        public class NestedCallingStep : UtilityBaseStep
        {
            public override void Run() { base.Run(); }
        }

        [Fact]
        public void CallsBaseMethodTellsWhetherAnOverrideCallsItsBase()
        {
            Assert.True(MacroCecil.CallsBaseMethod(typeof(UtilityCallingStep), "Run"));
            Assert.False(MacroCecil.CallsBaseMethod(typeof(UtilitySkippingStep), "Run"));
        }

        [Fact]
        public void CallsBaseMethodFollowsTheBaseChainOfATopLevelType()
        {
            var path = typeof(UtilitySkippingStep).Assembly.Location;
            // The first call asks about Other calling the base Other and succeeds. The second asks
            // about Run calling Other, which UtilityCallingStep.Run never does, so it returns
            // false.
            Assert.True(MacroCecil.CallsBaseMethod(path, typeof(UtilitySkippingStep).FullName, "Other", "Other"));
            Assert.False(MacroCecil.CallsBaseMethod(path, typeof(UtilityCallingStep).FullName, "Run", "Other"));
            Assert.True(MacroCecil.CallsBaseMethod(typeof(UtilityLeafStep), "Run"));
            Assert.False(MacroCecil.CallsBaseMethod(typeof(NestedCallingStep), "Run"));
            // An unknown method name gives false.
            Assert.False(MacroCecil.CallsBaseMethod(typeof(UtilityCallingStep), "Missing"));
        }
    }
}
