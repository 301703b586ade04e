/*
 * Lets the builder select a rectangle of tiles and drag it across the level, with a live preview
 * and a single undo step. BeginSelect spawns the selection overlay, and BeginMove snapshots the
 * level definition and the selected tiles once per editing session. While moving, Update follows
 * the touch; each new base cell undoes the previous preview and applies a ReplaceTilesOperation
 * built from the snapshot, then erases any objects that report an invalid placement. EndEditing
 * records the final operations with the undo manager when the level changed, then discards the
 * overlay and the snapshots.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;

public class TilesMover : MonoBehaviour, IBuilderEditor
{
    // Custom Inspector
    public GameObject tilesMoverUIPrefab;

    // State
    TilesMoverUI _tilesMoverUI;
    /// <summary>
    /// Set by BeginMove and cleared by EndMove; Update only tracks the touch while it is true.
    /// </summary>
    bool _isMoving;
    /// <summary>
    /// The touch cell minus the selection's anchor at the start of a drag. With the anchor at (4,4)
    /// and the touch at (6,5) it is (2,1), so a later touch at (9,5) gives base (7,4) and the box
    /// keeps its grab point.
    /// </summary>
    Coordinate _beginMoveCoordinateOffset;
    Coordinate _beginBaseCoordinate;
    Coordinate _lastBaseCoordinate;
    /// <summary>
    /// Set only on the first BeginMove of a session, so offsets from every later drag are measured
    /// from where the selection first was.
    /// </summary>
    Coordinate _originalBaseCoordinate;
    List<Tile> _originalTilesToMove;
    /// <summary>
    /// Snapshot of the level before the first move of the session; previews rebuild tiles from it,
    /// and EndEditing compares against it.
    /// </summary>
    LevelDefinition _originalDefinition;
    /// <summary>
    /// The preview operations currently applied; each is undone before the next preview is built.
    /// </summary>
    BuilderOperation _replaceTilesOperation;
    BuilderOperation _eraseInvalidPlacementsOperation;

    // Component lookup cache
    BuilderManager _builderManager;

    // Custom accessors

    public TilesMoverUI tilesMoverUI
    {
        get
        {
            if (_tilesMoverUI == null)
            {
                _tilesMoverUI = GetComponent<TilesMoverUI>();
            }
            return _tilesMoverUI;
        }
    }
    /// <summary>
    /// The getter falls back to a TilesMoverUI component on this same object when no overlay has
    /// been spawned.
    /// </summary>
    public bool IsEditing => tilesMoverUI != null;
    public bool IsSelecting => IsEditing && !tilesMoverUI.selectionComplete;
    public bool IsMoving => _isMoving;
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

    // Public

    public void BeginSelect(Coordinate coordinate)
    {
        Canvas canvas = builderManager.environment.levelCanvas;
        // The overlay is created as a child of the level canvas, with its start and end at the
        // pressed cell, so it begins as a single-cell selection.
        _tilesMoverUI = Instantiate(
                tilesMoverUIPrefab, Vector3.zero, Quaternion.identity, canvas.transform)
            .GetComponent<TilesMoverUI>();
        _tilesMoverUI.builderManager = builderManager;
        _tilesMoverUI.startCoordinate = coordinate;
        _tilesMoverUI.endCoordinate = coordinate;
        // As the first sibling it is drawn before, and so behind, the canvas's other children.
        _tilesMoverUI.transform.SetAsFirstSibling();
    }

    public void EndSelect()
    {
        tilesMoverUI.selectionComplete = true;
    }

    public void BeginMove()
    {
        _isMoving = true;

        var touchWorldPosition = builderManager.builderControls.TouchWorldPosition();
        Coordinate touchCoordinate = touchWorldPosition.LevelEnvironmentCoordinate();
        _beginBaseCoordinate = tilesMoverUI.AnchorCoordinate();
        _beginMoveCoordinateOffset = touchCoordinate - _beginBaseCoordinate;
        _lastBaseCoordinate = _beginBaseCoordinate;

        // Both snapshots survive EndMove, so a second drag in the same session continues from the
        // original level and does not capture the previous preview.
        if (_originalDefinition == null)
        {
            _originalDefinition = builderManager.levelDefinition.Clone();
        }
        if (_originalTilesToMove == null)
        {
            InitializeOriginalTilesToMove();
            _originalBaseCoordinate = _beginBaseCoordinate;
        }
    }

    // TilesMover helpers

    private void InitializeOriginalTilesToMove()
    {
        _originalTilesToMove = new List<Tile>();
        var minCoordinate = tilesMoverUI.MinCoordinate();
        var maxCoordinate = tilesMoverUI.MaxCoordinate();

        // Both bounds are inclusive: min (1,1) and max (2,3) check six cells, and empty cells,
        // where TileAtCoordinate returns null, are skipped.
        for (int x = minCoordinate.x; x <= maxCoordinate.x; x++)
        {
            for (int y = minCoordinate.y; y <= maxCoordinate.y; y++)
            {
                Coordinate targetCoordinate = new Coordinate(x, y);
                Tile tile = builderManager.levelDefinition.TileAtCoordinate(targetCoordinate);
                if (tile != null)
                {
                    _originalTilesToMove.Add(tile.Clone<Tile>());
                }
            }
        }
    }

    void Update()
    {
        if (_isMoving)
        {
            var touchWorldPosition = builderManager.builderControls.TouchWorldPosition();
            Coordinate touchCoordinate = touchWorldPosition.LevelEnvironmentCoordinate();
            Coordinate baseCoordinate = touchCoordinate - _beginMoveCoordinateOffset;
            // Work is done only when the touch crosses into a different cell.
            if (baseCoordinate != _lastBaseCoordinate)
            {
                UpdateMoveToBaseCoordinate(baseCoordinate);
            }
        }
    }

    private void UpdateMoveToBaseCoordinate(Coordinate baseCoordinate)
    {
        // Moves the overlay to the new base cell; AnchorCoordinate later reads this position back.
        Vector2 position = builderManager.environment.BottomLeftForCoordinate(baseCoordinate) *
            tilesMoverUI.canvas.referencePixelsPerUnit;
        tilesMoverUI.rectTransform.anchoredPosition = position;

        // Measured from the original base, not the last one, so every preview is rebuilt from the
        // snapshot and not stacked on the previous preview.
        Coordinate offsetCoordinate = baseCoordinate - _originalBaseCoordinate;
        var tilesToPlace = TilesToPlace(offsetCoordinate);
        if (_eraseInvalidPlacementsOperation != null)
        {
            // Undone in the reverse of the order applied below, so the level returns to its state
            // before the previous preview.
            _eraseInvalidPlacementsOperation.Undo();
        }
        if (_replaceTilesOperation != null)
        {
            _replaceTilesOperation.Undo();
        }
        // Covers the destination cells and the cells the tiles started on; the snapshot's tiles at
        // all of these go to the replace operation together with the current and the snapshot link
        // groups.
        var allCoordinates = tilesToPlace.Select(x => x.coordinate)
            .Union(_originalTilesToMove.Select(x => x.coordinate)).ToList();
        var originalTiles = _originalDefinition.TilesAtCoordinates(allCoordinates);
        var levelLinks = builderManager.levelDefinition.linkedGroundGroupById;
        var targetLinks = _originalDefinition.linkedGroundGroupById;
        _replaceTilesOperation = new ReplaceTilesOperation(
            allCoordinates, tilesToPlace, originalTiles, levelLinks, targetLinks);
        _replaceTilesOperation.Do();
        _replaceTilesOperation.UpdateAffectedTilesetSprites();

        // Null when every placement is valid.
        _eraseInvalidPlacementsOperation = EraseInvalidPlacementsOperation(tilesToPlace);
        if (_eraseInvalidPlacementsOperation != null)
        {
            _eraseInvalidPlacementsOperation.Do();
        }

        _lastBaseCoordinate = baseCoordinate;
    }

    private List<Tile> TilesToPlace(Coordinate offsetCoordinate)
    {
        var tiles = new List<Tile>();
        foreach (Tile originalTile in _originalTilesToMove)
        {
            Tile tile = originalTile.Clone<Tile>();
            // The tile and each object's start coordinate are shifted by the same offset, so
            // objects stay on their tile.
            tile.coordinate += offsetCoordinate;

            // Tiles that would land outside the grid are dropped from the preview, not clamped to
            // the edge.
            if (builderManager.levelDefinition.IsCoordinateWithinGrid(tile.coordinate))
            {
                foreach (TileObject tileObject in tile.ObjectEnumerator())
                {
                    tileObject.startCoordinate += offsetCoordinate;
                }
                tiles.Add(tile);
            }
        }
        return tiles;
    }

    private GroupedBuilderOperation EraseInvalidPlacementsOperation(List<Tile> tiles)
    {
        var operations = new List<IUndoableOperation>();
        foreach (Tile tile in tiles)
        {
            foreach (TileObject tileObject in tile.objects)
            {
                // The entity is looked up by object id, so it must exist in the environment after
                // the replace operation has run.
                LevelEntity entity = builderManager.environment.EntityWithObjectId(tileObject.id);
                IBuilderCallbacks[] callbackSources = entity.GetComponents<IBuilderCallbacks>();
                foreach (IBuilderCallbacks callbackSource in callbackSources)
                {
                    // Each callback component on the entity is asked, and every failing check
                    // queues an erase of that object.
                    if (!callbackSource.IsValidPlacement(builderManager, tile.coordinate))
                    {
                        operations.Add(new EraseOperation(tileObject));
                    }
                }
            }
        }
        return operations.IsEmpty() ? null : new GroupedBuilderOperation(operations);
    }

    public void EndMove()
    {
        // Only the drag stops; the selection overlay and the snapshots stay for further drags
        // until EndEditing.
        _isMoving = false;
    }

    public void EndEditing()
    {
        EndMove();

        // A change is detected by comparing the hash codes of the snapshot and the current
        // definition.
        if (_originalDefinition != null && _originalDefinition.GetHashCode() !=
            builderManager.levelDefinition.GetHashCode())
        {
            var operation = _replaceTilesOperation;
            if (_eraseInvalidPlacementsOperation != null)
            {
                // Both preview operations are grouped, replace first, so one undo step reverses
                // the whole move.
                operation = new GroupedBuilderOperation(
                    new List<IUndoableOperation>()
                    {
                        _replaceTilesOperation, _eraseInvalidPlacementsOperation
                    });
            }
            builderManager.undoManager.AddOperation(operation);
            // Cleared so the recorded operations are not undone by a later preview.
            _replaceTilesOperation = null;
            _eraseInvalidPlacementsOperation = null;
        }

        if (tilesMoverUI != null)
        {
            Destroy(tilesMoverUI.gameObject);
        }
        _tilesMoverUI = null;
        _originalTilesToMove = null;
        // Clearing both snapshots makes the next session capture fresh ones.
        _originalDefinition = null;
    }
}
