/*
 * Drives an entity's tile-to-tile movement as a short queue of move operations that advances once
 * per gameplay tick, and mirrors the active operation and landing to other clients through UNet
 * commands and SyncVars. QueueOperation decides whether a new operation is dropped, replaces the
 * last queued one, rushes or cancels the running one, or is appended; index 0 of operationsQueue
 * is always the running operation. RunCurrentOperation builds position, display-offset and scale
 * easers for that head and begins it. SyncedUpdate steps those easers one tick at a time until
 * CompleteOperation sets the new landing, shifts the coordinates and starts the next head. Each
 * stage reports to the environment's movementSystem through virtual hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BravoNo;

using UnityEngine.Networking;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using Random = UnityEngine.Random;

[NetworkSettings(sendInterval = 0.04f)]
public partial class MovementComponent : EntityComponent, ISyncedUpdatable, IStateHashable
{
    /// <summary>
    /// Default length of a move or recoil in gameplay ticks, used as the starting value of both
    /// serialized durations.
    /// </summary>
    public const int DEFAULT_TICK_DURATION = 6;
    /// <summary>
    /// The running operation can be rushed only once its position easer has elapsed at least this
    /// many ticks; see ShouldRushMoveOperation.
    /// </summary>
    public const int MIN_TICKS_BEFORE_OPERATION_RUSHABLE = 3;
    public const EaseFunction DEFAULT_EASE_FUNCTION = EaseFunction.Linear;

    /// <summary>
    /// Cap on operationsQueue length, counting the running operation at index 0, so QueueOperation
    /// lets at most one operation wait behind it.
    /// </summary>
    private const int MAX_OPERATIONS_COUNT = 2;

    public bool logMoves = false;

    [Tooltip("Defaults to MoveOperationFactory.Instance")]
    public MoveOperationFactory moveOperationFactory = MoveOperationFactory.Instance;
    public EaseFunction moveEaseFunction = EaseFunction.Linear;
    public EaseFunction recoilEaseFunction = EaseFunction.Linear;
    /// <summary>
    /// Read by DurationInTicksForMoveOperation for every type other than Recoil, Rotate and Attack.
    /// </summary>
    public int moveDurationInTicks = DEFAULT_TICK_DURATION;
    public int recoilDurationInTicks = DEFAULT_TICK_DURATION;

    /// <summary>
    /// Only Move-type operations draw from this array; see PlayMoveSound.
    /// </summary>
    public AudioClip[] moveSounds; // Potential sounds for an entity played each movement to another tile. DO NOT include startup and ending sounds, they can be handled by character controller

    [ReadOnly]
    public MoveOperation lastMoveOperation;
    /// <summary>
    /// Waiting entries are started by CompleteOperation, or by QueueOperation when the new entry is
    /// the only one in the list.
    /// </summary>
    public List<MoveOperation> operationsQueue = new List<MoveOperation>();
    [ReadOnly]
    public Coordinate currentCoordinate;
    [ReadOnly]
    public Coordinate lastCoordinate;
    /// <summary>
    /// Fired by the direction setter, only when the value actually changes.
    /// </summary>
    public DirectionEvent onDirectionChanged = new DirectionEvent();
    [ReadOnly]
    public MoveOperation pendingOperationForQueue;
    [ReadOnly, SerializeField, Tooltip("The last ran operation's direction")] private Direction _direction;

    /// <summary>
    /// Backing field; assign through currentLanding so the networked struct and the grounding stay
    /// in step.
    /// </summary>
    private MoveLanding _currentLanding;

    [SyncVar(hook = "OnCurrentLandingStructChanged")]
    private MoveLandingStruct _currentLandingStruct;
    [SyncVar(hook = "OnCurrentOperationStructChanged")]
    private MoveOperationStruct _currentOperationStruct;

    /// <summary>
    /// Always use this to access/modify direction, which invokes onDirectionChanged with every change
    /// </summary>
    public Direction direction
    {
        get
        {
            return _direction;
        }
        set
        {
            Direction oldDirection = _direction;
            _direction = value;

            // Skipping unchanged values matters because BeginMoveOperation reassigns the same
            // direction whenever an operation has no tile direction.
            if (_direction != oldDirection)
            {
                onDirectionChanged.Invoke(_direction);
            }
        }
    }

    /// <summary>
    /// Use this accessor when accessing currentLanding of movementComponent
    /// </summary>
    public MoveLanding currentLanding
    {
        get
        {
            return _currentLanding;
        }
        // Order matters: the old landing entity is read first, the field and networked struct are
        // updated, and then grounding moves from the old entity to the new one.
        set
        {
            Log("Setting current landing: " + (value == null ? "null" : value.Description));

            LevelEntity previousLandingEntity = (_currentLanding == null ? null : _currentLanding.entity);

            _currentLanding = value;
            SetCurrentLandingStruct(_currentLanding);

            // Grounding is only touched when the entity has a groundedComponent, and it is
            // regrounded only when the new landing has an entity.
            if (entity.groundedComponent != null)
            {
                entity.groundedComponent.UngroundFrom(previousLandingEntity);
                if ((_currentLanding == null ? null : _currentLanding.entity) != null)
                    entity.groundedComponent.GroundTo(_currentLanding.entity);
            }
        }
    }

    public MoveLandingStruct currentLandingStruct
    {
        get
        {
            return _currentLandingStruct;
        }
    }

    void Log(string message)
    {
        if (logMoves)
        {
            GameplayManager.TickLog(this, message);
        }
    }

    /// <summary>
    /// Virtual, so subclasses that override it need to call it to keep the factory fallback.
    /// </summary>
    virtual protected void Awake()
    {
        if (moveOperationFactory == null)
        {
            moveOperationFactory = MoveOperationFactory.Instance;
        }
    }

    override public void OnUnpooled()
    {
        base.OnUnpooled();

        // Both coordinates are set to the spawn tile so that no value carries over from the
        // previous pooled use.
        currentCoordinate = entity.NearestCoordinate();
        lastCoordinate = currentCoordinate;

        if (entity.tileObject != null)
        {
            // Goes through the property, so onDirectionChanged listeners see the start direction.
            direction = entity.StartDirection;
        }
    }

    override public void OnPool()
    {
        base.OnPool();

        // Resets every piece of movement state; _direction and _currentLanding are written
        // directly, so pooling fires no direction event and makes no grounding calls.
        lastMoveOperation = null;
        currentCoordinate = null;
        lastCoordinate = null;
        operationsQueue.Clear();
        pendingOperationForQueue = null;
        _direction = Direction.None;
        _currentLanding = null;
        _currentLandingStruct = new MoveLandingStruct();
        _currentOperationStruct = new MoveOperationStruct();
    }

    #region Networking

    [Command]
    public void CmdSetCurrentLandingStruct(MoveLandingStruct moveLandingStruct)
    {
        // Runs on the server and stores the struct in the synced field, which pushes it to
        // clients.
        Network_currentLandingStruct = moveLandingStruct;
    }

    [Client]
    void OnCurrentLandingStructChanged(MoveLandingStruct moveLandingStruct)
    {
        // Stores the received value first, then, for entities that are not the local player,
        // rebuilds currentLanding from it: an empty tile object id gives a null landing, otherwise
        // the entity is looked up by id and paired with the struct's position.
        Network_currentLandingStruct = moveLandingStruct;
        // The local player already holds its own landing, so the rebuild would only overwrite it.
        if (!isLocalPlayer)
        {
            if (currentLandingStruct.tileObjectId.IsEmpty())
            {
                currentLanding = null;
            }
            else
            {
                LevelEntity landingEntity = entity.environment.EntityWithObjectId(currentLandingStruct.tileObjectId);
                currentLanding = new MoveLanding(currentLandingStruct.position, landingEntity);
            }
        }
    }

    /// <summary>
    /// Converts a landing to its network form, with null mapped to a default-constructed struct.
    /// </summary>
    void SetCurrentLandingStruct(MoveLanding moveLanding)
    {
        if (moveLanding == null)
        {
            _currentLandingStruct = new MoveLandingStruct();
        }
        else
        {
            _currentLandingStruct = moveLanding.ToStruct();
        }
    }
    [Command]
    void CmdSetCurrentOperationStruct(MoveOperationStruct moveOperationStruct)
    {
        // Runs on the server; the synced field then carries the operation to every client.
        Network_currentOperationStruct = moveOperationStruct;
    }

    [Client]
    void OnCurrentOperationStructChanged(MoveOperationStruct moveOperationStruct)
    {
        // On other clients a received recoil cancels the running operation and any other type
        // rushes it to its end; the queue is then reduced to the received operation, which starts
        // straight away without going through RunCurrentOperation.
        if (!isLocalPlayer)
        {
            Network_currentOperationStruct = moveOperationStruct;
            MoveOperation networkedMoveOperation = new MoveOperation(entity, _currentOperationStruct);

            if (networkedMoveOperation.type == MoveOperation.Type.Recoil)
            {
                CancelCurrentOperation();
            }
            else
            {
                RushCurrentOperation();
            }

            operationsQueue.Clear();
            operationsQueue.Add(networkedMoveOperation);

            // The sender's landing is applied before beginning, so fromLanding and the start
            // position use it.
            OnCurrentLandingStructChanged(moveOperationStruct.currentLanding);
            BeginMoveOperation(networkedMoveOperation);
        }
    }
    #endregion

    /// <summary>
    /// Worked cases with a queue of [A, B], which is full: a new C that replaces the next operation
    /// turns it into [A, C]; a plain C is dropped. With [A], a plain C is appended as [A, C] and
    /// waits for A to finish.
    /// </summary>
    public void QueueOperation(MoveOperation moveOperation)
    {
        Log("Attempting to queue move operation: " + moveOperation.Description);
        bool qOpResult = ShouldQueueMoveOperation(moveOperation);
        if (!qOpResult)
        {
            Log("Cannot queue move operation.");
            return;
        }

        MoveOperation curOperation = CurrentOperation();

        if (moveOperation.ShouldRushCurrentMove())
        {
            // Rushing drives A to the end of its easer, which completes it and starts B, before C
            // is considered for appending.
            if (curOperation != null && curOperation.IsRushable() && ShouldRushMoveOperation(curOperation))
            {
                RushCurrentOperation();
            }
            else if (ReachedMaxOperations())
            {
                return;
            }
        }
        else if (moveOperation.ShouldCancelAllMoves())
        {
            // Cancel-all case: with [A, B] both cancelable, A and then B are cancelled with a
            // notification for each, leaving an empty queue, so C is appended and starts
            // immediately.
            if (AreAllOperationsCancelable())
            {
                CancelCurrentOperation();
                ClearOperations();
            }
            else if (ReachedMaxOperations())
            {
                // Have to replace next move instead of cancel, since we cannot cancel current
                Log("Replacing operation: " + operationsQueue[operationsQueue.Count - 1].Description);
                operationsQueue[operationsQueue.Count - 1] = moveOperation;
                return;
            }
        }
        else if (ReachedMaxOperations() && moveOperation.ShouldReplaceNextOperation())
        {
            // Have to replace next move instead of adding to queue since we're at max queue
            Log("Replacing operation: " + operationsQueue[operationsQueue.Count - 1].Description);
            operationsQueue[operationsQueue.Count - 1] = moveOperation;
            return;
        }

        // Max amount of operations have been added. Don't bother adding any more.
        if (ReachedMaxOperations())
        {
            Log("Too many queued operations, not queueing.");
            return;
        }

        // If operationsQueue is at/over max operations, would have returned already from our catches above, so only decides if it should replace or queue otherwise
        // NOTE: Rushing will add the "current move" (being rushed) again to the MovementQueue, allowing the current movement to have the action of rushing previewed. It will be cleared when the next move is queued.
        Log("Queued operation.");
        operationsQueue.Add(moveOperation);

        // If needed, Begin the queued move operation right away
        if (operationsQueue.Count == 1)
        {
            RunCurrentOperation();
        }
    }

    private bool ReachedMaxOperations()
    {
        return (operationsQueue.Count >= MAX_OPERATIONS_COUNT);
    }

    /// <summary>
    /// Feeds the easer's whole tick duration into a single update, which moves the entity to the
    /// end position; UpdatePosition then completes the operation if its easer reports completion,
    /// and that also starts the next one.
    /// </summary>
    private void RushCurrentOperation()
    {
        MoveOperation operation = CurrentOperation();
        if (operation == null)
        {
            return;
        }
        Log("Rushing current operation: " + operation.Description);
        
        // Operations without easers are left alone.
        if (operation.positionEaser != null)
        {
            UpdatePosition(operation, operation.positionEaser.tickDuration);
        }
    }

    /// <summary>
    /// Returns true for an empty queue.
    /// </summary>
    private bool AreAllOperationsCancelable()
    {
        foreach (MoveOperation op in operationsQueue)
        {
            if (!op.IsCancelable())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Dropping the easers stops SyncedUpdate from stepping the operation. The next queued
    /// operation is not started here.
    /// </summary>
    private void CancelCurrentOperation()
    {
        MoveOperation curOperation = CurrentOperation();
        if (curOperation == null)
        {
            return;
        }

        curOperation.positionEaser = curOperation.displayEaser = null;
        curOperation.scaleEaser = null;
        lastMoveOperation = curOperation;
        operationsQueue.Remove(curOperation);
        MoveOperationDidCancel(curOperation);
    }

    /// <summary>
    /// Picks a duration and a projected landing for the head, then, if it has not begun yet, builds
    /// its three easers and begins it.
    /// </summary>
    private void RunCurrentOperation()
    {
        MoveOperation operation = CurrentOperation();

        if (operation == null)
        {
            return;
        }
        Log("Attempting to run: " + operation.Description);

        operation.tickDuration = DurationInTicksForMoveOperation(operation);

        // The projection is computed only once: Rotate and Attack stay on the current landing, and
        // other types ask the environment's projector.
        if (operation.projectedLanding == null)
        {
            if (operation.type == MoveOperation.Type.Rotate || operation.type == MoveOperation.Type.Attack)
            {
                operation.projectedLanding = currentLanding;
            }
            else
            {
                operation.projectedLanding = entity.environment.moveLandingProjector.ProjectedLandingForMoveOperation(operation);
            }
        }

        // A head that has already begun is left as it is, so its easers are not rebuilt.
        if (!operation.hasBegun)
        {
            if (ShouldRunMoveOperation(operation))
            {
                EaseFunction ease = EaseFunctionForMoveOperation(operation);
                // Position eases from the current world center and display offset eases from the
                // current landing offset, both over the same ticks and curve.
                operation.positionEaser = new VectorEaser(entity.WorldCenter(), operation.ExpectedEndPosition(), operation.tickDuration, ease);
                operation.displayEaser = new VectorEaser(entity.CurrentLandingDisplayOffset(), operation.ExpectedDisplayEndPosition(), operation.tickDuration, ease);

                // Scale curve follows direction: shrinking, for example 1.0 to 0.5, uses
                // QuadraticIn, growing uses QuadraticOut, and equal scales stay Linear.
                float curDisplayScale = entity.CurrentLandingDisplayScale();
                float endDisplayScale = operation.ExpectedDisplayEndScale();
                EaseFunction scaleEase = EaseFunction.Linear;
                if (endDisplayScale < curDisplayScale)
                {
                    scaleEase = EaseFunction.QuadraticIn;
                }
                else if (curDisplayScale < endDisplayScale)
                {
                    scaleEase = EaseFunction.QuadraticOut;
                }
                operation.scaleEaser = new FloatEaser(curDisplayScale, endDisplayScale, operation.tickDuration, scaleEase);

                BeginMoveOperation(operation);
            }
            else
            {
                Log("Entity does not want to run operation, cancelling.");
                // If a subclass declines the operation, it is cancelled, and the operation behind
                // it is not started by this call.
                CancelCurrentOperation();
            }
        }
    }

    private void BeginMoveOperation(MoveOperation operation)
    {
        // Message client that they should run this operation
        if (isLocalPlayer)
        {
            MoveOperationStruct moveOperationStruct = operation.ToStruct();
            moveOperationStruct.currentLanding = currentLanding.ToStruct();

            CallCmdSetCurrentOperationStruct(moveOperationStruct); // Server has my move!
        }

        // Proceed with beginning the operation
        MoveOperationWillStart(operation);

        // fromLanding is captured at begin time; ShouldRushMoveOperation later reads its entity.
        operation.Begin();
        operation.fromLanding = currentLanding;

        // Re-anchors the easer starts to the landing as it is now.
        UpdateOperationStartPosition(operation);

        // A tile direction of None keeps the current facing.
        direction = (operation.tileDirection != Direction.None) ? operation.tileDirection : direction;

        PlayMoveSound(operation);

        MoveOperationDidStart(operation);
    }

    private void UpdateOperationStartPosition(MoveOperation moveOperation)
    {
        // Recoil position updated differently, relative to a this entities groundedHost
        if (moveOperation.type == MoveOperation.Type.Recoil)
        {
            return;
        }

        // For other types the start snaps to the landing entity's center when there is one,
        // otherwise to the landing position.
        LevelEntity curLandingEntity = entity.CurrentLandingEntity();
        moveOperation.positionEaser.start = (curLandingEntity != null ? curLandingEntity.WorldCenter() : entity.CurrentLandingPosition());
        moveOperation.displayEaser.start = entity.CurrentLandingDisplayOffset();
        moveOperation.scaleEaser.start = entity.CurrentLandingDisplayScale();
    }

    private void PlayMoveSound(MoveOperation operation)
    {
        switch (operation.type)
        {
            case MoveOperation.Type.Move:
                // Play a random movement sound as an audio oneoff
                entity.PlayRandomOneOffSoundEffect(moveSounds);
                break;
            default:
                break;
        }
    }

    /// <summary>Searches operationsQueue for an operation whose type value equals the type param. Returns true if a match is found.</summary>
    /// <param name="type">The type to search for in operationsQueue items.</param>
    /// <returns>Boolean indicating operationsQueue contains at least 1 operation with match type</returns>
    public bool HasQueuedOperationOfType(MoveOperation.Type type)
    {
        foreach (MoveOperation op in operationsQueue)
        {
            if (op.type == type)
            {
                return true;
            }
        }

        return false;
    }

    public MoveOperation CurrentOperation()
    {
        // Returns null when the queue is empty.
        return (operationsQueue.Count == 0 ? null : operationsQueue[0]);
    }

    public void ClearOperations()
    {
        // Order gives [A, B] to [A] to [], with a cancel notification only for A, because waiting
        // operations are discarded silently.
        ClearAllButCurrentOperation();
        CancelCurrentOperation();
    }

    /// <summary>
    /// Clears all operations in operation queue. First move in queue is not cleared.
    /// </summary>
    public void ClearAllButCurrentOperation()
    {
        MoveOperation curOperation = CurrentOperation();
        if (curOperation == null)
        {
            return;
        }

        // A new list holding only the head replaces the old one; waiting operations are dropped
        // without cancel notifications.
        operationsQueue = new List<MoveOperation> { curOperation };
    }

    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        if (entity == null)
        {
            // The entity has potentially been destroyed and pooled...
            // We should never have an instance Movement Component with a null entity inside of the Synced Update Queue
            // Adding this null check to try to fix our exceptions
            return;
        }

        // Deferred operations are queued before stepping, so one that starts now is not stepped
        // until the following tick.
        if (pendingOperationForQueue != null)
        {
            MoveOperation pendingOp = pendingOperationForQueue;
            pendingOperationForQueue = null;
            QueueOperation(pendingOp);
        }

        LevelEntity grndEntity = entity.GroundEntityToCenterTo(false);

        if (grndEntity != null && currentLanding != null) // Ground needs to track with this entity's ground entity's position
        {
            // Keeps the landing position on a moving ground entity every tick.
            currentLanding.position = grndEntity.WorldCenter();
        }

        MoveOperation operation = CurrentOperation();

        if (operation != null && operation.positionEaser != null)
        {
            if (operation.positionEaser.IsComplete())
            {
                CompleteOperation(operation);
            }
            else
            {
                // One tick per update, so a six-tick move needs about six updates.
                UpdatePosition(operation, 1.0f);
            }
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        // The component stays in the synced update loop for as long as it is registered.
        return false;
    }

    /// <summary>
    /// Advances all three easers by the given number of ticks and applies them to the entity; with
    /// the full duration this finishes the operation at once.
    /// </summary>
    private void UpdatePosition(MoveOperation operation, float ticks)
    {
        if (operation.positionEaser == null)
        {
            return;
        }

        // If the projected landing changed (this happens if a slip operation queued a move during its movement)
        // the easers for that slip operation have to be updated
        LevelEntity curLandingEntity = entity.CurrentLandingEntity();
        LevelEntity projectedLandingEntity = entity.ProjectedLandingEntity();
        if (curLandingEntity != projectedLandingEntity)
        {
            // Ungrounding from current landing entity. It will be regrounded to upon operation completion
            if (curLandingEntity != null && entity.GroundEntityToCenterTo(false) == curLandingEntity)
            {
                entity.groundedComponent.UngroundFrom(entity.GroundEntityToCenterTo(false));
            }

            // The starts are re-anchored to the landing as it is now.
            UpdateOperationStartPosition(operation);
        }

        // Ends are re-evaluated every step so that they follow a projected landing that has
        // changed.
        operation.positionEaser.end = operation.ExpectedEndPosition();
        operation.displayEaser.end = operation.ExpectedDisplayEndPosition();
        operation.scaleEaser.end = operation.ExpectedDisplayEndScale();

        // The position tracker gets the world position, the display sits at the transform plus the
        // eased offset, and the scale is applied uniformly to all three axes.
        entity.positionTracker.UpdatePosition(operation.positionEaser.Update(ticks));
        entity.display.transform.position = transform.position + operation.displayEaser.Update(ticks);
        float nextScale = operation.scaleEaser.Update(ticks);
        entity.display.transform.localScale = new Vector3(nextScale, nextScale, nextScale);

        MoveOperationDidUpdate(operation);

        // Completing here lets a rush finish within the same call.
        if (operation.positionEaser.IsComplete())
        {
            CompleteOperation(operation);
        }
    }

    private void CompleteOperation(MoveOperation operation)
    {
        // The hook runs before the landing changes, so listeners still see the old landing.
        MoveOperationWillComplete(operation);

        // Assigning through the property regrounds the entity onto the new landing's entity.
        currentLanding = operation.projectedLanding;
        operation.positionEaser = operation.displayEaser = null;
        operation.scaleEaser = null;
        lastMoveOperation = operation;
        operationsQueue.Remove(operation);

        Coordinate curNearestCoordinate = entity.NearestCoordinate();
        if (curNearestCoordinate != currentCoordinate)
        {
            lastCoordinate = currentCoordinate;
            currentCoordinate = curNearestCoordinate;
        }

        MoveOperationDidComplete(operation);

        // Run consequtive operation if any
        RunCurrentOperation();
    }

    int IStateHashable.StateHash()
    {
        // XORs the rounded position hash with the running operation's hash; with no operation only
        // the position counts.
        int hash = entity.RoundedPositionHash();

        MoveOperation operation = CurrentOperation();
        if (operation != null)
        {
            hash ^= operation.StateHash();
        }

        return hash;
    }

    string IStateHashable.StateDescription()
    {
        // Rounded position, followed by the running operation's description when there is one.
        string description = gameObject.RoundedPositionString();

        MoveOperation operation = CurrentOperation();
        if (operation != null)
        {
            description += " " + operation.StateDescription();
        }

        return description;
    }

    /// <summary>
    /// Each hook below forwards to the environment's movementSystem; an override that does not call
    /// base stops that notification.
    /// </summary>
    virtual public void MoveOperationWillStart(MoveOperation moveOperation)
    {
        Log("Move operation will start");
        entity.environment.movementSystem.MoveOperationWillStart(entity, moveOperation);
    }

    virtual public void MoveOperationDidStart(MoveOperation moveOperation)
    {
        Log("Move operation started");
        entity.environment.movementSystem.MoveOperationDidStart(entity, moveOperation);
    }

    virtual public void MoveOperationDidCancel(MoveOperation moveOperation)
    {
        Log("Move operation canceled: " + moveOperation.Description);
        entity.environment.movementSystem.MoveOperationDidCancel(entity, moveOperation);
    }

    virtual public void MoveOperationDidUpdate(MoveOperation moveOperation)
    {
        Log("Move operation updated");
        entity.environment.movementSystem.MoveOperationDidUpdate(entity, moveOperation);
    }

    virtual public void MoveOperationWillComplete(MoveOperation moveOperation)
    {
        Log("Move operation will complete");
        entity.environment.movementSystem.MoveOperationWillComplete(entity, moveOperation);
    }

    virtual public void MoveOperationDidComplete(MoveOperation moveOperation)
    {
        Log("Move operation completed: " + moveOperation.Description);
        entity.environment.movementSystem.MoveOperationDidComplete(entity, moveOperation);
    }

    virtual public EaseFunction EaseFunctionForMoveOperation(MoveOperation moveOperation)
    {
        // Recoil uses its own curve; every other type uses the move curve.
        return (moveOperation.type == MoveOperation.Type.Recoil) ? (recoilEaseFunction) : (moveEaseFunction);
    }

    virtual public int DurationInTicksForMoveOperation(MoveOperation moveOperation)
    {
        switch (moveOperation.type)
        {
            case MoveOperation.Type.Recoil:
                return recoilDurationInTicks;
            case MoveOperation.Type.Rotate:
                // Rotate takes zero ticks.
                return 0;
            case MoveOperation.Type.Attack:
                // Attack needs the entity to have an attackComponent.
                return entity.attackComponent.attackDurationInTicks;
            default:
                return moveDurationInTicks;
        }
    }

    virtual public bool IsMoving()
    {
        MoveOperation curOp = CurrentOperation();
        // Only Move, Recoil and Slip count as moving; Rotate and Attack do not.
        return (curOp != null && (curOp.type == MoveOperation.Type.Move || curOp.type == MoveOperation.Type.Recoil || curOp.type == MoveOperation.Type.Slip));
    }

    virtual public bool ShouldQueueMoveOperation(MoveOperation moveOperation)
    {
        // Rejects null operations and destroyed entities.
        if(moveOperation == null || entity.IsDestroyed())
        {
            return false;
        }

        LevelEntity projectedEntity = entity.ProjectedLandingEntity();
        if (CurrentOperation() != null && projectedEntity != null && projectedEntity.ContainsHole()) // Can queue anything (incl. undo) while on hole, but not move onto a hole
        {
            return false;
        }

        // Cancel-all and replace operations pass regardless of size; other operations pass while
        // the count is at most the cap, and QueueOperation applies its own cap after that.
        return (moveOperation.ShouldCancelAllMoves() ||
                moveOperation.ShouldReplaceNextOperation() ||
                operationsQueue.Count <= MAX_OPERATIONS_COUNT);
    }

    virtual public bool ShouldRunMoveOperation(MoveOperation moveOperation)
    {
        return true;
    }

    virtual public bool ShouldRushMoveOperation(MoveOperation moveOperation)
    {
        LevelEntity projectedEntity = entity.ProjectedLandingEntity();
        // Without a projected landing entity, rushing is allowed only if the character can use a
        // land potion.
        if (projectedEntity == null && (entity.characterComponent == null || entity.characterComponent.CanUseLandPotion() == false))
        {
            return false;
        }

        // Rushes toward a hole, or away from a landing that is ground for a hole, are refused.
        if (projectedEntity != null && projectedEntity.groundComponent.IsGroundForObstacle(ObstacleComponent.Type.Hole))
        {
            return false;
        }

        LevelEntity curLandingEntity = CurrentOperation()?.fromLanding?.entity;
        if (curLandingEntity != null && curLandingEntity.groundComponent.IsGroundForObstacle(ObstacleComponent.Type.Hole))
        {
            return false;
        }

        // Prevent rushing we would crash into another entity with a recoil component
        Vector2 projectedPosition = entity.ProjectedLandingPosition();
        // Looks at entities with a CollisionComponent along the segment from the current center to
        // the projected landing.
        List<LevelEntity> entitiesInSegment = entity.environment.EntitiesWithinSegment<CollisionComponent>(entity.WorldCenter(), projectedPosition);

        foreach(LevelEntity entityInSegment in entitiesInSegment)
        {
            if(entity != entityInSegment && entity.collisionComponent.IsCompatibleForRecoil(entityInSegment))
            {
                return false;
            }
        }

        // With a six-tick move, rushing becomes possible from the third elapsed tick, and only
        // when no push is in progress.
        return (moveOperation.positionEaser != null && moveOperation.positionEaser.elapsed >= MIN_TICKS_BEFORE_OPERATION_RUSHABLE) && (entity.pushComponent == null || entity.pushComponent.entitiesBeingPushed.Count == 0);
    }

    virtual public bool ShouldHandleOffGroundInteraction()
    {
        LevelEntity grndEntity = entity.GroundEntityToCenterTo(false);
        // Off ground means the entity is not destroyed, has no ground or a destroyed ground, and
        // is not ground itself.
        return (!entity.IsDestroyed() && (grndEntity == null || (grndEntity.destroyComponent && grndEntity.destroyComponent.isDestroyed)) && (entity.groundComponent == null || !entity.groundComponent.isGround));
    }

    // Handles off ground logic (death, floating etc.), assuming that this object is on top of an empty behavior tile
    virtual public void HandleOffGroundInteraction()
    {
        // Order of precedence: float and become ground, then use a land potion, then destruction.
        if (entity.floatableComponent != null && entity.floatableComponent.ShouldBecomeGround())
        {
            entity.floatableComponent.BecomeGround();
        }
        else if (entity.characterComponent != null && entity.characterComponent.CanUseLandPotion())
        {
            entity.characterComponent.UseLandPotionAtPosition(entity.WorldCenter());
        }
        else
        {
            // Clears movement, spawns the off-ground entity at the center of the nearest
            // coordinate, adds it to the environment, and destroys this entity by it.
            ClearOperations();

            LevelEntityFactory leFactory = LevelEntityFactory.Instance;
            string offGroundName = leFactory.OffGroundEntityName();
            LevelEntity offGroundEntity = leFactory.UnpoolEntity(offGroundName, entity.environment, null);
            offGroundEntity.tileObject.startCoordinate = entity.NearestCoordinate();
            offGroundEntity.transform.position = entity.environment.CenterForCoordinate(offGroundEntity.tileObject.startCoordinate);
            entity.environment.AddLevelEntity(offGroundEntity, false);
            entity.destroyComponent.DestroyByEntity(offGroundEntity);
        }
    }
}
