/*
 * Runs a networked race. On start it asks the matchmaker for the first page of up to 20 public
 * matches named race; after joining one, it loads the race level without its cage and key as a
 * lobby. Play moves through None, InLobby, Racing and RaceComplete. When every player is ready, it
 * waits for the local rabbit, pulls all rabbits out of the environment and reloads the level with
 * the rotation and mirroring given by the message; a countdown then enables input when it reaches
 * zero. The first race completion handled declares the winner and brings back the lobby ready
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using KR2;
using KR2.Networking;
using KR2.Networking.Messages;
using BravoNo;
using BravoNo.UI;

public class RacePlayScene : GameplayScene, IKRNetworkManagerDelegate, IRaceNetworkManagerDelegate
{
    private enum PlayState
    {
        None,
        InLobby,
        Racing,
        RaceComplete
    }
    /// <summary>
    /// A network manager of another type gives null here, and the lookup is tried again on each
    /// access.
    /// </summary>
    private RaceNetworkManager _networkManager;
    public RaceNetworkManager networkManager {
        get {
            if (_networkManager == null) {
                _networkManager = KRNetworkManager.Instance as RaceNetworkManager;
            }
            return _networkManager;
        }
    }
    public TextAsset raceLevelAsset;
    public NotificationPanel lobbyReadyPanel;
    /// <summary>
    /// RaceLevel and OnEnvironmentSetUpComplete both branch on this state, so it must be set before
    /// each LoadLevel.
    /// </summary>
    private PlayState _playState = PlayState.None;
    public bool isInLobby {
        get {
            return _playState == PlayState.InLobby;
        }
    }
    public bool isRacing {
        get {
            return _playState == PlayState.Racing;
        }
    }
    public bool isRaceComplete {
        get {
            return _playState == PlayState.RaceComplete;
        }
    }
    /// <summary>
    /// Both tiles are set by the latest RaceLevel call. The player tile supplies the start
    /// coordinate, and the key tile is used for respawning the key.
    /// </summary>
    private TileObject _playerTileObject;
    private TileObject _cageKeyTileObject;

    protected override void Start()
    {
        base.Start();
        // Delegates are wired before matchmaking starts, so every callback reaches this scene.
        networkManager.Delegate = this;
        networkManager.RaceDelegate = this;
        gameplayManager.environment.Delegate = networkManager;
        networkManager.environment = gameplayManager.environment; // the scene's play area (an inspector link in Unity)
        networkManager.StartMatchMaker();
        networkManager.matchMaker.ListMatches(0, 20, "race", true, 0, 0, networkManager.OnMatchList);
    }

    public override void OnEnvironmentSetUpComplete()
    {
        base.OnEnvironmentSetUpComplete();
        // Only the race load takes this branch. Input stays off until the countdown reaches zero,
        // the server is asked to respawn the rabbit in the new level, and the load is reported.
        if (isRacing)
        {
            gameplayManager.controls.enabled = false;
            eventSystem.enabled = false;
            RabbitComponent.localPlayerEntity.GetComponent<RabbitComponent>().CallCmdServerRespawn();
            networkManager.SendRaceLoadedMessage();
        }
    }

    public override void OnRoundWon() 
    {
        base.OnRoundWon();
        // The round's time is sent so the winner can be decided across players.
        networkManager.SendRaceCompletedMessage(gameplayManager.gameState.roundResult.time);
    }

    protected override void OnEntityDestroyed(LevelEntity entity)
    {
        // Only the active server destroys networked objects; clients do nothing here.
        if (NetworkServer.active)
        {
            NetworkServer.Destroy(entity.gameObject);
        }
    }
    protected override void OnRabbitDestroyed(LevelEntity destroyer, RabbitComponent rabbitComponent)
    {
        // Only the local player's own rabbit asks for a respawn. The key is not respawned in the
        // lobby, because the lobby level has no cage or key.
        if (rabbitComponent.isLocalPlayer)
        {
            ObjectExtensions.Log(this, $"Requesting server respawn: {rabbitComponent.netId}");
            rabbitComponent.CallCmdServerRespawn();
            if (!isInLobby) {
                RespawnCageKey();
            }
        }
    }

    private void RespawnCageKey() {
        // The key is added only when none exists, so repeated deaths never duplicate it.
        LevelEntity entity = gameplayManager.environment.EntityWithObjectId(_cageKeyTileObject.id);
        if (entity == null) {
            gameplayManager.environment.AddLevelEntity(_cageKeyTileObject);
        }
    }

    public override void RestartButtonPressed()
    {
        RoundResult.EndResult resultType = gameplayManager.gameState.roundResult.endResult;
        
        // If the player is null then we are in race lobby and we aleady wait for the next spawn
        if (RabbitComponent.localPlayerEntity != null) {
            // Only Draw, Win and UseHint results lead to a restart, which reuses the death path
            // with a null destroyer; that is allowed because this override does not read
            // destroyer.
            if (resultType == RoundResult.EndResult.Draw || resultType == RoundResult.EndResult.Win || resultType == RoundResult.EndResult.UseHint) {
                OnRabbitDestroyed(null, RabbitComponent.localPlayerEntity.GetComponent<RabbitComponent>());
            }
        }
    }

    #region UI Events
    public void OnLobbyReadyToggled()
    {
        Toggle toggle = lobbyReadyPanel.GetComponentInChildren<Toggle>();
        if (toggle.isOn)
        {
            // The toggle is locked once ready is sent, so the choice can't be undone until
            // LobbyDisplayReady unlocks it.
            toggle.interactable = false;
            networkManager.SendPlayerReadyMessage();
        }
    }
    #endregion

    #region IKRNetworkManagerDelegate
    void IKRNetworkManagerDelegate.OnConnectToMatch(NetworkConnection conn)
    {
        // InLobby must be set before RaceLevel runs, because RaceLevel strips the cage and key
        // only in the lobby.
        _playState = PlayState.InLobby;
        LoadLevel(RaceLevel(), null);
        // The client is marked ready before adding player controller 0, as Unity's networking
        // requires.
        ClientScene.Ready(conn);
        ClientScene.AddPlayer(0);
    }

    Coordinate IKRNetworkManagerDelegate.PlayerStartCoordinate()
    {
        return _playerTileObject.startCoordinate;
    }

    void IKRNetworkManagerDelegate.OnClientDisplayDestruction(DisplayDestructionMessage message)
    {
        LevelEnvironment environment = gameplayManager.environment;
        LevelEntity destroyer = environment.EntityWithObjectId(message.destroyerObjectId);
        LevelEntity entity = environment.EntityWithObjectId(message.destroyedObjectId);
        // Destructions reported for this client's own connection are skipped; only those from
        // other connections are played here.
        if (networkManager.client.connection.connectionId != message.connectionId)
        {
            environment.destroySystem.EntityWillDestroy(destroyer, entity);
        }
    }
    #endregion

    #region IRaceNetworkManagerDelegate
    void IRaceNetworkManagerDelegate.LobbyDisplayReady()
    {
        Toggle toggle = lobbyReadyPanel.GetComponentInChildren<Toggle>();
        toggle.interactable = true;
        // The toggle is reset to unticked and unlocked each time the ready panel comes back.
        toggle.isOn = false;
        lobbyReadyPanel.Display();
    }
    void IRaceNetworkManagerDelegate.OnAllPlayersReady(AllPlayersReadyMessage message)
    {
        lobbyReadyPanel.Dismiss();

        if (RabbitComponent.localPlayerEntity != null)
        {
            // The rabbit is made invulnerable while the race level replaces the lobby.
            RabbitComponent.localPlayerEntity.SetVulnerable(false);
        }

        gameplayManager.controls.enabled = false;
        eventSystem.enabled = false;

        StartCoroutine(WaitForLocalPlayerExists(() => {
            // The rabbits are passed to RemoveAllEntities, then each one is removed from the
            // environment without being destroyed and moved to the scene root, so it is no longer
            // a child of the environment when the level reloads.
            RabbitComponent[] rabbitComponents = gameplayManager.environment.GetComponentsInChildren<RabbitComponent>();
            List<GameObject> gameObjects = rabbitComponents.Select(o => o.gameObject).ToList();
            gameplayManager.environment.RemoveAllEntities(gameObjects);
            foreach (GameObject gameObject in gameObjects)
            {
                gameplayManager.environment.RemoveEntityWithoutDestroy(gameObject.GetComponent<LevelEntity>());
                gameObject.transform.SetParent(null);
            }
            // Racing is set before loading, so the cage and key stay in the level and the
            // environment setup takes its race branch.
            _playState = PlayState.Racing;
            LoadLevel(RaceLevel(message.rotation, message.mirrorX, message.mirrorY), null);
        }));
    }
    private IEnumerator WaitForLocalPlayerExists(System.Action Completion) {
        // This checks once per frame and waits for as long as the local player is missing.
        while (RabbitComponent.localPlayerEntity == null) {
            yield return null;
        }
        Completion?.Invoke();
    }
    void IRaceNetworkManagerDelegate.OnCountdownUpdated(CountdownMessage message)
    {
        // A positive count is shown for half a second; zero or less shows GO and turns input back
        // on.
        if (message.value > 0)
        {
            notificationPanel.DisplayInfo(message.value.ToString(), 0.5f);
        }
        else
        {
            notificationPanel.DisplayInfo("GO!", 2.0f);
            // Don't enable input until countdown is complete
            gameplayManager.controls.enabled = true;
            eventSystem.enabled = true;
        }
    }

    void IRaceNetworkManagerDelegate.OnRaceCompleted(int connectionId, RaceCompletedMessage message)
    {
        // Only the first completion handled sends the win; later ones are ignored until
        // OnAllPlayersReady sets Racing again.
        if (!isRaceComplete)
        {
            _playState = PlayState.RaceComplete;
            networkManager.SendPlayerWonMessage(connectionId, message.roundTime);
            networkManager.SendLobbyDisplayReadyButtonMessage();
        }
    }
    void IRaceNetworkManagerDelegate.OnPlayerWon(PlayerWonMessage message)
    {
        if (networkManager.client.connection.connectionId == message.connectionId)
        {
            // The time is rounded to one decimal, so 12.34 shows as 12.3s.
            notificationPanel.DisplaySuccess($"You win! Time: {message.roundTime.Round(1)}s", 4f);
        }
        else
        {
            notificationPanel.DisplayError("You lose!", 4f);
        }
    }
    #endregion

    #region Level
    private Level RaceLevel(int rotation = 0, bool mirrorX = false, bool mirrorY = false)
    {
        // The level is loaded fresh from the asset on each call, so rotations and mirroring never
        // stack across races.
        Level level = LevelFileManager.Load(raceLevelAsset);
        LevelDefinition definition = level.LoadLevelDefinition();
        if (rotation > 0 || mirrorX || mirrorY) {
            // The origin is the grid centre, using integer division: a 21 by 15 grid rotates about
            // (10, 7).
            Coordinate rotationOrigin = new Coordinate(level.gridSize.x / 2, level.gridSize.y / 2);
            definition.Rotate(rotationOrigin, rotation, mirrorX, mirrorY);
        }
        // Update tileObjects so they can be passed to OnServerAddPlayer and to the cage key entity
        TileObject tileObject;
        _playerTileObject = definition.TileObjectWithName("rabbit", out tileObject);
        _cageKeyTileObject = definition.TileObjectWithName("key_cage_lock_metal", out tileObject);
        // The rabbit is taken out of the level's content, and its tile is kept to supply the
        // player start coordinate.
        definition.Remove(_playerTileObject);
        if (isInLobby) {
            TileObject cageTileObject = definition.TileObjectWithName("cage_lock_metal", out tileObject);
            definition.Remove(cageTileObject);
            definition.Remove(_cageKeyTileObject);
        }
        level.jsonDefinition = definition.ToJSON();
        return level;
    }
    #endregion
}
