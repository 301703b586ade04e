// Stand-in for the game's app server: the console start (`dotnet run --project stubs/GameServer -- <port>`).
using System;
using System.Threading;

namespace KR2.Stubs
{
	static class Program
	{
		static void Main(string[] args)
		{
			var server = new GameServer();
			var port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
			Console.WriteLine($"Game server stand-in listening on http://127.0.0.1:{port} (admin: {GameServer.ADMIN_EMAIL} / {GameServer.ADMIN_PASSWORD})");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
