/*
 * Runs a guided replay in which a king_karat entity walks ahead of each recorded move and play
 * waits for the player's swipe. State goes from AwaitingReplayInput, when GameplayManager's
 * FixedUpdate reaches replay input, to AwaitingPlayerInput, where ticks, time and animations stop.
 * A swipe moves it to AwaitingFixedUpdate, and once the move replays it returns to
 * AwaitingReplayInput. Stop returns to None and removes the guide.
 */
using System;
using System.Collections;
using I2.Loc;
using BravoNo;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(GameplayManager))]
public class HintModule : MonoBehaviour
{
    public enum HintState
    {
        None,
        AwaitingReplayInput,
        AwaitingPlayerInput,
        AwaitingFixedUpdate
    }
    
    [ReadOnly]
    public LevelEntity kingKaratEntity;
    
    public AudioClip kingKaratDestroySound;

    [SerializeField]
    [ReadOnly]
    private HintState _hintState;

    private GameplayManager _gameplayManager;

    
    public bool IsActive => _hintState != HintState.None;
    public bool IsAwaitingReplayInput => _hintState == HintState.AwaitingReplayInput;
    public bool IsAwaitingPlayerInput => _hintState == HintState.AwaitingPlayerInput;
    public bool IsAwaitingFixedUpdate => _hintState == HintState.AwaitingFixedUpdate;

    public GameplayManager gameplayManager
    {
        get
        {
            if (_gameplayManager == null)
            {
                _gameplayManager = GetComponent<GameplayManager>();
            }

            return _gameplayManager;
        }
    }

    
    /// <summary>
    /// Resume clears any pause first. ResetEnvironment then makes a new GameState and starts the
    /// hint replay, and hintUsed is set afterwards so it lands on that new state.
    /// </summary>
    public void StartHint(UserLevelData userLevelData, Replay hintReplay)
    {
        this.gameplayManager.Resume();
        this.gameplayManager.ResetEnvironment(userLevelData, hintReplay);
        this.gameplayManager.gameState.roundResult.hintUsed = true;
        SpawnKingKarat();
        AwaitReplayInput();
    }
    
    /// <summary>
    /// Moves the guide to the next step and halts time and animations until OnPlayerInput.
    /// </summary>
    public void AwaitPlayerInput()
    {
        MoveKingKaratToNextStep();
        
        _hintState = HintState.AwaitingPlayerInput;

        gameplayManager.gameState.isRecordingTime = false;
        gameplayManager.environment.SetAnimationsPaused(true);
    }

    public void OnPlayerInput()
    {
        _hintState = HintState.AwaitingFixedUpdate;
        // Time resumes unless the game is paused, and animations follow.
        gameplayManager.gameState.isRecordingTime = !gameplayManager.isPaused;
        gameplayManager.environment.SetAnimationsPaused(!gameplayManager.gameState.isRecordingTime);
    }

    public void AwaitReplayInput()
    {
        _hintState = HintState.AwaitingReplayInput;
    }
    
    public void Stop()
    {
        _hintState = HintState.None;
        DestroyKingKarat();
    }

    public void SpawnKingKarat()
    {
        TileObject kingKaratTileObject = TileObjectManager.GetTileObject("king_karat");
        kingKaratEntity = LevelEntityFactory.Instance.UnpoolEntity(kingKaratTileObject, this.gameplayManager.environment);
        gameplayManager.environment.AddLevelEntity(kingKaratEntity, false);
        // Placed at the player's aligned position, so the local player must exist here.
        kingKaratEntity.transform.position = kingKaratEntity.AlignedPosition(RabbitComponent.localPlayerEntity.transform.position);
        BeginDisplayingFollowMessage();
    }
    
    private void MoveKingKaratToNextStep()
    {
        // The target is the player's centre offset by the vector of the current playback input's
        // direction.
        Direction nextFrameStepDirection = gameplayManager.replayModule.CurrentFramePlaybackInput().direction;
        if (RabbitComponent.localPlayerEntity != null)
        {
            Vector2 footPos = RabbitComponent.localPlayerEntity.WorldCenter() + nextFrameStepDirection.ToVector2();
            kingKaratEntity.freeMovementComponent.MoveTo(footPos);
            // Stops the previous message routine before starting a new one, so only one runs on
            // the entity.
            kingKaratEntity.StopAllCoroutines();
            BeginDisplayingFollowMessage();
        }
    }

    private void BeginDisplayingFollowMessage()
    {
        kingKaratEntity.StartCoroutine(DisplayFollowMessageRoutine());
    }
    
    private IEnumerator DisplayFollowMessageRoutine()
    {
        while(true)
        {
            // The int overload of Range excludes its max, so waits are 5, 6 or 7 real seconds,
            // unaffected by time scale; the message shows only while waiting for the player.
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(5, 8));
            if (_hintState == HintState.AwaitingPlayerInput)
            {
                kingKaratEntity.DisplayMessage(ScriptLocalization.KingKarat.FOLLOW_ME, 2);
            }
        }
    }
    
    public void ShowKingKaratWaitMessageIfNeeded()
    {
        if (IsActive == false)
        {
            return;
        }
        
        // Number of ticks until the next replay input, or null when there is none. With a 0.02 s
        // step, 75 ticks is 1.5 s and shows the message; 50 ticks or fewer does not.
        int? waitTicks = gameplayManager.replayModule.replay.NextTickAfter(gameplayManager.gameplayTick) - gameplayManager.gameplayTick;
        if (waitTicks.HasValue)
        {
            float waitTime = Time.fixedDeltaTime * waitTicks.Value;
            if (waitTime > 1.0f)
            {
                kingKaratEntity.DisplayMessage(ScriptLocalization.KingKarat.WAIT, waitTime);
            }
        }
    }
    
    public void DestroyKingKarat()
    {
        if (kingKaratEntity != null)
        {
            // The sound starts before removal, and the reference is then cleared, so a second call
            // does nothing.
            kingKaratEntity.PlayOneOffSoundEffect(kingKaratDestroySound);
            kingKaratEntity.environment.RemoveEntity(kingKaratEntity);
            
            kingKaratEntity = null;
        }
    }
}
