/*
 * Moves an entity back and forth between two waypoints at a fixed distance per gameplay tick. The
 * waypoints are the centres of its start coordinate and of its positional movement's end
 * coordinate. Each synced update advances the position by one tick and reports a direction change
 * whenever the waypoint index changes. While paused or easing into a coordinate, position and
 * direction come from the easing component's positioner instead. The moving, paused, reversed,
 * pending-reversal and waypoint-index flags are SyncVars, and Reverse only acts on the server or
 * when no network is active.
 */
using System;
using System.Collections.Generic;
using KR2.Networking;
using Newtonsoft.Json;
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;
using Direction = BravoNo.Direction;

[NetworkSettingsAttribute(sendInterval = 0.1f)]
public class PositionalMovementComponent : EntityComponent, ISyncedUpdatable, IStateHashable, ITileObjectOptionConfigProvider
{
    public bool logMovement;

    /// <summary>
    /// Always two entries, index 0 for the start and index 1 for the end, filled in OnUnpooled.
    /// </summary>
    public Vector2[] waypoints { get; }

    /// <summary>
    /// Starts paused, so nothing moves until StartMovementTowardsNextWaypoint clears the pause.
    /// </summary>
    public PositionalMovementComponent() : base()
    {
        waypoints = new Vector2[2];
        _shouldMove = true;
        _isPaused = true;
    }

    private void Log(string message)
    {
        if (this.logMovement)
        {
            GameplayManager.TickLog(this, message);
        }
    }

	public override void OnUnpooled()
	{
		base.OnUnpooled();

		// Waypoints are only computed once the entity belongs to an environment, and an invalid
		// movement stops synced updates entirely.
		if (entity.environment != null)
        {
			var positionalMovement = entity.PositionalMovement();
			if (positionalMovement.IsValid())
            {
				_shouldStopUpdates = false;

				var startCoordinate = entity.tileObject.startCoordinate;

                waypoints[0] = entity.environment.CenterForCoordinate(startCoordinate);
                waypoints[1] = entity.environment.CenterForCoordinate(positionalMovement.EndCoordinate(startCoordinate));

				_totalMovementDistance = this.DistanceBetweenWaypoints(0, 1);
				// Speed depends only on TickDuration, not on waypoint distance; for example,
				// TickDuration 4 gives 0.25 units per tick.
				this.distancePerTick = (1f / positionalMovement.TickDuration).Round(2);
			}
            else
            {
				_shouldStopUpdates = true;
            }
		}
	}

	public override void OnPool()
	{
		base.OnPool();

		// Restores the constructor defaults so a reused entity starts paused, forward and at
		// waypoint 0.
		_shouldMove = true;
		_isPaused = true;
		_isReversed = false;
		_totalMovementDistance = 0;
		_currentWaypointIndex = 0;
		_isPendingReversal = false;
		_shouldStopUpdates = false;
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		// Waypoints, total distance and speed are not SyncVars, so clients rebuild them locally.
		OnUnpooled();
	}

	// ISyncedUpdatable
	[SyncVar] private bool _shouldMove;
	[SyncVar] private bool _isPaused;
	[SyncVar] private bool _isReversed;

	public bool shouldMove => _shouldMove;
	public bool isPaused => _isPaused;
	public bool isReversed => _isReversed;

	public float distancePerTick { get; private set; }
	private float _totalMovementDistance;

	[SyncVar] private int _currentWaypointIndex;

	void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
		// Cleared every tick, so Reverse can act at most once per tick.
		_isPendingReversal = false;

		if (!IsActive())
        {
            return;
        }

		var startingWaypointIndex = _currentWaypointIndex;

		// Always one tick of travel per update, whatever delta is.
		UpdateEntityPosition(1);

		var waypointDidChange = _currentWaypointIndex != startingWaypointIndex;
		if (waypointDidChange)
		{
			StartMovementTowardsNextWaypoint();

			PositionalMovementComponentDidChangeDirection(CurrentDirection());
		}
	}

	[SyncVar] private bool _isPendingReversal;

	private bool _shouldStopUpdates;

	bool ISyncedUpdatable.ShouldStopUpdates()
	{
		return _shouldStopUpdates;
	}

	// # Is Active
	public bool IsActive()
	{
		// Moving requires both the enable flag and an unpaused state.
		return _shouldMove && !isPaused;
	}

	private float DistanceBetweenWaypoints(int waypointIndexA, int waypointIndexB)
	{
		return Vector2.Distance(waypoints[waypointIndexA], waypoints[waypointIndexB]);
	}

	// //
	// Update
	// //

	// # Update Entities
	private void UpdateEntityPosition(int ticks)
	{
		// Zero ticks would still report an update through the delegate, so it returns early.
		if (ticks == 0)
        {
            return;
        }

		var currentWaypointIndex = _currentWaypointIndex;

		// Update position
		var position = this.ActivePositionInTicksFromNow(ticks, out currentWaypointIndex);

		// Keeps the entity's z so that only x and y follow the path.
		position = position.With(z: entity.transform.position.z);

		entity.positionTracker.UpdatePosition(entity.AlignedPosition(position));

		// Update waypoint if necessary
		if (_currentWaypointIndex != currentWaypointIndex)
		{
			// The index only advances after the position is written, so the out value reflects the
			// waypoint just passed.
			_currentWaypointIndex = currentWaypointIndex;
		}

        PositionalMovementComponentDidUpdate();
	}

	// //
	// Movement
	// //

	// # Start Movement

	public void StartMovementTowardsNextWaypoint()
	{
		if (_isPaused == false)
        {
            return;
        }

		_isPaused = false;

		this.PositionalMovementComponentDidBeginMoving(CurrentDirection());
	}

	// # Direction Towards Waypoints

	public Direction CurrentDirection()
	{
		if (_isPaused)
		{
			// If we're currently easing into position, use it's movement direction
			return entity.IsEasingIntoPosition() ? entity.easingComponent.positioner.Direction() : Direction.None;
		}

		return (ToWaypoint() - FromWaypoint()).ToDirection();
	}

	// # Waypoints

	public Vector2 ToWaypoint()
	{
		return this.waypoints[NextWaypointIndexFromCurrentIndex()];
	}

	public Vector2 FromWaypoint()
	{
		return this.waypoints[_currentWaypointIndex];
	}

	// # Waypoint Index

	private int NextWaypointIndexFromCurrentIndex()
	{
		return NextWaypointIndexFromIndex(_currentWaypointIndex);
	}

	private int NextWaypointIndexFromIndex(int index)
	{
		// With two waypoints, forward and backward both map 0 to 1 and 1 to 0, so the reversed
		// flag does not change the step itself.
		return _isReversed ? NextWaypointBackward(index) : NextWaypointForward(index);
	}

	// useful for generecizing this to more than 2 positions if we decide to do that
	private int NextWaypointForward(int index)
	{
		var maybeIndex = index + 1;
		return maybeIndex > waypoints.Length - 1 ? 0 : maybeIndex;
	}

	private int NextWaypointBackward(int index)
	{
		var maybeIndex = index - 1;
		return maybeIndex < 0 ? waypoints.Length - 1 : maybeIndex;
	}

	// # Position

	public Vector2 ActivePositionInTicksFromNow(float ticks, out int currentWaypointIndex)
	{
		currentWaypointIndex = _currentWaypointIndex;

        if (waypoints == null)
        {
            return entity.WorldCenter();
        }

        // While easing, the waypoint matching the ease end within tolerance becomes the index, and
        // the positioner predicts the position.
        if (entity.IsEasingIntoPosition())
		{
			var positioner = entity.easingComponent.positioner;

			for (int i = 0; i < waypoints.Length; i++)
			{
				var position = waypoints[i];

				if (position.EqualsWithTolerance(positioner.end, 4))
				{
					currentWaypointIndex = i;
				}
			}

			return positioner.FuturePosition(ticks);
		}

		// Example: waypoints 3 apart, entity 2.5 from its current waypoint, 0.25 per tick:
		// remaining 0.5, so one tick lands 2.75 along the path.
		var distanceTravelledFromCurrentWaypoint = this.DistanceTravelledFromCurrentWaypoint();
		var distanceToMoveFromToWaypoint = this._totalMovementDistance - distanceTravelledFromCurrentWaypoint;

		var distanceToMove = ticks * this.distancePerTick;

		var fromWaypoint = waypoints[_currentWaypointIndex];

		var toWaypointIndex = this.NextWaypointIndexFromIndex(_currentWaypointIndex);
		var toWaypoint = waypoints[toWaypointIndex];

		// If last movement, set position directly
		if (distanceToMove >= distanceToMoveFromToWaypoint)
		{
			currentWaypointIndex = this.NextWaypointIndexFromIndex(_currentWaypointIndex);

			// Move to next waypoint
			var ticksToReachDestination = distanceToMoveFromToWaypoint / this.distancePerTick;
			var extraTicks = ticks - ticksToReachDestination;
			var extraDistancePerTick = (fromWaypoint - toWaypoint).ToDirection().ToVector2();
			var extraDistanceToMove = extraDistancePerTick * (this.distancePerTick * extraTicks);
			var futureDestination = toWaypoint + extraDistanceToMove;

			return futureDestination;
		}

		var travelDirection = (toWaypoint - fromWaypoint).ToDirection().ToVector2();
		// The position is rebuilt from the from-waypoint plus the total distance travelled, not by
		// adding a step to the current position.
		var destination = travelDirection * (distanceToMove + distanceTravelledFromCurrentWaypoint);
		var localDestination = fromWaypoint + destination;

		return localDestination;
	}

	// Distance between waypoints shouldn't change so we just have to figure out from vs to waypoint distance

	private float DistanceTravelledFromCurrentWaypoint()
	{
		// A straight-line distance, which assumes the entity stays on the line between the
		// waypoints.
		return Vector2.Distance(entity.WorldCenter(), this.waypoints[_currentWaypointIndex]);
	}

	// //
	// Commands
	// //

	// # Reverse
	public void Reverse()
	{
		// If network is happening, we want to make sure all events are handled by the server before we anticipate locally
		if (_isPendingReversal || !_shouldMove || (KRNetworkManager.IsNetworkActive && !NetworkServer.active))
        {
			return;
        }

		// Set local vars
		_isPendingReversal = true;
		// Stepping the index makes the old target the new from-waypoint, so the entity heads back
		// to where it came from, and the remaining distance is measured from that end.
		_isReversed = !_isReversed;
		_currentWaypointIndex = _isReversed ? NextWaypointBackward(_currentWaypointIndex) : NextWaypointForward(_currentWaypointIndex);

		// We need to handle differently based on whether we're currently easing into position
		if (entity.IsEasingIntoPosition())
        {
            // extremely hacky, but important: if we're actively moving along x,y axis and got to another component's paddle push
            // we have to cancel out the easing first
            var currentCoordinate = entity.easingComponent.positioner.end.LevelEnvironmentCoordinate();
            var reversedDirection = entity.EaseDirection().Opposite();
            var destination = currentCoordinate.CoordinateInDirection(reversedDirection);
            entity.CancelEase();
            entity.EaseIntoCoordinate(destination);
        }
        else if (!_isPaused)
        {
			// Update immediately so we can start movement towards next position immediately
			UpdateEntityPosition(1);
            
			StartMovementTowardsNextWaypoint();
        }

		// Call method
		PositionalMovementComponentDidReverse();
		PositionalMovementComponentDidChangeDirection(CurrentDirection());
	}

	// # Pause
	
	public virtual void Pause()
	{
		// Pauses at whichever coordinate is nearest to the entity.
		this.Pause(entity.NearestCoordinate());
	}

	public void Pause(Coordinate endCoordinate)
	{
		// Pausing twice or pausing disabled movement does nothing, so the delegate fires once per
		// pause.
		if (_shouldMove == false || _isPaused == true)
		{
			return;
		}

		_isPaused = true;

        // Trigger a single tick of easing
        if (!entity.IsEasingIntoPosition())
        {
            entity.EaseIntoCoordinate(endCoordinate);
        }

        PositionalMovementComponentDidPause(endCoordinate);
	}

	// //
	// Tick updates
	// //

	// # State Hash

	int IStateHashable.StateHash()
	{
		// Combines the rounded position, activity, direction and waypoint index, so a change in
		// any of them alters the hash.
		return this.transform.RoundedPositionHash() ^ this.IsActive().GetHashCode() ^ _isReversed.GetHashCode() ^ _currentWaypointIndex.GetHashCode();
	}

	string IStateHashable.StateDescription()
	{
		return gameObject.RoundedPositionString() + " isActive: " + this.IsActive() + " isReversed: " + _isReversed + " currentWaypointIndex: " + _currentWaypointIndex;
	}

	// # Delegate

	protected virtual void PositionalMovementComponentDidChangeDirection(Direction direction)
	{
		this.Log("Changed direction");
	}

	protected virtual void PositionalMovementComponentDidBeginMoving(Direction direction)
	{
		this.Log("Begin moving");
	}

	protected virtual void PositionalMovementComponentDidUpdate()
	{
		this.Log("Updated position: " + entity.transform.position.x + ", " + entity.transform.position.y);
	}

	protected virtual void PositionalMovementComponentDidReverse()
	{
		this.Log("Reversed movement");
	}

	protected virtual void PositionalMovementComponentDidPause(Coordinate endCoordinate)
	{
        this.Log("Paused to " + endCoordinate.Description);
	}

	protected virtual void PositionalMovementComponentDidStop(Coordinate endCoordinate)
    {
        this.Log("Stopped to " + endCoordinate.Description);
	}

	// ITileObjectOptionConfigProvider

	public virtual TileObjectOptionConfig[] TileObjectOptions()
    {
        // The toggle option is only offered when the entity has positional movement.
        var _options = new List<TileObjectOptionConfig>() {
            new TileObjectOptionConfig("PositionalMovementOption", 10)
        };

        if (entity.HasPositionalMovement())
        {
            _options.Add(new TileObjectOptionConfig("TogglePositionalMovementOption", 50));
		}

        return _options.ToArray();
    }
}
