/*
 * Reacts to other entities' moves relative to the hole's ground entity by listening to the
 * environment movement system while unpooled. When a move starts, it plays the in sound or the out
 * sound. When a move into the hole is about to complete, it trims the mover's queued operations
 * and raises onEntityEntered. Its display callbacks give an entity heading into or standing on the
 * hole a scale of zero.
 */
using UnityEngine;

public class Hole : EntityComponent, IDisplayScaler, IDisplayPositioner
{
    public AudioClip inSound;
    public AudioClip outSound;
    public Vector2 entityDisplayOffset;

    public LevelEntityEvent onEntityEntered = new LevelEntityEvent();

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        // With no environment, no listeners are added; OnPool applies the same check, so each add
        // is paired with a remove.
        if (entity.environment != null)
        {
            entity.environment.movementSystem.onMoveOperationDidStart.AddListener(MoveOperationDidStart);
            entity.environment.movementSystem.onMoveOperationWillComplete.AddListener(MoveOperationWillComplete);
        }
    }

    public override void OnPool()
    {
        base.OnPool();

        if (entity.environment != null)
        {
            entity.environment.movementSystem.onMoveOperationDidStart.RemoveListener(MoveOperationDidStart);
            entity.environment.movementSystem.onMoveOperationWillComplete.RemoveListener(MoveOperationWillComplete);
        }

        // Subscribers to onEntityEntered are dropped so a reused instance starts with none.
        onEntityEntered.RemoveAllListeners();
    }

    private void MoveOperationDidStart(LevelEntity otherEntity, MoveOperation moveOperation)
    {
        if (IsMovingIntoHole(moveOperation))
        {
            entity.PlayOneOffSoundEffect(inSound);
        }
        else if (IsMovingOutOfHole(moveOperation))
        {
            entity.PlayOneOffSoundEffect(outSound);
        }
    }

    private void MoveOperationWillComplete(LevelEntity otherEntity, MoveOperation moveOperation)
    {
        if (IsMovingIntoHole(moveOperation))
        {
            // Operations queued after the current one are cleared before listeners hear of the
            // entry.
            otherEntity.movementComponent.ClearAllButCurrentOperation();
            onEntityEntered.Invoke(otherEntity);
        }
    }

    private bool IsMovingIntoHole(MoveOperation operation)
    {
        // A move counts as entering when its projected landing entity is the hole's ground; with
        // no projected landing, null is compared with that ground.
        return operation.projectedLanding?.entity == entity.GroundEntityToCenterTo();
    }

    private bool IsMovingOutOfHole(MoveOperation operation)
    {
        var holeGround = entity.GroundEntityToCenterTo();

        // Leaving needs both conditions: the projected landing is absent or elsewhere, and the
        // move starts from the hole's ground.
        return (operation.projectedLanding == null || operation.projectedLanding.entity != holeGround)
            && (operation.fromLanding != null && operation.fromLanding.entity == holeGround);
    }

    //------------
    // DISPLAY
    //------------

    Vector2 IDisplayPositioner.DesiredDisplayOffset(LevelEntity otherEntity)
    {
        return entityDisplayOffset;
    }

    float IDisplayScaler.DesiredDisplayScale(LevelEntity otherEntity)
    {
        var projectedLandingEntity = otherEntity.ProjectedLandingEntity();
        var currentLandingEntity = otherEntity.CurrentLandingEntity();
        var holeEntity = entity.GroundEntityToCenterTo();

        // The null checks keep a null landing from matching a null hole ground, which would
        // otherwise give scale zero.
        if (projectedLandingEntity != null && projectedLandingEntity == holeEntity)
        {
            return 0;
        }

        if (currentLandingEntity != null && currentLandingEntity == holeEntity)
        {
            return 0;
        }

        return 1f;
    }
}
