// The GameplayManager's listener (the gameplay scene).
public interface IGameplayManagerDelegate
{
    void OnEnvironmentSetUpComplete();
    void OnEnvironmentSpawnComplete();
    void OnRoundStart();
    void OnRoundEnded(RoundResult roundResult);
}

// The ReplayModule's listener: playback finished or went wrong.
public interface IReplayLogicDelegate
{
    void ReplayDidComplete();
    void ReplayDidFail(string message);
}

// A gameplay scene that the SkipButton can skip.
public interface ISkippableGameplay
{
    void SkipButtonPressed();
}

// A scene that the SceneTransitioner waits for before it uncovers the screen.
public interface ISceneReadyProvider
{
    bool IsSceneReady();
}
