/*
 * The projectile never recoils anything. Above ground, hitting ground makes the collision system
 * ignore that collider pair; otherwise the projectile is destroyed by the other entity when
 * allowed. Two projectiles destroy each other. Effects on enter are limited to firepits over flat
 * entities while above ground, and it accepts being affected only by firepits.
 */
using UnityEngine;

public class ProjectileCollisionComponent : CollisionComponent
{

    public override bool ShouldRecoilCollidingEntity(LevelEntity otherEntity)
    { 
        return false;
    }

    protected override void CollisionEnter(LevelEntity otherEntity)
    {
        base.CollisionEnter(otherEntity);
            
        if (otherEntity.IsGround() && entity.sorter.IsAboveGround())
        {
            entity.environment.collisionSystem.IgnoreCollision(entity.collider2D, otherEntity.collider2D);
        }
        else if (entity.destroyComponent.ShouldDestroyByEntity(otherEntity))
        {
            entity.destroyComponent.DestroyByEntity(otherEntity);

            if (otherEntity.ObstacleType() == ObstacleComponent.Type.Projectile)
            {
                otherEntity.destroyComponent.DestroyByEntity(entity);
            }
        }
    }

    public override bool ShouldAffectEntityOnEnter(LevelEntity otherEntity)
    {
        if (entity.sorter.IsAboveGround() && otherEntity.IsFlat())
        {
            // to give fireballs ranged geyser explosions
            return otherEntity.ObstacleType() == ObstacleComponent.Type.Firepit;
        }
        
        return base.ShouldAffectEntityOnEnter(otherEntity);
    }

    public override bool ShouldAffectByEntityOnEnter(LevelEntity otherEntity)
    {
        // to give firepits ranged geyser explosions
        return otherEntity.ObstacleType() == ObstacleComponent.Type.Firepit;
    }
}
