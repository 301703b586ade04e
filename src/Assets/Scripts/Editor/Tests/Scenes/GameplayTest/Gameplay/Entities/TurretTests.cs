/*
 * Loads a level with a fire turret at (1,1), rotating at speed 3, and a tree on each of its four
 * orthogonal neighbours. The test passes once no entity named tree remains. It fails if
 * GameplayTick reaches the 5-second limit first. The level is loaded directly rather than through
 * SetupTestLevel, so no round start is forced here.
 */
using System.Collections;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
    public class TurretTests : GameplaySceneTests
    {
        [UnityTest]
        public IEnumerator Turret_Rotates_Fully()
        {
            yield return null;

            var turretObject = new TileObject("turret_metal_fire")
                .WithRotationalMovement(new RotationalMovement() {speed = 3});

            levelDefinition.Insert
            (
                new[]
                {
                    StubTileConstructor.GroundTileWithObject(new Coordinate(1, 1), turretObject),
                    StubTileConstructor.GroundTileWithObject(new Coordinate(1, 0), "tree"),
                    StubTileConstructor.GroundTileWithObject(new Coordinate(0, 1), "tree"),
                    StubTileConstructor.GroundTileWithObject(new Coordinate(2, 1), "tree"),
                    StubTileConstructor.GroundTileWithObject(new Coordinate(1, 2), "tree")
                }
            );

            level.jsonDefinition = levelDefinition.ToJSON();

            gameplayScene.LoadLevel(level);

            // AssertTimeout(5f) allows 5 / fixedDeltaTime ticks, e.g. 250 at 0.02 s, which gives
            // the turret time to sweep all four directions.
            yield return new WaitUntil(() =>
            {
                if (gameplayManager.environment.EntityWithName("tree") == null)
                {
                    return true;
                }

                AssertTimeout(5f);
                return false;
            });
        }
    }
}
