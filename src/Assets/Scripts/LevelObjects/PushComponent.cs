/*
 * Decides whether this entity may push another, queues the push's move operation on the target and
 * records pushed entities until the push completes. A pusher that has a movement component must be
 * in a Move operation, and neither side may be busy. The target must not already be pushed, and
 * the pusher must be moving towards it. preventPushUntilNextFrame blocks pushes until the next
 * synced update clears it.
 */
using System.Collections.Generic;
using KR2.Networking;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using BravoNo;

public class PushComponent : EntityComponent, ISyncedUpdatable
{
    [ReadOnly, Tooltip("Set to true if entity shouldn't push anything until next frame. Useful for status effects.")]
    public bool preventPushUntilNextFrame;
    
    // This list can be duplicated in network, because we have to synchronize movement across all players
    [ReadOnly] public List<LevelEntity> entitiesBeingPushed = new List<LevelEntity>();

	public AudioClip pushSound;
	
    public override void OnPool()
	{
		base.OnPool();

		this.entitiesBeingPushed.Clear();
        this.preventPushUntilNextFrame = false;
	}

	void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta) {
        this.preventPushUntilNextFrame = false;
	}

	bool ISyncedUpdatable.ShouldStopUpdates()
	{
		return false;
	}

    public virtual bool ShouldPushEntity(LevelEntity otherEntity)
    {
        var currentAction = entity.CurrentOperation();
        // True when the pusher has a movement component but is not in a Move operation; pushers
        // without a movement component always pass this check.
        var pushingEntityCanMove = entity.movementComponent != null && (currentAction == null || currentAction.type != MoveOperation.Type.Move);

        if (this.preventPushUntilNextFrame || entity.IsAnimationFrozen() || pushingEntityCanMove || otherEntity.CurrentOperation() != null)
        {
            return false;
        }
        
        // Sometimes we're pushing an object that's not movement!
        if (!otherEntity.IsAnimationFrozen())
        {
            if (!otherEntity.IsMovementComponentEnabled() || otherEntity.movementComponent.CurrentOperation() != null)
            {
                return false;
            }

            // Pushing followers depend on whether or not they can become ally
            if (otherEntity.followComponent != null)
            {
                if (otherEntity.charmableComponent == null || otherEntity.charmableComponent.IsEnemy(entity))
                {
                    return false;
                }
            }
        }

    	var entityCollider = new ColliderInfo(entity);

        return !this.IsPushing(otherEntity) && !entity.IsRecoiling() && entityCollider.IsMovingTowards(otherEntity);
    }

	public virtual MoveOperation MoveOperationForPush(LevelEntity otherEntity)
	{
        if (!otherEntity.IsMovementComponentEnabled())
        {
            return null;
        }

        var direction = entity.CurrentDirection();
		
		// The target moves in the pusher's current direction.
		return otherEntity.movementComponent.moveOperationFactory.MoveOperationForMoveInDirection(otherEntity, direction, entity);
	}

	public void Push(LevelEntity otherEntity, MoveOperation moveOperation)
	{
        if (pushSound != null)
        {
        	entity.PlayOneOffSoundEffect(pushSound);
    	}
        // Recording the target before queueing lets IsPushing block a repeat push of it until
        // CompletePush removes it.
        this.entitiesBeingPushed.Add(otherEntity);
		otherEntity.movementComponent.QueueOperation(moveOperation);
	}

	public bool IsPushing(LevelEntity otherEntity)
	{
		return this.entitiesBeingPushed.Contains(otherEntity);
	}

	public void CompletePush()
	{
	    // Clearing every record lets any of these entities be pushed again.
	    this.entitiesBeingPushed.Clear();
	}

	public void CompletePush(LevelEntity otherEntity)
	{
	    this.entitiesBeingPushed.Remove(otherEntity);
	}
}
