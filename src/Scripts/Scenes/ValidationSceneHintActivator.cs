/*
 * Plays the validation scene's stored hint by resetting the environment with its replay, taking
 * over the replay module's delegate meanwhile and handing it back when the replay completes or
 * fails.
 */
using UnityEngine;
using BravoNo;

public class ValidationSceneHintActivator : MonoBehaviour, IReplayLogicDelegate {
    IReplayLogicDelegate _priorDelegate = null;

    public void ActivateHint() {
        ValidationScene validationScene = GetComponent<ValidationScene>();
        UserLevelReplay hint = validationScene.Hint;

        if (hint == null) {
            this.LogWarning("Level doesn't have a hint");
            return;
        }

        GameplayManager gameplayManager = validationScene.gameplayManager;
        // The previous delegate is saved before the swap so that either callback can restore it;
        // without a hint nothing changes.
        _priorDelegate = gameplayManager.replayModule.Delegate;

        gameplayManager.replayModule.Delegate = this;
        gameplayManager.ResetEnvironment(null, hint.Replay);
    }

    void IReplayLogicDelegate.ReplayDidComplete() {
        this.Log("Replay complete");
        RestoreReplayModuleDelegate();
    }

    void IReplayLogicDelegate.ReplayDidFail(string message) {
        this.LogError("Replay failed: " + message);
        RestoreReplayModuleDelegate();
    }

    private void RestoreReplayModuleDelegate() {
        ValidationScene validationScene = GetComponent<ValidationScene>();
        validationScene.gameplayManager.replayModule.Delegate = _priorDelegate;
    }
}
