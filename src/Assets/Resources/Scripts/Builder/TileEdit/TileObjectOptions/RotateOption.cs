/// <summary>
/// Rotates the selected tile object a quarter turn through an undoable RotateOperation. The next
/// direction comes from the entity's IRotateOption component when it has one, and otherwise from
/// StartRotation. ShouldEnable shows the button only while such a direction exists.
/// </summary>
public class RotateOption : TileObjectOption
{
    public override bool ShouldEnable()
    {
        return NextPossibleRotationDirection().HasValue;
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        BravoNo.Direction? rotationDirection = NextPossibleRotationDirection();
        float degrees = BravoNo.DirectionExtensions.ToDegrees(rotationDirection.GetValueOrDefault());
        RotateOperation op = new RotateOperation(entity.tileObject, degrees, entity.tileObject.StartRotation);
        builderManager.undoManager.DoOperation(op);
        tileObjectOptionDelegate.OnEntityUpdate(this);
        base.OnClick(data);
    }
    private BravoNo.Direction? NextPossibleRotationDirection()
    {
        IRotateOption rotateOption = entity.GetComponent<IRotateOption>();
        if (rotateOption != null)
        {
            return rotateOption.NextPossibleRotationDirection(builderManager);
        }
        // A missing rotationalMovement counts as clockwise (+90), and counterclockwise subtracts
        // 90. So StartRotation 0 counterclockwise gives -90, which the check below wraps to 270,
        // while 270 clockwise gives 360, which is wrapped to 0.
        int rotationSign = ((entity.tileObject.rotationalMovement == null || entity.tileObject.rotationalMovement.IsClockwise) ? 1 : (-1));
        float rotation = entity.tileObject.StartRotation + 90 * rotationSign;
        if (rotation == 360f)
        {
            rotation = 0f;
        }
        if (rotation < 0f)
        {
            rotation += 360f;
        }
        return BravoNo.DirectionHelper.DirectionFromRotation(rotation);
    }
}
