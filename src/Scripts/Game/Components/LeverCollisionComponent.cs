/*
 * After base enter handling, flips the lever's switch whenever its switch component accepts the
 * colliding entity.
 */
using UnityEngine;

public class LeverCollisionComponent : CollisionComponent
{

    protected override void CollisionEnter(LevelEntity otherEntity)
    {
        base.CollisionEnter(otherEntity);

        if (entity.switchComponent.ShouldSwitchByEntity(otherEntity))
        {
            entity.switchComponent.SwitchByEntity(otherEntity);
        }
    }

}
