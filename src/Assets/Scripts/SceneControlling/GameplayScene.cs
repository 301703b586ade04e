using System;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;

// The base of every scene that plays a level (hub, campaign, community, validation, spectate, race, lobby).
// It loads a level into the GameplayManager, ends the round when the player's rabbit dies, restarts after
// a loss, and hands the round's outcome to its subclass (OnRoundWon ...).
public class GameplayScene : PulloutMenuScene, IGameplayManagerDelegate, IReplayLogicDelegate
{
	// The play area (GameplayManager, LevelEnvironment and its systems, Background) and the entity pool that a
	// gameplay scene holds; a scene built in code gets them from these prefabs.
	const string GAMEPLAY_MANAGER_PREFAB_PATH = "Prefabs/Gameplay/GameplayManager";
	const string LEVEL_ENTITY_FACTORY_PREFAB_PATH = "Prefabs/LevelEntityFactory";
	/// <summary>
	/// Seconds between a lost round and the level playing again from the start.
	/// </summary>
	public const float RESET_DELAY = 1.5f;

	protected Level _level;
	protected UserLevelData _userLevelData;
	public Level level => _level;
	public string sessionId { get; private set; }

	private GameplayManager _gameplayManager;
	public GameplayManager gameplayManager
	{
		get
		{
			if ( _gameplayManager == null )
			{
				_gameplayManager = FindObjectOfType<GameplayManager>();
			}
			return _gameplayManager;
		}
	}

	public Canvas canvas => UICamera.canvas;

	private NotificationPanel _notificationPanel;
	public NotificationPanel notificationPanel
	{
		get
		{
			if ( _notificationPanel == null && canvas != null )
			{
				_notificationPanel = canvas.transform.FindRecursive( "NotificationPanel" )?.GetComponent<NotificationPanel>();
			}
			return _notificationPanel;
		}
	}

	private EventSystem _eventSystem;
	public EventSystem eventSystem
	{
		get
		{
			if ( _eventSystem == null )
			{
				_eventSystem = FindObjectOfType<EventSystem>();
			}
			return _eventSystem;
		}
	}

	private Coroutine _delayedReset;

	#region Unity
	protected override void Awake()
	{
		// These have to come before base.Awake and the gameplayManager uses below, which find the
		// objects in the scene. Each is created only if the scene lacks one.
		InstantiateIfMissing<LevelEntityFactory>( LEVEL_ENTITY_FACTORY_PREFAB_PATH );
		InstantiateIfMissing<GameplayManager>( GAMEPLAY_MANAGER_PREFAB_PATH );
		base.Awake();
		// One id for the scene's lifetime, shared by every level loaded in it.
		sessionId = Guid.NewGuid().ToString();
		gameplayManager.Delegate = this;
		gameplayManager.replayModule.Delegate = this;
		gameplayManager.environment.destroySystem.onEntityDidDestroy.AddListener( OnEntityDidDestroy );
	}

	static void InstantiateIfMissing<T>( string prefabPath ) where T : MonoBehaviour
	{
		if ( FindObjectOfType<T>() == null )
		{
			// Named after the type, without the clone suffix.
			Instantiate( Resources.Load<GameObject>( prefabPath ) ).name = typeof( T ).Name;
		}
	}
	#endregion

	#region Level
	public virtual void LoadLevel( Level level, UserLevelData userLevelData = null, Replay replay = null )
	{
		this.Log( "LoadLevel: " + level.name.Bracketed() );
		// Otherwise a reset still pending from the previous level would reset this one.
		CancelDelayedReset();
		_level = level;
		_userLevelData = userLevelData;
		LevelContext.Update( level, false );

		var factory = LevelEntityFactory.Instance;
		// Pools are filled and decal data cached before CreateEnvironment spawns entities.
		factory.theme = level.Theme_;
		factory.PrePoolObjectCountByName( level.objectCountByName );
		var destroySystem = gameplayManager.environment.destroySystem;
		destroySystem.CacheGroundClippingDecalPixels( level.Theme_ );
		destroySystem.CacheDestroyDecalInfo( factory.GetPooledEntitiesByName() );
		gameplayManager.CreateEnvironment( level, userLevelData, sessionId, replay );
	}

	public virtual void RestartButtonPressed()
	{
		var gameState = gameplayManager.gameState;
		if ( gameState == null )
		{
			return;
		}
		// An abandoned round goes into the session as quit, as when the scene is left.
		var replayModule = gameplayManager.replayModule;
		// Thanks to short-circuiting, End runs only while recording on a round still going. The
		// quit is appended only if End succeeded and the replay holds moves.
		if ( replayModule.IsRecording && !gameState.HasEnded && gameState.End( RoundResult.EndResult.Quit ) && !replayModule.replay.IsEmpty() )
		{
			replayModule.AppendSessionReplay( RoundResult.EndResult.Quit, gameState.goldIndexesFoundThisRound.Count );
		}
		ResetLevel();
	}

	// Plays the level again from the start, after the round's end has been shown for a moment.
	protected void DelayedReset()
	{
		// Only one reset can be pending. Calling again restarts the 1.5-second wait.
		CancelDelayedReset();
		_delayedReset = this.InSeconds( RESET_DELAY, () =>
		{
			// Cleared before ResetLevel, so its CancelDelayedReset does not stop the coroutine
			// that is running.
			_delayedReset = null;
			ResetLevel();
		} );
	}

	void CancelDelayedReset()
	{
		if ( _delayedReset != null )
		{
			StopCoroutine( _delayedReset );
			_delayedReset = null;
		}
	}

	protected void ResetLevel()
	{
		CancelDelayedReset();
		// Recording stops and the game is unpaused before the environment is rebuilt.
		gameplayManager.replayModule.Stop();
		gameplayManager.Resume();
		gameplayManager.ResetEnvironment( _userLevelData );
	}
	#endregion

	#region Destruction
	void OnEntityDidDestroy( LevelEntity entity )
	{
		var rabbitComponent = entity.GetComponent<RabbitComponent>();
		if ( rabbitComponent != null && rabbitComponent.isPlayerRabbit )
		{
			OnRabbitDestroyed( entity.destroyComponent.destroyer, rabbitComponent );
		}
		else
		{
			OnEntityDestroyed( entity );
		}
	}

	// The player's rabbit died: the round is lost.
	protected virtual void OnRabbitDestroyed( LevelEntity destroyer, RabbitComponent rabbitComponent )
	{
		var gameState = gameplayManager.gameState;
		// Only the local player's rabbit, and only its first death, ends the round.
		if ( rabbitComponent.entity != RabbitComponent.localPlayerEntity || gameState.HasEnded )
		{
			return;
		}
		gameState.End( RoundResult.EndResult.Lose, destroyer == null ? null : destroyer.tileObject );
		if ( !gameplayManager.isRoundActive )
		{
			gameplayManager.EndRound();
		}
	}

	protected virtual void OnEntityDestroyed( LevelEntity entity ) {}
	#endregion

	#region Pullout menu
	protected override void OnPulloutMenuWillDisplay()
	{
		base.OnPulloutMenuWillDisplay();
		// Pausing and resuming only apply once a round's state exists.
		if ( gameplayManager.gameState != null )
		{
			gameplayManager.Pause();
		}
	}

	protected override void OnPulloutMenuDismissed()
	{
		base.OnPulloutMenuDismissed();
		if ( gameplayManager.gameState != null )
		{
			gameplayManager.Resume();
		}
	}
	#endregion

	#region IGameplayManagerDelegate
	public virtual void OnEnvironmentSetUpComplete()
	{
		gameplayManager.controls.enabled = true;
		if ( eventSystem != null )
		{
			eventSystem.enabled = true;
		}
	}

	public virtual void OnEnvironmentSpawnComplete() {}

	public virtual void OnRoundStart() {}

	public virtual void OnRoundEnded( RoundResult roundResult )
	{
		switch ( roundResult.endResult )
		{
			case RoundResult.EndResult.Win:
			// A hint round counts as won. Quit and Skip reach neither handler.
			case RoundResult.EndResult.UseHint:
				OnRoundWon();
				break;
			case RoundResult.EndResult.Lose:
				OnRoundLost();
				break;
		}
	}

	public virtual void OnRoundWon() {}

	protected virtual void OnRoundLost()
	{
		// By default a loss replays the level after RESET_DELAY.
		DelayedReset();
	}
	#endregion

	#region IReplayLogicDelegate
	public virtual void ReplayDidComplete()
	{
		this.Log( "Replay complete" );
	}

	public virtual void ReplayDidFail( string message )
	{
		this.LogWarning( "Replay failed: " + message );
	}
	#endregion
}
