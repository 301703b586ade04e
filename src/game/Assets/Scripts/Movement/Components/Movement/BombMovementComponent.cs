/*
 * Triggers the bomb's own trigger component when a move operation on the bomb is about to start,
 * if that component accepts the mover.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BombMovementComponent : MovementComponent {

	public override void MoveOperationWillStart(MoveOperation moveOperation) {
		base.MoveOperationWillStart(moveOperation);

		if (entity.triggerComponent.ShouldTriggerByEntity(moveOperation.mover)) {
			entity.triggerComponent.TriggerByEntity(moveOperation.mover);
		}
	}

#region Networking

    private void UNetVersion() {
    }

    /// <summary>
    /// Writes no fields of its own; the result only says whether the base wrote any.
    /// </summary>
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
