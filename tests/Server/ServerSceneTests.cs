using System;
using BravoNo;
using BravoNo.Networking;
using KR2.Stubs;
using NUnit.Framework;

namespace KR2.Tests
{
	// An app scene with the game server stand-in: started before the scene loads, the app pointed at it, stopped after.
	public abstract class ServerSceneTests : AppSceneTests
	{
		protected GameServer server;

		public override void SetUpScene()
		{
			// Started before the scene loads. Connect comes after, because it needs the
			// AppInitializer that building the first scene creates.
			server = TestServer.Start();
			base.SetUpScene();
			server.Connect();
		}

		public override void TearDownScene()
		{
			base.TearDownScene();
			server.Stop();
		}

		// An account made through the game's user manager, its e-mail confirmed as the confirmation mail's link would.
		protected void SignUp(string email, string username, string password, bool confirm = true)
		{
			var userManager = AppInitializer.Instance.userManager;
			Request<User>(done => userManager.CreateAccount(email, username, password, userManager, done));
			if (confirm)
				Assert.IsTrue(server.ConfirmEmail(email));
		}

		protected static void LogIn(string email, string password)
		{
			RunUntil(TestServer.LogIn(email, password), "the login");
			Assert.AreEqual(email, User.Current.email, "logged in");
		}

		// Sends a request through a game manager and runs frames until it is answered; it must succeed.
		protected static T Request<T>(Action<GenericCompletion<T>> send)
		{
			var answer = Answer(send);
			// On failure the message is the server's error message, if any.
			Assert.AreEqual(RequestStatus.Success, answer.status, answer.error?.message);
			return answer.result;
		}

		protected static (T result, RemoteObjectManager.Error error, RequestStatus status) Answer<T>(Action<GenericCompletion<T>> send)
		{
			(T, RemoteObjectManager.Error, RequestStatus)? answer = null;
			send((result, error, status) => answer = (result, error, status));
			RunUntil(() => answer != null, "the server's answer");
			return answer.Value;
		}
	}
}
