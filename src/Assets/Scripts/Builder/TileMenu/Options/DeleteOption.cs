using BravoNo;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Represents a single tile menu button that performs an eraser op on the entity with
/// a corresponding tile object (if within the tile object origin tile).
/// </summary>
public class DeleteOption : TileObjectOption
{
    public override void OnClick(BaseEventData data = null)
    {
        // The erase goes through the undo manager first. The delegate then reports the deletion to
        // the menu.
        EraseOperation operation = new EraseOperation(
            entity.tileObject,
            null);
        builderManager.undoManager.DoOperation(operation);
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
}
