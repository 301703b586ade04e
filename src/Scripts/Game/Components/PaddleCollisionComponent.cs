/*
 * Specialises collision for a piston-driven paddle. While the piston is retracted, all collision
 * events are ignored. While it pushes, entities in its push path are recoiled along the paddle's
 * start direction. An entity that cannot be moved aside is squeezed: metal or indestructible
 * entities make the piston reverse and retract, and others are destroyed. Piston state comes from
 * the lazily cached Paddle, and push-path queries go through the entity's push component cast to
 * PaddlePushComponent.
 */
using UnityEngine;
using BravoNo;

public class PaddleCollisionComponent : CollisionComponent
{
    private Paddle _paddle;

    /// <summary>
    /// Resolved through GetComponent on first access, then cached.
    /// </summary>
    public Paddle paddle
    {
        get
        {
            if (_paddle == null)
            {
                _paddle = GetComponent<Paddle>();
            }

            return _paddle;
        }
    }

    public override bool ShouldHandleCollisionEvent(LevelEntity otherEntity)
    {
        if (paddle.piston.IsRetracted)
        {
            return false;
        }

        return base.ShouldHandleCollisionEvent(otherEntity);
    }
    
    public override bool ShouldRecoilCollidingEntity(LevelEntity otherEntity)
    {
        var paddlePushComponent = paddle.entity.pushComponent as PaddlePushComponent;
        
        // The cast result is dereferenced, so this entity's push component must be a
        // PaddlePushComponent.
        if (!IsCompatibleForRecoil(otherEntity) || paddlePushComponent.IsPushing(otherEntity))
        {
            return false;
        }

        // Metal held by two or more pushing paddles is not recoiled by this paddle.
        if (HasMultiplePaddlesPushing(otherEntity) && otherEntity.materialComponent.type == MaterialComponent.Type.Metal)
        {
            return false;
        }

        // A pushing piston recoils an entity it should not push, unless that entity's current move
        // was started by this paddle.
        if (paddle.piston.IsPushing && !paddle.entity.pushComponent.ShouldPushEntity(otherEntity))
        {
            var otherCurrentOperation = otherEntity.CurrentOperation();
            if (otherCurrentOperation == null || otherCurrentOperation.mover != this.entity)
            {
                Log("SHOULD recoil " + otherEntity.DescriptionShort + " piston is pushing and otherEntity is in push path");
                return true;
            }

        }
        
        return base.ShouldRecoilCollidingEntity(otherEntity);
    }

    /// <summary>
    /// Counts pushing pistons among the other entity's paddle contacts, limited by its eight-slot
    /// contact buffer; each contact must carry a Paddle. More than one returns true.
    /// </summary>
    public bool HasMultiplePaddlesPushing(LevelEntity otherEntity)
    {
        var currentContacts = otherEntity.collisionComponent.EntitiesInContact(ObstacleComponent.Type.Paddle);
        var numberOfPushingPaddles = 0;

        foreach (var contact in currentContacts)
        {
            var contactPaddle = contact.GetComponent<Paddle>();
            var contactPiston = contactPaddle.piston;
            if (contactPiston.IsPushing)
            {
                numberOfPushingPaddles++;
            }
        }

        return numberOfPushingPaddles > 1;
    }
    
    public override Direction DirectionForRecoil(LevelEntity otherEntity) {
        var paddlePushComponent = entity.pushComponent as PaddlePushComponent;
        if (paddle.piston.IsPushing) {
            var otherOperation = otherEntity.CurrentOperation();
            // A moving entity is judged by where it is moving from, not by where it currently is.
            var otherPosition = otherOperation == null ? otherEntity.WorldCenter() : otherOperation.fromLanding.position;
            
            if (paddlePushComponent.PositionIsWithinPushPath(otherPosition)) {
                Log("Using directional recoil, " + otherEntity.DescriptionShort + " is moving from or stationary within push path");
                return paddle.entity.StartDirection;
            }
        }
        
        return base.DirectionForRecoil(otherEntity);
    }

    protected override void CollisionEnter(LevelEntity otherEntity)
    {
        // A non-ground, recoil-compatible entity that cannot move is squeezed as soon as a pushing
        // piston touches it.
        if (!otherEntity.IsGround() && IsCompatibleForRecoil(otherEntity) && !otherEntity.IsMovementComponentEnabled() &&
            paddle.piston.IsPushing)
        {
            Log("Piston is pushing non-moveable entity: " + otherEntity.DescriptionShort);
            HandleSqueeze(otherEntity);
        }
        
        base.CollisionEnter(otherEntity);
    }

    protected override void CollisionStay(LevelEntity otherEntity)
    {
        if (!otherEntity.IsGround())
        {
            var paddlePushComponent = entity.pushComponent as PaddlePushComponent;
            var otherOperation = otherEntity.CurrentOperation();

            // Applies to recoiling entities whose projected landing lies in the push path; such an
            // entity always has a current operation.
            if (otherEntity.IsRecoiling() && paddlePushComponent.PositionIsWithinPushPath(otherOperation.projectedLanding.position))
            {
                bool shouldRecoil = this.ShouldRecoilCollidingEntity(otherEntity);

                if (!shouldRecoil && paddle.entity.pushComponent.IsPushing(otherEntity))
                {
                    Log("Piston is pushing/extended and should recoil the recoiling entity: " +
                        otherEntity.DescriptionShort);
                    HandleSqueeze(otherEntity);
                }

                Direction myDirection = this.paddle.entity.StartDirection;

                if (paddle.piston.IsExtended)
                {
                    // With the piston extended, an entity with no tile direction, or one moving
                    // back toward the paddle against its start direction, is squeezed.
                    // HandleSqueeze may run several times in one stay.
                    if (otherOperation.tileDirection == Direction.None || otherOperation.tileDirection == myDirection.Opposite())
                    {
                        HandleSqueeze(otherEntity);
                    }
                }
            }

            if (this.HasMultiplePaddlesPushing(otherEntity))
            {
                this.HandleSqueeze(otherEntity);
            }
        }

        base.CollisionStay(otherEntity);
    }

    /// <summary>
    /// Metal, or an entity whose destroy component is not enabled, reverses against the paddle and
    /// the piston retracts; otherwise the entity is destroyed if it has a destroy component.
    /// </summary>
    private void HandleSqueeze(LevelEntity otherEntity)
    {
        if (otherEntity.materialComponent.type == MaterialComponent.Type.Metal || !otherEntity.IsDestroyComponentEnabled())
        {
            entity.environment.collisionSystem.WillReverseFromCollision(otherEntity, entity);
            paddle.piston.Retract();
        }
        else if (otherEntity.destroyComponent != null)
        {
            otherEntity.destroyComponent.DestroyByEntity(entity);
        }
    }
}
