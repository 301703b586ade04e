/*
 * Two mirrored tests: the rabbit picks up an elemental crown while a turret fires the opposite
 * element at it. The rabbit starts at (0, 2), the crown sits on ground at (1, 2), and the turret
 * sits on ground at (1, 0), in the same column as the crown. After two seconds, the player must
 * not be affected by either element and must be flagged as hurt by the fired one. The crown must
 * also fall back to Normal.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
  public class CrownTests : GameplaySceneTests
  {
    [UnityTest]
    public IEnumerator IceCrown_BreaksOnFireProjectile()
    {
      levelDefinition.Insert(StubTileConstructor.RabbitTile(new Coordinate(0, 2)));
      levelDefinition.Insert(new Tile(new Coordinate(1, 2), new List<TileObject>
      {
        new TileObject("ground"),
        new TileObject("crown_ice"),
      }));
      levelDefinition.Insert(new Tile(new Coordinate(1, 0), new List<TileObject>
      {
        new TileObject("ground"),
        new TileObject("turret_metal_fire"),
      }));

      // The tiles are inserted before the level's JSON is built, and the level is then loaded and
      // started as in the other gameplay tests.
      level.jsonDefinition = levelDefinition.ToJSON();
      gameplayScene.LoadLevel(level);
      yield return new WaitForFixedUpdate();
      ForceStartRound();

      // Stepping east puts the rabbit on the crown tile, in line with the turret at (1, 0).
      MovePlayerFixed(Direction.East);

      // The wait is two seconds of real time, not a count of fixed updates.
      yield return new WaitForSeconds(2f);
      LevelEntity playerEntity = gameplayManager.environment.EntityWithName("rabbit");
      // The ice crown blocks freezing, so the fire hit only sets isHurtByEffect and the rabbit
      // does not burn. The crown is then expected to revert to Normal.
      Assert.IsFalse(playerEntity.freezableComponent.isAffected);
      Assert.IsTrue(playerEntity.freezableComponent.isHurtByEffect);
      Assert.IsFalse(playerEntity.burnableComponent.isAffected);
      Assert.AreEqual(playerEntity.itemInventoryComponent.CurrentCrown().type, CrownComponent.Type.Normal);
    }

    [UnityTest]
    public IEnumerator FireCrown_BreaksOnIceProjectile()
    {
      levelDefinition.Insert(StubTileConstructor.RabbitTile(new Coordinate(0, 2)));
      levelDefinition.Insert(new Tile(new Coordinate(1, 2), new List<TileObject>
      {
        new TileObject("ground"),
        new TileObject("crown_fire"),
      }));
      levelDefinition.Insert(new Tile(new Coordinate(1, 0), new List<TileObject>
      {
        new TileObject("ground"),
        new TileObject("turret_metal_ice"),
      }));

      level.jsonDefinition = levelDefinition.ToJSON();
      gameplayScene.LoadLevel(level);
      yield return new WaitForFixedUpdate();
      ForceStartRound();

      MovePlayerFixed(Direction.East);

      yield return new WaitForSeconds(2f);
      LevelEntity playerEntity = gameplayManager.environment.EntityWithName("rabbit");
      // This is the mirror of the ice case: the fire crown takes the ice hit, burning does not
      // apply, and freezing does not apply either.
      Assert.IsFalse(playerEntity.burnableComponent.isAffected);
      Assert.IsTrue(playerEntity.burnableComponent.isHurtByEffect);
      Assert.IsFalse(playerEntity.freezableComponent.isAffected);
      Assert.AreEqual(playerEntity.itemInventoryComponent.CurrentCrown().type, CrownComponent.Type.Normal);
    }
  }
}
