/*
 * Runs a piston as a state machine (Retracted, Pushing, Extended, Retracting) that moves a
 * separate paddle entity. Push and Retract set the state, start a toggle animation and build a
 * linear VectorEaser from the paddle's current center to its target. Each synced tick the easer
 * advances and UpdatePaddlePosition moves the paddle, moving the state on when the easer
 * completes. The paddle is created when the piston joins an environment, or at once for a piston
 * with no environment, and removed when the piston leaves. Builder callbacks keep an extended
 * piston from pointing into a solid middle-layer entity.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;

public class Piston : EntityComponent, ISyncedUpdatable, IEnvironmentAddListener, IEnvironmentRemoveListener, ITileObjectOptionConfigProvider, IColorable, IRotateOption, IBuilderCallbacks
{
    private const string ANIMATION_NAME_ON = "on";
    private const string ANIMATION_NAME_OFF = "off";
    private const string ANIMATION_NAME_PUSH = "push";
    private const string ANIMATION_NAME_RETRACT = "retract";

    public bool logState;

    private enum State
    {
        Retracted,
        Pushing,
        Extended,
        Retracting
    }

    public VectorEaser paddlePositioner { get; private set; }
    /// <summary>
    /// Easer durations in ticks; SyncedUpdate passes 1 per tick, so a default push lasts 16 ticks
    /// and a retract 8.
    /// </summary>
    public int pushAnimationDurationInTicks = 16;
    public int retractAnimationDurationInTicks = 8;

    private Paddle _paddle;
    private State _state;
    /// <summary>
    /// State at the start of the current tick, copied first in SyncedUpdate.
    /// </summary>
    private State _lastFrameState;

    // Getters
    public bool IsExtended => _state == State.Extended;
    /// <summary>
    /// Stays true for the tick in which a push finishes: the state becomes Extended in
    /// UpdatePaddlePosition, but _lastFrameState is still Pushing until the next SyncedUpdate.
    /// </summary>
    public bool IsPushing => _state == State.Pushing || _lastFrameState == State.Pushing;
    public bool IsRetracted => _state == State.Retracted;
    public bool IsRetracting => _state == State.Retracting;

    #region Log
    private void LogState()
    {
        if (logState) GameplayManager.TickLog(this, "State: " + _state);
    }
    #endregion

    #region Lifecycle
    public override void OnUnpooled()
    {
        base.OnUnpooled();

        // A piston that starts on begins Extended, with no push animation state.
        _lastFrameState = _state = entity.StartsOn ? State.Extended : State.Retracted;
        LogState();

        // Paired with RemoveListener in OnPool, so a reused piston never registers the listener
        // twice.
        entity.skeletonAnimationComponent.onSpawnComplete.AddListener(OnSpawnComplete);

        // Simulated entity that was not added to the environment (will be created as an actual entity soon)
        if (entity.environment == null)
        {
            // With no environment, the paddle is parented to the piston and given its layer so the
            // two display together.
            var paddle = CreatePaddleEntity();
            paddle.transform.parent = this.transform;
            paddle.sorter.UpdateObjectLayer((Constants.Layer)this.gameObject.layer);
        }
    }

    public override void OnPool()
    {
        base.OnPool();
        entity.skeletonAnimationComponent.onSpawnComplete.RemoveListener(OnSpawnComplete);
        _paddle = null;
    }

    private void OnSpawnComplete()
    {
        PlayStartAnimationIfNeeded(true);
    }

    private void PlayStartAnimationIfNeeded(bool isSpawn = false)
    {
        // Activate based on a custom direction
        var offDirectionString = entity.StartDirection.ToStringLower();
        // Default is "off_<direction>"; a piston that starts on plays "push_<direction>" after
        // spawning, else "on_<direction>".
        var animationName = "off_" + offDirectionString;
        if (entity.StartsOn)
        {
            if (isSpawn)
            {
                animationName = ANIMATION_NAME_PUSH;
                animationName += "_" + entity.StartDirection.ToStringLower();
            }
            else
            {
                // Playing ON immediately
                animationName = "on_" + offDirectionString;
            }
        }
        entity.SetAnimation(Constants.AnimationTrack.Primary, animationName);
    }

    private LevelEntity CreatePaddleEntity()
    {
        var paddle = LevelEntityFactory.Instance.UnpoolEntity("paddle", entity.environment);
        // The paddle's id is the piston id plus "-paddle".
        paddle.tileObject.id = entity.tileObject.id + "-paddle";

        _paddle = paddle.GetComponent<Paddle>();
        _paddle.piston = this;
        // The piston entity acts as the paddle's grounded delegate.
        _paddle.entity.groundedDelegateComponent.groundedDelegate = entity;
        _paddle.entity.tileObject.startCoordinate = PaddleStartCoordinate();
        _paddle.entity.tileObject.StartRotation = entity.tileObject.StartRotation;
        // The paddle starts at the piston's transform position whatever its start coordinate;
        // UpdatePaddlePosition then moves it to the right spot.
        _paddle.entity.transform.position = entity.transform.position;

        return paddle;
    }

    /// <summary>
    /// Extended pistons place the paddle on the neighboring tile in StartDirection; others share
    /// the piston's own coordinate, as a copy.
    /// </summary>
    private Coordinate PaddleStartCoordinate()
    {
        if (entity.StartsOn)
        {
            return PaddleOnCoordinate();
        }

        return entity.tileObject.startCoordinate.Clone();
    }

    public Coordinate PaddleOnCoordinate()
    {
        var direction = entity.StartDirection;
        return entity.tileObject.startCoordinate.CoordinateInDirection(direction);
    }

    private void RemovePaddle()
    {
        if (_paddle != null)
        {
            // Clears the paddle's back-reference before it is removed from the environment.
            _paddle.GetComponent<Paddle>().piston = null;
            entity.environment.RemoveEntity(_paddle.entity);
            _paddle = null;
        }
    }

    // Returns the rounded number of ticks the vector easer has waited
    public int PaddlePostionerElapsed()
    {
        // Returns 0 with no easer; e.g. elapsed 7.4 gives 7.
        return paddlePositioner == null ? 0 : Mathf.RoundToInt(paddlePositioner.elapsed);
    }

    /// <summary>
    /// Needs a paddle, since _paddle is dereferenced to start the easer.
    /// </summary>
    public void Push()
    {
        _state = State.Pushing;
        LogState();

        var animationName = ANIMATION_NAME_PUSH;

        var direction = entity.StartDirection;
        animationName += ("_" + direction.ToStringLower());
        
        entity.toggleEngineComponent.AnimateOn(animationName);

        var paddleOnPosition = PaddleOnPosition();
        // The easer starts from where the paddle is now, so a push begun mid-retract continues
        // from that point.
        paddlePositioner = new VectorEaser(_paddle.entity.WorldCenter(), paddleOnPosition, pushAnimationDurationInTicks, EaseFunction.Linear);
    }

    public Vector2 PaddleOnPosition()
    {
        var direction = entity.StartDirection;
        // The piston center offset by the StartDirection vector.
        return entity.WorldCenter() + direction.ToVector2();
    }

    public void Retract()
    {
        _state = State.Retracting;
        LogState();

        // Finish the paddle push if needed
        _paddle.entity.pushComponent.CompletePush();

        var direction = entity.StartDirection;
        var animationName = "retract_" + direction.ToStringLower();

        entity.toggleEngineComponent.AnimateOff(animationName);

        var paddleOffPosition = PaddleOffPosition();
        // Retract eases back to the piston center over retractAnimationDurationInTicks.
        paddlePositioner = new VectorEaser(_paddle.entity.WorldCenter(), paddleOffPosition, retractAnimationDurationInTicks, EaseFunction.Linear);
    }

    public Vector2 PaddleOffPosition() => entity.WorldCenter();

    public void UpdatePaddlePosition()
    {
        Vector2 paddlePosition = entity.transform.position;
        if (paddlePositioner != null)
        {
            // The target is refreshed every call, so the end point follows the piston if it moves.
            paddlePositioner.end = (_state == State.Pushing) ? PaddleOnPosition() : PaddleOffPosition();

            // Called here with 0, while SyncedUpdate calls Update with 1 once per tick.
            paddlePosition = paddlePositioner.Update(0);
            if (paddlePositioner.IsComplete())
            {
                paddlePositioner = null;
                // Pushing ends in Extended, and any other state ends in Retracted.
                _state = (_state == State.Pushing) ? State.Extended : State.Retracted;
                LogState();

                // Complete the paddle push (snaps to center coordinate)
                _paddle.entity.pushComponent.CompletePush();
            }
        }

        // At rest the paddle snaps to its fixed target and ignores any easer value.
        if (_state == State.Retracted)
        {
            paddlePosition = PaddleOffPosition();
        }
        else if (_state == State.Extended)
        {
            paddlePosition = PaddleOnPosition();
        }

        // Moves the paddle only when it is farther than the tolerance argument 4 from the target.
        if (!((Vector2)_paddle.entity.transform.position).EqualsWithTolerance(paddlePosition, 4))
        {
            _paddle.entity.positionTracker.UpdatePosition(paddlePosition);
        }
    }
    #endregion

    #region ISyncedUpdatable
    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        // Snapshot taken before anything changes state this tick.
        _lastFrameState = _state;

        if (paddlePositioner != null)
        {
            // Advances the easer one tick; UpdatePaddlePosition below may overwrite the position
            // again.
            _paddle.entity.positionTracker.UpdatePosition(paddlePositioner.Update(1));
        }

        UpdatePaddlePosition();
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        return false;
    }
    #endregion

    #region IEnvironmentAddListener
    void IEnvironmentAddListener.OnEnvironmentDidAdd()
    {
        // The paddle is created when the piston joins an environment and added to that
        // environment.
        var paddleEntity = CreatePaddleEntity();
        entity.environment.AddLevelEntity(paddleEntity);

        // Don't collide with the piston
        entity.environment.collisionSystem.IgnoreCollision(entity.collider2D, paddleEntity.collider2D);
    }
    #endregion

    #region IEnvironmentRemoveListener
    void IEnvironmentRemoveListener.OnEnvironmentWillRemove()
    {
        RemovePaddle();
    }
    #endregion

    #region ITileObjectOptionConfigProvider
    /// <summary>
    /// Offers one option, RotateOption, on the object layer.
    /// </summary>
    TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions() => new TileObjectOptionConfig[]
    {
        new TileObjectOptionConfig("RotateOption", (int)Constants.Layer.Object)
    };
    #endregion

    #region IColorable
    void IColorable.UpdateColor(Color color)
    {
        // Color changes are passed on to the paddle, while the current color is read from the
        // piston's own entity.
        if (_paddle != null)
        {
            ((IColorable)_paddle.entity).UpdateColor(color);
        }
    }

    Color IColorable.CurrentColor()
    {
        return ((IColorable)entity).CurrentColor();
    }
    #endregion

    #region IRotateOption
    void IRotateOption.OnStartRotationUpdated(float rotation)
    {
        // The paddle's rotation and coordinate are updated before the start animation is replayed.
        UpdatePaddleTileObject();
        PlayStartAnimationIfNeeded(false);
    }

    public void UpdatePaddleTileObject()
    {
        _paddle.entity.tileObject.StartRotation = entity.tileObject.StartRotation;
        var paddleStartCoordinate = PaddleStartCoordinate();
        entity.environment.UpdateStartCoordinate(_paddle.entity, paddleStartCoordinate);
    }

    // Prep the rotated pixels
    BravoNo.Direction? IRotateOption.NextPossibleRotationDirection(BuilderManager builderManager)
    {
        // An extended piston searches clockwise, beginning past its current direction, for a
        // neighbor with no blocking entity; reaching the current direction again, or running out
        // of candidates, gives null. E.g. if the first candidate is blocked and the second is
        // free, the second is returned.
        if (entity.StartsOn)
        {
            var coordinate = entity.tileObject.startCoordinate;
            var direction = entity.StartDirection.Rotate(clockwise: true);    // Skip the current direction
            foreach (var directionCandidate in BravoNo.DirectionHelper.Enumerator(direction, clockwise: true))
            {
                if (directionCandidate == entity.StartDirection) return null;

                var neighborCoordinate = coordinate.CoordinateInDirection(directionCandidate);
                if (!CoordinateContainsPaddleLayerEntity(builderManager, neighborCoordinate))
                {
                    return directionCandidate;
                }
            }
            return null;
        }

        // A piston that is off always rotates one step clockwise.
        return entity.StartDirection.Rotate(clockwise: true);
    }

    void IBuilderCallbacks.ApplyTileObjectDefaults()
    {
        // Newly placed pistons default to the off state.
        entity.tileObject.StartFeatureMask |= TileObject.StartFeatureAttributes.OffState;
    }

    void IBuilderCallbacks.EntityMoverUpdate(BuilderManager builderManager, Coordinate coordinate)
    {
        // Rotate to point away from another entity
        if (entity.StartsOn && coordinate != entity.tileObject.startCoordinate)
        {
            foreach (var direction in BravoNo.DirectionHelper.Enumerator(entity.StartDirection, clockwise: true))
            {
                var neighborCoordinate = coordinate.CoordinateInDirection(direction);
                if (!CoordinateContainsPaddleLayerEntity(builderManager, neighborCoordinate))
                {
                    var previousDirection = entity.tileObject.StartDirection;
                    entity.tileObject.StartDirection = direction;
                    if (direction != previousDirection)
                    {
                        // The animation is replayed only when the direction actually changed.
                        PlayStartAnimationIfNeeded(false);
                    }
                    break;
                }
            }
        }
    }

    public bool CoordinateContainsPaddleLayerEntity(BuilderManager builderManager, Coordinate coordinate)
    {
        var containingEntity = builderManager.environment.SolidEntityWithStartCoordinate(coordinate, Tile.Layer.Middle);
        // Only solid middle-layer entities block, and the piston's own paddle never counts; this
        // needs _paddle to be set.
        return containingEntity != null && containingEntity != _paddle.entity;
    }

    bool IBuilderCallbacks.IsValidPlacement(BuilderManager builderManager, Coordinate coordinate)
    {
        // A piston that is off may go anywhere; an extended one needs the neighbor in its
        // direction free.
        if (entity.StartsOn)
        {
            var neighborCoordinate = coordinate.CoordinateInDirection(entity.StartDirection);
            return !CoordinateContainsPaddleLayerEntity(builderManager, neighborCoordinate);
        }

        return true;
    }
    #endregion

    // NETWORKING

    private void UNetVersion() { }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;
        bool wroteBaseClass = base.OnSerialize(writer, forceAll);
        // wroteSyncVar is always false, so this returns the base class result.
        return wroteSyncVar || wroteBaseClass;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
