/*
 * Holds a level object's data and the logic around it: constructors and id generation, fluent
 * builders, non-null property views over nullable fields, movement and start-feature queries, a
 * sort order and value equality. The properties turn a null field into its type's default, so
 * callers never handle null. Clone makes a deep copy by round-tripping through JSON, whereas
 * ShallowCopy shares references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BravoNo;

// One object placed in a level: its entity name, id and start state. Type, subType, skinType, layer
// and weight are reference data (TileObjectManager); optional values are left out of the JSON when unset.
[Serializable]
public class TileObject
{
	public enum Type
	{
		None,
		Ground,
		Obstacle,
		Item,
		Special,
	}

	public enum Weight
	{
		Light,
		Heavy,
	}

	/// <summary>
	/// Bit flags whose values combine; for example, OffState | Frozen is 1 + 4 = 5.
	/// </summary>
	[Flags]
	public enum StartFeatureAttributes
	{
		None = 0,
		OffState = 1 << 0,
		Charmed = 1 << 1,
		Frozen = 1 << 2,
	}

	// A skin of one theme whatever the level's theme
	public enum ThemeSkinType
	{
		None,
		Hell,
		Forest,
		Snow,
	}

	// Used for new ids; seeded by replays so that ids repeat.
	public static System.Random Random = new System.Random();

	/// <summary>
	/// Length of the ids that GenerateId makes; ShortId shows only the first 4 characters.
	/// </summary>
	private const int ID_LENGTH = 8;

	#region Serialized fields

	public string id;
	public string name;
	public Coordinate startCoordinate = new Coordinate();
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public Type? type;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? subType;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? skinType;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public Tile.Layer? layer;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public Weight? weight;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public float? startRotation;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public PositionalMovement positionalMovement;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public RotationalMovement rotationalMovement;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public List<string> linkedObjectIds;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public StartFeatureAttributes? startFeatureMask;
	[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public ContainedTileObject containedObject;

	#endregion

	#region Constructors

	public TileObject() { }

	public TileObject(string name)
	{
		this.name = name;
		// Only this constructor creates an id; the parameterless one leaves id null.
		AssignRandomId();
	}

	public TileObject(string name, string id)
	{
		this.name = name;
		this.id = id;
	}

	public static string GenerateId()
	{
		return StringExtensions.RandomAlphaNumericString(ID_LENGTH, Random);
	}

	public void AssignRandomId()
	{
		id = GenerateId();
	}

	public TileObject Clone()
	{
		// Serializing and parsing back makes nested objects, such as the movements and linked ids,
		// new instances, while unset nullable fields stay null.
		return GenericHelper.FromJSON<TileObject>(this.ToJSON());
	}

	public TileObject ShallowCopy()
	{
		// MemberwiseClone copies field values only, so the copy shares startCoordinate, both
		// movements, linkedObjectIds and containedObject with the original.
		return (TileObject)MemberwiseClone();
	}

	#endregion

	#region Builders (fluent, for setting up levels in code)

	public TileObject WithStartCoordinate(int x, int y)
	{
		startCoordinate = new Coordinate(x, y);
		return this;
	}

	public TileObject WithStartRotation(float rotation)
	{
		StartRotation = rotation;
		return this;
	}

	public TileObject WithOffState()
	{
		// Goes through the property, so a null mask first reads as None: None | OffState = 1.
		StartFeatureMask |= StartFeatureAttributes.OffState;
		return this;
	}

	public TileObject WithPositionalMovement(int x, int y, int? speed = null)
	{
		positionalMovement = new PositionalMovement(new Coordinate(x, y)) { speed = speed };
		return this;
	}

	public TileObject WithRotationalMovement(int speed, bool isClockwise)
	{
		return WithRotationalMovement(new RotationalMovement { Speed = speed, IsClockwise = isClockwise });
	}

	public TileObject WithRotationalMovement(RotationalMovement rotationalMovement)
	{
		this.rotationalMovement = rotationalMovement;
		return this;
	}

	#endregion

	#region Properties

	[JsonIgnore]
	public Type Type_
	{
		// Null maps to the enum's first member, Type.None (0); the properties below follow the
		// same pattern.
		get { return type ?? default; }
		set { type = value; }
	}

	[JsonIgnore]
	public int SubType
	{
		get { return subType ?? default; }
		set { subType = value; }
	}

	[JsonIgnore]
	public int SkinType
	{
		get { return skinType ?? default; }
		set { skinType = value; }
	}

	[JsonIgnore]
	public Tile.Layer Layer
	{
		get { return layer ?? default; }
		set { layer = value; }
	}

	[JsonIgnore]
	public Weight Weight_
	{
		get { return weight ?? default; }
		set { weight = value; }
	}

	// Degrees, clockwise from North
	[JsonIgnore]
	public float StartRotation
	{
		get { return startRotation ?? default; }
		set { startRotation = value; }
	}

	[JsonIgnore]
	public Direction StartDirection
	{
		// The direction is derived from the stored degrees, and setting one writes its degree
		// value back.
		get { return DirectionHelper.DirectionFromRotation(StartRotation); }
		set { StartRotation = value.ToDegrees(); }
	}

	[JsonIgnore]
	public StartFeatureAttributes StartFeatureMask
	{
		get { return startFeatureMask ?? default; }
		set { startFeatureMask = value; }
	}

	[JsonIgnore]
	public ContainedTileObject ContainedObject => containedObject;

	[JsonIgnore]
	public bool IsGround => Type_ == Type.Ground;

	[JsonIgnore]
	public bool IsItem => Type_ == Type.Item;

	[JsonIgnore]
	public bool IsSpecial => Type_ == Type.Special;

	/// <summary>
	/// Takes up to the first 4 characters: "a1b2c3d4" gives "a1b2", "ab" stays "ab", and null gives
	/// an empty string.
	/// </summary>
	[JsonIgnore]
	public string ShortId => id == null ? string.Empty : id.Substring(0, Math.Min(4, id.Length));

	[JsonIgnore]
	public string Description => name + ShortId.Bracketed() + startCoordinate?.Description;

	#endregion

	#region Queries

	public bool HasContainedObject()
	{
		return containedObject.IsValid();
	}

	public TileObject ContainedObjectAsTileObject()
	{
		// The contained object gets its own name, id and start features, but shares the
		// container's startCoordinate instance.
		return new TileObject(containedObject.name, containedObject.id)
		{
			startCoordinate = startCoordinate,
			StartFeatureMask = containedObject.StartFeatureMask
		};
	}

	public bool HasPositionalMovement()
	{
		return positionalMovement.IsValid();
	}

	public bool HasRotationalMovement()
	{
		return rotationalMovement != null;
	}

	public bool HasStartFeatures()
	{
		return StartFeatureMask != StartFeatureAttributes.None;
	}

	public bool HasStartFeature(StartFeatureAttributes feature)
	{
		return (StartFeatureMask & feature) != 0;
	}

	public bool BeginsInEngineOffState()
	{
		return HasStartFeature(StartFeatureAttributes.OffState);
	}

	// By start coordinate (see Tile.CoordinateSortResult), then bottom layer first
	public int CoordinateSortResult(TileObject other)
	{
		// Sorts rows by y first, then by x within a row; on the same cell, the lower Layer comes
		// first. For example, (2,1) comes before (0,3) because 1 < 3.
		int result = startCoordinate.y.CompareTo(other.startCoordinate.y);
		if (result == 0)
		{
			result = startCoordinate.x.CompareTo(other.startCoordinate.x);
		}
		return result != 0 ? result : Layer.CompareTo(other.Layer);
	}

	public static string AssetNameForThemeSkinType(ThemeSkinType themeSkinType)
	{
		// None has no asset and gives null; any other value gives its lower-case name, so Snow
		// gives "snow".
		return themeSkinType == ThemeSkinType.None ? null : themeSkinType.ToString().ToLower();
	}

	#endregion

	#region Equality

	public override bool Equals(object obj)
	{
		var other = obj as TileObject;
		if (ReferenceEquals(other, null))
		{
			return false;
		}
		// Type, subType, skinType, layer and weight are not compared. Rotation is compared through
		// the property, so null equals 0, and a null linkedObjectIds equals an empty list.
		return id == other.id &&
			name == other.name &&
			startCoordinate == other.startCoordinate &&
			StartRotation == other.StartRotation &&
			positionalMovement == other.positionalMovement &&
			rotationalMovement == other.rotationalMovement &&
			(linkedObjectIds ?? new List<string>()).SequenceEqual(other.linkedObjectIds ?? new List<string>()) &&
			StartFeatureMask == other.StartFeatureMask &&
			containedObject == other.containedObject;
	}

	public override int GetHashCode()
	{
		// Combines the same fields that Equals compares, starting from 13 and multiplying by 7 at
		// each step. Null fields add 0, and linkedObjectIds also adds 0 whenever IsEmpty holds.
		int hash = 13;
		hash = hash * 7 + (id == null ? 0 : id.GetHashCode());
		hash = hash * 7 + (name == null ? 0 : name.GetHashCode());
		hash = hash * 7 + (startCoordinate == null ? 0 : startCoordinate.GetHashCode());
		hash = hash * 7 + StartRotation.GetHashCode();
		hash = hash * 7 + (positionalMovement == null ? 0 : positionalMovement.GetHashCode());
		hash = hash * 7 + (rotationalMovement == null ? 0 : rotationalMovement.GetHashCode());
		hash = hash * 7 + (linkedObjectIds.IsEmpty() ? 0 : linkedObjectIds.GetSequenceHashCode());
		hash = hash * 7 + StartFeatureMask.GetHashCode();
		hash = hash * 7 + (containedObject == null ? 0 : containedObject.GetHashCode());
		return hash;
	}

	public static bool operator ==(TileObject lhs, TileObject rhs)
	{
		// Two nulls are equal and a single null is not; otherwise Equals decides.
		return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
	}

	public static bool operator !=(TileObject lhs, TileObject rhs)
	{
		return !(lhs == rhs);
	}

	#endregion
}
