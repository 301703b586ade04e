/*
 * Enumerates directions in fixed orders and turns a rotation in degrees into the nearest four- or
 * eight-way direction.
 */
using System;
using System.Collections.Generic;

namespace BravoNo {
    public static class DirectionHelper {
        // North, East, South, West
        public static IEnumerable<Direction> Enumerator() {
            return Enumerator(Direction.North, true);
        }

        // The four directions, starting at startDirection and turning clockwise or not.
        public static IEnumerable<Direction> Enumerator(Direction startDirection, bool clockwise) {
            // None starts at North, so all four directions are still yielded.
            Direction direction = startDirection == Direction.None ? Direction.North : startDirection;
            for (int i = 0; i < 4; i++) {
                yield return direction;
                direction = direction.Rotate(clockwise);
            }
        }

        // Every value, None included.
        public static IEnumerable<Direction> FullEnumerator() {
            // Enum declaration order: None first, then North, East, South, West.
            return (Direction[])Enum.GetValues(typeof(Direction));
        }

        // The eight directions, clockwise from North.
        public static IEnumerable<Direction8> Enumerator8() {
            // Relies on Direction8 listing its eight values clockwise after None.
            for (Direction8 direction = Direction8.North; direction <= Direction8.NorthWest; direction++) {
                yield return direction;
            }
        }

        public static IEnumerable<Direction8> Enumerator8Cardinal() {
            return new[] { Direction8.North, Direction8.East, Direction8.South, Direction8.West };
        }

        // Nearest direction to a rotation in degrees (clockwise from North).
        public static Direction DirectionFromRotation(float rotation) {
            return (Direction)(NormalizedSteps(rotation, 90) + 1);
        }

        public static Direction8 Direction8FromRotation(float rotation) {
            return (Direction8)(NormalizedSteps(rotation, 45) + 1);
        }

        private static int NormalizedSteps(float rotation, float stepDegrees) {
            // Halves round away from zero: 45 degrees with 90-degree steps is 0.5, giving 1 step,
            // East; -45 gives -1 step, West.
            int steps = (int)Math.Round(rotation / stepDegrees, MidpointRounding.AwayFromZero);
            int count = (int)(360 / stepDegrees);
            // C#'s % keeps the sign of the left side, so count is added before a second modulo to
            // wrap negatives: -90 degrees is -1 step, (-1 % 4 + 4) % 4 = 3, West; 360 is 4 steps,
            // which wraps to 0, North.
            return (steps % count + count) % count;
        }
    }
}
