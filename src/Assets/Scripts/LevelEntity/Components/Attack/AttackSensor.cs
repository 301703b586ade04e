/*
 * Trigger sensor that feeds overlaps to the entity's attack system. Enter, stay and exit events
 * are queued through the collision system and handled later in callbacks. Enter, stay and
 * CheckTriggers all go through one routine, which registers destroyable targets and starts an
 * attack in the current direction when the attack system allows it. Exit removes the target.
 */
using UnityEngine;

public class AttackSensor : MonoBehaviour {
    public LevelEntity entity;

    /// <summary>
    /// Fixed eight-slot buffer passed to EntitiesInContact by CheckTriggers.
    /// </summary>
    private Collider2D[] _entitiesInContact = new Collider2D[8];

    void OnTriggerEnter2D(Collider2D other) {
        LevelEntity otherEntity = other.GetComponent<LevelEntity>();
        // Handling is deferred until the collision system invokes QueuedAttemptTrigger.
        // otherEntity is null when the collider carries no LevelEntity, and the callback skips
        // that case.
        entity.environment.collisionSystem.QueueCollisionEnter(entity, otherEntity, this, QueuedAttemptTrigger);
    }

    void OnTriggerStay2D(Collider2D other) {
        LevelEntity otherEntity = other.GetComponent<LevelEntity>();
        entity.environment.collisionSystem.QueueCollisionStay(entity, otherEntity, this, QueuedAttemptTrigger);
    }

    void QueuedAttemptTrigger(QueuedCollisionCallback queuedCollisionCallback) {
        if (queuedCollisionCallback.otherEntity != null) {
            AddTargetOrInvokeAttackIfNeeded(queuedCollisionCallback.otherEntity);
        }
    }

    /// <summary>
    /// Polls current overlaps directly, for cases where the sensor changed without raising a
    /// trigger event.
    /// </summary>
    public void CheckTriggers() {
        LevelEntity[] entitiesInContact = GetComponent<Collider2D>().EntitiesInContact(_entitiesInContact);
        foreach (LevelEntity levelEntity in entitiesInContact) {
            AddTargetOrInvokeAttackIfNeeded(levelEntity);
        }
    }

    void AddTargetOrInvokeAttackIfNeeded(LevelEntity otherEntity) {
        // When the sensor touches its own entity, that collider pair is ignored from then on
        // instead of being targeted.
        if (otherEntity == entity) {
            entity.environment.collisionSystem.IgnoreCollision(entity.collider2D, GetComponent<Collider2D>());
            return;
        }

        // Adding a target and starting an attack are independent checks, so a target can be
        // registered without an attack starting.
        if (entity.attackComponent.ShouldActiveAttackDestroyEntity(otherEntity)) {
            entity.environment.attackSystem.AddTarget(this.entity, otherEntity);
        }

        if (entity.environment.attackSystem.ShouldInvokeAttack(entity, otherEntity)) {
            entity.attackComponent.AttackInDirection(entity.CurrentDirection());
        }
    }

    void OnTriggerExit2D(Collider2D other) {
        LevelEntity otherEntity = other.GetComponent<LevelEntity>();
        entity.environment.collisionSystem.QueueCollisionExit(entity, otherEntity, this, QueuedRemoveTarget);
    }

    void QueuedRemoveTarget(QueuedCollisionCallback queuedCollisionCallback) {
        // Exit is queued like enter, and the target is dropped from the attack system once the
        // callback runs.
        entity.environment.attackSystem.RemoveTarget(this.entity, queuedCollisionCallback.otherEntity);
    }
}
