using System;
using BravoNo;
using KR2.Stubs;

namespace KR2.Tests
{
	// The game server stand-in in a test: started on a free 127.0.0.1 port, and the running app's steps that reach it.
	public static class TestServer
	{
		public static GameServer Start()
		{
			var server = new GameServer();
			server.Start();
			return server;
		}

		// Points the app at the server: its Test config, on the server's port.
		public static void Connect(this GameServer server)
		{
			AppInitializer.Instance.LoadConfig(Env.Type.Test);
			ServerContext.Instance.url = server.Url;
		}

		// Logs in through the game's user manager; returns whether the server has answered (for RunUntil or Until).
		public static Func<bool> LogIn(string email, string password)
		{
			bool answered = false;
			AppInitializer.Instance.userManager.Login(email, password, null, (response, error, status) => answered = true);
			return () => answered;
		}
	}
}
