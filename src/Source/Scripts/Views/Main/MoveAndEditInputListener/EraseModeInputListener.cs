/*
 * Erases tiles under left clicks and left drags. Each new in-grid cell that holds a tile has that
 * tile erased from the environment at once; a copy of the tile and the operations that unlink its
 * objects from switches are kept. When the drag ends, or after a click, the copies and the
 * linked-ground-group snapshot from the first touch form one EraseTilesOperation. It is grouped
 * with the unlink operations and added to the undo manager as one step, and the stroke state is
 * reset. Pressing or clicking outside the environment turns erase mode off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BravoNo;

public class EraseModeInputListener : EnvironmentInputListener
{
    [HideInInspector]
    public Level level;

    private EraseToggle _eraseToggle;
    public EraseToggle eraseToggle
    {
        get
        {
            if (_eraseToggle == null) _eraseToggle = FindObjectOfType<EraseToggle>();
            return _eraseToggle;
        }
    }

    /// <summary>
    /// Snapshot taken at the first touch of a stroke, so undo can restore the groups as they were
    /// before any tile in it was erased. It is null between strokes.
    /// </summary>
    private Dictionary<string, LinkedGroundGroup> _originalLinkedGroupGroupById;
    /// <summary>
    /// Makes each cell count once per stroke, however often the drag passes over it.
    /// </summary>
    private HashSet<Coordinate> _touchedCoordinates = new HashSet<Coordinate>();
    private HashSet<Tile> _touchedTiles = new HashSet<Tile>();
    private List<IUndoableOperation> _unlinkFromSwitchOperations = new List<IUndoableOperation>();

    protected override void OnBeginLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnBeginLeftDrag(screenPosition, coordinate);
        if (!ContainsScreenPosition(screenPosition))
        {
            // A drag that starts outside the environment turns erase mode off.
            eraseToggle.toggle.isOn = false;
        }
    }

    protected override void OnLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftDrag(screenPosition, coordinate);

        if (ContainsScreenPosition(screenPosition))
        {
            if(_originalLinkedGroupGroupById == null)
            {
                // The clone is taken before this stroke's first erase, so it reflects the level as
                // it was before the stroke.
                _originalLinkedGroupGroupById = builderManager.levelDefinition.linkedGroundGroupById.Clone();
            }

            AddTouchedCoordinate(coordinate);
        }
    }

    protected override void OnEndLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnEndLeftDrag(screenPosition, coordinate);
        DoErase();
    }

    protected override void OnLeftClick(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftClick(screenPosition, coordinate);

        if (ContainsScreenPosition(screenPosition))
        {
            if (_originalLinkedGroupGroupById == null)
            {
                _originalLinkedGroupGroupById = builderManager.levelDefinition.linkedGroundGroupById.Clone();
            }

            AddTouchedCoordinate(coordinate);
            DoErase();
        }
        else
        {
            eraseToggle.toggle.isOn = false;
        }
    }

    private void AddTouchedCoordinate(Coordinate coordinate)
    {
        // Repeated cells and cells outside the grid are skipped.
        if (_touchedCoordinates.Contains(coordinate) || !builderManager.levelDefinition.IsCoordinateWithinGrid(coordinate))
        {
            return;
        }
        _touchedCoordinates.Add(coordinate);

        var tile = builderManager.levelDefinition.TileAtCoordinate(coordinate);
        if (tile != null)
        {
            DebugLog($"Adding tile: {tile.Description}");

            // Add the tile to the list of touched tiles
            _touchedTiles.Add(tile.Clone<Tile>());

            // The switches' links to its objects, which the erase removes, go back on undo
            _unlinkFromSwitchOperations.AddRange(LinkHelper.UnlinkFromSwitchesOperations(
                builderManager.environment, tile.objects.Select(tileObject => tileObject.id).ToList()));

            // Erase the tile from the environment
            var eraseTilesOp = new EraseTilesOperation(new Tile[] { tile });
            // This erase only updates the level and its sprites now; DoErase records the whole
            // stroke for undo.
            eraseTilesOp.Do();
            eraseTilesOp.UpdateAffectedTilesetSprites();
        }
    }

    private void DoErase()
    {
        // An empty stroke records nothing, but the state below is still reset.
        if(!_touchedTiles.IsEmpty())
        {
            DebugLog($"Erasing {_touchedTiles.Count} tiles");
            // For example, dragging across three tiles yields one undo entry: the unlink
            // operations for their objects, followed by one EraseTilesOperation holding all three
            // tile copies.
            var eraseAllTilesOperation = new EraseTilesOperation(_touchedTiles, _originalLinkedGroupGroupById);
            _unlinkFromSwitchOperations.Add(eraseAllTilesOperation);
            builderManager.undoManager.AddOperation(new GroupedBuilderOperation(_unlinkFromSwitchOperations));
        }

        _originalLinkedGroupGroupById = null;
        _touchedCoordinates.Clear();
        _touchedTiles.Clear();
        // A new list is made rather than clearing, so the list handed to the grouped operation is
        // left as it is.
        _unlinkFromSwitchOperations = new List<IUndoableOperation>();
    }
}
