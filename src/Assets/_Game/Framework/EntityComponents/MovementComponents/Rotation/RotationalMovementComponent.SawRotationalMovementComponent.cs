/*
 * Specializes rotational movement for a rotating saw. After each rotation step it tells the saw to
 * reposition. When rotation stops it normalizes the final angle, rounds it to the nearest 45
 * degrees and converts it to one of eight directions. If an obstacle entity that would recoil the
 * saw sits at that direction's point, it picks the neighbouring direction whose point is nearer
 * the saw entity. Once the base class finishes its ease and reports the stop, the saw entity's
 * tracked translation is cleared.
 */
using BravoNo;
using UnityEngine;

public class SawRotationalMovementComponent : RotationalMovementComponent
{
	#region Variables

	private RotatingSaw _rotatingSaw;

	#endregion

	#region Properties

	/// <summary>
	/// Looked up with GetComponent on first use and cached; a null result is looked up again next
	/// time.
	/// </summary>
	public RotatingSaw rotatingSaw
	{
		get
		{
			if (_rotatingSaw == null)
			{
				_rotatingSaw = GetComponent<RotatingSaw>();
			}

			return _rotatingSaw;
		}
	}

	#endregion

	#region RotationalMovementComponent subclass hooks

	protected override void RotationalMovementDidRotateTo(float rotation)
	{
		base.RotationalMovementDidRotateTo(rotation);

		rotatingSaw.UpdateSawPosition();
	}

	protected override float RotationalMovementWillStopRotating(float endRotation)
	{
		endRotation = base.RotationalMovementWillStopRotating(endRotation);

		endRotation = NormalizedRotation(endRotation);

		// E.g. 100 rounds to 90, and 350 rounds to 360, which the following normalization turns
		// into 0.
		var endRotationRoundedTo45 = endRotation.RoundNearest(45);
		endRotationRoundedTo45     = NormalizedRotation(endRotationRoundedTo45);
		endRotationRoundedTo45     = AdjustRotationForContactedObjects(endRotationRoundedTo45);
		endRotationRoundedTo45     = NormalizedRotation(endRotationRoundedTo45);

		return endRotationRoundedTo45;
	}

	/// <summary>
	/// Probes the point offset from the saw's center by the direction's vector; the returned value
	/// is always a direction's degrees, even when nothing blocks it.
	/// </summary>
	private float AdjustRotationForContactedObjects(float rotation)
	{
		var direction      = DirectionHelper.Direction8FromRotation(rotation);
		var sawCenter      = entity.WorldCenter();
		var desiredPoint   = sawCenter + direction.ToVector2();

		var entityCausingReversal = EntityCausingReversalAtPosition(desiredPoint);

		if (entityCausingReversal != null)
		{
			var directionCW        = direction.Rotate(true);
			var directionCWCenter  = sawCenter + directionCW.ToVector2();
			var directionCCW       = direction.Rotate(false);
			var directionCCWCenter = sawCenter + directionCCW.ToVector2();
			var entityCenter       = rotatingSaw.sawEntity.WorldCenter();
			var cwDistance         = Vector2.Distance(entityCenter, directionCWCenter).Round(4);
			var ccwDistance        = Vector2.Distance(entityCenter, directionCCWCenter).Round(4);

			// When both neighbouring points are equally far from the saw entity (rounded to four
			// places), it steps one direction against its current spin.
			if (cwDistance == ccwDistance)
			{
				direction = direction.Rotate(!IsClockwise);
			}
			else
			{
				// Otherwise it takes the neighbour at the smaller distance: if the clockwise point
				// is farther, the counterclockwise one is chosen.
				direction = cwDistance > ccwDistance ? directionCCW : directionCW;
			}
		}

		return direction.ToDegrees();
	}

	/// <summary>
	/// Searches within half a tile of position, skipping the saw entity itself and entities without
	/// an obstacle component, and returns the first whose collision would recoil the saw, or null.
	/// </summary>
	private LevelEntity EntityCausingReversalAtPosition(Vector2 position)
	{
		var nearbyEntities = entity.environment.EntitiesWithinRadius<LevelEntity>(LevelEnvironment.TileSize / 2, position);

		foreach (var nearbyEntity in nearbyEntities)
		{
			if (nearbyEntity == rotatingSaw.sawEntity || nearbyEntity.obstacleComponent == null)
			{
				continue;
			}

			if (nearbyEntity.collisionComponent.ShouldRecoilCollidingEntity(rotatingSaw.sawEntity))
			{
				return nearbyEntity;
			}
		}

		return null;
	}

	protected override void RotationalMovementDidStopRotating()
	{
		base.RotationalMovementDidStopRotating();

		rotatingSaw.sawEntity.positionTracker.ClearTranslation();
	}

	#endregion
}
