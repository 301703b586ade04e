using UnityEngine;
using BravoNo;

/// <summary>
/// Enemy freeze effect component
/// </summary>
public class EnemyFreezableComponent : FreezableComponent
{
    /// <summary>
    /// Affects entity with freeze and sets this component to prevent enemy from moving during push
    /// </summary>
    public override void AffectByEntity(LevelEntity otherEntity)
    {
        base.AffectByEntity(otherEntity);

        /* Prevent enemy from moving during push */
        if (otherEntity.pushComponent != null)
        { 
            // Unlike charm, the pusher is held whether or not the animation is frozen.
            otherEntity.pushComponent.preventPushUntilNextFrame = true;
        }
        
        // Freezing already dropped all but the current operation. This also drops that one if it
        // is an attack.
        if (entity.CurrentOperation() != null && entity.CurrentOperation().type == MoveOperation.Type.Attack)
        {
            entity.movementComponent.ClearOperations();
        }
    }
}
