public class RotateOption : TileObjectOption
{
    public override bool ShouldEnable()
    {
        return NextPossibleRotationDirection().HasValue;
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        BravoNo.Direction? val = NextPossibleRotationDirection();
        float degrees = BravoNo.DirectionExtensions.ToDegrees(val.GetValueOrDefault());
        RotateOperation op = new RotateOperation(entity.tileObject, degrees, entity.tileObject.StartRotation);
        builderManager.undoManager.DoOperation(op);
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
    private BravoNo.Direction? NextPossibleRotationDirection()
    {
        IRotateOption component = entity.GetComponent<IRotateOption>();
        if (component != null)
        {
            return component.NextPossibleRotationDirection(builderManager);
        }
        int num = ((entity.tileObject.rotationalMovement == (RotationalMovement)null || entity.tileObject.rotationalMovement.IsClockwise) ? 1 : (-1));
        float num2 = entity.tileObject.StartRotation + 90 * num;
        if (num2 == 360f)
        {
            num2 = 0f;
        }
        if (num2 < 0f)
        {
            num2 += 360f;
        }
        return BravoNo.DirectionHelper.DirectionFromRotation(num2);
    }
}
