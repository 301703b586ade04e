/*
 * Runs the lobby as a network client. Start points the shared network manager at the configured
 * lobby host and port, wires this scene and the play area in as delegates, starts the client and
 * opens the pullout menu. If a match connection succeeds, OnConnectToMatch loads the landing level
 * with every rabbit removed, stubs the client environment and asks the server for a player. If a
 * disconnect arrives instead, OnClientConnectionError builds the same level locally with one
 * rabbit. Both paths end in ConfigureHoles and DelayedSetSceneReady, and that readiness is
 * reported through ISceneReadyProvider. Logging in unlocks the menu pages, and entering a hole
 * requests a level and leaves the scene, or backs the rabbit out on failure.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using KR2.Networking;
using KR2.Networking.Messages;
using BravoNo;
using BravoNo.Networking;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Unity adds these components when this script is added, so the lazy getters below and the
/// GetComponent call in OnLoginComplete can rely on finding them.
/// </summary>
[RequireComponent(typeof(RemoteCampaignManager))]
[RequireComponent(typeof(RemoteUserDataManager), typeof(RemoteLevelManager), typeof(RemoteBuilderItemManager))]
public class LobbyClientScene : GameplayScene, IKRNetworkManagerDelegate, ISceneReadyProvider {
    //---------------------------------------------------------------------------------------------
    #region IVars
    //---------------------------------------------------------------------------------------------

    private List<Coordinate> _playerStartCoordinates = new List<Coordinate>();

    /// <summary>
    /// These cache the sibling components; each is filled on first access through its property.
    /// </summary>
    private RemoteUserDataManager _userDataManager;
    private RemoteLevelManager _levelManager;
    private RemoteBuilderItemManager _builderItemManager;

    /// <summary>
    /// False until DelayedSetSceneReady's delayed callback runs; IsSceneReady returns it.
    /// </summary>
    private bool _sceneReady;
    /// <summary>
    /// Set to the rabbit chosen at random in LoadLandingLevel. PlayerStartCoordinate returns its
    /// start, and OnRabbitDestroyed re-adds it for rabbits that are not the local player.
    /// </summary>
    private TileObject _playerTileObject;
    /// <summary>
    /// Keeps the first-sync work, the decal refresh and the hole listeners, to a single run even if
    /// onLocalPlayerSynced fires again.
    /// </summary>
    private bool _isLocalPlayerSynced;

    /// <summary>
    /// Nav bar pages disabled in Start for unconfirmed users and enabled again in
    /// OnPlayFabLoginComplete.
    /// </summary>
    private int[] _loggedInUserPulloutPageIndexes = new int[] { 1, 2, 3, 4 };

    #endregion
    //---------------------------------------------------------------------------------------------
    #region Properties
    //---------------------------------------------------------------------------------------------

    public RemoteUserDataManager userDataManager {
        get {
            if (_userDataManager == null) {
                _userDataManager = GetComponent<RemoteUserDataManager>();
            }

            return _userDataManager;
        }
    }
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

    /// <summary>
    /// KRNetworkManager.Instance is cast on every access; the members used here, such as
    /// environment, Delegate and onLocalPlayerSynced, live on KRNetworkManager.
    /// </summary>
    private KRNetworkManager networkManager {
        get {
            return (KRNetworkManager)KRNetworkManager.Instance;
        }
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region ISceneReadyProvider
    //---------------------------------------------------------------------------------------------

    bool ISceneReadyProvider.IsSceneReady() {
        // Stays false until SPAWN_COMPLETE_TICK fixed updates after the local player syncs, or
        // after the offline lobby is built.
        return _sceneReady;
    }

    #endregion
    //---------------------------------------------------------------------------------------------
    #region Start
    //---------------------------------------------------------------------------------------------

    protected override void Start() {
        base.Start();

        // Config for LobbyClientScene
        LoginPageContent.OnLoginWillComplete.RemoveListener(OnLoginComplete);
        // Removing the listener before adding it leaves exactly one subscription to this static
        // event, even if it was already registered.
        LoginPageContent.OnLoginWillComplete.AddListener(OnLoginComplete);
                    
        networkManager.networkAddress = AppInitializer.Config.lobby.host;
        networkManager.networkPort = AppInitializer.Config.lobby.port;
        // The client stops retrying after three connection attempts.
        networkManager.connectionConfig.MaxConnectionAttempt = 3;
        this.Log("Connecting to " + networkManager.networkAddress + ":" + networkManager.networkPort);            

        // The environment and the network manager are linked both ways, and this scene becomes the
        // manager's delegate. The links must be in place before StartClient so that
        // OnConnectToMatch and PlayerStartCoordinate reach this scene.
        gameplayManager.environment.Delegate = networkManager;
        networkManager.environment = gameplayManager.environment; // the scene's play area (an inspector link in Unity)
        networkManager.Delegate = this;
        // Each sync event calls OnLocalPlayerSynced, and that method guards its one-time work
        // itself.
        networkManager.onLocalPlayerSynced.AddListener(OnLocalPlayerSynced);

        // The activity view stays up until OnConnectToMatch or OnClientConnectionError dismisses
        // it.
        canvas.DisplayActivityView();

        // Connect as client for LobbyClientScene
        NetworkClient netClient = networkManager.StartClient();
        // A disconnect message goes to OnClientConnectionError, which stops the client and builds
        // the lobby offline.
        netClient.RegisterHandler(MsgType.Disconnect, OnClientConnectionError);

        // Unconfirmed users keep these pages locked until the PlayFab login callback enables them.
        if (!User.Current.IsConfirmed) {
            pulloutMenu.navBar.SetPageIndexesEnabled(_loggedInUserPulloutPageIndexes, false);
        }

        DisplayPulloutMenu();
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region Private
    //---------------------------------------------------------------------------------------------
    protected override void OnPulloutMenuWillDisplay() {
        base.OnPulloutMenuWillDisplay();

        // While the user is unconfirmed, each time the menu opens it shows the login page.
        if (!User.Current.IsConfirmed) {
            pulloutMenu.LoadPageData(KRPageData.LoginPageData);
        }
    }
    /// <summary>
    /// Starts three requests that do not wait on one another: campaign data, a PlayFab login with
    /// the user id and builder items. Only the PlayFab callback dismisses the activity view shown
    /// here.
    /// </summary>
    private void OnLoginComplete(RemoteUserManager.LoginResponse response) {
        canvas.DisplayActivityView();

        GetComponent<RemoteCampaignManager>().GetCampaignData(this, (campaign, error, status) => {
            // If the campaign request fails, nothing is cached and the play page is not loaded.
            if (error == null) {
                CampaignIndexCache.CacheCampaignIndex(campaign.campaignIndex);
                CampaignProgressCache.CacheCampaignProgress(campaign.campaignProgress);
                pulloutMenu.LoadPageData(KRPageData.PlayPageData);
            }
        });

        // Now that we have a logged in user, login to PlayFab to save data
        PlayFabHelper.LoginToPlayFab(userDataManager, response.user.id, OnPlayFabLoginComplete);

        // No callback is passed, so the result is handled inside the manager.
        builderItemManager.GetBuilderItems();
    }
    private void OnPlayFabLoginComplete(PlayFabError error) {        
        // Unlocks the pages that Start disabled, then moves the nav bar to the play page.
        pulloutMenu.navBar.SetPageIndexesEnabled(_loggedInUserPulloutPageIndexes, true);
        pulloutMenu.navBar.SelectPageNavButton(KRPageData.PlayPageData);

        canvas.DismissActivityView();
    }
    /// <summary>
    /// Can fire more than once. The decal refresh and hole setup run only on the first call, but
    /// every call restarts the delayed ready flag.
    /// </summary>
    private void OnLocalPlayerSynced() {
        if (!_isLocalPlayerSynced) {
            // _level here is the landing level that OnConnectToMatch loaded.
            gameplayManager.environment.decalApplicator.RefreshGroundDecals(_level.Theme_);
            _isLocalPlayerSynced = true;
            ConfigureHoles();
        }

        DelayedSetSceneReady();
    }
    private void DelayedSetSceneReady() {
        // Readiness is set SPAWN_COMPLETE_TICK fixed updates later, not immediately.
        this.InFixedUpdates(GameplayManager.SPAWN_COMPLETE_TICK, ()=> {
            _sceneReady = true;
        });
    }
    /// <summary>
    /// Finds the two hole entities by object id, labels each with an upper-cased translation and
    /// adds an enter listener. Each call adds another listener to each hole, so it is called once
    /// per lobby setup.
    /// </summary>
    private void ConfigureHoles() {
        // Tutorial hole setup
        LevelEntity entity = gameplayManager.environment.EntityWithObjectId("hole-tutorial");
        entity.DisplayMessage(LocalizationManager.GetTranslation("TUTORIAL").ToUpper());
        Hole hole = entity.GetComponent<Hole>();
        hole.onEntityEntered.AddListener((LevelEntity entity2) => {
            // Other players' rabbits entering the hole are ignored; only the local player triggers
            // the action.
            if (entity2 == RabbitComponent.localPlayerEntity) {
                OnLocalPlayerEnteredTutorialHole();
            }
        });

        entity = gameplayManager.environment.EntityWithObjectId("hole-community");
        entity.DisplayMessage(LocalizationManager.GetTranslation("COMMUNITY_LEVELS").ToUpper());
        hole = entity.GetComponent<Hole>();
        hole.onEntityEntered.AddListener((LevelEntity entity2) => {
            if (entity2 == RabbitComponent.localPlayerEntity) {
                OnLocalPlayerEnteredCommunityHole();
            }
        });
    }
    /// <summary>
    /// A confirmed user plays their starting campaign level. Otherwise the menu opens with a
    /// sign-in error.
    /// </summary>
    private void OnLocalPlayerEnteredTutorialHole() {
        if (User.Current.IsConfirmed) {
            string campaignLevelId = User.Current.userData.startingCampaignLevelId;
            canvas.DisplayActivityView();
            // On success the scene changes, so the activity view is left up. On failure it is
            // dismissed, the rabbit is moved back out and the server error is shown.
            levelManager.PlayLevel(campaignLevelId, this, (RemoteLevelManager.PlayLevelResponse response, RemoteObjectManager.Error error, RequestStatus status) => {
                if (status == RequestStatus.Success) {
                    SceneTransitioner.TransitionToCampaignGameplayScene(response, null);
                } else {
                    canvas.DismissActivityView();

                    ReverseLocalRabbitFromHole();

                    notificationPanel.DisplayError(error.message);
                }
            });
        } else {
            DisplayMustBeSignedInToPlay();
        }
    }
    /// <summary>
    /// Same flow as the tutorial hole, but it asks the level manager for a quickplay level and goes
    /// to the community gameplay scene.
    /// </summary>
    private void OnLocalPlayerEnteredCommunityHole() {
        if (User.Current.IsConfirmed) {
            canvas.DisplayActivityView();
            levelManager.QuickplayLevel(this, (RemoteLevelManager.PlayLevelResponse quickplayResponse, RemoteObjectManager.Error error, RequestStatus status) => {
                if (status == RequestStatus.Success) {
                    SceneTransitioner.TransitionToCommunityGameplayScene(quickplayResponse);
                } else {
                    canvas.DismissActivityView();
                    ReverseLocalRabbitFromHole();

                    notificationPanel.DisplayError(error.message);
                }
            });
        } else {
            DisplayMustBeSignedInToPlay();
        }
    }
    private void DisplayMustBeSignedInToPlay() {
        // The error text (shown for 5 seconds) and the rabbit's retreat run in the callback, after
        // the menu is displayed.
        DisplayPulloutMenu(() => {
            pulloutMenu.pulloutPage.DisplayErrorTextKey("Errors/SIGN_IN_TO_PLAY", 5f);
            ReverseLocalRabbitFromHole();
        });
    }
    private void ReverseLocalRabbitFromHole() {
        LevelEntity localPlayerEntity = RabbitComponent.localPlayerEntity;
        // Moves the local rabbit away from the hole. For example, a rabbit facing right as it
        // entered is moved left.
        Direction reverseDirection = localPlayerEntity.CurrentDirection().Opposite();
        localPlayerEntity.DefaultFixedUpdateMoveByEntity(reverseDirection, localPlayerEntity);
    }
    /// <summary>
    /// Offline fallback. It loads the level with one rabbit kept, fills the entity pools, caches
    /// decal data from those pooled entities, then creates the environment with this scene's
    /// sessionId. The pools must be filled before CacheDestroyDecalInfo reads them.
    /// </summary>
    private void OnClientConnectionError(NetworkMessage message) {
        this.Log("OnClientConnectionError".Bracketed());
        networkManager.StopClient();

        LoadLandingLevel(false);
        LevelEntityFactory.Instance.PrePoolObjectCountByName(level.objectCountByName);
        gameplayManager.environment.destroySystem.CacheGroundClippingDecalPixels(level.Theme_);
        gameplayManager.environment.destroySystem.CacheDestroyDecalInfo(LevelEntityFactory.Instance.GetPooledEntitiesByName());
        gameplayManager.CreateEnvironment(level, null, sessionId);
        // No network sync happens offline, so the holes are set up here directly rather than in
        // OnLocalPlayerSynced.
        ConfigureHoles();
        canvas.DismissActivityView();

        DelayedSetSceneReady();
    }
    protected override void OnRabbitDestroyed(LevelEntity destroyer, RabbitComponent rabbitComponent) {
        // The local rabbit asks the server to respawn it through a command. The else branch
        // re-adds the _playerTileObject chosen in LoadLandingLevel.
        if (rabbitComponent.isLocalPlayer) {
            this.Log("Requesting server respawn: " + rabbitComponent.netId);
            rabbitComponent.CallCmdServerRespawn();
        } else {
            gameplayManager.environment.AddLevelEntity(_playerTileObject, false);
        }
    }
    /// <summary>
    /// Loads the encrypted landing level into _level. It records each rabbit's start coordinate and
    /// removes every rabbit from the definition, then picks one at random and puts it back only
    /// when removePlayer is false. For example, with four rabbits, four coordinates are added and
    /// all four are removed: online none remain, because the player comes from
    /// ClientScene.AddPlayer, and offline one is reinserted.
    /// </summary>
    private Level LoadLandingLevel(bool removePlayer) {
        FileManager.LoadEncryptedResource<Level>("Data/landing_level", out _level);
        LevelDefinition levelDefinition = level.LoadLevelDefinition();
             
        TileObject player;
        List<TileObject> playerTileObjects = levelDefinition.TileObjectsWithName("rabbit", out player);
        foreach (TileObject playerTileObject in playerTileObjects) {
            _playerStartCoordinates.Add(playerTileObject.startCoordinate);
            levelDefinition.Remove(playerTileObject);
        }

        _playerTileObject = playerTileObjects.RandomObject();
        if (!removePlayer) {
            levelDefinition.Insert(_playerTileObject);
        }
        // The edited definition is serialized back so later users of level see it without the
        // removed rabbits.
        level.jsonDefinition = levelDefinition.ToJSON();
        return level;
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region IKRNetworkManagerDelegate
    //---------------------------------------------------------------------------------------------

    void IKRNetworkManagerDelegate.OnConnectToMatch(NetworkConnection conn) {
        // level rendering

        LoadLandingLevel(true);
        // The callback fills the stubbed environment from gameState.levelDefinition, then updates
        // every tileset component.
        gameplayManager.StubClientEnvironment(level, null, null, null, () => {
            gameplayManager.environment.AddLevelEntities(gameplayManager.gameState.levelDefinition);
            gameplayManager.environment.tilesetSystem.UpdateAllTilesetComponents();
        });

        // network logic
        ClientScene.Ready(conn);
        // The connection is marked ready before the player is requested, with controller id 0.
        ClientScene.AddPlayer(0);

        canvas.DismissActivityView();
    }
    Coordinate IKRNetworkManagerDelegate.PlayerStartCoordinate() {
        // The network manager asks for this; it is only valid after LoadLandingLevel has chosen
        // _playerTileObject.
        return _playerTileObject.startCoordinate;
    }
    void IKRNetworkManagerDelegate.OnClientDisplayDestruction(DisplayDestructionMessage message) {
        LevelEnvironment levelEnvironment = gameplayManager.environment;
        LevelEntity destroyer = levelEnvironment.EntityWithObjectId(message.destroyerObjectId);
        LevelEntity destroyed = levelEnvironment.EntityWithObjectId(message.destroyedObjectId);
                
        // Messages carrying this client's own connection id are skipped; only destructions from
        // other connections play the destroy effect here.
        if (networkManager.clientConnectionId != message.connectionId) {
            levelEnvironment.destroySystem.EntityWillDestroy(destroyer, destroyed);
        }
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region OnDestroy
    //---------------------------------------------------------------------------------------------
    void OnDestroy() {
        // Tears down networked objects and stops the client only if the client is still connected
        // when the scene is destroyed.
        if (networkManager.IsClientConnected()) {
            ClientScene.DestroyAllClientObjects();
            networkManager.StopClient();
        }
    }
    #endregion
}
