using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BravoNo;
using KR2.Networking;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace KR2.Tests.Multiplayer
{
	// The networked lobby. The UNet stand-in runs one server and one client per process, and the lobby's host
	// only serves (LobbyHostScene adds no rabbit of its own), so two players take three processes: the server
	// (LobbyHostScene) and a second player (LobbyClientScene) run in the host program, and this process is the first
	// player's LobbyClientScene. Each connects over TCP to the Test config's lobby (127.0.0.1:7777).
	public class LobbyTests : AppSceneTests
	{
		HostProgram _server, _otherPlayer;
		GameServer _appServer;

		protected override string FirstScene => "LobbyTests";   // no scene class: the app's root objects only

		public override void TearDownScene()
		{
			base.TearDownScene();
			LoginPageContent.OnLoginWillComplete.RemoveAllListeners();   // the lobby's, which outlives its scene
			_otherPlayer?.Stop();
			_server?.Stop();
			_appServer?.Stop();
		}

		LobbyClientScene OpenLobby()
		{
			SceneManager.LoadScene("LobbyClientScene");
			// The frames let the loaded scene's objects exist before the lookup below.
			Frames(2);
			return Object.FindObjectOfType<LobbyClientScene>();
		}

		// A port nobody listens on: the lobby plays its offline copy.
		static int FreePort()
		{
			// Port 0 has the system pick an unused port. It is released at once, so nothing
			// listens there afterwards.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// The port counts as free when it can be bound and released. A SocketException means
		/// another listener holds it.
		/// </summary>
		static bool PortIsFree(int port)
		{
			try
			{
				var listener = new TcpListener(IPAddress.Loopback, port);
				listener.Start();
				listener.Stop();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>
		/// Only player rabbits already placed in a level's environment count.
		/// </summary>
		static RabbitComponent[] Rabbits() => Object.FindObjectsOfType<RabbitComponent>().Where(r => r.isPlayerRabbit && r.entity.environment != null).ToArray();

		[Test]
		public void TwoPlayers_SeeEachOthersRabbit()
		{
			// (Another test run on this machine may hold the lobby's port for a while.)
			var clock = Stopwatch.StartNew();
			// Waits at most 60 s, checking every 200 ms. After that the test goes on and the
			// server may fail to bind the port.
			while (!PortIsFree(AppInitializer.Config.lobby.port) && clock.Elapsed.TotalSeconds < 60)
				Thread.Sleep(200);
			_server = new HostProgram("LobbyHostScene");
			// This player connects only once the server has printed that its landing level is set
			// up.
			RunUntil(() => _server.Printed("OnEnvironmentSetupComplete"), "the lobby server's landing level", 30);
			var scene = OpenLobby();
			RunUntil(() => RabbitComponent.localPlayerEntity != null, "this player's rabbit");
			RunUntil(() => ((ISceneReadyProvider)scene).IsSceneReady(), "the lobby");
			var mine = RabbitComponent.localPlayerEntity;
			// The local rabbit belongs to this process's own connection.
			Assert.AreEqual(KRNetworkManager.Instance.clientConnectionId, mine.connectionId);

			_otherPlayer = new HostProgram("LobbyClientScene");
			// Two rabbits: this player's and its copy of the other player's. The server adds none.
			RunUntil(() => Rabbits().Length == 2, "the other player's rabbit", 30);

			var theirs = Rabbits().Single(r => r.entity != mine).entity;
			Assert.IsFalse(theirs.isLocalPlayer);
			Assert.AreNotEqual(mine.connectionId, theirs.connectionId);
			// The other rabbit is registered in this player's level under its tile object's id.
			Assert.AreSame(theirs, scene.gameplayManager.environment.EntityWithObjectId(theirs.tileObject.id), "in this player's level");

			// Both close the pullout menu (the lobby plays under it), and the other player walks east (its arrow key, on
			// its stdin; every start has ground there): its move reaches the server as a command, and this player's copy
			// of its rabbit replays it.
			Click("PulloutMenuBase(Clone)");
			var from = theirs.WorldCenter();
			_otherPlayer.Do("PulloutMenuBase(Clone)");
			var pressed = new Stopwatch();
			RunUntil(() =>
			{
				// Repeats the arrow at most every 2 s, and only while the rabbit has not left its
				// start.
				if (theirs.WorldCenter() == from && (!pressed.IsRunning || pressed.Elapsed.TotalSeconds > 2))
				{
					_otherPlayer.Do("RightArrow");   // again, while its rabbit is still spawning
					pressed.Restart();
				}
				// Done once it has left its start and stopped moving, so the position compared
				// below is a settled one.
				return theirs.WorldCenter() != from && !theirs.IsMoving();
			}, "the other player's rabbit moving", 30);
			// One press moves one tile east, so x grows by 1.
			Assert.AreEqual(from + new Vector2(1, 0), theirs.WorldCenter());
		}

		[Test]
		public void NoServer_FallsBackToTheOfflineLevel()
		{
			// With no listener on the lobby's port, the lobby falls back to its offline copy.
			AppInitializer.Config.lobby.port = FreePort();
			var scene = OpenLobby();
			RunUntil(() => ((ISceneReadyProvider)scene).IsSceneReady(), "the offline lobby");

			Assert.IsFalse(KRNetworkManager.IsNetworkActive);
			Assert.AreEqual(1, Rabbits().Length, "this player's rabbit only");
			Assert.IsNotNull(RabbitComponent.localPlayerEntity);
			Assert.IsNotNull(scene.gameplayManager.environment.EntityWithObjectId("hole-tutorial"));
		}

		// Logged in in the lobby (its offline copy here), the pullout's Play page lists the campaign's level packs.
		[Test]
		public void LoggedIn_PlayPageListsTheCampaignPacks()
		{
			_appServer = TestServer.Start();
			// The campaign and the player's account exist before the app connects, so the Play
			// page finds them on login.
			new ServerAccount(_appServer, "admin").PublishCampaign(new Level(new LevelDefinition(new Coordinate(4, 4)).ToJSON(), 4) { name = "First", isCampaign = true });
			new ServerAccount(_appServer, "player");
			_appServer.Connect();
			AppInitializer.Config.lobby.port = FreePort();
			var scene = OpenLobby();
			RunUntil(() => scene.pulloutMenu.pulloutPage.pageContent is LoginPageContent, "the login page");

			var login = (LoginPageContent)scene.pulloutMenu.pulloutPage.pageContent;
			// The e-mail and default password ServerAccount gave the "player" account.
			login.emailInput.text = "player@kr2.example";
			login.passwordInput.text = "password";
			Click(scene.pulloutMenu.pulloutPage.actionButton.gameObject);
			RunUntil(() => scene.pulloutMenu.pulloutPage.pageContent is PlayPageContent && scene.pulloutMenu.GetComponentInChildren<PlayLevelPackCell>() != null, "the Play page");
			// The pack was created without a name, and its cell shows "Level Pack 1".
			Assert.AreEqual("Level Pack 1", scene.pulloutMenu.GetComponentInChildren<PlayLevelPackCell>().nameText.text);
		}
	}
}
