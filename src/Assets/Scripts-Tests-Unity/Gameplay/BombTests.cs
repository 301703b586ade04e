/*
 * Checks that a player moving into a bomb triggers it. The row has the rabbit at (0, 0), the bomb
 * on ground at (1, 0) and plain ground at (2, 0). After an east move and 30 fixed updates, the
 * bomb's trigger component must report triggered.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
  public class BombTests : GameplaySceneTests
  {
    [UnityTest]
    public IEnumerator PushBomb_Triggers()
    {
      yield return null;
      levelDefinition.Insert(new List<Tile>
      {
        StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
        StubTileConstructor.GroundTileWithObject(new Coordinate(1, 0), "bomb"),
        StubTileConstructor.GroundTile(new Coordinate(2, 0))
      });

      // The level definition is serialized into the level before loading, so the inserted tiles
      // are part of the loaded scene.
      level.jsonDefinition = levelDefinition.ToJSON();
      gameplayScene.LoadLevel(level);
      // One fixed update passes before the round is force-started.
      yield return new WaitForFixedUpdate();
      ForceStartRound();

      MovePlayerFixed(Direction.East);
      yield return gameplayManager.InFixedUpdates(30);

      var bomb = gameplayManager.environment.EntityWithName("bomb");
      Assert.IsTrue(bomb.triggerComponent.isTriggered);
    }
  }
}
