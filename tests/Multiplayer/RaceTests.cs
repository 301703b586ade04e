using System.Net;
using System.Net.Sockets;
using BravoNo;
using KR2.Networking;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace KR2.Tests.Multiplayer
{
	// A race of two players, each in its own game process, met through the matchmaker as the race scene starts:
	// this process starts first, finds no match, creates "race" and hosts it with its own player; the other player's
	// game (the host program) finds that match and joins it. Both press ready, the server turns the race level and counts
	// down, and the first to open the cage wins.
	public class RaceTests : AppSceneTests
	{
		HostProgram _otherPlayer;

		protected override string FirstScene => "RaceTests";   // no scene class: the app's root objects only

		public override void TearDownScene()
		{
			base.TearDownScene();
			_otherPlayer?.Stop();
		}

		void Press(KeyCode key)
		{
			// Held for exactly one frame. The 30 frames after release let the move finish before
			// the next press.
			Engine.SetKey(key, true);
			Frames(1);
			Engine.SetKey(key, false);
			Frames(30);
		}

		/// <summary>
		/// Any direction other than North, East or South gives the left arrow.
		/// </summary>
		static KeyCode ArrowTowards(Coordinate from, Coordinate to)
		{
			switch (from.DirectionTowards(to))
			{
				case Direction.North: return KeyCode.UpArrow;
				case Direction.East: return KeyCode.RightArrow;
				case Direction.South: return KeyCode.DownArrow;
				default: return KeyCode.LeftArrow;
			}
		}

		[Test]
		public void Race_IsWonByTheFirstToFinish()
		{
			// The race's host listens on a free port (the scene's 7777 may be another run's on this machine).
			var probe = new TcpListener(IPAddress.Loopback, 0);
			// The system picks an unused port, which is released so the host can bind it.
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// Runs after every scene load, so the race scene's network manager hosts on the probed
			// port.
			SceneManager.sceneLoaded += (loaded, mode) => KRNetworkManager.Instance.networkPort = port;
			SceneManager.LoadScene("RacePlayScene");
			RunUntil(() => Object.FindObjectOfType<RacePlayScene>()?.isInLobby == true && RabbitComponent.localPlayerEntity != null, "the host's lobby");
			var scene = Object.FindObjectOfType<RacePlayScene>();
			Assert.IsTrue(NetworkServer.active, "this game hosts the match");

			_otherPlayer = new HostProgram("RacePlayScene");
			RunUntil(() => _otherPlayer.Printed("OnLobbyDisplayReady"), "the other player to join", 30);   // the match is full
			var readyToggle = scene.lobbyReadyPanel.GetComponentInChildren<Toggle>();
			RunUntil(() => readyToggle.interactable, "the ready button");
			Click(readyToggle.gameObject);
			// After the click the toggle stays off, so ready is sent once.
			Assert.IsFalse(readyToggle.interactable, "ready once");
			// The other player's ready arrives as a line on its stdin.
			_otherPlayer.Do("ReadyToggle");

			// The server's turn of the race level; the countdown once both have loaded it.
			RunUntil(() => scene.isRacing, "the race level", 30);
			RunUntil(() => scene.gameplayManager.controls.enabled && RabbitComponent.localPlayerEntity != null, "GO", 30);
			// The other game prints every shown text with this prefix.
			RunUntil(() => _otherPlayer.Printed("[Host] Text shown: GO!"), "GO for the other player", 30);

			// This player's rabbit takes the key, then opens the cage: it finishes first.
			var definition = scene.gameplayManager.gameState.levelDefinition;
			var key = definition.TileObjectWithName("key_cage_lock_metal", out _).startCoordinate;
			var cage = definition.TileObjectWithName("cage_lock_metal", out _).startCoordinate;
			var start = RabbitComponent.localPlayerEntity.tileObject.startCoordinate;
			// Both presses below use the start-to-key arrow. This holds only because the cage lies
			// in the same direction from the key.
			Assert.AreEqual(start.DirectionTowards(key), key.DirectionTowards(cage), "the level is turned as a whole");
			Press(ArrowTowards(start, key));
			Press(ArrowTowards(start, key));
			RunUntil(() => scene.isRaceComplete, "the winner");
			StringAssert.StartsWith("YOU WIN! TIME: ", scene.notificationPanel.text.text);
			RunUntil(() => _otherPlayer.Printed("[Host] Text shown: YOU LOSE!"), "the other player's result", 30);
		}
	}
}
