/*
 * Checks the implicit conversions between MacroForm.Rect edges and UnityEngine.Rect, where Top 100
 * becomes y -100 and the width and height come to 200 and 300.
 */
using DranoBex.Runtime.MacroLibrary;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class MacroUtilityFormTests
    {
        [Fact]
        public void WindowRectsConvertToEngineRectsAndBack()
        {
            var window = new MacroForm.Rect { Left = 10, Top = 100, Right = 210, Bottom = 400 };

            UnityEngine.Rect engine = window;
            Assert.Equal(new UnityEngine.Rect(10, -100, 200, 300), engine);

            MacroForm.Rect back = engine;
            Assert.Equal((10, 100, 210, 400), (back.Left, back.Top, back.Right, back.Bottom));

            // Fractions are cut, not rounded: x 5.9 gives Left 5, and y -20.5 gives Top 20.
            MacroForm.Rect cut = new UnityEngine.Rect(5.9f, -20.5f, 50f, 40f);
            Assert.Equal((5, 20, 55, 60), (cut.Left, cut.Top, cut.Right, cut.Bottom));
        }
    }
}
