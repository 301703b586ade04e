using System;
using System.Collections.Generic;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using UnityEngine;

// Plays a community level (and, through CampaignPlayScene, a campaign level): records the player's progress
// on the server, shows the win modal (rating, tip, retry, next, home), skips, and plays the level's hint.
[RequireComponent( typeof( RemoteUserLevelDataManager ), typeof( RemoteInventoryManager ), typeof( RemoteLevelManager ) )]
public class CommunityPlayScene : GameplayScene, ISkippableGameplay, INeedAHintNotificationPanelDelegate
{
	/// <summary>
	/// Seconds between a won round and the win modal.
	/// </summary>
	public const float WIN_MODAL_DELAY = 1f;

	// The level's hint replay once the server handed it out, so that it plays again without a request.
	[NonSerialized]
	public UserLevelReplay fetchedHint;

	/// <summary>
	/// Read-only here. It is replaced only by the server's copy after a successful save.
	/// </summary>
	public UserLevelData userLevelData => _userLevelData;

	private RemoteUserLevelDataManager _userLevelDataManager;
	public RemoteUserLevelDataManager userLevelDataManager
	{
		get
		{
			if ( _userLevelDataManager == null )
			{
				_userLevelDataManager = GetComponent<RemoteUserLevelDataManager>();
			}
			return _userLevelDataManager;
		}
	}

	private RemoteInventoryManager _inventoryManager;
	public RemoteInventoryManager inventoryManager
	{
		get
		{
			if ( _inventoryManager == null )
			{
				_inventoryManager = GetComponent<RemoteInventoryManager>();
			}
			return _inventoryManager;
		}
	}

	private RemoteLevelManager _levelManager;
	public RemoteLevelManager levelManager
	{
		get
		{
			if ( _levelManager == null )
			{
				_levelManager = GetComponent<RemoteLevelManager>();
			}
			return _levelManager;
		}
	}

	private WinLevelModal _winLevelModal;

	// The rounds played here go to the server as a session when the scene is left (spectated by others).
	protected override void Awake()
	{
		base.Awake();
		gameplayManager.replayModule.createSessionEnabled = true;
	}

	#region Level
	public override void LoadLevel( Level level, UserLevelData userLevelData, Replay replay = null )
	{
		base.LoadLevel( level, userLevelData, replay );
		// A scene without a LevelIntroBanner simply skips it.
		var banner = FindObjectOfType<LevelIntroBanner>();
		if ( banner != null )
		{
			banner.Configure( level );
		}
	}

	protected virtual void LoadNextLevel()
	{
		canvas.DisplayActivityView();
		// On success the scene transitions, so the activity view is left up. Only the failure path
		// dismisses it.
		levelManager.QuickplayLevel( this, ( RemoteLevelManager.PlayLevelResponse response, RemoteObjectManager.Error error, RequestStatus status ) =>
		{
			if ( status == RequestStatus.Success )
			{
				SceneTransitioner.TransitionToCommunityGameplayScene( response );
			}
			else
			{
				canvas.DismissActivityView();
				notificationPanel.DisplayError( error.message );
			}
		} );
	}

	// Saves the given properties of the player's data for this level.
	void UpdateUserLevelData( List<string> propertyNames, Action Completion = null )
	{
		// On success the server's copy replaces the local data. On failure the local edits stay
		// and an error shows. Completion runs in both cases.
		userLevelDataManager.UpdateUserLevelData( _userLevelData, propertyNames, this, ( UserLevelData updated, RemoteObjectManager.Error error, RequestStatus status ) =>
		{
			if ( status == RequestStatus.Success )
			{
				OnUserLevelDataUpdatedRemotely( updated );
			}
			else
			{
				notificationPanel.DisplayError( error.message );
			}
			Completion?.Invoke();
		} );
	}

	protected virtual void OnUserLevelDataUpdatedRemotely( UserLevelData userLevelData )
	{
		_userLevelData = userLevelData;
	}
	#endregion

	#region Round
	public override void OnRoundWon()
	{
		base.OnRoundWon();
		if ( _userLevelData != null )
		{
			_userLevelData.goldFoundMask = gameplayManager.gameState.GoldFoundMask();
			// wonAt keeps the time of the first win. Later wins only send it again.
			_userLevelData.wonAt = _userLevelData.wonAt ?? DateTime.UtcNow;
			UpdateUserLevelData( new List<string> { "goldFoundMask", "wonAt" } );
		}
		// The modal shows even when there is no user level data to save.
		this.InSeconds( WIN_MODAL_DELAY, () => DisplayWinLevelModal() );
	}

	protected override void OnRoundLost()
	{
		base.OnRoundLost();
		if ( ShouldDisplayHintNotification() )
		{
			var panel = FindObjectOfType<NeedAHintNotificationPanel>();
			if ( panel != null )
			{
				panel.Delegate = this;
				panel.Display();
			}
		}
	}

	public bool ShouldDisplayHintNotification()
	{
		var gameState = gameplayManager.gameState;
		// The hint is offered only if: the level has one; no replay is playing; no hint was used
		// this round or earlier on the level; fewer than three golds were found; and the attempt
		// has reached the level's threshold. For example, with a threshold of 3 it first appears
		// on attempt 3.
		return level.hasHint
			&& !gameplayManager.replayModule.IsPlaying
			&& !gameState.roundResult.hintUsed
			&& ( _userLevelData == null || _userLevelData.hintUsedAt == null )
			&& gameState.goldIndexesFound.Count < 3
			&& gameState.roundResult.attempt >= level.hintNotificationAttempt;
	}
	#endregion

	#region Win modal
	public Modal DisplayWinLevelModal()
	{
		var modalObject = ModalFactory.CreateWinLevelModal();
		_winLevelModal = modalObject.GetComponent<WinLevelModal>();
		_winLevelModal.Configure( level, _userLevelData, OnRetryButtonPressed, OnNextButtonPressed, OnHomeButtonPressed );
		return ModalDisplayer.SceneInstance.DisplayModal( modalObject );
	}

	public void DismissWinLevelModal()
	{
		if ( _winLevelModal != null )
		{
			// Cleared before dismissing, so a second call dismisses nothing.
			_winLevelModal = null;
			ModalDisplayer.SceneInstance.DismissModal();
		}
	}

	// The rating and the tip chosen on the win modal go to the server; a builder is tipped once.
	void SubmitRatingAndTip()
	{
		// Nothing is sent once the modal is gone or there is no data to save.
		if ( _winLevelModal == null || _userLevelData == null )
		{
			return;
		}
		var propertyNames = new List<string>();
		int rating = _winLevelModal.CurrentRating();
		// The rating is sent only when it changed.
		if ( rating != _userLevelData.rating )
		{
			_userLevelData.rating = rating;
			propertyNames.Add( "rating" );
		}
		int? tip = _winLevelModal.CurrentBuilderTip();
		// A builder is tipped only once. The gold is deducted locally at once, before the server
		// answers.
		if ( _userLevelData.builderTip == null && tip.HasValue )
		{
			_userLevelData.builderTip = tip;
			User.Current.userData.goldRemaining -= tip.Value;
			propertyNames.Add( "builderTip" );
		}
		if ( propertyNames.Count > 0 )
		{
			UpdateUserLevelData( propertyNames );
		}
	}

	public void OnRetryButtonPressed()
	{
		// Submitting has to come before dismissing, since it reads the rating and tip from the
		// modal.
		SubmitRatingAndTip();
		DismissWinLevelModal();
		ResetLevel();
	}

	public void OnNextButtonPressed()
	{
		SubmitRatingAndTip();
		LoadNextLevel();
	}

	public void OnHomeButtonPressed()
	{
		SubmitRatingAndTip();
		SceneTransitioner.TransitionToMasterLevelScene();
	}
	#endregion

	#region ISkippableGameplay
	public void SkipButtonPressed()
	{
		var gameState = gameplayManager.gameState;
		// Once the round has ended, a skip is ignored, so the round never ends twice.
		if ( gameState == null || gameState.HasEnded )
		{
			return;
		}
		gameState.End( RoundResult.EndResult.Skip );
		gameplayManager.EndRound();
		if ( _userLevelData == null )
		{
			LoadNextLevel();
			return;
		}
		_userLevelData.skippedAt = DateTime.UtcNow;
		UpdateUserLevelData( new List<string> { "skippedAt" }, LoadNextLevel );
	}
	#endregion

	#region Hint
	public void HintButtonPressed()
	{
		if ( fetchedHint != null )
		{
			PlayHint( fetchedHint );
		}
		else if ( _userLevelData != null && _userLevelData.hintUsedAt != null )
		{
			// Already paid for on this level: no hint is spent.
			FetchAndPlayHint();
		}
		else
		{
			canvas.DisplayActivityView();
			// The inventory is refreshed from the server first. With hints left, a confirmation
			// modal appears; with none, the hint store opens.
			inventoryManager.GetInventory( this, ( Inventory inventory, RemoteObjectManager.Error error, RequestStatus status ) =>
			{
				canvas.DismissActivityView();
				if ( status != RequestStatus.Success )
				{
					notificationPanel.DisplayError( error.message );
					return;
				}
				User.Current.userData.inventory = inventory;
				if ( inventory.hintsRemaining > 0 )
				{
					DisplayUseHintModal();
				}
				else
				{
					DisplayPulloutMenu( KRPageData.HintStorePageData );
				}
			} );
		}
	}

	void DisplayUseHintModal()
	{
		var modal = ModalDisplayer.SceneInstance.DisplayModal( ModalFactory.CreateUseHintModal() );
		modal.onCloseButtonPressed.AddListener( () => ModalDisplayer.SceneInstance.DismissModal() );
		modal.onActionButtonPressed.AddListener( () =>
		{
			ModalDisplayer.SceneInstance.DismissModal();
			FetchAndPlayHint();
		} );
	}

	// Asks the server for the level's hint; the first time on a level it spends one of the player's hints.
	void FetchAndPlayHint()
	{
		// Decided before the request, because the callback sets hintUsedAt.
		bool spendsHint = _userLevelData == null || _userLevelData.hintUsedAt == null;
		// Gameplay stays paused while waiting. On failure it resumes.
		gameplayManager.Pause();
		canvas.DisplayActivityView();
		inventoryManager.UseHint( level, this, ( UserLevelReplay hint, RemoteObjectManager.Error error, RequestStatus status ) =>
		{
			canvas.DismissActivityView();
			if ( status != RequestStatus.Success )
			{
				gameplayManager.Resume();
				notificationPanel.DisplayError( error.message );
				return;
			}
			if ( spendsHint && User.Current.userData.inventory != null )
			{
				// The local count drops only if an inventory was loaded, and only for the first
				// hint on this level.
				User.Current.userData.inventory.hintsRemaining--;
			}
			if ( _userLevelData != null )
			{
				// Keeps the time of the first use. It is set locally and is not sent to the server
				// here.
				_userLevelData.hintUsedAt = _userLevelData.hintUsedAt ?? DateTime.UtcNow;
			}
			fetchedHint = hint;
			PlayHint( hint );
		} );
	}

	void PlayHint( UserLevelReplay hint )
	{
		gameplayManager.hintModule.StartHint( _userLevelData, hint.Replay );
	}
	#endregion

	#region INeedAHintNotificationPanelDelegate
	void INeedAHintNotificationPanelDelegate.HintNotificationButtonPressed( NeedAHintNotificationPanel panel )
	{
		// The panel goes first, so the hint flow can open its own modal.
		panel.Dismiss();
		HintButtonPressed();
	}

	void INeedAHintNotificationPanelDelegate.HintNotificationCancelPressed( NeedAHintNotificationPanel panel )
	{
		panel.Dismiss();
	}
	#endregion
}
