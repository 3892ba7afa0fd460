/*
 * Checks the stepping helper LinearTowards, the Vector3Int extension arithmetic with its rounding
 * rules, the float-to-int conversions, the index-range checks and the Greek letter lists. Each
 * mixed int and float operation on Vector3Int shown here truncates toward zero. Floor2Int,
 * Ceil2Int and Round2Int each choose their rounding explicitly.
 */
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class GeometryStepTests
    {
        [Fact]
        public void LinearTowardsStepsAtMostTheDeltaAndNeverOvershoots()
        {
            // 2 + 3 = 5 is still short of 10, so the full step is taken.
            Assert.Equal(5, MacroInching.LinearTowards(2.0, 10.0, 3.0));
            // 8 + 3 would pass 10, so the result stops on the target.
            Assert.Equal(10, MacroInching.LinearTowards(8.0, 10.0, 3.0));
            // Stepping downward subtracts the delta: 10 - 3 = 7.
            Assert.Equal(7, MacroInching.LinearTowards(10.0, 2.0, 3.0));
            // The step of 1 exceeds the gap of 0.1, so the target itself is returned and compares
            // exactly.
            Assert.Equal(0.2f, MacroInching.LinearTowards(0.1f, 0.2f, 1f));
            Assert.Equal(-0.5f, MacroInching.LinearTowards(0f, -4f, 0.5f));
        }

        [Fact]
        public void Vector3IntArithmeticAndMinMax()
        {
            var a = new Vector3Int(7, -7, 8);
            Assert.Equal(new Vector3Int(8, -5, 11), a.Add(new Vector3Int(1, 2, 3)));
            // 7.6, -6.4 and 8.6 become 7, -6 and 8, rounding toward zero; flooring would have
            // given -7.
            Assert.Equal(new Vector3Int(7, -6, 8), a.Add(new Vector3(0.6f, 0.6f, 0.6f)));
            Assert.Equal(new Vector3Int(9, -5, 10), a.Add(2));
            Assert.Equal(new Vector3Int(6, -9, 5), a.Sub(new Vector3Int(1, 2, 3)));
            // -7.5 becomes -7, not -8.
            Assert.Equal(new Vector3Int(6, -7, 7), a.Sub(new Vector3(0.5f, 0.5f, 0.5f)));
            Assert.Equal(new Vector3Int(5, -9, 6), a.Sub(2));
            Assert.Equal(new Vector3Int(7, -14, 24), a.Mul(new Vector3Int(1, 2, 3)));
            // 10.5 and -10.5 become 10 and -10.
            Assert.Equal(new Vector3Int(10, -10, 4), a.Mul(new Vector3(1.5f, 1.5f, 0.5f)));
            Assert.Equal(new Vector3Int(-14, 14, -16), a.Mul(-2));
            // This is integer division per component: 7 / 2 = 3, -7 / 2 = -3 and 8 / 3 = 2.
            Assert.Equal(new Vector3Int(3, -3, 2), a.Div(new Vector3Int(2, 2, 3)));
            // 7 / 2.5 = 2.8 becomes 2, and -2.8 becomes -2.
            Assert.Equal(new Vector3Int(2, -2, 16), a.Div(new Vector3(2.5f, 2.5f, 0.5f)));
            Assert.Equal(new Vector3Int(3, -3, 4), a.Div(2));
            Assert.Equal(new Vector3Int(-7, 7, -8), a.Negative());
            // Min and Max work per component.
            Assert.Equal(new Vector3Int(1, -7, 8), a.Min(new Vector3Int(1, 0, 9)));
            Assert.Equal(new Vector3Int(7, 0, 9), a.Max(new Vector3Int(1, 0, 9)));
        }

        [Fact]
        public void FloorCeilRoundAndIndexChecks()
        {
            Assert.Equal(new Vector3Int(1, -1, -2), new Vector3(1.5f, -0.5f, -2f).Floor2Int());
            Assert.Equal(new Vector3Int(2, 0, 2), new Vector3(1.2f, -0.5f, 2f).Ceil2Int());
            // Halves go to the even neighbour, so 1.5 and 2.5 both become 2, while -1.6 rounds to
            // -2.
            Assert.Equal(new Vector3Int(2, 2, -2), new Vector3(1.5f, 2.5f, -1.6f).Round2Int());

            Assert.True(new Vector3Int(0, 0, 0).IsValid());
            // A negative component makes the vector invalid.
            Assert.False(new Vector3Int(0, -1, 0).IsValid());
            var max = new Vector3Int(2, 3, 4);
            Assert.True(new Vector3Int(1, 2, 3).IsInIndexRange(max));
            Assert.True(new Vector3Int(0, 0, 0).IsInIndexRange(max));
            // The upper bound is exclusive: x 2 is out of range for a size of 2.
            Assert.False(new Vector3Int(2, 0, 0).IsInIndexRange(max));
            Assert.False(new Vector3Int(0, -1, 0).IsInIndexRange(max));
        }

        [Fact]
        public void GreekLettersComeAsSymbolEnglishAndChineseLists()
        {
            var symbols = GreekLetteList.GreekLetteCharacters().ToArray();
            var english = GreekLetteList.GreekLetteEnglishNames().ToArray();
            var chinese = GreekLetteList.GreekLetteChineseNames().ToArray();
            // The three lists run in parallel, with 24 entries each, matched by index.
            Assert.Equal(24, symbols.Length);
            Assert.Equal(24, english.Length);
            Assert.Equal(24, chinese.Length);
            Assert.Equal(new[] { "Α", "Alpha", "阿尔法" }, new[] { symbols[0], english[0], chinese[0] });
            Assert.Equal(new[] { "Ω", "Omega", "欧米伽" }, new[] { symbols[23], english[23], chinese[23] });
            // Each symbol's first character lies in the capital Greek range from Alpha to Omega.
            Assert.All(symbols, s => Assert.InRange(s[0], 'Α', 'Ω'));
        }
    }
}
