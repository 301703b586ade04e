/*
 * Four- and eight-way direction enums and their conversions: unit vectors, degrees, rotation,
 * opposites, tileset letters, and back from vectors. Both enums put None at 0 and number the rest
 * clockwise from North starting at 1, so the methods do arithmetic on (value - 1), wrap it with
 * modulo and add 1 back. None passes through rotation unchanged and maps to zero vectors and zero
 * degrees. Vectors have x to the east and y to the north.
 */
using System;
using UnityEngine;

namespace BravoNo {
    // Tile directions; degrees are clockwise from North (0), as rotations are in the level.
    public enum Direction {
        None,
        North,
        East,
        South,
        West,
    }

    public enum Direction8 {
        None,
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest,
    }

    public static class DirectionExtensions {
        public static Vector2 ToVector2(this Direction self) {
            switch (self) {
                case Direction.North: return new Vector2(0, 1);
                case Direction.East: return new Vector2(1, 0);
                case Direction.South: return new Vector2(0, -1);
                case Direction.West: return new Vector2(-1, 0);
                default: return Vector2.zero;
            }
        }

        public static float ToDegrees(this Direction self) {
            // North 0, East 90, South 180, West 270.
            return self == Direction.None ? 0 : ((int)self - 1) * 90;
        }

        public static Direction Opposite(this Direction self) {
            // Two clockwise quarter turns: East goes to South, then to West.
            return self == Direction.None ? self : self.Rotate().Rotate();
        }

        public static Direction Rotate(this Direction self, bool clockwise = true) {
            if (self == Direction.None) {
                return self;
            }

            // Counter-clockwise adds 3, three clockwise steps, which keeps the sum non-negative
            // before the modulo: North (1) gives (0 + 3) % 4 + 1 = 4, West.
            return (Direction)(((int)self - 1 + (clockwise ? 1 : 3)) % 4 + 1);
        }

        // The letter a direction has in a tileset's directions string; "c" (center) for None.
        public static string ToChar(this Direction self) {
            // The first letter of the lower-case name: n, e, s or w.
            return self == Direction.None ? "c" : self.ToStringLower().Substring(0, 1);
        }

        public static string ToStringLower(this Direction self) {
            return self.ToString().ToLower();
        }

        public static Vector2 ToVector2(this Direction8 self) {
            // Sine gives x and cosine gives y because degrees run clockwise from North; rounding
            // makes diagonals (1, 1) rather than unit length: NorthEast at 45 degrees gives
            // (round(0.707), round(0.707)) = (1, 1).
            double radians = self.ToDegrees() * Math.PI / 180;
            return self == Direction8.None ? Vector2.zero : new Vector2((float)Math.Round(Math.Sin(radians)), (float)Math.Round(Math.Cos(radians)));
        }

        public static float ToDegrees(this Direction8 self) {
            // Steps of 45: NorthEast 45, SouthWest 225.
            return self == Direction8.None ? 0 : ((int)self - 1) * 45;
        }

        public static Direction8 Rotate(this Direction8 self, bool clockwise = true) {
            if (self == Direction8.None) {
                return self;
            }

            // Adding 7 of 8 steps turns back one: North (1) gives (0 + 7) % 8 + 1 = 8, NorthWest.
            return (Direction8)(((int)self - 1 + (clockwise ? 1 : 7)) % 8 + 1);
        }

        // "n", "ne", "es", "sw", "nw": the letters of its sides in "nesw" order.
        public static string ToChar(this Direction8 self) {
            string result = string.Empty;
            // None has no cardinal parts, so it gives an empty string.
            foreach (Direction direction in self.ToDirections()) {
                result += direction.ToChar();
            }
            return result;
        }

        // The cardinal directions that make up this direction, in North, East, South, West order.
        public static Direction[] ToDirections(this Direction8 self) {
            switch (self) {
                case Direction8.North: return new[] { Direction.North };
                case Direction8.NorthEast: return new[] { Direction.North, Direction.East };
                case Direction8.East: return new[] { Direction.East };
                case Direction8.SouthEast: return new[] { Direction.East, Direction.South };
                case Direction8.South: return new[] { Direction.South };
                case Direction8.SouthWest: return new[] { Direction.South, Direction.West };
                case Direction8.West: return new[] { Direction.West };
                case Direction8.NorthWest: return new[] { Direction.North, Direction.West };
                default: return new Direction[0];
            }
        }

        public static Direction ToDirection(this Vector2 self) {
            if (self == Vector2.zero) {
                return Direction.None;
            }

            // Ties go to the horizontal axis: (1, 1) is East and (-1, 1) is West.
            if (Math.Abs(self.x) >= Math.Abs(self.y)) {
                return self.x > 0 ? Direction.East : Direction.West;
            }

            return self.y > 0 ? Direction.North : Direction.South;
        }

        public static Direction8 ToDirection8(this Vector2 self) {
            // Atan2 angles run counter-clockwise from East; 90 minus the angle turns them
            // clockwise from North before rounding to the nearest 45. Example: (1, 1) has 45, and
            // 90 - 45 = 45 gives NorthEast; (0, -1) has -90, and 90 + 90 = 180 gives South.
            return self == Vector2.zero ? Direction8.None : DirectionHelper.Direction8FromRotation(90 - self.ToDegrees());
        }

        // Counter-clockwise angle from the x axis, as Atan2 gives it.
        public static float ToDegrees(this Vector2 self) {
            return (float)(Math.Atan2(self.y, self.x) * 180 / Math.PI);
        }

        /// <summary>
        /// The direction from this point to position, e.g. from (0, 0) towards (2, 1) is East.
        /// </summary>
        public static Direction DirectionTowards(this Vector2 self, Vector2 position) {
            return (position - self).ToDirection();
        }

        public static Direction8 Direction8Towards(this Vector2 self, Vector2 position) {
            return (position - self).ToDirection8();
        }
    }
}
