/*
 * Limits when an enemy character runs a move. A plain Move needs a mover or a projected landing
 * that holds an entity, and every other type always runs.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class EnemyMovementComponent : CharacterMovementComponent {

    public override bool ShouldRunMoveOperation(MoveOperation moveOperation) {
        switch (moveOperation.type) {
            case MoveOperation.Type.Move:
                // For example, a Move with no mover onto a landing with no entity returns false
                // and does not run.
                return moveOperation.mover != null || (moveOperation.projectedLanding != null && moveOperation.projectedLanding.entity != null);
            default:
                return true;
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
