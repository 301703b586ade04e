/*
 * A movement vector with an optional speed and start-off flag, both left out of the JSON when
 * null. The Speed and StartsOff properties fill in 1 and false, and Equals and GetHashCode use
 * those filled values. A missing speed therefore equals an explicit speed of 1. The vector is
 * compared by value through Coordinate's operator, and Clone copies it.
 */
using System;
using Newtonsoft.Json;
using BravoNo;

// A back-and-forth movement of an object from its start coordinate by vector, at a speed (tiles per tick grow with it).
[Serializable]
public class PositionalMovement
{
	private const int DEFAULT_SPEED = 1;
	private const int TICKS_PER_TILE_AT_SPEED_1 = 50;

	public Coordinate vector;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? speed;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool? startsOff;

	public PositionalMovement() { }

	public PositionalMovement(Coordinate vector)
	{
		this.vector = vector;
	}

	/// <summary>
	/// The vector is end minus start: from (2,3) to (2,7) it is (0,4).
	/// </summary>
	public PositionalMovement(Coordinate startCoordinate, Coordinate endCoordinate) : this(endCoordinate - startCoordinate) { }

	[JsonIgnore]
	public int Speed
	{
		get { return speed ?? DEFAULT_SPEED; }
		set { speed = value; }
	}

	[JsonIgnore]
	public bool StartsOff
	{
		get { return startsOff ?? false; }
		set { startsOff = value; }
	}

	// Ticks to move one tile
	[JsonIgnore]
	public int TickDuration => TICKS_PER_TILE_AT_SPEED_1 / Math.Max(1, Speed);

	[JsonIgnore]
	public string Description => $"{vector?.Description} speed {Speed}{(StartsOff ? " off" : "")}";

	public Coordinate EndCoordinate(Coordinate startCoordinate)
	{
		return startCoordinate + vector;
	}

	public PositionalMovement Clone()
	{
		return new PositionalMovement(vector?.Clone()) { speed = speed, startsOff = startsOff };
	}

	public override bool Equals(object obj)
	{
		var other = obj as PositionalMovement;
		return !ReferenceEquals(other, null) && vector == other.vector && Speed == other.Speed && StartsOff == other.StartsOff;
	}

	public override int GetHashCode()
	{
		int hash = 13;
		hash = hash * 7 + (vector == null ? 0 : vector.GetHashCode());
		hash = hash * 7 + Speed;
		hash = hash * 7 + StartsOff.GetHashCode();
		return hash;
	}

	public static bool operator ==(PositionalMovement lhs, PositionalMovement rhs)
	{
		return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
	}

	public static bool operator !=(PositionalMovement lhs, PositionalMovement rhs)
	{
		return !(lhs == rhs);
	}
}

public static class PositionalMovementExtensions
{
	// A movement that goes somewhere (null and (0, 0) are not)
	public static bool IsValid(this PositionalMovement self)
	{
		return self != null && self.vector != null && (self.vector.x != 0 || self.vector.y != 0);
	}
}
