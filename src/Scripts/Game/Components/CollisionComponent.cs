/*
 * Unity trigger callbacks are not acted on directly. Enter, stay and exit are each queued on the
 * environment's collision system with a private callback. When that callback runs, it checks that
 * both sides accept the event before calling the virtual CollisionEnter, CollisionStay or
 * CollisionExit that subclasses override. Enter also lets the other entity's effect components
 * react, then forwards the pair to the collision system. A separate chain (IsCompatibleForRecoil,
 * ShouldRecoilCollidingEntity, DirectionForRecoil) decides whether this entity should recoil
 * another and in which direction. Every contact query reuses one eight-slot collider buffer.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;
using Direction = BravoNo.Direction;

public class CollisionComponent : EntityComponent
{
    [Tooltip("The AudioClip to be played when causing recoil for another entity")]
    public AudioClip recoilingOtherEntitySound;
    [Tooltip("The AudioClip to be played when recoiling from another entity")]
    public AudioClip recoiledByOtherEntitySound;

    /// <summary>
    /// Recoil is considered only when both entities are solid (see IsCompatibleForRecoil); the
    /// IsSolid extension also reads this flag.
    /// </summary>
    public bool isSolid = true;
    /// <summary>
    /// Gates every Log call; callers still build their message strings before Log discards them
    /// when this is false.
    /// </summary>
    public bool logCollisions = false;

    /// <summary>
    /// Shared buffer that every EntitiesInContact call reuses; Physics2D.GetContacts fills at most
    /// its length, so only the first 8 contacts are ever seen.
    /// </summary>
    private Collider2D[] _entitiesInContact = new Collider2D[8];

    protected void Log(string message)
    {
        if (logCollisions)
        {
            GameplayManager.TickLog(this, message);
        }
    }

    /// <summary>
    /// After base pooling, calls CollisionExit with this entity's id directly on each active
    /// contacted entity that has a collision component, bypassing the collision system queue;
    /// inactive contacts are skipped.
    /// </summary>
    public override void OnPool()
    {
        base.OnPool();

        var entities = EntitiesInContact();
        foreach (var entity in entities)
        {
            if (entity.gameObject.activeSelf && entity.collisionComponent != null)
            {
                entity.collisionComponent.CollisionExit(this.entity.tileObject.id);
            }
        }
    }

    /// <summary>
    /// Default filter: the other entity must have a collision component and not be destroyed;
    /// ShouldHandleCollisionCheck requires this method to pass on both sides.
    /// </summary>
    public virtual bool ShouldHandleCollisionEvent(LevelEntity otherEntity)
    {
        return otherEntity.collisionComponent != null && !otherEntity.IsDestroyed();
    }

    /// <summary>
    /// Symmetric precondition for recoil: both solid and alive, both ground or both not, same
    /// plane, both flat or both not, and neither's attack component queued to destroy the other.
    /// otherEntity.collisionComponent is dereferenced, so it must be non-null.
    /// </summary>
    public bool IsCompatibleForRecoil(LevelEntity otherEntity)
    {
        return isSolid && otherEntity.collisionComponent.isSolid && !entity.IsDestroyed() && !otherEntity.IsDestroyed() &&
               entity.IsGround() == otherEntity.IsGround() && entity.IsOnSamePlane(otherEntity) &&
               entity.IsFlat() == otherEntity.IsFlat() &&
               (entity.attackComponent == null || !entity.attackComponent.IsQueuedToDestroyEntity(otherEntity)) &&
               (otherEntity.attackComponent == null || !otherEntity.attackComponent.IsQueuedToDestroyEntity(entity));
    } 

    /// <summary>
    /// Ordered rules where the first match wins; true means this entity should recoil otherEntity.
    /// If no rule applies, the fallback at the end returns true.
    /// </summary>
    public virtual bool ShouldRecoilCollidingEntity(LevelEntity otherEntity)
    {
        if (!IsCompatibleForRecoil(otherEntity))
        {
            return false;
        }
        
        var thisInfo = new ColliderInfo(entity);
        var otherInfo = new ColliderInfo(otherEntity);
        
        var thisOperation = entity.CurrentOperation();
        var otherOperation = otherEntity.CurrentOperation();

        var thisLanding = thisInfo.MovementLandingEntity;
        var otherLanding = otherInfo.MovementLandingEntity;
        // Two null landings do not count as the same landing, because this side must be non-null.
        var sameLanding = thisLanding != null && thisLanding == otherLanding;
        var sameDirection = thisInfo.movementDirection == otherInfo.movementDirection;

        // Stops a second recoil from being started on an entity that this entity is already
        // recoiling.
        if (otherInfo.moveOperationType == MoveOperation.Type.Recoil && otherInfo.mover == entity)
        {
            Log("Should NOT recoil " + otherEntity.DescriptionShort + " - is already being recoiled by entity");
            return false;
        }
        
        // If both already settled on the same landing, recoil away. Otherwise they could be overlapping permanently.
        if (thisInfo.currentLandingEntity != null && thisInfo.currentLandingEntity == otherInfo.currentLandingEntity &&
            thisOperation == null && otherOperation == null)
        {
            Log("SHOULD recoil " + otherEntity.DescriptionShort + " - has the same landing and neither are moving");
            return true;
        }

        // Despite the name, this is true only when both entities are easing.
        bool thisIsEasing = thisInfo.isEasing && otherInfo.isEasing;
        // The end positions are compared with the tolerance passed to EqualsWithTolerance, not
        // exactly.
        bool bothAreEasingTowardsEqualEndPositions =
            thisIsEasing && thisInfo.easeEndPosition.EqualsWithTolerance(otherInfo.easeEndPosition, 4);

        var easePosition = thisInfo.easeEndPosition;
        if (bothAreEasingTowardsEqualEndPositions)
        {
            var distToEaseEndPosition = Vector2.Distance(this.entity.WorldCenter(), easePosition);
            var otherToEaseEndPosition = Vector2.Distance(otherEntity.WorldCenter(), easePosition);

            // Tie-break for a shared end point: the entity that is closer or equally close keeps
            // it and recoils the other. For example, 1.0 vs 1.5 returns true, and 1.5 vs 1.0
            // returns false.
            if (distToEaseEndPosition <= otherToEaseEndPosition)
            {
                Log("SHOULD recoil " + otherEntity.DescriptionShort +
                    " because I'm closer or equidistant to ease end position " + easePosition);
            
                return true;
            }
            
            Log("should NOT recoil " + otherEntity.DescriptionShort +
                " because I'm farther from the ease end position " + easePosition);
            return false;
        }
        
        // Reached only when both are easing toward different end points.
        if (thisIsEasing)
        {
            if (otherInfo.IsMovingTowards(this.entity.WorldCenter()))
            {
                // Easing toward this entity in the same direction means following behind it, not a
                // head-on approach.
                if (sameDirection)
                {
                    Log("should NOT recoil " + otherEntity.DescriptionShort +
                        " because we're both easing in the same direction");
                    return false;
                }
            
                Log("SHOULD recoil " + otherEntity.DescriptionShort +
                    " because we're both easing and they're easing towards me");
                return true;
            }
            
            Log("should NOT recoil " + otherEntity.DescriptionShort +
                " because we're both easing and they're aren't easing towards me");
            return false;
        }
        
        // With no operation, the landing is extrapolated one frame ahead from the last frame's
        // translation; otherwise the operation's own projection is used.
        var projectedLandingPosition = thisOperation == null
            ? this.entity.WorldCenter() + this.entity.positionTracker.LastFrameTranslation()
            : thisOperation.ProjectedLandingPosition();
        var isOtherMovingTowards = otherInfo.IsMovingTowards(projectedLandingPosition);

        // If the other entity is not heading toward that point, or both move the same way toward
        // different landings, it is still recoiled when it lies on the segment this entity is
        // about to sweep.
        if (!isOtherMovingTowards || (!sameLanding && sameDirection))
        {
            var entitiesInSegment =
                entity.environment.EntitiesWithinSegment<LevelEntity>(entity.WorldCenter(), projectedLandingPosition);
            bool isOtherIntersecting = entitiesInSegment.Contains(otherEntity);
            
            if (!isOtherIntersecting)
            {
                Log("Should NOT recoil " + otherEntity.DescriptionShort + " - is not moving towards entity");
                return false;
            }
        }

        if (otherEntity.attackComponent != null && otherEntity.attackComponent.IsQueuedToDestroyEntity(entity))
        {
            Log("Should NOT recoil " + otherEntity.DescriptionShort + " - is going to destroy entity");
            return false;
        }

        // Pushing takes priority over recoil when either entity should push the other.
        if ((otherEntity.pushComponent != null && otherEntity.pushComponent.ShouldPushEntity(entity)) ||
            (entity.pushComponent != null && entity.pushComponent.ShouldPushEntity(otherEntity)))
        {
            Log("Should NOT recoil " + otherEntity.DescriptionShort + " - one should be pushing the other");
            return false;
        }

        // A push counts only if the pushed entity's current operation was started by the pusher.
        var isOtherPushingThis = otherEntity.pushComponent != null && otherEntity.pushComponent.IsPushing(entity) && thisOperation != null &&
                                 thisOperation.mover == otherEntity;
        var isThisPushingOther = entity.pushComponent != null && entity.pushComponent.IsPushing(otherEntity) && otherOperation != null &&
                                 otherOperation.mover == entity;

        // Handle cases where one is pushing the other and is just closer than the other. Should recoil faster one.
        if (isOtherPushingThis || isThisPushingOther)
        {
            // Only the other-pushes-this case can return true. It requires that the other is
            // projected onto this entity's current landing and that this entity's ease has more
            // ticks left, which means the other finishes sooner.
            if (isOtherPushingThis && thisInfo.currentLandingEntity == otherInfo.projectedLandingEntity &&
                thisOperation != null && otherOperation != null &&
                thisOperation.positionEaser.TicksUntilComplete() > otherOperation.positionEaser.TicksUntilComplete())
            {
                Log("SHOULD recoil " + otherEntity.DescriptionShort +
                    " - is faster than entity while pushing entity");
                return true;
            }
            
            Log("Should NOT recoil " + otherEntity.DescriptionShort +
                " - one is being pushed by the other");
            return false;
        }


        // Rules for entities that can move on their own.
        if (entity.movementComponent != null)
        {
            // An entity about to become ground recoils only entities that are already ground.
            if (entity.groundComponent != null && entity.groundComponent.WillBeGround())
            {
                Log("WillBeGround recoil check");
                return otherEntity.groundComponent != null && otherEntity.groundComponent.isGround;
            }

            if (sameLanding)
            {
                // When both contest one landing, a recoiling entity is not recoiled again by an
                // entity that is merely moving onto its own projected landing; the next case is
                // the mirror image.
                if (thisLanding == thisInfo.projectedLandingEntity &&
                    otherInfo.moveOperationType == MoveOperation.Type.Recoil &&
                    thisInfo.moveOperationType != MoveOperation.Type.Recoil)
                {
                    Log("Should NOT recoil " + otherEntity.DescriptionShort +
                        " - is recoiling and entity is moving while trying to take the same ground");
                    return false;
                }

                if (otherLanding == otherInfo.projectedLandingEntity &&
                    thisInfo.moveOperationType == MoveOperation.Type.Recoil &&
                    otherInfo.moveOperationType != MoveOperation.Type.Recoil)
                {
                    Log("SHOULD recoil " + otherEntity.DescriptionShort +
                        " - is just moving and we're recoiling while trying to take the same ground");
                    return true;
                }

                var entityLandingCenter = thisLanding.WorldCenter();
                var distToEntityLanding = Vector2.Distance(this.entity.WorldCenter(), entityLandingCenter);
                var otherToEntityLanding = Vector2.Distance(otherEntity.WorldCenter(), entityLandingCenter);

                // Whichever entity is closer or equally close to the landing's center recoils the
                // other. For example, 0.5 vs 1.2 returns true. Note that the log text describes
                // the opposite case.
                if (distToEntityLanding <= otherToEntityLanding)
                {
                    Log("SHOULD recoil " + otherEntity.DescriptionShort +
                        " - is farther or same distance to ground center while trying to take the same ground");
                    return true;
                }
                else
                {
                    Log("should NOT recoil " + otherEntity.DescriptionShort +
                        " - is closer to ground center while trying to take the same ground");
                    return false;
                }
            }
        }
        else if (thisInfo.groundEntity != null)
        {
            var otherIsGroundLandingRoot = otherInfo.currentLandingEntity != null &&
                                           otherInfo.currentLandingEntity.IsLinkedTo(thisInfo.groundEntity);
            var thisIsGroundPalette = thisInfo.groundEntity.HasActivePositionalMovement();
            var thisIsMovingTowardsOther = thisInfo.IsMovingTowards(otherEntity);

            if (thisIsGroundPalette && thisIsMovingTowardsOther && !otherIsGroundLandingRoot)
            {
                Log("should NOT recoil " + otherEntity.DescriptionShort + " - ground can reverse");
                return false;
            }
        }

        // Two stationary entities whose grounds touch physically are left alone.
        if (!entity.IsMoving() && !otherEntity.IsMoving() && thisInfo.groundEntity != null &&
            otherInfo.groundEntity != null &&
            Physics2D.IsTouching(thisInfo.groundEntity.collider2D, otherInfo.groundEntity.collider2D))
        {
            Log("should NOT recoil " + otherEntity.DescriptionShort + " - grounds of entities are touching");
            return false;
        }
        
        Log("SHOULD recoil " + otherEntity.DescriptionShort + " - no conditions apply");
        return true;
    }

    /// <summary>
    /// Same landing: the opposite of the other's current direction. Other idle: the direction from
    /// this entity toward the other. Otherwise None.
    /// </summary>
    public virtual Direction DirectionForRecoil(LevelEntity otherEntity)
    {
        var otherLanding = otherEntity.CurrentLandingEntity();
        if (otherLanding != null && otherLanding == entity.CurrentLandingEntity())
        {
            return otherEntity.CurrentDirection().Opposite();
        }
        
        if (otherEntity.CurrentOperation() == null)
        {
            return entity.DirectionTowards(otherEntity);
        }

        return Direction.None;
    }

    /// <summary>
    /// Only entities with both follow and attack components react, by attacking toward the other
    /// entity when the attack component allows it.
    /// </summary>
    public virtual void WillCauseMovementReversal(LevelEntity otherEntity)
    {
        if (entity.followComponent != null && entity.attackComponent != null && entity.attackComponent.ShouldAttackEntity(otherEntity))
        {
            var directionToAttack = entity.DirectionTowards(otherEntity);
            entity.attackComponent.AttackInDirection(directionToAttack);
        }
    }

    public LevelEntity[] EntitiesInContact()
    {
        // Each call returns a new array, but it is built from the shared collider buffer.
        return entity.collider2D.EntitiesInContact(this._entitiesInContact);
    }

    /// <summary>
    /// Filters the current contacts by obstacle type into a new list; an empty list means no match.
    /// </summary>
    public List<LevelEntity> EntitiesInContact(ObstacleComponent.Type obstacleType)
    {
        List<LevelEntity> entitiesInContact = new List<LevelEntity>();
        var allEntitiesInContact = EntitiesInContact();
        foreach (var entityInContact in allEntitiesInContact)
        {
            if (entityInContact.ObstacleType() == obstacleType)
            {
                entitiesInContact.Add(entityInContact);
            }
        }

        return entitiesInContact;
    }

    private bool ShouldHandleCollisionCheck(LevelEntity otherEntity)
    {
        // Null-safe for otherEntity; both components must accept the event.
        return otherEntity != null && this.ShouldHandleCollisionEvent(otherEntity) &&
               otherEntity.collisionComponent.ShouldHandleCollisionEvent(this.entity);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // GetComponent returns null for colliders without a LevelEntity; the event is queued
        // anyway and ShouldHandleCollisionCheck filters the null later.
        var otherEntity = other.GetComponent<LevelEntity>();

        this.entity.environment.collisionSystem.QueueCollisionEnter(this.entity, otherEntity, this, QueuedOnTriggerEnter2D);
    }

    private void QueuedOnTriggerEnter2D(QueuedCollisionCallback queuedCollisionCallback)
    {
        if (ShouldHandleCollisionCheck(queuedCollisionCallback.otherEntity))
        {
            this.CollisionEnter(queuedCollisionCallback.otherEntity);
        }
    }
    
    protected virtual void CollisionEnter(LevelEntity otherEntity)
    {
        Log("CollisionEnter with " + otherEntity.Description);

        // The other entity's effects react to this entity only if this side agrees to affect and
        // the other agrees to be affected; each effect component can still decline.
        if (this.ShouldAffectEntityOnEnter(otherEntity) &&
            otherEntity.collisionComponent.ShouldAffectByEntityOnEnter(entity))
        {
            foreach (var otherEffect in otherEntity.EffectComponentsEnumerator())
            {
                if (otherEffect.ShouldAffectByEntity(entity))
                {
                    otherEffect.AffectByEntity(entity);
                }
            }
        }

        var isCharacterCollision = otherEntity.characterComponent != null;

        // An item touching a character is routed to the item/character overload of the collision
        // system.
        if (this.entity.IsItemObject() && isCharacterCollision)
        {
            // Pass Item + character.
            this.entity.environment.collisionSystem.CollisionEnter(entity.itemComponent, otherEntity.characterComponent);
        }
        else
        {
            // Pass all other collisions straight through.
            this.entity.environment.collisionSystem.CollisionEnter(entity, otherEntity);
        }
    }

    /// <summary>
    /// By default, projectiles are never affected on enter.
    /// </summary>
    public virtual bool ShouldAffectEntityOnEnter(LevelEntity otherEntity)
    {
        var isProjectile = otherEntity.GetComponent<Projectile>() != null;
        return !isProjectile;
    }

    public virtual bool ShouldAffectByEntityOnEnter(LevelEntity otherEntity)
    {
        return true;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        var otherEntity = other.GetComponent<LevelEntity>();

        this.entity.environment.collisionSystem.QueueCollisionStay(entity, otherEntity, this, QueuedOnTriggerStay2D);
    }

    private void QueuedOnTriggerStay2D(QueuedCollisionCallback queuedCollisionCallback)
    {
        if (ShouldHandleCollisionCheck(queuedCollisionCallback.otherEntity))
        {
            this.CollisionStay(queuedCollisionCallback.otherEntity);
        }
    }

    /// <summary>
    /// Base behaviour repeats the two-sided check. The queued stay callback calls
    /// ShouldHandleCollisionCheck directly, not this method.
    /// </summary>
    public virtual bool ShouldHandleCollisionStay(LevelEntity otherEntity)
    {
        return this.ShouldHandleCollisionCheck(otherEntity);
    }

    protected virtual void CollisionStay(LevelEntity otherEntity)
    {
        Log("CollisionStay with " + otherEntity.Description);

        entity.environment.collisionSystem.CollisionStay(this.entity, otherEntity);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        var otherEntity = other.GetComponent<LevelEntity>();

        this.entity.environment.collisionSystem.QueueCollisionExit(entity, otherEntity, this, QueuedOnTriggerExit2D);
    }

    private void QueuedOnTriggerExit2D(QueuedCollisionCallback queuedCollisionCallback)
    {
        // Exit is keyed by the other entity's id rather than by the entity; an empty id is
        // skipped.
        if (!queuedCollisionCallback.otherEntityId.IsEmpty())
        {
            this.CollisionExit(queuedCollisionCallback.otherEntityId);
        }
    }
    
    /// <summary>
    /// The base implementation only logs; subclasses add behaviour.
    /// </summary>
    protected virtual void CollisionExit(string otherEntityId)
    {
        Log("CollisionExit with " + otherEntityId);
    }


}

public static class CollisionComponentExtensions
{
    /// <summary>
    /// A null collider yields an empty array. GetContacts returns how many buffer slots it filled,
    /// and contacts without a LevelEntity are dropped, so the result can be shorter than that
    /// count.
    /// </summary>
    public static LevelEntity[] EntitiesInContact(this Collider2D self, Collider2D[] contacts)
    {
        if (self == null)
        {
            return new LevelEntity[0];
        }

        //Check what the object is colliding with and store a reference to each one if the object has a LevelEntity attached.
        var size = Physics2D.GetContacts(self, contacts);
        var contactedEntities = new List<LevelEntity>();
        for (var i = 0; i < size; i++)
        {
            var contact = contacts[i];
            var entity = contact.GetComponent<LevelEntity>();
            if (entity != null)
            {
                contactedEntities.Add(entity);
            }
        }

        return contactedEntities.ToArray();
    }

    /// <summary>
    /// False for entities without a collision component.
    /// </summary>
    public static bool IsSolid(this LevelEntity self)
    {
        return self.collisionComponent != null && self.collisionComponent.isSolid;
    }
}
