/*
 * Easing curves that map a progress value k, normally 0 to 1, to a value that starts at 0 and ends
 * at 1. The Back and Elastic curves overshoot those bounds in between. In curves accelerate from 0
 * and Out curves decelerate into 1. Most InOut curves double k, use the In shape for the first
 * half and the Out shape for the second, and scale each half by 0.5. SwitchEasing picks a curve by
 * EasingMode, and its float and int overloads compute in double and convert back.
 */
using System;
using UnityEngine;
using DranoBex.Runtime.Type;

namespace DranoBex.Runtime.MacroLibrary {
    public static class MacroSmooth {
        #region Easing functions

        public static double Linear(double k)
        {
            return k;
        }

        public static double QuadraticIn(double k)
        {
            return k * k;
        }

        public static double QuadraticOut(double k)
        {
            return k * (2 - k);
        }

        public static double QuadraticInOut(double k)
        {
            // Example k = 0.75: k becomes 1.5, so the second branch runs with --k = 0.5, giving
            // -0.5 * (0.5 * -1.5 - 1) = 0.875.
            if ((k *= 2) < 1)
            {
                return 0.5 * k * k;
            }
            return -0.5 * (--k * (k - 2) - 1);
        }

        public static double CubicIn(double k)
        {
            return k * k * k;
        }

        public static double CubicOut(double k)
        {
            // Pre-decrement shifts k to k - 1 before cubing: k = 0.5 gives -0.125 + 1 = 0.875.
            return --k * k * k + 1;
        }

        public static double CubicInOut(double k)
        {
            if ((k *= 2) < 1)
            {
                return 0.5 * k * k * k;
            }
            // k -= 2 moves the second half to -1..0: k = 0.75 becomes 1.5 then -0.5, giving 0.5 *
            // (-0.125 + 2) = 0.9375.
            return 0.5 * ((k -= 2) * k * k + 2);
        }

        public static double QuarticIn(double k)
        {
            return k * k * k * k;
        }

        public static double QuarticOut(double k)
        {
            // Subtracts (k - 1)^4 from 1: k = 0.5 gives 1 - 0.0625 = 0.9375.
            return 1 - (--k * k * k * k);
        }

        public static double QuarticInOut(double k)
        {
            if ((k *= 2) < 1)
            {
                return 0.5 * k * k * k * k;
            }
            return -0.5 * ((k -= 2) * k * k * k - 2);
        }

        public static double QuinticIn(double k)
        {
            return k * k * k * k * k;
        }

        public static double QuinticOut(double k)
        {
            return --k * k * k * k * k + 1;
        }

        public static double QuinticInOut(double k)
        {
            if ((k *= 2) < 1)
            {
                return 0.5 * k * k * k * k * k;
            }
            return 0.5 * ((k -= 2) * k * k * k * k + 2);
        }

        public static double SinusoidalIn(double k)
        {
            return 1 - Math.Cos(k * Math.PI / 2);
        }

        public static double SinusoidalOut(double k)
        {
            return Math.Sin(k * Math.PI / 2);
        }

        public static double SinusoidalInOut(double k)
        {
            // One half cosine wave spans the whole range without doubling k, so k = 0.5 gives
            // exactly 0.5.
            return 0.5 * (1 - Math.Cos(Math.PI * k));
        }

        public static double ExponentialIn(double k)
        {
            // 1024 is 2^10, so this is 2^(10(k - 1)). k = 0 is special-cased because the formula
            // gives 1/1024 there. k = 0.5 gives 1/32.
            return k == 0 ? 0 : Math.Pow(1024, k - 1);
        }

        public static double ExponentialOut(double k)
        {
            // k = 1 is special-cased because 1 - 2^-10 would stop short of 1.
            return k == 1 ? 1 : 1 - Math.Pow(2, -10 * k);
        }

        public static double ExponentialInOut(double k)
        {
            if (k == 0)
            {
                return 0;
            }
            if (k == 1)
            {
                return 1;
            }
            if ((k *= 2) < 1)
            {
                return 0.5 * Math.Pow(1024, k - 1);
            }
            return 0.5 * (-Math.Pow(2, -10 * (k - 1)) + 2);
        }

        public static double CircularIn(double k)
        {
            // Math.Sqrt of a negative number returns NaN, so k outside -1..1 gives NaN.
            return 1 - Math.Sqrt(1 - k * k);
        }

        public static double CircularOut(double k)
        {
            return Math.Sqrt(1 - (--k * k));
        }

        public static double CircularInOut(double k)
        {
            if ((k *= 2) < 1)
            {
                return -0.5 * (Math.Sqrt(1 - k * k) - 1);
            }
            return 0.5 * (Math.Sqrt(1 - (k -= 2) * k) + 1);
        }

        public static double ElasticIn(double k)
        {
            double s;

            double a = 0.1;
            double p = 0.4;

            if (k == 0) return 0;
            if (k == 1) return 1;
            if (a != 0 || a < 1)
            {
                a = 1;
                s = p / 4;
            }
            else
                s = p * Math.Asin(1 / a) / (2 * Math.PI);

            // k -= 1 inside the expression makes the envelope 2^(10(k - 1)), which grows to 1 at
            // the end, and p = 0.4 is the sine period. With s = 0.1, k = 0.5 gives 2^-5 * sin(-3π)
            // = 0.
            return -(a *
                     Math.Pow(2, 10 * (k -= 1)) *
                     Math.Sin((k - s) * (2 * Math.PI) / p));
        }

        public static double ElasticOut(double k)
        {
            double s;

            double a = 0.1;
            double p = 0.4;

            if (k == 0) return 0;
            if (k == 1) return 1;
            if (a != 0 || a < 1)
            {
                a = 1;
                s = p / 4;
            }
            else
                s = p * Math.Asin(1 / a) / (2 * Math.PI);

            // The 2^(-10k) envelope shrinks the oscillation around 1: k = 0.5 gives 1/32 * sin(2π)
            // + 1 = 1.
            return (a * Math.Pow(2, -10 * k) *
                    Math.Sin((k - s) * (2 * Math.PI) / p) + 1);
        }

        public static double ElasticInOut(double k)
        {
            double s;

            double a = 0.1;
            double p = 0.4;

            if (k == 0) return 0;
            if (k == 1) return 1;
            if (a != 0 || a < 1)
            {
                a = 1;
                s = p / 4;
            }
            else
                s = p * Math.Asin(1 / a) / (2 * Math.PI);

            // Both halves shift the doubled k by 1 and use the same envelope and sine, each halved
            // so they meet at 0.5.
            if ((k *= 2) < 1)
                return -0.5 * (a * Math.Pow(2, 10 * (k -= 1)) *
                               Math.Sin((k - s) * (2 * Math.PI) / p));
            return a * Math.Pow(2, -10 * (k -= 1)) *
                   Math.Sin((k - s) * (2 * Math.PI) / p) * 0.5 + 1;
        }

        public static double BackIn(double k)
        {
            double s = 1.70158;
            // s sets how far the curve dips below 0 before rising: k = 0.5 gives 0.25 * (1.35079 -
            // 1.70158) ≈ -0.0877.
            return k * k * ((s + 1) * k - s);
        }

        public static double BackOut(double k)
        {
            double s = 1.70158;
            return --k * k * ((s + 1) * k + s) + 1;
        }

        public static double BackInOut(double k)
        {
            // The 1.525 factor enlarges the overshoot constant for the half-width curves.
            double s = 1.70158 * 1.525;
            if ((k *= 2) < 1)
                return 0.5 * (k * k * ((s + 1) * k - s));
            return 0.5 * ((k -= 2) * k * ((s + 1) * k + s) + 2);
        }

        public static double BounceIn(double k)
        {
            // Mirrors BounceOut in both axes, so the bounces happen at the start.
            return 1 - BounceOut(1 - k);
        }

        public static double BounceOut(double k)
        {
            // 7.5625 is 2.75 squared, so each branch equals (2.75k - c)^2 plus an offset. The
            // first reaches 1 at k = 1/2.75, and the later, smaller parabolas have minimums at
            // 0.75, 0.9375 and 0.984375. k = 1 gives 0.125^2 + 0.984375 = 1.
            if (k < (1 / 2.75))
            {
                return 7.5625 * k * k;
            }
            if (k < (2 / 2.75))
            {
                return 7.5625 * (k -= (1.5 / 2.75)) * k + 0.75;
            }
            if (k < (2.5 / 2.75))
            {
                return 7.5625 * (k -= (2.25 / 2.75)) * k + 0.9375;
            }
            else
                return 7.5625 * (k -= (2.625 / 2.75)) * k + 0.984375;
        }

        public static double BounceInOut(double k)
        {
            // BounceIn on the first half and BounceOut on the second, each compressed to half
            // width and half height.
            if (k < 0.5)
                return BounceIn(k * 2) * 0.5;
            return BounceOut(k * 2 - 1) * 0.5 + 0.5;
        }

        #endregion

        public static float SwitchEasing(this float k, EasingMode mode)
        {
            // Computes in double and narrows back to float.
            return (float)SwitchEasing((double)k, mode);
        }

        public static int SwitchEasing(this int k, int min, int max, EasingMode mode)
        {
            // The eased value is scaled by max - min and offset by min, then the int cast
            // truncates toward zero. With min 0, max 10 and an eased value of 0.875 the result is
            // 8.
            return (int)(SwitchEasing((double)MacroMath.LinearStep(min, max, k), mode) * (max - min) + min);
        }

        public static double SwitchEasing(this double k, EasingMode mode)
        {
            switch (mode)
            {
                case EasingMode.Linear: return Linear(k);
                case EasingMode.QuadraticIn: return QuadraticIn(k);
                case EasingMode.QuadraticOut: return QuadraticOut(k);
                case EasingMode.QuadraticInOut: return QuadraticInOut(k);
                case EasingMode.CubicIn: return CubicIn(k);
                case EasingMode.CubicOut: return CubicOut(k);
                case EasingMode.CubicInOut: return CubicInOut(k);
                case EasingMode.QuarticIn: return QuarticIn(k);
                case EasingMode.QuarticOut: return QuarticOut(k);
                case EasingMode.QuarticInOut: return QuarticInOut(k);
                case EasingMode.QuinticIn: return QuinticIn(k);
                case EasingMode.QuinticOut: return QuinticOut(k);
                case EasingMode.QuinticInOut: return QuinticInOut(k);
                case EasingMode.SinusoidalIn: return SinusoidalIn(k);
                case EasingMode.SinusoidalOut: return SinusoidalOut(k);
                case EasingMode.SinusoidalInOut: return SinusoidalInOut(k);
                case EasingMode.ExponentialIn: return ExponentialIn(k);
                case EasingMode.ExponentialOut: return ExponentialOut(k);
                case EasingMode.ExponentialInOut: return ExponentialInOut(k);
                case EasingMode.CircularIn: return CircularIn(k);
                case EasingMode.CircularOut: return CircularOut(k);
                case EasingMode.CircularInOut: return CircularInOut(k);
                case EasingMode.ElasticIn: return ElasticIn(k);
                case EasingMode.ElasticOut: return ElasticOut(k);
                case EasingMode.ElasticInOut: return ElasticInOut(k);
                case EasingMode.BackIn: return BackIn(k);
                case EasingMode.BackOut: return BackOut(k);
                case EasingMode.BackInOut: return BackInOut(k);
                case EasingMode.BounceIn: return BounceIn(k);
                case EasingMode.BounceOut: return BounceOut(k);
                case EasingMode.BounceInOut: return BounceInOut(k);
                // An EasingMode with no case falls back to the identity curve.
                default: return Linear(k);
            }
        }
    }

}
