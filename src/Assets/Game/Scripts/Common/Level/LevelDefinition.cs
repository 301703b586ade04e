/*
 * Holds a level's tiles and its groups of linked ground objects, and answers the level editor's
 * queries and edits over them. FromJSON rebuilds a working instance by filling in reference data,
 * gold ids and group ids. ToJSON writes it back through LevelDefinitionContractResolver, so Clone
 * is a full round trip. Lookups scan the tile list in order and can also descend into contained
 * objects. Ground objects in a group use the group's positional movement instead of their own, and
 * group changes notify onTileObjectLinkUpdated listeners for the objects involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using LinkedGroupsById = System.Collections.Generic.Dictionary<string, LinkedGroundGroup>;

[Serializable]
public class LevelDefinition : IEntityTracker
{
	#region Constants ///////////////////////////////////////////////////////////////

	/// <summary>
	/// Stamped onto every definition loaded through FromJSON.
	/// </summary>
	private static int CURRENT_VERSION = 1;

	#endregion

	#region Public members //////////////////////////////////////////////////////////

	public int version;

	/// <summary>
	/// Bounds are exclusive: valid cells run from 0 to gridSize minus one on each axis. FromJSON
	/// overwrites any stored value with its argument.
	/// </summary>
	public Coordinate gridSize;

	public List<Tile> tiles = new List<Tile>();

	/// <summary>
	/// Keyed by group id; each group's own id field is refilled from these keys on load.
	/// </summary>
	public Dictionary<string, LinkedGroundGroup> linkedGroundGroupById = new LinkedGroupsById();

	/// <summary>
	/// Raised for ground objects whose group membership or group movement changes. It is not
	/// serialized, so a Clone starts with no listeners.
	/// </summary>
	[JsonIgnore]
	public TileObjectEvent onTileObjectLinkUpdated = new TileObjectEvent();

	#endregion

	#region Properties //////////////////////////////////////////////////////////////

	/// <summary>
	/// Filled only by FromJSON, so an instance built with a constructor keeps it empty.
	/// </summary>
	private List<string> _goldObjectIds = new List<string>();
	[JsonIgnore]
	public List<string> goldObjectIds { get { return _goldObjectIds; } }

	#endregion

	#region Constructors ////////////////////////////////////////////////////////////

	public LevelDefinition() { }

	public LevelDefinition(Coordinate gridSize) 
	{
		this.gridSize = gridSize;
	}

	/// <summary>
	/// Keeps the caller's list itself rather than a copy.
	/// </summary>
	public LevelDefinition(List<Tile> tiles)
	{
		this.tiles = tiles;
	}

	#endregion

	#region Serialization ///////////////////////////////////////////////////////////

	/// <summary>
	/// PopulateReferenceData runs before the gold scan, so every object has its start coordinate
	/// and TileObjectManager data applied when IsItem and SubType are read. The scan also covers
	/// objects held inside containers.
	/// </summary>
	public static LevelDefinition FromJSON(string jsonString, Coordinate gridSize)
	{
		LevelDefinition levelDefinition = jsonString.FromJSON<LevelDefinition>();
		levelDefinition.gridSize = gridSize;
		levelDefinition.PopulateReferenceData();
		
		// gold objects
		foreach (TileObject tileObject in levelDefinition.TileObjectEnumerator(true))
		{
			if (tileObject.IsItem && tileObject.SubType == (int)ItemComponent.Type.Gold)
			{
				levelDefinition.goldObjectIds.Add(tileObject.id);
			}
		}
		
		// Sorting makes the gold id order independent of tile order.
		levelDefinition.goldObjectIds.Sort();

		// populate LinkedGroundGroup ids
		foreach (var pair in levelDefinition.linkedGroundGroupById)
		{
			// The dictionary key is the source of each group's id, whatever the JSON held.
			pair.Value.id = pair.Key;
		}

		levelDefinition.version = CURRENT_VERSION;
		
		return levelDefinition;
	}

	public string ToJSON()
	{
		// The resolver leaves out startCoordinate among other fields; PopulateReferenceData
		// rebuilds it from the tile coordinate on load.
		JsonSerializerSettings _jsonSerializationSettings = new JsonSerializerSettings();
		_jsonSerializationSettings.ContractResolver = LevelDefinitionContractResolver.Instance;
		return this.ToJSON(_jsonSerializationSettings);
	}

	#endregion

	#region Reference data //////////////////////////////////////////////////////////

	public void PopulateReferenceData()
	{
		foreach (Tile tile in this.tiles)
		{
			foreach (TileObject tileObject in tile.ObjectEnumerator())
			{
				// Objects carry no coordinate of their own in JSON, so each one takes its tile's
				// coordinate here.
				tileObject.startCoordinate = tile.coordinate;
				TileObjectManager.ApplyReferenceData(tileObject);
			}
		}
	}

	#endregion

	#region LevelDefinition handling ////////////////////////////////////////////////

	/// <summary>
	/// Walks tiles in list order. With includeContainedObjects it also yields objects inside
	/// containers, and a supplied wrapper is passed to each tile's enumerator so callers can read
	/// the current container.
	/// </summary>
	public IEnumerable<TileObject> TileObjectEnumerator(bool includeContainedObjects = false, Tile.ContainerObjectWrapper containerObjectWrapper = null)
    {
        foreach (Tile tile in tiles)
        {
            foreach (TileObject tileObject in tile.ObjectEnumerator(includeContainedObjects, containerObjectWrapper))
            {
                yield return tileObject;
            }
        }
    }

	/// <summary>
	/// Returns null, not an empty array, when there is no tile or the tile is empty. Objects inside
	/// containers are not listed.
	/// </summary>
	public string[] TileObjectIds(Coordinate coordinate)
	{
		Tile tile = TileAtCoordinate(coordinate);
		if (tile == null || tile.objects.IsEmpty())
		{
			return null;
		}
		var ids = new string[tile.objects.Count];
		for (int i = 0; i < tile.objects.Count; ++i)
		{
			TileObject o = tile.objects[i];
			ids[i] = o.id;
		}
		return ids;
	}

	/// <summary>
	/// Returns the first object with the id in traversal order, searching contained objects too, or
	/// null if none has it.
	/// </summary>
	public TileObject TileObjectWithId(string id)
	{
		foreach (TileObject tileObject in TileObjectEnumerator(true))
		{
			if (tileObject.id.Equals(id))
			{
				return tileObject;
			}
		}

		return null;
	}

	/// <summary>
	/// The result follows level traversal order, not the order of ids, and ids with no object are
	/// skipped. ids is scanned once for every object.
	/// </summary>
	public List<TileObject> TileObjectsWithIds(IEnumerable<string> ids)
	{
		List<TileObject> tileObjects = new List<TileObject>();
		foreach (TileObject tileObject in TileObjectEnumerator(true))
		{
			if (ids.Contains(tileObject.id))
			{
				tileObjects.Add(tileObject);
			}
		}

		return tileObjects;
	}

	/// <summary>
	/// First throws when no object has the name.
	/// </summary>
	public TileObject TileObjectWithName(string name, out TileObject containerObject)
	{
		return TileObjectsWithName(name, out containerObject).First();
	}

	/// <summary>
	/// containerObject is overwritten on each match, so with several matches it holds the wrapper's
	/// value for the last one.
	/// </summary>
	public List<TileObject> TileObjectsWithName(string name, out TileObject containerObject)
	{
		List<TileObject> tileObjects = new List<TileObject>();
		containerObject = null;

		Tile.ContainerObjectWrapper containerObjectWrapper = new Tile.ContainerObjectWrapper();
		foreach (TileObject tileObject in TileObjectEnumerator(true, containerObjectWrapper))
		{
			if (tileObject.name.Equals(name))
			{
				containerObject = containerObjectWrapper.containerObject;
				tileObjects.Add(tileObject);
			}
		}

		return tileObjects;
	}

	/// <summary>
	/// Returns the centre of the tiles' bounding box: tiles spanning x 2..6 and y 1..3 give (8,4) /
	/// 2. With no tiles, min stays at gridSize and max at zero, so the result is gridSize / 2.
	/// </summary>
	public Coordinate MidCoordinate()
	{
		Coordinate minCoordinate = new Coordinate(gridSize.x, gridSize.y);
		Coordinate maxCoordinate = new Coordinate(0, 0);

		foreach (Tile tile in tiles)
		{
			if (tile.coordinate.x > maxCoordinate.x)
			{
				maxCoordinate.x = tile.coordinate.x;
			}
			if (tile.coordinate.y > maxCoordinate.y)
			{
				maxCoordinate.y = tile.coordinate.y;
			}
			if (tile.coordinate.x < minCoordinate.x)
			{
				minCoordinate.x = tile.coordinate.x;
			}
			if (tile.coordinate.y < minCoordinate.y)
			{
				minCoordinate.y = tile.coordinate.y;
			}
		}

		return (maxCoordinate + minCoordinate) / 2;
	}

	public bool IsLinkedToSwitch(string tileObjectId)
	{
		// Only top-level objects are checked, so an object inside a container never counts as a
		// switch.
		foreach (TileObject tileObject in TileObjectEnumerator(false))
		{
			// it's a switch
			if (!tileObject.linkedObjectIds.IsEmpty())
			{
				// it's linked to our object
				if (tileObject.linkedObjectIds.Contains(tileObjectId))
				{
					return true;
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Orders tiles by CoordinateSortResult, then sorts the objects inside each tile.
	/// </summary>
	public void SortTiles()
	{
		tiles.Sort((Tile a, Tile b) =>
		{
			return a.CoordinateSortResult(b);
		});

		tiles.ForEach((Tile t) =>
		{
			t.SortObjects();
		});
	}
	#endregion

	#region Editing ////////////////////////////////////////////////////////////////////


	#region Insert / remove ////////////////////////////////////////////////////////////
	/// <summary>
	/// Any tile already at the same coordinate is removed first, so this path keeps one tile per
	/// coordinate.
	/// </summary>
	public void Insert(Tile tile)
	{
		Tile existingTile = TileAtCoordinate(tile.coordinate);
		if (existingTile != null)
		{
			Remove(existingTile);
		}

		tiles.Add(tile);
	}

	public void Insert(IEnumerable<Tile> tiles)
	{
		foreach (Tile tile in tiles)
		{
			Insert(tile);
		}
	}
	
	/// <summary>
	/// The tile is found by startCoordinate, so that field must be set before inserting.
	/// </summary>
	public void Insert(TileObject tileObject)
	{
		Tile tile = TileAtCoordinate(tileObject.startCoordinate);
		// create a new tile if doesn't exist
		if (tile == null)
		{
			tile = new Tile(tileObject.startCoordinate, new List<TileObject>() { tileObject });
			tiles.Add(tile);
			return;
		}
		
		tile.Insert(tileObject);
	}
	
	/// <summary>
	/// Looks the tile up by startCoordinate; when there is none, it only logs a warning.
	/// </summary>
	public void Remove(TileObject tileObject)
	{
		Tile tile = TileAtCoordinate(tileObject.startCoordinate);
		if (tile == null)
		{
			this.LogWarning("TileObject does not exist in the LevelDefinition: " + tileObject.ToJSON());
			return;
		}
		
		tile.Remove(tileObject);

		// remove the tile if it doesn't have any objects left
		if (tile.objects.IsEmpty())
		{
			Remove(tile);
		}
	}

	public void Remove(Tile tile)
	{
		if (!tiles.Contains(tile))
		{
			this.LogWarning("Tile does not exist in the LevelDefinition: " + tile.ToJSON());
			return;
		}
		
		tiles.Remove(tile);
	}
	#endregion

	#region Rotate/flip ////////////////////////////////////////////////////////////////
	/// <summary>
	/// Rotates every tile about pivot, mirrors it, and carries its objects along. Sine and cosine
	/// are rounded to integers, so only multiples of 90 degrees give a true rotation: for 90, sin
	/// is 1 and cos is 0, mapping an offset of (2,1) from the pivot to (-1,2). Movement vectors are
	/// directions, so they turn about the origin (centerPivot) rather than about pivot.
	/// </summary>
	public void Rotate(Coordinate pivot, int degrees, bool mirrorX, bool mirrorY)
	{
		int sin = Mathf.RoundToInt(Mathf.Sin(Mathf.Deg2Rad * degrees));
		int cos = Mathf.RoundToInt(Mathf.Cos(Mathf.Deg2Rad * degrees));

		Coordinate centerPivot = new Coordinate();

		foreach (Tile tile in tiles)
		{
			// tile
			Rotate(tile.coordinate, pivot, sin, cos, mirrorX, mirrorY);

			// objects
			foreach (TileObject tileObject in tile.objects)
			{
				// Must come after the tile rotation above, which has already changed
				// tile.coordinate in place.
				tileObject.startCoordinate = tile.coordinate;
				tileObject.startRotation = tileObject.startRotation + degrees;
				// Wraps only once, so a start of 270 plus 180 becomes 90.
				if (tileObject.startRotation >= 360.0f)
				{
					tileObject.startRotation = tileObject.startRotation - 360.0f;
				}

				// mirroring
				if (mirrorX)
                {
					// mirrorX swaps 90 and 270 and leaves 0 and 180 alone; mirrorY below swaps 0
					// and 180.
					if (tileObject.StartRotation == 90.0f) tileObject.startRotation = 270.0f;
					else if (tileObject.StartRotation == 270.0f) tileObject.startRotation = 90.0f;
				}
				
				if (mirrorY)
                {
					if (tileObject.StartRotation == 0.0f) tileObject.startRotation = 180.0f;
					else if (tileObject.StartRotation == 180.0f) tileObject.startRotation = 0.0f;
				}

				// positional movement
				if (tileObject.HasPositionalMovement())
				{
					Rotate(tileObject.positionalMovement.vector, centerPivot, sin, cos, mirrorX, mirrorY);
				}
			}
		}

		// Group movement vectors are turned the same way as the tiles.
		foreach (var linkedGroundGroup in linkedGroundGroupById.Values)
		{
			if (linkedGroundGroup.positionalMovement.IsValid())
			{
				Rotate(linkedGroundGroup.positionalMovement.vector, centerPivot, sin, cos, mirrorX, mirrorY);
			}
		}
	}

	/// <summary>
	/// Changes original in place: it shifts by the pivot, applies the integer rotation matrix,
	/// shifts back, then reflects each mirrored axis through the pivot. For example, mirrorX turns
	/// x = pivot.x + 3 into pivot.x - 3.
	/// </summary>
	private void Rotate(Coordinate original, Coordinate pivot, int sin, int cos, bool mirrorX, bool mirrorY)
	{
		// subtract pivot point to rotate around origin
		original.x -= pivot.x;
		original.y -= pivot.y;

		// apply rotate
		int nx = original.x * cos - original.y * sin;
		int ny = original.x * sin + original.y * cos;
		original.x = nx;
		original.y = ny;

		// add pivot point back
		original.x += pivot.x;
		original.y += pivot.y;

		// mirroring
		if (mirrorX)
		{
			int x = original.x - pivot.x;
			x *= -1;
			original.x = pivot.x + x;
		}

		if (mirrorY)
		{
			int y = original.y - pivot.y;
			y *= -1;
			original.y = pivot.y + y;
		}
	}
	#endregion

	#region Getters ////////////////////////////////////////////////////////////////////
	/// <summary>
	/// True for 0 &lt;= x &lt; gridSize.x and 0 &lt;= y &lt; gridSize.y.
	/// </summary>
	public bool IsCoordinateWithinGrid(Coordinate coordinate)
	{
		return (coordinate.x >= 0 && coordinate.y >= 0 && coordinate.x < gridSize.x && coordinate.y < gridSize.y);
	}

	/// <summary>
	/// Changes the passed coordinate in place; on a 6x6 grid, (7,-2) becomes (5,0).
	/// </summary>
	public void ClampCoordinateInGrid(Coordinate coordinate)
	{
		coordinate.x = Mathf.Clamp(coordinate.x, 0, gridSize.x - 1);
		coordinate.y = Mathf.Clamp(coordinate.y, 0, gridSize.y - 1);
	}

	/// <summary>
	/// Linear scan using Coordinate's == operator; returns the first match or null.
	/// </summary>
	public Tile TileAtCoordinate(Coordinate coordinate)
	{
		foreach (Tile tile in tiles)
		{
			if (tile.coordinate == coordinate)
			{
				return tile;
			}
		}

		return null;
	}

	/// <summary>
	/// The result follows tile list order, not the order of coordinates.
	/// </summary>
	public List<Tile> TilesAtCoordinates(IEnumerable<Coordinate> coordinates)
	{
		List<Tile> tilesAtCoordinates = new List<Tile>();
		foreach (Tile tile in tiles)
		{
			if (coordinates.Contains(tile.coordinate))
			{
				tilesAtCoordinates.Add(tile);
			}
		}
		return tilesAtCoordinates;
	}

	/// <summary>
	/// For ground, returns the other members of its group: in group {a,b,c}, object b gets [a,c].
	/// The list is a copy, so removing b leaves the group intact, and ground outside any group
	/// gives null. Other objects return their own linkedObjectIds list itself.
	/// </summary>
	public List<string> LinkedTileObjectIds(TileObject tileObject)
	{
		if (tileObject.IsGround)
		{
			List<string> groundIds = LinkedGroundIdsForGroundObjectId(tileObject.id);
			if (groundIds.IsEmpty())
			{
				return null;
			}
			groundIds.Remove(tileObject.id);
			return groundIds;
		}
		
		return tileObject.linkedObjectIds;
	}

	public bool HasLinkedObjects(TileObject tileObject)
	{
		return !LinkedTileObjectIds(tileObject).IsEmpty();
    }

    /// <summary>
    /// A group's movement takes precedence over the object's own.
    /// </summary>
    public PositionalMovement PositionalMovement(TileObject tileObject)
	{
		PositionalMovement movement = GroupPositionalMovementForGroundId(tileObject.id);
		
		return movement.IsValid() ? movement : tileObject.positionalMovement;
	}

	public bool HasPositionalMovement(TileObject tileObject)
	{
		return this.PositionalMovement(tileObject).IsValid();
    }
    #endregion

    #region Linked ground //////////////////////////////////////////////////////////////
    /// <summary>
    /// Merges the master's group, reusing its id or creating a random 8-character one, with the
    /// groups of each listed ground, and deletes the absorbed groups. Example: master m in G1 {m,x}
    /// linked with y from G2 {y,z} gives G1 {m,x,y,z} and drops G2. The group id is returned even
    /// when UpdateLinkedGroundGroup then removes the group.
    /// </summary>
    public string LinkGroundIds(List<string> groundIds, string masterGroundId, PositionalMovement positionalMovement)
	{
		string groupId = LinkedGroundGroupId(masterGroundId);
		HashSet<string> ids = new HashSet<string>() { masterGroundId };
		if (groupId == null)
		{
			groupId = StringExtensions.RandomAlphaNumericString(8);
		}
		else
		{
			ids.UnionWith(linkedGroundGroupById[groupId].groundObjectIds);
		}

		foreach (string groundId in groundIds)
		{
			string pairGroupId = LinkedGroundGroupId(groundId);
			
			// if there is a ground group we need to unlink its ids as well (we combine)
			if (pairGroupId != null)
			{
				ids.UnionWith(linkedGroundGroupById[pairGroupId].groundObjectIds);
				linkedGroundGroupById.Remove(pairGroupId);
			}
			else
			{
				ids.Add(groundId);
			}
		}

		UpdateLinkedGroundGroup(groupId, ids.ToList(), positionalMovement);
		return groupId;
	}

	/// <summary>
	/// Ids with no object are dropped, and each object found loses its own movement. The group is
	/// kept only with two or more ids and a valid movement. Otherwise it is removed, and a single
	/// remaining ground takes the movement back.
	/// </summary>
	private void UpdateLinkedGroundGroup(string groupId, List<string> groundIds, PositionalMovement positionalMovement)
	{
		HashSet<string> updatedGroundIds = new HashSet<string>(groundIds);
		HashSet<TileObject> tileObjects = new HashSet<TileObject>();

		foreach (string groundId in groundIds)
		{
			TileObject tileObject = TileObjectWithId(groundId);
			if (tileObject == null)
			{
				updatedGroundIds.Remove(groundId);
			}
			else
			{
				tileObjects.Add(tileObject);
				// the group has the positional movement instead
				tileObject.positionalMovement = null;
			}
		}
		
		if (updatedGroundIds.Count >= 2 && positionalMovement.IsValid())
		{
			linkedGroundGroupById[groupId] = new LinkedGroundGroup(groupId, updatedGroundIds, positionalMovement);
			this.Log("Ground group updated: " + linkedGroundGroupById[groupId].Description);
		}
		else
		{
			linkedGroundGroupById.Remove(groupId);

			if (updatedGroundIds.Count == 1)
			{
				tileObjects.First().positionalMovement = positionalMovement;
			}
			this.Log("Ground group removed: " + groupId);
		}

		// notify about link changes
		foreach (TileObject tileObject in tileObjects)
		{
			onTileObjectLinkUpdated.Invoke(tileObject);
		}
	}

	/// <summary>
	/// Works in two passes. First, each id is removed from its group, while every group member,
	/// removed ones included, is collected for notification. Then groups left with one id or none
	/// are deleted, and a sole survivor gets a clone of the group movement. Ids outside every group
	/// are ignored.
	/// </summary>
	public void UnlinkGroundIds(IEnumerable<string> groundIds)
	{
		HashSet<string> groupIds = new HashSet<string>();
		HashSet<string> tileObjectIds = new HashSet<string>();

		foreach (string groundId in groundIds)
		{
			string groupId = LinkedGroundGroupId(groundId);
			if (groupId == null)
			{
				continue;
			}

			// mark groups to be changed
			groupIds.Add(groupId);

			// ground ids for the group for notifying about the change
			tileObjectIds.UnionWith(linkedGroundGroupById[groupId].groundObjectIds);

			// unlink this specific id
			List<string> ids = linkedGroundGroupById[groupId].groundObjectIds;
			ids.Remove(groundId);
			
			this.Log("Ground group updated: " + linkedGroundGroupById[groupId].Description);
		}

		foreach (string groupId in groupIds)
		{
			List<string> ids = linkedGroundGroupById[groupId].groundObjectIds;
			
			// remove the group if only 1 (or less) ids are left
			if (ids.Count <= 1)
			{
				// put the positional movement on the remaining ground
				if (ids.Count == 1)
				{
					TileObject tileObject = TileObjectWithId(ids[0]);
					if (tileObject != null)
					{
						tileObject.positionalMovement = linkedGroundGroupById[groupId].positionalMovement.Clone();
					}
				}

				linkedGroundGroupById.Remove(groupId);
				this.Log("Ground group removed: " + groupId);
			}
		}

		// notify about link changes
		foreach (string tileObjectId in tileObjectIds)
		{
			TileObject tileObject = TileObjectWithId(tileObjectId);
			if (tileObject != null)
			{
				onTileObjectLinkUpdated.Invoke(tileObject);
			}
		}
	}
	
	/// <summary>
	/// Returns a copy of the group's ids. A non-empty id missing from the dictionary makes the
	/// indexer throw.
	/// </summary>
	public List<string> LinkedGroundIdsForGroupId(string groundGroupId)
	{
		if (groundGroupId.IsEmpty())
		{
			this.LogError("Trying to get linked ground ids for null ground group id");
			return null;
		}
		
		return new List<string>(linkedGroundGroupById[groundGroupId].groundObjectIds);
	}

	/// <summary>
	/// Returns an empty list, not null, for ground outside every group.
	/// </summary>
	public List<string> LinkedGroundIdsForGroundObjectId(string groundObjectId)
	{
		string groupId = LinkedGroundGroupId(groundObjectId);
		
		return groupId == null ? new List<string>() : LinkedGroundIdsForGroupId(groupId);
	}

	public string LinkedGroundGroupId(string groundObjectId)
	{
		return LinkedGroundGroup(groundObjectId)?.id;
	}
	
	/// <summary>
	/// Linear search that returns the first group listing the id.
	/// </summary>
	public LinkedGroundGroup LinkedGroundGroup(string groundObjectId)
	{
		foreach (var pair in linkedGroundGroupById)
		{
			if (pair.Value.groundObjectIds.Contains(groundObjectId))
			{
				return pair.Value;
			}
		}

		return null;
	}

	/// <summary>
	/// An invalid movement dissolves the whole group without giving movement back to its members. A
	/// valid one is stored as a clone.
	/// </summary>
	public void SetGroupPositionalMovement(string groupId, PositionalMovement positionalMovement)
	{
		if (!positionalMovement.IsValid())
		{
			if (linkedGroundGroupById.ContainsKey(groupId))
			{
				linkedGroundGroupById.Remove(groupId);
				this.Log("Ground group removed: " + groupId);
			}
			return;
		}
		
		linkedGroundGroupById[groupId].positionalMovement = positionalMovement.Clone();
		this.Log("Ground group updated: " + linkedGroundGroupById[groupId].Description);
	}

	/// <summary>
	/// Null when the ground is in no group.
	/// </summary>
	public PositionalMovement GroupPositionalMovementForGroundId(string groundId)
	{
		string groupId = LinkedGroundGroupId(groundId);

		return groupId == null ? null : linkedGroundGroupById[groupId].positionalMovement;
	}

	/// <summary>
	/// Notification walks the groups passed in, so only their members are reported.
	/// </summary>
	public void RestoreLinkedGroundGroupById(LinkedGroupsById linkedGroundGroupById)
	{
		this.linkedGroundGroupById = linkedGroundGroupById.Clone();
		foreach (var pair in linkedGroundGroupById)
		{
			foreach (string groundObjectId in pair.Value.groundObjectIds)
			{
				TileObject tileObject = TileObjectWithId(groundObjectId);
				if (tileObject != null)
				{
					onTileObjectLinkUpdated.Invoke(tileObject);
				}
			}
		}
	}

	/// <summary>
	/// Builds an operation that shortens the object's movement so it ends inside the grid. It
	/// returns null when there is no valid movement or nothing changes. Example: on a 6x6 grid, an
	/// object at (3,3) whose movement ends at (3,8) is clamped to (3,5), giving vector (0,2). If
	/// clamping lands on the start, the movement becomes null.
	/// </summary>
	public BuilderOperation AdjustPositionalMovementOperation(TileObject tileObject)
	{
		PositionalMovement fromMovement = this.PositionalMovement(tileObject);
		if (!fromMovement.IsValid())
		{
			return null;
		}
		
		PositionalMovement toMovement = fromMovement.Clone();
		
		PositionalMovement adjustedMovement = fromMovement.Clone();
		Coordinate endCoordinate = adjustedMovement.EndCoordinate(tileObject.startCoordinate);
		ClampCoordinateInGrid(endCoordinate);
		if (endCoordinate == tileObject.startCoordinate)
		{
			adjustedMovement = null;
		}
		else
		{
			adjustedMovement.vector = endCoordinate - tileObject.startCoordinate;
		}

		// toMovement is an unchanged copy of the current movement, so it is passed as the
		// operation's previous value.
		return adjustedMovement == toMovement 
			? null 
			: SetPositionalMovementOperation(tileObject, adjustedMovement, toMovement);
	}

	/// <summary>
	/// Wraps the per-object adjustments in one grouped operation; returns null when none are
	/// needed.
	/// </summary>
	public BuilderOperation GroupAdjustPositionalMovementOperation(IEnumerable<string> tileObjectIds)
	{
		List<IUndoableOperation> operations = new List<IUndoableOperation>();
		List<TileObject> tileObjects = TileObjectsWithIds(tileObjectIds);
		
		foreach (TileObject tileObject in tileObjects)
		{
			BuilderOperation operation = AdjustPositionalMovementOperation(tileObject);
			if (operation != null)
			{
				operations.Add(operation);
			}
		}

		return operations.IsEmpty() ? null : new GroupedBuilderOperation(operations);
	}
	#endregion

	#region Movement editor ////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Ungrouped objects get min (0,0) and max gridSize. For grouped ground the range shrinks so
	/// the whole group can shift without leaving the grid. On a 10-wide grid with members at x 2..5
	/// and this object at x 3, min.x is 1 and max.x is 8, matching group shifts of -2 to +4.
	/// </summary>
	public void GetPositionalMovementExtents(TileObject tileObject, out Coordinate min, out Coordinate max)
	{
		min = new Coordinate();
		max = gridSize.Clone();

		string groupId = LinkedGroundGroupId(tileObject.id);
		if (groupId != null)
		{
			// let each movement have the full size of the level
			List<string> groundIds = linkedGroundGroupById[groupId].groundObjectIds;
			List<TileObject> tileObjects = TileObjectsWithIds(groundIds);
			Coordinate groundMax = new Coordinate();
			Coordinate groundMin = gridSize.Clone();
			foreach (TileObject to in tileObjects)
			{
				Coordinate coordinate = to.startCoordinate;
				if (coordinate.x > groundMax.x)
				{ 
					groundMax.x = coordinate.x;
				}
				if (coordinate.x < groundMin.x)
				{ 
					groundMin.x = coordinate.x;
				}

				if (coordinate.y > groundMax.y)
				{
					groundMax.y = coordinate.y;
				}
				if (coordinate.y < groundMin.y)
				{
					groundMin.y = coordinate.y;
				}
			}

			max.x = gridSize.x - groundMax.x + tileObject.startCoordinate.x;
			max.y = gridSize.y - groundMax.y + tileObject.startCoordinate.y; 
			min.x = tileObject.startCoordinate.x - groundMin.x;
			min.y = tileObject.startCoordinate.y - groundMin.y;
		}
	}

	/// <summary>
	/// Grouped ground gets an operation on the group's movement, so all members change together.
	/// </summary>
	public BuilderOperation SetPositionalMovementOperation(TileObject tileObject, PositionalMovement toMovement, PositionalMovement fromMovement)
	{
		string groupId = LinkedGroundGroupId(tileObject.id);
		if (groupId != null)
		{
			return new SetGroupPositionalMovementOperation(groupId, toMovement, fromMovement);
		}

		return new SetPositionalMovementOperation(tileObject, toMovement, fromMovement);
	}
	#endregion

	#endregion

	#region Diffing and equality comparisons //////////////////////////////////////////////////

	/// <summary>
	/// Combines the tile and group sequence hashes, with 0 for an empty collection, so an empty
	/// definition hashes to 637. Group order follows dictionary enumeration.
	/// </summary>
	public override int GetHashCode()
	{
		int res = 13;
		res = res * 7 + (tiles.IsEmpty() ? 0 : tiles.GetSequenceHashCode());
		res = res * 7 + (linkedGroundGroupById.Count == 0 ? 0 : linkedGroundGroupById.Values.ToList().GetSequenceHashCode());
		return res;
	}
	#endregion

	/// <summary>
	/// Copies by serializing and reloading, so the copy also gets fresh gold ids, the current
	/// version and no listeners.
	/// </summary>
	public LevelDefinition Clone()
    {
		return FromJSON(ToJSON(), gridSize);
    }
}
