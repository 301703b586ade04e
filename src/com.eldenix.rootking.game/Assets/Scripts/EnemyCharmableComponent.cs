using System;
using UnityEngine;
using BravoNo;

/// <summary>
/// Enemy charm effect component
/// </summary>
public class EnemyCharmableComponent : CharmableComponent
{
    /// <summary>
    /// Affects entity with charm and sets this component to prevent enemy from moving during push
    /// </summary>
    public override void AffectByEntity(LevelEntity otherEntity)
    {
        base.AffectByEntity(otherEntity);
        
        /* Prevent enemy from moving during push */
        if (otherEntity.pushComponent != null && !entity.IsAnimationFrozen())
        {
            otherEntity.pushComponent.preventPushUntilNextFrame = true;
        }
        
        // Only an attack is dropped. Other operations carry on.
        if (entity.CurrentOperation() != null && entity.CurrentOperation().type == MoveOperation.Type.Attack)
        {
            entity.movementComponent.ClearOperations();
        }
    }
}
