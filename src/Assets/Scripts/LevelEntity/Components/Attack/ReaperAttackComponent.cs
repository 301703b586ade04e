/*
 * Reaper attack. Both sensors are offset by the facing direction's vector. Attacks are limited to
 * enemy characters that are not projectiles, and only while the reaper stands still on ground and
 * is not frozen. An attack also performs an attack move. If spawning is not yet complete, the
 * attack sensor stays off until the round starts.
 */
using System;
using BravoNo;
using UnityEngine;

public class ReaperAttackComponent : AttackComponent, IRoundStartListener {

    public override void OnUnpooled() {
        base.OnUnpooled();
        if (!GameplayManager.IsEntitiesSpawnComplete) {
            // Deactivate for editor objects that get loaded before spawn and read player status.
            attackSensor.gameObject.SetActive(false);
        }
    }

    protected override Vector2 AttackSensorPositionForDirection(Direction direction) {
        return direction.ToVector2();
    }

    protected override Vector2 DestroySensorPositionForDirection(Direction direction) {
        return direction.ToVector2();
    }

    public override bool ShouldAttackEntity(LevelEntity otherEntity) {
        // Adds to the base checks: the target must be a non-projectile character that the charm
        // component treats as an enemy.
        return base.ShouldAttackEntity(otherEntity) && otherEntity.ObstacleType() != ObstacleComponent.Type.Projectile && otherEntity.characterComponent != null && entity.charmableComponent.IsEnemy(otherEntity);
    }

    public override bool CanAttack() {
        // Also requires an unfrozen animation, no movement in progress and a ground entity to
        // centre on.
        return base.CanAttack() && !this.entity.IsAnimationFrozen() && !entity.movementComponent.IsMoving() && entity.GroundEntityToCenterTo() != null;
    }

    public override void AttackInDirection(Direction direction) {
        // Direction.None is logged and ignored, leaving isAttacking unchanged.
        if (direction == Direction.None) {
            this.LogWarning("Attacking in Direction.None");
            return;
        }

        base.AttackInDirection(direction);

        // Runs after the flag is set, so the attack move starts with isAttacking already true.
        entity.AttackMove(direction);
    }

    void IRoundStartListener.OnRoundStart() {
        // Activate after all entities are loaded, read player's optional boss status, and are ready to invoke attacks.
        attackSensor.gameObject.SetActive(true);
    }
}
