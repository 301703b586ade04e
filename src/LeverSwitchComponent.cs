/*
 * A lever flips only for an entity with a character component that is either landing on the ground
 * the lever centers to or being moved by the lever. It never flips while its last on or off
 * animation is still counting down.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable 0109
public class LeverSwitchComponent : SwitchComponent {
    public LeverSwitchComponent() {}
    public override bool ShouldSwitchByEntity(LevelEntity otherEntity) {
        MoveOperation currentOperation = otherEntity.CurrentOperation();
        return otherEntity.characterComponent != null
            && (otherEntity.ProjectedLandingEntity() == entity.GroundEntityToCenterTo()
            || (currentOperation != null
            && currentOperation.mover == entity))
            && ticksUntilAnimationComplete == 0;
    }
    private void UNetVersion() {}
    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
        return base.OnSerialize(writer, forceAll);
    }
    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }
}
