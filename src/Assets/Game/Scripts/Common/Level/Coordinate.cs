/*
 * An integer grid position with value equality, arithmetic operators and neighbour lookups.
 * Directions become offsets through their ToVector2, which Offset truncates to whole tiles. The
 * fields are public and can be changed, yet equality and hashing use their values, so a coordinate
 * used as a dictionary or set key must not be changed while it is stored there.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace BravoNo
{
	// A tile position in the level grid (x to the East, y to the North); compared by value.
	[Serializable]
	public class Coordinate
	{
		public int x;
		public int y;

		public Coordinate() { }

		public Coordinate(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		[JsonIgnore]
		public string Description => $"[{x},{y}]";

		public Coordinate Clone()
		{
			return new Coordinate(x, y);
		}

		public Vector2 ToVector2()
		{
			return new Vector2(x, y);
		}

		public Coordinate CoordinateInDirection(Direction direction)
		{
			return Offset(direction.ToVector2());
		}

		public Coordinate CoordinateInDirection(Direction8 direction)
		{
			return Offset(direction.ToVector2());
		}

		public List<Coordinate> AdjacentCoordinate8s()
		{
			var coordinates = new List<Coordinate>();
			foreach (Direction8 direction in DirectionHelper.Enumerator8())
			{
				coordinates.Add(CoordinateInDirection(direction));
			}
			return coordinates;
		}

		public Direction DirectionTowards(Coordinate coordinate)
		{
			return (coordinate - this).ToVector2().ToDirection();
		}

		// Next to this one in one of the four directions
		public bool IsAdjacent(Coordinate coordinate)
		{
			// This is the Manhattan distance: (3,4) next to (3,5) gives 1, the diagonal (4,5)
			// gives 2 and the same tile gives 0, so neither of those counts.
			return Math.Abs(coordinate.x - x) + Math.Abs(coordinate.y - y) == 1;
		}

		private Coordinate Offset(Vector2 offset)
		{
			return new Coordinate(x + (int)offset.x, y + (int)offset.y);
		}

		#region Operators and equality

		public static Coordinate operator +(Coordinate a, Coordinate b)
		{
			return new Coordinate(a.x + b.x, a.y + b.y);
		}

		public static Coordinate operator -(Coordinate a, Coordinate b)
		{
			return new Coordinate(a.x - b.x, a.y - b.y);
		}

		public static Coordinate operator /(Coordinate a, int divisor)
		{
			// Integer division truncates toward zero: (-3,5)/2 gives (-1,2), not (-2,2).
			return new Coordinate(a.x / divisor, a.y / divisor);
		}

		public static bool operator ==(Coordinate lhs, Coordinate rhs)
		{
			// Null is checked before Equals is called, so comparing with null never throws and two
			// nulls are equal.
			return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
		}

		public static bool operator !=(Coordinate lhs, Coordinate rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			var other = obj as Coordinate;
			return !ReferenceEquals(other, null) && x == other.x && y == other.y;
		}

		public override int GetHashCode()
		{
			return (x * 397) ^ y;
		}

		#endregion
	}
}
