/*
 * Play-mode tests that walk the rabbit east off its only ground tile and check that a
 * "ground_potion" entity appears at (1,0). The potion comes either from the rabbit's inventory or
 * from a potion object lying on the destination tile. The rush variants send a west input partway
 * through the eastward step and check that the potion is still placed and that the running move
 * operation points west. Each test builds its level through SetupTestLevel from the
 * GameplaySceneTests base, then advances fixed updates before searching the environment.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
	public class GroundPotionTests : GameplaySceneTests
	{
		[UnityTest]
		public IEnumerator MoveOffGround_UsesInventoryPotion()
		{
			// Only the rabbit's tile exists, so (1,0) has no ground and stepping east leaves the
			// ground.
			yield return SetupTestLevel(new Tile[]
			{
				StubTileConstructor.RabbitTile(new Coordinate(0, 0))
			});

			// The potion is picked up after SetupTestLevel has finished, because the local player
			// entity must already exist.
			RabbitComponent.localPlayerEntity.itemInventoryComponent.PickUpItem("potion_land");

			MovePlayerFixed(Direction.East);
			// Waiting the full move duration in ticks lets the step finish before the environment
			// is searched for the potion.
			yield return gameplayManager.InFixedUpdates(RabbitComponent.localPlayerEntity.movementComponent.moveDurationInTicks);

			var groundPotion = gameplayManager.environment.EntityWithName("ground_potion");

			Assert.NotNull(groundPotion);
			Assert.AreEqual(new Coordinate(1, 0), groundPotion.tileObject.startCoordinate);
			// AreSame checks that the rabbit centres on this exact entity, not just on an entity
			// with the same name.
			Assert.AreSame(RabbitComponent.localPlayerEntity.GroundEntityToCenterTo(), groundPotion);
		}

		[UnityTest]
		public IEnumerator MoveOffGround_UsesFloatingPotion()
		{
			// Here the rabbit has no potion in its inventory; a potion object sits on the empty
			// tile (1,0).
			yield return SetupTestLevel(new Tile[]
			{
				StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
				StubTileConstructor.TileWithObject(new Coordinate(1, 0), "potion_land")
			});

			MovePlayerFixed(Direction.East);
			yield return gameplayManager.InFixedUpdates(RabbitComponent.localPlayerEntity.movementComponent.moveDurationInTicks);

			var groundPotion = gameplayManager.environment.EntityWithName("ground_potion");

			Assert.NotNull(groundPotion);
			Assert.AreEqual(new Coordinate(1, 0), groundPotion.tileObject.startCoordinate);
			Assert.AreSame(RabbitComponent.localPlayerEntity.GroundEntityToCenterTo(), groundPotion);
		}

		[UnityTest]
		public IEnumerator RushMoveOffGround_UsesInventoryPotion()
		{
			yield return SetupTestLevel(new Tile[]
			{
				StubTileConstructor.RabbitTile(new Coordinate(0, 0))
			});

			RabbitComponent.localPlayerEntity.itemInventoryComponent.PickUpItem("potion_land");

			MovePlayerFixed(Direction.East);
			// After 3 fixed updates the eastward move is still running, so the west input arrives
			// mid-step.
			yield return gameplayManager.InFixedUpdates(3);
			MovePlayerFixed(Direction.West);
			yield return new WaitForFixedUpdate();

			var groundPotion = gameplayManager.environment.EntityWithName("ground_potion");

			Assert.NotNull(groundPotion);
			Assert.AreEqual(new Coordinate(1, 0), groundPotion.tileObject.startCoordinate);
			// The potion keeps the coordinate of the tile being entered even though the rabbit
			// turned back.
			Assert.AreEqual(RabbitComponent.localPlayerEntity.movementComponent.CurrentOperation().tileDirection, Direction.West);
		}

		[UnityTest]
		public IEnumerator RushMoveOffGround_UsesFloatingPotion()
		{
			yield return SetupTestLevel(new Tile[]
			{
				StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
				StubTileConstructor.TileWithObject(new Coordinate(1, 0), "potion_land")
			});

			MovePlayerFixed(Direction.East);
			// The west input arrives 10 fixed updates into the eastward move.
			yield return gameplayManager.InFixedUpdates(10);
			MovePlayerFixed(Direction.West);
			yield return new WaitForFixedUpdate();

			var groundPotion = gameplayManager.environment.EntityWithName("ground_potion");

			Assert.NotNull(groundPotion);
			Assert.AreEqual(new Coordinate(1, 0), groundPotion.tileObject.startCoordinate);
			Assert.AreEqual(RabbitComponent.localPlayerEntity.movementComponent.CurrentOperation().tileDirection, Direction.West);
		}
	}
}
