/*
 * When a ground tile that belongs to a linked group is unlinked from a switch, the switch is
 * handed on to the next entity in that group, and the tile's own id is removed from the level
 * definition's ground links.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using BravoNo;

#pragma warning disable 0109
public class GroundToggleComponent : ToggleComponent {
    public GroundToggleComponent() {}
    public override void UnlinkFromSwitch(LevelEntity switchEntity) {
        base.UnlinkFromSwitch(switchEntity);
        if (entity.linkableComponent != null &&
            // next linked entity exists
            entity.linkableComponent.HasLinkedEntity()) {
            // NextLinkedEntity may return null; the tile's id is removed from the ground links
            // either way.
            LevelEntity nextLinkedEntity = entity.linkableComponent.NextLinkedEntity();
            if (nextLinkedEntity != null) {
                switchEntity.linkableComponent.LinkEntity(nextLinkedEntity);
                nextLinkedEntity.toggleComponent.LinkToSwitch(switchEntity);
            }
            entity.environment.gameState.levelDefinition.UnlinkGroundIds(new List<string> { entity.tileObject.id });
        }
    }
    private void UNetVersion() {}
    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
        return base.OnSerialize(writer, forceAll);
    }
    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }
}
