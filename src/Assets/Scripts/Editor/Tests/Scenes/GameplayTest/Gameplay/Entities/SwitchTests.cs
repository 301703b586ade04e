/*
 * Tests that a wooden switch linked to a moving ground switches it off once fire destroys the
 * switch. Each test puts a ground that starts off at (2,0), a switch tile at (1,0), and the rabbit
 * at (0,0). It then moves the rabbit east onto the switch and requires the ground to be active
 * after that move. Finally it waits until the switch entity no longer exists and requires the
 * ground to be inactive. The plate test puts the fire object on the plate's tile, while the lever
 * test adds the fire object at the rabbit's start coordinate after the level is set up.
 */
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
    public class SwitchTests : GameplaySceneTests
    {
        [UnityTest]
        public IEnumerator BurnPlate_TurnsOffOnDestroy()
        {
            // Setup
            var movingGroundId = "movingGroundId";
            var movingGroundTile = new Tile
            (
                new Coordinate(2, 0),
                new List<TileObject>()
                {
                    new TileObject("ground", movingGroundId)
                    {
                        // startsOff makes the ground inactive at spawn, so the first IsActive
                        // assertion depends on the plate having switched it on.
                        positionalMovement = new PositionalMovement(new Coordinate(1, 0))
                        {
                            startsOff = true
                        }
                    }
                }
            );

            // linkedObjectIds ties the plate to the moving ground through its object id; the
            // crown_fire object shares the plate's tile.
            var plateTile = new Tile
            (
                new Coordinate(1, 0),
                new List<TileObject>()
                {
                    new TileObject("ground"),
                    new TileObject("plate_wood")
                    {
                        linkedObjectIds = new List<string>{ movingGroundId }
                    },
                    new TileObject("crown_fire"),
                }
            );

            // SetupTestLevel loads the level, waits for spawning and forces the round to start, so
            // the move below happens in a running round.
            yield return SetupTestLevel(new[]
            {
                StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
                plateTile,
                movingGroundTile
            });

            // Test
            MovePlayerFixed(Direction.East);
            // Waits one fixed update past the move's duration in ticks, e.g. 21 updates for a
            // 20-tick move, so the rabbit has finished stepping onto the plate.
            yield return gameplayManager.InFixedUpdates(RabbitComponent.localPlayerEntity.movementComponent.moveDurationInTicks + 1);

            // The ground is looked up by its object id after spawning so its movement component
            // can be checked.
            var movingGround = gameplayManager.environment.EntityWithObjectId(movingGroundId);

            Assert.IsTrue(movingGround.positionalMovementComponent.IsActive());
            
            // This wait has no AssertTimeout; it keeps going as long as an entity named plate_wood
            // is found.
            yield return new WaitUntil(() => gameplayManager.environment.EntityWithName("plate_wood") == null);
            
            Assert.IsFalse(movingGround.positionalMovementComponent.IsActive());
        }
        
        [UnityTest]
        public IEnumerator BurnLever_TurnsOffOnDestroy()
        {
            // Setup
            var movingGroundId = "movingGroundId";
            var movingGroundTile = new Tile
            (
                new Coordinate(2, 0),
                new List<TileObject>()
                {
                    new TileObject("ground", movingGroundId)
                    {
                        positionalMovement = new PositionalMovement(new Coordinate(1, 0))
                        {
                            startsOff = true
                        }
                    }
                }
            );

            var leverTile = new Tile
            (
                new Coordinate(1, 0),
                new List<TileObject>()
                {
                    new TileObject("ground"),
                    new TileObject("lever_wood")
                    {
                        linkedObjectIds = new List<string>{ movingGroundId }
                    }
                }
            );

            yield return SetupTestLevel(new[]
            {
                StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
                leverTile,
                movingGroundTile
            });
            
            // The fire is added at (0,0), the rabbit's start tile, after spawning has finished,
            // with false as the second argument.
            gameplayManager.environment.AddLevelEntity(new TileObject("crown_fire")
            {
                startCoordinate = new Coordinate(0, 0)
            }, false);

            // Test
            MovePlayerFixed(Direction.East);
            yield return gameplayManager.InFixedUpdates(RabbitComponent.localPlayerEntity.movementComponent.moveDurationInTicks + 1);

            var movingGround = gameplayManager.environment.EntityWithObjectId(movingGroundId);

            Assert.IsTrue(movingGround.positionalMovementComponent.IsActive());
            
            // Once no lever_wood entity exists, the linked ground must have stopped being active.
            yield return new WaitUntil(() => gameplayManager.environment.EntityWithName("lever_wood") == null);
            
            Assert.IsFalse(movingGround.positionalMovementComponent.IsActive());
        }
    }
}
