/*
 * Plays a two-stage vanish animation when an entity sinks, then fires a completion callback after
 * a tick countdown. SinkAndVanish runs once per sink. It eases the entity toward its nearest
 * coordinate and uses the tileset at the end coordinate to pick the sand or abyss vanish clip. It
 * then sets the countdown, which SyncedUpdate lowers by one each gameplay tick, invoking the
 * callback when it reaches zero. OnPool clears the state so a reused instance can sink again.
 */
using BravoNo;
using BravoNo.Easing;
using Spine;
using UnityEngine;
using UnityEngine.Events;

public class SinkableComponent : EntityComponent, ISyncedUpdatable
{
	#region Constants

	private const string ANIMATION_NAME_VANISH_BEGIN = "vanish_begin";
	private const string ANIMATION_NAME_VANISH       = "vanish";
	private const string ANIMATION_NAME_VANISH_ABYSS = "vanish_abyss";

	private const int EASING_TICKS = 30;

	#endregion

	#region Variables

	/// <summary>
	/// Ticks left before the completion callback fires; zero means no countdown is running.
	/// </summary>
	private int _ticksUntilVanishComplete;

	private UnityAction _OnVanishComplete;

	#endregion

	#region Properties

	public bool isSinking { get; private set; }

	#endregion

	#region EntityComponent implementation

	public override void OnPool()
	{
		base.OnPool();

		isSinking = false;

		_OnVanishComplete = null;

		_ticksUntilVanishComplete = 0;
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Calls made while already sinking are ignored, so the first Completion wins; a null
	/// Completion means SyncedUpdate never counts down.
	/// </summary>
	public void SinkAndVanish(UnityAction Completion)
	{
		if (isSinking)
		{
			return;
		}

		isSinking = true;

		_OnVanishComplete = Completion;

		// The end coordinate defaults to the current center, but when an ease is started its end
		// point is used, so the tileset check looks where the entity will settle.
		var easingComponent = entity.EaseIntoNearestCoordinate(EASING_TICKS);
		var endCoordinate = entity.WorldCenter().LevelEnvironmentCoordinate();
		if (easingComponent != null)
		{
			endCoordinate = easingComponent.positioner.end.LevelEnvironmentCoordinate();
		}

		// No sand sprite at the end coordinate selects the abyss clip.
		bool isAbyss = !entity.environment.tilesetSystem.HasSandSpriteAtCoordinate(endCoordinate);

		var vanishAnimationName = isAbyss ? ANIMATION_NAME_VANISH_ABYSS : ANIMATION_NAME_VANISH;
		var trackEntry = entity.SetAnimation(Constants.AnimationTrack.Primary, ANIMATION_NAME_VANISH_BEGIN, false);
		// Sorting changes wait until vanish_begin finishes: the entity moves to the "Depth" layer,
		// and for the abyss is ordered as if at endCoordinate + (0, 2); the order is then locked
		// so later sorter updates keep it.
		trackEntry.Complete += delegate(TrackEntry a)
		{
			entity.sorter.UpdateSortingLayer("Depth", true);

			if (isAbyss)
			{
				int newDepth = LevelEntitySorter.SortingOrderForPosition(entity.environment.CenterForCoordinate(endCoordinate + new Coordinate(0, 2)));
				entity.sorter.UpdateSortingOrder(newDepth);
			}

			entity.sorter.lockSortingOrder = true;

			entity.SetAnimation(Constants.AnimationTrack.Primary, vanishAnimationName, false);
		};

		// Entities with a RabbitComponent use a fixed 30-tick countdown instead of the clip
		// durations.
		if (entity.GetComponent<RabbitComponent>() != null)
		{
			_ticksUntilVanishComplete = 30;

			return;
		}

		// Otherwise the countdown is both clips' lengths summed, e.g. 20 + 40 = 60 ticks.
		_ticksUntilVanishComplete =
			entity.AnimationDurationInTicks(ANIMATION_NAME_VANISH_BEGIN) +
			entity.AnimationDurationInTicks(vanishAnimationName);
	}

	#endregion

	#region ISyncedUpdatable

	void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
	{
		if (!isSinking)
		{
			return;
		}

		if (_OnVanishComplete == null)
		{
			return;
		}

		if (_ticksUntilVanishComplete <= 0)
		{
			return;
		}

		// Decrementing before the zero test means a countdown of N fires on the Nth update; the
		// callback is cleared after running so it fires once, while isSinking stays true until
		// OnPool.
		_ticksUntilVanishComplete--;

		if (_ticksUntilVanishComplete == 0)
		{
			if (_OnVanishComplete == null)
			{
				return;
			}

			_OnVanishComplete();
			_OnVanishComplete = null;
		}
	}

	bool ISyncedUpdatable.ShouldStopUpdates()
	{
		return false;
	}

	#endregion
}
