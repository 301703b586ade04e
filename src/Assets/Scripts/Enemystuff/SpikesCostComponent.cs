/*
 * Makes spikes cost BLOCKED_NODE_COST while toggled on, the same value FollowComponent uses for
 * impassable cells, and nothing while they are off.
 */
using UnityEngine.Networking;

public class SpikesCostComponent : FollowCostComponent {
    public override int CurrentCost() {
        return entity.toggleComponent.isOn ? FollowComponent.BLOCKED_NODE_COST : 0;
    }

    void UNetVersion() {} // Disable warning

    #region Serialize/deserialize

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSomething = false;
        wroteSomething |= base.OnSerialize(writer, forceAll);

        return wroteSomething;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
