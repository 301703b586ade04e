/*
 * Extension methods on LevelEntity that build move operations through the movement component's
 * factory and either queue them or store them as pending. They also read back the current
 * direction, operation and landing. Each method tolerates an entity without a movement component:
 * the queueing methods return silently, and the queries return fallbacks such as the start
 * direction, null, zero or the world center.
 */
using UnityEngine;
using BravoNo;

public static class MovementComponentExtensions {
  public static void DefaultMoveByEntity(
      this LevelEntity self,
      Direction direction,
      LevelEntity otherEntity) {
    if (self.movementComponent == null) {
      return;
    }

    var operation = self.movementComponent.moveOperationFactory.MoveOperationForMoveInDirection(
        self,
        direction,
        otherEntity);
    self.movementComponent.QueueOperation(operation);
  }

  /// <summary>
  /// Builds the same operation as DefaultMoveByEntity but only stores it in
  /// pendingOperationForQueue, so a second call before it is consumed overwrites the first.
  /// </summary>
  public static void DefaultFixedUpdateMoveByEntity(
      this LevelEntity self,
      Direction direction,
      LevelEntity otherEntity) {
    if (self.movementComponent == null) {
      return;
    }

    var operation = self.movementComponent.moveOperationFactory.MoveOperationForMoveInDirection(
        self,
        direction,
        otherEntity);
    self.movementComponent.pendingOperationForQueue = operation;
  }

  /// <summary>
  /// The recoil direction comes from the other entity's collision component, so a null otherEntity
  /// also makes this a no-op.
  /// </summary>
  public static void RecoilMoveByEntity(
      this LevelEntity self,
      LevelEntity otherEntity) {
    if (self.movementComponent == null ||
      otherEntity == null) {
      return;
    }

    var recoilDirection = otherEntity.collisionComponent.DirectionForRecoil(self);
    var operation = self.movementComponent.moveOperationFactory.MoveOperationForRecoilInDirection(
        self,
        recoilDirection,
        otherEntity);
    self.movementComponent.QueueOperation(operation);
  }

  public static void RotateMove(
      this LevelEntity self,
      Direction direction) {
    if (self.movementComponent == null) {
      return;
    }

    var operation = self.movementComponent.moveOperationFactory.MoveOperationForRotateInDirection(
        self,
        direction);
    self.movementComponent.QueueOperation(operation);
  }

  public static void AttackMove(
      this LevelEntity self,
      Direction direction) {
    if (self.movementComponent == null) {
      return;
    }

    var operation = self.movementComponent.moveOperationFactory.MoveOperationForAttackInDirection(
        self,
        direction);
    self.movementComponent.QueueOperation(operation);
  }

  public static Direction CurrentDirection(
      this LevelEntity entity) {
    // Entities that cannot move report the direction they started with.
    return entity.movementComponent == null ? entity.StartDirection : entity.movementComponent.direction;
  }

  public static MoveOperation CurrentOperation(
      this LevelEntity entity) {
    // Null when there is no movement component or no current operation.
    return entity.movementComponent?.CurrentOperation();
  }

  public static bool IsRecoiling(this LevelEntity entity) {
    var currentOperation = entity.CurrentOperation();
    return currentOperation != null && currentOperation.type == MoveOperation.Type.Recoil;
  }

  public static bool IsSlipping(this LevelEntity entity) {
    var currentOperation = entity.CurrentOperation();
    return currentOperation != null && currentOperation.type == MoveOperation.Type.Slip;
  }

  public static LevelEntity CurrentLandingEntity(this LevelEntity entity) {
    if (entity.movementComponent == null ||
      entity.movementComponent.currentLanding == null) {
      return null;
    }

    return entity.movementComponent.currentLanding.entity;
  }

  /// <summary>
  /// With no landing entity, the offset is 15 pixels down, converted to tile units through
  /// PixelsPerTile.
  /// </summary>
  public static Vector2 CurrentLandingDisplayOffset(this LevelEntity entity) {
    var landingEntity = entity.CurrentLandingEntity();
    if (landingEntity == null) {
      return new Vector2(0, -15f / LevelEnvironment.PixelsPerTile);
    } else {
      return landingEntity.groundComponent.groundedEntityDisplayOffset;
    }
  }

  /// <summary>
  /// Unit scale when the entity has not landed on another entity.
  /// </summary>
  public static float CurrentLandingDisplayScale(this LevelEntity entity) {
    var landingEntity = entity.CurrentLandingEntity();
    if (landingEntity == null) {
      return 1f;
    } else {
      return landingEntity.groundComponent.DesiredDisplayScale(entity);
    }
  }

  /// <summary>
  /// Falls back to Vector2.zero, whereas ProjectedLandingPosition falls back to the entity's world
  /// center.
  /// </summary>
  public static Vector2 CurrentLandingPosition(this LevelEntity entity) {
    if (entity.movementComponent == null ||
      entity.movementComponent.currentLanding == null) {
      return Vector2.zero;
    }

    return entity.movementComponent.currentLanding.position;
  }

  public static LevelEntity ProjectedLandingEntity(this LevelEntity entity) {
    // Null when there is no component, no current operation, no landing, or a landing without an
    // entity.
    return entity.CurrentOperation()?.projectedLanding?.entity;
  }

  public static Vector2 ProjectedLandingPosition(this LevelEntity entity) {
    var currentOperation = entity.CurrentOperation();
    if (currentOperation == null ||
      currentOperation.projectedLanding == null) {
      return entity.WorldCenter();
    }

    return currentOperation.projectedLanding.position;
  }

  /// <summary>
  /// Requires both that the component exists and that it is enabled.
  /// </summary>
  public static bool IsMovementComponentEnabled(this LevelEntity self) {
    return self.movementComponent != null && self.movementComponent.enabled;
  }
}
