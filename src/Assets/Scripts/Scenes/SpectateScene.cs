/*
 * Plays back spectate sessions fetched from the server; each session carries a level and a list of
 * replays that play one after another on that level. When a round ends (1.5 seconds later on a
 * win) or the replay module reports that it is done, the next replay starts by resetting the
 * environment, and when the list runs out a new session is fetched. Skipping pauses play and
 * requests a new session with the skip flag set. The session's username is shown over the replayed
 * rabbit after each spawn.
 */
using UnityEngine;
using System.Linq;
using BravoNo;
using Newtonsoft.Json;
using Networking = BravoNo.Networking;

[RequireComponent(typeof(RemoteUserLevelSessionManager))]
public class SpectateScene : GameplayScene, ISkippableGameplay
{
    private RemoteUserLevelSessionManager _userLevelSessionManager;
    public RemoteUserLevelSessionManager userLevelSessionManager {
        get {
            if (_userLevelSessionManager == null) {
                _userLevelSessionManager = GetComponent<RemoteUserLevelSessionManager>();
            }
            return _userLevelSessionManager;
        }
    }

    private struct SessionContext {
        public UserLevelSession session;
        /// <summary>
        /// Starts at -1 so that the pre-increment in NextReplay gives index 0 first.
        /// </summary>
        public int replayIndex;
    }
    private SessionContext _sessionContext;
    private EntityMessageDisplay _playerNameLabel;

    #region Unity
    protected override void Start()
    {
        base.Start();
        FetchAndStartSpectateSession();
    }
    public override void LoadLevel(Level level, UserLevelData userLevelData, Replay replay = null)
    {
        base.LoadLevel(level, userLevelData, replay);
        // The replay delegate is set on every load so that ReplayDidComplete reaches this scene,
        // and the previous name label is removed.
        gameplayManager.replayModule.Delegate = this;
        RemovePlayerName();
    }
    public override void OnEnvironmentSpawnComplete()
    {
        base.OnEnvironmentSpawnComplete();
        DisplayPlayerName();
    }
    #endregion

    #region Private
    private void DisplayPlayerName() {
        // The label appears only with a non-empty username and an existing rabbit, and any earlier
        // label is removed first, so at most one exists.
        if (!_sessionContext.session.username.IsEmpty() && RabbitComponent.localPlayerEntity != null) {
            RemovePlayerName();
            _playerNameLabel = RabbitComponent.localPlayerEntity.DisplayPermanentLabel(_sessionContext.session.username, false, Color.white);
        }
    }
    private void RemovePlayerName() {
        if (_playerNameLabel != null) {
            Destroy(_playerNameLabel.gameObject);
            _playerNameLabel = null;
        }
    }
    #endregion

    #region Protected
    public override void OnRoundEnded(RoundResult roundResult)
    {
        if (roundResult.endResult == RoundResult.EndResult.Win) {
            this.InSeconds(1.5f, OnReplayComplete);
        } else {
            OnReplayComplete();
        }
    }
    public override void ReplayDidComplete()
    {
        OnReplayComplete();
    }
    #endregion

    #region SpectateSession
    private void FetchAndStartSpectateSession(bool isSkip = false) {
        canvas.DisplayActivityView();
        userLevelSessionManager.GetSpectateSession(isSkip, this, OnGetSpectateSessionComplete);
    }

    private void OnGetSpectateSessionComplete(RemoteUserLevelSessionManager.GetSpectateSessionResponse response, RemoteObjectManager.Error error, Networking.RequestStatus status) {
        canvas.DismissActivityView();
        // Resume undoes the pause from a skip and runs on success and on error alike.
        gameplayManager.Resume();
        if (error == null) {
            _sessionContext = new SessionContext {
                session = response.session,
                replayIndex = -1,
            };
            // A session without replays makes NextReplay return null, so the level loads with no
            // replay.
            LoadLevel(response.level, null, NextReplay()?.Replay);
        } else {
            notificationPanel.DisplayError(error.message);
        }
    }

    private UserLevelReplay NextReplay() {
        // With 3 replays, successive calls return indexes 0, 1 and 2, then index 3 returns null.
        if (++_sessionContext.replayIndex < _sessionContext.session.replays.Count) {
            return _sessionContext.session.replays[_sessionContext.replayIndex];
        }
        return null;
    }
    private void OnReplayComplete() {
        UserLevelReplay nextReplay = NextReplay();
        if (nextReplay != null) {
            // The environment is reset with the next replay instead of reloading the level.
            gameplayManager.ResetEnvironment(null, nextReplay.Replay);
        } else {
            FetchAndStartSpectateSession();
        }
    }
    #endregion

    #region ISkippableGameplay
    void ISkippableGameplay.SkipButtonPressed()
    {
        gameplayManager.Pause();
        FetchAndStartSpectateSession(isSkip: true);
    }
    #endregion
}
