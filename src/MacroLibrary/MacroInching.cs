namespace DranoBex.Runtime.MacroLibrary {
    /// <summary>
    /// Interpolate from current value towards target value, but will not exceeds at most maxStepDelta per increment
    /// </summary>
    public static class MacroInching {
        public static double LinearTowards(double from, double to, double maxStepDelta) {
            // Example: from 2, to 10, maxStepDelta 3 gives 5; overshoot never happens because the
            // step never exceeds the remaining gap.
            return from + MacroMath.Clamp(to - from, -maxStepDelta, maxStepDelta);
        }

        /// <summary>
        /// Widens to double so the subtraction and clamp run at double precision; the result is
        /// rounded back to float only once.
        /// </summary>
        public static float LinearTowards(float from, float to, float maxStepDelta) {
            return (float)LinearTowards((double)from, (double)to, (double)maxStepDelta);
        }
    }
}
