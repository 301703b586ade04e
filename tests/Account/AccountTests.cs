using System;
using System.IO;
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;
using KR2.Stubs;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace KR2.Tests
{
	// The account jobs through their pullout pages, against the game server stand-in on a free 127.0.0.1 port.
	public class AccountTests : AppSceneTests
	{
		const string PASSWORD = "password123";

		GameServer _server;
		PulloutMenu _menu;
		string _email, _username;

		protected override string FirstScene => "PulloutMenuScene";

		[OneTimeSetUp]
		public void StartServer()
		{
			_server = new GameServer();
			_server.Start(0);
		}

		[OneTimeTearDown]
		public void StopServer() => _server.Stop();

		public override void SetUpScene()
		{
			base.SetUpScene();
			AppInitializer.Instance.LoadConfig(Env.Type.Test);
			ServerContext.Instance.url = _server.Url;
			var scene = Object.FindObjectOfType<PulloutMenuScene>();
			scene.DisplayPulloutMenu();
			_menu = scene.pulloutMenu;
			_username = "rabbit-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			_email = _username + "@mail.example";
		}

		#region Helpers

		T LoadPage<T>(PulloutPageData pageData) where T : PulloutPageContent
		{
			var content = _menu.LoadPageData(pageData) as T;
			Assert.IsNotNull(content);
			Frames(1);
			return content;
		}

		void PressActionButton() => Click(_menu.pulloutPage.actionButton.gameObject);

		void WaitForRequest() => RunUntil(() => !_menu.gameObject.IsActivityViewDisplayed() && !UICamera.canvas.gameObject.IsActivityViewDisplayed(), "the server's answer");

		// An account made through the game's user manager; confirmed as the confirmation mail's link would.
		void SignUp(bool confirm = true)
		{
			bool done = false;
			AppInitializer.Instance.userManager.CreateAccount(_email, _username, PASSWORD, null, (user, error, status) => done = status == RequestStatus.Success);
			RunUntil(() => done, "the sign-up");
			if (confirm)
				Assert.IsTrue(_server.ConfirmEmail(_email));
		}

		LoginPageContent LogIn(string password)
		{
			var login = LoadPage<LoginPageContent>(KRPageData.LoginPageData);
			login.emailInput.text = _email;
			login.passwordInput.text = password;
			PressActionButton();
			WaitForRequest();
			return login;
		}

		static string ShownKey(LocalizedStatusText statusText)
		{
			Assert.IsTrue(statusText.gameObject.activeSelf, "the status text is shown");
			return statusText.text.text;
		}

		#endregion

		[Test]
		public void CreateAccount_ShowsConfirmEmailPage()
		{
			var page = LoadPage<CreateAccountPageContent>(KRPageData.CreateAccountPageData);
			page.emailInput.text = _email;
			page.usernameInput.text = _username;
			page.passwordInput.text = PASSWORD;
			page.passwordConfirmInput.text = PASSWORD;
			page.tosToggle.isOn = true;
			PressActionButton();
			WaitForRequest();

			Assert.AreEqual(KRPageData.ConfirmEmailPageData, _menu.currentPageData);
			CollectionAssert.Contains(_server.SentMail(_email), "confirmation");
			Assert.AreEqual(_email, RemoteUserManager.cachedCredential.email);
		}

		[Test]
		public void CreateAccount_InvalidEmail_ShowsError()
		{
			var page = LoadPage<CreateAccountPageContent>(KRPageData.CreateAccountPageData);
			page.emailInput.text = "derp.com";
			PressActionButton();
			Assert.AreEqual("Errors/INVALID_EMAIL", ShownKey(page.errorText));
		}

		[Test]
		public void Login_LogsIn()
		{
			SignUp();
			LogIn(PASSWORD);

			Assert.AreEqual(_email, User.Current.email);
			Assert.IsTrue(User.Current.IsConfirmed);
			Assert.IsTrue(ServerContext.Instance.HasCookie);
			Assert.IsTrue(File.Exists(Path.Combine(dataPath, "user")));
		}

		[Test]
		public void Login_EmptyField_ShowsError()
		{
			var login = LoadPage<LoginPageContent>(KRPageData.LoginPageData);
			login.emailInput.text = "";
			PressActionButton();
			Assert.AreEqual("Errors/MISSING_EMAIL", ShownKey(login.errorText));
		}

		[Test]
		public void Login_InvalidEmail_ShowsError()
		{
			var login = LoadPage<LoginPageContent>(KRPageData.LoginPageData);
			login.emailInput.text = "derp.com";
			login.passwordInput.text = PASSWORD;
			PressActionButton();
			Assert.AreEqual("Errors/INVALID_EMAIL", ShownKey(login.errorText));
		}

		[Test]
		public void Login_WrongPassword_ShowsServerError()
		{
			SignUp();
			var login = LogIn("wrong-password");

			Assert.IsFalse(string.IsNullOrEmpty(ShownKey(login.errorText)));
			Assert.IsFalse(User.Current.IsConfirmed);
			Assert.AreEqual(KRPageData.LoginPageData, _menu.currentPageData);
		}

		[Test]
		public void Login_UnconfirmedAccount_ShowsConfirmEmailPage_WhichResendsTheMail()
		{
			SignUp(confirm: false);
			LogIn(PASSWORD);
			Assert.AreEqual(KRPageData.ConfirmEmailPageData, _menu.currentPageData);
			Assert.IsFalse(User.Current.IsConfirmed);

			var page = (ConfirmEmailPageContent)_menu.pulloutPage.pageContent;
			Click(page.resendEmailButton.gameObject);
			WaitForRequest();
			Assert.AreEqual("EMAIL_SUCCESS", ShownKey(page.statusText));
			Assert.IsFalse(page.resendEmailButton.interactable);
			Assert.AreEqual(2, _server.SentMail(_email).FindAll(mail => mail == "confirmation").Count);
		}

		[Test]
		public void ResetPassword_SendsMail_ThenBackToLogin()
		{
			SignUp();
			var page = LoadPage<ForgotPasswordPageContent>(Resources.Load<KRPageData>("Pages/forgot_password_page"));
			page.emailInput.text = _email;
			PressActionButton();
			WaitForRequest();
			Assert.AreEqual("EMAIL_SUCCESS", ShownKey(page.statusText));
			CollectionAssert.Contains(_server.SentMail(_email), "passwordReset");

			PressActionButton();
			Assert.AreEqual(KRPageData.LoginPageData, _menu.currentPageData);
			Assert.AreEqual(_email, ((LoginPageContent)_menu.pulloutPage.pageContent).emailInput.text);
		}

		[Test]
		public void ResetPassword_EmptyEmail_ShowsError()
		{
			var page = LoadPage<ForgotPasswordPageContent>(Resources.Load<KRPageData>("Pages/forgot_password_page"));
			PressActionButton();
			Assert.AreEqual("Errors/MISSING_EMAIL", ShownKey(page.statusText));
		}

		[Test]
		public void Logout_ForgetsTheUser_AndGoesHome()
		{
			SignUp();
			LogIn(PASSWORD);
			var settings = LoadPage<SettingsPageContent>(Resources.Load<KRPageData>("Pages/settings_page"));
			Click(settings.logoutButton.gameObject);
			RunUntil(() => !User.Current.IsConfirmed, "the logout");

			Assert.IsFalse(ServerContext.Instance.HasCookie);
			Assert.AreEqual(_email, RemoteUserManager.cachedCredential.email);
			Assert.IsNull(RemoteUserManager.cachedCredential.password);
			RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MasterLevelScene", "the way home");
		}
	}
}
