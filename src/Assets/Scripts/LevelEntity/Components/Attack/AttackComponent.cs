/*
 * Base attack behaviour that subclasses specialise. It tracks whether an attack is under way and
 * keeps an optional attack sensor and destroy sensor placed for the entity's facing direction. It
 * also decides whether another entity should be attacked or destroyed. Unpooling hooks a direction
 * listener, and pooling removes it and resets the flags from the entity's prefab. On each synced
 * tick the destroy sensor is switched on only inside the attack animation window, and StateHash
 * and StateDescription fold the flag and the active sensor positions into a comparable state.
 */
using BravoNo;
using UnityEngine;

[RequireComponent(typeof(LevelEntity))]
[ExecuteInEditMode]
public class AttackComponent : EntityComponent, ISyncedUpdatable, IStateHashable {
    /// <summary>
    /// Set by AttackInDirection and cleared by EndAttack. While it is true, ShouldAttackEntity
    /// refuses new targets, and it is always part of the state hash.
    /// </summary>
    public bool isAttacking;

    /// <summary>
    /// When true, IsQueuedToDestroyEntity counts plain body contact, meaning the entity's own
    /// collider touching the target, as a destroy without needing the destroy sensor.
    /// </summary>
    public bool attacksOnContact = true;

    public AttackSensor attackSensor;

    /// <summary>
    /// Object whose active state marks the damaging window. It is repositioned per direction,
    /// switched on between attackOnTick and attackOffTick, and switched off by EndAttack.
    /// </summary>
    public GameObject destroySensor;

    public AudioClip attackHitSound;

    /// <summary>
    /// TurretAttackComponent ends its attack when its own tick counter reaches this value.
    /// </summary>
    public int attackDurationInTicks;

    /// <summary>
    /// With attackOffTick this forms a half-open window of elapsed ticks; for example, 4 and 9 keep
    /// the destroy sensor active on ticks 4 through 8.
    /// </summary>
    public int attackOnTick;

    public int attackOffTick;

    public override void OnUnpooled() {
        base.OnUnpooled();

        if (entity.movementComponent != null) {
            // Places the sensors for the starting direction right away, so they are correct before
            // any direction change is reported.
            OnDirectionChanged(entity.StartDirection);
            entity.movementComponent.onDirectionChanged.AddListener(OnDirectionChanged);
        }
    }

    public override void OnPool() {
        base.OnPool();

        // Removes the listener added in OnUnpooled, so a reused instance does not register it
        // twice.
        entity.movementComponent?.onDirectionChanged.RemoveListener(OnDirectionChanged);

        // Restores the attack flags and the destroy sensor's active state from the prefab, so a
        // reused instance starts out like a fresh one.
        AttackComponent prefabComponent = LevelEntityFactory.Instance.EntityPrefab(entity.entityName).GetComponent<AttackComponent>();
        isAttacking = prefabComponent.isAttacking;
        attacksOnContact = prefabComponent.attacksOnContact;
        if (destroySensor != null) {
            destroySensor.SetActive(prefabComponent.destroySensor.activeSelf);
        }
    }

    void OnDirectionChanged(Direction direction) {
        if (attackSensor != null) {
            attackSensor.transform.localPosition = AttackSensorPositionForDirection(direction);
            // Re-checks overlaps at the new position, so entities already under the moved sensor
            // can be targeted at once.
            attackSensor.CheckTriggers();
        }
        if (destroySensor != null) {
            destroySensor.transform.localPosition = DestroySensorPositionForDirection(direction);
        }
    }

    /// <summary>
    /// The base version returns the entity origin, and subclasses override it to offset the sensors
    /// toward the facing direction.
    /// </summary>
    protected virtual Vector2 AttackSensorPositionForDirection(Direction direction) {
        return Vector2.zero;
    }

    protected virtual Vector2 DestroySensorPositionForDirection(Direction direction) {
        return Vector2.zero;
    }

    // Mark: - SyncedUpdatable

    public virtual void SyncedUpdate(int gameplayTick, float delta) {
        string animationName = entity.skeletonAnimationComponent.skeletonHash;

        // Only enable destroy sensor if attack ticks are in animation window.
        if (destroySensor != null) {
            MoveOperation currentMoveOperation = entity.CurrentOperation();
            // Only an attack move operation with a position easer drives the window. Otherwise the
            // sensor keeps its last state until EndAttack turns it off.
            if (currentMoveOperation != null && currentMoveOperation.type == MoveOperation.Type.Attack && currentMoveOperation.positionEaser != null) {
                // Truncates the easer's elapsed value; for example, 4.7 becomes 4, which falls
                // inside a 4-to-9 window.
                int elapsedAnimationTicks = (int)currentMoveOperation.positionEaser.elapsed;
                destroySensor.SetActive(elapsedAnimationTicks >= attackOnTick && elapsedAnimationTicks < attackOffTick);
            }
        }
    }

    public virtual bool ShouldStopUpdates() {
        return false;
    }

    // Attack

    public virtual bool ShouldAttackEntity(LevelEntity otherEntity) {
        // Rejects new targets while an attack is in progress. It also rejects the entity itself,
        // targets that have no destroy component or are already destroyed, and any case where the
        // overridable CanAttack says no.
        return !isAttacking && this.entity != otherEntity && otherEntity.destroyComponent != null && !otherEntity.IsDestroyed() && CanAttack();
    }

    public virtual bool CanAttack() {
        return !this.entity.IsDestroyed();
    }

    public virtual bool IsQueuedToDestroyEntity(LevelEntity otherEntity) {
        // If this component explicitly prevents destroying this entity, then return false regardless of what else is happening.
        if (!ShouldActiveAttackDestroyEntity(otherEntity)) {
            return false;
        }

        // Contact alone is enough when attacksOnContact is set, and in that case the destroy
        // sensor is never consulted.
        bool isInContactWithEntity = attacksOnContact && Physics2D.IsTouching(entity.collider2D, otherEntity.collider2D);
        if (isInContactWithEntity) {
            return true;
        }

        // Otherwise only an active destroy sensor touching the target counts; a missing or
        // inactive sensor gives false.
        return destroySensor != null && destroySensor.activeSelf && Physics2D.IsTouching(destroySensor.GetComponent<Collider2D>(), otherEntity.collider2D);
    }

    public virtual void AttackInDirection(Direction direction) {
        // The base version only raises the flag, and subclasses add movement, animation or
        // rotation.
        isAttacking = true;
    }

    // Needs domain knowledge of Destroyer and ToggleComponent; couldn't figure out the cleanest way to do this.
    public virtual bool ShouldActiveAttackDestroyEntity(LevelEntity otherEntity) {
        // Requires a solid target on the same flatness layer as this entity, meaning both flat or
        // both not, and then defers to the target's destroy component.
        return otherEntity.collisionComponent.isSolid
            && this.entity.IsFlat() == otherEntity.IsFlat()
            && otherEntity.destroyComponent != null && otherEntity.destroyComponent.ShouldDestroyByEntity(this.entity);
    }

    public virtual void EndAttack() {
        isAttacking = false;
        if (destroySensor != null) {
            destroySensor.SetActive(false);
        }
    }

    // Mark: - Hashable

    int IStateHashable.StateHash() {
        // Only objects that can attack can have a state.
        int hash = isAttacking.GetHashCode();
        // Inactive sensors add nothing to the hash, and XOR makes the result independent of the
        // order in which the parts are combined.
        if (attackSensor != null && attackSensor.gameObject.activeSelf) {
            hash ^= attackSensor.gameObject.activeSelf.GetHashCode() ^ attackSensor.transform.RoundedPositionHash();
        }
        if (destroySensor != null && destroySensor.gameObject.activeSelf) {
            hash ^= destroySensor.gameObject.activeSelf.GetHashCode() ^ destroySensor.transform.RoundedPositionHash();
        }
        return hash;
    }

    string IStateHashable.StateDescription() {
        // Lists the same inputs that StateHash uses, in readable form.
        string stateDescription = $"isAttacking: {isAttacking}";
        if (attackSensor != null && attackSensor.gameObject.activeSelf) {
            stateDescription += $" [attackSensor position: {attackSensor.gameObject.RoundedPositionString()}]";
        }
        if (destroySensor != null && destroySensor.gameObject.activeSelf) {
            stateDescription += $" [destroySensor position: {destroySensor.gameObject.RoundedPositionString()}]";
        }
        return stateDescription;
    }

    // MARK: Virtual Methods

    protected virtual void AttackWillBecomeActive() {
        // To override.
    }

    protected virtual void AttackDidBecomeActive() {
        // To override.
    }

    protected virtual void AttackWillDestroyTarget(LevelEntity otherEntity) {
        // To override.
    }

}
