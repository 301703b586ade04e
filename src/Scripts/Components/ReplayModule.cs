/*
 * Records and replays a player's moves so that a round can be reproduced tick by tick. Recording
 * stores each queued move with its gameplay tick and a state hash. Playback looks up the input for
 * the current tick and applies it to the local player entity. In debug mode, state hashes are also
 * stored periodically and compared on playback; a mismatch or an early player death calls Fail,
 * which stops the replay and notifies Delegate. Finished rounds are collected as session replays
 * and submitted as one user level session when the component is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BravoNo;

[RequireComponent(typeof(GameplayManager), typeof(RemoteUserLevelSessionManager))]
public class ReplayModule : MonoBehaviour {

    #region Inspector

    public     bool                    debugMode;
    public     bool                    createSessionEnabled;
    /// <summary>
    /// The countdown length for hash checks: ReplayCheckHash resets ticksUntilHashCheck to this
    /// value after every recording or successful check.
    /// </summary>
    public     int                     hashCheckTickInterval = 60;
    /// <summary>
    /// Finished-round replays gathered for the current session; the list is cleared only when they
    /// are submitted.
    /// </summary>
    public     List<UserLevelReplay>   sessionReplays        = new List<UserLevelReplay>();
    public     IReplayLogicDelegate    Delegate;

    [ReadOnly]
    public Replay           replay;
    [ReadOnly]
    public ReplayState      replayState;
    [ReadOnly]
    public int              ticksUntilHashCheck;
    #endregion

    private GameplayManager _gameplayManager;
    public GameplayManager gameplayManager {
        get {
            if(_gameplayManager == null) _gameplayManager = GetComponent<GameplayManager>();
            return _gameplayManager;
        }
    }

    private RemoteUserLevelSessionManager _userLevelSessionManager;
    public RemoteUserLevelSessionManager userLevelSessionManager {
        get {
            if(_userLevelSessionManager == null) _userLevelSessionManager = GetComponent<RemoteUserLevelSessionManager>();
            return _userLevelSessionManager;
        }
    }
    #region Properties

    public bool IsRecording {
        get { return replayState == ReplayState.Recording; }
    }

    public bool IsPlaying {
        get { return replayState == ReplayState.Playing; }
    }

    #endregion

    #region Logging

    /// <summary>
    /// Logs only in debug mode, appending the environment's state description to the message.
    /// </summary>
    private void LogState(string message) {
        if(debugMode) {
            GameplayManager.TickLog(this, message + "\n" + gameplayManager.environment.StateDescription());
        }
    }

    #endregion

    #region Recording

    /// <summary>
    /// Stores the seed in a fresh Replay so that ReplaySaveOrRestoreRandomState can reseed with it
    /// on playback. The hint module is stopped while recording.
    /// </summary>
    public void BeginRecording(int randomSeed) {
        replay          = new Replay { randomSeed = randomSeed };
        replayState     = ReplayState.Recording;
        gameplayManager.hintModule.Stop();
    }

    /// <summary>
    /// True only while recording and when the local player exists and has a pending operation of
    /// type Move; all other operation types are not recorded.
    /// </summary>
    public bool ShouldRecordInput() {
        return IsRecording && RabbitComponent.localPlayerEntity != null
            && RabbitComponent.localPlayerEntity.movementComponent.pendingOperationForQueue != null
            && RabbitComponent.localPlayerEntity.movementComponent.pendingOperationForQueue.type == MoveOperation.Type.Move;
    }

    public void RecordInput() {
        // The hash is taken before the move is stored, matching playback, which compares the hash
        // in debug mode before applying the same direction.
        int          stateHash = gameplayManager.environment.StateHash(RabbitComponent.localPlayerEntity);
        MoveOperation op       = RabbitComponent.localPlayerEntity.movementComponent.pendingOperationForQueue;
        replay.RecordInput(op.tileDirection, gameplayManager.gameplayTick, stateHash);
        LogState("Recorded input - " + op.tileDirection);
    }
    #endregion

    #region Playback

    public void BeginPlaying(Replay replay) {
        this.replay     = replay;
        this.replayState = ReplayState.Playing;
    }

    public bool ShouldReplayRoundStart() {
        return IsPlaying && gameplayManager.gameplayTick == this.replay.FirstInputTick;
    }
    
    public bool ShouldReplayInput() {
        return IsPlaying && CurrentFramePlaybackInput() != null;
    }

    /// <summary>
    /// ShouldReplayInput and ReplayInput both treat a null result as no input for this tick.
    /// </summary>
    public Replay.Input CurrentFramePlaybackInput() {
        return this.replay.GetReplayInput(gameplayManager.gameplayTick);
    }

    /// <summary>
    /// Returns false only after calling Fail; a tick without input is a successful no-op that
    /// returns true.
    /// </summary>
    public bool ReplayInput() {
        Replay.Input input = CurrentFramePlaybackInput();
        if(input != null) {
            if(this.debugMode) {
                GameplayManager.TickLog(this, "Playing replay input " + input.Description);
            }

            LevelEntity entity = RabbitComponent.localPlayerEntity;
            if(entity == null) {
                Fail("Player died prematurely");
                return false;
            }

            // The state comparison runs only in debug mode; otherwise inputs are applied without
            // checking state.
            if(this.debugMode && input.stateHash != gameplayManager.environment.StateHash(entity)) {
                Fail("State hash is incorrect");
                return false;
            }
            
            entity.DefaultFixedUpdateMoveByEntity(input.direction, entity);
            gameplayManager.hintModule.ShowKingKaratWaitMessageIfNeeded();
        }
        return true;
    }

    /// <summary>
    /// Chooses the seed for TileObject.Random: defaultSeed when the replay is empty, otherwise the
    /// recorded seed. For example, a replay with randomSeed 42 reseeds with 42, so tile randomness
    /// repeats. Returns the seed it used.
    /// </summary>
    public int ReplaySaveOrRestoreRandomState(int defaultSeed, Replay replay = null) {        
        int seed = replay.IsEmpty() ? defaultSeed : replay.randomSeed;
        TileObject.Random = new System.Random(seed);
        if(this.debugMode) {
            GameplayManager.TickLog(this, "Using random seed: " + seed);
        }
        return seed;
    }
    #endregion

    #region Consistency Checking

    /// <summary>
    /// Hash checks happen only in debug mode: while recording, once the countdown is at zero or
    /// below; while playing, on ticks that have a stored hash.
    /// </summary>
    public bool ShouldCheckHash() {
        return this.debugMode &&
           (IsRecording && ticksUntilHashCheck <= 0 
         || IsPlaying && replay.GetStateHash(gameplayManager.gameplayTick) != null);
    }

    /// <summary>
    /// While recording, stores the current hash for this tick. While playing, compares it against
    /// the stored hash and fails on a mismatch.
    /// </summary>
    public bool ReplayCheckHash() {
        if(IsRecording) {
            int stateHash   = gameplayManager.environment.StateHash(RabbitComponent.localPlayerEntity);
            replay.RecordStateHash(gameplayManager.gameplayTick, stateHash);
            LogState("Recorded state hash");

        } else if(this.IsPlaying && this.debugMode) {
            int expectedHash            = gameplayManager.environment.StateHash(RabbitComponent.localPlayerEntity);
            Replay.StateHash stateHash  = replay.GetStateHash(gameplayManager.gameplayTick);
            if(stateHash.stateHash != expectedHash) {
                Fail("State hash is incorrect");
                return false;
            }
            LogState("<color=green>√</color> Hash check success");
        }
        // Reached after a recorded hash or a matching check; with the default interval, the
        // countdown restarts at 60.
        ticksUntilHashCheck = hashCheckTickInterval;
        return true;
    }

    /// <summary>
    /// Logs the message, stops the replay and hints, then reports to Delegate; Delegate must be
    /// assigned for this call to succeed.
    /// </summary>
    public void Fail(string errorMessage) {
        LogState(errorMessage);
        Stop();
        Delegate.ReplayDidFail(errorMessage);
    }

    public void Complete() {
        Stop();
        Delegate.ReplayDidComplete();
    }

    #endregion

    /// <summary>
    /// Returns to ReplayState.None but keeps the replay; Reset also discards it.
    /// </summary>
    public void Stop() {
        this.replayState     = ReplayState.None;
        gameplayManager.hintModule.Stop();
    }

    public void Reset() {
        Stop();
        this.replay     = null;
    }

    /// <summary>
    /// Wraps the current replay with the round outcome and gold count; each call adds one entry.
    /// </summary>
    public void AppendSessionReplay(RoundResult.EndResult endResult, int goldFoundCount) {
        UserLevelReplay sessionReplay = new UserLevelReplay(this.replay, endResult, goldFoundCount);
        this.Log("Appending session replay: " + sessionReplay.Description);
        sessionReplays.Add(sessionReplay);
    }

    #region Session Creation

    /// <summary>
    /// Submits every collected replay as a single session, but only if the level has a non-empty id
    /// and creation is enabled. Otherwise the replays stay in the list.
    /// </summary>
    private void CreateUserLevelSession() {
        Level level = this.gameplayManager.gameState.level;
        if(level != null && !level.id.IsEmpty() && this.createSessionEnabled) {
            UserLevelSession session = new UserLevelSession(sessionReplays);
            userLevelSessionManager.Create(session, level.id, null, null);
            sessionReplays.Clear();
        }
    }

    /// <summary>
    /// Disabling mid-round counts as a quit. If the round has not ended and no hint was used, the
    /// game state is ended as Quit. When End succeeds, a Quit replay with 0 gold is appended before
    /// the session is submitted.
    /// </summary>
    private void OnDisable() {
        GameState gameState = this.gameplayManager.gameState;
        if(!gameState.HasEnded && !gameState.roundResult.hintUsed) {
            if(this.gameplayManager.gameState.End(RoundResult.EndResult.Quit, null)) {
                this.AppendSessionReplay(RoundResult.EndResult.Quit, 0);
            }
        }
        if(!sessionReplays.IsEmpty()) {
            CreateUserLevelSession();
        }
    }

    #endregion
}
