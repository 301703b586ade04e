/*
 * Undoable level-editor operations, each a BuilderOperation, that change the level definition held
 * by builderManager and, where needed, the live entities in builderManager.environment. Every Do
 * applies a change and every Undo reverses it, and each calls the matching base method last.
 * Several operations look their tile object up again by id when they apply rather than writing to
 * the TileObject passed in. Some build and run nested operations, such as erase, place, movement
 * adjustment and entity removal, and keep them so that Undo can reverse them in the opposite
 * order.
 */
using BravoNo;
using BravoNo.Networking;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Placing is the inverse of erasing the same tiles: Do runs the wrapped erase's Undo, Undo runs
/// its Do, and the affected cells and tile count come from that erase operation.
/// </summary>
public class PlaceTilesOperation : BuilderOperation {
    private EraseTilesOperation _eraseTilesOperation;
    
    public PlaceTilesOperation(ICollection<Tile> tiles) 
        : base(null) {
        _eraseTilesOperation = new EraseTilesOperation(tiles);
    }

    public override string Description {
        get => $"Place {_eraseTilesOperation.tiles.Count} tiles";
    }

    public override HashSet<Coordinate> AffectedCoordinates() {
        return _eraseTilesOperation.AffectedCoordinates();
    }

    public override void Do() {
        _eraseTilesOperation.Undo();
        base.Do();
    }

    public override void Undo() {
        _eraseTilesOperation.Do();
        base.Undo();
    }
}

/// <summary>
/// Swaps the tiles at a set of coordinates and the linked ground group map for new ones, and keeps
/// the old tiles and old map for Undo.
/// </summary>
public class ReplaceTilesOperation : BuilderOperation {
    List<Coordinate> _coordinates;
    PlaceTilesOperation _placeNewTilesOperation;
    /// <summary>
    /// Ids of every object on the new tiles, gathered once in the constructor; a repeated id is
    /// stored once.
    /// </summary>
    HashSet<string> _newTileObjectIds;
    /// <summary>
    /// Null when no old tiles were given, so Undo then leaves the coordinates empty after erasing
    /// them.
    /// </summary>
    PlaceTilesOperation _placeOldTilesOperation;
    Dictionary<string, LinkedGroundGroup> _newLinkedGroundGroupById;
    Dictionary<string, LinkedGroundGroup> _oldLinkedGroundGroupById;
    /// <summary>
    /// Rebuilt on every Do from the new object ids; it may be null, and then nothing is run or
    /// undone.
    /// </summary>
    BuilderOperation _groupedAdjustMovementOperation;

    public ReplaceTilesOperation(List<Coordinate> coordinates, List<Tile> newTiles, List<Tile> oldTiles, 
                                 Dictionary<string, LinkedGroundGroup> newLinkedGroundGroupById, 
                                 Dictionary<string, LinkedGroundGroup> oldLinkedGroundGroupById) 
        : base(null) {
        _coordinates = coordinates;
        _placeNewTilesOperation = new PlaceTilesOperation(newTiles);
        if (!oldTiles.IsEmpty()) {
            _placeOldTilesOperation = new PlaceTilesOperation(oldTiles);
        }
        _newLinkedGroundGroupById = newLinkedGroundGroupById.Clone();
        _oldLinkedGroundGroupById = oldLinkedGroundGroupById.Clone();

        _newTileObjectIds = new HashSet<string>();
        foreach (Tile tile in newTiles) {
            foreach (TileObject tileObject in tile.ObjectEnumerator()) {
                _newTileObjectIds.Add(tileObject.id);
            }
        }
    }

    public override string Description {
        get => "ReplaceTilesOperation";
    }

    /// <summary>
    /// With old tiles present the result is the union of both cell sets, e.g. new tiles on
    /// {(0,0),(1,0)} and old tiles on {(1,0),(2,0)} give {(0,0),(1,0),(2,0)}; otherwise the place
    /// operation's set is returned as is.
    /// </summary>
    public override HashSet<Coordinate> AffectedCoordinates() {
        if (_placeOldTilesOperation == null) {
            return _placeNewTilesOperation.AffectedCoordinates();
        }
        var union = new HashSet<Coordinate>(_placeNewTilesOperation.AffectedCoordinates());
        union.UnionWith(_placeOldTilesOperation.AffectedCoordinates());
        return union;
    }

    public override void Do() {
        // Erases whatever sits at the coordinates now, looked up at apply time rather than at
        // construction, so the new tiles go onto empty cells even if the level changed in between.
        List<Tile> tilesAtPosition = builderManager.levelDefinition.TilesAtCoordinates(_coordinates);
        new EraseTilesOperation(tilesAtPosition).Do();
        _placeNewTilesOperation.Do();
        // The new group map is restored before the adjustment is requested, so the adjustment is
        // built against the new links.
        builderManager.levelDefinition.RestoreLinkedGroundGroupById(_newLinkedGroundGroupById);
        _groupedAdjustMovementOperation = builderManager.levelDefinition.GroupAdjustPositionalMovementOperation(_newTileObjectIds);
        if (_groupedAdjustMovementOperation != null) {
            _groupedAdjustMovementOperation.Do();
        }
        base.Do();
    }

    public override void Undo() {
        // The adjustment is undone first, while the objects it moved are still placed; then the
        // cells are cleared and the old tiles and old group map are put back.
        if (_groupedAdjustMovementOperation != null) {
            _groupedAdjustMovementOperation.Undo();
        }
        List<Tile> tilesAtPosition = builderManager.levelDefinition.TilesAtCoordinates(_coordinates);
        new EraseTilesOperation(tilesAtPosition).Do();
        if (_placeOldTilesOperation != null) {
            _placeOldTilesOperation.Do();
        }
        builderManager.levelDefinition.RestoreLinkedGroundGroupById(_oldLinkedGroundGroupById);
        base.Undo();
    }
}

public class RotateOperation : BuilderOperation {
    float _toRotation;
    float _fromRotation;
    
    public RotateOperation(TileObject tileObject, float toRotation, float fromRotation) 
        : base(tileObject) {
        _toRotation = toRotation;
        _fromRotation = fromRotation;
    }

    public override string Description {
        get => "Rotate: " + _tileObject.Description;
    }

    public override void Do() {
        DoRotate(_toRotation);
        base.Do();
    }

    public override void Undo() {
        DoRotate(_fromRotation);
        base.Undo();
    }

    /// <summary>
    /// Writes the start rotation to the tile object the level definition holds under this id, then
    /// updates the live entity: an IRotateOption component is notified if present, otherwise a
    /// rotational movement component is turned to the angle, and with neither only the definition
    /// changes.
    /// </summary>
    void DoRotate(float rotation) {
        TileObject levelTileObject = builderManager.levelDefinition.TileObjectWithId(_tileObject.id);
        levelTileObject.startRotation = rotation;

        LevelEntity entity = builderManager.environment.EntityWithObjectId(_tileObject.id);
        IRotateOption rotateOption = entity.GetComponent<IRotateOption>();
        if (rotateOption != null) {
            rotateOption.OnStartRotationUpdated(rotation);
        }
        else if (entity.rotationalMovementComponent != null) {
            entity.rotationalMovementComponent.RotateTo(rotation);
        }
    }
}

public class SetContainedObjectOperation : BuilderOperation {
    ContainedTileObject _toObject;
    ContainedTileObject _fromObject;
    BuilderOperation _requiredObjectRemovalOperation;
    
    public SetContainedObjectOperation(TileObject tileObject, ContainedTileObject toObject, ContainedTileObject fromObject) 
        : base(tileObject) {
        _toObject = toObject;
        _fromObject = fromObject;
    }

    public override string Description {
        get => "Set Contained Object for object: " + _tileObject.Description;
    }

    /// <summary>
    /// When a new contained object is set, the entity placer may return a removal operation for
    /// that object's name; it runs first and is kept for Undo. A null new object removes nothing.
    /// </summary>
    public override void Do() {
        if (_toObject != null) {
            _requiredObjectRemovalOperation = builderManager.entityPlacer.RequiredEntityRemovalOperation(_toObject.name);
            if (_requiredObjectRemovalOperation != null) {
                _requiredObjectRemovalOperation.Do();
            }
        }
        SetContainedObject(_toObject);
        base.Do();
    }

    /// <summary>
    /// Reverse order of Do: the previous contained object comes back before the removal is undone.
    /// </summary>
    public override void Undo() {
        SetContainedObject(_fromObject);
        if (_requiredObjectRemovalOperation != null) {
            _requiredObjectRemovalOperation.Undo();
        }
        base.Undo();
    }

    void SetContainedObject(ContainedTileObject containedTileObject) {
        builderManager.entityPlacer.SetContainedTileObject(_tileObject.id, containedTileObject);
    }
}

/// <summary>
/// Sets or clears the positional movement shared by a linked ground group, found by group id.
/// </summary>
public class SetGroupPositionalMovementOperation : BuilderOperation {
    string _groupId;
    LinkedGroundGroup _linkedGroundGroup;
    PositionalMovement _toPositionalMovement;
    PositionalMovement _fromPositionalMovement;
    HashSet<Coordinate> _affectedCoordinates;

    /// <summary>
    /// The group object and the start coordinates of its ground objects are captured here, once,
    /// and reused by every later Do, Undo and AffectedCoordinates call.
    /// </summary>
    public SetGroupPositionalMovementOperation(string groupId, PositionalMovement to, PositionalMovement from) : base(null) {
        _groupId = groupId;
        _linkedGroundGroup = builderManager.levelDefinition.linkedGroundGroupById[groupId];
        _toPositionalMovement = to;
        _fromPositionalMovement = from;
        List<string> groundGroupIds = _linkedGroundGroup.groundObjectIds;
        List<TileObject> tileObjects = builderManager.levelDefinition.TileObjectsWithIds(groundGroupIds);
        _affectedCoordinates = new HashSet<Coordinate>();
        foreach (TileObject tileObject in tileObjects) {
            _affectedCoordinates.Add(tileObject.startCoordinate);
        }
    }

    public override string Description {
        get => "Group positional movement " + _groupId;
    }

    public override HashSet<Coordinate> AffectedCoordinates() {
        return _affectedCoordinates;
    }

    public override void Do() {
        SetGroupPositionalMovement(_toPositionalMovement);
        base.Do();
    }

    public override void Undo() {
        // When the forward change applied a null movement, the group captured at construction is
        // written back under its id before the old movement is applied.
        if (_toPositionalMovement == null) {
            builderManager.levelDefinition.linkedGroundGroupById[_groupId] = _linkedGroundGroup;
        }
        SetGroupPositionalMovement(_fromPositionalMovement);
        base.Undo();
    }

    /// <summary>
    /// After the definition changes, each ground object of the captured group has its movement line
    /// redrawn through UpdatePositionalMovementLine with a null second argument.
    /// </summary>
    void SetGroupPositionalMovement(PositionalMovement positionalMovement) {
        builderManager.levelDefinition.SetGroupPositionalMovement(_groupId, positionalMovement);
        foreach (string id in _linkedGroundGroup.groundObjectIds) {
            LevelEntity entity = builderManager.environment.EntityWithObjectId(id);
            builderManager.UpdatePositionalMovementLine(entity, null);
        }
    }
}

public class SetLinkedObjectIdsOperation : BuilderOperation {
    List<string> _fromIds;
    List<string> _toIds;

    public SetLinkedObjectIdsOperation(TileObject tileObject, List<string> toIds, List<string> fromIds) 
        : base(tileObject) {
        _toIds = toIds;
        _fromIds = fromIds;
    }

    /// <summary>
    /// With this constructor both id lists stay null, as fromIds and toIds then show.
    /// </summary>
    public SetLinkedObjectIdsOperation(TileObject tileObject) 
        : base(tileObject) {
    }

    public List<string> fromIds {
        get => _fromIds;
    }

    public List<string> toIds {
        get => _toIds;
    }

    public override string Description {
        get => "Set Linked Object Ids: " + _tileObject.Description;
    }

    public override void Do() {
        SetLinkedObjectIds(_toIds);
        base.Do();
    }

    public override void Undo() {
        SetLinkedObjectIds(_fromIds);
        base.Undo();
    }

    /// <summary>
    /// Does nothing when the level holds no object with this id. An empty list is stored as null,
    /// e.g. [] becomes null while ["a","b"] becomes a new list holding "a" and "b", so later
    /// changes to the operation's lists don't reach the definition.
    /// </summary>
    void SetLinkedObjectIds(List<string> linkedObjectIds) {
        TileObject tileObject = builderManager.levelDefinition.TileObjectWithId(_tileObject.id);
        if (tileObject == null) {
            return;
        }
        if (linkedObjectIds.IsEmpty()) {
            tileObject.linkedObjectIds = null;
        }
        else {
            tileObject.linkedObjectIds = new List<string>(linkedObjectIds);
        }
    }
}

public class SetPositionalMovementOperation : BuilderOperation {
    PositionalMovement _toPositionalMovement;
    PositionalMovement _fromPositionalMovement;
    
    public SetPositionalMovementOperation(TileObject tileObject, PositionalMovement toPositionalMovement, PositionalMovement fromPositionalMovement) 
        : base(tileObject) {
        _toPositionalMovement = toPositionalMovement;
        _fromPositionalMovement = fromPositionalMovement;
    }

    public override string Description {
        get => "Set Positional Movement: " + _tileObject.Description;
    }

    public override void Do() {
        SetPositionalMovement(_toPositionalMovement);
        base.Do();
    }

    public override void Undo() {
        SetPositionalMovement(_fromPositionalMovement);
        base.Undo();
    }

    /// <summary>
    /// Stores a Clone of the movement, or null, on the definition's object, then redraws that
    /// entity's movement line.
    /// </summary>
    void SetPositionalMovement(PositionalMovement positionalMovement) {
        TileObject tileObject = builderManager.levelDefinition.TileObjectWithId(_tileObject.id);
        tileObject.positionalMovement = positionalMovement == null ? null : positionalMovement.Clone();
        LevelEntity entity = builderManager.environment.EntityWithObjectId(_tileObject.id);
        builderManager.UpdatePositionalMovementLine(entity, null);
    }
}

public class SetRotationalMovementOperation : BuilderOperation {
    RotationalMovement _toRotationalMovement;
    RotationalMovement _fromRotationalMovement;

    public SetRotationalMovementOperation(TileObject tileObject, RotationalMovement toRotationalMovement, RotationalMovement fromRotationalMovement)
        : base(tileObject) {
        _toRotationalMovement = toRotationalMovement;
        _fromRotationalMovement = fromRotationalMovement;
    }

    public override string Description {
        get => "Set Rotational Movement: " + _tileObject.Description;
    }

    public override void Do() {
        SetRotationalMovement(_toRotationalMovement);
        base.Do();
    }

    public override void Undo() {
        SetRotationalMovement(_fromRotationalMovement);
        base.Undo();
    }

    /// <summary>
    /// Assigns the given instance itself, with no clone and no entity refresh, unlike the
    /// positional variant.
    /// </summary>
    void SetRotationalMovement(RotationalMovement rotationalMovement) {
        TileObject tileObject = builderManager.levelDefinition.TileObjectWithId(_tileObject.id);
        tileObject.rotationalMovement = rotationalMovement;
    }
}

public class SetStartFeatureMaskOperation : BuilderOperation {
    TileObject.StartFeatureAttributes _toMask;
    TileObject.StartFeatureAttributes _fromMask;
    
    public SetStartFeatureMaskOperation(TileObject tileObject, TileObject.StartFeatureAttributes toMask, TileObject.StartFeatureAttributes fromMask) 
        : base(tileObject) {
        _toMask = toMask;
        _fromMask = fromMask;
    }

    public override string Description {
        get => "Set Start Feature Mask: " + _tileObject.Description;
    }

    public override void Do() {
        SetStartFeatureMask(_toMask);
        base.Do();
    }

    public override void Undo() {
        SetStartFeatureMask(_fromMask);
        base.Undo();
    }

    void SetStartFeatureMask(TileObject.StartFeatureAttributes mask) {
        TileObject tileObject = builderManager.levelDefinition.TileObjectWithId(_tileObject.id);
        tileObject.StartFeatureMask = mask;
    }
}

/// <summary>
/// Links a ground object to a master ground object's group, or unlinks it if it is already linked;
/// the direction is fixed once, in the constructor.
/// </summary>
public class ToggleLinkedGroundIdsOperation : BuilderOperation {
    string _otherGroundId;
    PositionalMovement _positionalMovement;
    HashSet<Coordinate> _affectedCoordinates;
    bool _toggleOn;
    Dictionary<string, LinkedGroundGroup> _originalLinkedGroundGroupById;
    BuilderOperation _adjustMovementOperation;

    public ToggleLinkedGroundIdsOperation(TileObject groundObject, string masterGroundId, PositionalMovement positionalMovement) 
        : base(groundObject) {
        List<string> linkedGroundIds = builderManager.levelDefinition.LinkedGroundIdsForGroundObjectId(masterGroundId);
        // True when the object is not yet among the master's linked ids, so Do links and Undo
        // unlinks; false swaps the two.
        _toggleOn = !linkedGroundIds.Contains(tileObject.id);
        _otherGroundId = masterGroundId;
        _positionalMovement = positionalMovement;
        // Affected cells are the start coordinates of the master, this object and every object
        // linked to the master when the operation is built.
        var concernedObjectIds = new HashSet<string> { masterGroundId };
        concernedObjectIds.Add(tileObject.id);

        concernedObjectIds.UnionWith(builderManager.levelDefinition.LinkedGroundIdsForGroundObjectId(masterGroundId));
        List<TileObject> activeGroundObjects = builderManager.levelDefinition.TileObjectsWithIds(concernedObjectIds.ToList());
        _affectedCoordinates = new HashSet<Coordinate>();
        foreach (TileObject tileObject in activeGroundObjects) {
            _affectedCoordinates.Add(tileObject.startCoordinate);
        }
    }

    public override string Description {
        get => "Link " + tileObject.id + " to " + _otherGroundId;
    }

    public override HashSet<Coordinate> AffectedCoordinates() {
        return _affectedCoordinates;
    }

    public override void Do() {
        if (_toggleOn) {
            DoLink();
        }
        else {
            DoUnlink();
        }
        base.Do();
    }

    public override void Undo() {
        if (_toggleOn) {
            DoUnlink();
        }
        else {
            DoLink();
        }
        base.Undo();
    }

    /// <summary>
    /// DoLink and DoUnlink share one snapshot of the whole group map. Whichever runs with no
    /// snapshot saves one and makes the real change; the next call restores that snapshot and
    /// clears it. Trace for a link: Do saves, links and runs the adjustment; Undo reaches DoUnlink,
    /// which undoes the adjustment and restores the map; a redo finds no snapshot and links again.
    /// </summary>
    void DoLink() {
        if (_originalLinkedGroundGroupById == null) {
            _originalLinkedGroundGroupById = builderManager.levelDefinition.linkedGroundGroupById.Clone();
            builderManager.levelDefinition.LinkGroundIds(new List<string> { tileObject.id }, _otherGroundId, _positionalMovement);
            BuilderOperation operation = builderManager.levelDefinition.AdjustPositionalMovementOperation(tileObject);
            _adjustMovementOperation = operation;
            if (operation != null) {
                operation.Do();
            }
        }
        else {
            builderManager.levelDefinition.RestoreLinkedGroundGroupById(_originalLinkedGroundGroupById);
            _originalLinkedGroundGroupById = null;
        }
    }

    /// <summary>
    /// For an unlink, Do saves the map and unlinks; Undo reaches DoLink with the snapshot set and
    /// only restores the map. Only the link path creates an adjustment, so this branch undoes one
    /// only after a link.
    /// </summary>
    void DoUnlink() {
        if (_originalLinkedGroundGroupById == null) {
            _originalLinkedGroundGroupById = builderManager.levelDefinition.linkedGroundGroupById.Clone();
            builderManager.levelDefinition.UnlinkGroundIds(new List<string> { tileObject.id });
        }
        else {
            if (_adjustMovementOperation != null) {
                _adjustMovementOperation.Undo();
                _adjustMovementOperation = null;
            }
            builderManager.levelDefinition.RestoreLinkedGroundGroupById(_originalLinkedGroundGroupById);
            _originalLinkedGroundGroupById = null;
        }
    }
}
