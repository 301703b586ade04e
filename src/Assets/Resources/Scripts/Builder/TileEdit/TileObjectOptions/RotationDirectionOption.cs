/// <summary>
/// Flips the tile object's rotation between clockwise and counterclockwise. A click clones the
/// current RotationalMovement, inverts isClockwise and applies it through the undo manager, keeping
/// the original for undo, then tells the delegate the entity changed. The icon is mirrored on x
/// while counterclockwise, and a missing movement is drawn as clockwise.
/// </summary>
public class RotationDirectionOption : TileObjectOption
{
    public override void UpdateAppearance()
    {
        base.UpdateAppearance();
        UnityEngine.UI.Button button = this.GetComponentInChildren<UnityEngine.UI.Button>();
        UnityEngine.RectTransform icon = button.transform.Find("ButtonIcon").GetComponent<UnityEngine.RectTransform>();
        if (entity.tileObject.rotationalMovement == null || entity.tileObject.rotationalMovement.IsClockwise)
        {
            icon.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
        }
        else
        {
            icon.localScale = new UnityEngine.Vector3(-1f, 1f, 1f);
        }
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        RotationalMovement rotationalMovement = entity.tileObject.rotationalMovement;
        RotationalMovement updatedRotationalMovement = rotationalMovement.Clone();
        updatedRotationalMovement.isClockwise = !updatedRotationalMovement.IsClockwise;
        SetRotationalMovementOperation op = new SetRotationalMovementOperation(entity.tileObject, updatedRotationalMovement, rotationalMovement);
        builderManager.undoManager.DoOperation(op);
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
}
