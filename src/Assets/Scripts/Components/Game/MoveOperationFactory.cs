/*
 * Builds MoveOperation instances for moves, recoils, rotations and attacks, each preset with its
 * own queue tenancy options and add-to-queue behaviour. The component registers itself as the
 * static Instance in Awake so other code can reach it.
 */
using UnityEngine;
using BravoNo;

public class MoveOperationFactory : MonoBehaviour {

    public static MoveOperationFactory Instance;

    private void Awake() {
        Instance = this;
    }

	public MoveOperation MoveOperationForMoveInDirection(LevelEntity entity, Direction direction, LevelEntity mover) {
        // A move can be cancelled, lets the next move be queued automatically, and rushes the
        // current operation when it is added.
        return new MoveOperation(entity, MoveOperation.Type.Move, direction) {
            queueTenancyOptions = MoveOperation.QueueTenancyOption.CanBeCancelled | MoveOperation.QueueTenancyOption.AutoQueueNextMove,
            addToQueueBehaviour = MoveOperation.AddToQueueBehaviour.RushCurrent,
            mover = mover
        };
    }

    public MoveOperation MoveOperationForRecoilInDirection(LevelEntity entity, Direction direction, LevelEntity mover) {
        // A recoil is cancellable and cancels everything queued when it is added.
        return new MoveOperation(entity, MoveOperation.Type.Recoil, direction) {
            queueTenancyOptions = MoveOperation.QueueTenancyOption.CanBeCancelled,
            addToQueueBehaviour = MoveOperation.AddToQueueBehaviour.CancelAll,
            mover = mover
        };
    }

    public MoveOperation MoveOperationForRotateInDirection(LevelEntity entity, Direction direction) {
        // A rotation sets only CanBeRushed, keeps the default add-to-queue behaviour and carries
        // no mover.
        return new MoveOperation(entity, MoveOperation.Type.Rotate, direction) {
            queueTenancyOptions = MoveOperation.QueueTenancyOption.CanBeRushed
        };
    }

    public MoveOperation MoveOperationForAttackInDirection(LevelEntity entity, Direction direction) {
        return new MoveOperation(entity, MoveOperation.Type.Attack, direction) {
            queueTenancyOptions = MoveOperation.QueueTenancyOption.CanBeCancelled,
            addToQueueBehaviour = MoveOperation.AddToQueueBehaviour.RushCurrent
        };
    }

    private void OnDestroy() {
        // The shared instance is cleared only if it still points here, so a factory that
        // registered later is not dropped.
        if (MoveOperationFactory.Instance == this) {
            MoveOperationFactory.Instance = null;
        }
    }
}
