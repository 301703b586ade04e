using BravoNo;
using UnityEngine;

/// Collider info stores immutable state when OnCollisionStarted trigger is invoked. This data may be lost by the time the collider is recalculated.
/// An example of lost data is an Easing component invoked an OnCollisionStopped, wiping the LevelEntity's easeData so it's no longer easing.
public class ColliderInfo {
    public LevelEntity entity;
    public Direction movementDirection;
    public Vector2 easeEndPosition = Vector2.zero;
    public LevelEntity currentLandingEntity;
    public LevelEntity projectedLandingEntity;

    // Characters get pushed until out of their attack operation.
    // Entities can get pushed out of move operations, such as projecting off a log.
    // Another entity could be easing into a block this entity is moving towards.
    public MoveOperation.Type moveOperationType;
    public LevelEntity mover;
    public bool isEasing;

    public LevelEntity groundEntity;

    /// <summary>
    /// Reads the live operation rather than the snapshot. With an operation running it gives the
    /// projected landing, otherwise the current one.
    /// </summary>
    public LevelEntity MovementLandingEntity {
        get {
            return entity.CurrentOperation() == null ? currentLandingEntity : projectedLandingEntity;
        }
    }

    public ColliderInfo(LevelEntity entity) {
        this.entity = entity;
        // Every field is captured once, at construction.
        this.movementDirection = entity.MovingDirection();
        this.currentLandingEntity = entity.CurrentLandingEntity();
        this.projectedLandingEntity = entity.ProjectedLandingEntity();

        MoveOperation operation = entity.CurrentOperation();
        this.moveOperationType = operation == null ? MoveOperation.Type.None : operation.type;
        this.mover = operation == null ? null : operation.mover;

        this.isEasing = entity.IsEasingIntoPosition();
        // easeEndPosition stays zero when the entity is not easing, so check isEasing before using
        // it.
        if (this.isEasing) {
            this.easeEndPosition = entity.easingComponent.positioner.end;
        }

        this.groundEntity = entity.GroundEntityToCenterTo();
    }

    public bool IsMovingTowards(LevelEntity otherEntity) {
        // Compares the captured direction with the live direction toward the target.
        return this.movementDirection == entity.DirectionTowards(otherEntity);
    }

    public bool IsMovingTowards(Vector2 position) {
        return this.movementDirection == entity.DirectionTowards(position);
    }
}
