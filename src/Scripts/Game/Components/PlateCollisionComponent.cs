/*
 * Acts as a pressure plate. It switches on during a stay when a live entity with movement has
 * landed on the plate's centring ground, and on exit it switches off when no such entity remains
 * in contact. Events are ignored until entity spawning completes. When the environment removes it
 * while on, it switches by its own entity.
 */
using UnityEngine;

public class PlateCollisionComponent : CollisionComponent, IEnvironmentRemoveListener
{
    public override bool ShouldHandleCollisionEvent(LevelEntity otherEntity)
    {
        return GameplayManager.IsEntitiesSpawnComplete && base.ShouldHandleCollisionEvent(otherEntity);
    }

    protected override void CollisionStay(LevelEntity otherEntity)
    {
        base.CollisionStay(otherEntity);
        
        if (!entity.switchComponent.isOn && ShouldEntityCauseOnState(otherEntity))
        {
            entity.switchComponent.SwitchByEntity(otherEntity);
        }
    }

    protected override void CollisionExit(string otherEntityId)
    {
        base.CollisionExit(otherEntityId);

        if (entity.switchComponent.isOn && !IsInContactWithEntityCausingOnState())
        {
            entity.switchComponent.SwitchByEntity(null);
        }
    }
    
    private bool IsInContactWithEntityCausingOnState()
    {
        // Rescans current contacts (at most the buffer's first 8) instead of trusting the exited
        // id.
        foreach (var collider in this.EntitiesInContact())
        {
            if (ShouldEntityCauseOnState(collider))
            {
                return true;
            }
        }

        return false;
    }
    
    private bool ShouldEntityCauseOnState(LevelEntity otherEntity)
    {
        return otherEntity != null && !otherEntity.IsDestroyed() && otherEntity.movementComponent != null &&
               otherEntity.CurrentLandingEntity() == this.entity.GroundEntityToCenterTo(false);
    }

    void IEnvironmentRemoveListener.OnEnvironmentWillRemove()
    {
        if (entity.switchComponent.isOn)
        {
            entity.switchComponent.SwitchByEntity(entity);
        }
    }
}
