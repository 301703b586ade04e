/*
 * Adds rounding, clamping, tolerance comparison, rotation and text output to Unity vectors. Each
 * Vector2 variant widens to a Vector3 with z 0 through VectorHelper.With, runs the Vector3 version
 * and converts back, dropping z.
 */
using System;
using UnityEngine;

namespace BravoNo {
    public static class VectorExtensions {
        public static Vector2 Round(this Vector2 self, int digits) {
            // With(self, 0) binds to the overload taking a plain float z rather than the nullable
            // x one, because converting to float is the better conversion.
            return VectorHelper.With(self, 0).Round(digits);
        }
        
        public static Vector3 Round(this Vector3 self, int digits) {
            var x = self.x.Round(digits);
            var y = self.y.Round(digits);
            var z = self.z.Round(digits);
            return new Vector3(x, y, z);
        }
        
        public static Vector2 RoundNearest(this Vector2 self, float interval) {
            return VectorHelper.With(self, 0).RoundNearest(interval);
        }
        
        public static Vector3 RoundNearest(this Vector3 self, float interval) {
            var x = self.x.RoundNearest(interval);
            var y = self.y.RoundNearest(interval);
            var z = self.z.RoundNearest(interval);
            return new Vector3(x, y, z);
        }

        public static Vector2 Ceil(this Vector2 self) {
            return VectorHelper.With(self, 0).Ceil();
        }
        
        public static Vector3 Ceil(this Vector3 self) {
            // Ceiling rounds towards positive infinity, so (1.2, -1.2, 0) gives (2, -1, 0).
            var x = (float)Math.Ceiling(self.x);
            var y = (float)Math.Ceiling(self.y);
            var z = (float)Math.Ceiling(self.z);
            return new Vector3(x, y, z);
        }

        public static Vector2 Clamp(this Vector2 self, Vector2 min, Vector2 max) {
            var x = Mathf.Clamp(self.x, min.x, max.x);
            var y = Mathf.Clamp(self.y, min.y, max.y);
            return new Vector2(x, y);
        }
        
        public static Vector3 Clamp(this Vector3 self, Vector3 min, Vector3 max) {
            var x = Mathf.Clamp(self.x, min.x, max.x);
            var y = Mathf.Clamp(self.y, min.y, max.y);
            var z = Mathf.Clamp(self.z, min.z, max.z);
            return new Vector3(x, y, z);
        }

        public static bool EqualsWithTolerance(this Vector2 self, Vector2 otherVector, int digits) {
            return VectorHelper.With(self, 0).EqualsWithTolerance(VectorHelper.With(otherVector, 0), digits);
        }
        
        public static bool EqualsWithTolerance(this Vector3 self, Vector3 otherVector, int digits) {
            // Both vectors are scaled by 10^digits and rounded per axis; with digits 2, 1.231 and
            // 1.234 both give 123 and match, while 1.2349 and 1.2351 give 123 and 124 and do not.
            var marginCalc = Mathf.Pow(10, digits);
            return Mathf.RoundToInt(self.x * marginCalc) == Mathf.RoundToInt(otherVector.x * marginCalc)
                   && Mathf.RoundToInt(self.y * marginCalc) == Mathf.RoundToInt(otherVector.y * marginCalc)
                   && Mathf.RoundToInt(self.z * marginCalc) == Mathf.RoundToInt(otherVector.z * marginCalc);
        }

        /// <summary>
        /// Rotates counterclockwise by degrees, so (1, 0) turned by 90 gives about (0, 1); the
        /// result is a changed copy, since Vector2 is passed by value.
        /// </summary>
        public static Vector2 Rotate(this Vector2 self, float degrees) {
            /* Convert the angle into Radians from Degrees. */
            float angle = degrees * Mathf.Deg2Rad;
            var maskingValues = new {
                sin = Mathf.Sin(angle),
                cos = Mathf.Cos(angle)
            };

            // The old x is kept aside because self.x is overwritten before y is computed from it.
            var tempValues = new {
                x = self.x,
                y = self.y
            };
            
            self.x = (maskingValues.cos * tempValues.x) - (maskingValues.sin * tempValues.y);
            self.y = (maskingValues.sin * tempValues.x) + (maskingValues.cos * tempValues.y);

            return self;
        }

        /// <summary>
        /// Prints components with default float formatting, e.g. "[1.5,2]".
        /// </summary>
        public static string Description(this Vector2 self) {
            return $"[{self.x},{self.y}]";
        }

        public static string Description(this Vector3 self) {
            return $"[{self.x},{self.y},{self.z}]";
        }
    }
}
