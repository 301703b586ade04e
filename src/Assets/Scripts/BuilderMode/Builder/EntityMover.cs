/*
 * Drags a prototype entity under the pointer so the builder can place it, either as a new toolbox
 * item or as an object lifted out of the level. BeginMove records the original tile object and
 * erases it from the level through an EraseOperation when it already has an entity there. It then
 * unpools a prototype parented to this object and spawns a tile highlight, and Update re-aligns
 * the prototype, highlight and movement line every frame. EndMove with a coordinate commits a
 * PlaceOperation to the undo manager, grouped with the erase when the object was lifted from the
 * level, or falls back to CancelMove, which undoes the erase. The parameterless EndMove pools the
 * prototype and clears all move state.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;

public class EntityMover : MonoBehaviour
{
    /// <summary>
    /// Tint applied to the highlight's SpriteRenderer while the hovered coordinate passes
    /// IsValidPlacement; invalidTileColor is used otherwise.
    /// </summary>
    public Color validTileColor;
    public Color invalidTileColor;

    /// <summary>
    /// Non-null exactly while a move is in progress; IsMoving keys off it, and EndMove pools and
    /// clears it.
    /// </summary>
    private LevelEntity  _prototypeEntity;
    /// <summary>
    /// Set only when BeginMove lifted an existing entity out of the environment; CancelMove undoes
    /// it, and a successful EndMove groups it with the place so one undo reverts both.
    /// </summary>
    private EraseOperation _eraseOperation;

    private BuilderManager _builderManager;
    private GameObject     _tileHighlight;

    /// <summary>
    /// Components on the prototype that implement IBuilderCallbacks, captured when it is unpooled;
    /// they can veto placements and receive a per-frame EntityMoverUpdate.
    /// </summary>
    private IBuilderCallbacks[] _entityBuilderCallbacks;

    private TileObject _originalTileObject;
    /// <summary>
    /// Snapshot of the lifted object's linked ground group, taken before the erase runs, so its
    /// positional movement can still be drawn and handed to the PlaceOperation.
    /// </summary>
    private LinkedGroundGroup _originalLinkedGroundGroup;
    
    public LevelEntity   prototypeEntity => _prototypeEntity;
    public EraseOperation eraseOperation  => _eraseOperation;
    
    public bool IsMoving => prototypeEntity != null;
    public bool IsMovingFromEnvironment => _eraseOperation != null;
    
    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null)
            {
                _builderManager = GetComponent<BuilderManager>();
            }

            return _builderManager;
        }
    }

    /// <summary>
    /// Static so the rules can be checked without a mover. Placement fails if any callback rejects
    /// the coordinate. It also fails if the entity is solid and a solid entity starts at that
    /// coordinate in the entity's own layer or its dynamic layer. Grid bounds are not checked here;
    /// the instance overload adds that.
    /// </summary>
    public static bool IsValidPlacement(LevelEntity entity, Coordinate coordinate, IBuilderCallbacks[] entityBuilderCallbacks, BuilderManager builderManager)
    {
        // check if any entity's components say the placement is invalid (walls along the edge of the grid)
        if (!entityBuilderCallbacks.IsEmpty())
        {
            foreach (var callbacks in entityBuilderCallbacks)
            {
                if (!callbacks.IsValidPlacement(builderManager, coordinate))
                {
                    return false;
                }
            }   
        }

        // check if there are any solid entities such as rocks preventing the placement of a solid entity
        if (entity.IsSolid())
        {
            // A set, so a dynamic layer equal to the base layer is only checked once.
            var layers = new HashSet<Tile.Layer> { entity.tileObject.Layer };
            
            var dynamicLayerComponent = entity.GetComponent<IDynamicLayer>();
            if (dynamicLayerComponent != null)
            {
                layers.Add(dynamicLayerComponent.DynamicLayer());
            }

            foreach (var layer in layers)
            {
                var entities = builderManager.environment.EntitiesWithStartCoordinate(coordinate, layer);
                if (!entities.IsEmpty())
                {
                    // Only the first entity starting at the coordinate in that layer is
                    // considered.
                    var occupyingEntity = entities.First();
                    var occupyingTileObject = occupyingEntity.tileObject;
                    if (occupyingEntity.IsSolid())
                    {
                        // A solid occupant blocks the placement unless it exists in the level
                        // definition and shares the entity's own layer. An occupant found only on
                        // the dynamic layer, or missing from the definition, rejects the
                        // placement.
                        if (builderManager.levelDefinition.TileObjectWithId(occupyingTileObject.id) == null || occupyingTileObject.Layer != entity.tileObject.Layer)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// beginMove is called when an item from a tile set is selected so that it can be moved.
    /// </summary>
    public void BeginMove(GameObject entityObject, TileObject originalTileObject = null, bool endAllEditing = true)
    {
        _originalTileObject = originalTileObject;
        if (_originalTileObject != null)
        {
            // Taken before the erase below removes the object from the level.
            _originalLinkedGroundGroup = builderManager.levelDefinition.LinkedGroundGroup(originalTileObject.id)?.Clone();
        }
        
        if (endAllEditing)
        {
            builderManager.EndEditing();   
        }
        
        // The system cursor is hidden while the prototype stands in for it; EndMove makes it
        // visible again.
        Cursor.visible = false;
        
        // Only objects that currently have an environment entity are erased. For a toolbox item
        // the original is null, nothing is removed and IsMovingFromEnvironment stays false.
        if (_originalTileObject != null && builderManager.environment.EntityWithObjectId(_originalTileObject.id) != null)
        {
            _eraseOperation = new EraseOperation(_originalTileObject);
            _eraseOperation.Do();
            _eraseOperation.UpdateAffectedTilesetSprites();
        }
        
        InstantiatePrototypeEntity(entityObject, _originalTileObject);
        CreateTileHighlight();

        // Positions the prototype and highlight right away instead of waiting for the next Update.
        UpdatePosition();
    }

    private void InstantiatePrototypeEntity(GameObject entityObject, TileObject tileObject)
    {
        var applyDefaults = false;
        
        // A toolbox item has no tile object, so one is fetched by entity name and the callbacks
        // apply their defaults. A lifted object goes through Clone() instead, and CancelMove later
        // puts _originalTileObject back on the prototype.
        if (tileObject == null)
        {
            tileObject        = TileObjectManager.GetTileObject(entityObject.GetEntityName());
            applyDefaults = true;
        }
        else
        {
            tileObject = tileObject.Clone();
        }

        tileObject.startCoordinate = new Coordinate(0,0);
        
        // The setup callback runs on the unpooled entity, capturing its callbacks and parenting it
        // under this object.
        _prototypeEntity = LevelEntityFactory.Instance.UnpoolEntity(tileObject, null, entity =>
        {
            _entityBuilderCallbacks = entity.GetComponents<IBuilderCallbacks>();
            
            if (applyDefaults)
            {
                foreach (var callbacks in _entityBuilderCallbacks)
                {
                    callbacks.ApplyTileObjectDefaults();
                }
            }
            
            entity.transform.parent = transform;
        });

        _prototypeEntity.name = "EntityMover-Prototype";
            
        _prototypeEntity.sorter.UpdateSortingLayer("BuilderEntityDrag", true);
        _prototypeEntity.sorter.UpdateObjectLayer(Constants.Layer.UI);

        if (_prototypeEntity.tilesetComponent != null)
        {
            _prototypeEntity.tilesetComponent.UpdateTileset(null, LevelEntityFactory.Instance.theme);
        }
    }

    private void CreateTileHighlight()
    {
        var tileHighlightPrefab = Resources.Load<GameObject>("Prefabs/Builder/TileHoverHighlight");
        _tileHighlight = Instantiate(tileHighlightPrefab, Vector3.zero, Quaternion.identity, transform);
        UpdateTileHighlightColor(true);
    }

    private void Update()
    {
        if (_prototypeEntity != null)
        {
            UpdatePosition();
        }
    }
    
    /// <summary>
    /// Two cameras are used. The UI camera places the prototype sprite, while the main camera maps
    /// the same touch point to the level coordinate used for the highlight and the validity check.
    /// </summary>
    private void UpdatePosition()
    {
        var builderTouchPosition = builderManager.builderControls.TouchPosition();
        var cameraPosition = UICamera.main.ScreenToWorldPoint(builderTouchPosition).With(z: 0.0f);
        _prototypeEntity.transform.position = _prototypeEntity.AlignedPosition(cameraPosition);
        
        // A lifted linked-ground object draws its group's snapshot movement; anything else draws
        // its own tile object's movement.
        var positionalMovement = _originalLinkedGroundGroup == null ? _prototypeEntity.tileObject.positionalMovement : _originalLinkedGroundGroup.positionalMovement;
        builderManager.UpdatePositionalMovementLine(_prototypeEntity, positionalMovement);
        
        var pointInLevel = UnityEngine.Camera.main.ScreenToWorldPoint(builderTouchPosition);
        var coordinate = pointInLevel.With(z: 0).LevelEnvironmentCoordinate();
        
        if (!_entityBuilderCallbacks.IsEmpty())
        {
            foreach (var callbacks in _entityBuilderCallbacks)
            {
                callbacks.EntityMoverUpdate(builderManager, coordinate);
            }
        }
        
        var isWithinGrid = builderManager.levelDefinition.IsCoordinateWithinGrid(coordinate);
        _tileHighlight.SetActive(isWithinGrid);
        
        _tileHighlight.transform.position = builderManager.environment.CenterForCoordinate(coordinate);
        
        // The colour resets to valid only when the coordinate differs from last frame's, and is
        // then overridden if the check fails. startCoordinate is written last, so during this
        // comparison it still holds the previous frame's coordinate.
        if (coordinate != _prototypeEntity.tileObject.startCoordinate)
        {
            UpdateTileHighlightColor(true);
        }
            
        if (!IsValidPlacement(coordinate))
        {
            UpdateTileHighlightColor(false);
        }

        _prototypeEntity.tileObject.startCoordinate = coordinate;
    }

    /// <summary>
    /// Adds the grid-bounds check to the static rules for the current prototype and its callbacks.
    /// </summary>
    public bool IsValidPlacement(Coordinate coordinate)
    {
        if (!IsValidPlacement(prototypeEntity, coordinate, _entityBuilderCallbacks, builderManager))
        {
            return false;
        }
        
        // check if the coordinate is valid
        return builderManager.levelDefinition.IsCoordinateWithinGrid(coordinate);
    }

    private void UpdateTileHighlightColor(bool valid)
    {
        _tileHighlight.GetComponent<SpriteRenderer>().color = valid ? validTileColor : invalidTileColor;
    }

    public void CancelMove()
    {
        if (IsMovingFromEnvironment)
        {
            _prototypeEntity.tileObject = _originalTileObject;
            _eraseOperation.Undo();
        }

        builderManager.mainToolbox.DismissFamilyPopup();
        // Passes false so the erase is not recorded in the undo history.
        EndMove(false);
    }

    public void EndMove(Coordinate coordinate)
    {
        // Invalid drops fall back to CancelMove, which restores a lifted entity.
        if (IsValidPlacement(coordinate))
        {
            _prototypeEntity.tileObject.startCoordinate = coordinate;
            var placeOperation = new PlaceOperation(_prototypeEntity.tileObject, _originalLinkedGroundGroup);
            placeOperation.Do();

            UndoableOperation undoableOperation = placeOperation;
            
            if (IsMovingFromEnvironment)
            {
                // Lifting and dropping become one grouped operation, so a single undo reverses
                // both the erase and the place.
                undoableOperation = new GroupedBuilderOperation(new List<IUndoableOperation> { eraseOperation, placeOperation });
            }

            builderManager.undoManager.AddOperation(undoableOperation);
            
            EndMove(false);
        }
        else
        {
            CancelMove();
        }
    }
    
    /// <summary>
    /// Shared teardown for cancel, commit and erase, and a no-op when nothing is moving. With
    /// isErase, a lifted entity's erase from BeginMove is recorded on its own, so the removal stays
    /// as an undoable delete.
    /// </summary>
    public void EndMove(bool isErase = false)
    {
        if (!IsMoving)
        {
            return;
        }
        
        Cursor.visible = true;

        if (isErase && IsMovingFromEnvironment)
        {
            builderManager.undoManager.AddOperation(eraseOperation);
        }
        
        if (_prototypeEntity != null)
        {
            LevelEntityFactory.Instance.PoolEntity(_prototypeEntity);
            _prototypeEntity = null;
        }

        // All move state is cleared so the next BeginMove starts fresh.
        Destroy(_tileHighlight);
        _eraseOperation   = null;
        _originalTileObject = null;
        _originalLinkedGroundGroup = null;
    }
}
