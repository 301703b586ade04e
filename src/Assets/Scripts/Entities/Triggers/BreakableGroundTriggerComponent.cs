using BravoNo;
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimationComponent))]
public class BreakableGroundTriggerComponent : TriggerComponent, ISyncedUpdatable, IRoundEndListener
{
    private const string ANIMATION_NAME_BREAK = "break";

    public int breakEventTick;

    public int breakAnimationDurationInTicks;

    public AudioClip[] breakSounds;

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        // Ignore updates until triggered. Many entities with this component
        // will be required to update, so not updating until triggered should
        // reduce CPU usage in levels.
        enabled = false;
    }

    //------------
    // TRIGGERS
    //------------

    public override bool ShouldTriggerByEntity(LevelEntity otherEntity)
    {
        // A null entity never triggers breaking.
        if (otherEntity == null)
        {
            return false;
        }

        // Triggered by explosion entities from bombs.
        var isExplosion = otherEntity.entityName == "explosion";

        // Triggered by the entity standing on this ground, or by any explosion, once only.
        return base.ShouldTriggerByEntity(otherEntity)
            && (otherEntity.GroundEntityToCenterTo() == entity || isExplosion);
    }

    public override void TriggerByEntity(LevelEntity otherEntity)
    {
        base.TriggerByEntity(otherEntity);

        // Allow updates when triggered to play break animation.
        enabled = true;

        entity.PlayRandomOneOffSoundEffect(breakSounds);

        entity.SetAnimation(Constants.AnimationTrack.Primary, ANIMATION_NAME_BREAK, false, false);
        entity.groundComponent.StopMovingFoam();
    }

    public override void SyncedUpdate(int gameplayTick, float delta)
    {
        base.SyncedUpdate(gameplayTick, delta);

        // After the game ends, neither break step runs.
        if (isTriggered && !entity.environment.gameState.HasEnded)
        {
            // Both steps key on the same count, which pauses while frozen. If breakEventTick
            // equals breakAnimationDurationInTicks, the break event runs first in the same update.
            if (breakEventTick == ticksSinceTrigger)
            {
                OnBreakEvent();
            }

            if (breakAnimationDurationInTicks == ticksSinceTrigger)
            {
                OnBreakComplete();
            }
        }
    }

    //------------
    // ANIMATION
    //------------

    private void OnBreakEvent()
    {
        // In standard version of the game, the player will not have this entity
        // as a ground and will fall when the break collider is set as a trigger.
        //
        // In free builds testing, the player will have this as a ground,
        // and it is weird when the entity moves before it breaks.
        entity.destroyComponent.DestroyByEntity(
            triggerer,
            entity.environment.destroySystem.EntityWillDestroy,
            null);

        // Stops this entity acting as ground after the break event.
        entity.groundComponent.isGround = false;
    }

    private void OnBreakComplete()
    {
        // Bypass entity destroy listener being invoked and directly notify
        // the destroy system since the break tilemap foam has completed.
        var destroyerEntity = triggerer;
        var destroyableEntity = entity;

        entity.environment.destroySystem.EntityDidDestroy(
            destroyerEntity,
            destroyableEntity);
    }

    void IRoundEndListener.OnRoundEnd(RoundResult.EndResult endResult)
    {
        // Assumes a local player exists at round end. Only the ground the player stands on freezes
        // its animation.
        var player = RabbitComponent.localPlayerEntity;
        var ground = player.GroundEntityToCenterTo();

        if (ground != null && ground == entity)
        {
            entity.skeletonAnimationComponent.skeleton.SetPaused(true);
        }
    }
}
