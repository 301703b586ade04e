/*
 * Moves the rabbit from (0,0) east toward a metal wall at (1,0) and then lets 80 fixed updates
 * pass. Afterwards it checks that the round attempt is still 1 and that the rabbit is centered on
 * and landed on its start ground. It also checks that the rabbit is not destroyed.
 */
using System.Collections;
using NUnit.Framework;
using BravoNo;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
    public class WallTests : GameplaySceneTests
    {
        [UnityTest]
        public IEnumerator MoveIntoWall_RecoilsToSameSpot()
        {
            yield return SetupTestLevel
            (
                new[]
                {
                    StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
                    StubTileConstructor.GroundTileWithObject(new Coordinate(1, 0), "wall_metal")
                }
            );

            MovePlayerFixed(Direction.East);

            // A fixed 80 updates is used instead of the move duration, leaving room for the move
            // toward the wall and the recoil back.
            yield return gameplayManager.InFixedUpdates(80);

            Assert.AreEqual(1, gameplayManager.gameState.roundResult.attempt); // Round did not restart
            
            // The start ground is found by its start coordinate, and both the centering target and
            // the current landing must be that same instance.
            var groundEntity = gameplayManager.environment.GroundEntityAtStartCoordinate(new Coordinate(0, 0));
            Assert.AreSame(RabbitComponent.localPlayerEntity.GroundEntityToCenterTo(), groundEntity); // Recoiled to start coordinate ground
            
            Assert.AreSame(RabbitComponent.localPlayerEntity.movementComponent.currentLanding.entity, groundEntity); // Landed on tile

            Assert.IsFalse(RabbitComponent.localPlayerEntity.IsDestroyed()); // Player is not dead
        }
    }
}
