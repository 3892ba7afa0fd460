/*
 * Checks MacroEnum<T>, a per-enum cache of names, values, order and bounds, and the flag helpers
 * of MacroEnum<T> and the non-generic MacroEnum, against enums declared here. Each cache test uses
 * its own enum, so the call under test is the first to touch that enum's cache and must fill it
 * itself. The flag helpers change an int or an enum through ref, so each expected value follows
 * from the one before it.
 */
using System;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// Declared out of order and with a negative member. The listing puts Minus last, because -2
    /// read as unsigned is the largest, while minEnum and maxEnum compare signed values, so Minus
    /// is the minimum.
    /// </summary>
    public enum UtilityGlyph { Beta = 4, Alpha = 1, Gamma = 16, Minus = -2 }

    [Flags]
    public enum UtilityPerm { None = 0, Read = 1, Write = 2, ReadWrite = 3, Exec = 4 }

    /// <summary>
    /// One and Uno share the value 1: Names keeps both, but NameOf gives the first.
    /// </summary>
    public enum UtilityAlias { One = 1, Uno = 1, Two = 2 }

    /// <summary>
    /// UtilityFirstName and UtilityFirstRename are touched by nothing else, so NameOf and
    /// OverrideName each meet an empty cache.
    /// </summary>
    public enum UtilityFirstName { A = 5, B = 6 }

    public enum UtilityFirstRename { A = 5 }

    public class MacroUtilityEnumTests
    {
        [Fact]
        public void CacheListsNamesValuesOrderAndBoundsOfAnEnum()
        {
            // Values() is the first touch of this enum's cache: it must fill the cache itself.
            Assert.Equal(new[] { UtilityGlyph.Alpha, UtilityGlyph.Beta, UtilityGlyph.Gamma, UtilityGlyph.Minus }, MacroEnum<UtilityGlyph>.Values());
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma", "Minus" }, MacroEnum<UtilityGlyph>.Names());
            Assert.Equal(("Gamma", UtilityGlyph.Gamma), MacroEnum<UtilityGlyph>.Enums().ElementAt(2));
            Assert.Equal(2, MacroEnum<UtilityGlyph>.OrderIndex(UtilityGlyph.Gamma));
            // 7 is not a declared value: OrderIndex answers -1, while NameOf throws.
            Assert.Equal(-1, MacroEnum<UtilityGlyph>.OrderIndex((UtilityGlyph)7));
            Assert.Equal("Beta", MacroEnum<UtilityGlyph>.NameOf(UtilityGlyph.Beta));
            Assert.Throws<IndexOutOfRangeException>(() => MacroEnum<UtilityGlyph>.NameOf((UtilityGlyph)7));
            Assert.Equal(UtilityGlyph.Minus, MacroEnum<UtilityGlyph>.minEnum);
            Assert.Equal(UtilityGlyph.Gamma, MacroEnum<UtilityGlyph>.maxEnum);
            Assert.Equal(4, MacroEnum<UtilityGlyph>.EnumCount);

            // NameOf and OverrideName as the first touch of an enum's cache fill it themselves.
            Assert.Equal("B", MacroEnum<UtilityFirstName>.NameOf(UtilityFirstName.B));
            MacroEnum<UtilityFirstRename>.OverrideName(UtilityFirstRename.A, "Ay");
            Assert.Equal(new[] { "Ay" }, MacroEnum<UtilityFirstRename>.Names());
        }

        [Fact]
        public void FlagsAreDeconstructedAndCheckedAgainstAFilter()
        {
            Assert.Equal(new[] { UtilityPerm.Read, UtilityPerm.Exec }, MacroEnum<UtilityPerm>.DeconstructionEnum(UtilityPerm.Read | UtilityPerm.Exec));

            var all = UtilityPerm.ReadWrite | UtilityPerm.Exec;
            // CheckEnum asks for every bit of the filter: 7 holds 5, 4 lacks bit 1, and the empty
            // filter None gives false.
            Assert.True(MacroEnum<UtilityPerm>.CheckEnum(all, UtilityPerm.Read | UtilityPerm.Exec));
            Assert.False(MacroEnum<UtilityPerm>.CheckEnum(UtilityPerm.Exec, UtilityPerm.Read | UtilityPerm.Exec));
            Assert.False(MacroEnum<UtilityPerm>.CheckEnum(all, UtilityPerm.None));
            Assert.True(MacroEnum.CheckEnum(all, UtilityPerm.Write));
            // Read (1) lacks the Write bit of ReadWrite (3).
            Assert.False(MacroEnum.CheckEnum(UtilityPerm.Read, UtilityPerm.ReadWrite));
        }

        [Fact]
        public void FlagsAreSetResetAndFlippedInAnInt()
        {
            int t = 0;
            // SetEnum ORs into the int: 0 | 1 | 4 = 5, then 5 | 2 = 7. ResetEnum clears bits: 7 &
            // ~3 = 4.
            MacroEnum<UtilityPerm>.SetEnum(ref t, UtilityPerm.Read, UtilityPerm.Exec);
            Assert.Equal(5, t);
            MacroEnum<UtilityPerm>.SetEnum(ref t, UtilityPerm.Write);
            Assert.Equal(7, t);
            MacroEnum<UtilityPerm>.ResetEnum(ref t, UtilityPerm.Read, UtilityPerm.Write);
            Assert.Equal(4, t);
            MacroEnum<UtilityPerm>.ResetEnum(ref t, UtilityPerm.Exec);
            Assert.Equal(0, t);
            // The flags are joined before toggling: 3 | 2 = 3, so 0 ^ 3 = 3; toggling each flag in
            // turn would give 1.
            MacroEnum<UtilityPerm>.FlipEnum(ref t, UtilityPerm.ReadWrite, UtilityPerm.Write);
            Assert.Equal(3, t);
            MacroEnum<UtilityPerm>.FlipEnum(ref t, UtilityPerm.Read);
            Assert.Equal(2, t);
        }

        [Fact]
        public void FlagsAreSetResetSwitchedAndFlippedInAnEnum()
        {
            var p = UtilityPerm.Read;
            MacroEnum.SetEnum(ref p, UtilityPerm.Exec);
            Assert.Equal(UtilityPerm.Read | UtilityPerm.Exec, p);
            // Resetting ReadWrite clears bits 1 and 2 at once. The switch then sets Write (6) or
            // clears Exec (2), and flipping 3 turns 2 into 1.
            MacroEnum.ResetEnum(ref p, UtilityPerm.ReadWrite);
            Assert.Equal(UtilityPerm.Exec, p);
            MacroEnum.SwitchEnum(ref p, true, UtilityPerm.Write);
            Assert.Equal(UtilityPerm.Write | UtilityPerm.Exec, p);
            MacroEnum.SwitchEnum(ref p, false, UtilityPerm.Exec);
            Assert.Equal(UtilityPerm.Write, p);
            MacroEnum.FlipEnum(ref p, UtilityPerm.ReadWrite);
            Assert.Equal(UtilityPerm.Read, p);
        }

        [Fact]
        public void AliasedValuesAndLongFlagsAreHandled()
        {
            Assert.Equal(new[] { "One", "Uno", "Two" }, MacroEnum<UtilityAlias>.Names());
            Assert.Equal("One", MacroEnum<UtilityAlias>.NameOf(UtilityAlias.Uno));

            var cast = TypeCast.IsClass;
            MacroEnum.SetEnum(ref cast, TypeCast.IsPrimitive);
            Assert.True(MacroEnum.CheckEnum(cast, TypeCast.IsClass | TypeCast.IsPrimitive));
            // IsArray was not set, so the flip sets it; resetting IsClass then leaves the other
            // two.
            MacroEnum.FlipEnum(ref cast, TypeCast.IsArray);
            MacroEnum.ResetEnum(ref cast, TypeCast.IsClass);
            Assert.Equal(TypeCast.IsPrimitive | TypeCast.IsArray, cast);
        }
    }
}
