/*
 * Color helpers: copying a color with some channels replaced, and parsing hex strings.
 */
using System;
using UnityEngine;

namespace BravoNo {
    public static class ColorExtensions {
        /// <summary>
        /// Only the channels passed change; c.With(alpha: 0.5f) keeps c's r, g and b.
        /// </summary>
        public static Color With(this Color self, float? r = null, float? g = null, float? b = null, float? alpha = null) {
            return new Color(r ?? self.r, g ?? self.g, b ?? self.b, alpha ?? self.a);
        }

        // "RRGGBB" or "RRGGBBAA", with or without a leading '#'
        public static Color FromHexString(this string self) {
            string hex = self.TrimStart('#');
            // A missing pair becomes 1, so "RRGGBB" is opaque; "FF8000" gives (1, 0.502, 0, 1).
            float Channel(int index) => index * 2 < hex.Length ? Convert.ToInt32(hex.Substring(index * 2, 2), 16) / 255f : 1f;
            return new Color(Channel(0), Channel(1), Channel(2), Channel(3));
        }
    }
}
