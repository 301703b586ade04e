using UnityEngine;

public class EndGoalTriggerComponent : LockTriggerComponent
{
    public AudioClip winSound;

    //------------
    // TRIGGERS
    //------------

    public override bool ShouldTriggerByEntity(LevelEntity otherEntity)
    {
        // Checked first, so the lock checks in the base never run once the round is inactive.
        return entity.environment.gameState.isRoundActive
            && base.ShouldTriggerByEntity(otherEntity);
    }

    public override void TriggerByEntity(LevelEntity otherEntity)
    {
        base.TriggerByEntity(otherEntity);

        // Read before ClearOperations, which drops the operation holding the landing.
        var landedEntity = otherEntity.movementComponent.CurrentOperation()?.fromLanding?.entity;

        // Clear ongoing movement to prevent colliders/layers from
        // being reverted on the next wall clock tick.
        otherEntity.movementComponent.ClearOperations();

        // Establish the endgoal's ground before animating.
        if (landedEntity != null)
        {
            otherEntity.groundedComponent.GroundTo(landedEntity);
        }

        // Just in case the player pressed on level completion before the last landing.
        otherEntity.ClearEffects();

        // Clear vulnerability and play cage open/celebration animations.
        otherEntity.SetVulnerable(false);
        otherEntity.ClearAnimation(Constants.AnimationTrack.Primary);
        otherEntity.skeletonAnimationComponent.PlayCelebrateAnimation();

        // Play unlock/celebration animations on a caged entity if present.
        var cageLock = GetComponent<CageLock>();

        if (cageLock != null)
        {
            cageLock.cagedEntity.skeletonAnimationComponent.PlayCelebrateAnimation();
            cageLock.DisplayThankYouMessage();
        }

        if (winSound != null)
        {
            entity.PlayOneOffSoundEffect(winSound);
        }

        var endResult = RoundResult.EndResult.GoalSolved;

        // Using a hint downgrades the result to GoalSolvedHintUsed.
        if (entity.environment.gameState.roundResult.hintUsed)
        {
            endResult = RoundResult.EndResult.GoalSolvedHintUsed;
        }

        // Ends the round last, after grounding, effects and animations are set on the player.
        entity.environment.gameState.End(endResult);
    }
}
