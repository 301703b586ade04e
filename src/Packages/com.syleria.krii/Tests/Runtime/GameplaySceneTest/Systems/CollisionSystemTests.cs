/*
 * Checks which collider pairs the collision system records as ignored, both when asked directly
 * and after a level is loaded. Each test lets a frame pass, builds a level from stub tiles where
 * needed, loads it, and waits one fixed update so the system's setup has run before the list is
 * read. The order of entries and which collider sits in colliderA are part of what is asserted.
 */
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Systems {
public class CollisionSystemTests : GameplaySceneTests {
  /// <summary>
  /// Re-read on every access, so it always reflects the system's current list.
  /// </summary>
  private List<CollisionSystem.IgnoredCollision> IgnoredCollisions =>
      gameplayManager.environment.collisionSystem.ignoredCollisions;

  [UnityTest]
  public IEnumerator IgnoreCollision_IgnoresCollision() {
    yield return null;

    var objectA = new GameObject();
    var colliderA = objectA.AddComponent<CircleCollider2D>();
    var objectB = new GameObject();
    var colliderB = objectB.AddComponent<CircleCollider2D>();

    gameplayManager.environment.collisionSystem.IgnoreCollision(colliderA, colliderB);

    // A count of exactly one relies on the list being empty before this call in the freshly set-up
    // scene.
    Assert.AreEqual(1, IgnoredCollisions.Count);
    Assert.AreEqual(colliderA, IgnoredCollisions[0].colliderA);
    Assert.AreEqual(colliderB, IgnoredCollisions[0].colliderB);
  }

  [UnityTest]
  public IEnumerator SetUp_IgnoresFollowSensorCollisions() {
    yield return null;

    // Two ground tiles give two solid ground entities, so the reaper's follow sensor is expected
    // to be ignored against each. That makes one entry per ground, in the order
    // SolidGroundEntities returns them.
    List<Tile> tiles = new List<Tile>() {
        StubTileConstructor.GroundTileWithObject(new Coordinate(0, 0), "reaper"),
        StubTileConstructor.GroundTileWithObject(new Coordinate(1, 0), "rabbit"),
    };
    level = StubLevelConstructor.LevelWithTiles(tiles);
    gameplayScene.LoadLevel(level, null, null);

    yield return new WaitForFixedUpdate();

    var reaperEntity = gameplayManager.environment.EntityWithName("reaper");
    var followSensor = reaperEntity.GetComponentInChildren<FollowSensor>().GetComponent<Collider2D>();
    var groundEntities = gameplayManager.environment.SolidGroundEntities();

    Assert.AreEqual(2, IgnoredCollisions.Count);
    Assert.AreEqual(followSensor, IgnoredCollisions[0].colliderA);
    Assert.AreEqual(groundEntities[0].collider2D, IgnoredCollisions[0].colliderB);
    Assert.AreEqual(followSensor, IgnoredCollisions[1].colliderA);
    Assert.AreEqual(groundEntities[1].collider2D, IgnoredCollisions[1].colliderB);
  }

  [UnityTest]
  public IEnumerator SetUp_IgnoresGroundSawCollisions() {
    yield return null;

    Tile tile = StubTileConstructor.GroundTileWithObject(new Coordinate(0, 0), "saw_metal");
    level = StubLevelConstructor.LevelWithTile(tile);

    gameplayScene.LoadLevel(level, null, null);

    yield return new WaitForFixedUpdate();

    var entity = gameplayManager.environment.EntityWithName("saw_metal");
    var groundEntity = gameplayManager.environment.EntityWithName("ground");

    // Here the ground collider is colliderA, the reverse of the follow-sensor case. The saw
    // contributes two entries: its body and its attack sensor.
    Assert.AreEqual(2, IgnoredCollisions.Count);
    Assert.AreEqual(groundEntity.collider2D, IgnoredCollisions[0].colliderA);
    Assert.AreEqual(entity.collider2D, IgnoredCollisions[0].colliderB);
    Assert.AreEqual(groundEntity.collider2D, IgnoredCollisions[1].colliderA);
    Assert.AreEqual(entity.attackComponent.attackSensor.GetComponent<Collider2D>(), IgnoredCollisions[1].colliderB);
  }

  [UnityTest]
  public IEnumerator SetUp_IgnoresGroundRiverCollisions() {
    yield return null;

    Tile tile = StubTileConstructor.GroundTileWithObject(new Coordinate(0, 0), "river");
    level = StubLevelConstructor.LevelWithTile(tile);

    gameplayScene.LoadLevel(level, null, null);

    yield return new WaitForFixedUpdate();

    var entity = gameplayManager.environment.EntityWithName("river");
    var groundEntity = gameplayManager.environment.EntityWithName("ground");

    // A river yields a single ground pair, unlike the saw, which adds its attack sensor too.
    Assert.AreEqual(1, IgnoredCollisions.Count);
    Assert.AreEqual(groundEntity.collider2D, IgnoredCollisions[0].colliderA);
    Assert.AreEqual(entity.collider2D, IgnoredCollisions[0].colliderB);
  }

  [UnityTest]
  public IEnumerator SetUp_IgnoresGroundStaticEntityCollisions() {
    yield return null;

    Tile tile = StubTileConstructor.GroundTileWithObject(new Coordinate(0, 0), "wall_metal");
    level = StubLevelConstructor.LevelWithTile(tile);

    gameplayScene.LoadLevel(level, null, null);

    yield return new WaitForFixedUpdate();

    var entity = gameplayManager.environment.EntityWithName("wall_metal");
    var groundEntity = gameplayManager.environment.EntityWithName("ground");

    // A static wall is likewise expected to add only its body paired with the ground.
    Assert.AreEqual(1, IgnoredCollisions.Count);
    Assert.AreEqual(groundEntity.collider2D, IgnoredCollisions[0].colliderA);
    Assert.AreEqual(entity.collider2D, IgnoredCollisions[0].colliderB);
  }
}
}
