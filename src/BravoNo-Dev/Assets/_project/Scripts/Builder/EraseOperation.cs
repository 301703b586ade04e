/*
 * Erases one tile object and can reverse the erase. On the first Do it snapshots the level's
 * linked ground groups and builds the switch-unlink and clearing operations; later Do calls reuse
 * them, so a redo repeats the same work. Undo puts a fresh clone of the object back, reverses the
 * clearing, restores the link snapshot and reverses the switch unlinking.
 */
using System.Collections.Generic;
using UnityEngine;

public class EraseOperation : BuilderOperation
{
    // Constructor input
    TileObject _replacingTileObject;

    // State
    GroupedBuilderOperation _clearingOperation;
    GroupedBuilderOperation _unlinkFromSwitchOperation;
    /// <summary>
    /// Snapshot of the level's link groups, taken on the first Do after construction or after an
    /// Undo; Undo restores it and clears it.
    /// </summary>
    Dictionary<string, LinkedGroundGroup> _originalLinkedGroundGroupById;

    // Constructor

    public EraseOperation(TileObject tileObject, TileObject replacingTileObject = null) :
        base(tileObject)
    {
        // Passed on to the entity placer when the clearing operation is built.
        _replacingTileObject = replacingTileObject == null ? null : replacingTileObject.Clone();
    }

    // UndoableOperation

    public override string Description => "Erase: " + _tileObject.Description;

    /// <summary>
    /// The sub-operations are built lazily rather than in the constructor, so they reflect the
    /// level as it is when the erase first runs.
    /// </summary>
    public override void Do()
    {
        if (_originalLinkedGroundGroupById == null)
        {
            _originalLinkedGroundGroupById = builderManager.levelDefinition.linkedGroundGroupById
                .Clone();
        }

        if (_unlinkFromSwitchOperation == null)
        {
            // Only this object's id is unlinked from switches.
            var objectIds = new List<string> { _tileObject.id };
            var operations = LinkHelper.UnlinkFromSwitchesOperations(
                builderManager.environment, objectIds);
            _unlinkFromSwitchOperation = new GroupedBuilderOperation(operations);
        }

        var tileObject = _tileObject.Clone();

        if (_clearingOperation == null)
        {
            _clearingOperation = entityPlacer.ClearingOperationForErase(
                tileObject, _replacingTileObject);
        }
        _clearingOperation.Do();
        // The clearing operation runs before the erase itself.
        entityPlacer.Erase(tileObject);

        _unlinkFromSwitchOperation.Do();
        // Ground ids are unlinked only when the object currently belongs to a linked group.
        if (builderManager.levelDefinition.LinkedGroundGroupId(tileObject.id) != null)
        {
            builderManager.levelDefinition.UnlinkGroundIds(new List<string> { tileObject.id });
        }

        base.Do();
    }

    public override void Undo()
    {
        // A new clone is placed each time, so the stored _tileObject itself is never handed to the
        // placer here.
        entityPlacer.Place(_tileObject.Clone());
        _clearingOperation.Undo();
        if (_originalLinkedGroundGroupById != null)
        {
            builderManager.levelDefinition.RestoreLinkedGroundGroupById(
                _originalLinkedGroundGroupById);
            // Cleared so the next Do takes a fresh snapshot of the link state at that time.
            _originalLinkedGroundGroupById = null;
        }
        _unlinkFromSwitchOperation.Undo();
        base.Undo();
    }
}
