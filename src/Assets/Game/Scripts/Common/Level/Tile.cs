/*
 * Holds the objects at one coordinate. Objects added through the constructor or Insert get the
 * tile's coordinate as their start coordinate, while Remove leaves it unchanged. The ground, layer
 * and similar-object lookups return the first match in list order, so after SortObjects the lowest
 * layer wins. ObjectEnumerator can also yield each object's contained object and report its
 * container through a wrapper the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BravoNo;

// The objects placed at one coordinate of a level, at most one per layer.
[Serializable]
public class Tile
{
	// Bottom to top
	public enum Layer
	{
		Terrain,
		WaterSurface,
		Bottom,
		Middle,
		Foreground,
	}

	// Set by ObjectEnumerator to the container of the contained object it yields (null otherwise).
	public class ContainerObjectWrapper
	{
		public TileObject containerObject;
	}

	public Coordinate coordinate;

	public List<TileObject> objects = new List<TileObject>();

	public Tile() { }

	public Tile(Coordinate coordinate, List<TileObject> objects)
	{
		this.coordinate = coordinate;
		// The list reference is kept, not copied, so the caller's list and the tile see each
		// other's changes.
		this.objects = objects;
		foreach (TileObject tileObject in objects)
		{
			tileObject.startCoordinate = coordinate;
		}
	}

	[JsonIgnore]
	public string Description => coordinate.Description + string.Join(",", objects.Select(o => o.Description)).Bracketed();

	/// <summary>
	/// The wrapper is overwritten before each yield. A caller must read containerObject as each
	/// item arrives: it is the container for a contained object and null for one of the tile's own.
	/// </summary>
	public IEnumerable<TileObject> ObjectEnumerator(bool includeContainedObjects = false, ContainerObjectWrapper containerObjectWrapper = null)
	{
		foreach (TileObject tileObject in objects)
		{
			if (containerObjectWrapper != null)
			{
				containerObjectWrapper.containerObject = null;
			}
			yield return tileObject;

			if (includeContainedObjects && tileObject.HasContainedObject())
			{
				if (containerObjectWrapper != null)
				{
					containerObjectWrapper.containerObject = tileObject;
				}
				yield return tileObject.ContainedObjectAsTileObject();
			}
		}
	}

	public TileObject GroundObject()
	{
		return objects.FirstOrDefault(o => o.IsGround);
	}

	public bool HasSolidGround()
	{
		TileObject groundObject = GroundObject();
		return groundObject != null && groundObject.IsSolidGround();
	}

	public TileObject ObjectInLayer(Layer layer)
	{
		return objects.FirstOrDefault(o => o.Layer == layer);
	}

	// The object of the same kind (name) as tileObject
	public TileObject ObjectSimilarTo(TileObject tileObject)
	{
		return objects.FirstOrDefault(o => o.name == tileObject.name);
	}

	public void Insert(TileObject tileObject)
	{
		tileObject.startCoordinate = coordinate;
		objects.Add(tileObject);
	}

	public void Remove(TileObject tileObject)
	{
		objects.Remove(tileObject);
	}

	// Bottom layer first (stable)
	public void SortObjects()
	{
		var sortedObjects = objects.OrderBy(o => o.Layer).ToList();
		objects.Clear();
		objects.AddRange(sortedObjects);
	}

	// Row by row from the bottom (South), West to East
	public int CoordinateSortResult(Tile other)
	{
		// Example: (5,1) comes before (0,2), and (1,2) comes before (3,2).
		int result = coordinate.y.CompareTo(other.coordinate.y);
		return result != 0 ? result : coordinate.x.CompareTo(other.coordinate.x);
	}

	public override bool Equals(object obj)
	{
		var other = obj as Tile;
		// The objects must match in the same order, so two tiles holding the same objects in
		// another order are unequal until both are sorted.
		return other != null && coordinate == other.coordinate && objects.SequenceEqual(other.objects);
	}

	public override int GetHashCode()
	{
		int hash = 13;
		hash = hash * 7 + (coordinate == null ? 0 : coordinate.GetHashCode());
		hash = hash * 7 + (objects.IsEmpty() ? 0 : objects.GetSequenceHashCode());
		return hash;
	}
}
