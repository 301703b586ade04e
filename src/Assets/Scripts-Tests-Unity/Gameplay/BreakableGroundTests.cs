/*
 * Checks how the timing of moves on and off breakable ground relates to breakEventTick. Every test
 * places the rabbit at (0, 0) with breakable ground at (1, 0) and moves east first. Later moves
 * are scheduled with InFixedUpdates, counting ticks from the player's moveDurationInTicks and the
 * trigger's breakEventTick. A one-tick shift in when the player steps off decides whether it
 * survives.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
  public class BreakableGroundTests : GameplaySceneTests
  {
    [UnityTest]
    public IEnumerator MoveOnLastBreakTick_PlayerDies()
    {
      yield return SetupTestLevel(new[]
      {
        StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
        StubTileConstructor.TileWithObject(new Coordinate(1, 0), "ground_breakable"),
      });

      MovePlayerFixed(Direction.East);

      var breakableGroundEntity = gameplayManager.environment.EntityWithName("ground_breakable");
      var breakableGroundTrigger = breakableGroundEntity.triggerComponent as BreakableGroundTriggerComponent;
      var playerEntity = gameplayManager.environment.EntityWithName("rabbit");

      // Once the east move has had moveDurationInTicks ticks to finish, the player steps back
      // west.
      yield return gameplayManager.InFixedUpdates(playerEntity.movementComponent.moveDurationInTicks,
        () => MovePlayerFixed(Direction.West));

      // This wait ends breakEventTick ticks after the first move. For example, with a duration of
      // 10 and a break tick of 20, it waits 10 more ticks and then steps east onto the ground
      // again.
      yield return gameplayManager.InFixedUpdates(breakableGroundTrigger.breakEventTick - playerEntity.movementComponent.moveDurationInTicks,
        () => MovePlayerFixed(Direction.East));

      // Polls until the ground is destroyed, then requires the local player to be gone or
      // destroyed. Each poll that finds the ground intact checks AssertTimeout(5f).
      yield return new WaitUntil(() =>
      {
        if (breakableGroundEntity.destroyComponent.isDestroyed)
        {
          Assert.True(RabbitComponent.localPlayerEntity == null || RabbitComponent.localPlayerEntity.destroyComponent.isDestroyed);
          return true;
        }
        AssertTimeout(5f);
        return false;
      });
    }

    [UnityTest]
    public IEnumerator MoveOnThenOff_BeforeBreak_PlayerDoesNotDie()
    {
      yield return SetupTestLevel(new[]
      {
        StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
        StubTileConstructor.TileWithObject(new Coordinate(1, 0), "ground_breakable"),
      });

      MovePlayerFixed(Direction.East);

      var breakableGroundEntity = gameplayManager.environment.EntityWithName("ground_breakable");
      var breakableGroundTrigger = breakableGroundEntity.triggerComponent as BreakableGroundTriggerComponent;
      var playerEntity = gameplayManager.environment.EntityWithName("rabbit");

      // The player steps west after duration - 1 + breakEventTick - 1 ticks. With 10 and 20 that
      // is 28 ticks, one tick earlier than in the dying case below.
      yield return gameplayManager.InFixedUpdates(playerEntity.movementComponent.moveDurationInTicks
        - 1 + breakableGroundTrigger.breakEventTick - 1,
        () => MovePlayerFixed(Direction.West));

      // Waits one tick longer than a full move, so the step off has completed before the player is
      // checked as alive.
      yield return gameplayManager.InFixedUpdates(playerEntity.movementComponent.moveDurationInTicks + 1);

      Assert.IsFalse(playerEntity.IsDestroyed());
    }

    [UnityTest]
    public IEnumerator MoveOnThenOff_OnBreak_PlayerDies()
    {
      yield return SetupTestLevel(new[]
      {
        StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
        StubTileConstructor.TileWithObject(new Coordinate(1, 0), "ground_breakable"),
      });

      MovePlayerFixed(Direction.East);

      var breakableGroundEntity = gameplayManager.environment.EntityWithName("ground_breakable");
      var breakableGroundTrigger = breakableGroundEntity.triggerComponent as BreakableGroundTriggerComponent;
      var playerEntity = gameplayManager.environment.EntityWithName("rabbit");

      // The player steps west after duration - 1 + breakEventTick ticks (29 with 10 and 20), so
      // the step off begins on the break tick.
      yield return gameplayManager.InFixedUpdates(playerEntity.movementComponent.moveDurationInTicks
        - 1 + breakableGroundTrigger.breakEventTick,
        () => MovePlayerFixed(Direction.West));

      // A single fixed update is enough for the player to be destroyed by the break.
      yield return new WaitForFixedUpdate();

      Assert.IsTrue(playerEntity.IsDestroyed());
    }
  }
}
