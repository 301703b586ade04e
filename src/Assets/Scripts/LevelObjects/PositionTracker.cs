/*
 * Tracks an entity's per-tick translation by storing its position at each synced update and
 * comparing the current transform position against that stored baseline. UpdatePosition rounds
 * positions before writing them, and the direction queries work from the rounded difference.
 * Updates keep running while the entity, or the ground entity it centres to, can still move, or
 * always when alwaysUpdate is set.
 */
using System;
using System.Collections.Generic;
using KR2.Networking;
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;
using Direction = BravoNo.Direction;
using Direction8 = BravoNo.Direction8;
using Object = UnityEngine.Object;

public class PositionTracker : EntityComponent, ISyncedUpdatable
{
	public bool logPosition;
	public bool alwaysUpdate;

	public override void OnUnpooled()
	{
		base.OnUnpooled();

		// Resets the baseline so the first translation after unpooling is zero rather than a jump
		// from the previous placement.
		_lastFramePosition = this.entity.transform.position;
	}

	public override void OnPool()
	{
		base.OnPool();

		if (entity.environment != null && entity.tileObject != null)
		{
			_lastFramePosition = this.entity.transform.position;
		}
	}

	void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta) {
		_lastFramePosition = this.entity.transform.position;
	}

	bool ISyncedUpdatable.ShouldStopUpdates()
	{
		if (alwaysUpdate)
        {
            return false;
        }

		var groundEntity = entity.GroundEntityToCenterTo();

		if (groundEntity != null)
        {	
            // When centred to a ground entity, that entity's positional movement decides, and this
            // entity's own easing is not checked.
            return entity.movementComponent == null && groundEntity.HasPositionalMovement() == false;
		} 

        return entity.movementComponent == null && entity.IsEasingIntoPosition() == false && entity.HasPositionalMovement() == false;
	}

	public void UpdatePosition(Vector2 position)
	{
		// Rounding happens on every write, matching the rounding applied in LastFrameTranslation.
		position = position.Round(2);
		if (logPosition)
		{
			this.Log("Setting position for " + entity.DescriptionShort + ": " + position.x + ", " + position.y);
		}

		this.entity.transform.position = position;
	}

	public void ClearTranslation()
	{
		this.UpdatePosition(this.entity.transform.position);
		// Rewriting the current position applies rounding, then moving the baseline makes
		// HasTranslation false until the entity moves again.
		_lastFramePosition = this.entity.transform.position;
	}

	public bool HasTranslation()
	{
		return !LastFrameTranslation().EqualsWithTolerance(Vector2.zero, 2);
	}

	public Direction TranslationDirection()
	{
		return this.HasTranslation() ? LastFrameTranslation().ToDirection() : Direction.None;
	}

	public Direction8 TranslationDirection8()
	{
		return this.HasTranslation() ? LastFrameTranslation().ToDirection8() : Direction8.None;
	}

	public bool IsTranslatingTowards(LevelEntity entity)
	{
		return this.IsTranslatingTowards(entity.WorldCenter());
	}

	public bool IsTranslatingTowards(Vector2 position)
	{
		if (!this.HasTranslation())
	    {
	    	return false; 
	    }
		
	    var translationDirection = this.TranslationDirection();
        
	    var directionTowardsEntity = entity.DirectionTowards(position);

	    // Requires an exact direction match, so movement at an angle to the target returns false.
	    return translationDirection == directionTowardsEntity;
	}

	private Vector2? _lastFramePosition;

	public Vector2 LastFrameTranslation()
	{
		// Zero until a baseline has been recorded; otherwise the rounded difference between the
		// current position and the last synced update.
		return _lastFramePosition == null ? Vector2.zero : ((Vector2)this.entity.transform.position - _lastFramePosition.GetValueOrDefault(Vector2.zero)).Round(2);
	}
}
