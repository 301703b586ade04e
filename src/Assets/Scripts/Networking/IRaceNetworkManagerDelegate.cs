using KR2.Networking.Messages;

namespace KR2.Networking {
    /// <summary>
    /// Receives race events from the network manager. Only OnRaceCompleted also gets the sender's
    /// connection id.
    /// </summary>
    public interface IRaceNetworkManagerDelegate {
        bool isInLobby { get; }
        void LobbyDisplayReady();
        void OnAllPlayersReady(AllPlayersReadyMessage message);
        void OnCountdownUpdated(CountdownMessage message);
        void OnRaceCompleted(int connectionId, RaceCompletedMessage message);
        void OnPlayerWon(PlayerWonMessage message);
    }
}
