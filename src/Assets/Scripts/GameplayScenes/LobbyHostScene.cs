/*
 * Hosts the lobby on the local machine. Start sets localhost and the configured lobby port, links
 * the play area and the network manager both ways, makes this scene the delegate and starts the
 * host. When OnConnectToMatch fires, the landing level loads with all rabbits removed and their
 * start coordinates kept. The entity pools and decal caches are filled, and then the environment
 * is created. Each player is given a random kept start coordinate, and destroyed entities are
 * removed through NetworkServer.
 */
using System.Collections.Generic;
using KR2.Networking;
using KR2.Networking.Messages;
using BravoNo;
using UnityEngine.Networking;

public class LobbyHostScene : GameplayScene, IKRNetworkManagerDelegate {
    //---------------------------------------------------------------------------------------------
    #region IVars
    //---------------------------------------------------------------------------------------------

    private List<Coordinate> _playerStartCoordinates = new List<Coordinate>();

    #endregion
    //---------------------------------------------------------------------------------------------
    #region IStart
    //---------------------------------------------------------------------------------------------

    public KRNetworkManager networkManager {
        get {
            return (KRNetworkManager)KRNetworkManager.Instance;
        }
    }
    protected override void Start() {
        base.Start();

        // Config for LobbyHostScene
        networkManager.networkAddress = "localhost";
        networkManager.networkPort = AppInitializer.Config.lobby.port;
        this.Log("Hosting on " + networkManager.networkAddress + ":" + networkManager.networkPort);

        gameplayManager.environment.Delegate = networkManager;
        networkManager.environment = gameplayManager.environment; // the scene's play area (an inspector link in Unity)
        networkManager.Delegate = this;
        networkManager.StartHost();
    }
    /// <summary>
    /// NetworkServer.Destroy removes the object on the server and on every client.
    /// </summary>
    protected override void OnEntityDestroyed(LevelEntity entity) {
        NetworkServer.Destroy(entity.gameObject);
    }
    /// <summary>
    /// The empty override stops the base rabbit handling on the host.
    /// </summary>
    protected override void OnRabbitDestroyed(LevelEntity destroyer, RabbitComponent rabbitComponent) {
    }
    #endregion
    //---------------------------------------------------------------------------------------------
    #region IKRNetworkManagerDelegate
    //---------------------------------------------------------------------------------------------

    void IKRNetworkManagerDelegate.OnConnectToMatch(NetworkConnection conn) {
        LoadLandingLevel();
    }

    /// <summary>
    /// Unlike the client, this version never reinserts a rabbit. The pools must be filled before
    /// CacheDestroyDecalInfo reads them, and CreateEnvironment runs last with no session id.
    /// </summary>
    private void LoadLandingLevel() {
        FileManager.LoadEncryptedResource<Level>("Data/landing_level", out _level);
        LevelDefinition levelDefinition = level.LoadLevelDefinition();

        TileObject player;
        List<TileObject> playerTileObjects = levelDefinition.TileObjectsWithName("rabbit", out player);
        foreach (TileObject playerTileObject in playerTileObjects) {
            _playerStartCoordinates.Add(playerTileObject.startCoordinate);
            levelDefinition.Remove(playerTileObject);
        }

        level.jsonDefinition = levelDefinition.ToJSON();
        LevelEntityFactory.Instance.PrePoolObjectCountByName(level.objectCountByName);
        gameplayManager.environment.destroySystem.CacheGroundClippingDecalPixels(level.Theme_);
        gameplayManager.environment.destroySystem.CacheDestroyDecalInfo(LevelEntityFactory.Instance.GetPooledEntitiesByName());
        gameplayManager.CreateEnvironment(level, null, null);
    }

    Coordinate IKRNetworkManagerDelegate.PlayerStartCoordinate() {
        // A random pick with no reservation, so two players can be given the same start
        // coordinate.
        return _playerStartCoordinates.RandomObject();
    }
    void IKRNetworkManagerDelegate.OnClientDisplayDestruction(DisplayDestructionMessage message) {
        // no-op
    }
    #endregion
}
