/*
 * Exercises the validation scene's buttons and its handling of a won round. Each scene load gives
 * the test a fresh empty level, blank user level data and a one-input replay. Tests load the
 * level, act through buttons or OnRoundWon, then check the hint, the publish request, the pullout
 * page or the gameplay state.
 */
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace KR2.Tests.Scenes {
public class ValidationSceneTests : ReloadingSceneTests {
  private ValidationScene gameplayScene;
  private Level level;
  private UserLevelData userLevelData;
  private Replay replay;

  protected override string sceneName => "ValidationScene";

  protected override void OnSceneLoaded(Scene oldScene, Scene newScene) {
    base.OnSceneLoaded(oldScene, newScene);
    gameplayScene = Object.FindObjectOfType<ValidationScene>();
    level = StubLevelConstructor.EmptyLevel();
    userLevelData = new UserLevelData();
    replay = DefaultReplay();
  }

  private Replay DefaultReplay() {
    var replay = new Replay();
    var input = new Replay.Input(Direction.East, 10, 0);
    var inputs = new List<Replay.Input> { input };
    replay.inputs = inputs;
    return replay;
  }

  [UnityTest]
  public IEnumerator LessThan3Coins_NoReplayUpdate() {
    yield return null;
    // Mask 0b011 has two bits set, so two coins count as found, fewer than the three in the test's
    // name. No hint should result.
    userLevelData.goldFoundMask = 0b011;
    gameplayScene.LoadLevel(level, userLevelData, null);
    gameplayScene.gameplayManager.replayModule.replay = replay;
    gameplayScene.OnRoundWon();
    Assert.IsNull(gameplayScene.Hint);
  }

  [UnityTest]
  public IEnumerator PressRestart() {
    yield return null;
    gameplayScene.LoadLevel(level, userLevelData, null);
    var originalGameState = gameplayScene.gameplayManager.gameState;
    yield return null;
    PressButton("RestartButton");
    yield return null;
    yield return new WaitForFixedUpdate();

    // AreNotSame checks that a restart builds a new game state object rather than reusing the old
    // one, and that recording starts again.
    Assert.AreNotSame(originalGameState, gameplayScene.gameplayManager.gameState);
    Assert.IsTrue(gameplayScene.gameplayManager.replayModule.IsRecording);
  }

  [UnityTest]
  public IEnumerator PressEditNameButton() {
    yield return null;
    gameplayScene.LoadLevel(level, userLevelData, null);

    yield return null;
    // Asserts nothing; the test passes as long as loading and pressing the button raise no
    // exception.
    PressButton("EditNameButton");
    yield return null;
  }

  [UnityTest]
  public IEnumerator PressBuildButton() {
    yield return null;
    gameplayScene.LoadLevel(level, userLevelData, null);

    yield return null;
    PressButton("BuildButton");
    // Waits up to ten seconds for the builder scene to load.
    yield return AssertSceneLoad("BuilderScene", 10f);
  }

  [UnityTest]
  public IEnumerator PressPublishButton() {
    // Logs in through the mocked user manager before the first frame, so the session cookie is
    // already set when the publish button is pressed.
    MockUserManager.Login(gameplayScene.gameObject);
    yield return null;
    gameplayScene.LoadLevel(level, userLevelData, null);

    yield return null;
    PressButton("PublishButton");
    yield return null;

    Assert.AreSame(KRPageData.PublishPageData, gameplayScene.pulloutMenu.currentPageData);
    Assert.AreEqual(PulloutMenuScene.DisplayState.AnimatingShown,
        gameplayScene.pulloutMenuDisplayState);
  }

  [UnityTest]
  public IEnumerator OnRoundWon_AllGoldFound_CreatesPublishRequest() {
    yield return null;
    gameplayScene.LoadLevel(level, userLevelData, null);
    yield return new WaitForFixedUpdate();

    // Marks gold indexes 0 to 2 as found this round, which the publish request's hint should
    // record as a count of 3.
    gameplayScene.gameplayManager.gameState.goldIndexesFoundThisRound.Add(0);
    gameplayScene.gameplayManager.gameState.goldIndexesFoundThisRound.Add(1);
    gameplayScene.gameplayManager.gameState.goldIndexesFoundThisRound.Add(2);
    gameplayScene.OnRoundWon();

    Assert.NotNull(gameplayScene.publishLevelRequest);
    Assert.AreEqual(level, gameplayScene.publishLevelRequest.level);
    Assert.NotNull(gameplayScene.publishLevelRequest.hint);
    Assert.AreEqual(3, gameplayScene.publishLevelRequest.hint.goldFoundCount);
  }

  [UnityTest]
  public IEnumerator OnRoundWon_MissingGold_DoesNotCreatePublishRequest() {
    yield return null;
    gameplayScene.LoadLevel(level, userLevelData, null);
    yield return new WaitForFixedUpdate();

    // With only index 0 found, no publish request should be created.
    gameplayScene.gameplayManager.gameState.goldIndexesFoundThisRound.Add(0);
    gameplayScene.OnRoundWon();

    Assert.Null(gameplayScene.publishLevelRequest);
  }
}
}
