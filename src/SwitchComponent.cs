/*
 * Holds a switch's on/off state. Each time an entity flips it, the switch toggles every linked
 * entity that accepts it, plays a sound and starts the matching animation, then counts ticks down
 * in the synced update until the animation is done. It also gives the level builder its link
 * option, link rule, link toggle as an undoable operation, and an error when nothing is linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using BravoNo;
using I2.Loc;

#pragma warning disable 0109
public class SwitchComponent : EntityComponent, IStateHashable, IBuilderValidatable, ITileObjectOptionConfigProvider, IBuilderLinkable, ISyncedUpdatable {
    private const string ANIMATION_NAME_ON = "on";
    private const string ANIMATION_NAME_OFF = "off";

    /// <summary>
    /// Lengths in gameplay ticks, copied into ticksUntilAnimationComplete when the switch turns on
    /// or off.
    /// </summary>
    public int onAnimationDurationInTicks;
    public int offAnimationDurationInTicks;
    [ReadOnly] public LevelEntity switcher;
    [ReadOnly] public bool isOn;
    /// <summary>
    /// Drops by one per synced update and stops at zero; subclasses can test for zero to block
    /// switching mid-animation.
    /// </summary>
    [ReadOnly] public int ticksUntilAnimationComplete;
    public AudioClip switchOnSound;
    public AudioClip switchOffSound;
    public override void OnPool() {
        base.OnPool();
        switcher = null;
        isOn = false;
        ticksUntilAnimationComplete = 0;
    }
    /// <summary>
    /// The base switch accepts any entity; subclasses narrow this.
    /// </summary>
    public virtual bool ShouldSwitchByEntity(LevelEntity otherEntity) { return true; }
    public void SwitchByEntity(LevelEntity otherEntity) {
        isOn = !isOn;
        switcher = otherEntity;
        AudioClip switchSound = isOn ? switchOnSound : switchOffSound;
        if (switchSound != null) {
            entity.PlayOneOffSoundEffect(switchSound);
        }
        // Each linked entity decides for itself whether to toggle, and one that declines keeps its
        // state.
        foreach (LevelEntity linkedEntity in entity.linkableComponent.LinkedEntities) {
            if (linkedEntity.toggleComponent.ShouldToggleByEntity(entity)) {
                linkedEntity.toggleComponent.ToggleByEntity(entity);
            }
        }
        string animation = isOn ? ANIMATION_NAME_ON : ANIMATION_NAME_OFF;
        // The countdown restarts on every switch, even if the previous animation had not finished.
        ticksUntilAnimationComplete = isOn ? onAnimationDurationInTicks : offAnimationDurationInTicks;
        entity.SetAnimation(Constants.AnimationTrack.Primary, animation, false);
    }
    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta) {
        if (ticksUntilAnimationComplete > 0) {
            ticksUntilAnimationComplete -= 1;
        }
    }
    bool ISyncedUpdatable.ShouldStopUpdates() { return false; }
    /// <summary>
    /// Both the state and the remaining ticks feed the hash, so two games that differ in either
    /// value usually hash differently.
    /// </summary>
    int IStateHashable.StateHash() { return isOn.GetHashCode() ^ ticksUntilAnimationComplete.GetHashCode(); }
    string IStateHashable.StateDescription() {
        return string.Format("isOn: {0}, ticksUntilAnimationComplete: {1}", isOn, ticksUntilAnimationComplete);
    }
    BuilderValidationError IBuilderValidatable.ValidationError() {
        // A switch with no linked objects is invalid; the message names it as a lever or pressure
        // plate, and leaves the name empty for other obstacle types.
        if (!entity.environment.HasLinkedObjects(entity.tileObject)) {
            string type = string.Empty;
            if (entity.ObstacleType() == ObstacleComponent.Type.Lever) {
                type = ScriptLocalization.LEVER;
            } else if (entity.ObstacleType() == ObstacleComponent.Type.Plate) {
                type = ScriptLocalization.PRESSURE_PLATE;
            }
            string error = string.Format(ScriptLocalization.MUST_BE_LINKED, type);
            return new BuilderValidationError(error, entity);
        }
        return null;
    }
    TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions() {
        return new TileObjectOptionConfig[] { new TileObjectOptionConfig("LinkOption", (int)Constants.TileObjectLayoutPriority.ButtonOption) };
    }
    /// <summary>
    /// A target must have a toggle component, and if it has a positional movement component, that
    /// movement must be active.
    /// </summary>
    bool IBuilderLinkable.CanLink(LevelEntity entity) {
        return entity.toggleComponent != null
            && (entity.positionalMovementComponent == null
            || entity.HasPositionalMovement());
    }
    /// <summary>
    /// Toggles a link. If the button already links the other object or any object in its linked
    /// group, that whole group is removed; otherwise only the other id is added. E.g. links {a, b}
    /// and other c with group {d} give {a, b, c}, while toggling b with group {e} removes b and e.
    /// </summary>
    List<IUndoableOperation> IBuilderLinkable.ToggleLinkOperations(TileObject otherTileObject) {
        TileObject buttonTileObject = entity.tileObject;
        // The old list stays null when there were no links, so undo restores that exact state.
        List<string> oldLinkedObjectIds = buttonTileObject.linkedObjectIds == null
            ? null
            : new List<string>(buttonTileObject.linkedObjectIds);
        List<string> newLinkedObjectIds = buttonTileObject.linkedObjectIds == null
            ? new List<string>()
            : new List<string>(buttonTileObject.linkedObjectIds);
            
        string otherId = otherTileObject.id;
        if (newLinkedObjectIds != null) {
            List<string> otherIdsGroup = entity.environment.LinkedTileObjectIds(otherTileObject);
            if (otherIdsGroup != null) {
                otherIdsGroup.Add(otherId);
            } else {
                otherIdsGroup = new List<string>() { otherId };
            }

            HashSet<string> set = new HashSet<string>(newLinkedObjectIds);
            if (set.Overlaps(otherIdsGroup)) {
                set.ExceptWith(otherIdsGroup);
            } else {
                set.Add(otherId);
            }

            newLinkedObjectIds = set.ToList();
        } else {
            newLinkedObjectIds.Add(otherId);
        }
        return new List<IUndoableOperation> { new SetLinkedObjectIdsOperation(buttonTileObject, newLinkedObjectIds, oldLinkedObjectIds) };
    }
    private void UNetVersion() {}
    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
        return base.OnSerialize(writer, forceAll);
    }
    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }
}
