/*
 * Play-mode tests of when a linked ground group reverses its positional movement after a
 * collision. Each test builds a level definition by hand, puts a wall-carrying ground tile and a
 * second ground tile into group "a" with movement toward (30,0), serialises the definition to JSON
 * and loads it. The piston test waits for the piston to retract and expects no reversal. The saw
 * test waits for a reversal and checks that the group stopped short of the saw. Calling
 * AssertTimeout inside each WaitUntil keeps a missing event from hanging the test.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
	public class MovingGroundTests : GameplaySceneTests
	{
		[UnityTest]
		public IEnumerator Piston_NoReverse()
		{
			// Setup level to where a moving ground section overlaps with a wall

			const string wallGroundId = "wallGroundId";

			// The ground id given here is what places this tile in the linked group below.
			var leftGroundTile = StubTileConstructor.GroundTile(new Coordinate(0, 0), wallGroundId);
			leftGroundTile.Insert(new TileObject("wall_metal"));
			levelDefinition.Insert(leftGroundTile);

			const string pistonGroundId = "pistonGroundId";

			var pistonTile = new Tile(new Coordinate(1, 0), new List<TileObject>()
			{
				new TileObject("ground", pistonGroundId),
				new TileObject("piston").WithStartRotation(270).WithOffState()
			});

			levelDefinition.Insert(pistonTile);

			// Both ground ids share one group, so the wall ground and the piston ground move
			// together.
			levelDefinition.linkedGroundGroupById = new Dictionary<string, LinkedGroundGroup>()
			{
				{ "a", new LinkedGroundGroup("a", new []{ wallGroundId, pistonGroundId }, new PositionalMovement(new Coordinate(30, 0))) }
			};

			// Changes made to levelDefinition after this serialisation would not reach the loaded
			// level.
			level.jsonDefinition = levelDefinition.ToJSON();
			gameplayScene.LoadLevel(level);

			// One frame lets LoadLevel spawn the entities before they are looked up.
			yield return null;

			var piston = gameplayManager.environment.EntityWithName("piston").GetComponent<Piston>();
			// The whole group's movement state is read through the wall ground entity.
			var groundEntity = gameplayManager.environment.EntityWithObjectId(wallGroundId);

			yield return new WaitUntil(() =>
			{
				// Fails the test if the piston has not started retracting within the limit passed
				// to AssertTimeout.
				AssertTimeout(4);
				return piston.IsRetracting;
			});

			// Piston ground section should NOT reverse (but player entities stacked on top should get rushed)
			Assert.IsFalse(groundEntity.positionalMovementComponent.isReversed);
		}

		[UnityTest]
		public IEnumerator Saw_Crate_Wall_Collision_Reverse()
		{
			// Setup level to where a moving ground section overlaps with a wall

			const string wallGroundId = "wallGroundId";

			var leftGroundTile = StubTileConstructor.GroundTile(new Coordinate(0, 0), wallGroundId);
			leftGroundTile.Insert(new TileObject("wall_metal"));
			levelDefinition.Insert(leftGroundTile);

			const string crateGroundId = "crate";

			var crateTile = new Tile(new Coordinate(1, 0), new List<TileObject>()
			{
				new TileObject("ground", crateGroundId),
				new TileObject("crate_metal")
			});

			levelDefinition.Insert(crateTile);

			// The saw has no ground of its own and is not in the group, so it stays fixed in the
			// path of the crate moving east.
			var sawTile = new Tile(new Coordinate(2, 0), new List<TileObject>()
			{
				new TileObject("saw_metal")
			});

			levelDefinition.Insert(sawTile);

			levelDefinition.linkedGroundGroupById = new Dictionary<string, LinkedGroundGroup>()
			{
				{ "a", new LinkedGroundGroup("a", new []{ wallGroundId, crateGroundId }, new PositionalMovement(new Coordinate(30, 0))) }
			};

			level.jsonDefinition = levelDefinition.ToJSON();
			gameplayScene.LoadLevel(level);

			yield return null;

			var groundEntity = gameplayManager.environment.EntityWithObjectId(wallGroundId);

			yield return new WaitUntil(() =>
			{
				AssertTimeout(3);
				return groundEntity.positionalMovementComponent.isReversed;
			});

			// The group must have reversed before it reached the saw's column, x = 2.
			Assert.IsTrue(groundEntity.NearestCoordinate().x < 2);
		}
	}
}
