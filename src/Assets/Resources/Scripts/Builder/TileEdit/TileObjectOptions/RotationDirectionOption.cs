public class RotationDirectionOption : TileObjectOption
{
    public override void UpdateAppearance()
    {
        base.UpdateAppearance();
        UnityEngine.UI.Button componentInChildren = this.GetComponentInChildren<UnityEngine.UI.Button>();
        UnityEngine.RectTransform component = componentInChildren.transform.Find("ButtonIcon").GetComponent<UnityEngine.RectTransform>();
        if (entity.tileObject.rotationalMovement == (RotationalMovement)null || entity.tileObject.rotationalMovement.IsClockwise)
        {
            ((UnityEngine.Transform)component).localScale = new UnityEngine.Vector3(1f, 1f, 1f);
        }
        else
        {
            ((UnityEngine.Transform)component).localScale = new UnityEngine.Vector3(-1f, 1f, 1f);
        }
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        RotationalMovement rotationalMovement = entity.tileObject.rotationalMovement;
        RotationalMovement rotationalMovement2 = rotationalMovement.Clone();
        rotationalMovement2.isClockwise = !rotationalMovement2.IsClockwise;
        SetRotationalMovementOperation op = new SetRotationalMovementOperation(entity.tileObject, rotationalMovement2, rotationalMovement);
        builderManager.undoManager.DoOperation(op);
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
}
