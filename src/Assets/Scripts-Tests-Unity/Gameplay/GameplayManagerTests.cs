/*
 * Checks how GameplayManager drives its replay module. CreateEnvironment plays a given replay, or
 * records when none is given, and resets the hash-check counter. EndRound stops the replay and
 * keeps it in sessionReplays only if it holds input. Disabling the manager sends a user session
 * request only when createSessionEnabled is set. HintFlow follows a hint replay that halts on its
 * input tick until the player swipes, then resumes.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
  public class GameplayManagerTests : GameplaySceneTests
  {
    /// <summary>
    /// These tests change replayModule state such as sessionReplays and createSessionEnabled.
    /// Returning true asks the base fixture to reload the scene between tests.
    /// </summary>
    protected override bool reloadSceneBetweenTests => true;

    [UnityTest]
    public IEnumerator CreateEnvironment_WithReplay_BeginsReplay()
    {
      yield return null;
      var replay = new Replay();
      // Recording starts first, so the assertion shows that passing a replay switches the module
      // to playing.
      gameplayManager.replayModule.BeginRecording(100);
      gameplayManager.CreateEnvironment(level, null, null, replay);
      yield return new WaitForFixedUpdate();
      Assert.IsTrue(gameplayManager.replayModule.IsPlaying);
    }

    [UnityTest]
    public IEnumerator CreateEnvironment_NoReplay_BeginsRecording()
    {
      yield return null;
      var replay = new Replay();
      // This is the reverse case: playback is running, and creating the environment without a
      // replay switches to recording.
      gameplayManager.replayModule.BeginPlaying(replay);
      gameplayManager.CreateEnvironment(level, null, null, null);
      yield return new WaitForFixedUpdate();
      Assert.IsTrue(gameplayManager.replayModule.IsRecording);
    }

    [UnityTest]
    public IEnumerator CreateEnvironment_ResetsTicksUntilHashCheck()
    {
      yield return null;
      // A non-zero value proves that CreateEnvironment resets the counter to 0.
      gameplayManager.replayModule.ticksUntilHashCheck = 10;
      gameplayManager.CreateEnvironment(level, null, null, null);
      yield return new WaitForFixedUpdate();
      Assert.AreEqual(0, gameplayManager.replayModule.ticksUntilHashCheck);
    }

    [UnityTest]
    public IEnumerator EndRound_StopsReplay()
    {
      yield return null;
      var replay = new Replay();
      gameplayManager.CreateEnvironment(level, null, null, replay);
      yield return new WaitForFixedUpdate();
      gameplayManager.EndRound();
      // Ending a round that was playing a replay leaves the replay state at None.
      Assert.AreEqual(ReplayState.None, gameplayManager.replayModule.replayState);
    }

    [UnityTest]
    public IEnumerator EndRound_ReplayNotEmpty_AppendsSessionReplay()
    {
      yield return null;
      gameplayManager.CreateEnvironment(level, null, null, null);
      yield return new WaitForFixedUpdate();
      // A single recorded input makes the replay non-empty, so EndRound keeps exactly one session
      // replay.
      gameplayManager.replayModule.replay.RecordInput(Direction.East, 1, 2);
      gameplayManager.EndRound();
      Assert.AreEqual(1, gameplayManager.replayModule.sessionReplays.Count);
    }

    [UnityTest]
    public IEnumerator EndRound_ReplayEmpty_DoesNotAppendSessionReplay()
    {
      yield return null;
      gameplayManager.CreateEnvironment(level, null, null, null);
      yield return new WaitForFixedUpdate();
      gameplayManager.EndRound();
      // With no recorded input, EndRound discards the replay.
      Assert.AreEqual(0, gameplayManager.replayModule.sessionReplays.Count);
    }

    [UnityTest]
    public IEnumerator OnDisable_SessionCreateDisabled_DoesNotCreateUserSession()
    {
      yield return null;
      gameplayManager.CreateEnvironment(level, null, null, null);
      yield return new WaitForFixedUpdate();
      gameplayManager.replayModule.replay.RecordInput(Direction.East, 1, 2);
      gameplayManager.EndRound();

      var userLevelSessionManager = gameplayManager.replayModule.userLevelSessionManager;
      // The mock is installed after EndRound and before the object is disabled.
      // createSessionEnabled is never set here, so no session request is expected.
      var mockUserLevelSessionManager = userLevelSessionManager.MockSuccess(true, HttpStatusCode.OK);
      gameplayManager.gameObject.SetActive(false);
      Assert.IsFalse(mockUserLevelSessionManager.wasCalled);
    }

    [UnityTest]
    public IEnumerator OnDisable_SessionCreateEnabled_CreatesUserSession()
    {
      yield return null;
      // With session creation enabled, disabling the object calls the session manager and leaves
      // sessionReplays empty.
      gameplayManager.replayModule.createSessionEnabled = true;
      gameplayManager.CreateEnvironment(level, null, null, null);
      yield return new WaitForFixedUpdate();
      gameplayManager.replayModule.replay.RecordInput(Direction.East, 1, 2);
      gameplayManager.EndRound();

      var userLevelSessionManager = gameplayManager.replayModule.userLevelSessionManager;
      var mockUserLevelSessionManager = userLevelSessionManager.MockSuccess(true, HttpStatusCode.OK);
      gameplayManager.gameObject.SetActive(false);

      Assert.IsTrue(mockUserLevelSessionManager.wasCalled);
      Assert.AreEqual(0, gameplayManager.replayModule.sessionReplays.Count);
    }

    [UnityTest]
    public IEnumerator HintFlow()
    {
      yield return null;
      level = StubLevelConstructor.BasicLevel();

      gameplayManager.CreateEnvironment(level, null, null, null);
      yield return new WaitForFixedUpdate();

      // The hint's only input is an East move at SPAWN_COMPLETE_TICK.
      var replayInput = new Replay.Input(Direction.East, GameplayManager.SPAWN_COMPLETE_TICK, 0);
      gameplayManager.hintModule.StartHint(null, new Replay { inputs = new List<Replay.Input> { replayInput } });
      yield return new WaitForFixedUpdate();
      Assert.IsTrue(gameplayManager.replayModule.IsPlaying);

      // After that many fixed updates, the tick holds at one below the input tick while the hint
      // waits for the player.
      yield return gameplayManager.InFixedUpdates(replayInput.tick);
      Assert.AreEqual(replayInput.tick - 1, gameplayManager.gameplayTick);
      Assert.IsTrue(gameplayManager.hintModule.IsAwaitingPlayerInput);

      // Ten more fixed updates leave the tick unchanged, so gameplay stays paused until input
      // arrives.
      yield return gameplayManager.InFixedUpdates(10);
      Assert.AreEqual(replayInput.tick - 1, gameplayManager.gameplayTick);
      yield return new WaitForEndOfFrame();

      // Even though the player swipes North rather than the hint's East, the test still expects
      // the hint to move on to waiting for a fixed update.
      gameplayManager.controls.Swipe(Direction.North);
      yield return null;
      Assert.IsTrue(gameplayManager.hintModule.IsAwaitingFixedUpdate);

      // The next fixed update advances the tick to the input tick and starts the rabbit moving.
      // The hint then waits for its next replay input.
      yield return new WaitForFixedUpdate();
      Assert.AreEqual(replayInput.tick, gameplayManager.gameplayTick);
      Assert.IsTrue(RabbitComponent.localPlayerEntity.IsMoving());
      Assert.IsTrue(gameplayManager.hintModule.IsAwaitingReplayInput);
    }
  }
}
