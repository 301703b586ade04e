/*
 * Runs the hub level the game opens into. It loads an encrypted level resource, builds its
 * environment, and turns four named holes into doors to the campaign, community levels, spectating
 * and the level builder. The rabbit's tile is picked once at load and added again whenever the
 * rabbit is destroyed, so play in the hub never ends. A completed login starts a PlayFab login,
 * then fetches and caches campaign data, and enables the signed-in pullout pages only once that
 * data is cached. Each hole handler first checks that the user is confirmed; when not signed in or
 * a request fails, it shows an error and walks the rabbit back out of the hole.
 */
using System.Collections.Generic;
using UnityEngine;
using BravoNo;
using KR2.Networking;
using BravoNo.UI;
using I2.Loc;
using Newtonsoft.Json;
using Spine.Unity;
using UnityEngine.Events;
using Networking = BravoNo.Networking;

/// <summary>
/// These attributes make the lazy GetComponent lookups in the properties below always find a
/// manager on this same GameObject.
/// </summary>
[RequireComponent(typeof(RemoteCampaignManager))]
[RequireComponent(typeof(RemoteUserDataManager), typeof(RemoteLevelManager), typeof(RemoteBuilderItemManager))]
public class MasterLevelScene : GameplayScene, ISceneReadyProvider
{
    /// <summary>
    /// Static, so it outlives this scene instance: the tutorial graphic appears on the first Start
    /// of this scene while the field keeps its value, and not on later loads.
    /// </summary>
    private static bool HasSeenTutorial = false;
    private RemoteCampaignManager _campaignManager;
    /// <summary>
    /// The manager is looked up on first access and cached; the three properties below follow the
    /// same lazy pattern.
    /// </summary>
    public RemoteCampaignManager campaignManager {
        get {
            if (_campaignManager == null) {
                _campaignManager = GetComponent<RemoteCampaignManager>();
            }
            return _campaignManager;
        }
    }
    private RemoteUserDataManager _userDataManager;
    public RemoteUserDataManager userDataManager {
        get {
            if (_userDataManager == null) {
                _userDataManager = GetComponent<RemoteUserDataManager>();
            }
            return _userDataManager;
        }
    }
    private RemoteLevelManager _levelManager;
    public RemoteLevelManager levelManager {
        get {
            if (_levelManager == null) {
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
    /// <summary>
    /// Stays false until DelayedSetSceneReady's tick delay has passed, and is reported through
    /// ISceneReadyProvider.
    /// </summary>
    private bool _sceneReady = false;
    #region ISceneReadyProvider
    bool ISceneReadyProvider.IsSceneReady()
    {
        return _sceneReady;
    }
    #endregion
    /// <summary>
    /// These nav bar pages are disabled in Start for unconfirmed users and enabled again in
    /// OnCampaignDataCached.
    /// </summary>
    private int[] _loggedInUserPulloutPageIndexes = new int[] { 1, 2, 3, 4 };
    /// <summary>
    /// This template is chosen once in LoadMasterLevel and reused for every respawn in
    /// OnRabbitDestroyed.
    /// </summary>
    private TileObject _playerTileObject;
    public SkeletonGraphic tutorialGraphic;

    #region Unity
    protected override void Awake()
    {
        base.Awake();
        // The graphic is hidden at wake, so it shows only when DisplayTutorialIfNeeded turns it
        // on.
        tutorialGraphic.gameObject.SetActive(false);
    }
    protected override void Start()
    {
        base.Start();
        // The level is built before the menu and tutorial are shown, so the holes and the rabbit
        // exist first.
        LoadMasterLevel();
        // Removing before adding keeps this handler registered at most once, even if Start runs
        // again.
        LoginPageContent.OnLoginWillComplete.RemoveListener(OnLoginComplete);
        LoginPageContent.OnLoginWillComplete.AddListener(OnLoginComplete);
        if (!User.Current.IsConfirmed)
        {
            pulloutMenu.navBar.SetPageIndexesEnabled(_loggedInUserPulloutPageIndexes, false);
        }
        DisplayPulloutMenu();
        DisplayTutorialIfNeeded();
    }
    #endregion

    #region Private
    private void LoadMasterLevel()
    {
        // Load json definition
        FileManager.LoadEncryptedResource<Level>("Data/master_level", out _level, null);
        // Create the level definition
        LevelDefinition definition = level.LoadLevelDefinition();
        LevelContext.Update(level, false);
        // Get one TileObject to add as the new Rabbit later
        TileObject tileObject;
        // If the level holds several rabbit tiles, one of them is picked at random as the respawn
        // template.
        List<TileObject> rabbit = definition.TileObjectsWithName("rabbit", out tileObject);
        _playerTileObject = rabbit.RandomObject();
        // Update json definition
        level.jsonDefinition = definition.ToJSON();
        LevelEntityFactory.Instance.PrePoolObjectCountByName(level.objectCountByName);
        gameplayManager.environment.destroySystem.CacheGroundClippingDecalPixels(level.Theme_);
        // This reads the pooled entities, so it must run after the pre-pool call above.
        gameplayManager.environment.destroySystem.CacheDestroyDecalInfo(LevelEntityFactory.Instance.GetPooledEntitiesByName());
        gameplayManager.CreateEnvironment(level, null, sessionId, null);
        // Holes are looked up by object id in the environment, so they can only be configured
        // after CreateEnvironment.
        ConfigureHoles();
        DelayedSetSceneReady();
    }
    private void DelayedSetSceneReady()
    {
        // The flag is set after GameplayManager.SPAWN_COMPLETE_TICK fixed updates, which gives
        // spawning time to finish before the scene reports itself ready.
        this.InFixedUpdates(GameplayManager.SPAWN_COMPLETE_TICK, () =>
        {
            _sceneReady = true;
        });
    }
    private void DisplayTutorialIfNeeded() {
        if (HasSeenTutorial) {
            return;
        }
        // The flag is set before the graphic is shown, so later calls return early.
        HasSeenTutorial = true;
        tutorialGraphic.gameObject.SetActive(true);
    }
    #endregion

    #region Protected
    protected override void OnPulloutMenuWillDisplay()
    {
        base.OnPulloutMenuWillDisplay();
        // Unconfirmed users get the login page each time the menu opens.
        if (!User.Current.IsConfirmed)
        {
            pulloutMenu.LoadPageData(KRPageData.LoginPageData);
        }
    }
    public override void OnRoundStart()
    {
        base.OnRoundStart();
        // The tutorial graphic stays visible only until the first round starts.
        tutorialGraphic.gameObject.SetActive(false);
    }
    #endregion

    #region Login
    private void OnLoginComplete(RemoteUserManager.LoginResponse response)
    {
        // The activity view stays up until OnPlayFabLoginComplete. Builder items are requested at
        // the same time, with null callbacks, so their result is not handled here.
        canvas.DisplayActivityView();
        PlayFabHelper.LoginToPlayFab(userDataManager, response.user.id, OnPlayFabLoginComplete);
        builderItemManager.GetBuilderItems(null, null);
    }

    private void OnPlayFabLoginComplete(PlayFab.PlayFabError error) 
    {
        // The error is not read: the view is dismissed and campaign data is requested on every
        // completion.
        canvas.DismissActivityView();
        RequestCampaignDataIfNeeded();
    }
    #endregion

    #region CampaignData
    private void RequestCampaignDataIfNeeded() {
        // A cached index skips the request and goes straight to enabling the signed-in pages.
        if (!CampaignIndexCache.HasCachedCampaignIndex) {
            UICamera.canvas.DisplayActivityView();
            campaignManager.GetCampaignData(this, OnGetCampaignDataComplete);
        } else {
            OnCampaignDataCached();
        }
    }
    private void OnGetCampaignDataComplete(RemoteCampaignManager.GetCampaignDataResponse response, RemoteObjectManager.Error error, Networking.RequestStatus status) {
        if (error == null) {
            CampaignIndexCache.CacheCampaignIndex(response.campaignIndex);
            CampaignProgressCache.CacheCampaignProgress(response.campaignProgress);
            // This clears the notification panel, which the failure branch below uses for its
            // retry message.
            notificationPanel.Dismiss(8f);
            UICamera.canvas.DismissActivityView();
            OnCampaignDataCached();
        } else {
            // A Forbidden status ends the retries. Any other error shows a message for 5 seconds
            // and calls RequestCampaignDataIfNeeded again after 5 seconds, and that call checks
            // the cache again first.
            if (status != Networking.RequestStatus.Forbidden) {
                notificationPanel.DisplayError(ScriptLocalization.Errors.CAMPAIGN_DOWNLOAD_FAILED, 5f);
                this.InSeconds(5, RequestCampaignDataIfNeeded);
            }
        }
    }
    private void OnCampaignDataCached() {
        // This runs only once campaign data is cached, whether it was just fetched or already
        // held.
        pulloutMenu.navBar.SetPageIndexesEnabled(_loggedInUserPulloutPageIndexes, true);
        pulloutMenu.DisplayDefaultPage();
    }
    #endregion

    #region Gameplay
    protected override void OnRabbitDestroyed(LevelEntity destroyer, RabbitComponent rabbitComponent)
    {
        // Wait a few ticks then spawn new rabbit
        int ticks = destroyer.OffGroundType() != OffGroundComponent.Type.None ? 1 : 30;
        this.InFixedUpdates(ticks, () => {
            // The same template tile is added back, and environment setup completion runs again
            // for the new rabbit.
            gameplayManager.environment.AddLevelEntity(_playerTileObject, false);
            OnEnvironmentSetUpComplete();
        });
    }

    private void ConfigureHoles()
    {
        // Each hole is found by its object id and labelled with the uppercased translation of the
        // localization key beside it.
        ConfigureHole("hole-tutorial", "TUTORIAL", OnLocalPlayerEnteredTutorialHole);
        ConfigureHole("hole-community", "COMMUNITY_LEVELS", OnLocalPlayerEnteredCommunityHole);
        ConfigureHole("hole-spectate", "SPECTATE", OnLocalPlayerEnteredSpectateHole);
        ConfigureHole("hole-create-level", "CREATE_LEVEL", OnLocalPlayerEnteredCreateLevelHole);
    }
    private void ConfigureHole(string holeObjectId, string messageLabelKey, UnityAction OnEnterHole)
    {
        LevelEntity hole = gameplayManager.environment.EntityWithObjectId(holeObjectId);
        hole.DisplayPermanentLabel(LocalizationManager.GetTranslation(messageLabelKey).ToUpper());
        hole.GetComponent<Hole>().onEntityEntered.AddListener((entity) => {
            // Only the local player's rabbit triggers the handler. Any other entity is removed at
            // the end of the frame, and the null-conditional skips entities that no longer have an
            // environment by then.
            if (entity == RabbitComponent.localPlayerEntity) {
                OnEnterHole.Invoke();
            } else {
                entity.OnEndOfFrame(() => {
                    entity.environment?.RemoveEntity(entity);
                });
            }
        });
    }
    private void OnLocalPlayerEnteredTutorialHole()
    {
        // The cached index is needed as well, because the starting level is looked up in it.
        if (User.Current.IsConfirmed && CampaignIndexCache.HasCachedCampaignIndex)
        {
            string startLevelId = User.Current.userData.startingCampaignLevelId;
            // A missing or unknown starting level falls back to the campaign's first level, and
            // that choice is stored back into the user's data.
            if (startLevelId == null || CampaignIndexCache.GetLevelIndex(startLevelId) == null) {
                User.Current.userData.startingCampaignLevelId = CampaignIndexCache.FirstCampaignLevelId();
                startLevelId = User.Current.userData.startingCampaignLevelId;
            }

            // On success the scene changes; otherwise the activity view is dismissed, the rabbit
            // steps back out and the error message is shown.
            levelManager.PlayLevel(startLevelId, this, (RemoteLevelManager.PlayLevelResponse response, RemoteObjectManager.Error error, Networking.RequestStatus status) => {
                if (status == Networking.RequestStatus.Success)
                {
                    SceneTransitioner.TransitionToCampaignGameplayScene(response);
                }
                else
                {
                    canvas.DismissActivityView();
                    ReverseLocalRabbitFromHole();
                    notificationPanel.DisplayError(error.message);
                }
            });
        }
        else
        {
            DisplayMustBeSignedInToPlay();
        }
    }
    private void OnLocalPlayerEnteredCommunityHole() {
        if (User.Current.IsConfirmed)
        {
            canvas.DisplayActivityView();
            // Quickplay asks the server to pick a community level and goes to community gameplay
            // with the response.
            levelManager.QuickplayLevel(this, (RemoteLevelManager.PlayLevelResponse quickplayResponse, RemoteObjectManager.Error error, Networking.RequestStatus status) => {
                if (status == Networking.RequestStatus.Success)
                {
                    SceneTransitioner.TransitionToCommunityGameplayScene(quickplayResponse);
                }
                else
                {
                    canvas.DismissActivityView();
                    ReverseLocalRabbitFromHole();
                    notificationPanel.DisplayError(error.message);
                }
            });
        }
        else
        {
            DisplayMustBeSignedInToPlay();
        }
    }
    private void OnLocalPlayerEnteredSpectateHole()
    {
        if (User.Current.IsConfirmed)
        {
            canvas.DisplayActivityView();
            // Spectating needs no request here; the transition itself loads sessions.
            SceneTransitioner.TransitionToSpectateScene();
        } else
        {
            DisplayMustBeSignedInToPlay();
        }
    }
    private void OnLocalPlayerEnteredCreateLevelHole()
    {
        if (User.Current.IsConfirmed)
        {
            canvas.DisplayActivityView();
            // The server is asked first whether a new level can be made. If not, the player is
            // sent to the My Levels page and no level is created.
            levelManager.CheckNewLevelAvailable(this, (bool available, RemoteObjectManager.Error error, Networking.RequestStatus status) => {
                if (status == Networking.RequestStatus.Success)
                {
                    if (available)
                    {
                        // A template level is created on the server, and CreateLevelCompletion
                        // handles the result.
                        levelManager.CreateLevel(LevelFactory.TemplateLevel(20), this, CreateLevelCompletion);
                    }
                    else
                    {
                        canvas.DismissActivityView();
                        DisplayPulloutMenu(KRPageData.MyLevelsPageData, () => {
                            ReverseLocalRabbitFromHole();
                        });
                    }
                }
                else
                {
                    canvas.DismissActivityView();
                    // The page error text and the rabbit's retreat run in the menu's display
                    // callback, after the page is shown.
                    DisplayPulloutMenu(KRPageData.MyLevelsPageData, () => {
                        pulloutMenu.pulloutPage.DisplayErrorText(error.message, status);
                        ReverseLocalRabbitFromHole();
                    });
                }
            });
        }
        else
        {
            DisplayMustBeSignedInToPlay();
        }
    }
    protected void CreateLevelCompletion(Level createdLevel, RemoteObjectManager.Error error, Networking.RequestStatus status)
    {
        if (status == Networking.RequestStatus.Success)
        {
            // The undo manager is destroyed before the builder scene opens with the new level.
            BuilderManager.DestroyUndoManager();
            SceneTransitioner.TransitionToBuilderScene(createdLevel);
        }
        else
        {
            canvas.DismissActivityView();
            DisplayPulloutMenu(KRPageData.MyLevelsPageData, () => {
                pulloutMenu.pulloutPage.DisplayErrorText(error.message, status);
                ReverseLocalRabbitFromHole();
            });
        }
    }
    private void DisplayMustBeSignedInToPlay()
    {
        DisplayPulloutMenu(() => {
            // The sign-in error is shown for 5 seconds on the pullout page, then the rabbit is
            // moved back.
            pulloutMenu.pulloutPage.DisplayErrorTextKey("Errors/SIGN_IN_TO_PLAY", 5f);
            ReverseLocalRabbitFromHole();
        });
    }
    private void ReverseLocalRabbitFromHole()
    {
        LevelEntity rabbit = RabbitComponent.localPlayerEntity;
        // The local rabbit moves opposite to its current direction, which steps it back out of the
        // hole it just entered.
        Direction direction = rabbit.CurrentDirection().Opposite();
        rabbit.DefaultFixedUpdateMoveByEntity(direction, rabbit);
    }

    #endregion
}
