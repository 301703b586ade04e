using System.Collections.Generic;
using System.Linq;
using BravoNo;
using KR2.Networking;
using KR2.Networking.Messages;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace KR2.Tests.Multiplayer
{
	// J35: a race of two through the matchmaker. Nothing in the game's code starts the matchmaker or lists matches (the
	// scene asset's UI must have): the test does it for the RacePlayScene's manager, which finds no match, creates
	// "race" and hosts it with its own player. A process holds one game client (UNet's ClientScene is process-wide), so
	// the second player is a bare UNet client in this process that joins the listed match over TCP and speaks the
	// race's messages (ready, race loaded, race completed) without a scene of its own.
	public class RaceTests : AppSceneTests
	{
		protected override string FirstScene => "RacePlayScene";

		readonly List<MessageBase> _otherPlayerReceived = new List<MessageBase>();
		NetworkClient _otherPlayer;

		public override void TearDownScene()
		{
			_otherPlayer?.Shutdown();
			base.TearDownScene();
		}

		void JoinAsOtherPlayer()
		{
			var matchMaker = new GameObject("OtherPlayer").AddComponent<NetworkMatch>();
			MatchInfo joined = null;
			matchMaker.ListMatches(0, 20, "race", true, 0, 0, (ok, info, matches) =>
				matchMaker.JoinMatch(matches.Single().networkId, "", "", "", 0, 0, (ok2, info2, matchInfo) => joined = matchInfo));
			RunUntil(() => joined != null, "joining the match");
			_otherPlayer = new NetworkClient();
			_otherPlayer.RegisterHandler(Type("LobbyDisplayReadyButton"), m => _otherPlayerReceived.Add(m.ReadMessage<LobbyDisplayReadyButtonMessage>()));
			_otherPlayer.RegisterHandler(Type("AllPlayersReady"), m => _otherPlayerReceived.Add(m.ReadMessage<AllPlayersReadyMessage>()));
			_otherPlayer.RegisterHandler(Type("Countdown"), m => _otherPlayerReceived.Add(m.ReadMessage<CountdownMessage>()));
			_otherPlayer.RegisterHandler(Type("PlayerWon"), m => _otherPlayerReceived.Add(m.ReadMessage<PlayerWonMessage>()));
			_otherPlayer.RegisterHandler(Type("DisplayDestruction"), m => { });
			_otherPlayer.Connect(joined.address, joined.port);
		}

		// The game's race message types (KRNetworkMessages.cs; internal to the game).
		static short Type(string name) => (short)typeof(RaceNetworkManager).Assembly.GetType("KR2.Networking.Messages.MessageTypes").GetField(name).GetValue(null);

		IEnumerable<T> OtherPlayerReceived<T>() => _otherPlayerReceived.OfType<T>();

		void Press(KeyCode key)
		{
			Engine.SetKey(key, true);
			Frames(1);
			Engine.SetKey(key, false);
			Frames(30);
		}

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
			var scene = Object.FindObjectOfType<RacePlayScene>();
			var manager = scene.networkManager;
			manager.StartMatchMaker();
			manager.matchMaker.ListMatches(0, 20, "", true, 0, 0, manager.OnMatchList);
			RunUntil(() => scene.isInLobby && RabbitComponent.localPlayerEntity != null, "the host's lobby");

			JoinAsOtherPlayer();
			RunUntil(() => OtherPlayerReceived<LobbyDisplayReadyButtonMessage>().Any(), "the ready buttons");
			var readyToggle = scene.lobbyReadyPanel.GetComponentInChildren<Toggle>();
			Frames(1);
			Assert.IsTrue(readyToggle.interactable);
			Click(readyToggle.gameObject);
			Assert.IsFalse(readyToggle.interactable, "ready once");
			_otherPlayer.Send(Type("PlayerReady"), new PlayerReadyMessage());

			// The server's rotation and mirroring of the race level, then the other player's race loads too.
			RunUntil(() => OtherPlayerReceived<AllPlayersReadyMessage>().Any() && scene.isRacing, "the race level");
			var turn = OtherPlayerReceived<AllPlayersReadyMessage>().Single();
			CollectionAssert.Contains(new[] { 90, 180, 270 }, turn.rotation);
			_otherPlayer.Send(Type("RaceLoaded"), new RaceLoadedMessage());
			RunUntil(() => OtherPlayerReceived<CountdownMessage>().Any(c => c.value == 0), "the countdown");
			CollectionAssert.AreEqual(new[] { 3, 2, 1, 0 }, OtherPlayerReceived<CountdownMessage>().Select(c => c.value));
			RunUntil(() => scene.gameplayManager.controls.enabled && RabbitComponent.localPlayerEntity != null, "GO");

			// The host's rabbit takes the key, then opens the cage: it finishes first.
			var definition = scene.gameplayManager.gameState.levelDefinition;
			var key = definition.TileObjectWithName("key_cage_lock_metal", out _).startCoordinate;
			var cage = definition.TileObjectWithName("cage_lock_metal", out _).startCoordinate;
			var start = RabbitComponent.localPlayerEntity.tileObject.startCoordinate;
			Assert.AreEqual(start.DirectionTowards(key), key.DirectionTowards(cage), "the level is turned as a whole");
			Press(ArrowTowards(start, key));
			Press(ArrowTowards(start, key));
			RunUntil(() => OtherPlayerReceived<PlayerWonMessage>().Any(), "the winner");
			Assert.AreEqual(0, OtherPlayerReceived<PlayerWonMessage>().Single().connectionId, "the host's player won");
			Assert.IsTrue(scene.notificationPanel.text.text.StartsWith("YOU WIN! TIME: "), scene.notificationPanel.text.text);

			// The other player finishes later: the race is already won.
			_otherPlayer.Send(Type("RaceCompleted"), new RaceCompletedMessage { roundTime = 1f });
			Frames(10);
			Assert.AreEqual(1, OtherPlayerReceived<PlayerWonMessage>().Count());
			Assert.IsTrue(scene.isRaceComplete);
		}
	}
}
