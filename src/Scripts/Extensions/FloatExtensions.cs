/*
 * Rounds floats to decimal places or to intervals, and compares them within a tolerance.
 */
using System;

namespace BravoNo {
    public static class FloatExtensions {
        const float TOLERANCE = 0.00001f;

        public static float Round(this float self, int digits) {
            // Halves round away from zero: 2.5f.Round(0) is 3, where Math.Round's default would
            // give 2.
            return (float)Math.Round(self, digits, MidpointRounding.AwayFromZero);
        }

        public static float Floor(this float self, int digits) {
            double factor = Math.Pow(10, digits);
            // Rounding the scaled value to 2 places first strips float error before the floor:
            // 0.29f scaled by 100 is about 28.99999917 as a double, which would floor to 28 but
            // rounds to 29 first, so the result is 0.29.
            return (float)(Math.Floor(Math.Round(self * factor, 2)) / factor);
        }

        public static float Ceil(this float self, int digits) {
            double factor = Math.Pow(10, digits);
            return (float)(Math.Ceiling(Math.Round(self * factor, 2)) / factor);
        }

        // Nearest multiple of interval, e.g. 47.RoundNearest(45) == 45
        public static float RoundNearest(this float self, float interval) {
            return (float)(Math.Round(self / interval, MidpointRounding.AwayFromZero) * interval);
        }

        public static int RoundToInt(this float self) {
            return (int)Math.Round(self, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Within 0.00001 of zero counts as zero, so (0.1f + 0.2f).IsNotEqual(0.3f) is false.
        /// </summary>
        public static bool IsZero(this float self) {
            return Math.Abs(self) < TOLERANCE;
        }

        public static bool IsNotEqual(this float self, float other) {
            return !(self - other).IsZero();
        }
    }
}
