using System;
using System.Reflection;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;
using Object = UnityEngine.Object;

namespace KR2.Tests.Admin
{
	// An admin scene (its objects from Resources Scenes/<Scene>, as the host builds it) in a fresh app, against the game
	// server stand-in, which keeps the admin account.
	public abstract class AdminSceneTests : AppSceneTests
	{
		protected GameServer server;
		protected AdminManagerScene scene;


		[OneTimeSetUp]
		public void StartServer()
		{
			server = new GameServer();
			server.Start(0);
		}

		[OneTimeTearDown]
		public void StopServer() => server.Stop();

		public override void SetUpScene()
		{
			// A new app process has no credential until it reads one from its (empty) data folder.
			typeof(RemoteUserManager).GetField("_cachedCredential", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			base.SetUpScene();
			AppInitializer.Instance.LoadConfig(Env.Type.Test);
			ServerContext.Instance.url = server.Url;
			scene = Object.FindObjectOfType<AdminManagerScene>();
			RunUntil(() => scene.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown, "the login page");
		}

		// Logs in through the login page that the scene shows.
		protected void LogIn(string email, string password)
		{
			var login = scene.pulloutMenu.pulloutPage.pageContent as LoginPageContent;
			Assert.IsNotNull(login, "the login page is shown");
			login.emailInput.text = email;
			login.passwordInput.text = password;
			Click(scene.pulloutMenu.pulloutPage.actionButton.gameObject);
			RunUntil(() => !login.canvas.gameObject.IsActivityViewDisplayed(), "the login");
			Frames(1);
		}

		protected void LogInAsAdmin()
		{
			LogIn(GameServer.ADMIN_EMAIL, GameServer.ADMIN_PASSWORD);
			RunUntil(() => scene.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Hidden, "the menu to close");
		}

		protected void WaitForRequests() => RunUntil(() => !scene.canvas.gameObject.IsActivityViewDisplayed(), "the server's answer");

		protected string NewConfirmedUser()
		{
			string email = "player-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.example";
			bool done = false;
			AppInitializer.Instance.userManager.CreateAccount(email, email.Substring(0, 15), "password123", null, (user, error, status) => done = true);
			RunUntil(() => done, "the sign-up");
			Assert.IsTrue(server.ConfirmEmail(email));
			return email;
		}
	}
}
