/*
 * Checks which ground the player centers on after reaching the end goal. The rabbit starts at (0,
 * 0) and the end goal is at (1, 0). A key entity is added at (0, 0) after the level loads. Once
 * movement stops, the player's centering ground must be the ground at the key's start coordinate,
 * not the end goal tile.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
  public class EndGoalTests : GameplaySceneTests
  {
    [UnityTest]
    public IEnumerator Trigger_PlayerLandsOnLastGround()
    {
      yield return SetupTestLevel(new[]
      {
        StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
        StubTileConstructor.EndGoalTile(new Coordinate(1, 0)),
      });

      var keyObject = new TileObject("key_cage_lock_metal");
      keyObject.startCoordinate = new Coordinate(0, 0);
      // The key is added straight into the running environment, with its start coordinate set to
      // the rabbit's starting tile.
      gameplayManager.environment.AddLevelEntity(keyObject);

      MovePlayerFixed(Direction.East);
      yield return new WaitForFixedUpdate();

      // Waits until the local player stops moving before reading its centering ground.
      yield return new WaitWhile(RabbitComponent.localPlayerEntity.IsMoving);
      var groundEntity = gameplayManager.environment.GroundEntityAtStartCoordinate(keyObject.startCoordinate);
      Assert.AreEqual(groundEntity, RabbitComponent.localPlayerEntity.GroundEntityToCenterTo());
    }
  }
}
