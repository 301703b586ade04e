/*
 * Builds vectors from parts: random points in a box, copies with chosen components replaced, and a
 * test of whether two line segments cross.
 */
using UnityEngine;

namespace BravoNo {
    public static class VectorHelper {
        public static Vector2 RandomBetween(Vector2 from, Vector2 to) {
            // Each axis is drawn separately with UnityEngine.Random.Range, whose float form
            // includes both ends.
            return new Vector2(
                Random.Range(from.x, to.x),
                Random.Range(from.y, to.y));
        }

        public static Vector2 With(this Vector2 self, float? x = null, float? y = null) {
            return new Vector2(
                x ?? self.x,
                y ?? self.y
            );
        }

        public static Vector3 With(this Vector2 self, float z) {
            return new Vector3(
                self.x,
                self.y,
                z
            );
        }

        /// <summary>
        /// A null argument keeps the existing component, so v.With(y: 0) changes only y.
        /// </summary>
        public static Vector3 With(this Vector3 self, float? x = null, float? y = null, float? z = null) {
            return new Vector3(
                x ?? self.x,
                y ?? self.y,
                z ?? self.z
            );
        }

        /// <summary>
        /// Tests whether segment p1-p2 meets segment p3-p4 by solving for the position along each
        /// segment and requiring both values to lie in [0, 1]. Division is avoided by comparing
        /// each numerator with the shared denominator, flipping the comparison when the denominator
        /// is negative. A zero denominator, as for parallel or collinear segments, counts as no
        /// intersection.
        /// </summary>
        public static bool LineSegmentIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4) {
            Vector2 a = p2 - p1;
            Vector2 b = p3 - p4;
            Vector2 c = p1 - p3;

            float alphaNumerator = b.y * c.x - b.x * c.y;
            float alphaDenominator = a.y * b.x - a.x * b.y;
            float betaNumerator = a.x * c.y - a.y * c.x;
            float betaDenominator = alphaDenominator;

            bool doIntersect = true;

            if (alphaDenominator == 0 || betaDenominator == 0) {
                doIntersect = false;
            } else {
                if (alphaDenominator > 0) {
                    if (alphaNumerator < 0 || alphaNumerator > alphaDenominator) {
                        doIntersect = false;
                    }
                } else if (alphaNumerator > 0 || alphaNumerator < alphaDenominator) {
                    doIntersect = false;
                }

                if (doIntersect && betaDenominator > 0) {
                    if (betaNumerator < 0 || betaNumerator > betaDenominator) {
                        doIntersect = false;
                    }
                } else if (betaNumerator > 0 || betaNumerator < betaDenominator) {
                    doIntersect = false;
                }
            }

            return doIntersect;
        }
    }
}
