using System;
using System.Reflection;
using BravoNo;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;
using Object = UnityEngine.Object;

namespace KR2.Tests.Admin
{
	// An admin scene (its objects from host/Scenes/<Scene>, as the host builds it) in a fresh app, against the game
	// server stand-in, which keeps the admin account.
	public abstract class AdminSceneTests : ServerSceneTests
	{
		protected AdminManagerScene scene;

		public override void SetUpScene()
		{
			// A new app process has no credential until it reads one from its (empty) data folder.
			typeof(RemoteUserManager).GetField("_cachedCredential", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// Runs after the reset, so the scene starting here finds no credential.
			base.SetUpScene();
			scene = Object.FindObjectOfType<AdminManagerScene>();
			// Every admin scene opens on its login page in the pullout menu.
			RunUntil(() => scene.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Shown, "the login page");
		}

		// Logs in through the login page that the scene shows.
		protected void LogInOnThePage(string email, string password)
		{
			var login = scene.pulloutMenu.pulloutPage.pageContent as LoginPageContent;
			Assert.IsNotNull(login, "the login page is shown");
			login.emailInput.text = email;
			login.passwordInput.text = password;
			Click(scene.pulloutMenu.pulloutPage.actionButton.gameObject);
			RunUntil(() => !login.canvas.gameObject.IsActivityViewDisplayed(), "the login");
			// One frame more, after the activity view is gone, before callers inspect the page.
			Frames(1);
		}

		protected void LogInAsAdmin()
		{
			LogInOnThePage(GameServer.ADMIN_EMAIL, GameServer.ADMIN_PASSWORD);
			// An admin's login closes the menu, a non-admin's does not.
			RunUntil(() => scene.pulloutMenuDisplayState == PulloutMenuScene.DisplayState.Hidden, "the menu to close");
		}

		protected void WaitForRequests() => RunUntil(() => !scene.canvas.gameObject.IsActivityViewDisplayed(), "the server's answer");

		protected string NewConfirmedUser()
		{
			string email = "player-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.example";
			// The first 15 characters are "player-" plus the 8 hex digits, so the username is as
			// unique as the email.
			SignUp(email, email.Substring(0, 15), "password123");
			return email;
		}
	}
}
