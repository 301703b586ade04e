/*
 * Holds an entity's on/off state and the set of switch entities linked to it. ToggleByEntity flips
 * the state, shows particles when the toggler is a linked switch, plays the matching on or off
 * sound, and then calls the DidToggleByEntity hook, which subclasses override to act on the new
 * state. The state is taken from StartsOn when the component is unpooled in an environment and
 * again whenever the builder updates the start feature. The state hash uses isOn alone.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleComponent : EntityComponent, IStateHashable, ITileObjectOptionConfigProvider, IStartFeatureOption
{
    [ReadOnly]
    public bool isOn;

    public AudioClip toggleOnSound;

    public AudioClip toggleOffSound;

    [ReadOnly]
    public HashSet<LevelEntity> linkedSwitches = new HashSet<LevelEntity>();

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        if (entity.environment != null)
        {
            // Outside an environment, isOn keeps whatever value it already held.
            isOn = entity.StartsOn;
        }
    }

    public override void OnPool()
    {
        base.OnPool();

        linkedSwitches.Clear();
    }

    public void LinkToSwitch(LevelEntity switchEntity)
    {
        // The set keeps one entry per switch, but DidLinkToSwitch still runs on every call,
        // including repeated ones.
        linkedSwitches.Add(switchEntity);
        DidLinkToSwitch(switchEntity);
    }

    public bool IsLinkedToSwitch()
    {
        return linkedSwitches.Count > 0;
    }

    public void UnlinkFromSwitches()
    {
        foreach (var switchEntity in linkedSwitches)
        {
            UnlinkFromSwitch(switchEntity);
        }
    }

    public virtual void UnlinkFromSwitch(LevelEntity switchEntity)
    {
        // Unlinking is handed to the switch's linkable component; linkedSwitches itself is not
        // changed here.
        switchEntity.linkableComponent.UnlinkEntity(entity);
    }

    public virtual bool ShouldToggleByEntity(LevelEntity otherEntity)
    {
        return true;
    }

    public virtual void ToggleByEntity(LevelEntity otherEntity)
    {
        isOn = !isOn;

        if (linkedSwitches.Contains(otherEntity))
        {
            DisplayToggleParticles();

            // Particles spread to linked entities only from a ground object that has a linkable
            // component.
            if (entity.IsGroundObject() && entity.linkableComponent != null)
            {
                // tell any linked entities to display particles
                foreach (var linkedEntity in entity.linkableComponent.LinkedEntities)
                {
                    linkedEntity.toggleComponent.DisplayToggleParticles();
                }
            }
        }

        var soundToPlay = isOn ? toggleOnSound : toggleOffSound;

        if (soundToPlay != null)
        {
            entity.PlayOneOffSoundEffect(soundToPlay);
        }

        DidToggleByEntity(otherEntity);
    }

    private void DisplayToggleParticles()
    { }

    protected virtual void DidLinkToSwitch(LevelEntity switchEntity)
    { }

    protected virtual void DidToggleByEntity(LevelEntity otherEntity)
    {
        entity.ToggleScriptedMovement();
    }

    //------------
    // STATE
    //------------

    int IStateHashable.StateHash()
    {
        var hash = default(int);
        hash = isOn.GetHashCode();
        return hash;
    }

    string IStateHashable.StateDescription()
    {
        return $"isOn: {isOn}";
    }

    //------------
    // TILE OBJECT OPTIONS
    //------------

    TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions()
    {
        // Only entities with a toggle engine or rotational movement get the option, at value 50;
        // all others get null.
        var hasToggleOption = entity.toggleEngineComponent != null || entity.HasRotationalMovement();

        return hasToggleOption
            ? new[] { new TileObjectOptionConfig("ToggleOption", 50) }
            : null;
    }

    //------------
    // IStartFeatureOption / IStartsOnFeature
    //------------

    public virtual bool ShouldEnable(BuilderManager builderManager, TileObject.StartFeatureAttributes feature)
    {
        return true;
    }

    public virtual void OnStartFeatureUpdated()
    {
        isOn = entity.StartsOn;
        // A null toggler runs only the subclass hook, with no flip, sound or particles, so builder
        // changes apply the start state without effects.
        DidToggleByEntity(null);
    }
}
