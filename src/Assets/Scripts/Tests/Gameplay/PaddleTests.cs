/*
 * Play-mode tests of the paddle entity that appears with a piston, with the piston driven by a
 * metal plate whose linkedObjectIds name the piston's object id "piston". The tests check four
 * things: a rabbit moving into the paddle recoils and is never destroyed, the paddle and piston
 * colliders ignore each other, and a metal crate stacked on a wood crate in a river recoils west
 * when the piston faces the river from the side or from the front. The river tests share
 * SetUpForRiverTest, which must run before ToJSON. They also share the crate helpers, which add
 * entities straight into the loaded environment.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
	public class PaddleTests : GameplaySceneTests
	{
		[UnityTest]
		public IEnumerator Extended_OverWater_MoveInto()
		{
			yield return null;

			// The second argument is the object id that the plate's linkedObjectIds refers to.
			var pistonObject = new TileObject("piston", "piston");
			var pistonTile = StubTileConstructor.GroundTileWithObject(new Coordinate(0, 0), pistonObject);
			levelDefinition.Insert(pistonTile);

			var plateObject = new TileObject("plate_metal")
			{
				linkedObjectIds = new List<string> { "piston" }
			};

			var plateTile = StubTileConstructor.GroundTileWithObject(new Coordinate(1, 0), plateObject);
			levelDefinition.Insert(plateTile);

			// The rabbit starts two tiles north of the piston, with nothing defined at (0,1)
			// between them.
			var rabbitTile = StubTileConstructor.RabbitTile(new Coordinate(0, 2));
			levelDefinition.Insert(rabbitTile);

			level.jsonDefinition = levelDefinition.ToJSON();
			gameplayScene.LoadLevel(level);

			// Waits until spawning has finished before the round is started and entities are read.
			yield return new WaitWhile(() => !GameplayManager.IsEntitiesSpawnComplete);

			ForceStartRound();

			MovePlayerFixed(Direction.South);

			var playerEntity = gameplayManager.environment.EntityWithName("rabbit");

			// Passes on the first frame the rabbit recoils; a destroyed rabbit fails first, and
			// AssertTimeout(5) bounds the wait.
			yield return new WaitUntil(() =>
			{
				if (playerEntity.IsRecoiling())
					return true;

				Assert.IsFalse(playerEntity.IsDestroyed());
				AssertTimeout(5);
				return false;
			});
		}

		[UnityTest]
		public IEnumerator DoesNotCollideWithPiston()
		{
			yield return null;

			var pistonTile = StubTileConstructor.GroundTileWithObject(new Coordinate(0, 0), "piston");
			levelDefinition.Insert(pistonTile);

			level.jsonDefinition = levelDefinition.ToJSON();
			gameplayScene.LoadLevel(level);

			yield return new WaitForFixedUpdate();

			var paddleEntity = gameplayManager.environment.EntityWithName("paddle");
			var pistonEntity = gameplayManager.environment.EntityWithName("piston");

			// After one fixed update the Physics2D ignore flag must already be set between the two
			// colliders.
			Assert.IsTrue(Physics2D.GetIgnoreCollision(paddleEntity.collider2D, pistonEntity.collider2D));
		}

		[UnityTest]
		public IEnumerator Extended_ObjectOnCrateInRiver_FromSide()
		{
			yield return null;

			// This piston sits at (1,1), beside the plate at (0,1) and next to the second river
			// tile at (1,0).
			var pistonTile = new Tile(new Coordinate(1, 1), new List<TileObject>()
			{
				new TileObject("ground", "ground_piston"),
				new TileObject("piston", "piston").WithStartRotation(180),
			});
			levelDefinition.Insert(pistonTile);

			SetUpForRiverTest();

			level.jsonDefinition = levelDefinition.ToJSON();
			gameplayScene.LoadLevel(level);

			yield return null;

			// The wood crate gets one fixed update in the river before the metal crate is stacked
			// on the same tile (0,0).
			PlaceWoodCrateInRiver();
			yield return new WaitForFixedUpdate();
			var metalCrate = PlaceMetalCrateInRiver();

			// The first move operation the metal crate starts must be a westward recoil; no
			// operation within the timeout fails the test.
			yield return new WaitUntil(() =>
			{
				if (metalCrate.movementComponent.CurrentOperation() != null)
				{
					var recoilOp = metalCrate.movementComponent.CurrentOperation();
					Assert.AreEqual(Direction.West, recoilOp.tileDirection);
					Assert.AreEqual(MoveOperation.Type.Recoil, recoilOp.type);
					return true;
				}

				AssertTimeout(2);
				return false;
			});
		}

		[UnityTest]
		public IEnumerator Extended_ObjectOnCrateInRiver_FromFront()
		{
			yield return null;

			// This piston sits at (3,0), in the same row as the river tiles at (0,0) and (1,0).
			var pistonTile = new Tile(new Coordinate(3, 0), new List<TileObject>()
			{
				new TileObject("ground", "ground_piston"),
				new TileObject("piston", "piston").WithStartRotation(270),
			});
			levelDefinition.Insert(pistonTile);

			SetUpForRiverTest();

			level.jsonDefinition = levelDefinition.ToJSON();
			gameplayScene.LoadLevel(level);

			yield return null;

			PlaceWoodCrateInRiver();
			yield return new WaitForFixedUpdate();
			var metalCrate = PlaceMetalCrateInRiver();

			yield return new WaitUntil(() =>
			{
				if (metalCrate.movementComponent.CurrentOperation() != null)
				{
					var recoilOp = metalCrate.movementComponent.CurrentOperation();
					Assert.AreEqual(Direction.West, recoilOp.tileDirection);
					Assert.AreEqual(MoveOperation.Type.Recoil, recoilOp.type);
					return true;
				}

				AssertTimeout(3);
				return false;
			});
		}

		/// <summary>
		/// Adds the plate at (0,1) linked to "piston" and two river tiles rotated 90 degrees at
		/// (0,0) and (1,0); the caller adds the piston tile itself.
		/// </summary>
		private void SetUpForRiverTest()
		{
			var levelDefinition = this.levelDefinition;

			var plateTile = new Tile(new Coordinate(0, 1), new List<TileObject>
			{
				new TileObject("ground", "ground_plate"),
				new TileObject("plate_metal", "plate") { linkedObjectIds = new List<string> {"piston"} },
			});
			levelDefinition.Insert(plateTile);

			var riverATile = new Tile(new Coordinate(0, 0), new List<TileObject>
			{
				new TileObject("river", "river_a").WithStartRotation(90f),
			});
			levelDefinition.Insert(riverATile);

			var riverBTile = new Tile(new Coordinate(1, 0), new List<TileObject>
			{
				new TileObject("river", "river_b").WithStartRotation(90f),
			});
			levelDefinition.Insert(riverBTile);
		}

		private void PlaceWoodCrateInRiver()
		{
			// Reference data is applied to the bare TileObject before it is turned into a live
			// entity.
			var woodCrateObject = new TileObject("crate_wood", "crate").WithStartCoordinate(0, 0);
			TileObjectManager.ApplyReferenceData(woodCrateObject);

			var woodCrate = gameplayManager.environment.AddLevelEntity(woodCrateObject);
			// The off-ground handling is triggered directly, because the crate is added at (0,0)
			// where only river exists.
			woodCrate.movementComponent.HandleOffGroundInteraction();
		}

		private LevelEntity PlaceMetalCrateInRiver()
		{
			var metalCrateObject = new TileObject("crate_metal", "metal_crate").WithStartCoordinate(0, 0);
			TileObjectManager.ApplyReferenceData(metalCrateObject);
			// Returned so the caller can watch the crate's movement component.
			return gameplayManager.environment.AddLevelEntity(metalCrateObject);
		}
	}
}
