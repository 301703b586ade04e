/*
 * Drives tile stretching and the edits it makes. TileStretcherDragger moves a handle with the
 * pointer, clamps it against its start position and the range 0 to maxPosition, snaps it to whole
 * units on release, and reports each move to its delegate. TileStretcherObjectManager places
 * clones of a model tile object on the coordinates it is given and measures every update against a
 * copy of the level taken at construction. It keeps contained-entity limits and linked ground
 * groups consistent, and CommitUpdates records the whole stretch as one undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using BravoNo;

public interface ITileStretcherDraggerDelegate
{
    void DraggerDidMoveDrag(TileStretcherDragger dragger, Vector2 newLocation);
}

public partial class TileStretcherDragger: MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool clampMinX;
    public bool clampMinY;

    public bool clampMaxX;
    public bool clampMaxY;

    public Direction8 corner;

    public ITileStretcherDraggerDelegate draggerDelegate;

    RectTransform _rectTransform;
    public RectTransform rectTransform {
        get {
            if (_rectTransform == null) {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    void Start()
    {
        // The clamp reference, recorded once, so every drag clamps against where the handle first
        // stood.
        _originalPosition = transform.position;
    }

    #region IBeginDragHandler

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        _startPosition = transform.position;
        _beginDragPosition = WorldPosition(eventData);
    }

    #endregion

    #region IDragHandler

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        Vector2 worldPos = WorldPosition(eventData);
        // Moves by the pointer's travel since the drag began, so grabbing off-centre does not
        // jump. With start (3,2) and the pointer going from (3.4,2.1) to (5.4,2.1), the handle
        // moves to (5,2) before clamping.
        transform.position = ClampPosition(_startPosition + (worldPos - _beginDragPosition));
        draggerDelegate.DraggerDidMoveDrag(this, transform.position);
    }

    #endregion

    #region IEndDragHandler

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        Vector2 worldPos = WorldPosition(eventData);
        // On release the handle goes to the pointer's own position rounded to whole units, not to
        // start plus offset, so (4.6,2.3) becomes (5,2) before clamping.
        Vector2 roundedPos = VectorExtensions.Round(worldPos, 0);
        transform.position = ClampPosition(roundedPos);
        draggerDelegate.DraggerDidMoveDrag(this, transform.position);
    }

    #endregion

    Vector2 WorldPosition(BaseEventData eventData)
    {
        PointerEventData pointerData = eventData as PointerEventData;
        Vector3 worldPos = UICamera.main.ScreenToWorldPoint(pointerData.position);
        return worldPos;
    }

    Vector2 ClampPosition(Vector2 position)
    {
        Vector2 clampedPos = position;
        // Each check reads the unclamped position and the min checks run after the max checks, so
        // when both flags are set on one axis the min result wins.
        if (clampMaxX) {
            clampedPos.x = Mathf.Min(position.x, _originalPosition.x);
        }
        if (clampMaxY) {
            clampedPos.y = Mathf.Min(position.y, _originalPosition.y);
        }
        if (clampMinX) {
            clampedPos.x = Mathf.Max(position.x, _originalPosition.x);
        }
        if (clampMinY) {
            clampedPos.y = Mathf.Max(position.y, _originalPosition.y);
        }
        // With original x 4 and clampMaxX, x 6 becomes 4, while x -1 passes the first checks and
        // is raised to 0 here.
        clampedPos.x = Mathf.Min(Mathf.Max(clampedPos.x, 0f), maxPosition.x);
        clampedPos.y = Mathf.Min(Mathf.Max(clampedPos.y, 0f), maxPosition.y);
        return clampedPos;
    }

    #region IPointerEnterHandler

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        // Grows the handle from scale 1 to 1.5 on hover; on exit it eases back to 1.
        FloatEaser easer = new FloatEaser(1f, 1.5f, 8f, EaseFunction.EaseOut);
        this.AnimateScale(easer, rectTransform, null);
    }

    #endregion

    #region IPointerExitHandler

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        FloatEaser easer = new FloatEaser(1.5f, 1f, 8f, EaseFunction.EaseIn);
        this.AnimateScale(easer, rectTransform, null);
    }

    #endregion
}

/// <summary>
/// Holds the live preview of one stretch, with one applied PlaceOperation per covered coordinate,
/// plus the baseline needed to rebuild links and build the final undo step.
/// </summary>
public class TileStretcherObjectManager
{
    TileObject _modelTileObject;
    PositionalMovement _originalPositionalMovement;
    Dictionary<Coordinate, PlaceOperation> _placeOperationByCoordinate = new Dictionary<Coordinate, PlaceOperation>();

    BuilderManager _builderManager;
    LevelDefinition _originalLevelDefinition;
    BuilderOperation _groupAdjustMovementOperation;

    bool _honorContainedEntityLimits;
    /// <summary>
    /// Starts at zero or below when the level already meets the limit. Each placed clone with a
    /// contained object uses one, and each removed clone gives one back.
    /// </summary>
    int _containedEntityCountRemaining;

    bool _linkNewGrounds;

    public TileStretcherObjectManager(TileObject modelTileObject, BuilderManager builderManager)
    {
        _modelTileObject = modelTileObject;
        _originalPositionalMovement = builderManager.levelDefinition.PositionalMovement(modelTileObject)?.Clone();
        _builderManager = builderManager;
        // The level as it was before the stretch. Each update rebuilds ground links from it, and
        // CommitUpdates uses it as the undo state.
        _originalLevelDefinition = builderManager.levelDefinition.Clone();

        _honorContainedEntityLimits = _modelTileObject.HasContainedObject() && _builderManager.entityLimitByName.ContainsKey(_modelTileObject.containedObject.name);
        if (_honorContainedEntityLimits) {
            string containedName = _modelTileObject.containedObject.name;
            // A limit of 5 with 3 already placed leaves 2, so only the first two new clones keep
            // their contained object.
            _containedEntityCountRemaining = _builderManager.entityLimitByName[containedName] - _builderManager.entityPlacer.EntityCount(containedName);
        }

        _linkNewGrounds = _modelTileObject.IsGround && _originalLevelDefinition.HasPositionalMovement(_modelTileObject);
    }

    public void UpdateStretchedCoordinates(IEnumerable<Coordinate> coordinates)
    {
        // Diffs against the previous call: going from {A,B} to {B,C} removes A, then adds C, and
        // leaves B's clone in place. Removal runs first so the refunded limit counts are available
        // to the new clones.
        Coordinate[] oldCoordinates = _placeOperationByCoordinate.Keys.ToArray();
        HashSet<Coordinate> removedCoordinates = new HashSet<Coordinate>(oldCoordinates);
        removedCoordinates.ExceptWith(coordinates);
        RemoveCoordinates(removedCoordinates);

        HashSet<Coordinate> newCoordinates = new HashSet<Coordinate>(coordinates);
        newCoordinates.ExceptWith(oldCoordinates);
        AddCoordinates(newCoordinates);

        // Clean up linked ground groups that existed before
        if (_modelTileObject.IsGround) {
            // Restoring the baseline on every call means the relinking or unlinking below starts
            // from scratch each time instead of piling up. A clone of the baseline dictionary is
            // passed, not the dictionary itself.
            _builderManager.levelDefinition.RestoreLinkedGroundGroupById(_originalLevelDefinition.linkedGroundGroupById.Clone());
        }

        if (_linkNewGrounds) {
            if (_placeOperationByCoordinate.Any()) {
                var tileObjects = _placeOperationByCoordinate.Values.Select(operation => operation.tileObject);
                var groundIds = tileObjects.Select(tileObject => tileObject.id).ToList();
                // All clones join the model's group with the movement captured at construction.
                // The group adjustment runs directly, not through the undo manager.
                _builderManager.levelDefinition.LinkGroundIds(groundIds, _modelTileObject.id, _originalPositionalMovement);
                _groupAdjustMovementOperation = _builderManager.levelDefinition.GroupAdjustPositionalMovementOperation(groundIds);
                _groupAdjustMovementOperation?.Do();
                foreach (var tileObject in tileObjects) {
                    _builderManager.OnTileObjectLinkUpdated(tileObject);
                }
            } else {
                _modelTileObject.positionalMovement = _originalPositionalMovement?.Clone();
            }
        } else if (_modelTileObject.IsGround) {
            // Without linking, the ground tiles that the clones now cover are unlinked by their
            // baseline ids; a coordinate with no ground yields a null id.
            var originalGroundCoordinates = _placeOperationByCoordinate.Values.Select((operation) => operation.tileObject.startCoordinate);
            var stretchedLinkedIds = _originalLevelDefinition.TilesAtCoordinates(originalGroundCoordinates).Select((tile) => tile.GroundObject()?.id);
            _builderManager.levelDefinition.UnlinkGroundIds(stretchedLinkedIds);
        }

        HashSet<Coordinate> surroundingCoordinates = new HashSet<Coordinate>(newCoordinates);
        surroundingCoordinates.UnionWith(removedCoordinates);
        UpdateTilesetCoordinatesSurrounding(surroundingCoordinates);

        UpdatePositionalMovementLineHighlights(coordinates.Union(new Coordinate[] { _modelTileObject.startCoordinate }));
    }

    void RemoveCoordinates(IEnumerable<Coordinate> removedCoordinates)
    {
        var groundIdsToRemove = new List<string>(removedCoordinates.Count());
        foreach (Coordinate coordinate in removedCoordinates) {
            // Indexing requires a key, which holds because UpdateStretchedCoordinates passes only
            // coordinates taken from the keys.
            if (_honorContainedEntityLimits && _placeOperationByCoordinate[coordinate].tileObject.ContainedObject != null) {
                _containedEntityCountRemaining++;
            }
            if (_linkNewGrounds) {
                groundIdsToRemove.Add(_placeOperationByCoordinate[coordinate].tileObject.id);
            }
            _placeOperationByCoordinate[coordinate].Undo();
            _placeOperationByCoordinate.Remove(coordinate);
        }
        if (groundIdsToRemove.Any()) {
            _builderManager.levelDefinition.UnlinkGroundIds(groundIdsToRemove);
        }
    }

    void AddCoordinates(IEnumerable<Coordinate> addedCoordinates)
    {
        foreach (Coordinate coordinate in addedCoordinates) {
            TileObject newTileObject = _modelTileObject.Clone();
            newTileObject.AssignRandomId();
            newTileObject.startCoordinate = coordinate;
            if (_honorContainedEntityLimits) {
                // Once the budget is used up, further clones are still placed but without the
                // contained object.
                if (_containedEntityCountRemaining <= 0) {
                    newTileObject.containedObject = null;
                } else {
                    _containedEntityCountRemaining--;
                }
            }
            if (_linkNewGrounds) {
                newTileObject.positionalMovement = null;
            }
            _placeOperationByCoordinate[coordinate] = new PlaceOperation(newTileObject, null);
            // Applied immediately for the preview rather than through the undo manager;
            // CommitUpdates records the result instead.
            _placeOperationByCoordinate[coordinate].Do();
        }
    }

    void UpdateTilesetCoordinatesSurrounding(IEnumerable<Coordinate> coordinates)
    {
        HashSet<Coordinate> surroundingCoordinates = new HashSet<Coordinate>();
        foreach (Coordinate coordinate in coordinates) {
            surroundingCoordinates.Add(coordinate);
            // Each coordinate plus its eight neighbours, gathered without duplicates for one
            // tileset update.
            surroundingCoordinates.UnionWith(coordinate.AdjacentCoordinate8s());
        }
        _builderManager.environment.tilesetSystem.UpdateTilesetsAtCoordinates(surroundingCoordinates);
    }

    void UpdatePositionalMovementLineHighlights(IEnumerable<Coordinate> coordinates)
    {
        foreach (Coordinate coordinate in coordinates) {
            List<LevelEntity> entities = _builderManager.environment.EntitiesWithStartCoordinate(coordinate);
            foreach (LevelEntity entity in entities) {
                // Entities on other layers at these coordinates are set unhighlighted.
                _builderManager.SetPositionalMovementLineHighlighted(entity, entity.tileObject.Layer == _modelTileObject.Layer);
            }
        }
    }

    public void CommitUpdates()
    {
        if (_placeOperationByCoordinate.Any()) {
            var coordinates = _placeOperationByCoordinate.Keys.ToList();
            // originalTiles is read from the live level, which already holds the stretch, and
            // originalTilesWithoutStretch from the baseline; the two link dictionaries follow the
            // same split. When nothing is placed, no undo step is recorded.
            var originalTiles = _builderManager.levelDefinition.TilesAtCoordinates(coordinates);
            var originalTilesWithoutStretch = _originalLevelDefinition.TilesAtCoordinates(coordinates);
            var originalLinkedGroundGroupById = _builderManager.levelDefinition.linkedGroundGroupById;
            var previousLinkedGroundGroupById = _originalLevelDefinition.linkedGroundGroupById;
            var op = new ReplaceTilesOperation(coordinates, originalTiles, originalTilesWithoutStretch, originalLinkedGroundGroupById, previousLinkedGroundGroupById);
            _builderManager.undoManager.AddOperation(op);
        }
    }
}
