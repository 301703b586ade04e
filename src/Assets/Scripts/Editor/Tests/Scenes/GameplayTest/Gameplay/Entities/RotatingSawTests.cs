/*
 * Play-mode tests that build small levels holding a metal rotating saw, load them, and then check
 * each frame until a state change appears or too many gameplay ticks pass. The first three tests
 * put the saw on moving ground next to a wall tile. They pass once the ground's positional
 * movement reports isReversed while the ground is not centered on its second waypoint. The
 * weak-angle test instead waits for the saw to turn clockwise and requires that the ground has not
 * reversed. The complementary-angle tests all run one helper that places two saws starting at 270
 * and 90 degrees. It checks that when the first saw turns clockwise, the second has too and sits
 * 180 degrees away from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using BravoNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace KR2.Tests.Gameplay
{
    public class RotatingSawTests : GameplaySceneTests
    {
        /// <summary>
        /// Overrides the inherited timeScale with 10 for every test in this class.
        /// </summary>
        protected override float timeScale => 10;

        [UnityTest]
        public IEnumerator MovementOff_OnMovingGround_CollideWithMetalWall_Horizontal()
        {
            // Setup
            var rotatingSawGroundId = "rotatingSawGroundId";

            // One tile at (0,0) holds the moving ground and a saw that starts off, with rotational
            // movement arguments 2 and false; the ground's object id is kept so it can be looked
            // up after loading.
            var rotatingSawTile = new Tile
            (
                new Coordinate(0, 0),
                new List<TileObject>()
                {
                    new TileObject("ground", rotatingSawGroundId)
                        .WithPositionalMovement(1, 2),
                    new TileObject("saw_rotating_metal")
                        .WithOffState()
                        .WithRotationalMovement(2, false),
                }
            );
            levelDefinition.Insert(rotatingSawTile);

            // The wall tile sits at (1,1); the vertical variant below uses (0,2) instead.
            levelDefinition.Insert(StubTileConstructor.WallTile(new Coordinate(1, 1)));

            // The level is serialized from levelDefinition before loading, so every Insert must
            // come before this line.
            level.jsonDefinition = levelDefinition.ToJSON();
            gameplayScene.LoadLevel(level);
            // Lets one frame run after LoadLevel before the ground entity is looked up by its
            // object id.
            yield return null;

            // Setup completion
            var groundEntity = gameplayManager.environment.EntityWithObjectId(rotatingSawGroundId);
            
            // WaitUntil runs the predicate every frame; it finishes once the ground reports
            // reversal, otherwise AssertTimeout fails the test when GameplayTick reaches 2 /
            // fixedDeltaTime, for example 100 ticks at 0.02 s.
            yield return new WaitUntil(() =>
            {
                // Verify that ground entity changed position (available only for moving ground)
                if (groundEntity.positionalMovementComponent.isReversed)
                {
                    // An assertion failing inside the predicate throws and ends the test rather
                    // than returning false.
                    Assert.AreNotEqual(groundEntity.WorldCenter(), groundEntity.positionalMovementComponent.waypoints[1]);
                    return true;
                }

                AssertTimeout();
                return false;
            });
        }
        
        [UnityTest]
        public IEnumerator MovementOff_OnMovingGround_CollideWithMetalWall_Vertical()
        {
            // Setup
            var rotatingSawGroundId = "rotatingSawGroundId";

            // Same layout as the horizontal test, but the ground's movement takes three arguments
            // and the wall is placed at (0,2).
            var rotatingSawTile = new Tile
            (
                new Coordinate(0, 0),
                new List<TileObject>()
                {
                    new TileObject("ground", rotatingSawGroundId)
                        .WithPositionalMovement(1, 0, 2),
                    new TileObject("saw_rotating_metal")
                        .WithOffState()
                        .WithRotationalMovement(2, false),
                }
            );
            levelDefinition.Insert(rotatingSawTile);

            levelDefinition.Insert(StubTileConstructor.WallTile(new Coordinate(0, 2)));

            level.jsonDefinition = levelDefinition.ToJSON();
            gameplayScene.LoadLevel(level);
            yield return null;

            // Setup completion
            var groundEntity = gameplayManager.environment.EntityWithObjectId(rotatingSawGroundId);

            yield return new WaitUntil(() =>
            {
                // Verify that ground entity changed position (available only for moving ground)
                if (groundEntity.positionalMovementComponent.isReversed)
                {
                    Assert.AreNotEqual(groundEntity.WorldCenter(), groundEntity.positionalMovementComponent.waypoints[1]);
                    return true;
                }

                AssertTimeout();
                return false;
            });
        }
        
        [UnityTest]
        public IEnumerator MovementOn_OnMovingGround_CollideWithMetalWall_Horizontal_StrongAngle()
        {
            // Setup
            var rotatingSawGroundId = "rotatingSawGroundId";

            // Here the saw is left on (no WithOffState) and uses rotational arguments 1 and true.
            var rotatingSawTile = new Tile
            (
                new Coordinate(0, 0),
                new List<TileObject>()
                {
                    new TileObject("ground", rotatingSawGroundId)
                        .WithPositionalMovement(1, 2),
                    new TileObject("saw_rotating_metal")
                        .WithRotationalMovement(1, true),
                }
            );
            levelDefinition.Insert(rotatingSawTile);

            levelDefinition.Insert(StubTileConstructor.WallTile(new Coordinate(1, 1)));

            level.jsonDefinition = levelDefinition.ToJSON();
            gameplayScene.LoadLevel(level);
            yield return null;

            // Setup completion
            var groundEntity = gameplayManager.environment.EntityWithObjectId(rotatingSawGroundId);

            yield return new WaitUntil(() =>
            {
                // Verify that ground entity changed position (available only for moving ground)
                if (groundEntity.positionalMovementComponent.isReversed)
                {
                    Assert.AreNotEqual(groundEntity.WorldCenter(), groundEntity.positionalMovementComponent.waypoints[1]);
                    return true;
                }

                AssertTimeout();
                return false;
            });
        }
        
        [UnityTest]
        public IEnumerator MovementOn_OnMovingGround_CollideWithMetalWall_Horizontal_WeakAngle()
        {
            // Unlike the three tests above, a frame passes before the level is even built.
            yield return null;

            // Setup
            var rotatingSawGroundId = "rotatingSawGroundId";
            var rotatingSawId = "rotatingSawId";

            var rotatingSawTile = new Tile
            (
                new Coordinate(0, 0),
                new List<TileObject>()
                {
                    new TileObject("ground", rotatingSawGroundId)
                        .WithPositionalMovement(1, 2),
                    new TileObject("saw_rotating_metal", rotatingSawId)
                        .WithStartRotation(90)
                        .WithRotationalMovement(1, false),
                }
            );
            levelDefinition.Insert(rotatingSawTile);

            levelDefinition.Insert(StubTileConstructor.WallTile(new Coordinate(1, 1)));

            level.jsonDefinition = levelDefinition.ToJSON();
            gameplayScene.LoadLevel(level);
            yield return null;

            // Setup completion
            var groundEntity = gameplayManager.environment.EntityWithObjectId(rotatingSawGroundId);
            var rotatingSawEntity = gameplayManager.environment.EntityWithObjectId(rotatingSawId);

            // Once the saw's rotation becomes clockwise, the ground must not yet have reversed;
            // the saw turning alone satisfies the wait.
            yield return new WaitUntil(() =>
            {
                if (rotatingSawEntity.rotationalMovementComponent.IsClockwise)
                {
                    Assert.IsFalse(groundEntity.positionalMovementComponent.isReversed);
                    return true;
                }

                AssertTimeout();
                return false;
            });
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_NorthSouth_Speed1()
        {
            // Returns the helper's enumerator directly, so Unity's test runner steps through the
            // helper itself.
            return ComplimentaryAnglesRotatingSawTest(speed: 1);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_NorthSouth_Speed2()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_NorthSouth_Speed3()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 3);
        }

        /// <summary>
        /// The first saw goes at (topRotatingSawXCoordinate, topRotatingSawYCoordinate), default
        /// (1,1), starting at 270; the second always sits at (1,0) starting at 90; both get the
        /// same speed and false flag.
        /// </summary>
        private IEnumerator ComplimentaryAnglesRotatingSawTest(int speed, int topRotatingSawXCoordinate = 1, int topRotatingSawYCoordinate = 1)
        {
            // One frame is yielded before the level definition is filled.
            yield return null;
            
            var rotatingSawId1 = "rotatingSaw1Id";
            var rotatingSawTile1 = new Tile
            (
                new Coordinate(topRotatingSawXCoordinate, topRotatingSawYCoordinate),
                new List<TileObject>()
                {
                    new TileObject("ground"),
                    new TileObject("saw_rotating_metal", rotatingSawId1)
                        .WithStartRotation(270)
                        .WithRotationalMovement(speed, false),
                }
            );
            levelDefinition.Insert(rotatingSawTile1);

            var rotatingSawId2 = "rotatingSaw2Id";
            var rotatingSawTile2 = new Tile
            (
                new Coordinate(1, 0),
                new List<TileObject>()
                {
                    new TileObject("ground"),
                    new TileObject("saw_rotating_metal", rotatingSawId2)
                        .WithStartRotation(90)
                        .WithRotationalMovement(speed, false),
                }
            );
            levelDefinition.Insert(rotatingSawTile2);

            level.jsonDefinition = levelDefinition.ToJSON();
            gameplayScene.LoadLevel(level);
            yield return null;

            // Yielding the nested enumerator makes the runner finish the assertion wait before
            // this test completes.
            yield return AssertRotatingSawComplimentaryAnglesOnReverse(rotatingSawId1, rotatingSawId2);
        }

        /// <summary>
        /// Looks up both saws by object id after the level has loaded, then waits for the first to
        /// report clockwise rotation.
        /// </summary>
        private IEnumerator AssertRotatingSawComplimentaryAnglesOnReverse(string rotatingSawId1, string rotatingSawId2)
        {
            var rotatingSawEntity1 = gameplayManager.environment.EntityWithObjectId(rotatingSawId1);
            var rotatingSawEntity2 = gameplayManager.environment.EntityWithObjectId(rotatingSawId2);

            yield return new WaitUntil(() =>
            {
                if (rotatingSawEntity1.rotationalMovementComponent.IsClockwise)
                {
                    /*
                     
                        NOTE: Saws are rotating in opposite direction
                    
                        We're asserting that they have complimentary angles (within rounding errors) when one of the saws is reversing
                     
                     */
                    
                    Assert.IsTrue(rotatingSawEntity2.rotationalMovementComponent.IsClockwise);
                    
                    // Subtracts 180 and wraps negatives into 0–360, e.g. 30 becomes -150 then 210,
                    // while 200 becomes 20.
                    var entity1ComplimentaryRotation = rotatingSawEntity1.rotationalMovementComponent.rotation - 180;
                    if (entity1ComplimentaryRotation < 0)
                    {
                        entity1ComplimentaryRotation += 360;
                    }

                    // Both rotations pass through Round(4) before comparing, which absorbs the
                    // rounding errors the note above mentions.
                    Assert.AreEqual(entity1ComplimentaryRotation.Round(4), rotatingSawEntity2.rotationalMovementComponent.rotation.Round(4));

                    return true;
                }

                // Until the first saw turns clockwise, the wait fails the test once GameplayTick
                // reaches the default two-second limit.
                AssertTimeout();
                return false;
            });
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_NorthSouth_Split_Speed1()
        {
            // Split variants move the first saw to (1,2), leaving (1,1) empty between the two
            // saws.
            return ComplimentaryAnglesRotatingSawTest(speed: 1, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_NorthSouth_Split_Speed2()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 2, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_NorthSouth_Split_Speed3()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 3, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_Speed1()
        {
            // Diagonal variants place the first saw at (0,1), diagonal to the second saw at (1,0).
            return ComplimentaryAnglesRotatingSawTest(speed: 1,  topRotatingSawXCoordinate: 0, topRotatingSawYCoordinate: 1);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_Speed2()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 2,  topRotatingSawXCoordinate: 0, topRotatingSawYCoordinate: 1);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_Speed3()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 3,  topRotatingSawXCoordinate: 0, topRotatingSawYCoordinate: 1);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_SplitLeft_Speed1()
        {
            // SplitLeft places the first saw at (0,2), one tile further up than the diagonal case.
            return ComplimentaryAnglesRotatingSawTest(speed: 1,  topRotatingSawXCoordinate: 0, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_SplitLeft_Speed2()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 2,  topRotatingSawXCoordinate: 0, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_SplitLeft_Speed3()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 3,  topRotatingSawXCoordinate: 0, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_SplitRight_Speed1()
        {
            // SplitRight places the first saw at (2,2), mirroring SplitLeft across x = 1.
            return ComplimentaryAnglesRotatingSawTest(speed: 1,  topRotatingSawXCoordinate: 2, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_SplitRight_Speed2()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 2,  topRotatingSawXCoordinate: 2, topRotatingSawYCoordinate: 2);
        }
        
        [UnityTest]
        public IEnumerator ComplimentaryAngles_Diagonal_SplitRight_Speed3()
        {
            return ComplimentaryAnglesRotatingSawTest(speed: 3,  topRotatingSawXCoordinate: 2, topRotatingSawYCoordinate: 2);
        }
    }
}
