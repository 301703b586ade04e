/*
 * Turns an entity in fixed gameplay ticks, eases it onto a chosen angle when it stops, and
 * reverses its direction on contact. OnUnpooled derives degrees per tick from the tile object's
 * rotation settings, creating defaults if none exist. After spawn, the looping "rotate" animation
 * is frozen and scrubbed to match the angle. Each SyncedUpdate either advances rotation from a
 * start angle by tick count or advances an ease; StopRotation sets up that ease and
 * ReverseByEntity flips the speed's sign. Subclasses customize this through the protected virtual
 * hooks. Angles stay within 0 to 360, rounded to four places, and the angle alone forms the state
 * hash.
 */
using KR2.Networking;
using BravoNo.Easing;
using BravoNo;
using Spine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class RotationalMovementComponent : EntityComponent, ISyncedUpdatable, IStateHashable, ITileObjectOptionConfigProvider
{
	#region Constants

	private const int EASE_TICK_DURATION = 20;

	private const string ANIMATION_NAME_ROTATE = "rotate";

	#endregion

	#region Variables

	public bool    logRotation = false;
	public bool    canRotate   = true;
	public bool    canReverse  = true;

	/// <summary>
	/// Signed step per tick: positive turns clockwise, negative counterclockwise, and IsClockwise
	/// reads only this sign.
	/// </summary>
	protected float _degreesPerTick;

	[SerializeField]
	[ReadOnly]
	private float _rotation;

	[ReadOnly]
	[SerializeField]
	private bool _isRotating;

	[ReadOnly]
	[SerializeField]
	private bool _isEasing;

	private bool  _isReversed;
	/// <summary>
	/// Set by ReverseByEntity and cleared at the start of each SyncedUpdate while canRotate is
	/// true, limiting reversals to one per tick.
	/// </summary>
	private bool  _isPendingReversal;
	private float _desiredRotation;
	private float _easeStartRotation;
	private int   _easeTickDuration;
	private int   _easeTicksElapsed;
	private float _easeDiffToDesired;
	/// <summary>
	/// Angle from which continuous rotation counts ticks; reset on start and on reversal.
	/// </summary>
	private float _startRotation;

	#endregion

	#region Properties

	public float rotation { get { return _rotation; } }

	public bool  isRotating { get { return _isRotating; } }

	public bool  isEasing { get { return _isEasing; } }

	public int   ticksRotatingInDirection { get; private set; }

	public TrackEntry rotateAnimationTrackEntry { get; private set; }

	public bool IsClockwise => _degreesPerTick > 0;

	#endregion

	#region Private methods

	private void Log(string message)
	{
		if (logRotation)
		{
			GameplayManager.TickLog(this, message);
		}
	}

	#endregion

	#region EntityComponent implementation

	public override void OnUnpooled()
	{
		base.OnUnpooled();

		_startRotation = entity.tileObject.StartRotation;

		RotationalMovement rotationalMovement = entity.tileObject.rotationalMovement;

		if (rotationalMovement == null)
		{
			rotationalMovement = new RotationalMovement
			{
				Speed       = 1,
				IsClockwise = true
			};

			entity.tileObject.rotationalMovement = rotationalMovement;
		}

		var isClockwiseDenominator = rotationalMovement.IsClockwise ? 1 : -1;

		// E.g. a TickDuration of 120 gives 3 degrees per tick clockwise or -3 counterclockwise.
		_degreesPerTick = (360f / rotationalMovement.TickDuration * isClockwiseDenominator).Round(4);

		// Added here and removed in OnPool so a reused entity holds only one listener.
		entity.skeletonAnimationComponent.onSpawnComplete.AddListener(OnSpawnComplete);
	}

	public override void OnPool()
	{
		base.OnPool();

		entity.skeletonAnimationComponent.onSpawnComplete.RemoveListener(OnSpawnComplete);

		_isRotating               = false;
		_isEasing                 = false;
		ticksRotatingInDirection  = 0;
		_isReversed               = false;
		_isPendingReversal        = false;
		_desiredRotation          = 0;
		_easeStartRotation        = 0;
		_easeTickDuration         = 0;
		_easeTicksElapsed         = 0;
		_easeDiffToDesired        = 0;
		_startRotation            = 0;
	}

	#endregion

	#region Callbacks

	private void OnSpawnComplete()
	{
		rotateAnimationTrackEntry = entity.SetAnimation(Constants.AnimationTrack.Rotate, ANIMATION_NAME_ROTATE, true);
		// A zero TimeScale freezes playback; the pose is instead set from rotation through
		// TrackTime in UpdateRotateAnimation.
		rotateAnimationTrackEntry.TimeScale = 0;

		RotateTo(_startRotation);

		// A zero-delta skeleton update applies the start pose right away.
		entity.skeletonAnimationComponent.skeleton.Update(0);
	}

	#endregion

	#region ISyncedUpdatable

	void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
	{
		if (!canRotate)
		{
			return;
		}

		// Cleared before the should-rotate check, so reversal is allowed again even on ticks with
		// no rotation.
		_isPendingReversal = false;

		if (!RotationalMovementShouldRotate())
		{
			return;
		}

		UpdateRotation(1);
	}

	bool ISyncedUpdatable.ShouldStopUpdates()
	{
		return false;
	}

	private void UpdateRotation(int ticks)
	{
		if (!canRotate || ticks == 0)
		{
			return;
		}

		if (isRotating)
		{
			ticksRotatingInDirection += ticks;

			// The tick count wraps after a full turn; e.g. 40 ticks at 3 degrees from a start of
			// 90 gives 210.
			if (ticksRotatingInDirection >= entity.tileObject.rotationalMovement.TickDuration)
			{
				ticksRotatingInDirection = 0;
			}

			// Computing from the start angle and tick count, rather than adding to the current
			// angle, keeps rounding from accumulating.
			float newRotation = _startRotation + (_degreesPerTick * ticksRotatingInDirection);
			newRotation = NormalizedRotation(newRotation);

			RotateTo(newRotation);
		}
		else if (isEasing)
		{
			_easeTicksElapsed += ticks;

			UpdateEase();
		}
	}

	private void UpdateEase()
	{
		if (_easeTicksElapsed < _easeTickDuration)
		{
			if (_easeDiffToDesired.IsZero())
			{
				EndEase();
			}
			else
			{
				// The elapsed fraction goes through a quadratic ease-out and scales the signed
				// difference set by SetEaseDiffToDesired.
				var percentElapsed  = Quadratic.Out((float)_easeTicksElapsed / _easeTickDuration);
				var newEasedRotation = NormalizedRotation(_easeStartRotation + (_easeDiffToDesired * percentElapsed));

				if (newEasedRotation < 0 || newEasedRotation > 360)
				{
					throw new System.Exception("Invalid rotation");
				}

				// Rounds at four places in the direction of spin: down when counterclockwise, up
				// when clockwise.
				if (!IsClockwise)
				{
					RotateTo(newEasedRotation.Floor(4));
				}
				else
				{
					RotateTo(newEasedRotation.Ceil(4));
				}
			}

		}
		else
		{
			// When the duration is reached, EndEase snaps exactly to the desired angle and fires
			// the stop hook.
			EndEase();
		}
	}

	private void EndEase()
	{
		Log("Ending ease");

		_isEasing          = false;
		_easeDiffToDesired = 0;

		RotateTo(_desiredRotation);

		RotationalMovementDidStopRotating();
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Cancels any ease and restarts tick counting from the current angle.
	/// </summary>
	public virtual void StartRotation()
	{
		if (!canRotate)
		{
			return;
		}

		Log("Starting rotation");

		_isRotating = true;
		_isEasing = false;

		ResetTicksRotatingInDirectionWithCurrentRotation();

		RotationalMovementDidStartRotating();
	}

	public void RotateTo(float rotation)
	{
		// Callers must pass a normalized angle; 360 itself is accepted.
		if (rotation < 0 || rotation > 360)
		{
			throw new System.Exception("Invalid rotation");
		}

		rotation = rotation.Round(4);

		// The rotate hook fires only when the rounded angle changes, but the animation is
		// refreshed on every call.
		if (_rotation.IsNotEqual(rotation))
		{
			_rotation = rotation;

			RotationalMovementDidRotateTo(rotation);
		}

		UpdateRotateAnimation();
	}

	/// <summary>
	/// Exposed for animation tools, do not call directly.
	/// </summary>
	public void UpdateRotateAnimation()
	{
		if (rotateAnimationTrackEntry == null)
		{
			return;
		}
		
		// Maps 0 to 360 degrees onto the animation's length, so 90 degrees lands a quarter of the
		// way through.
		rotateAnimationTrackEntry.TrackTime = rotateAnimationTrackEntry.AnimationEnd * (rotation / 360);
	}

	public void ReverseByEntity(LevelEntity otherEntity)
	{
		// Ignored when rotation or reversal is disabled, when a reversal already happened this
		// tick, or when networking is active and this instance is not the server.
		if (!canRotate || !canReverse || _isPendingReversal || (KRNetworkManager.IsNetworkActive && !NetworkServer.active))
		{
			return;
		}

		RotationalMovementWillReverse(otherEntity);

		_isPendingReversal = true;
		_isReversed        = !_isReversed;
		_degreesPerTick    *= -1;

		ResetTicksRotatingInDirectionWithCurrentRotation();

		if (isRotating)
		{
			// A rotating component advances one tick in the new direction at once; otherwise
			// StopRotation runs, which returns early during an ease.
			UpdateRotation(1);
		}
		else
		{
			StopRotation();
		}

		RotationalMovementDidReverse(otherEntity);
	}

	public void StopRotation()
	{
		// Calls during an ease are ignored, so the target is not recomputed midway.
		if (isEasing)
		{
			return;
		}

		var endRotation = rotation;

		endRotation     = RotationalMovementWillStopRotating(endRotation);
		_isRotating     = false;
		_desiredRotation = endRotation;
		_easeStartRotation = rotation;

		// If the snapped angle equals the current one, no ease starts and the stop hook is not
		// called.
		if (_desiredRotation.IsNotEqual(_easeStartRotation))
		{
			Log("Starting ease");
			_easeTickDuration = EASE_TICK_DURATION;
			_easeTicksElapsed = 0;

			SetEaseDiffToDesired();

			_isEasing = true;
		}
	}

	private void SetEaseDiffToDesired()
	{
		// Takes the shortest signed path: desired 10 from 350 gives -340, adjusted to +20.
		_easeDiffToDesired = _desiredRotation - rotation;

		if (_easeDiffToDesired < -180)
		{
			_easeDiffToDesired += 360f;
		}
		else
		{
			if (_easeDiffToDesired > 180)
			{
				_easeDiffToDesired -= 360f;
			}
		}
	}

	public void ResetTicksRotatingInDirectionWithCurrentRotation()
	{
		_startRotation = rotation;
		ticksRotatingInDirection             = 0;
	}

	public float NormalizedRotation(float rotation)
	{
		// Values beyond ±1000 are logged and replaced by 0 instead of being wrapped.
		if (rotation > 1000 || rotation < -1000)
		{
			Log("WTF rotation!?!?: " + rotation);
			return 0;
		}

		// E.g. -30 becomes 330 and 720 becomes 0.
		while (rotation >= 360)
		{
			rotation -= 360;
		}

		while (rotation < 0)
		{
			rotation += 360;
		}

		return rotation.Round(4);
	}

	#endregion

	#region IStateHashable

	int IStateHashable.StateHash()
	{
		return rotation.GetHashCode();
	}

	string IStateHashable.StateDescription()
	{
		return rotation.ToString();
	}

	#endregion

	#region Protected methods

	// Subclass hooks

	protected virtual bool RotationalMovementShouldRotate()
	{
		return true;
	}

	protected virtual void RotationalMovementDidStartRotating()
	{
		Log("DidStartRotating");
	}

	protected virtual void RotationalMovementDidRotateTo(float rotation)
	{
		Log("DidRotate to " + rotation);
	}

	protected virtual void RotationalMovementWillReverse(LevelEntity otherEntity)
	{
		Log("WillReverse by " + otherEntity.Description + " rotation: " + rotation);
	}

	protected virtual void RotationalMovementDidReverse(LevelEntity otherEntity)
	{
		Log("DidReverse by " + otherEntity.Description + " rotation: " + rotation);
	}

	protected virtual float RotationalMovementWillStopRotating(float endRotation)
	{
		Log("WillStopRotating to " + endRotation);

		return endRotation;
	}

	protected virtual void RotationalMovementDidStopRotating()
	{
		Log("DidStopRotating");
	}

	#endregion

	#region ITileObjectOptionConfigProvider

	/// <summary>
	/// Three option configs for the tile object; the first reuses EASE_TICK_DURATION as its number.
	/// </summary>
	TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions()
	{
		return new[]
		{
			new TileObjectOptionConfig("RotateOption",           EASE_TICK_DURATION),
			new TileObjectOptionConfig("RotationDirectionOption", 30),
			new TileObjectOptionConfig("RotationSpeedOption",     40),
		};
	}

	#endregion
}
