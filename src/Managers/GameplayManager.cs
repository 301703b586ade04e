/*
 * Runs one level session on the fixed timestep: it builds or rebuilds the level environment,
 * counts gameplay ticks, passes swipes to the player entity, and starts and ends rounds. Each
 * environment build makes a new GameState and binds it to the environment. A coroutine then links
 * entities and, one fixed update later, sets the tick to 0 and notifies setup listeners.
 * FixedUpdate advances the shared static tick and runs pre-spawn updates until the spawn tick.
 * After that it routes each tick through the replay module (record, replay or hash check) and the
 * hint module before the synced gameplay update. EndRound reports the GameState's round result to
 * the delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Events;


[RequireComponent(typeof(ReplayModule), typeof(HintModule))]
public class GameplayManager : MonoBehaviour
{
    /// <summary>
    /// Value the tick is set to before an environment exists; ticks below 0 run no environment
    /// update in FixedUpdate.
    /// </summary>
    public const int PRE_ENVIRONMENT_TICK = -2;
    
    // Constants
    public static int SPAWN_COMPLETE_TICK => Mathf.RoundToInt(MAX_SPAWN_DURATION_IN_TICKS / SPAWN_TIME_SCALE);
    /// <summary>
    /// Spawn phase length: SPAWN_COMPLETE_TICK is RoundToInt(60 / 2) = 30, so spawning covers the
    /// first 30 ticks after setup resets the tick to 0.
    /// </summary>
    public const int MAX_SPAWN_DURATION_IN_TICKS = 60;
    public const float SPAWN_TIME_SCALE = 2;

    /// <summary>
    /// May be null. It is notified of setup complete, spawn complete, round start and round end.
    /// </summary>
    public IGameplayManagerDelegate Delegate = null;
    /// <summary>
    /// Replaced on every environment build; Pause, Resume and the per-tick code expect it to be
    /// set.
    /// </summary>
    public GameState gameState;
    
    private LevelEnvironment _environment;
    private Background _background;
    private WeatherManager _weatherManager;
    private ReplayModule _replayModule;
    private HintModule _hintModule;
    private PlayControls _controls;
    private GoldFoundHUD _goldFoundHUD;
    
    /// <summary>
    /// Set by Update on the first swipe of an inactive round and consumed by the next FixedUpdate,
    /// so the round starts on the tick that processes that move.
    /// </summary>
    private bool _pendingRoundStart = false;

    // Logging
    public static int GameplayTick = PRE_ENVIRONMENT_TICK;
    
    /// <summary>
    /// Set by any TickLog call and cleared in DoGameplayUpdate, which then writes an empty log line
    /// to separate ticks that produced output.
    /// </summary>
    private static bool DidLogTickThisFrame = false;

    /// <summary>
    /// Instance view of the static tick; the tick is shared by every GameplayManager and by static
    /// checks such as IsEntitiesSpawnComplete.
    /// </summary>
    public int gameplayTick => GameplayTick;
    public bool isRoundActive => gameState != null && gameState.isRoundActive;
    /// <summary>
    /// Set at each build from the replay module; once setup completes it is passed to
    /// BeginRecording when no replay is playing.
    /// </summary>
    public int randomSeedUsed { get; private set; }
        
    public bool isPaused { get; private set; }
    
    /// <summary>
    /// These lazy lookups cache the first component found. Unity's overloaded null check makes a
    /// destroyed cached component compare as null, so it is fetched again.
    /// </summary>
    public LevelEnvironment environment
    {
        get
        {
            if(_environment == null)
            {
                _environment = transform.GetComponentInChildren<LevelEnvironment>();
            }

            return _environment;
        }
    }
    
    public Background background
    {
        get
        {
            if(_background == null)
            {
                _background = transform.GetComponentInChildren<Background>();
            }

            return _background;
        }
    }
    
    public WeatherManager weatherManager
    {
        get
        {
            if(_weatherManager == null)
            {
                _weatherManager = transform.GetComponentInChildren<WeatherManager>();
            }

            return _weatherManager;
        }
    }
    
    public ReplayModule replayModule
    {
        get
        {
            if(_replayModule == null)
            {
                _replayModule = GetComponent<ReplayModule>();
            }

            return _replayModule;
        }
    }
    
    public HintModule hintModule
    {
        get
        {
            if(_hintModule == null)
            {
                _hintModule = GetComponent<HintModule>();
            }

            return _hintModule;
        }
    }
    
    public PlayControls controls
    {
        get
        {
            if(_controls == null)
            {
                _controls = GetComponent<PlayControls>();
            }

            return _controls;
        }
    }
    
    /// <summary>
    /// Searched for scene-wide rather than on this object, and may be absent; UpdateGoldFoundHUD
    /// checks for null.
    /// </summary>
    public GoldFoundHUD goldFoundHUD
    {
        get
        {
            if(_goldFoundHUD == null)
            {
                _goldFoundHUD = FindObjectOfType<GoldFoundHUD>();
            }

            return _goldFoundHUD;
        }
    }
    
    /// <summary>
    /// Drops the message when the component or its entity is null; otherwise it tags the message
    /// with the entity description.
    /// </summary>
    public static void TickLog(EntityComponent component, string message)
    {
        if (component == null || component.entity == null)
        {
            return;
        }
        
        TickLog(component, component.entity, message);
    }

    /// <summary>
    /// Prefixes the message with the bracketed caller type and logs it under the current gameplay
    /// tick.
    /// </summary>
    public static void TickLog(MonoBehaviour behaviour, string message)
    {
        BravoNo.Logger.Log(GameplayTick, behaviour.GetType().Bracketed() + " " + message);
        DidLogTickThisFrame = true;
    }
    
    public static void TickLog(MonoBehaviour behaviour, LevelEntity entity, string message)
    {
        BravoNo.Logger.Log(GameplayTick, behaviour.GetType().Bracketed() + " " + entity.Description.Bracketed() + " " + message);
        DidLogTickThisFrame = true;
    }

    /// <summary>
    /// Setup counts as complete once OnEnvironmentSetupComplete resets the tick to 0; spawning
    /// counts as complete from tick 30 on.
    /// </summary>
    public static bool IsEnvironmentSetupComplete => GameplayTick >= 0;
    public static bool IsEntitiesSpawnComplete => GameplayTick >= SPAWN_COMPLETE_TICK;

    //////////////////////////////////////////////////
    
    public void CreateEnvironment(Level level, UserLevelData userLevelData, string sessionId, Replay replay = null)
    {
        this.Log("CreateEnvironment");
        
        // Full build: the callback runs after the new GameState exists. It clears every entity,
        // re-adds all of them from the level definition, then refreshes tilesets and ground decals
        // for the level theme.
        StubClientEnvironment(level, userLevelData, sessionId, replay, () =>
        {
            environment.RemoveAllEntities();
            environment.AddLevelEntities(gameState.levelDefinition);
            environment.tilesetSystem.UpdateAllTilesetComponents();
            environment.decalApplicator.RefreshGroundDecals(level.Theme_);
        });
    }
    
    /// <summary>
    /// Shared build path. The tick goes back to -2 so FixedUpdate skips environment updates until
    /// setup completes. The seed is derived from the current UTC timestamp or from the replay, and
    /// the hash-check countdown restarts at 0.
    /// </summary>
    public void StubClientEnvironment(Level level, UserLevelData userLevelData = null, string sessionId = null, Replay replay = null, Action OnGameStateReset = null)
    {
        GameplayTick = PRE_ENVIRONMENT_TICK;
        background.SetGridSize(level.gridSize);
        
        this.replayModule.Reset();
        randomSeedUsed = this.replayModule.ReplaySaveOrRestoreRandomState((int)DateTimeHelper.UTCTimestamp(), replay);
        this.replayModule.ticksUntilHashCheck = 0;
        
        PrepareEnvironment(level, userLevelData, sessionId, replay);
        
        // Invoked after PrepareEnvironment, so the callback sees the new gameState.
        OnGameStateReset?.Invoke();
        
        // Snaps the camera instead of letting LateUpdate ease it across the level.
        Camera.main.transform.position = DesiredCameraPosition();

        // Setup finishes asynchronously, so the tick is not yet 0 when this method returns.
        StartCoroutine(CompleteEnvironmentSetUp());
    }
     
    /// <summary>
    /// Partial rebuild for a retry or hint. It keeps entities that don't ask to be reset and
    /// recreates the rest, plus any that are missing. Blood state and reusable ground decals are
    /// carried across by tile object id.
    /// </summary>
    public void ResetEnvironment(UserLevelData userLevelData, Replay replay = null)
    {
        string MARKER = "ResetEnvironment";
        this.Log(MARKER);

        // Prepare
        GameplayTick = PRE_ENVIRONMENT_TICK;
        this.randomSeedUsed = this.replayModule.ReplaySaveOrRestoreRandomState((int)DateTimeHelper.UTCTimestamp(), replay);
        this.replayModule.ticksUntilHashCheck = 0;
        // Reuses the current level and session id; PrepareEnvironment replaces gameState, so the
        // lines below read the new one.
        PrepareEnvironment(gameState.level, userLevelData, gameState.roundResult.sessionId, replay);
        
        // Note blood *prior* to removing entities, to avoid stopping the blood-check coroutine
        UpdateBloodyThings(true);
        
        // Figure out which entities to reset and which decals to not disturb
        HashSet<TileObject> resetTileObjects = new HashSet<TileObject>();       // Tile objects to reset
        HashSet<TileObject> unparentedDecalTileObjects = new HashSet<TileObject>();
        HashSet<string> bloodyTileObjectIds = new HashSet<string>();
        
        // Bloody entities are recorded by tile object id because those entities may be destroyed
        // and recreated below.
        BloodDisplayComponent[] bloodComponents = environment.GetComponentsInChildren<BloodDisplayComponent>();
        foreach (var bloodComponent in bloodComponents)
        {
            if (bloodComponent.isBloody)
            {
                bloodyTileObjectIds.Add(bloodComponent.entity.tileObject.id);
            }
        }
        
        // Remove tile-objects, and update entities
        foreach (TileObject tileObject in gameState.levelDefinition.TileObjectEnumerator())
        {
            LevelEntity entity = environment.EntityWithObjectId(tileObject.id);
            // A tile object with no live entity is recreated.
            if (entity == null)
            {
                resetTileObjects.Add(tileObject);
                continue;
            }

            if (entity.ShouldResetOnEnvironmentReset())
            {
                // Decals are unparented before removal so they outlive the entity and can be
                // reapplied to its replacement.
                if (entity.ShouldReuseDecals())
                {
                    unparentedDecalTileObjects.Add(tileObject);
                    environment.decalApplicator.UnparentDecals(entity);
                }
                environment.RemoveEntity(entity);
                resetTileObjects.Add(tileObject);
            }
        }

        // Entities spawned during play are not in the level definition, so they are removed here
        // rather than recreated.
        environment.RemoveEntitiesAddedDuringGameplay();
        
        // Re(-add) the entities with the updated level definition
        List<TileObject> sortedResetTileObjects = resetTileObjects.ToList();
        // Re-added in coordinate order so that creation order does not depend on hash set
        // iteration order.
        sortedResetTileObjects.Sort((a, b) => a.CoordinateSortResult(b));
        environment.AddLevelEntities(sortedResetTileObjects);
        environment.tilesetSystem.UpdateAllTilesetComponents();
        
        // Restore Decals
        environment.decalApplicator.ReapplyGroundDecals(unparentedDecalTileObjects);
        BloodDisplayComponent.ReapplyBlood(environment, bloodyTileObjectIds);
        // Blood was forced visible for the reapply; this restores the user's setting.
        UpdateBloodyThings(User.Current.userData.bloodEnabled);
        
        StartCoroutine(CompleteEnvironmentSetUp());
    }

    /// <summary>
    /// Builds a fresh GameState and binds it to the environment. The attempt counter carries over:
    /// the first build gives attempt 1, and each rebuild adds one. When a replay is given, playback
    /// begins here, before entities are re-added.
    /// </summary>
    private void PrepareEnvironment(Level level, UserLevelData userLevelData, string sessionId, Replay replay = null)
    {
        int currentAttempt = gameState == null ? 0 : gameState.roundResult.attempt;
        
        this.gameState = new GameState(level, userLevelData, sessionId);
        this.gameState.roundResult.attempt = currentAttempt + 1;
        // The listener is on the new GameState's event, so the HUD counts only gold found this
        // round.
        this.gameState.onGoldFound.AddListener(UpdateGoldFoundHUD);

        this.environment.gameState = gameState;
        this.environment.ResetSyncedUpdatableSystems();
        LevelEntityFactory.Instance.theme = level.Theme_;
        
        UpdateGoldFoundHUD();
        
        if (replay != null)
        {
            this.replayModule.BeginPlaying(replay);
        }
    }

    private void UpdateGoldFoundHUD()
    {
        if (goldFoundHUD != null)
        {
            goldFoundHUD.UpdateGoldFoundCount(gameState.goldIndexesFoundThisRound.Count);
        }
    }

    /// <summary>
    /// Shows or hides blood-stain decals, matched by prefab name, and bloody display components.
    /// Resources.FindObjectsOfTypeAll also returns inactive objects, so stains hidden earlier can
    /// be shown again.
    /// </summary>
    public void UpdateBloodyThings(bool bloodEnabled)
    {
        Decal[] decals = Resources.FindObjectsOfTypeAll<Decal>();
        string bloodStainPrefabNameMarker = "Decal-Destroy-rabbit";
        foreach (var decal in decals)
        {
            if (decal.gameObject != null && decal.gameObject.name.Contains(bloodStainPrefabNameMarker))
            {
                decal.gameObject.SetActive(bloodEnabled);
            }
        }
        
        BloodDisplayComponent[] bloodComponents = Resources.FindObjectsOfTypeAll<BloodDisplayComponent>();
        foreach (var bloodComponent in bloodComponents)
        {
            if (bloodComponent.gameObject != null && bloodComponent.isBloody)
            {
                bloodComponent.UpdateWithBloodEnabled(bloodEnabled);
            }
        }
    }
    
    /// <summary>
    /// Sorts synced components, sets collision ignores and links entities, then waits one fixed
    /// update before declaring setup complete.
    /// </summary>
    private IEnumerator CompleteEnvironmentSetUp()
    {
        environment.SortSyncedUpdatableComponents();
        environment.collisionSystem.IgnoreEntityCollisions();
        
        foreach (LevelEntity entity in environment.EntityEnumerator<LinkableComponent>())
        {
            // Only entities that list linked ids are linked; SetLinkedEntities looks up each id in
            // the environment.
            if (!entity.tileObject.linkedObjectIds.IsEmpty())
            {
                SetLinkedEntities(entity);
            }
        }

        yield return new WaitForFixedUpdate();
        OnEnvironmentSetupComplete();
    }
    
    private void OnEnvironmentSetupComplete()
    {
        this.Log("OnEnvironmentSetupComplete");
        
        // Counting restarts at 0 no matter how far the tick moved during setup; the spawn phase
        // runs from here to tick 30.
        GameplayTick = 0;

        controls.enabled = true;
        gameState.isRecordingTime = true;
        
        IEnvironmentSetUpListener[] environmentSetUpListeners = environment.GetComponentsInChildren<IEnvironmentSetUpListener>();
        foreach (var listener in environmentSetUpListeners)
        {
            listener.OnEnvironmentSetUpComplete();
        }
        
        environment.LogSyncedUpdateComponentCounts();
        
        // The new GameState records time from the start, so a pause that was active before the
        // rebuild is applied again.
        if (isPaused)
        {
            Pause();
        }
        
        // Recording starts only when PrepareEnvironment was given no replay.
        if (!replayModule.IsPlaying)
        {
            replayModule.BeginRecording(randomSeedUsed);
        }
        
        Delegate?.OnEnvironmentSetUpComplete();
    }
    
    /// <summary>
    /// Links each listed entity to this one. When this entity has a switch, the linked entity's
    /// toggle is also bound back to it.
    /// </summary>
    private void SetLinkedEntities(LevelEntity entity)
    {
        foreach (var linkedEntityId in entity.tileObject.linkedObjectIds)
        {
            LevelEntity linkedEntity = environment.EntityWithObjectId(linkedEntityId);
            entity.linkableComponent.LinkEntity(linkedEntity);
            if (entity.switchComponent != null)
            {
                linkedEntity.toggleComponent.LinkToSwitch(entity);
            }
        }
    }
    
    /// <summary>
    /// Reads swipes each frame and hands the move to the player entity, while the round start is
    /// deferred to FixedUpdate through _pendingRoundStart.
    /// </summary>
    private void Update()
    {
        if (controls.swipeDirection == 0 || gameState == null || !ShouldAcceptPlayerInput())
        {
            return;
        }

        // Our very first move should start the round *and* initiate player movement
        if (gameState.isRoundActive == false)
        {
            _pendingRoundStart = true;
        }

        // During a hint, a swipe only releases the waiting replay step; FixedUpdate then plays the
        // recorded move, not the swipe direction.
        if (hintModule.IsAwaitingPlayerInput)
        {
            hintModule.OnPlayerInput();
            return;
        }
        else
        {
            RabbitComponent.localPlayerEntity.DefaultFixedUpdateMoveByEntity(controls.swipeDirection, RabbitComponent.localPlayerEntity);
        }
    }

    /// <summary>
    /// Stops time recording and freezes animations; FixedUpdate and the input check also read
    /// isPaused.
    /// </summary>
    public void Pause()
    {
        this.isPaused = true;
        
        gameState.isRecordingTime = false;
        environment.SetAnimationsPaused(true);
    }

    /// <summary>
    /// Time and animations stay stopped while the hint is still waiting for the player.
    /// </summary>
    public void Resume()
    {
        this.isPaused = false;

        gameState.isRecordingTime = !hintModule.IsAwaitingPlayerInput;
        environment.SetAnimationsPaused(!gameState.isRecordingTime);
    }


    ////////////////////////////////////////////////////
    // FIXED UPDATE
    ////////////////////////////////////////////////////

    private bool ShouldAcceptPlayerInput()
    {
        // Checks run in this order: modal, activity view, missing or destroyed player, player over
        // a hole. During replay, input is taken only while the hint waits for it. Otherwise
        // spawning must be over, the game unpaused and not ended, and the player not
        // animation-frozen.
        if(ModalDisplayer.SceneInstance != null && ModalDisplayer.SceneInstance.IsDisplayingModal)
        {
            return false;
        }
        else if(UICamera.canvas != null && UICamera.canvas.gameObject.IsActivityViewDisplayed())
        {
            return false;
        }
        else if(RabbitComponent.localPlayerEntity == null || RabbitComponent.localPlayerEntity.IsDestroyed())
        {
            return false;
        }

        LevelEntity occupyingGround = RabbitComponent.localPlayerEntity.GroundEntityToCenterTo();
        if (occupyingGround != null && occupyingGround.ContainsHole())
        {
            return false;
        }
        
        if (replayModule.IsPlaying)
        {
            return hintModule.IsAwaitingPlayerInput;
        }
        
        return IsEntitiesSpawnComplete && !isPaused && !gameState.HasEnded && !RabbitComponent.localPlayerEntity.IsAnimationFrozen();
    }

    /// <summary>
    /// A pause, or a hint waiting for the player, stops the tick entirely. Ticks below 0 do
    /// nothing, ticks from setup to 29 run pre-spawn updates, and tick 30 fires spawn listeners.
    /// After that, one branch records input, replays it, checks a replay hash, or just updates.
    /// When ReplayInput or ReplayCheckHash returns false, that tick's gameplay update is skipped.
    /// </summary>
    private void FixedUpdate()
    {
        if (isPaused || hintModule.IsAwaitingPlayerInput)
        {
            return;
        }
        
        GameplayTick++;
        
        if (!IsEntitiesSpawnComplete)
        {
            if (IsEnvironmentSetupComplete)
            {
                environment.PreSpawnSyncedUpdate();
            }
            return;
        }
        
        if (GameplayTick == SPAWN_COMPLETE_TICK)
        {
            OnEnvironmentSpawnComplete();
        }
        
        replayModule.ticksUntilHashCheck--;

        // A swipe or a recorded round start begins the round before this tick's input is handled.
        if (_pendingRoundStart || replayModule.ShouldReplayRoundStart())
        {
            _pendingRoundStart = false;
            OnRoundStart();
        }
        
        if (replayModule.ShouldRecordInput())
        {
            this.replayModule.RecordInput();
            DoGameplayUpdate();
        }
        else if (replayModule.ShouldReplayInput())
        {
            if (hintModule.IsAwaitingReplayInput)
            {
                // Wait until the output is finished with we need more info from the player
                hintModule.AwaitPlayerInput();
                // Undoes this tick's increment so the replay resumes on the same tick once the
                // player swipes.
                GameplayTick--;
            }
            else if (hintModule.IsAwaitingFixedUpdate)
            {
                // Waiting until the kingKarat user finished recording a move
                if (this.replayModule.ReplayInput())
                {
                    DoGameplayUpdate();
                    // Going back to waiting means the next tick with replay input stops for a
                    // swipe again.
                    hintModule.AwaitReplayInput();
                }
            }
            else if (this.replayModule.ReplayInput())
            {
                DoGameplayUpdate();
            }
        }
        else if (this.replayModule.ShouldCheckHash())
        {
            if (this.replayModule.ReplayCheckHash())
            {
                DoGameplayUpdate();
            }
        }
        else
        {
            DoGameplayUpdate();
        }
    }
    
    private void OnEnvironmentSpawnComplete()
    {
        this.Log("OnEnvironmentSpawnComplete");
        
        IEnvironmentSpawnListener[] environmentSpawnListener = environment.GetComponentsInChildren<IEnvironmentSpawnListener>();
        foreach (var listener in environmentSpawnListener)
        {
            listener.OnEnvironmentSpawnComplete();
        }
        
        Delegate?.OnEnvironmentSpawnComplete();
    }
    
    /// <summary>
    /// Marks the round active, which turns on round time and the end check in DoGameplayUpdate. It
    /// enables following, makes the local player vulnerable, then notifies listeners and the
    /// delegate.
    /// </summary>
    public void OnRoundStart()
    {
        this.Log("OnRoundStart: " + gameplayTick.Bracketed());
        
        gameState.isRoundActive = true;
        gameState.isRoundStarted = true;
        
        environment.followSystem.enabled = true;
        
        RabbitComponent.localPlayerEntity?.SetVulnerable(true);

        IRoundStartListener[] roundStartListeners = environment.GetComponentsInChildren<IRoundStartListener>();
        foreach (var listener in roundStartListeners)
        {
            listener.OnRoundStart();
        }
        
        this.Delegate?.OnRoundStart();
    }
    
    /// <summary>
    /// Runs one synced environment step; round time and the end check run only while the round is
    /// active.
    /// </summary>
    private void DoGameplayUpdate()
    {
        environment.SyncedUpdate();

        if (isRoundActive)
        {
            UpdateRoundTime();
            RoundCompleteCheck();
        }
        
        // Playback completes one second of ticks after the last recorded input: with a 0.02 s
        // fixed step, that is 50 ticks later.
        if (replayModule.IsPlaying && gameplayTick == replayModule.replay.LastInputTick + (1f / Time.fixedDeltaTime).RoundToInt())
        {
            replayModule.Complete();
        }
        
        if (DidLogTickThisFrame)
        {
            this.Log(string.Empty);
            DidLogTickThisFrame = false;
        }
    }
    
    private void UpdateRoundTime()
    {
        if (gameState.isRecordingTime)
        {
            // Adds fixed-step seconds, so ticks spent paused or waiting on a hint don't count.
            gameState.roundResult.time += Time.fixedDeltaTime;
        }
    }
    
    private void RoundCompleteCheck()
    {
        // endResult leaves Undecided through GameState.End; EndRound clears isRoundActive, so this
        // check fires once.
        if (gameState.roundResult.endResult != RoundResult.EndResult.Undecided)
        {
            EndRound();
        }
    }
    
    /// <summary>
    /// Eases toward the target by deltaTime * 5 of the gap per frame (about 8% at 60 fps) and snaps
    /// once within 0.01 units; the Vector2 distance ignores z.
    /// </summary>
    private void LateUpdate()
    {
        Vector3 targetPosition = DesiredCameraPosition();
        if (Vector2.Distance(Camera.main.transform.position, targetPosition) < 0.01f)
        {
            Camera.main.transform.position = targetPosition;
        }
        else
        {
            var newPosition = Vector3.Lerp(Camera.main.transform.position, targetPosition, Time.deltaTime * 5);
            Camera.main.transform.position = newPosition;
        }
    }

    /// <summary>
    /// Follows the local player, or an entity named rabbit when none is registered. With no player,
    /// the camera stays put after a loss; otherwise it centres on the cell at half the grid size. z
    /// is kept from the current camera.
    /// </summary>
    private Vector3 DesiredCameraPosition()
    {
        LevelEntity playerEntity = RabbitComponent.localPlayerEntity;
        if (playerEntity == null)
            playerEntity = environment.EntityWithName("rabbit");
        var z = Camera.main.transform.position.z;

        if (playerEntity == null)
        {
            if (gameState.roundResult.endResult == RoundResult.EndResult.Lose)
            {
                // The player's rabbit died, so stay put.
                return Camera.main.transform.position;
            }
            else
            {
                // Show whole board
                Coordinate coord = gameState.level.gridSize / 2;
                return environment.CenterForCoordinate(coord).With(z);
            }
        }
        return playerEntity.WorldCenter().With(z);
    }


    ////////////////////////////////////////////////////
    // End Round
    ////////////////////////////////////////////////////

    public void EndRound()
    {
        this.Log("EndRound: " + this.gameplayTick.Bracketed() + " " + gameState.roundResult.endResult.Bracketed());
        
        this.controls.enabled = false;
        gameState.isRecordingTime = false;
        gameState.isRoundActive = false;
        environment.followSystem.enabled = false;

        // A hint run that ends in a loss fails the replay; every other ending stops it.
        if (gameState.roundResult.hintUsed && gameState.roundResult.endResult == RoundResult.EndResult.Lose)
        {
            replayModule.Fail("Player died prematurely");
        }
        else
        {
            replayModule.Stop();
        }
        
        // Only a non-empty replay is appended to the session, together with the result and the
        // gold found this round.
        if (replayModule.replay.IsEmpty() == false)
        {
            replayModule.AppendSessionReplay(gameState.roundResult.endResult, gameState.goldIndexesFoundThisRound.Count);
        }

        IRoundEndListener[] roundEndListeners = environment.GetComponentsInChildren<IRoundEndListener>();
        foreach (var listener in roundEndListeners)
        {
            listener.OnRoundEnd(gameState.roundResult.endResult);
        }
        
        // The delegate is notified through OnFixedUpdate rather than inline, after the round-end
        // listeners.
        this.OnFixedUpdate(() =>
        {
            Delegate?.OnRoundEnded(gameState.roundResult);
        });
    }
}

/// <summary>
/// Per-build game data. goldIndexesFound starts with the user's saved gold and grows with new
/// finds, while goldIndexesFoundThisRound holds only finds made since this GameState was created.
/// Gold is tracked by its index in the level definition's goldObjectIds.
/// </summary>
[Serializable]
public class GameState
{
    public Level level;
    [HideInInspector]
    public LevelDefinition levelDefinition;
    
    public HashSet<int> goldIndexesFound { get; } = new HashSet<int>();
    public HashSet<int> goldIndexesFoundThisRound { get; } = new HashSet<int>();
    
    [HideInInspector]
    public UnityEvent onGoldFound = new UnityEvent();
    
    public RoundResult roundResult;

    public HashSet<string> playerGroundIdsTouched = new HashSet<string>();
    /// <summary>
    /// Set by End and never cleared on this GameState, so a second End is rejected.
    /// </summary>
    public bool HasEnded { get; private set; }

    public bool isRecordingTime;
    public bool isRoundStarted;
    public bool isRoundActive;

    public GameState(Level level, UserLevelData userLevelData, string sessionId)
    {
        this.level = level;
        if (userLevelData != null)
        {
            this.goldIndexesFound = new HashSet<int>(userLevelData.GoldIndexesFound());
        }
        
        levelDefinition = level.LoadLevelDefinition();
        roundResult = new RoundResult()
        {
            sessionId = sessionId
        };

        // Starts recording so round time accrues as soon as a round is active; Pause and the hint
        // module switch it off.
        isRecordingTime = true;
    }
    
    public string Description => "[GAME STATE] [" + roundResult.endResult + "] [" + level.name + " - " + level.id + "] [Gold Found: " + goldIndexesFound.Count + "]";

    public void MarkGoldIdFound(string goldId)
    {
        // An unknown id is logged and ignored, leaving both sets and the event untouched.
        int goldIndex = levelDefinition.goldObjectIds.IndexOf(goldId);
        if (goldIndex == -1)
        {
            this.LogError("Missing gold id! " + goldId);
            return;
        }
        
        goldIndexesFound.Add(goldIndex);
        goldIndexesFoundThisRound.Add(goldIndex);
        
        onGoldFound.Invoke();
    }

    /// <summary>
    /// Adds indexes 0, 1 and 2 to the overall set only; the per-round set is unchanged.
    /// </summary>
    public void MarkAllGoldFound()
    {
        goldIndexesFound.Add(0);
        goldIndexesFound.Add(1);
        goldIndexesFound.Add(2);
        onGoldFound.Invoke();
    }
    
    public bool HasFoundGoldId(string goldId)
    {
        // An empty set returns early, before the id lookup, so an unknown id is not logged in that
        // case.
        if (goldIndexesFound.IsEmpty())
        {
            return false;
        }
        
        int goldIndex = levelDefinition.goldObjectIds.IndexOf(goldId);
        if (goldIndex == -1)
        {
            this.LogError("Missing gold id! " + goldId);
            return false;
        }
        
        return goldIndexesFound.Contains(goldIndex);
    }
    
    public bool HasFoundAllGoldThisRound()
    {
        return goldIndexesFoundThisRound.Count == 3;
    }

    public bool End(RoundResult.EndResult endResult, TileObject destroyer = null)
    {
        // Only the first call records a result; later calls log and return false, keeping the
        // first result and destroyer.
        if (HasEnded)
        {
            this.LogError("Round has already ended!");
            return false;
        }
        
        this.HasEnded = true;
        this.roundResult.endResult = endResult;
        this.roundResult.destroyer = destroyer;
        
        return true;
    }
    
    /// <summary>
    /// One bit per found index: indexes 0 and 2 give 1 | 4 = 5.
    /// </summary>
    public int GoldFoundMask()
    {
        var mask = 0;
        foreach (var index in goldIndexesFound)
        {
            mask |= 1 << index;
        }

        return mask;
    }
}
