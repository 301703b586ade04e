/*
 * Rotation settings whose nullable speed and direction are left out of the JSON when null. Speed
 * and IsClockwise fill in 1 and clockwise, and equality and hashing use those filled values. An
 * empty object therefore equals one with speed 1 and clockwise set.
 */
using System;
using Newtonsoft.Json;

// A continuous rotation of an object, clockwise or not, at a speed (full turns per tick grow with it).
[Serializable]
public class RotationalMovement
{
	private const int DEFAULT_SPEED = 1;
	private const int TICKS_PER_TURN_AT_SPEED_1 = 240;

	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? speed;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool? isClockwise;

	[JsonIgnore]
	public int Speed
	{
		get { return speed ?? DEFAULT_SPEED; }
		set { speed = value; }
	}

	[JsonIgnore]
	public bool IsClockwise
	{
		get { return isClockwise ?? true; }
		set { isClockwise = value; }
	}

	// Ticks for a full turn
	[JsonIgnore]
	public int TickDuration => TICKS_PER_TURN_AT_SPEED_1 / Math.Max(1, Speed);

	public RotationalMovement Clone()
	{
		return new RotationalMovement { speed = speed, isClockwise = isClockwise };
	}

	public override bool Equals(object obj)
	{
		var other = obj as RotationalMovement;
		return !ReferenceEquals(other, null) && Speed == other.Speed && IsClockwise == other.IsClockwise;
	}

	public override int GetHashCode()
	{
		return Speed * 7 + IsClockwise.GetHashCode();
	}

	public static bool operator ==(RotationalMovement lhs, RotationalMovement rhs)
	{
		return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
	}

	public static bool operator !=(RotationalMovement lhs, RotationalMovement rhs)
	{
		return !(lhs == rhs);
	}
}
