/*
 * Adds character reactions to the move lifecycle that MovementComponent drives. Slip moves get a
 * fixed length, and a move that starts from plain ground spawns run particles. When a recoil
 * completes, the character may strike back, and when a rotation completes, the attack sensor is
 * checked again. MoveOperationDidStart and MoveOperationDidComplete call the base version before
 * doing their own work.
 */
using UnityEngine;
using UnityEngine.Networking;
using BravoNo;

public class CharacterMovementComponent : MovementComponent {

    public GameObject runParticlesPrefab;
    public bool attacksOnRecoil = true;
    public float runParticleSpeed = 1.4f;

    /// <summary>
    /// Slip lasts a fixed 8 ticks; every other type uses the base duration.
    /// </summary>
    public override int DurationInTicksForMoveOperation(MoveOperation moveOperation) {
        switch (moveOperation.type) {
            case MoveOperation.Type.Slip:
                return 8;
            default:
                return base.DurationInTicksForMoveOperation(moveOperation);
        }
    }

    public override void MoveOperationDidStart(MoveOperation moveOperation) {
        base.MoveOperationDidStart(moveOperation);

        if (moveOperation.type == MoveOperation.Type.Move && moveOperation.fromLanding != null) {
            LevelEntity fromEntity = moveOperation.fromLanding.entity;
            // Particles spawn only if the departure entity allows grass particles, a prefab is
            // assigned, and its ground has no bottom layer object.
            if (fromEntity != null && fromEntity.groundComponent.displaysGrassParticlesOnRun && runParticlesPrefab != null && fromEntity.groundComponent.BottomLayerObject() == null) {
                var moveVector = moveOperation.tileDirection.ToVector2();
                // The move's y component tilts the particles about X, and its x component tilts
                // them about Y, at 45 degrees each; a vector of (1,0) gives Euler(0,-45,0).
                var particleRotation = Quaternion.Euler(45 * moveVector.y, -45 * moveVector.x, 0);
                Instantiate(runParticlesPrefab, entity.WorldCenter(), particleRotation, entity.environment.transform);
            }
        }
    }

    public override void MoveOperationDidComplete(MoveOperation moveOperation) {
        base.MoveOperationDidComplete(moveOperation);

        if (moveOperation.type == MoveOperation.Type.Recoil && moveOperation.mover != null && attacksOnRecoil) {
            var charmableComponent = moveOperation.mover.charmableComponent;
            // Strikes back when the mover has no charmable component, or when this entity's
            // charmable component counts the mover as an enemy.
            if (charmableComponent == null || entity.charmableComponent.IsEnemy(moveOperation.mover)) {
                if (entity.attackComponent.CanAttack()) {
                    // With no tile direction the attack goes along the current facing, otherwise
                    // opposite to it.
                    var attackDirection = moveOperation.tileDirection == Direction.None ? direction : direction.Opposite();
                    entity.attackComponent.AttackInDirection(attackDirection);
                }
            }
        } else if (moveOperation.type == MoveOperation.Type.Rotate) {
            // Skipped when the entity lacks an attack component or a sensor.
            if (entity.attackComponent != null && entity.attackComponent.attackSensor != null) {
                entity.attackComponent.attackSensor.CheckTriggers();
            }
        }
    }

#region Networking

    private void UNetVersion() {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSyncVar = false;

        bool baseResult = base.OnSerialize(writer, forceAll);
        wroteSyncVar |= baseResult;

        return wroteSyncVar;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

#endregion

}
