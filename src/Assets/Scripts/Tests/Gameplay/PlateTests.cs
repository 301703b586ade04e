/*
 * Play-mode tests of a metal plate's switch state. In one test the rabbit moves east into a bomb
 * next to the plate, turns back west, and the plate must be off once the bomb's game object is
 * inactive. In the other, a crate starts on a plate linked to moving ground, and that ground must
 * already be paused when setup finishes.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Gameplay
{
	public class PlateTests : GameplaySceneTests
	{
		[UnityTest]
		public IEnumerator BombExplode_Unswitches()
		{
			yield return SetupTestLevel(new[]
			{
				StubTileConstructor.RabbitTile(new Coordinate(0, 0)),
				StubTileConstructor.GroundTileWithObject(new Coordinate(1, 0), "bomb"),
				StubTileConstructor.GroundTileWithObject(new Coordinate(2, 0), "plate_metal")
			});

			MovePlayerFixed(Direction.East);
			// The eastward move runs for 20 fixed updates before the player turns back.
			yield return gameplayManager.InFixedUpdates(20);
			MovePlayerFixed(Direction.West);

			var bomb = gameplayManager.environment.EntityWithName("bomb");
			// The bomb's game object going inactive is the signal that the test waits for.
			yield return new WaitWhile(() => bomb.gameObject.activeSelf);

			var plate = gameplayManager.environment.EntityWithName("plate_metal");
			Assert.IsFalse(plate.switchComponent.isOn);
		}

		[UnityTest]
		public IEnumerator StartWithEntityOnTop_StartsOn()
		{
			const string movingGroundId = "movingGroundId";

			var plateTile = new Tile(new Coordinate(0, 0), new List<TileObject>
			{
				new TileObject("ground"),
				new TileObject("plate_metal")
				{
					linkedObjectIds = new List<string> { movingGroundId }
				},
				new TileObject("crate_metal")
			});
			// This ground's object id matches the plate's linkedObjectIds, so the plate controls
			// its movement.
			var movingGroundTile = new Tile(new Coordinate(1, 0), new List<TileObject>
			{
				new TileObject("ground", movingGroundId).WithPositionalMovement(1, 1, 0)
			});

			yield return SetupTestLevel(new[]
			{
				plateTile,
				movingGroundTile,
			});

			var movingGround = gameplayManager.environment.EntityWithObjectId(movingGroundId);
			// The crate is on the plate from the start, so no player input is needed before
			// checking the pause.
			Assert.IsTrue(movingGround.positionalMovementComponent.isPaused);
		}
	}
}
