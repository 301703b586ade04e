/*
 * Controls the level builder scene. LoadLevel binds an unpublished level, builds its environment
 * and turns on the toolbox input that Awake turned off. Start subscribes to undo-manager updates
 * and scene transitions, then fetches builder items remotely and marks the scene ready when that
 * request returns, whether it succeeded or failed. Save, Play and the pullout save prompt all go
 * through FinalizeLevelDefinition, which validates placed entities and writes the JSON definition
 * and entity counts into the level first. Price display changes are deferred to Update through a
 * dirty flag, and most UI references are looked up once and then cached.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using System;
using System.Linq;
using BravoNo;
using BravoNo.UI;

/// <summary>
/// The three remote managers are read with GetComponent on this object, so requiring them keeps
/// those getters from returning null.
/// </summary>
[RequireComponent(typeof(RemoteLevelManager), typeof(RemoteBuilderItemManager), typeof(RemoteUserDataManager))]
public class BuilderScene : PulloutMenuScene, IModalDelegate, IHelpButtonListener, ISceneReadyProvider
{

	/// <summary>
	/// When false, Start clears the required-entity lists, and debug builds skip validation
	/// entirely.
	/// </summary>
	[HideInInspector]
	public bool validatesLevel;
	/// <summary>
	/// Set only by LoadLevel and null before it, which is why several methods check level before
	/// using it.
	/// </summary>
	public Level level { get; private set; }

	NotificationPanel _notificationPanel;
	/// <summary>
	/// Found by child name on the UI canvas on first read, then cached; Unity's null check also
	/// triggers a new lookup if the cached panel was destroyed.
	/// </summary>
	public NotificationPanel notificationPanel
	{
		get
		{
			if (_notificationPanel == null)
			{
				_notificationPanel = UICamera.canvas.transform.Find("NotificationPanel").GetComponent<NotificationPanel>();
			}
			return _notificationPanel;
		}
	}

	NotificationPanel _messagePanel;
	/// <summary>
	/// Update writes the level price into this panel's PRICE parameter.
	/// </summary>
	public NotificationPanel messagePanel
	{
		get
		{
			if (_messagePanel == null)
			{
				_messagePanel = UICamera.canvas.transform.Find("MessagePanel").GetComponent<NotificationPanel>();
			}
			return _messagePanel;
		}
	}

	private UnityEngine.UI.Text _levelPriceText;
	public UnityEngine.UI.Text levelPriceText
	{
		get
		{
			if (_levelPriceText == null)
			{
				_levelPriceText = UICamera.canvas.transform.Find("LevelPriceText").GetComponent<UnityEngine.UI.Text>();
			}
			return _levelPriceText;
		}
	}

	EditNamePanel _editNamePanel;
	/// <summary>
	/// The first instance of each FindObjectOfType getter found in the loaded scene is cached.
	/// </summary>
	public EditNamePanel editNamePanel
	{
		get
		{
			if (_editNamePanel == null)
			{
				_editNamePanel = FindObjectOfType<EditNamePanel>();
			}
			return _editNamePanel;
		}
	}

	BuilderManager _builderManager;
	public BuilderManager builderManager
	{
		get
		{
			if (_builderManager == null)
			{
				_builderManager = FindObjectOfType<BuilderManager>();
			}
			return _builderManager;
		}
	}

	private RemoteUserDataManager _userDataManager;
	/// <summary>
	/// Guaranteed present by RequireComponent, so the lookup happens once.
	/// </summary>
	public RemoteUserDataManager userDataManager
	{
		get
		{
			if (_userDataManager == null)
			{
				_userDataManager = GetComponent<RemoteUserDataManager>();
			}
			return _userDataManager;
		}
	}

	private RemoteLevelManager _levelManager;
	public RemoteLevelManager levelManager
	{
		get
		{
			if (_levelManager == null)
			{
				_levelManager = GetComponent<RemoteLevelManager>();
			}
			return _levelManager;
		}
	}

	private RemoteBuilderItemManager _builderItemManager;
	public RemoteBuilderItemManager builderItemManager
	{
		get
		{
			if (_builderItemManager == null)
			{
				_builderItemManager = GetComponent<RemoteBuilderItemManager>();
			}
			return _builderItemManager;
		}
	}

	private RedoButton _redoButton;
	public RedoButton redoButton
	{
		get
		{
			if (_redoButton == null)
			{
				_redoButton = FindObjectOfType<RedoButton>();
			}
			return _redoButton;
		}
	}

	private UndoButton _undoButton;
	public UndoButton undoButton
	{
		get
		{
			if (_undoButton == null)
			{
				_undoButton = FindObjectOfType<UndoButton>();
			}
			return _undoButton;
		}
	}

	private EraseToggle _eraseToggle;
	public EraseToggle eraseToggle
	{
		get
		{
			if (_eraseToggle == null)
			{
				_eraseToggle = FindObjectOfType<EraseToggle>();
			}
			return _eraseToggle;
		}
	}

	private SaveButton _saveButton;
	public SaveButton saveButton
	{
		get
		{
			if (_saveButton == null)
			{
				_saveButton = FindObjectOfType<SaveButton>();
			}
			return _saveButton;
		}
	}

	private PlayButton _playButton;
	public PlayButton playButton
	{
		get
		{
			if (_playButton == null)
			{
				_playButton = FindObjectOfType<PlayButton>();
			}
			return _playButton;
		}
	}

	/// <summary>
	/// Set true only inside the builder-item request callback, on success or failure.
	/// </summary>
	bool _isSceneReady;
	bool ISceneReadyProvider.IsSceneReady()
	{
		return _isSceneReady;
	}

	#region Unity Lifecycle

	protected override void Awake()
	{
		base.Awake();
		pulloutMenu.initialPageData = KRPageData.MyLevelsPageData;
		// Kept off until LoadLevel supplies a level, so toolbox input does nothing without one.
		builderManager.mainToolbox.entityToolbox.inputListener.enabled = false;
	}

	/// <summary>
	/// Precondition: the level must be unpublished; a published level throws before any state
	/// changes.
	/// </summary>
	public void LoadLevel(Level level)
	{
		if (level.IsPublished)
		{
			throw new Exception("Attempting to edit a published level!");
		}

		LevelContext.Update(level, true);
		this.level = level;

		builderManager.CreateEnvironment(level);
		editNamePanel.level = level;
		UpdatePlayButtonHighlight();

		// This listener only marks the price text dirty; it does not recalculate the price. The
		// recalculating call follows on the next line and runs again after builder items load.
		builderManager.entityPlacer.onEntityCountUpdated.AddListener((a, b) => { UpdateLevelPriceText(); });
		UpdateLevelPriceText(true);
		builderManager.mainToolbox.entityToolbox.inputListener.enabled = true;

	}

	protected override void Start()
	{
		base.Start();
		SceneTransitioner.OnSceneWillTransition += OnSceneWillTransition;
		builderManager.undoManager.onUpdate += OnUndoManagerUpdate;
		// Sets the initial button states before any undo event arrives.
		UpdateUndoRedoButtons(builderManager.undoManager);

		// With validation off, the required names are emptied, so the set comparison in
		// ValidationError has nothing to require.
		if (!validatesLevel)
		{
			builderManager.requiredEntityNames.Clear();
			builderManager.requiredEntities = new LevelEntity[0];
		}

		DisplayTutorialIfNeeded();
		UpdateBuilderItems();
	}

	[SerializeField]
	private bool _isLevelPriceDirty = false;

	/// <summary>
	/// Writes the price at most once per frame, however many count changes marked it dirty. For
	/// example, three placements in one frame produce one SetLocalizedParam call.
	/// </summary>
	void Update()
	{
		if (_isLevelPriceDirty)
		{
			_isLevelPriceDirty = false;
			messagePanel.text.SetLocalizedParam("PRICE", "" + level.price);
		}
	}

	#endregion

	protected override void OnPulloutMenuDisplayed()
	{
		// Prompts only when there are unsaved changes and the pullout is showing My Levels
		// content.
		if (HasChanges() && pulloutMenu.pulloutPage.pageContent is MyLevelsPageContent)
		{
			MyLevelsPageContent content = pulloutMenu.pulloutPage.pageContent as MyLevelsPageContent;
			content.DisplaySaveChangesPrompt(level.name, PulloutSaveChangesAction);
		}
	}

	private void PulloutSaveChangesAction(PulloutActionSheet _actionSheet)
	{
		// If validation fails, the pullout is dismissed, leaving the builder visible where
		// FinalizeLevelDefinition has shown the error. On a failed save, the action sheet stays
		// open and the error shows for 3 seconds.
		if (FinalizeLevelDefinition())
		{
			SaveLevelRemotely((success, error, status) =>
			{
				var pulloutPage = pulloutMenu.pulloutPage;
				if (status == BravoNo.Networking.RequestStatus.Success)
				{
					pulloutPage.DismissActionSheetAction().Invoke(_actionSheet);
				}
				else
				{
					pulloutPage.DisplayErrorText(error.message, status, 3f);
				}
			});
		}
		else
		{
			DismissPulloutMenu();
		}
	}

	void UpdateUndoRedoButtons(UndoManager undoManager)
	{
		undoButton.gameObject.SetInteractable(undoManager.CanUndo());
		redoButton.gameObject.SetInteractable(undoManager.CanRedo());
		// Save is enabled only while the definition differs from what BuilderContext last
		// recorded.
		saveButton.gameObject.SetInteractable(HasChanges());
	}

	/// <summary>
	/// SaveLevelRemotely updates BuilderContext's stored hash on success, which makes this return
	/// false until the next edit.
	/// </summary>
	public bool HasChanges()
	{
		return BuilderContext.Instance.HasChanges(builderManager.levelDefinition);
	}

	private void DisplayTutorialIfNeeded()
	{
		// Runs only for confirmed users who have not seen the tutorial. The flag is set locally
		// first and pushed remotely with null callbacks, so a failed update is not reported here.
		if (User.Current.IsConfirmed && !User.Current.userData.hasSeenBuilderTutorial)
		{
			User.Current.userData.hasSeenBuilderTutorial = true;
			userDataManager.UpdateUserData("hasSeenBuilderTutorial", null, null);
			HelpButtonPressed();
		}
	}

	private void UpdateBuilderItems()
	{
		UICamera.DisplayActivityView();
		// The activity view stays up until the callback. On success, the item catalog is replaced,
		// the toolbox is refreshed and the price is recalculated against the new item data.
		builderItemManager.GetCachedBuilderItems(this, (builderItems, error, status) =>
		{
			UICamera.DismissActivityView();
			if (status == BravoNo.Networking.RequestStatus.Success)
			{
				BuilderContext.Instance.UpdateBuilderItems(builderItems);
				builderManager.EndEditing();
				builderManager.mainToolbox.entityToolbox.Refresh();
				UpdateLevelPriceText(true);
			}
			else
			{
				notificationPanel.DisplayError(error.message, 3f);
			}
			_isSceneReady = true;
		});
	}

	/// <summary>
	/// Does nothing before LoadLevel. When recalculating, the price comes from the per-name entity
	/// counts; either way, the displayed text changes on the next Update.
	/// </summary>
	private void UpdateLevelPriceText(bool recalculatePrice = false)
	{
		if (level != null)
		{
			if (recalculatePrice)
			{
				level.price = BuilderContext.Instance.CalculatePrice(builderManager.entityPlacer.countByEntityName);
			}
			_isLevelPriceDirty = true;
		}
	}

	/// <summary>
	/// Returns false on the first validation error and leaves the level's JSON and counts
	/// untouched. On success, tiles are sorted before serialization.
	/// </summary>
	public bool FinalizeLevelDefinition()
	{
		builderManager.EndEditing();
		var validationError = ValidationError();
		if (validationError != null)
		{
			this.LogError(validationError.errorMessage.ToErrorText());
			notificationPanel.DisplayError(validationError.errorMessage);
			if (validationError.entity != null)
			{
				builderManager.MoveCameraTo(validationError.entity.WorldCenter());
				// Blinks three times, each cycle 0.1 s in the error colour and 0.1 s in white,
				// which is 0.6 s in total.
				StartCoroutine(BlinkRoutine(validationError.entity, Color.white, AppInitializer.ColorPalette.errorColor, 3, 0.1f));
			}
			return false;
		}
		builderManager.levelDefinition.SortTiles();
		level.jsonDefinition = builderManager.levelDefinition.ToJSON();
		level.objectCountByName = builderManager.entityPlacer.countByEntityName.Clone();
		return true;
	}

	/// <summary>
	/// Always ends on the from colour, so the entity is left white after a validation blink.
	/// </summary>
	IEnumerator BlinkRoutine(LevelEntity entity, Color from, Color to, int times, float interval)
	{
		for (int i = 0; i < times; i++)
		{
			entity.SetColor(to);
			yield return new WaitForSeconds(interval);
			entity.SetColor(from);
			yield return new WaitForSeconds(interval);
		}
	}

	private BuilderValidationError ValidationError()
	{
		// Only debug builds with validation off skip checks. Release builds always run them,
		// although Start has already emptied the required names when validation is off.
		if (Debug.isDebugBuild && !validatesLevel)
		{
			return null;
		}

		var entityNames = new HashSet<string>();
		// The first error from any IBuilderValidatable component wins, in enumeration order.
		// Entities missing from the environment skip component checks but still count toward
		// required names.
		foreach (var entityData in builderManager.levelDefinition.TileObjectEnumerator())
		{
			var entity = builderManager.environment.EntityWithObjectId(entityData.id);
			if (entity != null)
			{
				foreach (var validatable in entity.GetComponents<IBuilderValidatable>())
				{
					var error = validatable.ValidationError();
					if (error != null)
					{
						return error;
					}
				}
			}
			if (builderManager.requiredEntityNames.Contains(entityData.name))
			{
				entityNames.Add(entityData.name);
			}
		}

		// entityNames only ever holds required names, so the sets are equal exactly when every
		// required name is placed. For example, required {gold, door} with only gold placed gives
		// diff {door}, and the message names door.
		if (!entityNames.SetEquals(builderManager.requiredEntityNames))
		{
			var diffNames = builderManager.requiredEntityNames.Except(entityNames);

			var name = diffNames.First();
			var param = I2.Loc.LocalizationManager.GetTranslation("Entities/" + name);
			this.SetLocalizedParam("OBJECT_NAME", param);

			// The last two arguments apply parameters with this GameObject as the local root, so
			// the OBJECT_NAME value set just above is substituted.
			var errorMessage = I2.Loc.LocalizationManager.GetTranslation("Errors/OBJECT_MISSING", true, 0, true, true, gameObject);
			return new BuilderValidationError(errorMessage);
		}

		return null;
	}

	public void UpdatePlayButtonHighlight()
	{
		// Highlighted only when exactly 3 entities named "gold" are placed; 2 or 4 give the purple
		// style.
		SetPlayButtonHighlighted(builderManager.entityPlacer.EntityCount("gold") == 3);
	}

	void SetPlayButtonHighlighted(bool highlight)
	{
		if (highlight)
		{
			playButton.buttonImage.GetButton().MakeGoldButton();
		}
		else
		{
			playButton.buttonImage.GetButton().MakePurpleDarkButton();
		}

		var dark = AppInitializer.ColorPalette.altTextColor;
		var light = AppInitializer.ColorPalette.lightBackgroundColor;
		playButton.iconImage.color = highlight ? light : dark;
		// Copying the icon colour into interactableColor makes OnInteractableColor restore the
		// same colour the highlight chose.
		playButton.buttonImage.GetComponent<OnInteractableColor>().interactableColor = playButton.iconImage.color;
	}

	/// <summary>
	/// Button states refresh on every undo-manager update. Sprite, invalidation and highlight work
	/// waits until a level is loaded.
	/// </summary>
	void OnUndoManagerUpdate(UndoManager undoManager, UndoableOperation operation)
	{
		UpdateUndoRedoButtons(undoManager);
		if (level != null)
		{
			(operation as BuilderOperation).UpdateAffectedTilesetSprites();
			level.Invalidate();
			UpdatePlayButtonHighlight();
		}
	}

	#region Input Actions

	public void HelpButtonPressed()
	{
		var modal = ModalDisplayer.SceneInstance.DisplayModal(ModalFactory.CreateBuilderTutorialModal());
		// With this scene as delegate, the modal's close button dismisses it through
		// CloseButtonPressed.
		modal.Delegate = this;
	}

	public void UndoButtonPressed()
	{
		builderManager.EndEditing();
		builderManager.undoManager.Undo();
	}

	public void RedoButtonPressed()
	{
		builderManager.EndEditing();
		builderManager.undoManager.Redo();
	}

	public void EraseButtonChanged()
	{
		UnityEngine.UI.Toggle toggle = eraseToggle.toggle;
		// Swaps between the erase listener and the move-and-edit listener. The active one stops
		// immediately, and the other starts at end of frame through OnEndOfFrame.
		if (toggle.isOn)
		{
			builderManager.EndEditing();
			builderManager.moveAndEditInputListener.StopListening();
			eraseToggle.eraseModeInputListener.level = level;
			this.OnEndOfFrame(eraseToggle.eraseModeInputListener.StartListening);
		}
		else
		{
			eraseToggle.eraseModeInputListener.StopListening();
			this.OnEndOfFrame(builderManager.moveAndEditInputListener.StartListening);
		}
	}

	public void SaveButtonPressed()
	{
		if (FinalizeLevelDefinition())
		{
			SaveLevelRemotely();
		}
	}

	/// <summary>
	/// Completion is optional and runs after the local success or error handling, on both outcomes.
	/// On success, the stored hash is updated, so HasChanges turns false and Save is disabled.
	/// </summary>
	void SaveLevelRemotely(Action<bool, RemoteObjectManager.Error, BravoNo.Networking.RequestStatus> Completion = null)
	{
		if (HasChanges())
		{
			level.Invalidate();
		}

		UICamera.DisplayActivityView();
		levelManager.UpdateLevelContent(level, this, (success, error, status) =>
		{
			UICamera.DismissActivityView();
			if (status == BravoNo.Networking.RequestStatus.Success)
			{
				notificationPanel.DisplaySuccess(ScriptLocalization.LEVEL_SAVED, 2.0f);
				BuilderContext.Instance.UpdateLevelDefinitionHash(builderManager.levelDefinition);
				saveButton.gameObject.SetInteractable(false);
				UpdatePlayButtonHighlight();
			}
			else
			{
				notificationPanel.DisplayError(error.message, 3f);
			}
			Completion?.Invoke(success, error, status);
		});
	}

	public void PlayButtonPressed()
	{
		if (FinalizeLevelDefinition())
		{
			// Turns off keyboard shortcuts on this object before the transition to the validation
			// scene starts.
			GetComponent<OnKeyDownActions>().enabled = false;
			SceneTransitioner.TransitionToValidationScene(level);
		}
	}

	#endregion

	#region IModalDelegate

	void IModalDelegate.CloseButtonPressed(Modal modal)
	{
		ModalDisplayer.SceneInstance.DismissModal();
	}

	void IModalDelegate.ActionButtonPressed(Modal modal)
	{
	}

	#endregion

	#region Keyboard

	/// <summary>
	/// Handles only the first matching case per press: positional editor, then linked-objects
	/// editor, then tile editor, then an entity move in progress, otherwise the pullout toggle.
	/// </summary>
	public override void EscPressed()
	{
		if (builderManager.positionalMovementEditor.IsEditing)
		{
			builderManager.positionalMovementEditor.EndEditing();
		}
		else if (builderManager.linkedObjectsEditor.IsEditing)
		{
			builderManager.linkedObjectsEditor.EndEditing();
		}
		else if (builderManager.tileEditor.IsEditing)
		{
			builderManager.EndEditing();
		}
		else if (builderManager.entityMover.IsMoving)
		{
			builderManager.entityMover.CancelMove();
		}
		else
		{
			TogglePulloutMenuDisplay();
		}
	}

	public void ZPressed()
	{
		// Command+Z undoes and Command+Shift+Z redoes, each only when the undo manager allows it.
		if (InputExtensions.IsCommandPressed())
		{
			if (InputExtensions.IsShiftPressed())
			{
				if (builderManager.undoManager.CanRedo())
				{
					RedoButtonPressed();
				}
			}
			else
			{
				if (builderManager.undoManager.CanUndo())
				{
					UndoButtonPressed();
				}
			}
		}
	}

	public void SPressed()
	{
		if (InputExtensions.IsCommandPressed() && HasChanges())
		{
			SaveButtonPressed();
		}
	}

	public void PPressed()
	{
		// In the editor, P alone starts play without the command key.
		if (InputExtensions.IsCommandPressed() || Application.isEditor)
		{
			PlayButtonPressed();
		}
	}

	#endregion

	/// <summary>
	/// Serializes the current definition into the level without validating it. Undo history and
	/// level context are torn down unless the destination is ValidationScene, so they survive a
	/// trip there.
	/// </summary>
	private void OnSceneWillTransition(string toSceneName)
	{
		if (level != null)
		{
			level.jsonDefinition = builderManager.levelDefinition.ToJSON();
		}
		if (toSceneName != "ValidationScene")
		{
			BuilderManager.DestroyUndoManager();
			LevelContext.Update(null, false);
		}
	}

	/// <summary>
	/// Removes both subscriptions added in Start.
	/// </summary>
	private new void OnDestroy()
	{
		_builderManager.undoManager.onUpdate -= OnUndoManagerUpdate;
		SceneTransitioner.OnSceneWillTransition -= OnSceneWillTransition;
	}
}
