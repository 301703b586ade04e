/*
 * Places one tile object and can reverse it. Do clears the target spot, places a clone, optionally
 * joins a linked ground group and then adjusts positional movement. Undo reverses these steps in
 * the opposite order. The clearing operation is built once, on the first Do, and is reused for
 * redo.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;

public class PlaceOperation : BuilderOperation
{
    // State
    GroupedBuilderOperation _clearingOperation;
    /// <summary>
    /// May be null when the level reports nothing to adjust; the lookup is then retried on each Do.
    /// </summary>
    IUndoableOperation _adjustPositionalMovementOperation;

    // Constructor input
    LinkedGroundGroup _linkedGroundGroup;

    // Constructor

    public PlaceOperation(TileObject tileObject, LinkedGroundGroup linkedGroundGroup = null) :
        base(tileObject)
    {
        // The null-conditional operator leaves the field null when no group is given, and Do then
        // skips linking.
        _linkedGroundGroup = linkedGroundGroup?.Clone();
    }

    // UndoableOperation

    public override string Description => "Place: " + _tileObject.Description;

    public override void Do()
    {
        var tileObject = _tileObject.Clone();
        if (_clearingOperation == null)
        {
            _clearingOperation = entityPlacer.ClearingOperationForPlace(tileObject);
        }
        _clearingOperation.Do();
        entityPlacer.Place(tileObject);

        // Links the group's ground ids with the placed object's id, using the group's positional
        // movement.
        if (_linkedGroundGroup != null)
        {
            builderManager.levelDefinition.LinkGroundIds(
                _linkedGroundGroup.groundObjectIds, tileObject.id,
                _linkedGroundGroup.positionalMovement);
            // If the placed object ends up in no group, the positional movement the level now
            // holds for it is copied into the stored object, so AdjustPositionalMovementOperation
            // and later redos see that value.
            if (builderManager.levelDefinition.LinkedGroundGroup(tileObject.id) == null)
            {
                var groundObject = builderManager.levelDefinition
                    .TileObjectWithId(tileObject.id);
                _tileObject.positionalMovement = groundObject.positionalMovement.Clone();
            }
        }

        if (_adjustPositionalMovementOperation == null)
        {
            // Built from the stored _tileObject (this.tileObject), which may have just received
            // the copied positional movement above.
            _adjustPositionalMovementOperation = builderManager.levelDefinition
                .AdjustPositionalMovementOperation(this.tileObject);
        }
        if (_adjustPositionalMovementOperation != null)
        {
            _adjustPositionalMovementOperation.Do();
        }

        base.Do();
    }

    public override void Undo()
    {
        // Reversed first, mirroring Do, where it ran last.
        if (_adjustPositionalMovementOperation != null)
        {
            _adjustPositionalMovementOperation.Undo();
        }
        if (_linkedGroundGroup != null)
        {
            builderManager.levelDefinition.UnlinkGroundIds(new List<string> { _tileObject.id });
        }
        // The stored object is erased directly, while Do places a clone of it.
        entityPlacer.Erase(_tileObject);
        _clearingOperation.Undo();
        base.Undo();
    }
}
