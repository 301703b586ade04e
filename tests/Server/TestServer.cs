using System;
using System.Net;
using System.Net.Sockets;
using BravoNo;
using KR2.Stubs;
using UnityEngine.SceneManagement;

namespace KR2.Tests
{
	// The game server stand-in in a test: started on a free 127.0.0.1 port, and the running app's steps that reach it.
	public static class TestServer
	{
		// A port nobody listens on: a developer's server on the Test config's port is no test's.
		static readonly string NoServerUrl = FreeUrl();

		static string FreeUrl()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return "http://127.0.0.1:" + port;
		}

		// Builds a scene as the host does; a new app talks to no server until the test connects it to its own.
		public static void BuildScene(Scene scene)
		{
			// Read before building, since building creates the app for a new scene. Only a new app
			// is redirected, and an app carried over from an earlier scene keeps its URL.
			bool newApp = AppInitializer.Instance == null;
			Program.BuildScene(scene.name);
			if (newApp)
				ServerContext.Instance.url = NoServerUrl;
		}

		public static GameServer Start()
		{
			var server = new GameServer();
			server.Start();
			return server;
		}

		// Points the app at the server: its Test config, on the server's port.
		public static void Connect(this GameServer server)
		{
			// LoadConfig sets the URL from the config, so the server's URL must be set after it.
			AppInitializer.Instance.LoadConfig(Env.Type.Test);
			ServerContext.Instance.url = server.Url;
		}

		// Logs in through the game's user manager; returns whether the server has answered (for RunUntil or Until).
		public static Func<bool> LogIn(string email, string password)
		{
			bool answered = false;
			// Marks an answer whatever its status, so LogIn checks User.Current afterwards.
			AppInitializer.Instance.userManager.Login(email, password, null, (response, error, status) => answered = true);
			return () => answered;
		}
	}
}
