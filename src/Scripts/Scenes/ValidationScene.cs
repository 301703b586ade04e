/*
 * Scene where a built level is played to show it can be beaten before it is published. It fetches
 * builder item prices at start, records a replay of each attempt, and when a round is won with all
 * gold found it turns that replay into a hint inside a stored publish request. Campaign levels
 * publish straight through the level manager, other levels through a pullout page, and the save,
 * publish and unpublish callbacks keep the level, the builder context's definition hash and the
 * publish button state in step. The undo manager and level context survive only a move to
 * BuilderScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using I2.Loc;
using BravoNo;
using BravoNo.UI;
using BravoNo.Networking;

[RequireComponent(typeof(RemoteLevelManager),
                  typeof(RemoteBuilderItemManager))]
public class ValidationScene : GameplayScene, IModalDelegate, IHelpButtonListener {
    public GameObject undoManagerPrefab;

    RemoteLevelManager _levelManager;
    RemoteBuilderItemManager _builderItemManager;
    NotificationPanel _messagePanel;
    EditNamePanel _editNamePanel;
    PublishButton _publishButton;
    BuildButton _buildButton;
    BuilderContext _builderContext;

    /// <summary>
    /// Null until a qualifying win creates publishLevelRequest.
    /// </summary>
    public UserLevelReplay Hint => publishLevelRequest?.hint;
    public RemoteLevelManager.PublishLevelRequest publishLevelRequest { get; private set; } = null;

    /// <summary>
    /// The getters below look their target up on first access and cache it; the two manager
    /// components are present because of RequireComponent.
    /// </summary>
    public RemoteLevelManager levelManager {
        get {
            if (_levelManager == null) {
                _levelManager = GetComponent<RemoteLevelManager>();
            }
            return _levelManager;
        }
    }

    public RemoteBuilderItemManager builderItemManager {
        get {
            if (_builderItemManager == null) {
                _builderItemManager = GetComponent<RemoteBuilderItemManager>();
            }
            return _builderItemManager;
        }
    }

    public NotificationPanel messagePanel {
        get {
            if (_messagePanel == null) {
                _messagePanel = canvas.transform.Find("MessagePanel").GetComponent<NotificationPanel>();
            }
            return _messagePanel;
        }
    }

    public EditNamePanel editNamePanel {
        get {
            if (_editNamePanel == null) {
                _editNamePanel = GameObject.FindObjectOfType<EditNamePanel>();
            }
            return _editNamePanel;
        }
    }

    public PublishButton publishButton {
        get {
            if (_publishButton == null) {
                _publishButton = FindObjectOfType<PublishButton>();
            }
            return _publishButton;
        }
    }

    public BuildButton buildButton {
        get {
            if (_buildButton == null) {
                _buildButton = FindObjectOfType<BuildButton>();
            }
            return _buildButton;
        }
    }

    #region overrides

    protected override void Awake() {
        base.Awake();
        // Reuses an existing undo manager or creates one from the prefab; the as cast leaves
        // _builderContext null if its context is of another type.
        _builderContext = BuilderManager.CreateUndoManagerIfNeeded(undoManagerPrefab).context as BuilderContext;

        pulloutMenu.initialPageData = KRPageData.MyLevelsPageData;
    }

    protected override void Start() {
        base.Start();
        // Subscribed here and removed again in OnDestroy.
        SceneTransitioner.OnSceneWillTransition += OnSceneWillTransition;
        UpdateBuilderItems();
    }

    public override void LoadLevel(Level level, UserLevelData userLevelData, Replay replay = null) {
        base.LoadLevel(level, userLevelData, replay);
        editNamePanel.level = level;
        UpdatePublishStatus();
        UpdateLevelPriceText();
    }

    /// <summary>
    /// The price is recomputed from the level's object counts only when asked, which happens after
    /// fresh builder items arrive; otherwise the stored price is shown. Nothing happens while no
    /// level is loaded.
    /// </summary>
    void UpdateLevelPriceText(bool recalculatePrice = false) {
        if (level != null) {
            if (recalculatePrice) {
                level.price = BuilderContext.Instance.CalculatePrice(level.objectCountByName);
            }
            messagePanel.text.SetLocalizedParam("PRICE", level.price.ToString());
        }
    }

    public override void OnEnvironmentSetUpComplete() {
        base.OnEnvironmentSetUpComplete();
        // Recording starts only when no replay is playing, seeded with the run's random seed, so a
        // won attempt leaves a replay that can become the hint.
        if (!gameplayManager.replayModule.IsPlaying) {
            gameplayManager.replayModule.BeginRecording(gameplayManager.randomSeedUsed);
        }
    }

    public override void OnRoundWon() {
        base.OnRoundWon();

        // Only a win that found all gold counts: the success banner shows the first time only, the
        // touched ground ids are stored on the level, and the replay with its end result and gold
        // count becomes the hint of a new publish request. The environment is reset after every
        // win either way.
        if (gameplayManager.gameState.HasFoundAllGoldThisRound()) {
            if (!level.IsValidated) {
                notificationPanel.DisplaySuccess(ScriptLocalization.LEVEL_VALIDATED, 2.0f);
            }
            level.validatedGroundIds = gameplayManager.gameState.playerGroundIdsTouched.ToList();
            UserLevelReplay hint = new UserLevelReplay(gameplayManager.replayModule.replay, gameplayManager.gameState.roundResult.endResult, gameplayManager.gameState.goldIndexesFoundThisRound.Count);
            publishLevelRequest = new RemoteLevelManager.PublishLevelRequest {
                level = level,
                hint = hint
            };
            UpdatePublishStatus();
        }

        DelayedReset();
    }

    /// <summary>
    /// The activity view is dismissed in both outcomes and Completion runs after either, so a
    /// caller retrying after a price error is always called back.
    /// </summary>
    void UpdateBuilderItems(Action Completion = null) {
        canvas.DisplayActivityView();
        builderItemManager.GetBuilderItems(this, 
            (List<BuilderItem> builderItems, RemoteObjectManager.Error error, RequestStatus status) => {
                canvas.DismissActivityView();
                if (status == RequestStatus.Success) {
                    BuilderContext.Instance.UpdateBuilderItems(builderItems);
                    UpdateLevelPriceText(true);
                }
                else {
                    notificationPanel.DisplayError(error.message, 3.0f);
                }
                Completion?.Invoke();
            }
        );
    }

    /// <summary>
    /// The publish page receives the current request, which is still null before a qualifying win.
    /// </summary>
    protected override void OnPageContentLoaded(PulloutPageContent pageContent) {
        if (pageContent is PublishPageContent) {
            var publishPageContent = pageContent as PublishPageContent;
            publishPageContent.Configure(publishLevelRequest, OnLevelSaved, OnLevelPublished, OnBuilderItemPriceError);
        }
        else if (pageContent is MyLevelsPageContent) {
            var myLevels = pageContent as MyLevelsPageContent;
            myLevels.onLevelUnpublished.AddListener(OnLevelUnpublished);
        }
    }

    /// <summary>
    /// Prompts to save only when the builder context reports changes to the level definition and
    /// the My Levels page is showing.
    /// </summary>
    protected override void OnPulloutMenuDisplayed() {
        if (BuilderContext.Instance.HasChanges(gameplayManager.gameState.levelDefinition)
            && pulloutMenu.pulloutPage.pageContent is MyLevelsPageContent) {
                var myLevels = pulloutMenu.pulloutPage.pageContent as MyLevelsPageContent;
                myLevels.DisplaySaveChangesPrompt(level.name, PulloutSaveChangesAction);
        }
    }
    
    /// <summary>
    /// Records the current definition in the builder context, the same context HasChanges is asked
    /// when the pullout opens.
    /// </summary>
    void OnLevelSaved(Level savedLevel) {
        _builderContext.UpdateLevelDefinitionHash(gameplayManager.gameState.levelDefinition);
    }

    /// <summary>
    /// Replaces both the scene's level and the game state's level with the published one before the
    /// button is refreshed.
    /// </summary>
    void OnLevelPublished(Level publishedLevel) {
        _level = publishedLevel;
        gameplayManager.gameState.level = _level;
        _builderContext.UpdateLevelDefinitionHash(gameplayManager.gameState.levelDefinition);
        UpdatePublishStatus();
    }

    void OnBuilderItemPriceError(Action Completion) {
        UpdateBuilderItems(Completion);
    }

    /// <summary>
    /// Ignores unpublish events for other levels; a returned id replaces the local one, the publish
    /// time and sharing token are cleared, and the button state is refreshed.
    /// </summary>
    void OnLevelUnpublished(Level lightLevel, Level updates) {
        if(lightLevel.id == level.id) {
            if(updates.id != null) {
                level.id = updates.id;
            }
            level.publishedAt = null;
            level.sharingToken = null;
            UpdatePublishStatus();
        }

    }
    
    /// <summary>
    /// On success the action sheet is dismissed and the save recorded through OnLevelSaved; on
    /// failure the error is shown on the pullout page.
    /// </summary>
    void PulloutSaveChangesAction(PulloutActionSheet _actionSheet) {
        canvas.DisplayActivityView();
        levelManager.UpdateLevelContent(level, this,
            (bool success, RemoteObjectManager.Error error, RequestStatus status) => {
                canvas.DismissActivityView();
                PulloutPage page = pulloutMenu.pulloutPage;
                if (status == RequestStatus.Success) {
                    notificationPanel.DisplaySuccess(ScriptLocalization.LEVEL_SAVED, 2.0f);
                    page.DismissActionSheetAction()(_actionSheet);
                    OnLevelSaved(level);
                }
                else {
                    page.DisplayErrorText(error.message, status);
                }
            }
        );
    }
    #endregion

    #region public methods

    public void HelpButtonPressed() {
        GameObject tutorialModal = ModalFactory.CreateBuilderTutorialModal();
        Modal modal = ModalDisplayer.SceneInstance.DisplayModal(tutorialModal);
        modal.Delegate = this;
    }

    public void PublishButtonPressed() {
        if (level.isCampaign) {
            PublishLevel();
        }
        else {
            DisplayPulloutMenu(KRPageData.PublishPageData);
        }
    }

    void PublishLevel() {
        UICamera.DisplayActivityView();
        // On success, returned updates are merged into the level and the user's remaining gold is
        // taken from the response when present, before OnLevelPublished refreshes state.
        levelManager.PublishLevel(publishLevelRequest, this,
            (RemoteLevelManager.UpdateLevelResponse publishLevelResponse, RemoteObjectManager.Error error, RequestStatus status) => {
                UICamera.DismissActivityView();
                if (status == RequestStatus.Success) {
                    notificationPanel.DisplaySuccess(ScriptLocalization.LEVEL_PUBLISHED, 2.0f);
                    if (publishLevelResponse.updates != null) {
                        _level = _level.MergeWithJSON(publishLevelResponse.updates.ToJSON());
                    }
                    if (publishLevelResponse.userData != null) {
                        User.Current.userData.goldRemaining = publishLevelResponse.userData.goldRemaining;
                    }
                    OnLevelPublished(_level);
                }
                else {
                    notificationPanel.DisplayError(error.message, 3.0f);
                }
            }
        );
    }

    public void EditNameButtonPressed() {
        // Gameplay controls stay off while the name panel is open and come back when it is
        // dismissed.
        gameplayManager.controls.enabled = false;
        editNamePanel.Display();
        editNamePanel.onDismiss.AddListener(() => {
            gameplayManager.controls.enabled = true;
        });
    }

    /// <summary>
    /// Every call first resets the publish button to its default look and enables the build button,
    /// then applies one state: publishable (gold button, price message), published (disabled, build
    /// disabled, unpublish message) or neither (disabled, beat-to-publish message). CanPublish is
    /// checked before IsPublished.
    /// </summary>
    public void UpdatePublishStatus() {
        Text publishText = publishButton.GetComponentInChildren<Text>();
        publishText.SetLocalizedTerm("PUBLISH");
        publishText.color = AppInitializer.ColorPalette.altTextColor;
        publishButton.GetButton().MakePurpleDarkButton();
        buildButton.GetButton().interactable = true;

        string displayMessageTerm = null;
        if (level.CanPublish) {
            publishText.color = AppInitializer.ColorPalette.darkTextColor;
            publishButton.GetButton().MakeGoldButton();
            publishButton.gameObject.SetInteractable(true);
            displayMessageTerm = "LEVEL_PRICE_PARAM";
        }
        else if (level.IsPublished) {
            publishText.SetLocalizedTerm("PUBLISHED");
            publishButton.gameObject.SetInteractable(false);
            displayMessageTerm = "UNPUBLISH_TO_EDIT";
            buildButton.GetButton().interactable = false; //don't allow for edits while a level is published
        }
        else {
            publishButton.gameObject.SetInteractable(false);
            displayMessageTerm = "BEAT_TO_PUBLISH";
        }

        // Every branch above sets a term, so the message panel ends up shown.
        messagePanel.gameObject.SetActive(displayMessageTerm != null);
        if (displayMessageTerm != null) {
            messagePanel.localizedTextKey = displayMessageTerm;
        }
    }
    #endregion

    #region IModalDelegate

    void IModalDelegate.CloseButtonPressed(Modal modal) {
        ModalDisplayer.SceneInstance.DismissModal();
    }

    void IModalDelegate.ActionButtonPressed(Modal modal) {

    }

    #endregion

    public void BPressed() {
        // Build mode needs the command key held, except in the editor, where any press works.
        if (InputExtensions.IsCommandPressed() || Application.isEditor) {
            buildButton.BeginBuildMode();
        }
    }

    void OnSceneWillTransition(string toSceneName) {
        // Only a move to BuilderScene keeps the undo manager and the cached level context.
        if (toSceneName != "BuilderScene") {
            BuilderManager.DestroyUndoManager();
            LevelContext.Update(null); //if we are navigating to a different level, remove the cached context
        }
    }

    void OnDestroy() {
        SceneTransitioner.OnSceneWillTransition -= OnSceneWillTransition;
    }
}
