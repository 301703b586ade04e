/*
 * Supplies the per-entity cost that FollowComponent adds for cells the entity occupies: baseCost,
 * or 0 for a floatable entity while it is ground. Reset sets baseCost to 0 for ground or item
 * entities.
 */
using UnityEngine.Networking;

public class FollowCostComponent : EntityComponent {
    public int baseCost = 100;

    public void Reset() {
        if (entity.IsGround() || entity.itemComponent != null) {
            baseCost = 0;
        }
    }

    public virtual int CurrentCost() {
        if (entity.floatableComponent != null && entity.IsGround()) {
            return 0;
        }
        return baseCost;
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
