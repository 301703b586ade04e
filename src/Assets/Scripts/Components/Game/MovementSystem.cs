/*
 * Reacts to the stages of a move operation: start, update, will complete, complete and cancel.
 * Each stage is logged when logMoves is set, UnityEvents fire on start and just before completion,
 * and starting an operation plays the move animation. Completion and cancellation both end in
 * MoveOperationDidEnd, which finishes pushes and attacks, applies the effects of the ground the
 * entity now stands on and queues AI followers for an update.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.Events;

public class MovementSystem : MonoBehaviour {

    public bool logMoves = false;

    [System.Serializable]
    public class MovementSystemEvent : UnityEvent<LevelEntity, MoveOperation> {}

    /// <summary>
    /// Listeners receive the entity and its operation; this one fires after the start is logged and
    /// before the animation begins.
    /// </summary>
    public MovementSystemEvent onMoveOperationDidStart = new MovementSystemEvent();
    public MovementSystemEvent onMoveOperationWillComplete = new MovementSystemEvent();

    void Log(LevelEntity entity, string message) {
        if (logMoves) {
            GameplayManager.TickLog(this, entity, message);
        }
    }

    public void MoveOperationWillStart(LevelEntity entity, MoveOperation moveOperation) {
    }

    public void MoveOperationDidStart(LevelEntity entity, MoveOperation moveOperation) {
        Log(entity, "Started " + moveOperation.Description);

        onMoveOperationDidStart.Invoke(entity, moveOperation);

        // Start move animation
        var moveAnimationComponent = entity.moveAnimationComponent;
        // No move animation is played while the entity's animations are frozen.
        if (moveAnimationComponent != null && !entity.IsAnimationFrozen()) {
            entity.moveAnimationComponent.PlayAnimation(entity.movementComponent, moveOperation);
        }
    }

    public void MoveOperationDidCancel(LevelEntity entity, MoveOperation moveOperation) {
        Log(entity, "Canceled " + moveOperation.Description);

        // The shared end handling runs before the attack sensor is switched off.
        MoveOperationDidEnd(entity, moveOperation);

        // Deactivate sensor if there is one
        var attackComponent = entity.attackComponent;
        if (attackComponent != null && attackComponent.destroySensor != null) {
            attackComponent.destroySensor.SetActive(false);
        }
    }

    public void MoveOperationDidUpdate(LevelEntity entity, MoveOperation moveOperation) {
        Log(entity, "Updated " + moveOperation.Description);
    }

    public void MoveOperationWillComplete(LevelEntity entity, MoveOperation moveOperation) {
        onMoveOperationWillComplete.Invoke(entity, moveOperation);
    }

    public void MoveOperationDidComplete(LevelEntity entity, MoveOperation moveOperation) {
        Log(entity, "Completed " + moveOperation.Description);

        // Mark ground ids entered, for stats
        if (entity == RabbitComponent.localPlayerEntity) {
            var landingGroundEntity = entity.CurrentLandingEntity();
            if (landingGroundEntity != null) {
                entity.environment.gameState.playerGroundIdsTouched.Add(landingGroundEntity.tileObject.id);
            }
        }

        // Trigger any off ground interaction, like in walk on thin ground
        if (entity.movementComponent.ShouldHandleOffGroundInteraction()) {
            entity.movementComponent.HandleOffGroundInteraction();
        }

        MoveOperationDidEnd(entity, moveOperation);
    }

    private void MoveOperationDidEnd(LevelEntity entity, MoveOperation moveOperation) {
        if (entity.pushComponent != null) {
            entity.pushComponent.CompletePush();
        }

        // An Attack operation expects the entity to have an attack component to end.
        if (moveOperation.type == MoveOperation.Type.Attack) {
            entity.attackComponent.EndAttack();
        }

        var landingEntity = entity.CurrentLandingEntity();
        // Without a landing entity the idle animation, trigger and burn steps are all skipped;
        // pushes, attacks and followers are still handled.
        if (landingEntity != null) {

            if (entity.HasSkeleton() && !entity.IsAnimationFrozen()) {
                entity.skeletonAnimationComponent.PlayIdleAnimation();
            }

            if (landingEntity.triggerComponent != null && landingEntity.triggerComponent.ShouldTriggerByEntity(entity)) {
                landingEntity.triggerComponent.TriggerByEntity(entity);
            }

            if (landingEntity.burnableComponent != null && landingEntity.burnableComponent.ShouldAffectByEntity(entity)) {
                landingEntity.burnableComponent.AffectByEntity(entity);
            }
        }

        // Followers driven by AI are queued on the follow system so they can react to the finished
        // move.
        if (entity.followComponent != null && entity.followComponent.ShouldUseAI()) {
            entity.environment.followSystem.QueueFollowerForUpdate(entity);
        }
    }
}
