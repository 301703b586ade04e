/*
 * Turret variant of rotational movement. Its speed leaves time for attacks, and it only starts
 * once the attack component is ready. It keeps rotating while the toggle is on or an ease is
 * finishing, plays a sound on start, and stops on the nearest multiple of 90 degrees.
 */
using BravoNo;
using UnityEngine;

public class TurretRotationalMovementComponent : RotationalMovementComponent
{
	#region Variables

	public AudioClip rotateSound;

	private Turret _turret;

	#endregion

	#region Properties

	public Turret turret
	{
		get
		{
			if (_turret == null)
			{
				_turret = GetComponent<Turret>();
			}

			return _turret;
		}
	}

	#endregion

	#region EntityComponent implementation

	/// <summary>
	/// Runs after the base OnUnpooled, which has ensured rotationalMovement exists, and overwrites
	/// its speed so a full turn fits into TickDuration minus four attack durations: e.g. 200 ticks
	/// and a 10-tick attack give 360 / 160 = 2.25 degrees per tick.
	/// </summary>
	public override void OnUnpooled()
	{
		base.OnUnpooled();

		var rotationalMovement = entity.tileObject.rotationalMovement;

		var isClockwiseDenominator = rotationalMovement.IsClockwise ? 1 : -1;
		var attackDurationInTicks  = entity.attackComponent.attackDurationInTicks * 4;

		_degreesPerTick = (360f / (rotationalMovement.TickDuration - attackDurationInTicks) * isClockwiseDenominator).Round(4);
	}

	#endregion

	#region Public methods

	public override void StartRotation()
	{
		var turretAttackComponent = entity.attackComponent as TurretAttackComponent;

		if (turretAttackComponent.isReadyForRotation)
		{
			base.StartRotation();
		}
	}

	#endregion

	#region RotationalMovementComponent subclass hooks

	protected override bool RotationalMovementShouldRotate()
	{
		// Including isEasing keeps updates running after the toggle turns off, so the snap ease
		// can finish.
		return entity.toggleComponent.isOn || isEasing;
	}

	protected override void RotationalMovementDidStartRotating()
	{
		entity.PlayOneOffSoundEffect(rotateSound);
	}

	protected override float RotationalMovementWillStopRotating(float endRotation)
	{
		endRotation = NormalizedRotation(endRotation);
		// E.g. 130 / 90 rounds to 1, giving 90; 330 / 90 rounds to 4, giving 360, which is
		// normalized to 0.
		endRotation = NormalizedRotation(90 * Mathf.Round(endRotation / 90f));
		
		return endRotation;
	}

	#endregion
}
