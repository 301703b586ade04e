/*
 * A tile object held inside another, identified by id and name, with a start coordinate and
 * optional start feature flags. The coordinate is not serialized, and the flags are left out of
 * the JSON when null. Equality compares all four values. The matching hash code and operators keep
 * these objects consistent when compared or used as keys.
 */
using System;
using Newtonsoft.Json;
using BravoNo;

[Serializable]
public class ContainedTileObject
{
    public string id;
    public string name;
    [JsonIgnore] public Coordinate startCoordinate;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public TileObject.StartFeatureAttributes? startFeatureMask;

    [JsonIgnore]
    public TileObject.StartFeatureAttributes StartFeatureMask
    {
        get { return startFeatureMask ?? default; }
        set { startFeatureMask = value; }
    }

    public ContainedTileObject()
    {
    }

    /// <summary>
    /// Gives the object a freshly generated id and the entity name.
    /// </summary>
    public ContainedTileObject(string entityName)
    {
        this.id = TileObject.GenerateId();
        this.name = entityName;
    }

    public ContainedTileObject Clone()
    {
        return new ContainedTileObject()
        {
            id = this.id,
            name = this.name,
            startCoordinate = this.startCoordinate?.Clone(),
            startFeatureMask = this.startFeatureMask
        };
    }

    public override bool Equals(Object obj)
    {
        return Equals(obj as ContainedTileObject);
    }

    public bool Equals(ContainedTileObject other)
    {
        if (Object.ReferenceEquals(other, null))
        {
            return false;
        }
        if (Object.ReferenceEquals(this, other))
        {
            return true;
        }
        // Requires the exact runtime type, so a subclass instance never equals a base instance
        // with the same values.
        if (this.GetType() != other.GetType())
        {
            return false;
        }
        return string.Equals(id, other.id) &&
            string.Equals(name, other.name) &&
            (startCoordinate == other.startCoordinate) &&
            (StartFeatureMask == other.StartFeatureMask);
    }

    public override int GetHashCode()
    {
        // Each field adds its hash after multiplying by 7; with every field null the result is
        // 13·7·7·7·7 = 31213.
        var hash = 13;
        hash = (hash * 7) + (id == null ? 0 : id.GetHashCode());
        hash = (hash * 7) + (name == null ? 0 : name.GetHashCode());
        hash = (hash * 7) + (startCoordinate == null ? 0 : startCoordinate.GetHashCode());
        hash = (hash * 7) + (!startFeatureMask.HasValue ? 0 : startFeatureMask.GetHashCode());
        return hash;
    }

    public static bool operator ==(ContainedTileObject lhs, ContainedTileObject rhs)
    {
        // Two nulls are equal, and a null left side never equals a non-null right side; otherwise
        // Equals decides.
        if (Object.ReferenceEquals(lhs, null))
        {
            if (Object.ReferenceEquals(rhs, null))
            {
                return true;
            }
            return false;
        }
        return lhs.Equals(rhs);
    }

    public static bool operator !=(ContainedTileObject lhs, ContainedTileObject rhs)
    {
        return !(lhs == rhs);
    }
}

public static class ContainedTileObjectExtensions
{
    public static bool IsValid(this ContainedTileObject self)
    {
        // Valid means a non-null object whose name is not empty.
        return self != null && !self.name.IsEmpty();
    }
}
