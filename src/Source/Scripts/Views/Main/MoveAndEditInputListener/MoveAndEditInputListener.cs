/*
 * Handles the default editing gestures on the level. Left click ends tile editing, drops a moving
 * entity, or picks up the top entity under the pointer. Command-click drops the moving entity and
 * starts moving a copy with a new id, Alt-click erases the top entity as an undoable operation,
 * and right click cancels a move or opens or cycles the tile editor. A Shift drag selects tiles, a
 * left drag moves the selected tiles or an entity, and drag end finishes whichever is active. The
 * state lives in builderManager's entityMover, tilesMover and tileEditor; this class only decides
 * which one to call.
 */
using UnityEngine;
using BravoNo;

public class MoveAndEditInputListener : EnvironmentInputListener
{
    protected override void OnLeftClick(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftClick(screenPosition, coordinate);
        // Tile editing is checked first, so a click while editing only closes the editor and picks
        // nothing up.
        if (builderManager.tileEditor.IsEditing)
        {
            EndTileEditing();
        }
        else if (builderManager.entityMover.IsMoving)
        {
            EndEntityMove(coordinate);
        }
        else
        {
            var topEntity = TopEntityAtCoordinate(coordinate);
            if (topEntity != null)
            {
                DebugLog($"Begin entity move: {topEntity.Description}");
                var prefab = LevelEntityFactory.Instance.EntityPrefab(topEntity.entityName);
                var tileObject = topEntity.tileObject;
                // The entity's own tileObject is passed, so the move relocates the existing entity
                // rather than creating a new one.
                builderManager.entityMover.BeginMove(prefab, tileObject, true);
            }
        }
    }

    protected override void OnLeftCmdClick(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftCmdClick(screenPosition, coordinate);
        if (builderManager.entityMover.IsMoving)
        {
            // Begin another entity move, and pass all the entity values along, but change the id so
            // they are recognized as different entities
            var entity = builderManager.entityMover.prototypeEntity;
            var prefab = LevelEntityFactory.Instance.EntityPrefab(entity.entityName);
            // The JSON round trip builds a separate TileObject with the same values, so giving it
            // a new id leaves the moving prototype's object unchanged.
            var tileObject = GenericHelper.FromJSON<TileObject>(entity.tileObject.ToJSON());
            tileObject.AssignRandomId();

            // The current entity is placed first and the copy becomes the new move. For example,
            // three Command-clicks on in-grid cells place three entities and leave a fourth still
            // attached to the pointer.
            EndEntityMove(coordinate);
            builderManager.entityMover.BeginMove(prefab, tileObject, true);
        }
        else
        {
            // With no move in progress, Command-click acts as a plain click.
            OnLeftClick(screenPosition, coordinate);
        }
    }

    protected override void OnLeftAltClick(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnLeftAltClick(screenPosition, coordinate);
        // Alt-click does nothing while an entity is being moved.
        if (builderManager.entityMover.IsMoving)
        {
            return;
        }

        builderManager.EndEditing();
        var entity = TopEntityAtCoordinate(coordinate);
        if (entity != null)
        {
            DebugLog($"Erasing entity: {entity.Description}");
            var op = new EraseOperation(entity.tileObject, null);
            builderManager.undoManager.DoOperation(op);
        }
    }

    protected override void OnRightClick(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnRightClick(screenPosition, coordinate);
        if (cameraPanInputListener.isPanningCamera) return;

        if (builderManager.entityMover.IsMoving)
        {
            // A right click during a move cancels it.
            builderManager.entityMover.CancelMove();
        }
        else
        {

            EndEntityMove(coordinate);
            
            // If the clicked cooridinate is the same as the currently editing tile, go to the next
            // layer. otherwise, begin editing.
            if(builderManager.tileEditor.IsEditing && builderManager.tileEditor.tile.coordinate == coordinate)
            {
                builderManager.tileEditor.tileEditorUI.tileLayerMenu.SelectNextLayer();
            }
            else
            {
                // The editor on another tile is closed before the clicked tile opens; clicking an
                // empty cell just closes it.
                EndTileEditing();
                
                var tile = builderManager.levelDefinition.TileAtCoordinate(coordinate);
                if (tile != null)
                {
                    DebugLog($"Begin Tile Edit");
                    builderManager.tileEditor.BeginEditing(tile);
                }
            }
        }
    }

    protected override void OnBeginShiftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnBeginShiftDrag(screenPosition, coordinate);
        EndTilesMoveEditing();
        // A selection begins only when the press maps to a coordinate.
        if (coordinate != null)
        {
            DebugLog($"Begin Tiles Select");
            builderManager.tilesMover.BeginSelect(coordinate);
        }
    }

    protected override void OnBeginLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnBeginLeftDrag(screenPosition, coordinate);
        // The selected tiles move only when a selection exists, no new selection is being drawn,
        // and the press lands inside the selected area.
        if (builderManager.tilesMover.IsEditing && !builderManager.tilesMover.IsSelecting && builderManager.tilesMover.tilesMoverUI.ContainsCoordinate(coordinate))
        {
            DebugLog($"Begin Tiles Move");
            builderManager.tilesMover.BeginMove();
        }
        else if (builderManager.entityMover.IsMoving)
        {
            // Fall through to end drag which snaps the entity back if it's still moving
        }
        else
        {
            var entity = TopEntityAtCoordinate(coordinate);
            if (entity != null)
            {
                DebugLog($"Begin Entity Move");
                var prefab = LevelEntityFactory.Instance.EntityPrefab(entity.entityName);
                var tileObject = entity.tileObject;
                builderManager.entityMover.BeginMove(prefab, tileObject, true);
            }
        }
    }

    protected override void OnEndLeftDrag(Vector2 screenPosition, Coordinate coordinate)
    {
        base.OnEndLeftDrag(screenPosition, coordinate);
        // Drag end finishes a selection first, then a tiles move, then an entity move, in the same
        // order the drag start chose between them.
        if (builderManager.tilesMover.IsSelecting)
        {
            DebugLog($"End Tiles Select");
            builderManager.tilesMover.EndSelect();
        }
        else if (builderManager.tilesMover.IsMoving)
        {
            DebugLog($"End Tiles Move");
            builderManager.tilesMover.EndMove();
        }
        else if (builderManager.entityMover.IsMoving)
        {
            if (ContainsScreenPosition(screenPosition))
            {
                EndEntityMove(coordinate);
            }
            else
            {
                // Environment UI has been hidden, and EndEntityMove would no work here, so don't start a new move
                // but just snap the entity back to its initial position
                builderManager.entityMover.EndMove(true);
            }
        }
    }

    /// <summary>
    /// Returns null when the cell holds no objects. A single entity is returned as is; several are
    /// sorted with CoordinateSortResult and the last one after sorting is taken.
    /// </summary>
    private LevelEntity TopEntityAtCoordinate(Coordinate coordinate)
    {
        string[] objectIds = builderManager.levelDefinition.TileObjectIds(coordinate);
        if(objectIds.IsEmpty())
        {
            return null;
        }

        var entitiesAtCoordinate = builderManager.environment.EntitiesWithObjectIds(objectIds);
        if (entitiesAtCoordinate.Count == 1)
        {
            return entitiesAtCoordinate[0];
        }

        entitiesAtCoordinate.Sort((a, b) => { return a.CoordinateSortResult(b); });
        return entitiesAtCoordinate.Last(); // Most overlapping
    }

    /// <summary>
    /// Also called by EntityToolboxInputListener when a toolbox drag is released over the level. It
    /// does nothing without a move, places the entity on an in-grid cell, and otherwise snaps it
    /// back.
    /// </summary>
    public void EndEntityMove(Coordinate coordinate)
    {
        if (!builderManager.entityMover.IsMoving) return;

        builderManager.mainToolbox.DismissFamilyPopup();
        if (builderManager.levelDefinition.IsCoordinateWithinGrid(coordinate))
            builderManager.entityMover.EndMove(coordinate);
        else
            builderManager.entityMover.EndMove(true);

        DebugLog("Ended Entity Move");
    }
}
