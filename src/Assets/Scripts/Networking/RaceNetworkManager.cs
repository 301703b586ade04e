/*
 * Adds race matchmaking and race messages to the KR network manager. Listing matches joins the
 * first partly filled match or creates a new one. On the server, a full match is locked and lobby
 * clients are told to show a ready button. Ready messages are counted to broadcast an all-ready
 * message with a random layout, loaded messages are counted to run a countdown, and completions
 * are passed to RaceDelegate. On the client, incoming race messages go to RaceDelegate, and the
 * Send methods send ready, loaded and completed messages. _readyPlayers is one counter used by
 * both phases; it is reset on server start and whenever a threshold is reached.
 */
using System.Collections;
using System.Collections.Generic;
using KR2.Networking.Messages;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

namespace KR2.Networking {
        public class RaceNetworkManager : KRNetworkManager {
        /// <summary>
        /// Used on both server and client paths, so it must be set before any race message or
        /// full-match callback arrives.
        /// </summary>
        public IRaceNetworkManagerDelegate RaceDelegate;

        /// <summary>
        /// Counts PlayerReady messages first and then RaceLoaded messages; it returns to zero
        /// between the two phases.
        /// </summary>
        private int _readyPlayers = 0;

        //----------------------------------------------------
        //-- MonoBehaviour - Awake
        //----------------------------------------------------

        public override void Awake() {
            base.Awake();

            // The server accepts at most matchSize connections.
            base.maxConnections = (int)matchSize;
        }

        //----------------------------------------------------
        //-- Matchmaking
        //----------------------------------------------------
        public override void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matches) {
            base.OnMatchList(success, extendedInfo, matches);

            // An empty list, or a list with no joinable match, creates a new match; otherwise the
            // first joinable one is joined.
            if (success) {
                // No match found, create one
                if (matches.IsEmpty()) {
                    CreateMatch();
                } else {
                    MatchInfoSnapshot match = ValidMatch(matches);
                    if (match == null) {
                        CreateMatch();
                    } else {
                        JoinMatch(match);
                    }
                }
            } else {
                notificationPanel.DisplayError("Failed!");
                this.LogError("List matches failed: " + extendedInfo);
            }
        }

        //----------------------------------------------------
        //-- SERVER - Matchmaking
        //----------------------------------------------------

        private MatchInfoSnapshot ValidMatch(List<MatchInfoSnapshot> matches) {
            // Returns the first match that has players but is not full. For example, with sizes
            // 0/4, 4/4 and 2/4, the first is skipped as empty, the second as full, and 2/4 is
            // returned.
            foreach (MatchInfoSnapshot match in matches) {
                if (match.currentSize > 0 && match.currentSize < match.maxSize) {
                    return match;
                }
            }

            return null;
        }

        private void CreateMatch() {
            notificationPanel.DisplayInfo("Creating match...", 0f);
            this.Log("Creating match...");
            StartHostAll("race", matchSize, true);
        }

        public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo) {
            base.OnMatchCreate(success, extendedInfo, matchInfo);

            if (success) {
                notificationPanel.DisplaySuccess("Match created!", 2f);
                this.Log("Match created!");
            } else {
                notificationPanel.DisplayError("Failed!");
                this.LogError("Create match failed: " + extendedInfo);
            }
        }

        public override void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo) {
            base.OnMatchJoined(success, extendedInfo, matchInfo);

            if (success) {
                notificationPanel.DisplaySuccess("Match joined!", 2f);
                this.Log("Match joined!");
            } else {
                notificationPanel.DisplayError("Failed!");
                this.LogError("Join match failed " + extendedInfo);
            }
        }

        //----------------------------------------------------
        //-- SERVER - StartServer
        //----------------------------------------------------

        public override void OnStartServer() {
            base.OnStartServer();

            // Each new server starts with a count of zero.
            _readyPlayers = 0;

            NetworkServer.RegisterHandler(MessageTypes.PlayerReady, OnPlayerReady);
            NetworkServer.RegisterHandler(MessageTypes.RaceLoaded, OnRaceLoaded);
            NetworkServer.RegisterHandler(MessageTypes.RaceCompleted, OnRaceCompleted);
        }

        //----------------------------------------------------
        //-- SERVER - Messages
        //----------------------------------------------------

        private void OnPlayerReady(NetworkMessage message) {
            this.Log("OnPlayerReady " + message.conn.connectionId);

            _readyPlayers++;

            // The threshold is matchSize. For example, with matchSize 2 the second ready message
            // broadcasts all-ready, and the reset leaves the count at zero for the RaceLoaded
            // phase.
            if (_readyPlayers >= (int)matchSize) {
                _readyPlayers = 0;                
                SendAllPlayersReadyMessage();
            }
        }

        private void OnRaceLoaded(NetworkMessage message) {
            this.Log("OnRaceLoaded " + message.conn.connectionId);

            _readyPlayers++;

            // This phase compares against the current server connection count instead of
            // matchSize.
            if (_readyPlayers >= NetworkServer.connections.Count) {
                this.Log("[SERVER] Starting countdown");
                _readyPlayers = 0;
                StartCoroutine(CountdownCoroutine());                
            }
        }

        private IEnumerator CountdownCoroutine() {
            // Sends 3, 2, 1 and 0, one real-time second apart, so Time.timeScale does not slow it.
            for(int i=3;i>=0;i--) {
                SendCountdownMessage(i);
                yield return new WaitForSecondsRealtime(1);
            }
        }

        private void OnRaceCompleted(NetworkMessage message) {
            RaceCompletedMessage raceCompletedMessage = message.ReadMessage<RaceCompletedMessage>();
            this.Log("OnRaceCompleted " + message.conn.connectionId + " finished in " + raceCompletedMessage.roundTime + " seconds");

            // Passes the sender's connection id and its reported round time to the delegate.
            RaceDelegate.OnRaceCompleted(message.conn.connectionId, raceCompletedMessage);
        }

        //----------------------------------------------------
        //-- SERVER - ServerSend
        //----------------------------------------------------

        public override void OnServerConnect(NetworkConnection conn) {
            base.OnServerConnect(conn);            

            // Handle the player connecting if the number of players reached the matchSize
            if (NetworkServer.connections.Count >= (int)matchSize) {
                this.Log("Max number of players reached");

                // Disallow others to connect
                LockMatch(true, (bool success) => {
                    // Let clients know
                    if (success && RaceDelegate.isInLobby) {
                        SendLobbyDisplayReadyButtonMessage();
                    }
                });
            }
        }

        public void SendLobbyDisplayReadyButtonMessage() {
            LobbyDisplayReadyButtonMessage message = new LobbyDisplayReadyButtonMessage();
            NetworkServer.SendToAll(MessageTypes.LobbyDisplayReadyButton, message);
        }

        public void SendAllPlayersReadyMessage() {
            // The server picks one rotation and two mirror flags once and sends the same values to
            // every client.
            int[] rotationOptions = { 90, 180, 270 };
            bool[] mirrorOptions = { true, false };
            AllPlayersReadyMessage message = new AllPlayersReadyMessage();
            message.rotation = rotationOptions.RandomObject();
            message.mirrorX = mirrorOptions.RandomObject();
            message.mirrorY = mirrorOptions.RandomObject();
            NetworkServer.SendToAll(MessageTypes.AllPlayersReady, message);
        }

        public void SendCountdownMessage(int _value) {
            CountdownMessage message = new CountdownMessage();
            message.value = _value;
            NetworkServer.SendToAll(MessageTypes.Countdown, message);
        }

        /// <summary>
        /// Broadcasts the winner's connection id and round time to all clients.
        /// </summary>
        public void SendPlayerWonMessage(int _connectionId, float _roundTime) {
            PlayerWonMessage message = new PlayerWonMessage();
            message.connectionId = _connectionId;
            message.roundTime = _roundTime;
            NetworkServer.SendToAll(MessageTypes.PlayerWon, message);
        }

        //----------------------------------------------------
        //-- CLIENT - StartClient
        //----------------------------------------------------
        protected override void RegisterClientHandlers() {
            // Adds the race message handlers to the client on top of the base handlers.
            base.RegisterClientHandlers();

            client.RegisterHandler(MessageTypes.LobbyDisplayReadyButton, OnLobbyDisplayReady);
            client.RegisterHandler(MessageTypes.AllPlayersReady, OnAllPlayersReady);
            client.RegisterHandler(MessageTypes.Countdown, OnCountdownUpdated);
            client.RegisterHandler(MessageTypes.PlayerWon, OnPlayerWon);
        }

        //----------------------------------------------------
        //-- CLIENT - ClientReceive
        //----------------------------------------------------

        private void OnLobbyDisplayReady(NetworkMessage message) {
            // The message has no payload to read; it only tells the delegate to show the ready
            // button.
            this.Log("OnLobbyDisplayReady " + message.conn.connectionId);            
            RaceDelegate.LobbyDisplayReady();
        }

        private void OnAllPlayersReady(NetworkMessage message) {
            AllPlayersReadyMessage allPlayersReadyMessage = message.ReadMessage<AllPlayersReadyMessage>();
            this.Log("OnAllPlayersReady " + message.conn.connectionId);            
            RaceDelegate.OnAllPlayersReady(allPlayersReadyMessage);
        }

        private void OnCountdownUpdated(NetworkMessage message) {
            CountdownMessage countdownMessage = message.ReadMessage<CountdownMessage>();
            this.Log("OnCountdownUpdated " + message.conn.connectionId + " " + countdownMessage.value);            
            RaceDelegate.OnCountdownUpdated(countdownMessage);
        }

        private void OnPlayerWon(NetworkMessage message) {
            PlayerWonMessage playerWonMessage = message.ReadMessage<PlayerWonMessage>();
            this.Log("OnPlayerWon " + message.conn.connectionId);            
            RaceDelegate.OnPlayerWon(playerWonMessage);
        }

        //----------------------------------------------------
        //-- Client - ClientSend
        //----------------------------------------------------

        public override void OnClientDisconnect(NetworkConnection conn) {
            // Any client disconnect reloads RacePlayScene.
            base.OnClientDisconnect(conn);
            SceneTransitioner.TransitionToScene("RacePlayScene");
        }

        /// <summary>
        /// Goes to the server's OnPlayerReady, which counts it toward matchSize.
        /// </summary>
        public void SendPlayerReadyMessage() {
            PlayerReadyMessage message = new PlayerReadyMessage();
            client.Send(MessageTypes.PlayerReady, message);
        }

        public void SendRaceLoadedMessage() {
            RaceLoadedMessage message = new RaceLoadedMessage();
            // Goes to the server's OnRaceLoaded, which counts it toward the connection count
            // before the countdown starts.
            client.Send(MessageTypes.RaceLoaded, message);
        }

        public void SendRaceCompletedMessage(float _roundTime) {
            RaceCompletedMessage message = new RaceCompletedMessage();
            message.roundTime = _roundTime;
            // The server logs this time and passes it to RaceDelegate.OnRaceCompleted.
            client.Send(MessageTypes.RaceCompleted, message);
        }
    }
}
